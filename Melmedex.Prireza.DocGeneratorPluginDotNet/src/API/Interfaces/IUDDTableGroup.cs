/*
 * Declares a column group: it sets a column's width by index and adds header or content rows,
 * optionally with a row count.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDTableGroup : IUDDElement
    {
        void SetColumnWidth(int index, String width);
        IUDDTableRow AddHeader();
        IUDDTableRow AddHeader(int rows);
        IUDDTableRow AddContent();
        IUDDTableRow AddContent(int rows);
    }
}
