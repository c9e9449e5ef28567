/*
 * Checks the COM layer's conversion rules, mostly without the host running. VariantUtil turns
 * Python argument values into VariantBlocks, either against a declared type or by the value's own
 * runtime type. It also turns a parsed DispatchMethodInvokeResponse back into Python values.
 * DispatchDefinition reads an XML description and is then queried for signatures by exact name, by
 * parameter count or by regex pattern. Only the last test starts the host, because parse problems
 * are reported through its message list rather than thrown.
 */
using System;
using System.Collections;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The rules of the COM scripting layer: converting values to and from variants, reading the host's
    /// descriptions of its objects, and reading its replies.
    /// </summary>
    [TestFixture]
    public class ComRulesTests
    {
        /// <summary>
        /// Renders a block as "type=value" so each assertion compares one string; a VT_BOOL true
        /// gives "VT_BOOL=-1".
        /// </summary>
        private static string Text(VariantBlock b)
        {
            return b.ParameterVartype + "=" + b.ParameterValue;
        }

        [Test]
        public void ArgumentsOfADeclaredTypeAreCheckedAndConverted()
        {
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_I4, 12)), Is.EqualTo("VT_I4=12"));
            // A bool given for VT_I4 is accepted and becomes 1, while the same bool given for
            // VT_ERROR is refused further down.
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_I4, true)), Is.EqualTo("VT_I4=1"), "integers may be given as bools");
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_BOOL, false)), Is.EqualTo("VT_BOOL=0"));
            // This follows the COM VARIANT_BOOL convention: true is -1 (all bits set) and false is
            // 0.
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_BOOL, true)), Is.EqualTo("VT_BOOL=-1"));
            // A declared string type takes the text of any value, so 2.5 becomes "2.5".
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_BSTR, 2.5)), Is.EqualTo("VT_BSTR=2.5"));
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_UI1, 255)), Is.EqualTo("VT_UI1=255"));
            // VT_NULL drops whatever value it was given and leaves an empty value string.
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.VT_NULL, "x")), Is.EqualTo("VT_NULL="));
            // A wrapper given for OBJECT is packed as VT_DISPATCH with its dispatch handle as the
            // value: 42 appears, and the scope id 1 does not.
            Assert.That(Text(VariantUtil.FromPythonCommandArgument(EVartype.OBJECT, new ADispatchWrapper(1, 42, null))), Is.EqualTo("VT_DISPATCH=42"));
            // Failure messages name a C-style type ("long" for VT_I4, "SCODE" for VT_ERROR) and
            // echo the rejected value's .NET text, so a bool shows as "True".
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_I4, "x"), Throws.Exception.With.Message.EqualTo("Cannot extract variant type long from x"));
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_ERROR, true), Throws.Exception.With.Message.EqualTo("Cannot extract variant type SCODE from True"));
            // Range is checked: 255 fits an unsigned byte, and 256, one past it, is refused.
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_UI1, 256), Throws.Exception.With.Message.Contains("unsigned byte"));
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_DISPATCH, "desktop"), Throws.Exception.With.Message.EqualTo("Cannot extract variant type IDispatch from desktop"));
            // IUnknown and a nested VARIANT are refused whatever the value is.
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_UNKNOWN, 1), Throws.Exception.With.Message.EqualTo("Variant type IUnknown is not supported"));
            Assert.That(() => VariantUtil.FromPythonCommandArgument(EVartype.VT_VARIANT, 1), Throws.Exception.With.Message.EqualTo("Unsupported type for VARIANT packing"));
        }

        [Test]
        public void ArgumentsOfAVariantTakeTheTypeOfTheirValue()
        {
            // With no declared type, the runtime type of the value picks the variant type, so a
            // string becomes VT_BSTR.
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType("s")), Is.EqualTo("VT_BSTR=s"));
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType(true)), Is.EqualTo("VT_BOOL=-1"));
            // A long becomes VT_I4 when it fits in 32 bits.
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType(7L)), Is.EqualTo("VT_I4=7"));
            // A short and a uint keep their own width instead of being widened to VT_I4.
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType((short)7)), Is.EqualTo("VT_I2=7"));
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType(7u)), Is.EqualTo("VT_UINT=7"));
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType(2.5f)), Is.EqualTo("VT_R4=2.5"));
            Assert.That(Text(VariantUtil.FromPythonCommandArgumentAndType(2.5)), Is.EqualTo("VT_R8=2.5"));
            // 5000000000 is above Int32.MaxValue (2147483647), so it is refused rather than
            // widened.
            Assert.That(() => VariantUtil.FromPythonCommandArgumentAndType(5000000000L), Throws.Exception.With.Message.Contains("long from 5000000000"));
            // A char has no mapping and is not treated as a one-character string.
            Assert.That(() => VariantUtil.FromPythonCommandArgumentAndType('c'), Throws.Exception.With.Message.EqualTo("Unable to map \"c\" to a simple COM type"));
        }

        /// <summary>
        /// Parses the reply XML and converts it under scope 3, which shows up in any wrapper built
        /// from the reply; the first argument is passed as null.
        /// </summary>
        private static object FromReply(string xml)
        {
            DispatchMethodInvokeResponse response = new DispatchMethodInvokeResponse();
            response.Initialize(xml);
            return VariantUtil.PythonObjectFromResponse(null, 3, response);
        }

        [Test]
        public void RepliesBecomePythonValues()
        {
            // An empty reply gives null rather than an error.
            Assert.That(FromReply(""), Is.Null);
            // In COM numbering VARTYPE 3 is VT_I4, so the text "-4" becomes the integer -4.
            Assert.That(FromReply("<Variant><VARTYPE>3</VARTYPE><StringValue>-4</StringValue></Variant>"), Is.EqualTo(-4));
            Assert.That(FromReply("<Variant VARTYPE='11' StringValue='true'/>"), Is.EqualTo(true), "attributes serve as well as elements");
            // VT_DISPATCH (9) with an empty value gives null, whereas "17" gives a wrapper holding
            // scope 3 from FromReply and handle 17.
            Assert.That(FromReply("<Variant><VARTYPE>9</VARTYPE><StringValue></StringValue></Variant>"), Is.Null);
            ADispatchWrapper w = (ADispatchWrapper)FromReply("<Variant><VARTYPE>9</VARTYPE><StringValue>17</StringValue></Variant>");
            Assert.That(new[] { w.ScopeID, w.DispatchHandle }, Is.EqualTo(new[] { 3, 17 }));
            // 8204 is VT_ARRAY|VT_VARIANT (0x2000 + 12). Items come from SafeArrayItems, and a
            // nested array becomes a nested list, so 1.5 sits at list[1][0].
            IList list = (IList)FromReply("<Variant><VARTYPE>8204</VARTYPE><StringValue/><SafeArrayItems>" +
                "<Variant><VARTYPE>8</VARTYPE><StringValue>a</StringValue></Variant>" +
                "<Variant><VARTYPE>8204</VARTYPE><StringValue/><SafeArrayItems><Variant><VARTYPE>5</VARTYPE><StringValue>1.5</StringValue></Variant></SafeArrayItems></Variant>" +
                "</SafeArrayItems></Variant>");
            Assert.That(list[0], Is.EqualTo("a"));
            Assert.That(((IList)list[1])[0], Is.EqualTo(1.5));
            // VT_CY (6) is refused with a message instead of being converted.
            Assert.That(() => FromReply("<Variant><VARTYPE>6</VARTYPE><StringValue>1</StringValue></Variant>"), Throws.Exception.With.Message.EqualTo("Variant type currency is not supported"));
        }

        /// <summary>
        /// One dispatch type with three Function elements. "Open" appears twice with different
        /// parameter lists. GetProject returns a pointer (26) to a user type (29) named IProject,
        /// rendered as "IProject*". The optional flag on readOnly is the value the
        /// broken-description test corrupts.
        /// </summary>
        private const string Description =
            "<IDispatchInfo><DispatchType><Name>Desktop</Name><Doc>the desktop</Doc></DispatchType><Functions>" +
            "<Function><Name>GetProject</Name><Doc>d</Doc><Return><BasicType>26</BasicType><PointeeType>29</PointeeType><PointeeUserType>IProject</PointeeUserType></Return>" +
            "<Param><Name>name</Name><VarType><BasicType>8</BasicType></VarType></Param></Function>" +
            "<Function><Name>Open</Name><Doc>d</Doc><Return><BasicType>24</BasicType></Return>" +
            "<Param><Name>path</Name><VarType><BasicType>8</BasicType></VarType></Param>" +
            "<Param><Name>readOnly</Name><VarType><BasicType>11</BasicType><Optional>true</Optional></VarType></Param></Function>" +
            "<Function><Name>Open</Name><Doc>d</Doc><Return><BasicType>24</BasicType></Return></Function>" +
            "</Functions></IDispatchInfo>";

        [Test]
        public void DescriptionsAreReadIntoSignaturesAndFoundByNameOrPattern()
        {
            DispatchDefinition def = new DispatchDefinition(null);
            Assert.That(def.InitializeFromXML(Description), Is.True);
            Assert.That(def.Name, Is.EqualTo("Desktop"));
            // Overloads share one entry, so three Function elements give two names.
            Assert.That(def.FunctionNames, Is.EqualTo(new[] { "GetProject", "Open" }));
            // The signature shows the return type after an arrow and each parameter as type and
            // name.
            Assert.That(def.FindExact("GetProject")[0].IronPythonSignature, Is.EqualTo("GetProject(string name) -> IProject*"));
            // Both overloads come back in document order. The optional parameter is bracketed and
            // marked, and the void return (24) prints no arrow.
            Assert.That(def.FindExact("Open").ConvertAll(f => f.IronPythonSignature), Is.EqualTo(new[] { "Open(string path, [bool readOnly /*optional*/])", "Open()" }));
            Assert.That(def.FindExact("Open")[0].NumOptional, Is.EqualTo(1));
            // The count must equal the total parameter count. The parameterless Open matches 0,
            // and the two-parameter Open, with one optional, matches neither 0 nor 1.
            Assert.That(def.FindExact("Open", 0).Count, Is.EqualTo(1));
            Assert.That(def.FindExact("Open", 1), Is.Empty, "only the full count of parameters matches");
            // An unknown name gives null, not an empty list.
            Assert.That(def.FindExact("Close"), Is.Null);
            // "^get" matches GetProject, so the pattern match ignores case.
            Assert.That(def.FindMatching("^get").Count, Is.EqualTo(1));
            // Patterns are tried against signatures as well as names. Only the first Open has
            // readOnly in its signature, so one entry comes back.
            Assert.That(def.FindMatching("readOnly").ConvertAll(f => f.Name), Is.EqualTo(new[] { "Open" }), "signatures match too");
        }

        [Test]
        public void BrokenDescriptionsAreReported()
        {
            Host host = Host.Start();
            // The message list is cleared so messages left from earlier work cannot satisfy
            // Has.Some.
            host.Messages.Clear();
            // An unclosed root makes the read return false and post a message; nothing is thrown.
            Assert.That(new DispatchDefinition(null).InitializeFromXML("<IDispatchInfo>"), Is.False);
            Assert.That(host.Messages, Has.Some.Contains("While decoding IDispatch information"));
            host.Messages.Clear();
            DispatchDefinition def = new DispatchDefinition(null);
            // A bad optional flag does not fail the whole read. The read still returns true, the
            // parameter counts as not optional, and a message is posted.
            Assert.That(def.InitializeFromXML(Description.Replace("<Optional>true", "<Optional>yes")), Is.True);
            Assert.That(def.FindExact("Open")[0].NumOptional, Is.EqualTo(0));
            Assert.That(host.Messages, Has.Some.Contains("Wrong 'optional' flag"));
        }
    }
}
