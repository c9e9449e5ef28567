/*
 * An exception for text that cannot be read as a given variant type; it keeps the source text and
 * the expected type and exposes both through read-only properties.
 */
using System;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;

namespace Melmedex.Prireza.CoreCOMScripting.Exceptions
{
	internal class VariantTypeMismatchException : Exception
	{
		private string _variantSource;

		private EVartype _expectedVariantType;

		/// <summary>
		/// The message names the expected type in IronPython terms.
		/// </summary>
		public VariantTypeMismatchException(EVartype expected, string val) : base($"Cannot extract variant type {COMUtil.TypeToIronPythonType(expected)} from {val}")
		{
			_variantSource = val;
			_expectedVariantType = expected;
		}

		public EVartype ExpectedVariantType => _expectedVariantType;

		public string VariantParseString => _variantSource;
	}
}
