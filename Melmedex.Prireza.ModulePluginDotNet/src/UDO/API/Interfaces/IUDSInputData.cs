using System.Collections.Generic;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces
{
  /// <summary>
  /// Accessor to UDS inputs.
  /// </summary>
  /// <remarks>
  /// Instance of this interface is provided by the RMXDesigner tool/IDE to input parameter
  /// 1: of which inputs are according to UDS support
  /// 2: inputs according to registered probe
  /// </remarks>
  public abstract class IUDSInputData
  {
    /// <summary>
    /// Return the Sweep Names of the registered probe
    /// </summary>
    /// <param name="probeName"></param>
    /// <returns></returns>
    public abstract System.Collections.Generic.IList<string> GetSweepNamesForProbe(string probeName);

    /// <summary>
    /// See IUDSOutputData DefineOutput
    /// </summary>
    /// <returns></returns>
    public abstract System.Collections.Generic.IList<string> GetRequiredQuantities();

    /// <summary>
    /// Return doubles for the probe and sweep requested
    /// </summary>
    /// <param name="probeName"></param>
    /// <param name="sweepName"></param>
    /// <remarks>
    /// Only TABULATEDPOINTS_* type can have values along the passed in sweepName during evaluation
    /// </remarks>
    /// <returns></returns>
    public abstract double[] GetSweepsDataForProbe(string probeName, string sweepName);

    /// <summary>
    /// Return doubles for the probe requested
    /// </summary>
    /// <param name="probeName"></param>
    /// <returns></returns>
    public abstract double[] GetDoubleProbeData(string probeName);

    /// <summary>
    /// Return combined single array of curve_pos_reim or complex dielectric and dcEpr or curve_mag_phase
    /// </summary>
    /// <param name="probeName"></param>
    /// <returns></returns>
    public abstract double[] GetComplexProbeData(string probeName);

    /// <summary>
    /// Return map of variable names and values of the simulation
    /// </summary>
    /// <returns>IDictionary<string, string>></returns>
    public abstract System.Collections.Generic.IDictionary<string, string> GetVariableValues();

    /// <summary>
    /// Gets the 2D probes Ascending interpolation orders.
    /// </summary>
    /// <param name="probeName">Name of the probe.</param>
    /// <returns></returns>
    public abstract byte[] GetInterpolationOrdersData(string probeName);
  }
}
