/*
 * Wraps a text node in a named element (default "text") and styles it by nesting further elements
 * between that element and the text. Each styling call searches from the element downward for an
 * existing wrapper of that name and only wraps the text again when none is found; an existing
 * emphasis just gets its role changed. Wrappers nest inward: after SetEmphasis then SetQuote the
 * tree is element > emphasis > quote > text. Color is kept as two processing instructions on the
 * element itself.
 */
using System;

using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDTextElementImpl : UDDElementImpl, IUDDTextElement
    {
        /// <summary>
        /// The text node being styled; wrappers are always inserted between it and its current
        /// parent.
        /// </summary>
        private UDDTextImpl m_BaseText;
        /// <summary>
        /// Created on the first SetColor call and then reused, so repeated calls never add
        /// duplicate instructions.
        /// </summary>
        private XmlProcessingInstruction m_HtmlColor, m_FoColor;
        private XmlNode m_ParentNode;

        public UDDTextElementImpl(string name, string text, XmlDocument doc) :
            base(name, doc)
        {
            m_BaseText = new UDDTextImpl(text, OwnerDocument);
            this.AppendChild(m_BaseText);
            // Right after AppendChild the text's parent is this element, so searches start here
            // and cover this element and everything nested under it.
            m_ParentNode = m_BaseText.ParentNode;
        }

        public UDDTextElementImpl(string text, XmlDocument doc) :
            base("text", doc)
        {
            m_BaseText = new UDDTextImpl(text, OwnerDocument);
            this.AppendChild(m_BaseText);
            m_ParentNode = m_BaseText.ParentNode;
        }
 #region IUDDTextElement Members

        public UDDTextImpl BaseText
        {
            get { return m_BaseText; }
        }

        public void SetColor(string color)
        {
            // Convert named colors into hex colors
            string hexColor = color;
            // Known names map to hex strings; any other value, such as one already in hex form, is
            // passed through unchanged. Example: "red" becomes "#FF0000" and then the data string
            // bgcolor="#FF0000".
            if (color == "black")
            {
                hexColor = "#000000"; 
            }
            else if (color == "red")
            {
                hexColor = "#FF0000";
            }
            else if (color == "green")
            {
                hexColor = "#00FF00";
            }
            else if (color == "blue")
            {
                hexColor = "#0000FF";
            }
            else if (color == "gray" || color == "grey")
            {
                hexColor = "#F8F8F8";
            }
            else if (color == "darkgray")
            {
                hexColor = "#E8E8E8";
            }

            hexColor = "bgcolor=\"" + hexColor + "\"";

            // Add Processing Instructions to Color the background
            if (m_HtmlColor == null)
            {
                // The same bgcolor data goes into two instructions, one with target "dbhtml" and
                // one with "dbfo", both appended after the element's existing children.
                m_HtmlColor = new UDDPIImpl("dbhtml", hexColor, OwnerDocument);
                AppendChild(m_HtmlColor);
            }
            else
            {
                m_HtmlColor.Data = hexColor;
            }

            // Add Processing Instructions to Color the background
            if (m_FoColor == null)
            {
                m_FoColor = new UDDPIImpl("dbfo", hexColor, OwnerDocument);
                AppendChild(m_FoColor);
            }
            else
            {
                m_FoColor.Data = hexColor;
            }
        }

        public void SetEmphasis() 
        {
            // set the regular emphasis
            XmlNode node = FindElement(m_ParentNode, "emphasis");
            // Adds a plain emphasis only when no emphasis exists yet; an existing bold or italic
            // emphasis is left as it is.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("emphasis", OwnerDocument);
                AddElementToParent(elem);
            }
        }

        public void SetEmphasisBold() 
        {
            // set the bold emphasis
            XmlNode node = FindElement(m_ParentNode, "emphasis");
            // If an emphasis already exists, only its role is overwritten, so calling
            // SetEmphasisItalic afterwards turns the same element italic instead of nesting a
            // second emphasis.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("emphasis", OwnerDocument);
                elem.SetAttribute("role", "bold");
                AddElementToParent(elem);
            }
            else
            {
                // change the attribute of the found node
                XmlElement xmlElem = node as XmlElement;
                xmlElem.SetAttribute("role", "bold");
            }
        }

        public void SetEmphasisItalic()
        {
            // set the italic emphasis
            XmlNode node = FindElement(m_ParentNode, "emphasis");
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("emphasis", OwnerDocument);
                elem.SetAttribute("role", "italic");
                AddElementToParent(elem);
            }
            else
            {
                // change the attribute of the found node
                XmlElement xmlElem = node as XmlElement;
                xmlElem.SetAttribute("role", "italic");
            }
        }

        public void SetQuote() 
        {
            XmlNode node = FindElement(m_ParentNode, "quote");
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("quote", OwnerDocument);
                AddElementToParent(elem);
            }
        }

        public void SetBlockquote() 
        {
            XmlNode node = FindElement(m_ParentNode, "blockquote");
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("blockquote", OwnerDocument);
                AddElementToParent(elem);
            }
        }

        public void SetSize(int size) 
        {
            // The size attribute goes on this element itself, not on a wrapper.
            SetAttribute("wordsize", size.ToString());
        }

        public void SetLink(string linkname)
        {
            // set the link element

            XmlNode node = FindElement(m_ParentNode, "link");
            // When a link already exists, its target is not changed and the new name is ignored.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("link", OwnerDocument);
                elem.SetAttribute("linkend",linkname);
                AddElementToParent(elem);
            }
        }
        public void SetEventLink(string linkname) 
        {
            // set the link and id elements
            string id = "UDDEvent;" + linkname;

            // The prefixed string is passed both to SetID and to SetLink; for example "Start"
            // gives "UDDEvent;Start".
            SetID(id);
            SetLink(id);
        }

        public void SetXLink(string href)
        {
            // set the xlink element

            XmlNode node = FindElement(m_ParentNode, "link");
            // A link already created by SetLink or an earlier call blocks this one, so no href is
            // added.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("link", OwnerDocument);
                XmlAttribute hrefAttr = OwnerDocument.CreateAttribute("xlink", "href", UDDGenerator.xlink);
                hrefAttr.Value = href;
                elem.SetAttributeNode(hrefAttr);
                AddElementToParent(elem);
            }
        }
#endregion

        private void AddElementToParent(UDDElementImpl elem)
        {
            // add the element to the parent element of the text
            XmlNode parent = m_BaseText.ParentNode;
            // The text is detached, the new element is appended at the end of the old parent, and
            // the text is moved into it; with no parent nothing happens and the element is
            // dropped.
            if (parent != null)
            {
                // remove text node
                parent.RemoveChild(m_BaseText);

                // add the element to the parent
                parent.AppendChild(elem);

                // add the text node to the new element
                elem.AppendChild(m_BaseText);
            }

        }

        /// <summary>
        /// Depth-first search in document order that returns the first node with the given name,
        /// testing the node itself before its children; a null node gives null.
        /// </summary>
        private XmlNode FindElement(XmlNode node, string name)
        {
            // if the node's name matches, return it
            if (node != null)
            {
                if (node.Name == name)
                {
                    return node;
                }

                // else continue the search to its child nodes
                if (node.HasChildNodes)
                {
                    foreach (XmlNode childnode in node.ChildNodes)
                    {
                        if (childnode != null)
                        {
                            XmlNode retnode = FindElement(childnode, name);
                            if (retnode != null)
                            {
                                return retnode;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
