/*
 * An error of the connector or one the server reported for an operation.
 */
using System;

namespace com.melmedex.ingress.connector
{
    public class CSConnectorException : Exception
    {
        public CSConnectorException(string message) : base(message)
        {
        }
    }
}
