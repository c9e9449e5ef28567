/*
 * Tests the UDO plug-in through udo commands to the host, and its helpers PropList, xmlUtil and
 * DirectBuildBlock directly. SetUp loads the example Python extension into a fresh host. Udo sends
 * one callback for that extension and removes carriage returns, so multi-line block replies
 * compare against \n. Replies are $begin/$end text blocks, and compute results arrive in the
 * host's Outputs list rather than in the reply.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.UDO.Util;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The UDO plug-in, driven through its registered callbacks by the stand-in host.
    /// </summary>
    [TestFixture]
    public class UdoPluginTests
    {
        private Host _host;
        private string _ext;

        [SetUp]
        public void SetUp()
        {
            _host = PluginCoreTests.QuietHost();
            _ext = PluginCoreTests.Example("udo_extension.py");
            // The description check confirms the example extension, and no other, answered the
            // load.
            Assert.That(_host.Run("load-ext " + _ext + " " + Host.UdoPlugin), Does.StartWith("load-ext: true description \"Sum of the real probe"));
        }

        private string Udo(string callback, string args = "")
        {
            // A callback given no args leaves a trailing space in the command.
            return _host.Run("udo " + callback + " " + _ext + " " + args).Replace("\r", "");
        }

        [Test]
        public void NamesAndQuantityInfoComeBackAsBlocks()
        {
            Assert.That(Udo("name"), Is.EqualTo("udo: name true\nSumAndMagnitude"));
            Assert.That(Udo("context-names"), Does.EndWith("strings('Sweep')\n$end 'block'\n"));
            Assert.That(Udo("sweep-names", "Sweep"), Does.Contain("strings('Freq')"));
            Assert.That(Udo("category-names"), Does.Contain("strings('Results')"));
            Assert.That(Udo("quantity-names", "Results"), Does.Contain("strings('Total','Magnitude','Scaled','Label')"));
            // An unknown category still answers true, with an empty strings() list.
            Assert.That(Udo("quantity-names", "Other"), Does.Contain("strings()"));
            // A number quantity reports DoubleParam with its unit type, while a text quantity
            // reports an empty FullUnitType.
            Assert.That(Udo("quantity-info", "Total"), Does.EndWith("$begin 'ValState'\n\tParamType='DoubleParam'\n\tFullUnitType='Voltage'\n$end 'ValState'\n"));
            Assert.That(Udo("quantity-info", "Label"), Does.Contain("ParamType='TextStringParam'\n\tFullUnitType=''"));
        }

        [Test]
        public void InputParametersAndDynamicProbesComeBackAsBlocks()
        {
            string reply = Udo("input-params");
            Assert.That(reply, Does.Contain("ProbeName='Current'\n\t\t\t\tProbeDescription='the complex probe'\n\t\t\t\tParamType='ComplexParam'"));
            // Properties are nested blocks; PropertyType is 0 for a number and 1 for text.
            Assert.That(reply, Does.Contain("$begin 'NumberProperty'\n\t\t\t\tName='Scale'\n\t\t\t\tDescription=''\n\t\t\t\tPropertyType=0\n\t\t\t\tUnits='mV'\n\t\t\t\tValue=0.0025\n"));
            Assert.That(reply, Does.Contain("Name='Label'").And.Contains("PropertyType=1\n\t\t\t\tText='result'"));
            // The menu lists its choices and the index of the one selected.
            Assert.That(reply, Does.Contain("Selection=0\nChoices('sum','difference')"));
            Assert.That(Udo("dynamic-probes"), Does.Contain("ProbeName='Extra'").And.Contains("UserSelectedProbeName='Voltage'"));
        }

        [Test]
        public void ValidationReportsTheExtensionsErrors()
        {
            string good = PluginCoreTests.Example("udo_params.xml");
            Assert.That(Udo("validate", good), Is.EqualTo("udo: validate true valid true\n"));
            // Two changes give two errors: a negative Scale, and the Current probe renamed so it
            // is missing.
            string bad = PluginCoreTests.TempFile("udo_bad.xml", File.ReadAllText(good)
                .Replace("<Value>0.0025</Value>", "<Value>-1</Value>")
                .Replace("<UDSProbeParam><Name>Current</Name>", "<UDSProbeParam><Name>Other</Name>"));
            // The reply still answers true because the callback ran; the second line carries valid
            // false and the error list.
            Assert.That(Udo("validate", bad), Does.StartWith("udo: validate true valid false\n").And.Contains("strings('missing probe Current','Scale must be positive')"));
        }

        [Test]
        public void ComputePostsOutputsThatFollowFromTheData()
        {
            // Two sweep points. Voltage is 1 and 2; Current is 3+4j and -5+12j; order lists 3 and
            // 1; variable w is 1mm.
            string data = PluginCoreTests.TempFile("udo_data.txt",
                "probe Voltage real 1 2\nprobe Current complex 3 4 -5 12\nsweep Voltage Freq 10 20\norder Voltage 3 1\nvariable w 1mm\n");
            Assert.That(Udo("compute", data + " " + PluginCoreTests.Example("udo_proplist.xml")), Is.EqualTo("udo: compute true"));
            // Total is Voltage plus the magnitude of Current at each point: 1+5=6 and 2+13=15.
            // Magnitude is |3+4j|=5 and |-5+12j|=13. Scaled is Current times the Scale property
            // 0.0025, for example (3,4) gives (0.0075,0.01). Progress lines come around the
            // outputs in this order.
            Assert.That(_host.Outputs, Is.EqualTo(new[] {
                "[progress] begin SumAndMagnitude", "[progress] 50%",
                "[output] sweep Freq (): 10 20",
                "[output] double Total (): 6 15",
                "[output] double Magnitude (): 5 13",
                "[output] complex Scaled (): (0.0075,0.01) (-0.0125,0.03)",
                "[output] text Label (): w=1mm | orders [3, 1]",
                "[progress] 100%", "[progress] end passed" }));
        }

        [Test]
        public void DotNetExtensionComputesToo()
        {
            string ext = Path.Combine(Host.ExeDir, "ExampleUdoExtension.dll");
            Assert.That(_host.Run("load-ext " + ext + " " + Host.UdoPlugin), Does.StartWith("load-ext: true"));
            Assert.That(_host.Run("udo sweep-names " + ext), Does.StartWith("udo: sweep-names true"));
            Assert.That(_host.Run("udo compute " + ext + " " + PluginCoreTests.Example("udo_data.txt")), Is.EqualTo("udo: compute true"));
            // Only this output is checked, by membership, so the other entries may vary.
            Assert.That(_host.Outputs, Has.Member("[output] double Product (): 5 2 30"));
        }

        [Test]
        public void ThrowingExtensionGivesTheUserScriptingErrorAndFalse()
        {
            // Each callback raises or returns a stub, so the errors come from name and compute
            // only.
            string ext = PluginCoreTests.TempFile("udo_throws.py",
                "from Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces import IUDOPluginExtension\n" +
                "class UDOExtension(IUDOPluginExtension):\n" +
                "    def GetUDSName(self): return 1 / 0\n" +
                "    def GetUDSDescription(self): return 'throws'\n" +
                "    def GetDynamicProbes(self, p): return True\n" +
                "    def GetInputUDSParams(self, a, b, c): return True\n" +
                "    def Compute(self, i, o, p, m): raise ValueError('no data')\n");
            Assert.That(_host.Run("load-ext " + ext + " " + Host.UdoPlugin), Does.StartWith("load-ext: true"));
            // The error in GetUDSName becomes a false reply and a posted message; nothing is
            // thrown.
            Assert.That(_host.Run("udo name " + ext), Does.StartWith("udo: name false"));
            Assert.That(_host.Run("udo compute " + ext + " " + PluginCoreTests.Example("udo_data.txt")), Is.EqualTo("udo: compute false"));
            // The message names the .NET exception type and the method. It also gives the script
            // file and the third line, where 1 / 0 is, and the call being made.
            Assert.That(_host.Messages[0], Does.StartWith("[error] DivideByZeroException").And.Contains("Method: \"GetUDSName\" In file \"" + ext + "\", line 3")
                .And.Contains("While calling \"GetUDSName()\" on UDOExtension in \"" + ext + "\""));
            // Compute's arguments are written as "..." in the call description.
            Assert.That(_host.Messages[1], Does.Contain("no data").And.Contains("While calling \"Compute(...)\""));
        }

        // ---- rules ----

        [Test]
        public void PropertyListsAreReadFromXmlByType()
        {
            // The example list holds one number, one text and one menu property.
            PropList list = xmlUtil.GetPropListFromXML(File.ReadAllText(PluginCoreTests.Example("udo_proplist.xml")));
            Assert.That(list.NumProperties, Is.EqualTo(3));
            // The name is found even with spaces around it and in another case.
            INumberProperty scale = list.GetNumberProperty(" SCALE ");
            Assert.That(new object[] { scale.ValueSI, scale.Units, scale.ValueInUnits }, Is.EqualTo(new object[] { 0.0025, "V", 0.0025 }));
            Assert.That(list.GetTextProperty("Label").Text, Is.EqualTo("result"));
            Assert.That(list.GetMenuProperty("Mode").MenuSelection, Is.EqualTo(1));
            // A typed getter returns null when the property exists but is of another kind.
            Assert.That(list.GetMenuProperty("Label"), Is.Null, "a text property is not a menu");
            Assert.That(xmlUtil.GetPropListFromXML("<PropList><Property><Name>x</Name></Property></PropList>"), Is.Null, "a property without its fields");
            Assert.That(xmlUtil.GetPropListFromXML("<Other/>"), Is.Null);
            // The failed reads above post a message naming the PropList they were reading.
            Assert.That(_host.Messages, Has.Some.Contains("While reading XML for PropList"));
            // Empty XML gives null probes rather than an empty collection.
            xmlUtil.GetUDSParamFromXml("", out var probes, out var props);
            Assert.That(probes, Is.Null);
        }

        [Test]
        public void NumberPropertiesKeepSIValuesAndRefuseUnknownUnits()
        {
            PropList list = new PropList();
            INumberProperty p = list.AddNumberProperty("Len", "2.5mm");
            // The unit stays as given, and the value is kept both in SI (2.5 mm is 0.0025) and in
            // those units.
            Assert.That(new object[] { p.ValueSI, p.ValueInUnits, p.Units }, Is.EqualTo(new object[] { 0.0025, 2.5, "mm" }).Within(1e-12));
            // A bare number takes no unit, so its SI value is the number itself.
            Assert.That(list.AddNumberProperty("N", "7").ValueSI, Is.EqualTo(7));
            // Bad input throws, with one message for text that cannot be parsed and another for an
            // unknown unit given on its own.
            Assert.That(() => list.AddNumberProperty("Bad", "2.5 furlong"), Throws.Exception.With.Message.EqualTo("2.5 furlong is not parseable as a number"));
            Assert.That(() => list.AddNumberProperty("Bad", 1, "furlong"), Throws.Exception.With.Message.EqualTo("furlong is not a recognized unit"));
            // Deleting by "len" removes "Len", so names are matched without regard to case.
            list.DeleteProperty("len");
            Assert.That(list.GetProperty("Len"), Is.Null);
        }

        [Test]
        public void NumbersDoNotDependOnTheMachinesCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting uses a comma for decimals; the checks below would catch 2,5
                // leaking into block text or breaking the XML parse.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                DirectBuildBlock block = new DirectBuildBlock("b");
                block.Add("v", 2.5);
                block.AddObjectList("l", new object[] { 0.5 });
                // Add writes a tab-indented name=value line, while AddObjectList writes
                // name(values) with no indent.
                Assert.That(block.ToString().Replace("\r", ""), Is.EqualTo("$begin 'b'\n\tv=2.5\nl(0.5)\n$end 'b'\n"));
                PropList list = xmlUtil.GetPropListFromXML(File.ReadAllText(PluginCoreTests.Example("udo_proplist.xml")));
                Assert.That(list.GetNumberProperty("Scale").ValueSI, Is.EqualTo(0.0025));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave the thread's culture
                // changed for later tests.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
