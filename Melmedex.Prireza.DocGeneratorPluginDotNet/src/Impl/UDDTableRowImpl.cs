/*
 * Builds a table row element that holds one or more "row" sub-row children and fills them with
 * "entry" text cells. Each Add overload turns its value into text and ends in AddTextInRow. That
 * method needs the row to sit directly under a UDDTableGroupImpl, because it reads the group's
 * NumColumns. The spanning helpers add a cell first and then tag it with namest/nameend or
 * morerows attributes.
 */
using System;
using System.Xml;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl {
    public class UDDTableRowImpl : UDDElementImpl, IUDDTableRow {
        /// <summary>
        /// Count of sub-rows made by the constructor; the sub-row indexes passed to Add and the
        /// spanning helpers are checked against it.
        /// </summary>
        private int m_SubRows = 1;

        public UDDTableRowImpl(string rowtype, XmlDocument doc) : base(rowtype, doc) {
            // Add a sub-row by default
            UDDElementImpl rowElement = new UDDElementImpl("row", doc);
            AppendChild(rowElement);
        }

        /// <summary>
        /// A subrows value of 0 or less appends no sub-row, so later Add calls that target a
        /// sub-row return null.
        /// </summary>
        public UDDTableRowImpl(string rowtype, int subrows, XmlDocument doc) : base(rowtype, doc) {
            m_SubRows = subrows;
            for (int i=0;i<m_SubRows;i++) {
                UDDElementImpl rowElement = new UDDElementImpl("row", doc);
                AppendChild(rowElement);
            }
        }

        public IUDDTextElement Add(int column, string text) {            
            // Always writes into the first sub-row; if there is none, FirstChild is null and the
            // result is null.
            XmlNode subrownode = FirstChild;
            return AddTextInRow(column, text, subrownode);
        }

        public IUDDTextElement Add(int column, int subrow, string text) {            
            // An out-of-range sub-row index returns null instead of throwing.
            if (subrow >= m_SubRows || subrow >= ChildNodes.Count)
                return null;
            XmlNode subrownode = ChildNodes.Item(subrow);
            return AddTextInRow(column, text, subrownode);
        }

        public IUDDTextElement Add(int column, int value) {            
            return Add(column, value.ToString());
        }

        public IUDDTextElement Add(int column, int subrow, int value) {
            return Add(column, subrow, value.ToString());
        }

        public IUDDTextElement Add(int column, double value) {            
            // The invariant culture keeps a dot as the decimal mark in every locale, so 2.5
            // becomes "2.5".
            return Add(column, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public IUDDTextElement Add(int column, int subrow, double value) {            
            return Add(column, subrow, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Adds elements between namest and nameend style attributes.
        public IUDDTextElement AddSpanningColumns(int subrow, int columnstart, int columnend, string text) {
            if (subrow >= m_SubRows || subrow >= ChildNodes.Count)
                return null;

            UDDTableGroupImpl group = ParentNode as UDDTableGroupImpl;
            if (group == null)
                return null;

            UDDTextElementImpl elem = null;
            // The cell is added only when both column indexes are below NumColumns; otherwise null
            // is returned.
            if (columnstart < group.NumColumns && columnend < group.NumColumns) {
                elem = Add(columnstart, subrow, text) as UDDTextElementImpl;
                elem.SetAttribute("namest", columnstart.ToString());
                elem.SetAttribute("nameend", columnend.ToString());
            }
            return elem;
        }

        // Adds elements between subrowstart and subrowend in the specified column
        public IUDDTextElement AddSpanningRows(int column, int subrowstart, int subrowend, string text) {
            // Example: subrowstart 1 and subrowend 2 give morerows 2, which is written as
            // morerows="1", meaning the cell covers one sub-row beyond its own.
            int morerows = subrowend - subrowstart + 1;
            if (morerows <= 0 || morerows > m_SubRows || subrowstart >= m_SubRows || subrowend >= m_SubRows)
                return null;
                    
            UDDTextElementImpl elem = Add(column, subrowstart, text) as UDDTextElementImpl;
            if (elem == null)
                return null;
            int morerowsCount = morerows -1;
            elem.SetAttribute("morerows", morerowsCount.ToString());
            return elem;
        }

        private IUDDTextElement AddTextInRow(int column, string text, XmlNode subrownode) {
            if (subrownode == null)
                return null;

            UDDTableGroupImpl group = ParentNode as UDDTableGroupImpl;
            if (group == null)
                return null;

            UDDTextElementImpl entryElement = new UDDTextElementImpl("entry", text, OwnerDocument);
            // A column at or beyond NumColumns is not inserted, yet the detached entry element is
            // still returned.
            if (column < group.NumColumns) {
                // Example: column 3 in a sub-row with one entry is appended as the second entry,
                // so colname records which column it belongs to.
                if (column >= subrownode.ChildNodes.Count)
                {
                    // name the column: the sub-row may hold fewer entries than the columns before it
                    entryElement.SetAttribute("colname", column.ToString());
                    subrownode.AppendChild(entryElement);
                }
                else
                {
                    // Otherwise the entry already at that position is replaced, so adding twice to
                    // one column keeps only the latest text.
                    XmlNode xnode = subrownode.ChildNodes.Item(column);
                    if (xnode != null)
                        subrownode.ReplaceChild(entryElement, xnode);
                }
            }
            return entryElement;
        }



    }
}
