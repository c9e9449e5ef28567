/*
 * A named connection to a server and the connector that talks to it.
 */
namespace com.melmedex.ingress.connector
{
    public class ConnectionInfo
    {
        public ConnectionInfo(string name, CSConnector connector)
        {
            Name = name;
            Connector = connector;
        }

        public string Name { get; private set; }

        public CSConnector Connector { get; private set; }
    }
}
