/*
 * Declares the number kind of property, tagged PT_NUMBER. Its value is read as an SI double or
 * converted back into its own units, and it is set either from text holding number and unit or
 * from a double with a unit string.
 */
using System;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
  public abstract class INumberProperty : IProperty
  {
    public INumberProperty(System.String name)
      : base(name, Constants.EPropType.PT_NUMBER)
    { }

    public abstract System.Double ValueSI
    {
      get;
    }

    public abstract System.Double ValueInUnits
    {
      get;
    }

    public abstract System.String Units
    {
      get;
    }

    public abstract System.Boolean HasUnits
    {
      get;
    }

    public abstract void Set(System.String numberWithUnits);

    public abstract void SetDouble(System.Double number, System.String unitString);
  }
}
