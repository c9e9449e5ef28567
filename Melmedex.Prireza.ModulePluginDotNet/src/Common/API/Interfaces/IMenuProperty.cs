/*
 * Declares the menu kind of property, tagged PT_MENU: a list of string choices plus one selection
 * that can be read or set either by its index or by its text.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
  public abstract class IMenuProperty : IProperty
  {
    public IMenuProperty(System.String name)
      : base(name, Constants.EPropType.PT_MENU)
    { }

    public abstract System.Int32 MenuSelection
    {
      get;
      set;
    }

    public abstract System.String SelectedMenuChoice
    {
      get;
      set;
    }

    public abstract System.Collections.Generic.IList<System.String> MenuChoices
    {
      get;
      set;
    }
  }
}
