/*
 * Parses the XML reply of a dispatch method call into a VariantBlock tree. Initialize loads the
 * text, takes the root Variant element and builds blocks recursively, with arrays holding child
 * blocks. A null or empty reply leaves the value null, and ResponseType then reports VT_NULL.
 */
using System.Collections.Generic;
using System.Xml;
using Melmedex.Prireza.CoreCOMScripting.Util;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    public class DispatchMethodInvokeResponse
    {
        #region Data fields and constructor
        public DispatchMethodInvokeResponse()
        {
        }

        private VariantBlock _response;
        #endregion

        #region Accessors to the response
        public EVartype ResponseType
        {
            get
            {
                if(_response == null)
                    return EVartype.VT_NULL;

                return _response.ParameterVartype;
            }
        }

        public VariantBlock ResponseValue
        {
            get { return _response; }
        }
        #endregion

        #region Initialize from XML
        public void Initialize(string xmlResponse)
        {
            if (xmlResponse == null || xmlResponse.Length == 0)
            {
                _response = null;
                return;
            }

            XmlDocument response = new XmlDocument();
            // Disables external resolution, so DTDs and entities referenced by the reply are not
            // fetched.
            response.XmlResolver = null;
            response.LoadXml(xmlResponse);
            // A reply whose root element is not Variant yields null here, and BuildFromVariantNode
            // then throws.
            XmlNode variantNode = response.SelectSingleNode("Variant");
            _response = BuildFromVariantNode(variantNode);
        }
        #endregion

        #region Utilities used in Initialize
        private static EVartype _getVarType(XmlNode node)
        {
            XmlNode varTypeNode = node.SelectSingleNode("VARTYPE");
            // Prefers a VARTYPE child element and falls back to an attribute of the same name. If
            // neither exists, the attribute lookup returns null and reading Value throws
            // NullReferenceException.
            return (varTypeNode != null) ? (EVartype)int.Parse(varTypeNode.InnerText) : (EVartype)int.Parse(node.Attributes["VARTYPE"].Value);
        }

        private static string _getStringValue(XmlNode node)
        {
            XmlNode stringValue = node.SelectSingleNode("StringValue");
            return (stringValue != null) ? stringValue.InnerText : node.Attributes["StringValue"].Value;
        }

        private static VariantBlock BuildFromVariantNode(XmlNode node)
        {
            EVartype varType = _getVarType(node);
            // Read even for arrays, so every Variant node needs a StringValue element or
            // attribute.
            string stringValue = _getStringValue(node);
            // VT_ARRAY is tested as a bit flag, so any type with that bit set takes the array
            // path, where only the items are kept.
            if ((varType & EVartype.VT_ARRAY) != 0)
            {
                List<VariantBlock> items = null;
                XmlNode itemsNode = node.SelectSingleNode("SafeArrayItems");
                if (itemsNode != null)
                {
                    items = new List<VariantBlock>();
                    foreach (XmlNode itemNode in itemsNode.SelectNodes("Variant"))
                    {
                        items.Add(BuildFromVariantNode(itemNode));
                    }
                }
                // items stays null when SafeArrayItems is absent, which differs from an empty
                // list.
                return VariantBlock.VariantArray(items);
            }
            return VariantBlock.Simple(varType, stringValue);
        }
        #endregion
    }
}
