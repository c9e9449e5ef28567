/*
 * Is itself the XML document being generated. The constructor adds a DocBook 5 root element and
 * resolves the schema, stylesheet and Fop paths; callers then fill the root, save it with Write
 * and turn the saved file into HTML or PDF. Compiled XSLT transforms are kept in
 * Plugin.m_HtmlTransformObject and Plugin.m_FoTransformObject rather than in the instance, so
 * every generator shares them and they load once unless explicitly reloaded. Paths passed as empty
 * arguments fall back to named properties in the property list.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl;

using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;

using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    public class UDDGenerator : XmlDocument, IUDDGenerator
    {
        #region Private Members

        /// <summary>
        /// Paths are resolved once by the constructor; only the script and output paths can be
        /// changed later through their properties.
        /// </summary>
        private string m_ScriptPath, m_OutputFile, m_XsdFile, m_XslHtml, m_XslFo, m_FopExe;
        public const string xmlns ="http://docbook.org/ns/docbook";
        public const string xlink = "http://www.w3.org/1999/xlink";
        /// <summary>
        /// Data for the xml-model instruction that Write places before the root, naming a RELAX NG
        /// schema.
        /// </summary>
        public const string xmlmodel = "href='http://www.oasis-open.org/docbook/xml/5.0/rng/docbook.rng' schematypens='http://relaxng.org/ns/structure/1.0'";

        #endregion

        // constructor
        public UDDGenerator(string scriptPath, string outputFile, PropList propList, string xsdFile, string xslHtml, string xslFo, string foExe)
        {
            UDDRootImpl root = new UDDRootImpl(xmlns,this);
            root.SetAttribute("version", "5.0");
            // Declares the xlink prefix on the root so attributes that images and text create in
            // the UDDGenerator.xlink namespace serialize with that prefix.
            root.SetAttribute("xmlns:xlink",xlink);

            this.AppendChild(root);

            // XSD file
            if (String.IsNullOrEmpty(xsdFile))
            {
                // An empty or null argument means the property list is consulted; a missing
                // property leaves the path null.
                ITextProperty textProp = propList.GetTextProperty("XML Schema File");
                if (textProp != null)
                {
                    m_XsdFile = textProp.Text;
                }
            }
            else
            {
                m_XsdFile = xsdFile;
            }

            m_ScriptPath = scriptPath;
            m_OutputFile = outputFile;

            // HTML
            if (String.IsNullOrEmpty(xslHtml))
            {
                ITextProperty textProp = propList.GetTextProperty("XSLT Stylesheet (Html)");
                if (textProp != null)
                {
                    m_XslHtml = textProp.Text;
                }
            }
            else
            {
                m_XslHtml = xslHtml;
            }

            // PDF
            if (String.IsNullOrEmpty(xslFo))
            {
                ITextProperty textProp = propList.GetTextProperty("XSLT Stylesheet (Pdf)");
                if (textProp != null)
                {
                    m_XslFo = textProp.Text;
                }
            }
            else
            {
                m_XslFo = xslFo;
            }

            // Does fop exist?
            if (String.IsNullOrEmpty(foExe))
            {
                ITextProperty textProp = propList.GetTextProperty("Fop Executable (Pdf)");
                if (textProp != null)
                {
                    string fopPath = textProp.Text;
                    // A Fop path from the property list is kept only if the file exists, while an
                    // explicit foExe argument is taken without that check; a null m_FopExe later
                    // makes WritePDF stop with an error.
                    if (System.IO.File.Exists(fopPath))
                    {
                        m_FopExe = fopPath;
                    }
                }
            }
            else
            {
                m_FopExe = foExe;
            }


            // Only the presence of the property is tested, not its text: if it exists, both
            // transforms are reloaded from the stylesheets just resolved, replacing whatever the
            // shared fields held. This must come after the stylesheet paths are set.
            ITextProperty prop = propList.GetTextProperty("Clear Cache");
            if (prop != null)
            {
                // clear the cache, insures we use latest version
                LoadHTMLTransform();
                LoadPDFTransform();
            }
        }

        #region IUDDGenerator Members

        public string ScriptPath
        {
            get
            {
                return m_ScriptPath;
            }
            set
            {
                m_ScriptPath = value;
            }
        }

        public string OutputFile
        {
            get
            {
                return m_OutputFile;
            }
            set
            {
                m_OutputFile = value;
            }
        }

        public bool ReadTemplateFromScript()
        {
            return true;
        }

        public IUDDRoot GetDocumentRoot()
        {
            // return the singular root element
            return (IUDDRoot)FirstChild;
        }

        public bool Write(bool validate)
        {
            // write the xml declaration tag
            XmlDeclaration declaration = this.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The declaration goes before the root and the xml-model instruction right after the
            // declaration, giving declaration, instruction, root in that order.
            this.InsertBefore(declaration, this.DocumentElement);

            // write the xml model id tag
            XmlProcessingInstruction model = this.CreateProcessingInstruction("xml-model",xmlmodel);
            this.InsertAfter(model, declaration);

            // write the file

            XmlTextWriter writer = new XmlTextWriter(OutputFile, null);
            // The finally block closes the writer, and with it the output file, even when Save
            // throws.
            try
            {
                writer.Formatting = Formatting.Indented;
                this.Save(writer);
            }
            finally
            {
                writer.Close();
            }

            return true;
        }

        public void WriteHTML()
        {
            // instantiate the transform if necessary
            if (Plugin.m_HtmlTransformObject == null)
            {
                // A transform is only loaded here when none exists, so a stylesheet change is
                // picked up only after LoadHTMLTransform or a constructor call with "Clear Cache".
                Plugin.m_HtmlTransformObject = new XslCompiledTransform();
                UDDTransForm.LoadXslCompiledTransform(Plugin.m_HtmlTransformObject, m_XslHtml);
            }
            if (Plugin.m_HtmlTransformObject != null)
            {
                // Output sits next to the XML file with the extension swapped, e.g.
                // "out/report.xml" becomes "out/report.html"; the XML path is passed alongside it.
                string output = Path.ChangeExtension(OutputFile, ".html");
                UDDTransForm.WriteHTML(Plugin.m_HtmlTransformObject, m_XslHtml, OutputFile, output);
            }
        }

        public void WritePDF()
        {
            // A missing Fop executable is reported through NGDesktop, and no transform is loaded
            // or run.
            if (m_FopExe == null)
            {
                NGDesktop.AddErrorMessage("Fop executable not found. Cannot generate PDF document!");
                return;
            }

            // instantiate the transform if necessary
            if (Plugin.m_FoTransformObject == null)
            {
                Plugin.m_FoTransformObject = new XslCompiledTransform();
                UDDTransForm.LoadXslCompiledTransform(Plugin.m_FoTransformObject, m_XslFo);
            }
            if (Plugin.m_FoTransformObject != null)
            {
                // Same naming rule as HTML: "out/report.xml" gives "out/report.pdf".
                string output = Path.ChangeExtension(OutputFile, ".pdf");
                UDDTransForm.WritePDF(Plugin.m_FoTransformObject, m_XslFo, OutputFile, output, m_FopExe);
            }
        }
        /// <summary>
        /// Unlike WriteHTML, this reloads the stylesheet every time, reusing the existing shared
        /// transform object if there is one.
        /// </summary>
        public void LoadHTMLTransform()
        {
            // instantiate the transform if necessary
            if (Plugin.m_HtmlTransformObject == null)
            {
                Plugin.m_HtmlTransformObject = new XslCompiledTransform();
            }

            // reload the transform
            UDDTransForm.LoadXslCompiledTransform(Plugin.m_HtmlTransformObject, m_XslHtml);
        }
        public void LoadPDFTransform()
        {
            // instantiate the transform if necessary
            if (Plugin.m_FoTransformObject == null)
            {
                Plugin.m_FoTransformObject = new XslCompiledTransform();
            }

            // reload the transform
            UDDTransForm.LoadXslCompiledTransform(Plugin.m_FoTransformObject, m_XslFo);
        }

        public string GetScriptPath()
        {
            // Returns only the directory part, e.g. "a/b/script.txt" gives "a/b".
            return Path.GetDirectoryName(m_ScriptPath);
        }

        public string GetOutputFilePath()
        {
            // Directory part of the output file, e.g. "out/report.xml" gives "out".
            return Path.GetDirectoryName(m_OutputFile);
        }
        #endregion

    }
}
