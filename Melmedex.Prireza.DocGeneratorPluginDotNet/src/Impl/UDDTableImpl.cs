/*
 * Builds a "table" element whose first child is a title; attributes and column groups are added
 * after it, in call order.
 */
using System.Xml;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDTableImpl : UDDElementImpl, IUDDTable
    {
        /// <summary>
        /// Uses the base overload without a namespace URI and appends the title at once, so the
        /// title always precedes any group added later.
        /// </summary>
        public UDDTableImpl(string tabletitle, XmlDocument doc)
            : base("table", doc)
        {
            UDDTextElementImpl title = new UDDTextElementImpl("title", tabletitle, doc);
            this.AppendChild(title);
        }

        public void SetBgColor(string bgcolor)
        {
            SetAttribute("bgcolor", bgcolor);
        }

        public void SetFrame(string frame)
        {
            SetAttribute("frame", frame);
        }

        /// <summary>
        /// Nothing limits the number of groups; each call appends a new one with the given column
        /// count.
        /// </summary>
        public IUDDTableGroup AddTableGroup(int columns)
        {
            UDDTableGroupImpl tableGroup = new UDDTableGroupImpl(columns,this.OwnerDocument);
            this.AppendChild(tableGroup);
            return tableGroup;
        }

    }
}
