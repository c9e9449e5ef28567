/*
 * Thrown when a name is not allowed for an item or a property, or is already taken.
 */
using System;

namespace com.melmedex.ingress.connector.model
{
    public class InvalidNameException : Exception
    {
        public InvalidNameException() : base("Invalid or duplicate name")
        {
        }
    }
}
