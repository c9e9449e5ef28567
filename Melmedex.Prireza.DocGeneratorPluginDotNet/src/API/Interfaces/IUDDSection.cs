/*
 * Declares a section that takes text, a titled image from a path, and titled tables.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDSection : IUDDBase
    {
        IUDDText AddText(String text);

        IUDDImage AddImage(String imagetitle, String imagepath);

        IUDDTable AddTable(String tabletitle);
        
    }
}
