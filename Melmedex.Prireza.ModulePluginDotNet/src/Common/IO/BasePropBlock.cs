/*
 * Writes the fields shared by all properties into an IO block: name, description and the type tag
 * stored as an integer. Derived blocks call this first and then append their own fields.
 */
using System;
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.IO
{
  internal class BasePropBlock : CIO.Block
  {
    private API.Interfaces.IProperty m_prop;
    public BasePropBlock(System.String name, API.Interfaces.IProperty prop)
      : base(name)
    {
      this.m_prop = prop;
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      // A null property writes nothing, so the block then has none of these three fields.
      if (this.m_prop != null)
      {
        block.Add("Name", m_prop.Name);
        block.Add("Description", m_prop.Description);
        block.Add("PropertyType", (Int32)m_prop.PropType);
      }
    }
  }
}
