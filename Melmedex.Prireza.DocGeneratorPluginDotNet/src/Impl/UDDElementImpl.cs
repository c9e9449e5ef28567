/*
 * Extends XmlElement with helpers that set the id and align attributes and append a processing
 * instruction made by the owner document. The two-argument constructor places the element in
 * UDDGenerator.xmlns with no prefix.
 */
using System.Xml;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl {
    public class UDDElementImpl : XmlElement, IUDDElement {
        public UDDElementImpl(string name, XmlDocument doc) : base("", name, UDDGenerator.xmlns, doc) {}

        public UDDElementImpl(string name, string nsURI, XmlDocument doc) : base("", name, nsURI, doc) {}

        public UDDElementImpl(string prefix, string name, string nsURI, XmlDocument doc) : base(prefix, name, nsURI, doc) {}

        public void SetID(string id) {
            SetAttribute("id", id);
        }

        /// <summary>
        /// Appends the instruction as this element's last child and returns it, so the caller can
        /// change it further.
        /// </summary>
        public XmlProcessingInstruction AddProcessingInstruction(string target, string data) {
            XmlProcessingInstruction pi = OwnerDocument.CreateProcessingInstruction(target, data);
            AppendChild(pi);
            return pi;
        }

        public void SetAlignment(string align) {
            SetAttribute("align", align);
        }
    }
}
