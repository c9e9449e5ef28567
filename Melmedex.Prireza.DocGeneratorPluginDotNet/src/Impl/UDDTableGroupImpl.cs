using System;
using System.Linq;

using System.Xml;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDTableGroupImpl : UDDElementImpl, IUDDTableGroup
    {
        private int m_Columns;
        public UDDTableGroupImpl(int columns, XmlDocument doc) :
            base("tgroup", doc)
        {
            // store the number of columns and set the attribute
            m_Columns = columns;
            SetAttribute("cols",columns.ToString());

            // add the column specifications
            AddColumnElements(doc);
        }


        #region IUDDTableGroup Members

        public int NumColumns
        {
            get
            {
                return m_Columns;
            }
        }

        public void SetColumnWidth(int index, string width) 
        {
            // valid column index check
            if (index >= m_Columns)
            {
                return;
            }

            // valid child element check
            if (index >= ChildNodes.Count)
            {
                return;
            }

            // set the column width attribute
            UDDElementImpl colspec = ChildNodes.Item(index) as UDDElementImpl;
            if (colspec == null)
            {
                return;
            }

            colspec.SetAttribute("colwidth", width);

        }

        public IUDDTableRow AddHeader()
        {
            // add a table header elelemt
            UDDTableRowImpl row = new UDDTableRowImpl("thead",OwnerDocument);

            this.AppendChild(row);


            return row;
        }

        public IUDDTableRow AddHeader(int rows)
        {
            // add a table header elelemt
            UDDTableRowImpl row = new UDDTableRowImpl("thead", rows, OwnerDocument);

            this.AppendChild(row);


            return row;
        }

        public IUDDTableRow AddContent()
        {
            // add a table body elelemt
            UDDTableRowImpl row = new UDDTableRowImpl("tbody", OwnerDocument);

            this.AppendChild(row);


            return row;
        }

        public IUDDTableRow AddContent(int rows)
        {
            // add a table body elelemt
            UDDTableRowImpl row = new UDDTableRowImpl("tbody", rows, OwnerDocument);

            this.AppendChild(row);


            return row;
        }

        #endregion

        private void AddColumnElements(XmlDocument doc)
        {
            // create a column spec element for each column
            for (int i = 0; i < m_Columns; i++)
            {
                UDDElementImpl colspec = new UDDElementImpl("colspec", OwnerDocument);
                string index = i.ToString();

                // set the attributes
                colspec.SetAttribute("colnum", index);
                colspec.SetAttribute("colname", index);
                colspec.SetAttribute("colwidth", "1*");

                this.AppendChild(colspec);
            }
        }
    }
}
