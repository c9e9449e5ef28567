/*
 * Gives callers a simpler surface over NGCoreApiDllInterfacer. Conversions return the converted
 * value and throw on failure, while validation and parsing pass the native success flag straight
 * through.
 */
using System;

namespace Melmedex.Prireza.PluginCoreDotNet.Util
{
	public class NGCoreApi
	{
		public static bool IsUnitValid(string unitString)
		{
			return NGCoreApiDllInterfacer.IsUnitValid(unitString);
		}

		/// <summary>
		/// Converts a local copy so the caller's val is left as it was. A false native result
		/// becomes an Exception that names the unit string.
		/// </summary>
		public static double FromSI(string units, double val) {
			double retVal = val;
			if (NGCoreApiDllInterfacer.FromSI(units, ref retVal))
				return retVal;
			throw new Exception("Bad unit string? " + units);
		}

		public static double ToSI(string units, double val) {
			double retVal = val;
			if (NGCoreApiDllInterfacer.ToSI(units, ref retVal))
				return retVal;
			throw new Exception("Bad unit string? " + units);
		}

		/// <summary>
		/// Does not throw; a failed parse is reported only by the false return, and units comes
		/// from the native callback.
		/// </summary>
		public static bool ParseNumberAsDouble(string numberWithUnits, ref double doubleValue,
			out string units)
		{
			return NGCoreApiDllInterfacer.ParseNumberAsDouble(
				numberWithUnits, ref doubleValue, out units);
		}

		public static bool ParseNumberAsComplex(string numberWithUnits,
			ref double realComponent, ref double imaginaryComponent, ref bool isComplex,
			out string units)
		{
			return NGCoreApiDllInterfacer.ParseNumberAsComplex(
				numberWithUnits,
				ref realComponent, ref imaginaryComponent, ref isComplex,
				out units);
		}
	}
}
