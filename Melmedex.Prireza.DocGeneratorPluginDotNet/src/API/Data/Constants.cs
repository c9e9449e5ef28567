/*
 * Holds fixed string labels used as compile-time constants: kinds of data input, report kinds,
 * domains, parameter kinds, and labels for plots, data tables and events.
 */
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data
{
    public class Constants
    {
        /// <summary>
        /// Has the same value as the literal that UDDInputTrace assigns to m_Type, so editing one
        /// without the other makes them disagree.
        /// </summary>
        public const string kTraceTypeStr = "Trace";
        public const string kSolutionTypeStr = "Solution";
        public const string kNumberTypeStr = "Number";
        public const string kTextTypeStr = "Text";
        public const string kBoolTypeStr = "Bool";
        /// <summary>
        /// Report-kind labels contain spaces, so any comparison against them must use the exact
        /// text, including spacing and case.
        /// </summary>
        public const string kStandardReportStr = "Standard";
        public const string kEyeDiagramReportStr = "Eye Diagram";
        public const string kUserDefinedReportStr = "User Defined";
        public const string kSweepDomainStr = "Sweep";
        public const string kTimeDomainStr = "Time";
        public const string kDoubleParamStr = "DoubleParam";
        public const string kComplexParamStr = "ComplexParam";
        public const string kTextParamStr = "TextParam";
        public const string kRectangularPlotStr = "RectangularPlot";
        public const string kDataTableStr = "DataTable";
        public const string kUDDEventStr = "UDDEvent";
    }
}
