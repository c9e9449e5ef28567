/*
 * One operation sent to the server: the controller that handles it, the operation's name and its
 * parameters (a serialized MAP Variant).
 */
namespace com.melmedex.ingress.connector.schema
{
    [System.Xml.Serialization.XmlRootAttribute("connectorRequest", Namespace = "http://www.melmedex.com/ingress/connector/schema")]
    public class ConnectorRequest
    {
        public string controller;
        public string operation;
        public string parameters;
    }
}
