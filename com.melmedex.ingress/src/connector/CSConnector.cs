/*
 * Sends requests to the server and reads its responses. Requests and responses travel as XML in
 * the body of an HTTP POST to the server's address, which the connector is set up with.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using com.melmedex.ingress.connector.model;
using com.melmedex.ingress.connector.schema;
using com.melmedex.ingress.connector.utils;

namespace com.melmedex.ingress.connector
{
    public class CSConnector
    {
        private static readonly XmlSerializer requestSerializer = new XmlSerializer(typeof(ConnectorRequest));
        private static readonly XmlSerializer responseSerializer = new XmlSerializer(typeof(ConnectorResponse));
        private readonly VariantFactory variantFactory = new VariantFactory();

        /// <param name="serverUrl">The server's address, e.g. http://127.0.0.1:8765/</param>
        public CSConnector(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; private set; }

        public VariantFactory VariantFactory
        {
            get { return variantFactory; }
        }

        public string Serialize(ConnectorRequest request)
        {
            return Utils.ToXml(requestSerializer, request);
        }

        public string Serialize(ConnectorResponse response)
        {
            return Utils.ToXml(responseSerializer, response);
        }

        public ConnectorRequest DeserializeRequest(string xml)
        {
            return (ConnectorRequest)Utils.FromXml(requestSerializer, xml);
        }

        public ConnectorResponse Deserialize(string xml)
        {
            return (ConnectorResponse)Utils.FromXml(responseSerializer, xml);
        }

        /// <summary>Sends a serialized request to the server and returns its serialized response.</summary>
        public string Execute(string request)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    return client.UploadString(ServerUrl, request);
                }
            }
            catch (WebException e)
            {
                throw new CSConnectorException("Server at " + ServerUrl + " did not answer: " + e.Message);
            }
        }

        public void CheckException(ConnectorResponse response)
        {
            if (response == null)
                throw new CSConnectorException("No response from the server");
            if (!string.IsNullOrEmpty(response.exception))
                throw new CSConnectorException(response.exception);
        }
    }
}
