/*
 * Builds a "section" element whose first child is a "title" text element, optionally followed by a
 * "subtitle". Text, images and tables are appended as further children in the order the Add
 * methods are called. Each is created in the section's owner document and returned, so the caller
 * can keep styling or filling it.
 */
using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;


namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDSectionImpl : UDDElementImpl, IUDDSection
    {
        public UDDSectionImpl(string sectiontitle, XmlDocument doc) :
            base("section", doc)
        {
            UDDTextElementImpl titleelem = new UDDTextElementImpl("title",sectiontitle, doc);
            this.AppendChild(titleelem);
        }

        /// <summary>
        /// The subtitle is appended after the title, so the title stays the first child.
        /// </summary>
        public UDDSectionImpl(string sectiontitle, string sectionsubtitle, XmlDocument doc):
            base("section", doc)
        {
            UDDTextElementImpl titleelem = new UDDTextElementImpl("title", sectiontitle, doc);
            this.AppendChild(titleelem);

            UDDTextElementImpl subtitleelem = new UDDTextElementImpl("subtitle", sectionsubtitle, doc);
            this.AppendChild(subtitleelem);
        }

        #region IUDDSection Members

        /// <summary>
        /// The text node is placed directly in the section, not wrapped in an element.
        /// </summary>
        public IUDDText AddText(string text)
        {
            UDDTextImpl textelem = new UDDTextImpl(text, this.OwnerDocument);

            this.AppendChild(textelem);
            return textelem;
        }

        public IUDDImage AddImage(string imagetitle, string imagepath)
        {
            UDDImageImpl elem = new UDDImageImpl(imagetitle, imagepath, OwnerDocument);
            this.AppendChild(elem);
            return elem;
        }

        public IUDDTable AddTable(string tabletitle) 
        {
            UDDTableImpl elem = new UDDTableImpl(tabletitle, OwnerDocument);
            this.AppendChild(elem);
            return elem;
        }

        #endregion

    }
}
