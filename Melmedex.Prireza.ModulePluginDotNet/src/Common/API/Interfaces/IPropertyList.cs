/*
 * Declares a collection of properties looked up by name, either as the base type or as a specific
 * kind (menu, text or number). The Add methods build a property of the matching kind from its
 * initial value and return it, so the caller can set further fields such as Description on the new
 * property. DeleteProperty removes a property by the same name key.
 */
using System;
using System.Collections.Generic;
namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
  /// <summary>
  /// This interface is meant to hold all model/geometry specific parameters
  /// </summary>
  public abstract class IPropertyList
  {
    public abstract System.Collections.Generic.IEnumerable<IProperty> AllProperties
    {
      get;
    }

    public abstract System.Int32 NumProperties
    {
      get;
    }

    public abstract IProperty GetProperty(System.String propName);

    public abstract IMenuProperty GetMenuProperty(System.String propName);

    public abstract ITextProperty GetTextProperty(System.String propName);

    public abstract INumberProperty GetNumberProperty(System.String propName);

    public abstract void DeleteProperty(System.String propName);

    public abstract INumberProperty AddNumberProperty(System.String name, System.String numberWithUnits);

    public abstract ITextProperty AddTextProperty(System.String name, System.String textValue);

    public abstract IMenuProperty AddMenuProperty(System.String name, System.Collections.Generic.IList<System.String> menuChoices);
  }
}
