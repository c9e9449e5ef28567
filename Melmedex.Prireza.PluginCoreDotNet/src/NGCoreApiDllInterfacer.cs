/*
 * Routes unit validation, SI conversion, number parsing, host messages, logging and directory
 * lookups from managed callers to the native PluginCore library. Each public method checks
 * MarshalUtil.SupportUnicode on every call. It then forwards to one of two nested P/Invoke classes
 * that import the same entry points but marshal strings either as wide UTF-16 strings (LPWStr) or
 * as ANSI strings (LPStr). Native code never returns a string directly; it calls back through a
 * delegate instead. The parse methods collect that string in a per-call ReturnValueCapturer, while
 * the directory queries pass the caller's own setter through. Numeric results travel in ref
 * parameters, and success comes back as a bool.
 */
using System.Runtime.InteropServices;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.PluginCoreDotNet
{
	public class NGCoreApiDllInterfacer
	{
		/// <summary>
		/// Returns exactly what the native IsUnitStringValid reports; no managed-side checks are
		/// added.
		/// </summary>
		public static bool IsUnitValid(string unitStr)
		{
			if (MarshalUtil.SupportUnicode == false) {
				return DllInterfacerAscii.IsUnitStringValid(unitStr);
			}
			return DllInterfacerUnicode.IsUnitStringValid(unitStr);
		}

		/// <summary>
		/// val is in-out: native code reads it as the input and writes the converted value back
		/// into it. The bool result tells the caller whether to trust val.
		/// </summary>
		public static bool FromSI(string units, ref double val)
		{
			if (MarshalUtil.SupportUnicode == false) {
				return DllInterfacerAscii.FromSI(units, ref val);
			}
			return DllInterfacerUnicode.FromSI(units, ref val);
		}

		/// <summary>
		/// Same in-out contract as FromSI, but converting in the opposite direction.
		/// </summary>
		public static bool ToSI(string units, ref double val)
		{
			if (MarshalUtil.SupportUnicode == false) {
				return DllInterfacerAscii.ToSI(units, ref val);
			}
			return DllInterfacerUnicode.ToSI(units, ref val);
		}

		/// <summary>
		/// A fresh capturer is created on each call, so a unit string from an earlier call can
		/// never appear in parsedUnit. Native code stores the unit text by invoking the delegate
		/// during the call, and the capturer is read only after the call returns.
		/// </summary>
		public static bool ParseNumberAsDouble(string numberString, ref double doubleValue, out string parsedUnit)
		{
			ReturnValueCapturer returnValueCapturer = new ReturnValueCapturer();
			bool retVal = false;

			if (MarshalUtil.SupportUnicode) {
				// The delegate type must match the string encoding of the import it is handed to.
				// That is why each branch builds its own delegate, even though both wrap the same
				// SetString.
				MarshalUtil.SetUnicodeStringReturnValue marshalSetStringDelegate =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueCapturer.SetString);
				retVal = DllInterfacerUnicode.ParseNumberAsDouble(
					numberString, ref doubleValue, marshalSetStringDelegate);
			} else {
				MarshalUtil.SetAsciiStringReturnValue marshalSetStringDelegate =
					new MarshalUtil.SetAsciiStringReturnValue(returnValueCapturer.SetString);
				retVal = DllInterfacerAscii.ParseNumberAsDouble(
					 numberString, ref doubleValue, marshalSetStringDelegate);
			}

			// Read after either branch, so it holds whatever the callback stored during the native
			// call. If the callback was never invoked, it holds the capturer's initial value.
			parsedUnit = returnValueCapturer.StringReturnValue;
			return retVal;
		}

		/// <summary>
		/// Uses the same capture pattern as ParseNumberAsDouble. realComponent, imaginaryComponent
		/// and isComplex are all in-out values that native code may overwrite.
		/// </summary>
		public static bool ParseNumberAsComplex(string numberString,
			ref double realComponent, ref double imaginaryComponent, ref bool isComplex,
			out string parsedUnit)
		{
			ReturnValueCapturer returnValueCapturer = new ReturnValueCapturer();
			bool retVal = false;

			if (MarshalUtil.SupportUnicode) {
				MarshalUtil.SetUnicodeStringReturnValue marshalSetStringDelegate =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueCapturer.SetString);
				retVal = DllInterfacerUnicode.ParseNumberAsComplex(
					numberString, ref realComponent, ref imaginaryComponent, ref isComplex, marshalSetStringDelegate);
			} else {
				MarshalUtil.SetAsciiStringReturnValue marshalSetStringDelegate =
					new MarshalUtil.SetAsciiStringReturnValue(returnValueCapturer.SetString);
				retVal = DllInterfacerAscii.ParseNumberAsComplex(
					numberString, ref realComponent, ref imaginaryComponent, ref isComplex, marshalSetStringDelegate);
			}

			parsedUnit = returnValueCapturer.StringReturnValue;
			return retVal;
		}

		/// <summary>
		/// Has no result to check; severity and messageType pass through as raw ints without
		/// validation.
		/// </summary>
		public static void AddMessage(string messageString, int severity, int messageType)
		{
			if (MarshalUtil.SupportUnicode)
				DllInterfacerUnicode.AddMessage(messageString, severity, messageType);
			else
				DllInterfacerAscii.AddMessage(messageString, severity, messageType);
		}

		/// <summary>
		/// Both messageString and logSource are marshalled in the encoding chosen by
		/// SupportUnicode.
		/// </summary>
		public static void Log(string messageString, int logLevel, string logSource)
		{
			if (MarshalUtil.SupportUnicode)
				DllInterfacerUnicode.Log(messageString, logLevel, logSource);
			else
				DllInterfacerAscii.Log(messageString, logLevel, logSource);
		}

		/// <summary>
		/// Unlike the parse methods, the caller supplies the setter. Its Invoke method is rewrapped
		/// in the native-facing delegate type for the current encoding, so the directory string
		/// goes straight to the caller's callback. The returned bool is the native success flag.
		/// </summary>
		public static bool GetExeDir(ReturnValueCapturer.SetStringReturnValue returnValueSetter)
		{
			if (MarshalUtil.SupportUnicode) {
				MarshalUtil.SetUnicodeStringReturnValue unicodeSetter =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueSetter.Invoke);
				return DllInterfacerUnicode.GetExeDir(unicodeSetter);
			} 

			// Reached only when SupportUnicode is false.
			MarshalUtil.SetAsciiStringReturnValue dllSetter =
				new MarshalUtil.SetAsciiStringReturnValue(returnValueSetter.Invoke);
			return DllInterfacerAscii.GetExeDir(dllSetter);
		}

		/// <summary>
		/// Same wrapping as GetExeDir, applied to the system library directory query.
		/// </summary>
		public static bool GetSysLibraryDir(ReturnValueCapturer.SetStringReturnValue returnValueSetter)
		{
			if (MarshalUtil.SupportUnicode) {
				MarshalUtil.SetUnicodeStringReturnValue unicodeSetter =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueSetter.Invoke);
				return DllInterfacerUnicode.GetSysLibraryDir(unicodeSetter);
			} 
			MarshalUtil.SetAsciiStringReturnValue dllSetter =
				new MarshalUtil.SetAsciiStringReturnValue(returnValueSetter.Invoke);
			return DllInterfacerAscii.GetSysLibraryDir(dllSetter);
		}

		/// <summary>
		/// Same wrapping as GetExeDir, applied to the user library directory query.
		/// </summary>
		public static bool GetUserLibraryDir(ReturnValueCapturer.SetStringReturnValue returnValueSetter)
		{
			if (MarshalUtil.SupportUnicode) {
				MarshalUtil.SetUnicodeStringReturnValue unicodeSetter =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueSetter.Invoke);
				return DllInterfacerUnicode.GetUserLibraryDir(unicodeSetter);
			} 
			MarshalUtil.SetAsciiStringReturnValue dllSetter =
				new MarshalUtil.SetAsciiStringReturnValue(returnValueSetter.Invoke);
			return DllInterfacerAscii.GetUserLibraryDir(dllSetter);
		}

		/// <summary>
		/// Same wrapping as GetExeDir, applied to the personal library directory query.
		/// </summary>
		public static bool GetPersonalLibraryDir(ReturnValueCapturer.SetStringReturnValue returnValueSetter)
		{
			if (MarshalUtil.SupportUnicode) {
				MarshalUtil.SetUnicodeStringReturnValue unicodeSetter =
					new MarshalUtil.SetUnicodeStringReturnValue(returnValueSetter.Invoke);
				return DllInterfacerUnicode.GetPersonalLibraryDir(unicodeSetter);
			} 
			MarshalUtil.SetAsciiStringReturnValue dllSetter =
				new MarshalUtil.SetAsciiStringReturnValue(returnValueSetter.Invoke);
			return DllInterfacerAscii.GetPersonalLibraryDir(dllSetter);
		}

		/// <summary>
		/// Imports that marshal every string as LPWStr. Bool returns are marshalled as U1, a single
		/// byte, instead of the default four-byte Win32 BOOL, so the one-byte native result is read
		/// correctly.
		/// </summary>
		class DllInterfacerUnicode {
			[DllImport("PluginCore", EntryPoint = "IsUnitStringValid")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool IsUnitStringValid([MarshalAs(UnmanagedType.LPWStr)]string unitString);

			[DllImport("PluginCore", EntryPoint = "FromSI")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool FromSI([MarshalAs(UnmanagedType.LPWStr)]string unitString,
				ref double numVal);

			[DllImport("PluginCore", EntryPoint = "ToSI")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ToSI
				([MarshalAs(UnmanagedType.LPWStr)]string unitString,
				ref double numVal);


			/// <summary>
			/// The delegate is marshalled as a function pointer that native code can call while
			/// this call is in progress, to hand back the unit string it parsed.
			/// </summary>
			[DllImport("PluginCore", EntryPoint = "ParseNumberAsDouble")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ParseNumberAsDouble
				([MarshalAs(UnmanagedType.LPWStr)]string numPlusUnits,
				ref double doubleValue,
				MarshalUtil.SetUnicodeStringReturnValue unitStringSetter);

			/// <summary>
			/// Native code fills the three ref values and reports the unit through the delegate, as
			/// ParseNumberAsDouble does.
			/// </summary>
			[DllImport("PluginCore", EntryPoint = "ParseNumberAsComplex")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ParseNumberAsComplex
				([MarshalAs(UnmanagedType.LPWStr)]string numPlusUnits, 
				ref double realComponent, ref double imaginaryComponent, ref bool isComplex,
				MarshalUtil.SetUnicodeStringReturnValue unitStringSetter);


			
			/// <summary>
			/// No return attribute is needed because AddMessage returns void.
			/// </summary>
			[DllImport("PluginCore", EntryPoint = "AddMessage")]
			public static extern void AddMessage
				([MarshalAs(UnmanagedType.LPWStr)]string messageString, int severity, int messageType);

			[DllImport("PluginCore", EntryPoint="Log")]
			public static extern void Log
				([MarshalAs(UnmanagedType.LPWStr)]string messageString, 
				int logLevel,
				[MarshalAs(UnmanagedType.LPWStr)]string logSource);


			//path queries

			[DllImport("PluginCore", EntryPoint = "GetExeDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetExeDir(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetSysLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetSysLibraryDir(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetUserLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetUserLibraryDir(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetPersonalLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetPersonalLibraryDir(MarshalUtil.SetUnicodeStringReturnValue returnValueSetter);
		}

		/// <summary>
		/// Binds the same exported names as DllInterfacerUnicode, but marshals strings as LPStr and
		/// uses the ASCII setter delegate type. Which class is used is decided per call by
		/// MarshalUtil.SupportUnicode.
		/// </summary>
		class DllInterfacerAscii {
			[DllImport("PluginCore", EntryPoint = "IsUnitStringValid")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool IsUnitStringValid([MarshalAs(UnmanagedType.LPStr)]string unitString);

			[DllImport("PluginCore", EntryPoint = "FromSI")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool FromSI([MarshalAs(UnmanagedType.LPStr)]string unitString,
				ref double numVal);

			[DllImport("PluginCore", EntryPoint = "ToSI")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ToSI
				([MarshalAs(UnmanagedType.LPStr)]string unitString,
				ref double numVal);


			/// <summary>
			/// Takes the ASCII setter type so that the unit string comes back through the
			/// narrow-string delegate.
			/// </summary>
			[DllImport("PluginCore", EntryPoint = "ParseNumberAsDouble")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ParseNumberAsDouble
				([MarshalAs(UnmanagedType.LPStr)]string numPlusUnits,
				ref double doubleValue,
				MarshalUtil.SetAsciiStringReturnValue unitStringSetter);


			[DllImport("PluginCore", EntryPoint = "ParseNumberAsComplex")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool ParseNumberAsComplex
				([MarshalAs(UnmanagedType.LPStr)]string numPlusUnits, 
				ref double realComponent, ref double imaginaryComponent, ref bool isComplex,
				MarshalUtil.SetAsciiStringReturnValue unitStringSetter);



			[DllImport("PluginCore", EntryPoint = "AddMessage")]
			public static extern void AddMessage
				([MarshalAs(UnmanagedType.LPStr)]string messageString, int severity, int messageType);

			[DllImport("PluginCore", EntryPoint="Log")]
			public static extern void Log
				([MarshalAs(UnmanagedType.LPStr)]string messageString, 
				int logLevel,
				[MarshalAs(UnmanagedType.LPStr)]string logSource);


			//path queries

			[DllImport("PluginCore", EntryPoint = "GetExeDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetExeDir(MarshalUtil.SetAsciiStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetSysLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetSysLibraryDir(MarshalUtil.SetAsciiStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetUserLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetUserLibraryDir(MarshalUtil.SetAsciiStringReturnValue returnValueSetter);

			[DllImport("PluginCore", EntryPoint = "GetPersonalLibraryDir")]
			[return: MarshalAs(UnmanagedType.U1)]
			public static extern bool GetPersonalLibraryDir(MarshalUtil.SetAsciiStringReturnValue returnValueSetter);
		}
	}
}
