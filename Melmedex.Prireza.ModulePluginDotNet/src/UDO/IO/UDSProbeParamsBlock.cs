using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{
    /// <summary>
    /// A block to contain UDSProbeParams for the output protobb file.  This is hidden in the API which uses simple interfaces.
    /// </summary>    
	public class UDSProbeParamsBlock : Block
	{
		UDSProbeParams m_probParam;

		public UDSProbeParamsBlock( UDSProbeParams probParam ) : base ( "UDSProbeParams" )
		{
			m_probParam = probParam;
			InjectFieldsInto( this );
		}

		public UDSProbeParams ProbeParam
		{
			get { return m_probParam; }
		}

		#region Protected Methods

		public override void InjectFieldsInto(Block block)
		{
			block.Add("ProbeName", m_probParam.ProbeName);
			block.Add("ProbeDescription", m_probParam.ProbeDescription);
			block.Add("ParamType", m_probParam.ParamType);
			block.Add("ReportTypeName", m_probParam.ReportTypeName);
			block.Add("ComponentExpression", m_probParam.ComponentExpression);
		}

		#endregion
	}

} // namespace
