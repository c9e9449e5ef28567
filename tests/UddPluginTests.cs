/*
 * Tests the document plug-in in two ways: through udd commands to the host, checking replies and
 * written files, and directly through UDDGenerator and UDDXmlUtil. SetUp loads the example Python
 * extension into a fresh host and empties a temp folder of its own, so every report a test reads
 * was written by that test. Generate runs the generate callback with the example inputs, property
 * list and data, then returns the XML report path. The HTML and PDF are expected beside that file
 * under the same base name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The document plug-in, driven through its registered callbacks by the stand-in host.
    /// </summary>
    [TestFixture]
    public class UddPluginTests
    {
        private Host _host;
        private string _ext;
        /// <summary>
        /// Folder for the reports; it is deleted and created again before every test.
        /// </summary>
        private string _dir;

        [SetUp]
        public void SetUp()
        {
            _host = PluginCoreTests.QuietHost();
            _ext = PluginCoreTests.Example("udd_extension.py");
            _dir = Path.Combine(Path.GetTempPath(), "prireza-tests", "udd");
            // Removes reports left by an earlier run, so a file a test finds cannot be stale.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
            Directory.CreateDirectory(_dir);
            // Each test below relies on this extension being registered with the document plug-in.
            Assert.That(_host.Run("load-ext " + _ext + " " + Host.UddPlugin), Does.StartWith("load-ext: true description \"Example report"));
        }

        private string Udd(string callback, string args = "")
        {
            // With no args the command ends in a trailing space. Carriage returns are removed so
            // multi-line replies compare against \n.
            return _host.Run("udd " + callback + " " + _ext + " " + args).Replace("\r", "");
        }

        private string Generate(string ext)
        {
            string output = Path.Combine(_dir, "report.xml");
            // The arguments are, in order: extension, inputs XML, output path, property list XML
            // and data file. The reply must be exactly "udd: generate true".
            Assert.That(_host.Run("udd generate " + ext + " " + PluginCoreTests.Example("udd_inputs.xml") + " " + output + " " +
                PluginCoreTests.Example("udd_proplist.xml") + " " + PluginCoreTests.Example("udd_data.txt")), Is.EqualTo("udd: generate true"));
            return output;
        }

        [Test]
        public void InputParametersComeBackAndSetupAsksTheHostForSolutions()
        {
            // The reply puts the name on its own line after the status.
            Assert.That(Udd("name"), Is.EqualTo("udd: name true\nExampleReport"));
            string inputs = Udd("input-params");
            // The parameters come back as a tab-indented text block, with one
            // Name/Description/Type/Data group per input.
            Assert.That(inputs, Does.Contain("Name='ShowTable'\n\t\t\tDescription='include the data table'\n\t\t\tType='Bool'\n\t\t\tData=true"));
            Assert.That(inputs, Does.Contain("Type='Number'\n\t\t\tData=0.5").And.Contains("Type='Text'\n\t\t\tData='Prireza'"));
            Assert.That(inputs, Does.Contain("Type='Trace'\n\t\t\tReportType='Sweep'\n\t\t\tSolutionName='Setup1'\n\t\t\tDomainName='Freq'\n\t\t\tExpression='S(1,1)'"));
            string setup = Udd("setup", PluginCoreTests.Example("udd_defaults.xml") + " " + PluginCoreTests.Example("udd_data.txt"));
            // udd_defaults.xml holds Limit = 0.25, as the XML test reads it, so 0.5 here is that
            // default after the extension doubled it.
            Assert.That(setup, Does.Contain("Type='Number'\n\t\t\tData=0.5"), "the extension doubled the default");
            Assert.That(setup, Does.Contain("Description='contexts Sweep, Time; script /examples/udo_extension.py'").And.Contains("SolutionName='Solution'"));
            // This extension offers no setup dialog, so the callback answers false.
            Assert.That(Udd("setup-dialog"), Is.EqualTo("udd: setup-dialog false"));
        }

        [Test]
        public void GenerateWritesWellFormedDocBookFromTheHostData()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Generate(_ext));
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // In XPath an unprefixed name matches only elements in no namespace. DocBook elements
            // therefore need a prefix bound to UDDGenerator.xmlns.
            ns.AddNamespace("d", UDDGenerator.xmlns);
            Assert.That(doc.DocumentElement.LocalName + " " + doc.DocumentElement.NamespaceURI, Is.EqualTo("article " + UDDGenerator.xmlns));
            // Finds any element that lost the namespace; the count must be zero.
            Assert.That(doc.SelectNodes("//*[namespace-uri()='']").Count, Is.EqualTo(0), "no element falls out of the DocBook namespace");
            Assert.That(doc.SelectSingleNode("/d:article/d:subtitle", ns).InnerText, Is.EqualTo("written by Prireza"));
            // Section titles come out in the order the extension added them.
            Assert.That(doc.SelectNodes("//d:section/d:title", ns).Cast<XmlNode>().Select(n => n.InnerText), Is.EqualTo(new[] { "Trace S11", "Solution Solution" }));
            Assert.That(doc.SelectSingleNode("//d:emphasis[@role='bold']", ns).InnerText, Does.StartWith("Magnitudes up to 0.5"));
            // XLink binds the xlink prefix on the same manager, so both d: and xlink: work in this
            // query.
            Assert.That(doc.SelectSingleNode("//d:link/@xlink:href", XLink(ns)).Value, Is.EqualTo("https://example.com/data"));
            Assert.That(doc.SelectSingleNode("//d:link[@linkend='UDDEvent;recompute']", ns), Is.Not.Null);
            // Takes the third entry of each table's first body row. Each complex value joins a
            // real and an imaginary part, for example 0.1 and -0.5 give 0.1-0.5j.
            string[] complex = doc.SelectNodes("//d:tbody/d:row[1]/d:entry[3]", ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.That(complex, Is.EqualTo(new[] { "0.1-0.5j", "0.2+0.25j", "0.3+1j" }), "real and imaginary parts from their own arrays");
            // Entries that span the first two columns carry namest 1 and nameend 2.
            Assert.That(doc.SelectNodes("//d:entry[@namest='1'][@nameend='2']", ns).Cast<XmlNode>().Select(n => n.InnerText.Trim()), Is.EqualTo(new[] { "low", "high", "mid" }));
            // Only a value above the limit gets a dbhtml processing instruction, so exactly one is
            // expected.
            Assert.That(doc.SelectNodes("//processing-instruction('dbhtml')").Count, Is.EqualTo(1), "only 0.7 is past the limit");
            // The image reference is the absolute path that Example builds.
            Assert.That(doc.SelectSingleNode("//d:imagedata/@fileref", ns).Value, Is.EqualTo(PluginCoreTests.Example("udd_plot.png")));
            Assert.That(doc.DocumentElement.InnerText, Does.Contain("For len=3mm: 0.2, 0.4").And.Contains("Results/Total: 6, 3, 13"));
        }

        private static XmlNamespaceManager XLink(XmlNamespaceManager ns)
        {
            // Changes the given manager and returns it, so it can be used inline inside a
            // SelectSingleNode call.
            ns.AddNamespace("xlink", UDDGenerator.xlink);
            return ns;
        }

        [Test]
        public void TheSameDocumentIsWrittenAsHtmlAndPdf()
        {
            // Generate writes the HTML and PDF beside report.xml, which is why both are read from
            // _dir under the same base name.
            Generate(_ext);
            string html = File.ReadAllText(Path.Combine(_dir, "report.html"));
            Assert.That(html, Does.Contain("<h2 class=\"title\"").And.Contains("Example report").And.Contains("<table"));
            byte[] pdf = File.ReadAllBytes(Path.Combine(_dir, "report.pdf"));
            // A PDF file starts with the ASCII header "%PDF-".
            Assert.That(System.Text.Encoding.ASCII.GetString(pdf, 0, 5), Is.EqualTo("%PDF-"));
            Assert.That(_host.Messages, Is.Empty);
        }

        [Test]
        public void EventTagsReachTheExtension()
        {
            // Event tags are passed as separate arguments, and the extension lists them in one
            // info message.
            Assert.That(Udd("events", "recompute refresh"), Is.EqualTo("udd: events true"));
            Assert.That(_host.Messages, Is.EqualTo(new[] { "[info] event links followed: recompute, refresh" }));
        }

        [Test]
        public void DotNetExtensionGeneratesToo()
        {
            string ext = Path.Combine(Host.ExeDir, "ExampleUddExtension.dll");
            Assert.That(_host.Run("load-ext " + ext + " " + Host.UddPlugin), Does.StartWith("load-ext: true"));
            XmlDocument doc = new XmlDocument();
            doc.Load(Generate(ext));
            // InnerText joins the cell texts with no separators, which gives runs like
            // xy10.120.730.3.
            Assert.That(doc.DocumentElement.InnerText, Does.Contain("Trace table").And.Contains("xy10.120.730.3"));
        }

        [Test]
        public void ThrowingExtensionGivesTheErrorAndFalse()
        {
            // GetDescription works, so loading succeeds; only the name callback raises.
            string ext = PluginCoreTests.TempFile("udd_throws.py",
                "from Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces import IUDDPluginExtension\n" +
                "class UDDExtension(IUDDPluginExtension):\n" +
                "    def GetDescription(self): return 'throws'\n" +
                "    def GetUDDName(self): raise ValueError('no name')\n");
            Assert.That(_host.Run("load-ext " + ext + " " + Host.UddPlugin), Does.StartWith("load-ext: true"));
            Assert.That(_host.Run("udd name " + ext), Does.StartWith("udd: name false"));
            // The error text is the Python message, then " ---- ", then the name of the plug-in's
            // callback implementation.
            Assert.That(_host.Messages.Single(), Does.StartWith("[error] no name ---- Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GetUDDNameFuncImpl"));
        }

        // ---- rules ----

        private static PropList NoStyleSheets()
        {
            // An empty PropList given to the generator as its style-sheet list.
            return new PropList();
        }

        [Test]
        public void GeneratorBuildsEachElementKind()
        {
            string output = Path.Combine(_dir, "rules.xml");
            // The script path /x/ext.py is only used for GetScriptPath here; the null arguments
            // mean no host data is given.
            UDDGenerator g = new UDDGenerator("/x/ext.py", output, NoStyleSheets(), null, null, null, null);
            IUDDRoot root = g.GetDocumentRoot();
            root.AddTitle("T");
            IUDDSection s = root.AddSection("S", "Sub");
            IUDDText t = s.AddText("quoted");
            // SetQuote turns the text into a quote element, which is checked after writing.
            t.SetQuote();
            s.AddText("italic").SetEmphasisItalic();
            s.AddText("to S").SetLink("sec");
            IUDDText restyled = s.AddText("restyled");
            restyled.SetEmphasis();
            // Calling a second emphasis style on the same text replaces the role with bold and
            // does not nest a new emphasis.
            restyled.SetEmphasisBold();
            IUDDTableGroup group = s.AddTable("Tab").AddTableGroup(3);
            group.SetColumnWidth(1, "2*");
            // A content row with two sub-rows, numbered 0 and 1, in the three-column group.
            IUDDTableRow row = group.AddContent(2);
            Assert.That(row.AddSpanningColumns(0, 0, 2, "wide"), Is.Not.Null);
            // Spanning 2 rows from sub-row 1 would go past sub-row 1, the last one, so null is
            // returned.
            Assert.That(row.AddSpanningRows(0, 1, 2, "too deep"), Is.Null, "spans past the last sub-row are refused");
            Assert.That(row.Add(0, 5, "no such sub-row"), Is.Null);
            // Column 1, sub-row 1. It becomes the first entry of the second body row, with colname
            // 1. The colour red is written as a dbfo bgcolor of #FF0000.
            row.Add(1, 1, 2.5).SetColor("red");
            IUDDTextElement styled = row.Add(2, 0, "styled");
            styled.SetEmphasisItalic();
            styled.SetEmphasisBold();
            IUDDImage image = s.AddImage("Pic", "/p/pic.png");
            image.SetSize("3cm", "2cm");
            // The false argument to Write does not stop the XML file from being written; the
            // checks below read it.
            Assert.That(g.Write(false), Is.True);
            // Returns the folder of the script path given to the constructor.
            Assert.That(g.GetScriptPath(), Is.EqualTo("/x"));

            XmlDocument doc = new XmlDocument();
            doc.Load(output);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("d", UDDGenerator.xmlns);
            Assert.That(doc.SelectSingleNode("//d:quote", ns).InnerText, Is.EqualTo("quoted"));
            Assert.That(doc.SelectSingleNode("//d:emphasis[@role='italic']", ns), Is.Not.Null);
            Assert.That(doc.SelectNodes("//d:emphasis[@role='bold']", ns).Cast<XmlNode>().Select(n => n.InnerText), Is.EqualTo(new[] { "restyled", "styled" }));
            // No emphasis inside another emphasis, which confirms that restyling replaces the
            // role.
            Assert.That(doc.SelectNodes("//d:emphasis//d:emphasis", ns).Count, Is.EqualTo(0), "a second style changes the emphasis, it adds none");
            Assert.That(doc.SelectSingleNode("//d:link/@linkend", ns).Value, Is.EqualTo("sec"));
            Assert.That(doc.SelectSingleNode("//d:tgroup/@cols", ns).Value, Is.EqualTo("3"));
            Assert.That(doc.SelectSingleNode("//d:colspec[@colnum='1']/@colwidth", ns).Value, Is.EqualTo("2*"));
            XmlNode wide = doc.SelectSingleNode("//d:entry[@namest]", ns);
            Assert.That(new[] { wide.Attributes["namest"].Value, wide.Attributes["nameend"].Value, wide.InnerText }, Is.EqualTo(new[] { "0", "2", "wide" }));
            XmlNode value = doc.SelectSingleNode("//d:tbody/d:row[2]/d:entry[1]", ns);
            Assert.That(value.InnerText, Is.EqualTo("2.5"));
            Assert.That(value.Attributes["colname"].Value, Is.EqualTo("1"), "the first entry of a sub-row in column 1");
            Assert.That(value.SelectSingleNode("processing-instruction('dbfo')").Value, Is.EqualTo("bgcolor=\"#FF0000\""));
            XmlNode data = doc.SelectSingleNode("//d:imagedata", ns);
            Assert.That(new[] { data.Attributes["fileref"].Value, data.Attributes["width"].Value, data.Attributes["depth"].Value }, Is.EqualTo(new[] { "/p/pic.png", "3cm", "2cm" }));
        }

        [Test]
        public void InputsAndInputParamsAreReadFromXml()
        {
            List<UDDInputData> inputs;
            // Replacing 0.5 with 1e-3 checks that exponent notation parses, and Data then reads
            // back 0.001.
            UDDXmlUtil.GetUDDInputsFromXml(File.ReadAllText(PluginCoreTests.Example("udd_inputs.xml")).Replace("0.5", "1e-3"), 7, out inputs);
            Assert.That(inputs.Select(i => i.Name() + ":" + i.Type()), Is.EqualTo(new[] { "ShowTable:Bool", "Limit:Number", "Author:Text", "S11:Trace", "Solution:Solution" }));
            Assert.That(((IUDDInputBool)inputs[0]).Data(), Is.True);
            Assert.That(((IUDDInputDouble)inputs[1]).Data(), Is.EqualTo(0.001));
            // One Bool with no Data and one entry of an unknown Type.
            UDDXmlUtil.GetUDDInputsFromXml("<UDDInputDataList><UDDInputData><Name>b</Name><Type>Bool</Type></UDDInputData><UDDInputData><Name>u</Name><Type>Other</Type></UDDInputData></UDDInputDataList>", 7, out inputs);
            Assert.That(inputs.Count, Is.EqualTo(1), "unknown types are left out");
            Assert.That(((IUDDInputBool)inputs[0]).Data(), Is.True, "a bool without data is true");
            List<UDDInputParams> parameters;
            UDDXmlUtil.GetUDDInputParamsFromXml(File.ReadAllText(PluginCoreTests.Example("udd_defaults.xml")), out parameters);
            // A field missing from the XML reads back as its default: 0 for a number, empty for
            // ReportType.
            Assert.That(parameters.Select(p => p.Name + ":" + p.DoubleData + ":" + p.ReportType), Is.EqualTo(new[] { "Limit:0.25:", "Solution:0:Sweep" }));
            // Empty input gives a null list, not an empty one.
            UDDXmlUtil.GetUDDInputsFromXml("", 7, out inputs);
            Assert.That(inputs, Is.Null);
            // Each StringMap becomes one dictionary of its child elements; the empty StringMap
            // still counts, giving an empty dictionary.
            List<Dictionary<string, string>> variations = UDDXmlUtil.XMLStringToListofStringStringDictionary("<StringList><StringMap><a>1</a><b>x</b></StringMap><StringMap/></StringList>");
            Assert.That(variations.Count, Is.EqualTo(2));
            Assert.That(variations[0]["b"], Is.EqualTo("x"));
            // Carriage returns are removed before the compare, so the block is checked with \n
            // line ends.
            Assert.That(UDDXmlUtil.StringStringDictionaryToCBlockString(new Dictionary<string, string> { { "len", "2mm" } }).Replace("\r", ""),
                Is.EqualTo("$begin 'block'\n\tStringMap('len'='2mm')\n$end 'block'\n"));
        }
    }
}
