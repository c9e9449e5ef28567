using System;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data
{
  /// <summary>
  /// Describes the parameter type and unit type of a quantity.
  /// </summary>
  public class QuantityInfo
  {
    private System.String m_paramType = "DoubleParam";
    private System.String m_fullUnitType = "";
    /// <summary>
    /// Instanitates a new object
    /// </summary>
    /// <param name="paramType"></param>
    public QuantityInfo(System.String paramType)
    {
      this.m_paramType = paramType;
      this.m_fullUnitType = "";
    }
    /// <summary>
    /// Instanitates a new object
    /// </summary>
    /// <param name="paramType"></param>
    /// <param name="fullUnitType"></param>
    public QuantityInfo(System.String paramType, System.String fullUnitType)
    {
      this.m_paramType = paramType;
      this.m_fullUnitType = fullUnitType;
    }

    /// <summary>
    /// Gets the param type.
    /// </summary>
    public string ParamType
    {
      get
      {
        return m_paramType;
      }
    }
    /// <summary>
    /// Gets the full unit type.
    /// </summary>
    public string FullUnitType
    {
      get
      {
        return m_fullUnitType;
      }
    }
  }
}
