using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDImageImpl : UDDElementImpl, IUDDImage
    {
        private UDDElementImpl m_Screenshot, m_MediaObject, m_ImageObject, m_ImageData;


        public UDDImageImpl(string imagetitle, string imagepath, XmlDocument doc) :
            base("figure", doc)
        {
            // Add title elements
            UDDTextElementImpl titleElem = new UDDTextElementImpl("title",imagetitle, doc);
            this.AppendChild(titleElem);
            AddImageElements(imagepath,doc);
        }

        #region IUDDImage Members

        public void SetFileRef(string fileref)
        {
            // set the image file attribute
            m_ImageData.SetAttribute("fileref", fileref);
        }

        public void SetFormat(string format)
        {
            // set the image file format
            m_ImageData.SetAttribute("format", format);
        }

        public void SetSize(string width, string depth) 
        {
            // set the image file size
            m_ImageData.SetAttribute("width", width);
            m_ImageData.SetAttribute("depth", depth);
        }

        public void SetLink(string linkname)
        {
            XmlElement imagelink = ConvertToLink();

            if (imagelink == null)
            {
                return;
            }

            // create the linkend attribute
            imagelink.SetAttribute("linkend", linkname);
        }

        public void SetEventLink(string linkname) 
        {
            // set the link and id elements
            string id = "UDDEvent;" + linkname;

            SetID(id);
            SetLink(id);
        }

        public void SetXLink(string href) 
        {
            XmlElement imagelink = ConvertToLink();

            if (imagelink == null)
            {
                return;
            }

            // create the xlink attribute
            XmlAttribute hrefAttr = this.OwnerDocument.CreateAttribute("xlink", "href", UDDGenerator.xlink);
            hrefAttr.Value = href;
            imagelink.SetAttributeNode(hrefAttr);
        }

        #endregion

        private void AddImageElements(string imagepath, XmlDocument doc)
        {
            // create and add the screenshow element
            m_Screenshot = new UDDElementImpl("screenshot", doc);
            this.AppendChild(m_Screenshot);

            // create and add the mediaobject element
            m_MediaObject = new UDDElementImpl("mediaobject", doc);
            m_Screenshot.AppendChild(m_MediaObject);

            // create and add the imageobject element
            m_ImageObject = new UDDElementImpl("imageobject", doc);
            m_MediaObject.AppendChild(m_ImageObject);

            // create and add the imagedata element
            m_ImageData = new UDDElementImpl("imagedata", doc);
            m_ImageObject.AppendChild(m_ImageData);

            // set the imagedata fileref
            SetFileRef(imagepath);
        }
        private XmlElement ConvertToLink()
        {
            // convert the title into a link element
            XmlNodeList list = GetElementsByTagName("title");

            if (list.Count == 0)
            {
                return null;
            }

            XmlElement titleElem = (XmlElement)list[0];

            string titleText = titleElem.InnerText;

            // move the text to link element
            titleElem.InnerText = "";

            // find the link element or create one
            XmlElement imagelink;
            list = titleElem.GetElementsByTagName("link");
            if (list.Count == 0)
            {
                imagelink = new UDDElementImpl("link", OwnerDocument);
                titleElem.AppendChild(imagelink);
            }
            else
            {
                imagelink = (XmlElement)list[0];
            }
            imagelink.InnerText = titleText;

            return imagelink;
        }
    }
}
