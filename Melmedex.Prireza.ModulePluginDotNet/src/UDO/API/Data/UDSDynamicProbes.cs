using System;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data
{
  /// <summary>
  /// Pairs a probe parameter with the probe name selected by the user.
  /// </summary>
  public class UDSDynamicProbes
  {
    private UDO.API.Data.UDSProbeParams m_UDSParam;
    private System.String m_userSelectedProbeName;

    /// <summary>
    /// Instanitates a new object
    /// </summary>
    /// <param name="udsParam"></param>
    /// <param name="userSelectedProbeName"></param>
    public UDSDynamicProbes(UDO.API.Data.UDSProbeParams udsParam, System.String userSelectedProbeName)
    {
      m_UDSParam = udsParam;
      m_userSelectedProbeName = userSelectedProbeName;
    }

    /// <summary>
    /// Gets the udsParam.
    /// </summary>
    public UDO.API.Data.UDSProbeParams UDSParam
    {
      get
      {
        return m_UDSParam;
      }
    }

    /// <summary>
    /// Gets the user selected probe name.
    /// </summary>
    public string UserSelectedProbeName
    {
      get
      {
        return m_userSelectedProbeName;
      }
    }
  }
}
