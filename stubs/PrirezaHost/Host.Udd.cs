// Stand-in host: the document plug-in's callbacks (DocGeneratorPlugin) and the host data a document extension
// reads (solutions, traces), from a plain data file the user names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrirezaHost
{
    /// <summary>
    /// Host data for documents, read from a data file with one record a line ("#" starts a comment):
    /// <c>solution NAME context|script|parameter|probe|variable ...</c> (a parameter: NAME VALUE UNITS; a probe or a
    /// variable: NAME VALUE), <c>quantity SOLUTION CATEGORY QUANTITY ...</c>,
    /// <c>data KEY x|y|re|im|textx|texty VALUES</c> where KEY is a trace or solution name, then <c>:QUANTITY</c> for
    /// a solution's quantity, then <c>@VAR=VALUE,...</c> for a variation, <c>variation NAME VAR=VALUE ...</c>,
    /// <c>image NAME PATH</c> (relative to the data file).
    /// </summary>
    public class DocumentData
    {
        public class Solution
        {
            public readonly List<string> Contexts = new List<string>();
            public string Script = "";
            public readonly List<string[]> Parameters = new List<string[]>();
            public readonly Dictionary<string, string> Probes = new Dictionary<string, string>();
            public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
            public readonly Dictionary<string, List<string>> Quantities = new Dictionary<string, List<string>>();
        }

        public readonly Dictionary<string, Solution> Solutions = new Dictionary<string, Solution>();
        public readonly Dictionary<string, Dictionary<string, string[]>> Series = new Dictionary<string, Dictionary<string, string[]>>();
        public readonly Dictionary<string, List<Dictionary<string, string>>> Variations = new Dictionary<string, List<Dictionary<string, string>>>();
        public readonly Dictionary<string, string> Images = new Dictionary<string, string>();

        private Solution Of(string name)
        {
            if (!Solutions.ContainsKey(name))
                Solutions[name] = new Solution();
            return Solutions[name];
        }

        public static DocumentData Read(string path)
        {
            DocumentData d = new DocumentData();
            if (path == null)
                return d;
            foreach (string[] r in ProbeData.Records(path))
            {
                switch (r[0])
                {
                    case "solution":
                        Solution s = d.Of(r[1]);
                        switch (r[2])
                        {
                            case "context": s.Contexts.AddRange(r.Skip(3)); break;
                            case "script": s.Script = r[3]; break;
                            case "parameter": s.Parameters.Add(r.Skip(3).ToArray()); break;
                            case "probe": s.Probes[r[3]] = r[4]; break;
                            case "variable": s.Variables[r[3]] = r[4]; break;
                            default: throw new FormatException("Unknown solution record in " + path + ": " + r[2]);
                        }
                        break;
                    case "quantity": d.Of(r[1]).Quantities[r[2]] = r.Skip(3).ToList(); break;
                    case "data":
                        if (!d.Series.ContainsKey(r[1]))
                            d.Series[r[1]] = new Dictionary<string, string[]>();
                        d.Series[r[1]][r[2]] = r.Skip(3).ToArray();
                        break;
                    case "variation":
                        if (!d.Variations.ContainsKey(r[1]))
                            d.Variations[r[1]] = new List<Dictionary<string, string>>();
                        d.Variations[r[1]].Add(r.Skip(2).Select(kv => kv.Split('=')).ToDictionary(kv => kv[0], kv => kv[1]));
                        break;
                    case "image": d.Images[r[1]] = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), r[2]); break;
                    default: throw new FormatException("Unknown record in " + path + ": " + r[0]);
                }
            }
            return d;
        }

        /// <summary>The data key of an input, a solution's quantity and a variation given as block text.</summary>
        public static string Key(string name, string quantity, string variationBlock)
        {
            string key = name + (string.IsNullOrEmpty(quantity) ? "" : ":" + quantity);
            if (string.IsNullOrEmpty(variationBlock))
                return key;
            IEnumerable<string> pairs = Regex.Matches(variationBlock, @"'((?:[^'\\]|\\.)*)'='((?:[^'\\]|\\.)*)'")
                .Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).OrderBy(p => p, StringComparer.Ordinal);
            return key + "@" + string.Join(",", pairs);
        }

        public string[] Get(string key, string series)
        {
            Dictionary<string, string[]> all;
            string[] values;
            return Series.TryGetValue(key, out all) && all.TryGetValue(series, out values) ? values : null;
        }
    }

    public partial class Host
    {
        public const string UddPlugin = "Melmedex.Prireza.DocGeneratorPluginDotNet.dll";

        /// <summary>The host data that the document callbacks answer from.</summary>
        public DocumentData Documents = new DocumentData();

        private long Doubles(long callback, string[] values)
        {
            SetDoubles(callback, ProbeData.Numbers(values, 0));
            return 1;
        }

        /// <summary>Answers one data request: the series asked for, to the callbacks given, or false for none.</summary>
        private long SeriesData(string key, string[] series, long[] callbacks, bool text)
        {
            string[][] values = series.Select(s => Documents.Get(key, s)).ToArray();
            if (values.Any(v => v == null))
                return 0;
            for (int i = 0; i < series.Length; i++)
            {
                if (text)
                    Native.SetString(callbacks[i], StringListXml(values[i]));
                else
                    Doubles(callbacks[i], values[i]);
            }
            return 1;
        }

        private DocumentData.Solution SolutionNamed(long name)
        {
            DocumentData.Solution s;
            return Documents.Solutions.TryGetValue(Native.Str(name), out s) ? s : null;
        }

        private long Reply(long callback, string text)
        {
            if (text == null)
                return 0;
            Native.SetString(callback, text);
            return 1;
        }

        private void AddUddServices()
        {
            string[] xy = { "x", "y" }, complex = { "x", "re", "im" }, texts = { "textx", "texty" };
            _services["IUDDInput_GetDoubleData"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), null, null), xy, new[] { a[1], a[2] }, false);
            _services["IUDDInput_GetDoubleDataByVariation"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), null, Native.Str(a[4])), xy, new[] { a[1], a[2] }, false);
            _services["IUDDInput_GetDoubleDataByName"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), Native.Str(a[4]), null), xy, new[] { a[1], a[2] }, false);
            _services["IUDDInput_GetDoubleDataByNameAndVar"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), Native.Str(a[4]), Native.Str(a[5])), xy, new[] { a[1], a[2] }, false);
            _services["IUDDInput_GetComplexData"] = a => SeriesData(DocumentData.Key(Native.Str(a[4]), null, null), complex, new[] { a[1], a[2], a[3] }, false);
            _services["IUDDInput_GetComplexDataByVariation"] = a => SeriesData(DocumentData.Key(Native.Str(a[4]), null, Native.Str(a[5])), complex, new[] { a[1], a[2], a[3] }, false);
            _services["IUDDInput_GetComplexDataByName"] = a => SeriesData(DocumentData.Key(Native.Str(a[4]), Native.Str(a[5]), null), complex, new[] { a[1], a[2], a[3] }, false);
            _services["IUDDInput_GetComplexDataByNameAndVar"] = a => SeriesData(DocumentData.Key(Native.Str(a[4]), Native.Str(a[5]), Native.Str(a[6])), complex, new[] { a[1], a[2], a[3] }, false);
            _services["IUDDInput_GetTextData"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), null, null), texts, new[] { a[1], a[2] }, true);
            _services["IUDDInput_GetTextDataByVariation"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), null, Native.Str(a[4])), texts, new[] { a[1], a[2] }, true);
            _services["IUDDInput_GetTextDataByName"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), Native.Str(a[4]), null), texts, new[] { a[1], a[2] }, true);
            _services["IUDDInput_GetTextDataByNameAndVar"] = a => SeriesData(DocumentData.Key(Native.Str(a[3]), Native.Str(a[4]), Native.Str(a[5])), texts, new[] { a[1], a[2] }, true);
            _services["IUDDInput_GetVariableValues"] = a =>
            {
                List<Dictionary<string, string>> variations;
                Documents.Variations.TryGetValue(Native.Str(a[2]), out variations);
                return Reply(a[1], "<StringList>" + string.Concat((variations ?? new List<Dictionary<string, string>>()).Select(StringMapXml)) + "</StringList>");
            };
            _services["IUDDInput_GetImage"] = a =>
            {
                string image;
                return Reply(a[1], Documents.Images.TryGetValue(Native.Str(a[2]), out image) ? image : null);
            };
            _services["IUDDInput_GetCategoryNames"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : StringListXml(s.Quantities.Keys));
            };
            _services["IUDDInput_GetQuantityNames"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                List<string> q;
                return Reply(a[1], s == null ? null : StringListXml(s.Quantities.TryGetValue(Native.Str(a[3]), out q) ? q : new List<string>()));
            };
            _services["IUDDInputHelper_GetUDSSolutions"] = a => Reply(a[1], StringListXml(Documents.Solutions.Keys));
            _services["IUDDInputHelper_GetUDSContextNames"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : StringListXml(s.Contexts));
            };
            _services["IUDDInputHelper_GetUDSScriptFileName"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : s.Script);
            };
            _services["IUDDInputHelper_GetUDSParameters"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : "<PropList>" + string.Concat(s.Parameters.Select(p =>
                    "<Property><Name>" + Xml(p[0]) + "</Name><Description></Description><PropertyType>0</PropertyType><Value>" + ValueSI(p) +
                    "</Value><Units>" + (p.Length > 2 ? Xml(p[2]) : "") + "</Units></Property>")) + "</PropList>");
            };
            _services["IUDDInputHelper_GetUDSProbes"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : "<StringMap>" + string.Concat(s.Probes.Select(p =>
                    "<Data><Name>" + Xml(p.Key) + "</Name><Value>" + Xml(p.Value) + "</Value></Data>")) + "</StringMap>");
            };
            _services["IUDDInputHelper_GetUDSVariableValues"] = a =>
            {
                DocumentData.Solution s = SolutionNamed(a[2]);
                return Reply(a[1], s == null ? null : StringMapXml(s.Variables));
            };
        }

        /// <summary>A solution parameter's value in SI (a property list holds that), converted from its unit with the units table.</summary>
        private static string ValueSI(string[] parameter)
        {
            double value = double.Parse(parameter[1], System.Globalization.CultureInfo.InvariantCulture);
            if (parameter.Length > 2)
                Units.ToSI(parameter[2], ref value);
            return Numbers(new[] { value });
        }

        /// <summary>"udd CALLBACK EXTENSION [ARGS]": one document callback for a loaded extension, printing what comes back.</summary>
        private void AddUddActions()
        {
            _actions["udd"] = a =>
            {
                string what = Arg(a, 0);
                string ext = FullPath(Arg(a, 1));
                HostProject project = Application.Desktop.ActiveProject;
                long app = Application.Id, design = project != null && project.Designs.Count > 0 ? project.Designs[0].Id : 0;
                const long helper = 0x200000, input = 0x200001, monitor = 0x200002;
                ulong token = NewToken();
                bool ok;
                switch (what)
                {
                    case "name": ok = Bool1(Invoke("RegisterGetUDDNameFunction", ext, token)); break;
                    case "description": ok = Bool1(Invoke("RegisterGetUDDDescriptionFunction", ext, token)); break;
                    case "setup-dialog": return what + " " + Bool1(Invoke("RegisterShowDefaultSetupDialogFunction", ext)).ToString().ToLower();
                    case "input-params":
                        Documents = DocumentData.Read(a.Length > 2 ? a[2] : null);
                        ok = Bool1(Invoke("RegisterGetUDDInputParamsFunction", ext, app, design, helper, token));
                        break;
                    case "setup":
                        Documents = DocumentData.Read(a.Length > 3 ? a[3] : null);
                        ok = Bool1(Invoke("RegisterSetupUDDInputParamsFunction", ext, app, design, File.ReadAllText(Arg(a, 2)), helper, token));
                        break;
                    case "generate":
                        Documents = DocumentData.Read(Arg(a, 5));
                        return what + " " + Bool1(Invoke("RegisterGenerateFunction", ext, app, design, File.ReadAllText(Arg(a, 2)), input, helper,
                            FullPath(Arg(a, 3)), File.ReadAllText(Arg(a, 4)), monitor)).ToString().ToLower();
                    case "events":
                        return what + " " + Bool1(Invoke("RegisterHandleUDDEventsFunction", ext, app, design, StringListXml(a.Skip(2)))).ToString().ToLower();
                    default:
                        throw new ArgumentException("Unknown document callback: " + what);
                }
                return what + " " + ok.ToString().ToLower() + "\n" + TakeString(token);
            };
        }
    }
}
