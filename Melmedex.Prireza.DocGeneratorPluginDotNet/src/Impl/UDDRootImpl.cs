/*
 * Builds the top "article" element of a generated document in the namespace passed in. Each Add
 * method creates a child node in the same owner document, appends it to this element and returns
 * it. Children therefore appear in call order, and changes made through a returned object show up
 * in the tree. Nothing prevents repeated titles or subtitles.
 */
using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDRootImpl : UDDElementImpl, IUDDRoot
    {
        /// <summary>
        /// The element name is fixed as "article"; only the namespace URI and the owning document
        /// come from the caller.
        /// </summary>
        public UDDRootImpl(string nsURI, XmlDocument doc)
            : base("article", nsURI, doc)
        {
        }

        public IUDDTextElement AddTitle(string title)
        {
            UDDTextElementImpl uddTitle = new UDDTextElementImpl("title", title, this.OwnerDocument);
            this.AppendChild(uddTitle);
            return uddTitle;
        }

        public IUDDTextElement AddSubTitle(string subtitle)
        {
            UDDTextElementImpl uddSubTitle = new UDDTextElementImpl("subtitle", subtitle, this.OwnerDocument);
            this.AppendChild(uddSubTitle);
            return uddSubTitle;
        }

        public IUDDSection AddSection(string sectiontitle)
        {
            UDDSectionImpl section = new UDDSectionImpl(sectiontitle, this.OwnerDocument);
            this.AppendChild(section);
            return section;
        }

        public IUDDSection AddSection(string sectiontitle, string sectionsubtitle)
        {
            UDDSectionImpl section = new UDDSectionImpl(sectiontitle, sectionsubtitle, this.OwnerDocument);
            this.AppendChild(section);
            return section;
        }
    }
}
