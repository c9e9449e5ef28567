/*
 * Declares the top of a document, which takes a title, a subtitle and sections, each section with
 * or without a subtitle.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDRoot
    {
        IUDDTextElement AddTitle(String title);
        IUDDTextElement AddSubTitle(String subtitle);
        IUDDSection AddSection(String sectiontitle);
        IUDDSection AddSection(String sectiontitle, String sectionsubtitle);
    }
}
