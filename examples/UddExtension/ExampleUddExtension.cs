/*
 * Produces a document that shows one trace as a two-column table of x and y values. The host first
 * asks GetUDDInputParams which inputs to request, and here that is a single trace. It then passes
 * the chosen data to Generate, which builds a title, a section, a table and its rows through the
 * generator and then writes the document out.
 */
using System.Collections.Generic;
using System.Linq;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;

namespace Examples
{
    /// <summary>
    /// An example .NET user-defined document: a table of a trace's values.
    /// </summary>
    [PluginExtension]
    public class ExampleUddExtension : IUDDPluginExtension
    {
        public override string GetDescription() { return GetUDDDescription(); }

        public override string GetUDDName() { return "TraceTable"; }

        public override string GetUDDDescription() { return ".NET example: a table of a trace's values"; }

        public override bool ShowDefaultSetupDialog() { return false; }

        public override bool GetUDDInputParams(IUDDInputHelper inputHelper, List<UDDInputParams> uddInputs)
        {
            // Only one input is requested, and Generate depends on this by taking the first trace
            // input it receives.
            uddInputs.Add(new UDDInputParams("S11", "the trace", "Trace", "Sweep", "Setup1", "Freq", "S(1,1)"));
            return true;
        }

        public override bool Generate(List<UDDInputData> uddInputs, IUDDGenerator generator, IProgressMonitor progressMonitor)
        {
            // First throws if no trace input arrives, so generation fails rather than producing an
            // empty table.
            IUDDInputTrace trace = uddInputs.OfType<IUDDInputTrace>().First();
            IUDDRoot root = generator.GetDocumentRoot();
            root.AddTitle("Trace table");
            // The group is created with 2 columns, which matches the column indexes 0 and 1 used
            // by the header and by every row.
            IUDDTableGroup group = root.AddSection(trace.Name()).AddTable("Values").AddTableGroup(2);
            IUDDTableRow header = group.AddHeader();
            header.Add(0, "x");
            header.Add(1, "y");
            // Sorting by x makes the rows ascend whatever order DoubleData returns; for example,
            // keys 3, 1, 2 give rows 1, 2, 3.
            foreach (KeyValuePair<double, double> point in trace.DoubleData().OrderBy(p => p.Key))
            {
                IUDDTableRow row = group.AddContent();
                row.Add(0, point.Key);
                row.Add(1, point.Value);
            }
            // The result of writing the document becomes the result of Generate.
            return generator.Write(false);
        }
    }
}
