/*
 * Holds plain data records that describe document inputs. UDDInputParams carries a name, a
 * description and a type string, plus one payload chosen by the constructor: a bool, a double, a
 * text value, or a set of report, solution, domain and expression strings. Fields that the chosen
 * constructor does not set keep their defaults (false, 0.0 or null), and every property can be
 * changed later. QuantityInfo pairs a parameter type with a unit type string and has no setters.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data  {
    // Class to hold the parameters that describe a user-defined document input
    public class UDDInputParams
    {
        string m_Name;
        string m_Description;
        string m_Type;

        /// <summary>
        /// Any one constructor sets at most one of these three payload fields; the other two stay
        /// false, 0.0 or null.
        /// </summary>
        bool m_BoolData;
        double m_DoubleData;
        string m_TextData;

        /// <summary>
        /// Only the seven-argument constructor sets these four; every other constructor leaves them
        /// null.
        /// </summary>
        string m_ReportType;
        string m_SolutionName;
        string m_DomainName;
        string m_Expression;

        /// <summary>
        /// Sets no payload, so BoolData reads false, DoubleData reads 0.0 and TextData reads null
        /// until a setter is called.
        /// </summary>
        public UDDInputParams(string name, string description, string type) {
            m_Name = name;
            m_Description = description;
            m_Type = type;
        }

        public UDDInputParams(string name, string description, string type, bool data) {
            m_Name = name;
            m_Description = description;
            m_Type = type;
            m_BoolData = data;
        }

        public UDDInputParams(string name, string description, string type, double data) {
            m_Name = name;
            m_Description = description;
            m_Type = type;
            m_DoubleData = data;
        }

        public UDDInputParams(string name, string description, string type, string data) {
            m_Name = name;
            m_Description = description;
            m_Type = type;
            m_TextData = data;
        }

        public UDDInputParams(string name, string description, string type, string reportType, string solutionName, string domainName, string expression) {
            m_Name = name;
            m_Description = description;
            m_Type = type;
            m_ReportType = reportType;
            m_SolutionName = solutionName;
            m_DomainName = domainName;
            m_Expression = expression;
        }

        public string Name { get { return m_Name; } set { m_Name = value; } }
        public string Description { get { return m_Description; } set { m_Description = value; } }
        public string Type { get { return m_Type; } set { m_Type = value; } }
        public bool BoolData { get { return m_BoolData; } set { m_BoolData = value; } }
        public double DoubleData { get { return m_DoubleData; } set { m_DoubleData = value; } }
        public string TextData { get { return m_TextData; } set { m_TextData = value; } }
        public string ReportType { get { return m_ReportType; } set { m_ReportType = value; } }
        public string SolutionName { get { return m_SolutionName; } set { m_SolutionName = value; } }
        public string DomainName { get { return m_DomainName; } set { m_DomainName = value; } }
        public string Expression { get { return m_Expression; } set { m_Expression = value; } }
    }

    public class QuantityInfo {
        /// <summary>
        /// Both constructors overwrite these initial values, so passing a null paramType gives a
        /// null ParamType.
        /// </summary>
        string m_ParamType = "DoubleParam";
        string m_FullUnitType = "";

        /// <summary>
        /// The unit type becomes the empty string rather than null, so FullUnitType is never null
        /// after this constructor.
        /// </summary>
        public QuantityInfo(string paramType) {
            m_ParamType = paramType;
            m_FullUnitType = "";
        }

        public QuantityInfo(string paramType, string fullUnitType) {
            m_ParamType = paramType;
            m_FullUnitType = fullUnitType;
        }

        public string ParamType { get { return m_ParamType; } }
        public string FullUnitType { get { return m_FullUnitType; } }
    }
}
