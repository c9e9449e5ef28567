/*
 * Text node that styles itself by wrapping itself in elements such as emphasis, quote or link
 * inside its current parent. It remembers the outermost wrapper it created and searches only from
 * there, so elements that were already around the text are not reused. Id and size are set as
 * attributes on whatever element directly contains the text.
 */
using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDTextImpl : XmlText, IUDDText
    {

        /// <summary>
        /// Null until the first wrapper is added, because a freshly created node has no parent when
        /// the constructor runs.
        /// </summary>
        private XmlNode m_ParentNode;

        // Constructor
        public UDDTextImpl(string text, XmlDocument doc) :
            base(text, doc)
        {
            m_ParentNode = this.ParentNode;
        }
 #region IUDDText Members
        /// <summary>
        /// Sets the attribute on the text's direct parent, which after styling is the innermost
        /// wrapper rather than the original container; nothing happens while the text has no
        /// element parent.
        /// </summary>
        public void SetID(string id) 
        {
            XmlElement parentElem = ParentNode as XmlElement;
            if (parentElem != null)
            {
                parentElem.SetAttribute("id", id);
            }
        }

        /// <summary>
        /// The instruction is returned even when the text has no parent and it was not attached
        /// anywhere.
        /// </summary>
        public XmlProcessingInstruction AddProcessingInstruction(string target,string data) 
        {
            // create the processing instruction element
            XmlProcessingInstruction elem = OwnerDocument.CreateProcessingInstruction(target, data);

            // add the element to the parent
            if (ParentNode != null)
            {
                ParentNode.AppendChild(elem);
            }

            // return the element
            return elem;
        }

        public void SetEmphasis()
        {
            // create the emphasis element in the parent
            XmlNode node = FindElement(m_ParentNode, "emphasis");
            // With no wrapper yet, m_ParentNode is null and the search returns null, so the first
            // styling call always wraps. Example: text inside a "text" element becomes text >
            // emphasis > text node, and emphasis is remembered as the outer wrapper.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("emphasis", OwnerDocument);
                AddElementToParent(elem);
            }
        }

        public void SetEmphasisBold() 
        {
            // A second call after SetEmphasis finds that emphasis, the remembered wrapper itself,
            // and only sets its role to "bold".
            XmlNode node = FindElement(m_ParentNode, "emphasis");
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
                if (xmlElem != null)
                {
                    xmlElem.SetAttribute("role", "bold");
                }
            }
        }

        public void SetEmphasisItalic()
        {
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
                if (xmlElem != null)
                {
                    xmlElem.SetAttribute("role", "italic");
                }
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
            // Goes on the innermost containing element, so calling this before or after styling
            // puts the attribute on different elements.
            XmlElement xmlElem = ParentNode as XmlElement;
            if (xmlElem != null)
            {
                xmlElem.SetAttribute("wordsize", size.ToString());
            }
        }

        public void SetLink(string linkname)
        {
            // set the link element

            XmlNode node = FindElement(m_ParentNode, "link");
            // An existing link keeps its old target.
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("link", OwnerDocument);
                elem.SetAttribute("linkend", linkname);
                AddElementToParent(elem);
            }
        }

        public void SetEventLink(string linkname) 
        {
            // set the link and id elements
            string id = "UDDEvent;" + linkname;

            // "Start" gives "UDDEvent;Start", used as the parent's id and as the link target;
            // SetID runs first, so the id lands on the element that contains the text before the
            // link wraps it.
            SetID(id);
            SetLink(id);
        }

        public void SetXLink(string href)
        {
            // set the xlink element

            XmlNode node = FindElement(m_ParentNode, "link");
            if (node == null)
            {
                UDDElementImpl elem = new UDDElementImpl("link", OwnerDocument);
                XmlAttribute hrefAttr = OwnerDocument.CreateAttribute("xlink", "href",UDDGenerator.xlink);
                hrefAttr.Value = href;
                elem.SetAttributeNode(hrefAttr);
                AddElementToParent(elem);
            }
        }

        #endregion

        /// <summary>
        /// Each new wrapper goes inside the previous innermost one: after SetEmphasis then SetQuote
        /// the tree is emphasis &gt; quote &gt; text, and m_ParentNode stays on emphasis.
        /// </summary>
        private void AddElementToParent(UDDElementImpl elem)
        {
            // add the element to the parent element of the text
            XmlNode parent = ParentNode;
            // Without a parent the text stays where it is and the new element is not attached.
            if (parent != null)
            {
                // remove text node
                parent.RemoveChild(this);

                // add the element to the parent
                parent.AppendChild(elem);

                // add the text node to the new element
                elem.AppendChild(this);

                // the outermost element added around the text holds the ones added later
                if (m_ParentNode == null)
                {
                    m_ParentNode = elem;
                }
            }

        }

        /// <summary>
        /// Same depth-first search as the text element's: the node is tested before its children
        /// and the first match in document order is returned.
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
