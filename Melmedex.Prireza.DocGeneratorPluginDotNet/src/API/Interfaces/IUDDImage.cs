/*
 * Declares an image element's setters for its file reference, format, width and depth, and three
 * kinds of link target.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDImage : IUDDElement
    {
        void SetFileRef(String fileref);
        void SetFormat(String format);
        void SetSize(String width, String depth);
        void SetLink(String linkname);
        void SetEventLink(String linkname);
        void SetXLink(String href);
    }
}
