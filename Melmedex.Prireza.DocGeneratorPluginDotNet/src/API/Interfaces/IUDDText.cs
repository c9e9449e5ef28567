/*
 * Declares text styling: plain, bold or italic emphasis, quote and block quote, size, and three
 * kinds of link target.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDText : IUDDBase
    {
        void SetEmphasis();
        void SetEmphasisBold();
        void SetEmphasisItalic();
        void SetQuote();
        void SetBlockquote();
        void SetSize(int size);
        void SetLink(String linkname);
        void SetEventLink(String linkname);
        void SetXLink(String href);
    }
}
