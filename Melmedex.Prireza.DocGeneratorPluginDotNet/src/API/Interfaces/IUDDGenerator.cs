/*
 * Declares a report generator: it exposes the document root, writes with optional validation,
 * produces HTML and PDF output, loads the matching transforms and reports the script and output
 * file paths.
 */
using System;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDGenerator
    {
        IUDDRoot GetDocumentRoot();

        bool Write(bool validate);

        void WriteHTML();

        void WritePDF();

        void LoadHTMLTransform();

        void LoadPDFTransform();

        String GetScriptPath();

        String GetOutputFilePath();

    }
}
