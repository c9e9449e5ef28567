/*
 * Turns a generated XML file into HTML or PDF and checks XML against a schema. On other platforms
 * an XslCompiledTransform, loaded first by LoadXslCompiledTransform, runs the XSLT in-process.
 * When IsLinux is true, the external xsltproc command runs the stylesheets instead and the
 * transform object stays unloaded. PDF output takes two stages: the XML becomes an intermediate
 * .fo file, then the fopExe program renders the PDF. Failures of the external programs are
 * reported through NGDesktop.AddErrorMessage, not thrown.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Diagnostics;
using System.Net;
using System.IO;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    public static class UDDTransForm
    {
        /// <summary>
        /// 4 and 6 are the PlatformID values Unix and MacOSX, so this is also true on macOS; 128 is
        /// accepted as well.
        /// </summary>
        public static bool IsLinux
        {
            get
            {
                int p = (int)Environment.OSVersion.Platform;
                return (p == 4) || (p == 6) || (p == 128);
            }
        }

        public static void LoadXslCompiledTransform(XslCompiledTransform transformObject, String xslFile)
        {
            //load the XSL Compiled Transform with the specified XSL File; on Linux xsltproc transforms instead
            if (IsLinux)
            {
                return;
            }
            // The stylesheet may contain a DTD, and Auto conformance lets the reader accept a
            // fragment as well as a full document.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = false;
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Auto;

            XmlReader reader = XmlReader.Create(xslFile, settings);

            // Enables the XSLT document() function but not embedded script blocks. The resolver,
            // using the default network credentials, fetches any files the stylesheet imports,
            // includes or loads through document().
            XsltSettings xsltsettings = new XsltSettings(true, false);
            XmlUrlResolver xmlresolver = new XmlUrlResolver();
            xmlresolver.Credentials = CredentialCache.DefaultCredentials;
            try
            {
                transformObject.Load(reader, xsltsettings, xmlresolver);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Writes htmlFile from xmlFile using xslHtml: by xsltproc on Linux, otherwise by the
        /// loaded transformObject. Problems on the xsltproc path are logged, and the method returns
        /// without throwing.
        /// </summary>
        public static void WriteHTML(XslCompiledTransform transformObject, String xslHtml, String xmlFile, String htmlFile)
        {
            if (IsLinux)
            {
                string proc = "xsltproc";
                // Each path is wrapped in double quotes so that spaces survive, e.g. -o "out
                // dir/r.html" "r.xsl" "r.xml".
                string args = "-o \"" + htmlFile + "\" \"" + xslHtml + "\" \"" + xmlFile + "\"";
                // Success needs both a zero exit code and the output file on disk; -1 from
                // RunExternalProc also counts as failure.
                if (RunExternalProc(proc, args) != 0 || !File.Exists(htmlFile))
                {
                    NGDesktop.AddErrorMessage(
                        "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GenerateFuncImpl - " +
                        "xsltproc failed for " + Path.GetFileName(htmlFile));
                    return;
                }
            }
            else
            {
                // Without a loaded transform, nothing is written and no error is reported.
                if (transformObject == null)
                {
                    return;
                }

                XmlReaderSettings xmlreadersettings = new XmlReaderSettings();
                xmlreadersettings.ProhibitDtd = false;
                xmlreadersettings.ConformanceLevel = System.Xml.ConformanceLevel.Auto;

                XmlWriterSettings xmlwritersettings = new XmlWriterSettings();
                xmlwritersettings.ConformanceLevel = System.Xml.ConformanceLevel.Auto;

                XmlReader xmlreader = XmlReader.Create(xmlFile, xmlreadersettings);
                XmlWriter xmlwriter = XmlWriter.Create(htmlFile, xmlwritersettings);
                try
                {
                    transformObject.Transform(xmlreader, xmlwriter);
                }
                finally
                {
                    // Both are closed even if Transform throws; closing the writer flushes its
                    // output to htmlFile.
                    xmlreader.Close();
                    xmlwriter.Close();
                }
            }
        }


        /// <summary>
        /// Starts proc with the given arguments, blocks with no timeout until it exits and returns
        /// its exit code. If starting or waiting throws, the exception is logged and -1 is
        /// returned.
        /// </summary>
        public static int RunExternalProc(string proc, string arguments)
        {
            Process p = new Process();
            p.StartInfo.FileName = proc;
            p.StartInfo.Arguments = arguments;
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            try
            {
                p.Start();
                p.WaitForExit();
            }
            catch (System.Exception s)
            {
                NGDesktop.AddErrorMessage(s, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GenerateFuncImpl");
                p.Close();
                return -1;
            }
            int exitcode = p.ExitCode;
            p.Close();
            return exitcode;
        }

        /// <summary>
        /// The .fo file sits beside the XML file, e.g. C:\out\report.xml gives C:\out\report.fo;
        /// fopExe then renders pdfFile from it.
        /// </summary>
        public static void WritePDF(XslCompiledTransform transformObject, String xslFo, String xmlFile, String pdfFile, string fopExe)
        {
            //write the pdf from the specified XML file, containing that has added style information from the XSL-FO formatting object

            string foFile = Path.ChangeExtension(xmlFile, ".fo");

            if (IsLinux)
            {
                string proc = "xsltproc";
                string args = "-o \"" + foFile + "\" \"" + xslFo + "\" \"" + xmlFile + "\"";
                if (RunExternalProc(proc, args) != 0 || !File.Exists(foFile))
                {
                    NGDesktop.AddErrorMessage(
                        "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GenerateFuncImpl - " +
                        "xsltproc failed for " + Path.GetFileName(foFile));
                    return;
                }
            }
            else
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ProhibitDtd = false;
                readerSettings.ConformanceLevel = System.Xml.ConformanceLevel.Auto;

                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.ConformanceLevel = System.Xml.ConformanceLevel.Auto;

                XmlReader xmlReader = XmlReader.Create(xmlFile, readerSettings);
                XmlWriter xmlWriter = XmlWriter.Create(foFile, writerSettings);
                try
                {
                    transformObject.Transform(xmlReader, xmlWriter);
                }
                finally
                {
                    xmlReader.Close();
                    xmlWriter.Close();
                }
            }

            // fop.log goes into the .fo file's directory, so runs that share a directory also
            // share one log name.
            string logFile = Path.Combine(Path.GetDirectoryName(foFile), "fop.log");
            // Sets the variable for this process, so the FOP process started here inherits it, and
            // it stays set for later calls; -Xmx is the Java maximum-heap option.
            Environment.SetEnvironmentVariable("FOP_OPTS","-Xmx1000m");
            string fopArgs = "-fo \"" + foFile + "\" -pdf \"" + pdfFile + "\" > \"" + logFile + "\" 2>&1";
            if (IsLinux)
            {
                fopArgs = "-fo \"" + foFile + "\" -pdf \"" + pdfFile + "\"";
            }
            int exitCode = RunExternalProc(fopExe, fopArgs);
            // Only on success are the intermediate .fo file and the log removed; on failure they
            // stay on disk beside the XML.
            if (exitCode == 0)
            {
                File.Delete(foFile);
                File.Delete(logFile);
            }
            else
            {
                NGDesktop.AddErrorMessage("Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GenerateFuncImpl - PDF write failed in FO processing");
                return;
            }
        }

        /// <summary>
        /// Loads xmlFile through a reader that validates against xsdFile, then validates the loaded
        /// document again with a handler that prints to the console. Errors met while loading
        /// throw, because the reader settings have no handler; errors reported by Validate are only
        /// printed. Every path that returns gives true.
        /// </summary>
        public static bool ValidateXml(string xsdFile, string xmlFile)
        {
            //validate the XML according to the schema specified by the file
            XmlReaderSettings settings = new XmlReaderSettings();

            // A null namespace takes the target namespace from the schema file itself.
            settings.Schemas.Add(null, xsdFile);
            settings.ValidationType = ValidationType.Schema;

            XmlReader schemareader = XmlReader.Create(xmlFile, settings);
            try
            {
                XmlDocument schemadom = new XmlDocument();
                schemadom.Load(schemareader);

                ValidationEventHandler Eventhandler = new ValidationEventHandler(ValidationEventHandler);

                schemadom.Validate(Eventhandler);
            }
            finally
            {
                schemareader.Close();
            }

            return true;
        }

        /// <summary>
        /// Writes errors and warnings to standard output; they neither stop validation nor change
        /// ValidateXml's result.
        /// </summary>
        static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    {
                        Console.WriteLine("Error: {0}", e.Message);
                        break;
                    }
                case XmlSeverityType.Warning:
                    {
                        Console.WriteLine("Warning {0}", e.Message);
                        break;
                    }
            }
        }
    }
}
