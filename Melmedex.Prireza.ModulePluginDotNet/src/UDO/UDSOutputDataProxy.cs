/*
 * Posts computed results to an unmanaged output object through native ModulePlugin DLL entry
 * points. Each setter copies the managed list into an array or a packed string, then chooses the
 * wide-string or narrow-string binding by MarshalUtil.SupportUnicode. It passes the object
 * pointer, names, count and data, and returns the native bool. Any exception, including the
 * NullReferenceException a null numeric list causes at Count, is reported through
 * NGDesktop.AddErrorMessage and turned into false, so callers see failure only as a return value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;


namespace Melmedex.Prireza.ModulePluginDotNet.UDO
{
	/// <summary>
	/// Sets the output (result) from the algorithm to be the input, starting, and ending sweeps.  You can either
	/// post just the sweeps input, or append more sweeps.
	/// </summary>
	public class UDSOutputDataProxy : IUDSOutputData
	{
		/// <summary>
		/// Address of the unmanaged output object, passed unchanged as the first argument of every
		/// native call. Zero is not checked here.
		/// </summary>
		ulong m_objPtr;

		#region DLL API Definition
		/// <summary>
		/// Bindings that marshal the name and context strings as UTF-16 (LPWStr). They are used
		/// when MarshalUtil.SupportUnicode is true.
		/// </summary>
		private class UnicodeApi
		{
			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetDoubleQuantityData")]
			public static extern bool IUDSOutputData_SetDoubleQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPWStr)] String qtyName, [MarshalAs(UnmanagedType.LPWStr)] String context,
				int qtySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] qtyData);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetSweepsData")]
			public static extern bool IUDSOutputData_SetSweepsData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPWStr)] String sweepName, [MarshalAs(UnmanagedType.LPWStr)] String context,
				int sweepSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] sweepData);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetComplexQuantityData")]
			public static extern bool IUDSOutputData_SetComplexQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPWStr)] String qtyName, [MarshalAs(UnmanagedType.LPWStr)] String context,
				int qtySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] qtyData);

			/// <summary>
			/// Takes all string values as a single string built by MarshalUtil.ToCBlockString, so
			/// unlike the numeric entry points it has no count argument.
			/// </summary>
			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetTextStringQuantityData")]
			public static extern bool IUDSOutputData_SetTextStringQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPWStr)] String qtyName, [MarshalAs(UnmanagedType.LPWStr)] String context,
				 [MarshalAs(UnmanagedType.LPWStr)] String qtyData);
		}

		/// <summary>
		/// The same entry points with strings marshalled as narrow ANSI (LPStr). The numeric
		/// arguments are identical, so only the text encoding differs between the two binding
		/// classes.
		/// </summary>
		private class AsciiApi
		{
			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetDoubleQuantityData")]
			public static extern bool IUDSOutputData_SetDoubleQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPStr)] String qtyName, [MarshalAs(UnmanagedType.LPStr)] String context,
				int qtySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] qtyData);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetSweepsData")]
			public static extern bool IUDSOutputData_SetSweepsData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPStr)] String sweepName, [MarshalAs(UnmanagedType.LPStr)] String context,
				int sweepSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] sweepData);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetComplexQuantityData")]
			public static extern bool IUDSOutputData_SetComplexQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPStr)] String qtyName, [MarshalAs(UnmanagedType.LPStr)] String context,
				int qtySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] double[] qtyData);

			[DllImport("ModulePlugin", // name of the DLL without the .dll part
														EntryPoint = "IUDSOutputData_SetTextStringQuantityData")]
			public static extern bool IUDSOutputData_SetTextStringQuantityData(
				UInt64 udsOutputPtr, [MarshalAs(UnmanagedType.LPStr)] String qtyName, [MarshalAs(UnmanagedType.LPStr)] String context,
				 [MarshalAs(UnmanagedType.LPStr)] String qtyData);
		}
		#endregion

		/// <summary>
		/// Stores the pointer only and releases nothing, so the native object must stay valid for
		/// every call made through this proxy.
		/// </summary>
		public UDSOutputDataProxy(UInt64 objPtr)
		{
			m_objPtr = objPtr;
		}

		public override bool SetDoubleQuantityData2(string qtyName, string context, IList<double> qtyData)
		{
			try
			{
				// Copies into a fresh array because the native side takes a contiguous double[].
				// For example, a three-element list becomes an array of length 3, and that 3 is
				// passed as the count.
				double[] udoQuantityData = new double[qtyData.Count];
				qtyData.CopyTo(udoQuantityData, 0);
				bool retval = false;
				// The flag is read on every call, so both bindings must stay in step with the
				// native exports.
				if (MarshalUtil.SupportUnicode)
				{
					retval = UnicodeApi.IUDSOutputData_SetDoubleQuantityData(
						m_objPtr, qtyName, context, udoQuantityData.Length, udoQuantityData);
				}
				else
				{
					retval = AsciiApi.IUDSOutputData_SetDoubleQuantityData(
						m_objPtr, qtyName, context, udoQuantityData.Length, udoQuantityData);
				}
				// The native result is returned as is, so false can come either from the native
				// side or from the catch below.
				return retval;
			}
			catch (Exception e)
			{
				// Exceptions from the copy or from the P/Invoke itself, such as a missing DLL or
				// entry point, end here and become false rather than propagating.
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.AddErrorMessage(
                    e, "Melmedex.Prireza.UDOPluginDotNet.UDSOutputDataProxyUnicode.SetDoubleQuantityData"); 
				return false;
			}
		}

		public override bool SetSweepsData2(string sweepName, string context, IList<double> sweepData)
		{
			try
			{
				// Same copy-then-pass pattern as the quantity setter, with the array length sent
				// as the sweep count.
				double[] udoSweepData = new double[sweepData.Count];
				sweepData.CopyTo(udoSweepData, 0);
				bool retval = false;
				if (MarshalUtil.SupportUnicode)
				{
					// context is passed through unchanged. The base class's SetSweepsData supplies
					// an empty string.
					retval = UnicodeApi.IUDSOutputData_SetSweepsData(
							m_objPtr, sweepName, context, udoSweepData.Length, udoSweepData);
				}
				else
				{
					retval = AsciiApi.IUDSOutputData_SetSweepsData(
							m_objPtr, sweepName, context, udoSweepData.Length, udoSweepData);
				}
				return retval;
			}
			catch (Exception e)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.AddErrorMessage(
					e, "Melmedex.Prireza.UDOPluginDotNet.UDSOutputDataProxyUnicode.SetSweepsData"); 
				return false;
			}
		}

		public override bool SetComplexQuantityData2(string qtyName, string context, IList<double> qtyData)
		{
			try
			{
				// Complex values arrive interleaved as real and imaginary parts. Two complex
				// points therefore come as four doubles, and the count passed is 4, not 2.
				double[] udoQuantityData = new double[qtyData.Count];
				qtyData.CopyTo(udoQuantityData, 0);
				bool retval = false;
				if (MarshalUtil.SupportUnicode)
				{
					retval = UnicodeApi.IUDSOutputData_SetComplexQuantityData(
						m_objPtr, qtyName, context, udoQuantityData.Length, udoQuantityData);
				}
				else
				{
					retval = AsciiApi.IUDSOutputData_SetComplexQuantityData(
						m_objPtr, qtyName, context, udoQuantityData.Length, udoQuantityData);
				}
				return retval;
			}
			catch (Exception e)
			{
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.AddErrorMessage(
					e, "Melmedex.Prireza.UDOPluginDotNet.UDSOutputDataProxyUnicode.SetComplexQuantityData"); 
				return false;
			}
		}

		public override bool SetTextStringQuantityData(string qtyName, string context, IList<string> qtyData)
		{
			try
			{
				// Packs every string into one value in MarshalUtil.ToCBlockString's format, which
				// is the only form the text entry point accepts.
				string cBlockString = MarshalUtil.ToCBlockString(qtyData);
				bool retval = false;
				if (MarshalUtil.SupportUnicode)
				{
					retval = UnicodeApi.IUDSOutputData_SetTextStringQuantityData(
						m_objPtr, qtyName, context, cBlockString);
				}
				else
				{
					retval = AsciiApi.IUDSOutputData_SetTextStringQuantityData(
						m_objPtr, qtyName, context, cBlockString);
				}
				return retval;
			}
			catch (Exception e)
			{
				// Reported with the same error path as the numeric setters, so a failed text post
				// also shows up only as false.
				Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.AddErrorMessage(
					e, "Melmedex.Prireza.UDOPluginDotNet.UDSOutputDataProxyUnicode.SetTextStringQuantityData"); 
				return false;
			}
		}
	}
} // namespace
