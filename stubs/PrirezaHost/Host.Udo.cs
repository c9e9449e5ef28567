// Stand-in host: the UDO plug-in's callbacks (ModulePlugin), the probe data it hands an extension (from a plain
// data file the user names), the outputs the extension posts, and the progress monitor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace PrirezaHost
{
    /// <summary>
    /// Probe data for one computation, read from a data file with one record a line:
    /// <c>probe NAME real|complex VALUES</c> (complex: re im pairs), <c>sweep PROBE SWEEP VALUES</c>,
    /// <c>order PROBE VALUES</c> (interpolation orders), <c>variable NAME VALUE</c>, <c>required QUANTITY ...</c>;
    /// "#" starts a comment.
    /// </summary>
    public class ProbeData
    {
        public readonly Dictionary<string, double[]> Real = new Dictionary<string, double[]>();
        public readonly Dictionary<string, double[]> Complex = new Dictionary<string, double[]>();
        public readonly Dictionary<string, Dictionary<string, double[]>> Sweeps = new Dictionary<string, Dictionary<string, double[]>>();
        public readonly Dictionary<string, byte[]> Orders = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        public readonly List<string> Required = new List<string>();

        public static IEnumerable<string[]> Records(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = Host.Split(line);
                if (words.Length > 0 && !words[0].StartsWith("#"))
                    yield return words;
            }
        }

        public static double[] Numbers(string[] words, int from)
        {
            return words.Skip(from).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        }

        public static ProbeData Read(string path)
        {
            ProbeData data = new ProbeData();
            foreach (string[] r in Records(path))
            {
                switch (r[0])
                {
                    case "probe": (r[2] == "complex" ? data.Complex : data.Real)[r[1]] = Numbers(r, 3); break;
                    case "sweep":
                        if (!data.Sweeps.ContainsKey(r[1]))
                            data.Sweeps[r[1]] = new Dictionary<string, double[]>();
                        data.Sweeps[r[1]][r[2]] = Numbers(r, 3);
                        break;
                    case "order": data.Orders[r[1]] = r.Skip(2).Select(byte.Parse).ToArray(); break;
                    case "variable": data.Variables[r[1]] = r[2]; break;
                    case "required": data.Required.AddRange(r.Skip(1)); break;
                    default: throw new FormatException("Unknown record in " + path + ": " + r[0]);
                }
            }
            return data;
        }
    }

    public partial class Host
    {
        public const string UdoPlugin = "Melmedex.Prireza.ModulePluginDotNet.dll";

        private readonly Dictionary<long, ProbeData> _inputs = new Dictionary<long, ProbeData>();
        private long _nextDataId = 0x100000;

        /// <summary>What extensions posted: "quantity (context): values".</summary>
        public readonly List<string> Outputs = new List<string>();

        private static string Xml(string s)
        {
            return SecurityElement.Escape(s);
        }

        public static string StringListXml(IEnumerable<string> items)
        {
            return "<StringList>" + string.Concat(items.Select(i => "<string>" + Xml(i) + "</string>")) + "</StringList>";
        }

        public static string StringMapXml(IEnumerable<KeyValuePair<string, string>> items)
        {
            return "<StringMap>" + string.Concat(items.Select(i => "<" + i.Key + ">" + Xml(i.Value) + "</" + i.Key + ">")) + "</StringMap>";
        }

        private static string Numbers(IEnumerable<double> values)
        {
            return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>Hands an array of doubles to a double-vector callback.</summary>
        public static void SetDoubles(long callback, double[] values)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(1, values.Length) * 8);
            try
            {
                Marshal.Copy(values, 0, p, values.Length);
                Native.Call(new IntPtr(callback), p.ToInt64(), values.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        private void Output(string kind, long[] a, string values)
        {
            string line = "[output] " + kind + " " + Native.Str(a[1]) + " (" + Native.Str(a[2]) + "): " + values;
            lock (Outputs)
                Outputs.Add(line);
            Out.WriteLine(line);
        }

        private ProbeData Input(long id)
        {
            lock (_inputs)
                return _inputs[id];
        }

        private void AddUdoServices()
        {
            _services["IUDSInputData_GetSweepNamesForProbe"] = a =>
            {
                Dictionary<string, double[]> sweeps;
                Native.SetString(a[1], StringListXml(Input(a[0]).Sweeps.TryGetValue(Native.Str(a[2]), out sweeps) ? sweeps.Keys : Enumerable.Empty<string>()));
                return 1;
            };
            _services["IUDSInputData_GetRequiredQuantities"] = a =>
            {
                Native.SetString(a[1], StringListXml(Input(a[0]).Required));
                return 1;
            };
            _services["IUDSInputData_GetSweepsDataForProbe"] = a =>
            {
                Dictionary<string, double[]> sweeps;
                double[] values;
                if (!Input(a[0]).Sweeps.TryGetValue(Native.Str(a[2]), out sweeps) || !sweeps.TryGetValue(Native.Str(a[3]), out values))
                    return 0;
                SetDoubles(a[1], values);
                return 1;
            };
            Func<Dictionary<string, double[]>, long[], long> probeData = (probes, a) =>
            {
                double[] values;
                if (!probes.TryGetValue(Native.Str(a[2]), out values))
                    return 0;
                SetDoubles(a[1], values);
                return 1;
            };
            _services["IUDSInputData_GetDoubleProbeData"] = a => probeData(Input(a[0]).Real, a);
            _services["IUDSInputData_GetComplexProbeData"] = a => probeData(Input(a[0]).Complex, a);
            _services["IUDSInputData_GetVariableValues"] = a =>
            {
                Native.SetString(a[1], StringMapXml(Input(a[0]).Variables));
                return 1;
            };
            _services["IUDSInputData_GetInterpolationOrdersData"] = a =>
            {
                byte[] orders;
                if (!Input(a[0]).Orders.TryGetValue(Native.Str(a[2]), out orders))
                    return 0;
                IntPtr p = Marshal.AllocHGlobal(Math.Max(1, orders.Length));
                try
                {
                    Marshal.Copy(orders, 0, p, orders.Length);
                    Native.Call(new IntPtr(a[1]), p.ToInt64(), orders.Length);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
                return 1;
            };
            Func<long[], double[]> doubles = a =>
            {
                double[] values = new double[(int)a[3]];
                Marshal.Copy(new IntPtr(a[4]), values, 0, values.Length);
                return values;
            };
            _services["IUDSOutputData_SetDoubleQuantityData"] = a => { Output("double", a, Numbers(doubles(a))); return 1; };
            _services["IUDSOutputData_SetSweepsData"] = a => { Output("sweep", a, Numbers(doubles(a))); return 1; };
            _services["IUDSOutputData_SetComplexQuantityData"] = a =>
            {
                double[] v = doubles(a);
                Output("complex", a, string.Join(" ", Enumerable.Range(0, v.Length / 2).Select(i =>
                    "(" + v[2 * i].ToString("R", CultureInfo.InvariantCulture) + "," + v[2 * i + 1].ToString("R", CultureInfo.InvariantCulture) + ")")));
                return 1;
            };
            _services["IUDSOutputData_SetTextStringQuantityData"] = a =>
            {
                Output("text", a, string.Join(" | ", StringsOf(Native.Str(a[3]))));
                return 1;
            };
            _services["IProgressMonitor_SetMajorMessage"] = a => Progress("task " + Native.Str(a[1]));
            _services["IProgressMonitor_SetMinorMessage"] = a => Progress("subtask " + Native.Str(a[1]));
            _services["IProgressMonitor_BeginTask"] = a => Progress("begin " + Native.Str(a[1]));
            _services["IProgressMonitor_SetProgressPercentage"] = a => Progress((int)a[1] + "%");
            _services["IProgressMonitor_CheckForAbort"] = a => 0;
            _services["IProgressMonitor_EndTask"] = a => Progress("end " + (((int)a[1] & 0xff) != 0 ? "passed" : "failed"));
        }

        /// <summary>The strings of a block's string list line: <c>strings('a','b')</c>.</summary>
        public static List<string> StringsOf(string blockText)
        {
            List<string> items = new List<string>();
            int start = blockText.IndexOf('(');
            if (start < 0)
                return items;
            StringBuilder cur = null;
            for (int i = start + 1; i < blockText.Length; i++)
            {
                char c = blockText[i];
                if (cur == null)
                {
                    if (c == '\'')
                        cur = new StringBuilder();
                    else if (c == ')')
                        break;
                }
                else if (c == '\\' && i + 1 < blockText.Length && blockText[i + 1] == '\'')
                    cur.Append(blockText[++i]);
                else if (c == '\'')
                {
                    items.Add(cur.ToString());
                    cur = null;
                }
                else
                    cur.Append(c);
            }
            return items;
        }

        private long Progress(string text)
        {
            string line = "[progress] " + text;
            lock (Outputs)
                Outputs.Add(line);
            Out.WriteLine(line);
            return 0;
        }

        /// <summary>"udo CALLBACK EXTENSION [ARGS]": one UDO callback for a loaded extension, printing what comes back.</summary>
        private void AddUdoActions()
        {
            _actions["udo"] = a =>
            {
                string what = Arg(a, 0);
                string ext = FullPath(Arg(a, 1));
                long context = Application.Desktop.Id;
                ulong token = NewToken();
                bool ok;
                switch (what)
                {
                    case "name": ok = Bool1(Invoke("RegisterGetUDSNameFunction", ext, token)); break;
                    case "description": ok = Bool1(Invoke("RegisterGetUDSDescriptionFunction", ext, token)); break;
                    case "context-names": ok = Bool1(Invoke("RegisterGetContextNamesFunction", ext, token)); break;
                    case "sweep-names": ok = Bool1(Invoke("RegisterGetUDSSweepNamesFunction", ext, token, Arg(a, 2, ""))); break;
                    case "category-names": ok = Bool1(Invoke("RegisterGetCategoryNamesFunction", ext, token, Arg(a, 2, ""))); break;
                    case "quantity-names": ok = Bool1(Invoke("RegisterGetQuantityNamesFunction", ext, token, Arg(a, 2), Arg(a, 3, ""))); break;
                    case "quantity-info": ok = Bool1(Invoke("RegisterGetQuantityInfoFunction", ext, token, Arg(a, 2), Arg(a, 3, ""))); break;
                    case "dynamic-probes": ok = Bool1(Invoke("RegisterGetDynamicProbesFunction", ext, context, token)); break;
                    case "input-params":
                        ulong selection = NewToken();
                        ok = Bool1(Invoke("RegisterGetInputUDSParamsFunction", ext, context, token, selection));
                        return what + " " + ok.ToString().ToLower() + "\n" + TakeString(token) + TakeString(selection);
                    case "validate":
                        IntPtr valid = Marshal.AllocHGlobal(1);
                        try
                        {
                            Marshal.WriteByte(valid, 0);
                            ok = Bool1(Invoke("RegisterValidateFunction", ext, context, valid, token,
                                File.ReadAllText(Arg(a, 2)), a.Length > 3 ? File.ReadAllText(a[3]) : ""));
                            return what + " " + ok.ToString().ToLower() + " valid " + (Marshal.ReadByte(valid) != 0).ToString().ToLower() + "\n" + TakeString(token);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(valid);
                        }
                    case "compute":
                        long input = _nextDataId++, output = _nextDataId++, monitor = _nextDataId++;
                        lock (_inputs)
                            _inputs[input] = ProbeData.Read(Arg(a, 2));
                        try
                        {
                            ok = Bool1(Invoke("RegisterComputeFunction", ext, context, input, output,
                                a.Length > 3 ? File.ReadAllText(a[3]) : "<PropList/>", monitor));
                        }
                        finally
                        {
                            lock (_inputs)
                                _inputs.Remove(input);
                        }
                        return what + " " + ok.ToString().ToLower();
                    default:
                        throw new ArgumentException("Unknown UDO callback: " + what);
                }
                return what + " " + ok.ToString().ToLower() + "\n" + TakeString(token);
            };
        }
    }
}
