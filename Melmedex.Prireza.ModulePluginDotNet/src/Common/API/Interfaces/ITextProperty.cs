/*
 * Declares the text kind of property, tagged PT_TEXT, carrying one readable and writable string.
 */
using System;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
  public abstract class ITextProperty : IProperty
  {
    public ITextProperty(System.String name)
      : base(name, Constants.EPropType.PT_TEXT)
    { }

    public abstract System.String Text
    {
      get;
      set;
    }
  }
}
