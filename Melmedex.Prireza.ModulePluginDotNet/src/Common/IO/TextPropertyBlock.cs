/*
 * Serialises a text property into a block named TextProperty, holding the shared name, description
 * and type tag, followed by the Text value.
 */
using CIO = Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.IO
{
  internal class TextPropertyBlock : BasePropBlock
  {
    private API.Interfaces.ITextProperty m_textProp;

    public TextPropertyBlock(API.Interfaces.ITextProperty prop)
      : base("TextProperty", prop)
    {
      this.m_textProp = prop;
      // Fills itself once built. m_textProp must be assigned first, since the override reads it.
      this.InjectFieldsInto(this);
    }

    public API.Interfaces.ITextProperty Property
    {
      get { return this.m_textProp; }
    }

    public override void InjectFieldsInto(CIO.Block block)
    {
      base.InjectFieldsInto(block);
      block.Add("Text", m_textProp.Text);
    }
  }
}
