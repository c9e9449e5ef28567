/*
 * Serialises one dynamic-probe record as a block named UDSDynamicProbeParams: the fields of its
 * probe parameters, followed by the user-selected probe name.
 */
using System;
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{
  public class UDSDynamicProbesBlock : CIO.Block
  {
    private UDSProbeParamsBlock m_UDSParam;
    private System.String m_userSelectedProbeName;

    public UDSDynamicProbesBlock(UDO.API.Data.UDSDynamicProbes  udsDynamicParam)
      : base("UDSDynamicProbeParams")
    {
      m_UDSParam = new UDSProbeParamsBlock (udsDynamicParam.UDSParam);
      m_userSelectedProbeName = udsDynamicParam.UserSelectedProbeName;
      this.InjectFieldsInto(this);
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      // The probe parameter fields go into this block itself, while the name goes into block. In
      // the constructor call both are the same object.
      m_UDSParam.InjectFieldsInto(this);
      block.Add("UserSelectedProbeName", m_userSelectedProbeName);
    }
  }
}
