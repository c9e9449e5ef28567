/*
 * Stores a number property as a double plus the unit string it was given. The core number API
 * parses the text, converts values to and from SI, and validates unit names.
 */
using System;
using Q3D = Melmedex.Prireza.PluginCoreDotNet.Util.NGCoreApi;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.Impl
{
  internal class NumberProperty : API.Interfaces.INumberProperty
  {
    private System.Double m_value = 0.0;
    private System.String m_units = "";

    public NumberProperty(System.String name)
      : base(name)
    { }

    public override System.Double ValueSI
    {
      get { return this.m_value; }
    }

    public override double ValueInUnits
    {
      get { return Q3D.FromSI(m_units, m_value); }
    }

    public override System.String Units
    {
      get { return this.m_units; }
    }

    public override System.Boolean HasUnits
    {
      // Null and empty unit strings both count as having no units.
      get { return (this.Units != null && this.Units.Length > 0); }
    }

    public override void Set(System.String numberWithUnits)
    {
      System.Double dNum = 0.0;
      System.String units = null;
      if (Q3D.ParseNumberAsDouble(numberWithUnits, ref dNum, out units))
      {
        // A number without a unit is stored as parsed. With a unit it is converted to SI first,
        // while m_units keeps the unit as written, and ValueInUnits converts it back.
        this.m_value = System.String.IsNullOrEmpty(units) ? dNum : Q3D.ToSI(units, dNum);
        this.m_units = units;
      }
      else
      {
        throw new System.Exception(numberWithUnits + " is not parseable as a number");
      }
    }

    public override void SetDouble(System.Double number, System.String unitString)
    {
      // A null or empty unit is accepted without validation. Only a non-empty unit is checked.
      if (unitString != null && unitString.Length > 0 && !Q3D.IsUnitValid(unitString))
      {
        throw new System.Exception(unitString + " is not a recognized unit");
      }

      // Unlike Set, the number is stored as given, without ToSI conversion.
      this.m_value = number;
      this.m_units = unitString;
    }

  }
}
