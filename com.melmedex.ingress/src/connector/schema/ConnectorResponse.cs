/*
 * The server's answer to one operation: its value (a serialized Variant), or the exception it
 * raised.
 */
namespace com.melmedex.ingress.connector.schema
{
    [System.Xml.Serialization.XmlRootAttribute("connectorResponse", Namespace = "http://www.melmedex.com/ingress/connector/schema")]
    public class ConnectorResponse
    {
        public string value;
        public string exception;
    }
}
