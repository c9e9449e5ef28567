/*
 * Serialises a menu property into a block named MenuProperty, holding the shared fields, then the
 * selected index and the list of choices.
 */
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.IO
{
  internal class MenuPropertyBlock : BasePropBlock
  {
    private API.Interfaces.IMenuProperty m_menuProp;

    public MenuPropertyBlock(API.Interfaces.IMenuProperty prop)
      : base("MenuProperty", prop)
    {
      this.m_menuProp = prop;
      // Fills itself once built. m_menuProp is assigned just before this call because the override
      // reads it.
      this.InjectFieldsInto(this);
    }

    public API.Interfaces.IMenuProperty Property
    {
      get { return this.m_menuProp; }
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      base.InjectFieldsInto(block);
      // The selection is stored as an index, not as the chosen text.
      block.Add("Selection", this.m_menuProp.MenuSelection);
      block.AddStringList("Choices", this.m_menuProp.MenuChoices);
    }
  }
}
