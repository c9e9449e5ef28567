using System;
using System.Collections.Generic;
using CC = Melmedex.Prireza.CoreCOMScripting.COM;
using PC = Melmedex.Prireza.PluginCoreDotNet.Interfaces;
using MPUDO = Melmedex.Prireza.ModulePluginDotNet.UDO.API;
using MPCommon = Melmedex.Prireza.ModulePluginDotNet.Common;
using Q3D = Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces
{
  /// <summary>
  /// Base class of defining the Interface for Plugin
  /// </summary>
  /// <remarks>
  /// In order to define a UDO plugin the developer needs to subclass this class and implement only the pure virtual methods
  /// mentioned.
  /// </remarks>
  public abstract class IUDOPluginExtension : PC.IPluginExtension
  {
    private CC.ADispatchWrapper m_cmdContextDispatch;
    /// <summary>
    /// Returns the operator name that is displayed in the UDO library in the operator-tool
    /// </summary>
    /// <returns>String</returns>
    public abstract System.String GetUDSName();

    /// <summary>
    /// Returns the description that is displayed in the UDO library
    /// </summary>
    /// <returns>String</returns>
    public abstract System.String GetUDSDescription();

    /// <summary>
    /// Computes the values
    /// </summary>
    /// <param name="inData">Instance of type IUDSInputData that is used to access the inputs from the tool/IDE. See documentation for details.</param>
    /// <param name="outData">Instance of type IUDSOutputData that is used to write the results computed</param>
    /// <param name="propList">The propList that has been filled in or retrieved from the project</param>
    /// <param name="progressMonitor">Instance of type IProgressMonitor used to provide messaging and progress monitoring</param>
    public abstract System.Boolean
      Compute(MPUDO.Interfaces.IUDSInputData inData,
        MPUDO.Interfaces.IUDSOutputData outData,
        MPCommon.API.Interfaces.IPropertyList propList,
        MPCommon.API.Interfaces.IProgressMonitor progressMonitor);

    /// <summary>
    /// Builds the UDS Params based on the Inputs required by this Operator
    /// </summary>
    /// <param name="udsParams"></param>
    /// <param name="propList"></param>
    /// <param name="userSelectionForDynamicProbes"></param>
    /// <returns></returns>
    public abstract System.Boolean GetInputUDSParams(List<MPUDO.Data.UDSProbeParams> udsParams,
      MPCommon.API.Interfaces.IPropertyList propList,
      List<MPUDO.Data.UDSProbeParams> userSelectionForDynamicProbes);


    // do not override this - override GetUDSDescription
    public override System.String GetDescription()
    {
      return this.GetUDSDescription();
    }

    public CC.ADispatchWrapper GetUDSCommandContext()
    {
      return m_cmdContextDispatch;
    }

    /// <summary>
    /// Gets the dynamic probes required by the plugin.
    /// </summary>
    /// <param name="udsParams">The uds parameters.</param>
    /// <returns></returns>
    public abstract bool GetDynamicProbes(System.Collections.Generic.List<MPUDO.Data.UDSDynamicProbes> udsParams);

    /// <summary>
    /// opportunity to return a list of contexts to choose from.
    /// </summary>
    /// <returns></returns>
    public virtual IEnumerable<String> GetContextNames()
    {
      return new System.Collections.Generic.List<System.String>();
    }

    /// <summary>
    /// opportunity to return a list of sweep names
    /// </summary>
    /// <returns>A list of sweep names</returns>
    public virtual IEnumerable<String> GetUDSSweepNames()
    {
      return null;
    }
    
    /// <summary>
    /// opportunity to return a list of sweep names for the supplied context names.
    /// </summary>
    /// <param name="contextName">context name</param>
    /// <returns>A list of sweep names</returns>
    public virtual IEnumerable<string> GetUDSSweepNames2(string contextName)
    {
      if (String.IsNullOrEmpty(contextName) == false)
      { Q3D.AddErrorMessage("'" + contextName +"' supplied as context. Ignoring as GetUDSSweepNames2 is not implemented"); }
      return GetUDSSweepNames();
    }

    /// <summary>
    /// opportunity to return a list of category names
    /// </summary>
    /// <returns>A list of category names</returns>
    public virtual IEnumerable<String> GetCategoryNames()
    {
      return null;
    }
    
    /// <summary>
    /// opportunity to return a list of category names for a given context name
    /// </summary>
    /// <param name="contextName">context name</param>
    /// <returns>A list of category names</returns>
    public virtual IEnumerable<string> GetCategoryNames2(string contextName)
    {
      if (String.IsNullOrEmpty(contextName) == false)
      { Q3D.AddErrorMessage("'" + contextName + "' supplied as context. Ignoring as GetCategoryNames2 is not implemented"); }
      return GetCategoryNames();
    }

    /// <summary>
    /// opportunity to return a list of quantity names for the supplied category name
    /// </summary>
    /// <param name="categoryName">category name</param>
    /// <returns>list of quantities</returns>
    public virtual IEnumerable<String> GetQuantityNames(String categoryName)
    {
      return null;
    }

    /// <summary>
    /// opportunity to return a list of quantity names for the supplied category name and context name
    /// </summary>
    /// <param name="categoryName">category name</param>
    /// <param name="contextName">context name</param>
    /// <returns>list of quantities</returns>
    public virtual IEnumerable<string> GetQuantityNames2(string categoryName, string contextName)
    {
      if (String.IsNullOrEmpty(contextName) == false)
      { Q3D.AddErrorMessage("'" + contextName + "' supplied as context. Ignoring as GetQuantityNames2 is not implemented"); }
      return GetQuantityNames(categoryName);
    }

    /// <summary>
    /// opportunity to return the type of the supplied quantity
    /// </summary>
    /// <param name="quantityName">quantity name</param>
    /// <returns>type of the quantity</returns>
    public virtual MPUDO.Data.QuantityInfo GetQuantityInfo(String quantityName)
    {
      return null;
    }

    /// <summary>
    /// opportunity to return the type of the supplied quantity
    /// </summary>
    /// <param name="quantityName">quantity name</param>
    /// <param name="contextName">context name</param>
    /// <returns>type of the quantity</returns>
    public virtual MPUDO.Data.QuantityInfo GetQuantityInfo2(string quantityName, string contextName)
    {
      if (String.IsNullOrEmpty(contextName) == false)
      { Q3D.AddErrorMessage("'" + contextName + "' supplied as context. Ignoring as GetQuantityInfo2 is not implemented"); }
      return GetQuantityInfo(quantityName);
    }

    /// <summary>
    /// Validate Options and Probe Setting, return false if check  fails 
    /// </summary>
    /// <param name="errorStringList"></param>
    /// <param name="udsProbParams"></param>
    /// <param name="propList"></param>
    /// <param name="userSelectionForDynamicProbes"></param>
    /// <returns></returns>
    public virtual bool Validate(List<string> errorStringList, List<MPUDO.Data.UDSProbeParams> udsProbParams,
                                    MPCommon.API.Interfaces.IPropertyList propList, 
                                    List<MPUDO.Data.UDSProbeParams> userSelectionForDynamicProbes)
    {
      return true;
    }


    internal void SetCmdContext(CC.ADispatchWrapper ownerIDispatch)
    {
      this.m_cmdContextDispatch = ownerIDispatch;
    }
  }
}
