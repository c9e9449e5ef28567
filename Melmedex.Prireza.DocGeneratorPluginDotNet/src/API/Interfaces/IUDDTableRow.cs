/*
 * Declares how a row's cells are filled: by column, optionally by sub-row, with text, int or
 * Double values, or as one cell spanning a range of columns in a sub-row or a range of sub-rows in
 * a column. Each call returns the cell's text element for further styling.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDTableRow : IUDDElement
    {
        IUDDTextElement Add(int column, String text);
        IUDDTextElement Add(int column, int subrow, String text);
        IUDDTextElement Add(int column, int value);
        IUDDTextElement Add(int column, int subrow, int value);
        IUDDTextElement Add(int column, Double value);
        IUDDTextElement Add(int column, int subrow, Double value);
        IUDDTextElement AddSpanningColumns(int subrow, int columnstart, int columnend, String text);
        IUDDTextElement AddSpanningRows(int column, int subrowstart, int subrowend, String text);
    }
}
