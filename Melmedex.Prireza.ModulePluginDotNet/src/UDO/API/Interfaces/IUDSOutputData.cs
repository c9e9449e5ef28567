#region Using Directives

using System.Collections.Generic;

using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.ModulePluginDotNet.UDO.IO;
using Melmedex.Prireza.CoreDotNet;

#endregion

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces
{
    /// <summary>
    /// This class provides methods to post calculated results to the HFSS solver.
    /// Each method in this class corresponds to posting a single sweep quantity for a list of sweeps.
    /// For example, impedance values may be posted using the method SetComplexQuantityData.
    /// Note that for complex impedance values, the real and imaginary subvalues for each sweep point are given
    /// as separate points of the input vector.
    /// </summary>
    public abstract class IUDSOutputData
    {
        /// <summary>
        /// Sets the named list of real data in the output vector for the given quantity, in context.
        /// </summary>
        /// <param name="qtyName">The name of the quantity, for example "Zo".</param>
        /// <param name="contextName">Possible values: "" or the name of one of the ports (Example: "P1") 
        ///   or coordinates of a zero-origin position in the design specified as three coordinates separated by commas (Example: "1.0, 2.0, 0.5")
        ///   or an xy plot</param>
        /// <param name="qtyData">Vector of data either complex or real</param>
        /// <returns>True on success, False on error</returns>
        public abstract bool SetDoubleQuantityData2(string qtyName, string contextName, IList<double> qtyData);

		/// <summary>
		/// see SetDoubleQuantityData2
		/// </summary>
		public virtual bool SetDoubleQuantityData(string qtyName, IList<double> qtyData)
		{
			return SetDoubleQuantityData2(qtyName, "", qtyData);
		}
        
        /// <summary>
        /// Sets the named list of sweeps data in the output vector.
        /// </summary>
        /// <param name="sweepName">The name of the sweep, for example "Frequency".</param>
        /// <param name="contextName">Does not apply.  Must be empty string.</param>
        /// <param name="sweepData">Vector of data either complex or real</param>
        /// <returns>True on success, False on error</returns>
        public abstract bool SetSweepsData2(string sweepName, string contextName, IList<double> sweepData);
        

		/// <summary>
		/// see SetSweepsData2
		/// </summary>
		public virtual bool SetSweepsData(string sweepName, IList<double> sweepData)
		{
			return SetSweepsData2(sweepName, "", sweepData);
		}

        /// <summary>
        /// Sets the named list of complex data in the output vector for the given quantity, in context.  Real and imaginary components of a number
        /// are "real", "imag", "real", "imag", etc...
        /// </summary>
        /// <param name="qtyName">The name of the quantity, for example "Zo".</param>
        /// <param name="contextName">Possible values: "" or the name of one of the ports (Example: "P1") 
        /// or coordinates of a zero-origin position in the design specified as three coordinates separated by commas (Example: "1.0, 2.0, 0.5")</param>
        /// <param name="qtyData">Vector of data either complex or real</param>
        /// <returns>True on success, False on error</returns>
        public abstract bool SetComplexQuantityData2(string qtyName, string contextName, IList<double> qtyData);

		/// <summary>
		/// see SetComplexQuantityData2
		/// </summary>
		public virtual bool SetComplexQuantityData(string qtyName, IList<double> qtyData)
		{
			return SetComplexQuantityData2(qtyName, "", qtyData);
		}

		/// <summary>
		/// Sets the named list of string data in the output vector for the given quantity, in context.
		/// </summary>
		/// <param name="qtyName">The name of the quantity, for example "OrderStringOnly".</param>
		/// <param name="context">Possible values: "" or the name of one of the strings (Example: "Str1") or "Str2"</param>
		/// <param name="qtyData">List of strings</param>
		/// <returns>True on success, False on error</returns>
		public abstract bool SetTextStringQuantityData(string qtyName, string context, IList<string> qtyData);
            
    }
} // namespace
