/*
 * Holds five strings that describe a probe: its name, description, parameter type, report type
 * name and component expression. The constructor sets them all at once, and the class exposes them
 * only through read-only getters, so an instance does not change after it is built.
 */
namespace Melmedex.Prireza.ModulePluginDotNet
{
    namespace UDO
    {
        namespace API
        {
            namespace Data
            {
                /// <summary>
                /// Probe parameters used to create a UDS parameter from a field point using slider bar. 
                /// </summary>
                public class UDSProbeParams
                {
                    /// <summary>
                    /// None of these fields is assigned outside the constructor, and none is
                    /// checked there, so each may be null or empty if the caller passes that.
                    /// </summary>
                    private string m_probeName;
                    private string m_probeDescription;
                    private string m_paramType;
                    private string m_reportTypeName;
                    private string m_componentExpression;

                    /// <summary>
                    /// Stores each argument exactly as given, with no trimming or validation, and
                    /// the getters expose them in the same order.
                    /// </summary>
                    public UDSProbeParams(string probeName, string probeDescription, string paramType, 
                        string reportTypeName, string componentExpression)
                    {
                        m_probeName = probeName;
                        m_probeDescription = probeDescription;
                        m_paramType = paramType;
                        m_reportTypeName = reportTypeName;
                        m_componentExpression = componentExpression;
                    }
                    public string ProbeName
                    {
                        get { return m_probeName; }
                    }
                    public string ProbeDescription
                    {
                        get { return m_probeDescription; }
                    }
                    public string ParamType
                    {
                        get { return m_paramType; }
                    }
                    public string ReportTypeName
                    {
                        get { return m_reportTypeName; }
                    }
                    public string ComponentExpression
                    {
                        get { return m_componentExpression; }
                    }
                }
            }
        }
    }
}
