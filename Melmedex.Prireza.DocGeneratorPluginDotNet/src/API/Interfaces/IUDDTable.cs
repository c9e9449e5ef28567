/*
 * Declares a table's background colour and frame setters, and adding a column group by its column
 * count.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDTable : IUDDElement
    {
        void SetBgColor(String bgcolor);
        void SetFrame(String frame);
        IUDDTableGroup AddTableGroup(int columns);
    }
}
