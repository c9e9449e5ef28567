/*
 * Serialises a list of dynamic-probe records as a block named UDSDynamicProbeCollection. Each
 * record is wrapped in its own UDSDynamicProbesBlock, and the wrappers are added together as one
 * list field.
 */
using System.Collections.Generic;
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{
  public class UDSDynamicProbeCollectionBlock : CIO.Block
  {
    private List<UDSDynamicProbesBlock> m_paramList;

    public UDSDynamicProbeCollectionBlock(List<Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data.UDSDynamicProbes> theList)
      : base("UDSDynamicProbeCollection")
    {
      m_paramList = new List<UDSDynamicProbesBlock>();
      UDSDynamicProbesBlock inBlock;
      // Wrappers are made in input order, so the stored list keeps that order. An empty input
      // gives an empty list field.
      foreach (UDO.API.Data.UDSDynamicProbes DynamicItem in theList)
      {
        inBlock = new UDSDynamicProbesBlock (DynamicItem);
        m_paramList.Add(inBlock);
      }
      // Fills itself after m_paramList is complete.
      this.InjectFieldsInto(this);
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      block.AddList<UDSDynamicProbesBlock>("UDSDynamicProbeCollection", m_paramList);
    }
  }
}
