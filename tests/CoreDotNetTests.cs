/*
 * Checks helper rules the plug-ins use outside COM: DirectBuildBlock's text format, MarshalUtil's
 * reading of host XML, set difference, assembly loading by path or short name, and NGCoreApi's
 * unit conversion and number parsing. Only the unit test starts the host, and it does so before
 * its first call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmedex.Prireza.CoreDotNet.Collections;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The rules the plug-ins rest on: block text, sets, assembly loading and the host's units.
    /// </summary>
    [TestFixture]
    public class CoreDotNetTests
    {
        [Test]
        public void BlockTextNestsIndentsQuotesAndLists()
        {
            DirectBuildBlock inner = new DirectBuildBlock("inner");
            inner.Add("flag", false);
            DirectBuildBlock block = new DirectBuildBlock("outer");
            // In a value a single quote is escaped with a backslash and backslashes become forward
            // slashes, so it's C:\dir is written 'it\'s C:/dir'.
            block.Add("name", "it's C:\\dir");
            block.Add("count", 3);
            // Bools are written in lower case.
            block.Add("flag", true);
            block.Add(inner);
            // Lists are written as name(items), with no indent, unlike the key=value lines.
            block.AddStringList("names", new[] { "a", "b" });
            block.AddObjectList("mixed", new object[] { 1, true, "x" });
            // A list of blocks becomes a nested block named after the list, and the null item is
            // left out.
            block.AddList("blocks", new List<DirectBuildBlock> { new DirectBuildBlock("b1"), null });
            Assert.That(block.ToString().Replace("\r", ""), Is.EqualTo(
                "$begin 'outer'\n" +
                "\tname='it\\'s C:/dir'\n" +
                "\tcount=3\n" +
                "\tflag=true\n" +
                "\t$begin 'inner'\n" +
                "\t\tflag=false\n" +
                "\t$end 'inner'\n" +
                "names('a','b')\n" +
                "mixed(1,true,'x')\n" +
                "\t$begin 'blocks'\n" +
                "\t\t$begin 'b1'\n" +
                "\t\t$end 'b1'\n" +
                "\t$end 'blocks'\n" +
                "$end 'outer'\n"));
        }

        [Test]
        public void BlockIgnoresSubBlocksPassedAsValuesAndWritesNullAsEmpty()
        {
            DirectBuildBlock block = new DirectBuildBlock("b");
            // A block passed through Add(name, value) is dropped entirely, while a null value is
            // written as an empty quoted string.
            block.Add("sub", new DirectBuildBlock("x"));
            block.Add("none", null);
            Assert.That(block.ToString().Replace("\r", ""), Is.EqualTo("$begin 'b'\n\tnone=''\n$end 'b'\n"));
        }

        [Test]
        public void MarshalUtilReadsHostXmlAndRejectsEmptyOrBrokenText()
        {
            Assert.That(MarshalUtil.XMLStringToList("<StringList><string>a</string><string>b</string></StringList>"), Is.EqualTo(new[] { "a", "b" }));
            Assert.That(MarshalUtil.XMLStringToStringStringDictionary("<StringMap><x>1</x><y>2</y></StringMap>")["y"], Is.EqualTo("2"));
            // Empty text and an unclosed element both give null instead of throwing.
            Assert.That(MarshalUtil.XMLStringToList(""), Is.Null);
            Assert.That(MarshalUtil.XMLStringToList("<StringList>"), Is.Null);
            // The strings are wrapped in a block named 'block' under a list named 'strings'.
            Assert.That(MarshalUtil.ToCBlockString(new[] { "p", "q" }).Replace("\r", ""), Is.EqualTo("$begin 'block'\nstrings('p','q')\n$end 'block'\n"));
        }

        [Test]
        public void SetDifferenceIsANewSetOfTheItemsOnlyInTheFirst()
        {
            Set<string> all = new Set<string>(new[] { "a", "b", "c" });
            // The duplicate "c" is not added twice, so the set holds a, b, c and d.
            all.AddMany(new[] { "c", "d" });
            Set<string> before = new Set<string>(new[] { "b", "x" });
            // "x", which is only in before, does not appear, and b is removed from the result
            // only.
            Set<string> diff = all.Difference(before);
            // The set has no fixed order, so it is sorted before comparing.
            Assert.That(diff.OrderBy(s => s), Is.EqualTo(new[] { "a", "c", "d" }));
            Assert.That(all.Contains("b"), Is.True);
            Assert.That(diff.Contains("b"), Is.False);
        }

        [Test]
        public void AssemblyUtilLoadsByPathOnceAndByShortName()
        {
            string path = Path.Combine(Host.ExeDir, "Melmedex.Prireza.SchedulerPluginDotNet.dll");
            // Loading the same path twice gives the same Assembly instance.
            Assert.That(AssemblyUtil.VerifyAndLoadFrom(path), Is.SameAs(AssemblyUtil.VerifyAndLoadFrom(path)));
            // A name without a path resolves to the assembly that is already loaded.
            Assert.That(AssemblyUtil.VerifyAndLoadFrom("Melmedex.Prireza.CoreDotNet"), Is.SameAs(typeof(Set<>).Assembly));
            // A missing path and an unknown short name both throw FileNotFoundException, and an
            // empty string throws ArgumentException.
            Assert.Throws<FileNotFoundException>(() => AssemblyUtil.VerifyAndLoadFrom(Path.Combine(Host.ExeDir, "Missing.dll")));
            Assert.Throws<FileNotFoundException>(() => AssemblyUtil.VerifyAndLoadFrom("No.Such.Assembly"));
            Assert.Throws<ArgumentException>(() => AssemblyUtil.VerifyAndLoadFrom(""));
        }

        [Test]
        public void NGCoreApiConvertsUnitsAndRefusesUnknownOnes()
        {
            Host.Start();
            // 2.5 mm is 0.0025 m; the tolerance absorbs floating-point error.
            Assert.That(NGCoreApi.ToSI("mm", 2.5), Is.EqualTo(0.0025).Within(1e-15));
            // pi radians is 180 degrees.
            Assert.That(NGCoreApi.FromSI("deg", Math.PI), Is.EqualTo(180).Within(1e-12));
            Assert.That(NGCoreApi.IsUnitValid("parsec"), Is.False);
            Assert.That(() => NGCoreApi.ToSI("parsec", 1), Throws.Exception.With.Message.EqualTo("Bad unit string? parsec"));
            double value = 0;
            string unit;
            // -1.5e3 gives -1500, not scaled by the k prefix, and the unit text comes back
            // separately.
            Assert.That(NGCoreApi.ParseNumberAsDouble("-1.5e3 kHz", ref value, out unit), Is.True);
            Assert.That(value, Is.EqualTo(-1500));
            Assert.That(unit, Is.EqualTo("kHz"));
            // A well-formed number with an unknown unit fails, as does a unit with no number.
            Assert.That(NGCoreApi.ParseNumberAsDouble("2.5 parsec", ref value, out unit), Is.False);
            Assert.That(NGCoreApi.ParseNumberAsDouble("mm", ref value, out unit), Is.False);
            double re = 0, im = 0;
            bool isComplex = false;
            // A j suffix marks the imaginary part: "1-2j" gives re 1 and im -2, and the complex
            // flag is set.
            Assert.That(NGCoreApi.ParseNumberAsComplex("1-2j V", ref re, ref im, ref isComplex, out unit), Is.True);
            Assert.That(new object[] { re, im, isComplex, unit }, Is.EqualTo(new object[] { 1.0, -2.0, true, "V" }));
        }
    }
}
