using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.UDO.IO;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO
{
	public class UDSInputDataProxy : IUDSInputData
	{
		ulong m_inputObjPtr;

		#region DLL API Definition
		private class UnicodeApi
		{
			[DllImport("ModulePlugin", // name of the DLL without the .dll part
																EntryPoint = "IUDSInputData_GetSweepNamesForProbe")]
			public static extern int IUDSInputData_GetSweepNamesForProbe (
				ulong udsInputPtr, MarshalUtil.SetUnicodeStringReturnValue sweepXmlSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetRequiredQuantities")]
			public static extern bool IUDSInputData_GetRequiredQuantities (
				ulong udsInputPtr, MarshalUtil.SetUnicodeStringReturnValue quantitiesXmlSetFuncPtr);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetSweepsDataForProbe")]
			public static extern bool IUDSInputData_GetSweepsDataForProbe(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPWStr)] string probeName, [MarshalAs(UnmanagedType.LPWStr)] string sweepName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetDoubleProbeData")]
			public static extern bool IUDSInputData_GetDoubleProbeData(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr, 
				[MarshalAs(UnmanagedType.LPWStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
										EntryPoint = "IUDSInputData_GetComplexProbeData")]
			public static extern bool IUDSInputData_GetComplexProbeData(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPWStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetVariableValues")]
			public static extern bool IUDSInputData_GetVariableValues(
				ulong udsInputPtr, MarshalUtil.SetUnicodeStringReturnValue varMapXmlSetFuncPtr);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
										EntryPoint = "IUDSInputData_GetInterpolationOrdersData")]
			public static extern bool IUDSInputData_GetInterpolationOrdersData(
				ulong udsInputPtr, ReturnValueCapturer.SetInt8VectorReturnValue Int8VectorSetFuncPtr, 
				[MarshalAs(UnmanagedType.LPWStr)] string probeName);
		}


		private class AsciiApi
		{
			[DllImport("ModulePlugin", // name of the DLL without the .dll part
																EntryPoint = "IUDSInputData_GetSweepNamesForProbe")]
			public static extern int IUDSInputData_GetSweepNamesForProbe (
				ulong udsInputPtr, MarshalUtil.SetAsciiStringReturnValue stringXmlSetFuncPtr,
				[MarshalAs(UnmanagedType.LPStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetRequiredQuantities")]
			public static extern bool IUDSInputData_GetRequiredQuantities (
				ulong udsInputPtr, MarshalUtil.SetAsciiStringReturnValue stringXmlSetFuncPtr);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetSweepsDataForProbe")]
			public static extern bool IUDSInputData_GetSweepsDataForProbe(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPStr)] string probeName, [MarshalAs(UnmanagedType.LPStr)] string sweepName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetDoubleProbeData")]
			public static extern bool IUDSInputData_GetDoubleProbeData(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
									EntryPoint = "IUDSInputData_GetComplexProbeData")]
			public static extern bool IUDSInputData_GetComplexProbeData(
				ulong udsInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue doubleVectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPStr)] string probeName);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSInputData_GetVariableValues")]
			public static extern bool IUDSInputData_GetVariableValues(
				ulong udsInputPtr, MarshalUtil.SetAsciiStringReturnValue varMapXmlSetFuncPtr);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
										EntryPoint = "IUDSInputData_GetInterpolationOrdersData")]
			public static extern bool IUDSInputData_GetInterpolationOrdersData(
				ulong udsInputPtr, ReturnValueCapturer.SetInt8VectorReturnValue Int8VectorSetFuncPtr,
				[MarshalAs(UnmanagedType.LPStr)] string probeName);
		}
		#endregion

		/// <summary>
		/// Constructor.  Wraps the unmanaged input data object, whose data is retrieved via the DLL API.
		/// </summary>
		/// <param name="objPtr">The pointer to the API proxy object we are wrapping.</param>
		public UDSInputDataProxy( ulong objPtr )
		{
			m_inputObjPtr = objPtr;
		}

		/// <summary>
		/// Gets the names of the solution sweeps that correspond to the named probe.
		/// </summary>
		/// <param name="probeName">The name of the probe in the UDS file.</param>
		/// <returns>List of strings containing the names for the solution sweeps that correspond to the named probe.</returns>
		public override IList<string> GetSweepNamesForProbe(string probeName)
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				MarshalUtil.SetUnicodeStringReturnValue setValueFunction = returnValCapturer.SetString;
				UnicodeApi.IUDSInputData_GetSweepNamesForProbe(m_inputObjPtr, setValueFunction, probeName);
			}
			else
			{
				MarshalUtil.SetAsciiStringReturnValue setValueFunction = returnValCapturer.SetString;
				AsciiApi.IUDSInputData_GetSweepNamesForProbe(m_inputObjPtr, setValueFunction, probeName);
			}
			return MarshalUtil.XMLStringToList(returnValCapturer.StringReturnValue);
		}
		
		/// <summary>
		/// Gets a list of the quantities this source code wants (Impedances, Currents, quantities, etc...)
		/// </summary>
		/// <returns>List of strings containing each quantity name along with the units.  The packing is 2 comma-separated strings.
		/// For example, "Zo,Ohms,..."  where "..." will be the entry for the next quantity.</returns>
		public override IList<string> GetRequiredQuantities()
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				MarshalUtil.SetUnicodeStringReturnValue setValueFunction = returnValCapturer.SetString;
				UnicodeApi.IUDSInputData_GetRequiredQuantities(m_inputObjPtr, setValueFunction);
			}
			else
			{
				MarshalUtil.SetAsciiStringReturnValue setValueFunction = returnValCapturer.SetString;
				AsciiApi.IUDSInputData_GetRequiredQuantities(m_inputObjPtr, setValueFunction);
			}
			return MarshalUtil.XMLStringToList(returnValCapturer.StringReturnValue);
		}

		/// <summary>
		/// Given the probe name, the unit-value sweep name, and the name of the sweep whose data you wish to retrieve,
		/// this method will return the data in a vector in SI units.
		/// </summary>
		/// <param name="probeName">Name of the probe in the uds file</param>
		/// <param name="sweepName">Name of the sweep, for example "Frequency"</param>
		/// <returns>Vector of double precision numbers represeting the data in SI units.</returns>
		public override double[] GetSweepsDataForProbe(string probeName, string sweepName)
		{			
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				UnicodeApi.IUDSInputData_GetSweepsDataForProbe(m_inputObjPtr, setValueFunction, probeName, sweepName);
			}
			else
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				AsciiApi.IUDSInputData_GetSweepsDataForProbe(m_inputObjPtr, setValueFunction, probeName, sweepName);
			}
			if (returnValCapturer.DoubleVectorReturnValue == null)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogError("Got null for GetSweepsForProbe with probe:" + probeName + " at index=" + sweepName + "\n");
			}
				return returnValCapturer.DoubleVectorReturnValue;
		}

		/// <summary>
		/// Get the double-precision real data (if any was added to the uds) corresponding to the named probe.
		/// </summary>
		/// <param name="probeName">Name of the probe in the uds file</param>
		/// <returns>Vector of data.</returns>
		public override double[] GetDoubleProbeData(string probeName)
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				UnicodeApi.IUDSInputData_GetDoubleProbeData(m_inputObjPtr, setValueFunction, probeName);
			}
			else
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				AsciiApi.IUDSInputData_GetDoubleProbeData(m_inputObjPtr, setValueFunction, probeName);
			}
			if (returnValCapturer.DoubleVectorReturnValue == null)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogError("Got null for GetDoubleProbeData with probe:" + probeName + "\n");
			}
				return returnValCapturer.DoubleVectorReturnValue;		
		}

		/// <summary>
		/// Get the double-precision complex data (real and imaginary) if any was added to the uds corresponding to the named probe.
		/// </summary>
		/// <param name="probeName">Name of the probe in the uds file</param>
		/// <returns>Vector of data.</returns>
		public override double[] GetComplexProbeData(string probeName)
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				UnicodeApi.IUDSInputData_GetComplexProbeData(m_inputObjPtr, setValueFunction, probeName);
			}
			else
			{
				ReturnValueCapturer.SetDoubleVectorReturnValue setValueFunction = returnValCapturer.SetDoubleVector;
				AsciiApi.IUDSInputData_GetComplexProbeData(m_inputObjPtr, setValueFunction, probeName);
			}
			if (returnValCapturer.DoubleVectorReturnValue == null)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogError("Got null for GetComplexProbeData with probe:" + probeName + "\n");
			}
				return returnValCapturer.DoubleVectorReturnValue;
		}

		/// <summary>
		/// Get all variables and values in the project (design), local and global
		/// </summary>
		/// <returns>A dictionary mapping of variable name and value string for all variables names (key) and values (value) in the project (design), local and global</returns>
		public override IDictionary<string, string> GetVariableValues()
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				MarshalUtil.SetUnicodeStringReturnValue setValueFunction = returnValCapturer.SetString;
				UnicodeApi.IUDSInputData_GetVariableValues(m_inputObjPtr, setValueFunction);
			}
			else
			{
				MarshalUtil.SetAsciiStringReturnValue setValueFunction = returnValCapturer.SetString;
				AsciiApi.IUDSInputData_GetVariableValues(m_inputObjPtr, setValueFunction);
			}
			return MarshalUtil.XMLStringToStringStringDictionary(returnValCapturer.StringReturnValue);
		}

		public override byte[] GetInterpolationOrdersData(string probeName)
		{
			ReturnValueCapturer returnValCapturer = new ReturnValueCapturer();
			if (MarshalUtil.SupportUnicode)
			{
				ReturnValueCapturer.SetInt8VectorReturnValue setValueFunction = returnValCapturer.SetInt8Vector;
				UnicodeApi.IUDSInputData_GetInterpolationOrdersData(m_inputObjPtr, setValueFunction, probeName);
			}
			else
			{
				ReturnValueCapturer.SetInt8VectorReturnValue setValueFunction = returnValCapturer.SetInt8Vector;
				AsciiApi.IUDSInputData_GetInterpolationOrdersData(m_inputObjPtr, setValueFunction, probeName);
			}
			if (returnValCapturer.Int8VectorReturnValue == null)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogDebug("Got null for GetInterpolationOrdersData with probe:" + probeName + "\n");
			}
			return returnValCapturer.Int8VectorReturnValue;
		}
	}
} // namespace
