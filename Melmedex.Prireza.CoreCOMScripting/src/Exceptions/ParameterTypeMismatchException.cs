/*
 * An exception reporting that a value given for a named parameter does not match the expected
 * dispatch type, which the message names in IronPython terms.
 */
using System;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;

namespace Melmedex.Prireza.CoreCOMScripting.Exceptions
{
	internal class ParameterTypeMismatchException : Exception
	{
		public ParameterTypeMismatchException(string name, DispatchTypeInfo expectedType, string valueUsed) : base("\"" + valueUsed + "\" for Parameter \"" + name + "\" is not of expected type " + COMUtil.DispatchTypeToIronPythonType(expectedType) + "\n")
		{
		}
	}
}
