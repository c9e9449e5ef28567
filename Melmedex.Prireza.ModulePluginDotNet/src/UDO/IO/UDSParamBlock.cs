/*
 * Serialises a UDS operator's probe parameters and property list into a block named UDSParams, as
 * two nested child blocks. The list and the property list are held by reference and returned
 * unchanged through the two properties.
 */
using System.Collections.Generic;
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{
  public class UDSParamBlock : CIO.Block
  {
    private List<UDO.API.Data.UDSProbeParams> m_UDSParamList;
    private Common.API.PropList m_propList;

    public UDSParamBlock(List<UDO.API.Data.UDSProbeParams> UDSParamList, Common.API.PropList propList)
      : base("UDSParams")
    {
      this.m_UDSParamList = UDSParamList;
      this.m_propList = propList;
      this.InjectFieldsInto(this);
    }

    public List<UDO.API.Data.UDSProbeParams> UDSParamList
    {
      get { return this.m_UDSParamList; }
    }

    public Common.API.PropList PropList
    {
      get { return this.m_propList; }
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      // New child blocks are built on each call, so each call writes the lists as they stand at
      // that moment.
      block.Add(new UDSProbeCollectionBlock(m_UDSParamList));
      block.Add(new Common.IO.PropListBlock(m_propList));
    }
  }

}
