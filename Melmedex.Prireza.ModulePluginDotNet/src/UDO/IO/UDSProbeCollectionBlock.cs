/*
 * Builds a "UDSProbeCollection" block from a list of probe parameters. Each entry is wrapped in
 * its own UDSProbeParamsBlock, and all of them are added, in list order, as one named list field.
 */
using System.Collections.Generic;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{


	public class UDSProbeCollectionBlock : Block
	{
		List<UDSProbeParamsBlock> m_paramList;

		// Note: No GetObject() needed.

		public UDSProbeCollectionBlock( List<UDSProbeParams> theList )
			: base("UDSProbeCollection")
		{
			m_paramList = new List<UDSProbeParamsBlock>();
			
			UDSProbeParamsBlock probBlock;
			foreach( UDSProbeParams probeParams in theList )
			{
				probBlock = new UDSProbeParamsBlock( probeParams );
				m_paramList.Add( probBlock );
			}

			// Runs after the loop so the list field holds every wrapped probe. An empty input list
			// gives an empty list field.
			InjectFieldsInto( this );
		}

		#region Protected Methods

		override public void InjectFieldsInto(Block block)
		{
			block.AddList<UDSProbeParamsBlock>("UDSProbeCollection", m_paramList);
		}

		#endregion
	}
}
