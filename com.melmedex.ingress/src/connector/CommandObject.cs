/*
 * Base of the objects that send operations to the server over a named connection.
 */
namespace com.melmedex.ingress.connector
{
    public abstract class CommandObject
    {
        /// <summary>The parameter that names the connection an operation runs on.</summary>
        public const string CONNECTION_NAME = "connectionName";
    }
}
