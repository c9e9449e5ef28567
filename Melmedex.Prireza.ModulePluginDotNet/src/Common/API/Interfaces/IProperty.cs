/*
 * Base for every property kind, holding a name, a description and a type tag. The tag is fixed by
 * the derived class through the constructor and has no setter, while name and description stay
 * writable.
 */
using System;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces
{
  public abstract class IProperty
  {
    private Constants.EPropType m_propType;
    private System.String m_name = "";
    /// <summary>
    /// Description starts as an empty string rather than null, so readers get "" until something
    /// assigns it.
    /// </summary>
    private System.String m_desc = "";

    protected IProperty(System.String name, Constants.EPropType pType)
    {
      this.m_name = name;
      this.m_propType = pType;
    }

    public System.String Name
    {
      get { return this.m_name; }
      set { this.m_name = value; }
    }

    public System.String Description
    {
      get { return this.m_desc; }
      set { this.m_desc = value; }
    }

    public Constants.EPropType PropType
    {
      get { return this.m_propType; }
    }
  }
}
