/*
 * Converts values between IronPython script objects and VariantBlock, which pairs a COM variant
 * type tag with a text value. Outgoing arguments are checked against a declared EVartype, or
 * mapped from their runtime .NET type. Python dicts and lists are packed recursively into variant
 * arrays of "key:=" strings, each followed by its value, with an optional leading "NAME:" entry.
 * Incoming values from a dispatch method response are parsed back into .NET primitives,
 * ADispatchWrapper objects for dispatch handles, and PythonList objects for arrays. Unsupported
 * type tags raise VariantTypeIsUnsupportedException, text that does not parse raises
 * VariantTypeMismatchException, and all members are static with no shared state.
 */
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreCOMScripting.Exceptions;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreDotNet.Services;
using IronPython.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melmedex.Prireza.CoreCOMScripting.Util
{


	/// <summary>
	/// Static helpers only; nothing here holds instance state.
	/// </summary>
	public class VariantUtil
	{
		public static bool IsPyDict(object obj)
		{
			return (obj is PythonDictionary);
		}

		/// <summary>
		/// Tests the exact boxed type, so null returns false and types such as short, uint or
		/// decimal do not count as primitive. This set decides which dict values and block-function
		/// entries the validators below accept.
		/// </summary>
		public static bool IsPrimitiveType(object obj)
		{
			return ((obj is int)
					|| (obj is bool)
					|| (obj is float)
					|| (obj is string)
					|| (obj is double)
					|| (obj is long)
					|| (obj is byte)
					|| (obj is char));
		}

		public static bool IsPyList(object obj)
		{
			return (obj is PythonList);
		}
		
		/// <summary>
		/// Builds a VariantBlock for an argument whose COM type is known in advance. The value is
		/// reduced to its ToString text, checked with the matching TryParse and stored as text, so
		/// obj must be non-null on every branch that reads it. Any tag without a conversion here
		/// ends in VariantTypeIsUnsupportedException.
		/// </summary>
		public static VariantBlock FromPythonCommandArgument(EVartype expectType, object obj)
		{
			switch (expectType)
			{
				// EMPTY and NULL ignore obj entirely and carry an empty value.
				case EVartype.VT_EMPTY:
					return VariantBlock.Simple(expectType, "");
				case EVartype.VT_NULL:
					return VariantBlock.Simple(expectType, "");
				case EVartype.VT_I2:
					// Integer tags pass true for bCanBeBool. A Python True sent as VT_I2 arrives
					// as the text "True", fails short.TryParse, and is stored as "1".
					return VariantBlock.Simple(expectType, _validateAsInt<short>(obj.ToString(), expectType, delegate(string s, out short result) { return short.TryParse(s, out result); }, true));
				case EVartype.VT_I4:
					return VariantBlock.Simple(expectType, _validateAsInt<int>(obj.ToString(), expectType, delegate(string s, out int result) { return int.TryParse(s, out result); }, true));
				case EVartype.VT_R4:
					return VariantBlock.Simple(expectType, _validateAsR4(obj.ToString()));
				case EVartype.VT_R8:
					return VariantBlock.Simple(expectType, _validateAsR8(obj.ToString()));
				case EVartype.VT_CY:
					return VariantBlock.Simple(expectType, _validateAsString(obj));
				case EVartype.VT_DATE:
					return VariantBlock.Simple(expectType, _validateAsString(obj));
				case EVartype.VT_BSTR:
					return VariantBlock.Simple(expectType, _validateAsString(obj));
				case EVartype.VT_DISPATCH:
					return VariantBlock.Simple(expectType, _validateAsDispatch(obj));
				case EVartype.VT_ERROR:
					// Error codes and HRESULTs pass false, so only numeric text within uint range
					// is accepted and a boolean is a mismatch.
					return VariantBlock.Simple(expectType, _validateAsInt<uint>(obj.ToString(), expectType, delegate(string s, out uint result) { return uint.TryParse(s, out result); }, false));
				case EVartype.VT_BOOL:
					return VariantBlock.Simple(expectType, _validateAsBool(obj.ToString()));
				// A VARIANT argument is accepted only as a Python dict or list, which is packed
				// into a variant array rather than wrapped with the VT_VARIANT tag.
				case EVartype.VT_VARIANT:
					return ValidateAsVariant(obj);
				case EVartype.VT_UNKNOWN:
					// _throwUnsupported always throws, so these breaks never fall through to the
					// return below.
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_DECIMAL:
					return VariantBlock.Simple(expectType, _validateAsDecimal(obj.ToString()));
				case EVartype.VT_I1:
					return VariantBlock.Simple(expectType, _validateAsI1(obj.ToString()));
				case EVartype.VT_UI1:
					return VariantBlock.Simple(expectType, _validateAsUI1(obj.ToString()));
				case EVartype.VT_UI2:
					return VariantBlock.Simple(expectType, _validateAsInt<ushort>(obj.ToString(), expectType, delegate(string s, out ushort result) { return ushort.TryParse(s, out result); }, true));
				case EVartype.VT_UI4:
					return VariantBlock.Simple(expectType, _validateAsInt<uint>(obj.ToString(), expectType, delegate(string s, out uint result) { return uint.TryParse(s, out result); }, true));
				case EVartype.VT_I8:
					return VariantBlock.Simple(expectType, _validateAsInt<long>(obj.ToString(), expectType, delegate(string s, out long result) { return long.TryParse(s, out result); }, true));
				case EVartype.VT_UI8:
					return VariantBlock.Simple(expectType, _validateAsInt<ulong>(obj.ToString(), expectType, delegate(string s, out ulong result) { return ulong.TryParse(s, out result); }, true));
				case EVartype.VT_INT:
					return VariantBlock.Simple(expectType, _validateAsInt<int>(obj.ToString(), expectType, delegate(string s, out int result) { return int.TryParse(s, out result); }, true));
				case EVartype.VT_UINT:
					return VariantBlock.Simple(expectType, _validateAsInt<uint>(obj.ToString(), expectType, delegate(string s, out uint result) { return uint.TryParse(s, out result); }, true));
				case EVartype.VT_VOID:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_HRESULT:
					return VariantBlock.Simple(expectType, _validateAsInt<uint>(obj.ToString(), expectType, delegate (string s, out uint result) { return uint.TryParse(s, out result); }, false));
				case EVartype.VT_PTR:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_SAFEARRAY:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_CARRAY:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_USERDEFINED:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_LPSTR:
					return VariantBlock.Simple(expectType, _validateAsString(obj));
				case EVartype.VT_LPWSTR:
					return VariantBlock.Simple(expectType, _validateAsString(obj));
				case EVartype.VT_RECORD:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_INT_PTR:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_UINT_PTR:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_FILETIME:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_BLOB:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_STREAM:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_STORAGE:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_STREAMED_OBJECT:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_STORED_OBJECT:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_BLOB_OBJECT:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_CF:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_CLSID:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_VERSIONED_STREAM:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_BSTR_BLOB:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_VECTOR:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_ARRAY:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_BYREF:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_RESERVED:
					_throwUnsupported(expectType);
					break;
				case EVartype.VT_ILLEGAL:
					_throwUnsupported(expectType);
					break;
				default:
					_throwUnsupported(expectType);
					break;
			}
			// Every case returns or throws, so this line is not reached. It is needed because
			// _throwUnsupported is declared void and the language cannot see that it always
			// throws.
			return null; 
		}

		/// <summary>
		/// Picks the COM type from the runtime type of obj when none is declared, as for values
		/// inside dicts and lists. Comparisons use the exact Type, so only the listed types map;
		/// anything else throws SimpleCOMTypeMappingException, including byte and char, which
		/// IsPrimitiveType accepts.
		/// </summary>
		public static VariantBlock FromPythonCommandArgumentAndType(object obj)
		{
			Type type = obj.GetType();
			if (type == typeof(string))
			{
				return VariantBlock.Simple(EVartype.VT_BSTR, _validateAsString(obj));
			}
			else if (type == typeof(bool))
			{
				// _validateAsBool turns True into "-1" and False into "0".
				return VariantBlock.Simple(EVartype.VT_BOOL, _validateAsBool(obj.ToString()));
			}
			else if ((type == typeof(int)) || (type == typeof(long)))
			{
				// A long is narrowed to VT_I4 and checked with int.TryParse. For example,
				// 3000000000 fails the parse and throws a mismatch rather than being sent as
				// VT_I8.
				return VariantBlock.Simple(EVartype.VT_I4, _validateAsInt<int>(obj.ToString(), EVartype.VT_I4, delegate(string s, out int result) { return int.TryParse(s, out result); }, false));
			}
			else if (type == typeof(double))
			{
				return VariantBlock.Simple(EVartype.VT_R8, _validateAsR8(obj.ToString()));
			}
			else if (obj is ADispatchWrapper)
			{
				// Tested with is, so subclasses of ADispatchWrapper are also sent as dispatch
				// handles.
				return VariantBlock.Simple(EVartype.VT_DISPATCH, _validateAsDispatch(obj));
			}
			else if ((type == typeof(uint)) || (type == typeof(ulong)))
			{
				// Likewise a ulong must fit in uint, and larger values throw a mismatch.
				return VariantBlock.Simple(EVartype.VT_UINT, _validateAsInt<uint>(obj.ToString(), EVartype.VT_UINT, delegate(string s, out uint result) { return uint.TryParse(s, out result); }, false));
			}
			else if (type == typeof(short))
			{
				return VariantBlock.Simple(EVartype.VT_I2, _validateAsInt<short>(obj.ToString(), EVartype.VT_I2, delegate(string s, out short result) { return short.TryParse(s, out result); }, false));
			}
			else if (type == typeof(float))
			{
				return VariantBlock.Simple(EVartype.VT_R4, _validateAsR4(obj.ToString()));
			}
			else
			{
				throw new SimpleCOMTypeMappingException(obj);
			}
		}

		/// <summary>
		/// Callback run on each ADispatchWrapper that PythonObjectFromVariant creates, including
		/// those inside arrays, before the wrapper is returned to the caller.
		/// </summary>
		public delegate void DispatchAction(ADispatchWrapper wrapper);

		public static object PythonObjectFromResponse(ICOMProxyAPI proxyAPI, int comScopeID, DispatchMethodInvokeResponse response)
		{
			// Overload without a callback, so dispatch wrappers are returned with no post-creation
			// step.
			return VariantUtil.PythonObjectFromResponse(proxyAPI, comScopeID, response, (VariantUtil.DispatchAction)null);
		}

		public static object PythonObjectFromResponse(ICOMProxyAPI proxyAPI, int comScopeID, DispatchMethodInvokeResponse response, VariantUtil.DispatchAction postIDispatchCreationDelegate)
		{
			// Only the ResponseValue block is converted; response itself must be non-null.
			return PythonObjectFromVariant(proxyAPI, comScopeID, response.ResponseValue, postIDispatchCreationDelegate);
		}

		/// <summary>
		/// Turns a response VariantBlock into a script-usable object by parsing its text with the
		/// .NET Parse method for its tag. A null block, EMPTY, NULL and VOID all give null. Text
		/// that does not parse throws the parser's own exception, not a mismatch exception.
		/// </summary>
		public static object PythonObjectFromVariant(ICOMProxyAPI proxyAPI, int comScopeID, VariantBlock blk, VariantUtil.DispatchAction postIDispatchCreationDelegate)
		{
			if (blk == null)
			{
				return null;
			}
			EVartype parameterVartype = blk.ParameterVartype;
			switch (parameterVartype)
			{
				case EVartype.VT_EMPTY:
					return null;

				case EVartype.VT_NULL:
					return null;

				case EVartype.VT_I2:
					return short.Parse(blk.ParameterValue);

				case EVartype.VT_I4:
					return int.Parse(blk.ParameterValue);

				case EVartype.VT_R4:
					return float.Parse(blk.ParameterValue);

				case EVartype.VT_R8:
					return double.Parse(blk.ParameterValue);

				case EVartype.VT_CY:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_DATE:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_BSTR:
					return blk.ParameterValue;

				case EVartype.VT_DISPATCH:
					{
						// An empty value means no object came back, so null is returned instead of
						// a wrapper.
						if (string.IsNullOrEmpty(blk.ParameterValue))
							return null;
						// The block text holds the integer dispatch handle, and the wrapper is
						// built from the scope ID, that handle and the proxy.
						ADispatchWrapper s = new ADispatchWrapper(comScopeID, int.Parse(blk.ParameterValue), proxyAPI);
						if (postIDispatchCreationDelegate != null)
						{
							// A failing callback is logged and swallowed, so the caller still
							// receives the wrapper.
							try
							{
								postIDispatchCreationDelegate(s);
							}
							catch (Exception ex)
							{
								Logger.Log(ex, "While calling PostDispatchCreationDelegate");
							}
						}
						return s;
					}

				case EVartype.VT_ERROR:
					return uint.Parse(blk.ParameterValue);

				case EVartype.VT_BOOL:
					// bool.Parse accepts only "True" or "False" text, in any letter case, so a
					// boolean response must arrive in that form; "-1" or "0" would throw
					// FormatException.
					return bool.Parse(blk.ParameterValue);

				case EVartype.VT_VARIANT:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_UNKNOWN:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_DECIMAL:
					return decimal.Parse(blk.ParameterValue);

				case EVartype.VT_I1:
					return sbyte.Parse(blk.ParameterValue);

				case EVartype.VT_UI1:
					return byte.Parse(blk.ParameterValue);

				case EVartype.VT_UI2:
					return ushort.Parse(blk.ParameterValue);

				case EVartype.VT_UI4:
					return uint.Parse(blk.ParameterValue);

				case EVartype.VT_I8:
					return long.Parse(blk.ParameterValue);

				case EVartype.VT_UI8:
					return ulong.Parse(blk.ParameterValue);

				case EVartype.VT_INT:
					return int.Parse(blk.ParameterValue);

				case EVartype.VT_UINT:
					return uint.Parse(blk.ParameterValue);

				case EVartype.VT_VOID:
					return null;

				case EVartype.VT_HRESULT:
					return uint.Parse(blk.ParameterValue);

				case EVartype.VT_PTR:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_SAFEARRAY:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_CARRAY:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_USERDEFINED:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_LPSTR:
					return blk.ParameterValue;

				case EVartype.VT_LPWSTR:
					return blk.ParameterValue;

				case EVartype.VT_RECORD:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_INT_PTR:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_UINT_PTR:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_FILETIME:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_BLOB:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_STREAM:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_STORAGE:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_STREAMED_OBJECT:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_STORED_OBJECT:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_BLOB_OBJECT:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_CF:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_CLSID:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_VERSIONED_STREAM:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_BSTR_BLOB:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_VECTOR:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_ARRAY:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_BYREF:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_RESERVED:
					_throwUnsupported(parameterVartype);
					break;

				case EVartype.VT_ILLEGAL:
					_throwUnsupported(parameterVartype);
					break;

				default:
					{
						// Array variants carry the VT_ARRAY bit combined with an element tag, so
						// they match no named case and land here. The bit test routes them to
						// element-by-element conversion, while the bare VT_ARRAY case above
						// throws.
						if ((parameterVartype & EVartype.VT_ARRAY) != 0)
						{
							return _convertToPythonArray(proxyAPI, comScopeID, blk.ArrayValues(), postIDispatchCreationDelegate);
						}
						_throwUnsupported(parameterVartype);
						break;
					}
			}
			return null;
		}

		/// <summary>
		/// Packs a VARIANT argument: a dict becomes a named-block array with no block name, a list
		/// becomes a plain variant array, and any other value throws a plain Exception.
		/// </summary>
		public static VariantBlock ValidateAsVariant(object obj)
		{
			if (IsPyDict(obj))
			{
				return _packDictAsVariantArray(null, _asPyDict(obj));
			}
			if (IsPyList(obj))
			{
				return _packListAsVariantArray(_asPyList(obj));
			}
			throw new Exception("Unsupported type for VARIANT packing");
		}

		/// <summary>
		/// Always throws; its void return type is why callers follow it with break.
		/// </summary>
		private static void _throwUnsupported(EVartype type)
		{
			throw new VariantTypeIsUnsupportedException(type);
		}

		private static void _throwMismatch(EVartype expectedType, string inputVal)
		{
			throw new VariantTypeMismatchException(expectedType, inputVal);
		}

		/// <summary>
		/// Maps boolean text to "1" or "0". Any other text, numbers included, returns the empty
		/// string, which _validateAsInt reads as "not a boolean".
		/// </summary>
		private static string _boolToInt(string strVal)
		{
			string result = "";
			bool bRes;
			if (bool.TryParse(strVal, out bRes))
			{
				result = bRes ? "1" : "0";
			}
			return result;
		}

		private delegate bool TryParseIntFunction<T>(string s, out T result);
		/// <summary>
		/// Validates with the supplied TryParse and, on success, returns strVal unchanged rather
		/// than the parsed number, so accepted formatting such as surrounding spaces is kept. When
		/// parsing fails and bCanBeBool is set, boolean text is accepted as "1" or "0"; otherwise
		/// VariantTypeMismatchException is thrown.
		/// </summary>
		private static string _validateAsInt<T>(string strVal, EVartype varType, TryParseIntFunction<T> tryParse, bool bCanBeBool)
		{
			T result;
			if (!tryParse(strVal, out result))
			{
				if (bCanBeBool)
				{
					string bVal = _boolToInt(strVal);
					if (bVal != "")
					{
						return bVal;
					}
				}
				// Out-of-range text also lands here, since TryParse returns false on overflow. For
				// VT_I2, "40000" fails short.TryParse, is not boolean text, and throws a mismatch.
				_throwMismatch(varType, strVal);
			}
			return strVal;
		}

		/// <summary>
		/// Same pattern for floats: the text is checked with current-culture parsing and returned
		/// exactly as given.
		/// </summary>
		private static string _validateAsR4(string strVal)
		{
			float result;
			if (!float.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_R4, strVal);
			}
			return strVal;
		}

		private static string _validateAsR8(string strVal)
		{
			double result;
			if (!double.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_R8, strVal);
			}
			return strVal;
		}

		private static string _validateAsDispatch(object disp)
		{
			ADispatchWrapper dispatch = disp as ADispatchWrapper;
			if (dispatch == null)
			{
				_throwMismatch(EVartype.VT_DISPATCH, disp.ToString());
			}
			// The block value for a dispatch argument is the wrapper's handle as text, the same
			// form PythonObjectFromVariant reads back with int.Parse.
			return dispatch.DispatchHandle.ToString();
		}

		private static string _validateAsBool(string strVal)
		{
			bool result;
			if (!bool.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_BOOL, strVal);
			}
			// COM represents true as -1 (VARIANT_TRUE), so "-1" is stored rather than "1".
			return result ? "-1" : "0";
		}

		private static string _validateAsDecimal(string strVal)
		{
			decimal result;
			if (!decimal.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_DECIMAL, strVal);
			}
			return strVal;
		}

		private static string _validateAsI1(string strVal)
		{
			sbyte result;
			if (!sbyte.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_I1, strVal);
			}
			return strVal;
		}

		private static string _validateAsUI1(string strVal)
		{
			byte result;
			if (!byte.TryParse(strVal, out result))
			{
				_throwMismatch(EVartype.VT_UI1, strVal);
			}
			return strVal;
		}

		/// <summary>
		/// Strings pass through as they are, and any other value becomes its ToString text without
		/// any check.
		/// </summary>
		private static string _validateAsString(object val)
		{
			if (val is string)
			{
				return val as string;
			}
			return val.ToString();
		}

		/// <summary>
		/// Packs a dict into a variant array of "key:=" strings, each followed by its value. A
		/// "NAME" or "NAME:" entry, or failing that blockName, becomes a leading "NAME:..." string.
		/// Nested dicts and lists are packed recursively, and keys ending in "#n" are held back and
		/// appended after all other entries. For example, {"NAME": "Box", "Width": 3} gives
		/// ["NAME:Box", "Width:=", 3].
		/// </summary>
		private static VariantBlock _packDictAsVariantArray(string blockName, PythonDictionary pyDict)
		{
			// Validation runs first, so the string cast of each key and the NAME handling below
			// can assume string keys and at most one NAME.
			_validateDictAsVariant(pyDict);
			bool bHasNAME = false;
			List<VariantBlock> outParams = new List<VariantBlock>();
			Dictionary<string, Dictionary<int, List<VariantBlock>>> sortedParams = new Dictionary<string, Dictionary<int, List<VariantBlock>>>();
			foreach (KeyValuePair<object, object> item in pyDict)
			{
				// Keys are trimmed here, so " Width " is emitted as "Width:=".
				string key = ((string)item.Key).Trim();
				if ((key == "NAME") || (key == "NAME:"))
				{
					outParams.Insert(0, VariantBlock.String("NAME:" + item.Value.ToString()));
					bHasNAME = true;
					continue;
				}
				List<VariantBlock> currentOutParams = outParams;
				// Matches a key that starts with a letter and ends in "#" plus digits; "Var#2"
				// gives base "Var" and index 2.
				Match m = Regex.Match(key, @"^([a-zA-Z].*?)#(\d+)$");
				if (m.Success)
				{
					// For keys like XXXScriptVariant#1, the entries are gathered per
					// subkey index so they can be re-sorted and appended at the end
					key = m.Groups[1].Value;
					int subkeyIndex = int.Parse(m.Groups[2].Value);
					if (!sortedParams.ContainsKey(key))
					{
						sortedParams.Add(key, new Dictionary<int, List<VariantBlock>>());
					}
					if (!sortedParams[key].ContainsKey(subkeyIndex))
					{
						sortedParams[key].Add(subkeyIndex, new List<VariantBlock>());
					}
					currentOutParams = sortedParams[key][subkeyIndex];
				}
				// A key already ending in ":=" is kept as it is, so "Width" and "Width:=" produce
				// the same entry.
				if (!key.EndsWith(":="))
				{
					key = key + ":=";
				}
				if (IsPyDict(item.Value))
				{
					string name = null;
					// A key beginning with "NAME:" is not emitted. cleanName removes its trailing
					// ":=" and it is passed to the nested dict as its block name.
					if (!key.StartsWith("NAME:"))
					{
						currentOutParams.Add(VariantBlock.Simple(EVartype.VT_BSTR, key));
					}
					else
					{
						name = cleanName(key);
					}
					currentOutParams.Add(_packDictAsVariantArray(name, _asPyDict(item.Value)));
					continue;
				}
				// Every non-dict value is preceded by its key string, and a list value must also
				// pass the block-function check before it is packed.
				currentOutParams.Add(VariantBlock.Simple(EVartype.VT_BSTR, key));
				if (IsPyList(item.Value))
				{
					_validateListAsFunction(_asPyList(item.Value));
					currentOutParams.Add(_packListAsVariantArray(_asPyList(item.Value)));
				}
				else
				{
					currentOutParams.Add(VariantUtil.FromPythonCommandArgumentAndType(item.Value));
				}
			}
			// The NAME insertion at index 0 happens after the loop, so it stays ahead of every
			// entry; an explicit NAME entry in the dict takes precedence over blockName.
			if ((!bHasNAME) && (blockName != null))
			{
				outParams.Insert(0, VariantBlock.String("NAME:" + blockName));
			}
			if (sortedParams.Count > 0)
			{
				foreach (KeyValuePair<string, Dictionary<int, List<VariantBlock>>> dataKeysWSubkeysData in sortedParams)
				{
					// need to reorder subkeyData based on subkeyIndex in 
					// outParams
					List<int> subkeys = new List<int>(dataKeysWSubkeysData.Value.Keys);
					// Subkeys are sorted numerically, so "Var#10" entries follow "Var#2" entries
					// whatever the dict order. The base keys themselves come out in the
					// enumeration order of sortedParams.
					subkeys.Sort();
					foreach (int subkey in subkeys)
					{

						outParams.AddRange(dataKeysWSubkeysData.Value[subkey]);
					}
				}
			}
			return VariantBlock.VariantArray(outParams);
		}

		/// <summary>
		/// Throws a plain Exception if any key is not a string, if NAME has a non-string value, if
		/// NAME appears more than once, or if a value is not a primitive, dict or list.
		/// </summary>
		private static void _validateDictAsVariant(PythonDictionary pyDict)
		{
			string blockFunc = null;
			foreach (KeyValuePair<object, object> item in pyDict)
			{
				if (!(item.Key is string))
				{
					throw new Exception("Dictionary used as a variant can only have string keys");
				}
				string key = item.Key as string;
				// "NAME" and "NAME:" count as the same entry, so a dict holding both breaks the
				// single-NAME rule.
				if (key == "NAME" || key == "NAME:")
				{
					if (!(item.Value is string))
					{
						throw new Exception("Value of \"NAME\" must be a string");
					}
					if (blockFunc != null)
					{
						throw new Exception("Only one \"NAME\" can be present");
					}
					blockFunc = item.Value as string;
				}
				// Checked for every entry, including NAME, whose string value always passes.
				if (!IsPrimitiveType(item.Value) && !IsPyDict(item.Value) && !IsPyList(item.Value))
				{
					throw new Exception("A block key's value can only be a primitive or a dict or a list. Cannot accept type:" + item.Value.GetType().ToString());
				}
			}
		}

		/// <summary>
		/// Packs a list element by element into a variant array. A "key:=" string directly followed
		/// by a dict is dropped and becomes that dict's block name, so ["Geometry:=", {"X": 1}]
		/// yields one nested array starting with "NAME:Geometry". A nested list keeps its preceding
		/// key and is checked as a block function first.
		/// </summary>
		private static VariantBlock _packListAsVariantArray(PythonList pyList)
		{
			List<VariantBlock> outParams = new List<VariantBlock>();
			for (int i = 0; i < pyList.Count; i++)
			{
				object obj = pyList[i];
				if (IsPyDict(obj))
				{
					// Without a preceding key the dict is packed with no block name, since
					// cleanName(null) returns null.
					string name = isPrevItemAKey(pyList, i) ? (pyList[i - 1] as string) : null;
					outParams.Add(_packDictAsVariantArray(cleanName(name), _asPyDict(obj)));
					continue;
				}
				if (IsPyList(obj))
				{
					if (isPrevItemAKey(pyList, i))
					{
						_validateListAsFunction(_asPyList(obj));
					}
					outParams.Add(_packListAsVariantArray(_asPyList(obj)));
					continue;
				}
				bool bAppend = true;
				string objAsStr = obj as string;
				// Only a key immediately followed by a dict is skipped; a key followed by a
				// primitive or a list is emitted as a string before its value.
				if ((objAsStr != null) && objAsStr.Trim().EndsWith(":=") && (i + 1 < pyList.Count) && IsPyDict(pyList[i + 1]))
				{
					bAppend = false;
				}
				if (bAppend)
				{
					outParams.Add(VariantUtil.FromPythonCommandArgumentAndType(obj));
				}
			}
			return VariantBlock.VariantArray(outParams);
		}

		/// <summary>
		/// Checks a list used as a block function. Plain primitives may appear anywhere, a string
		/// ending in ":=" must be followed by a primitive or a nested list, and a dict or an
		/// unkeyed nested list throws. A null or empty list passes; for example, ["A:=", 1, "B:="]
		/// throws because "B:=" has no value.
		/// </summary>
		private static void _validateListAsFunction(PythonList pyList)
		{
			if ((pyList == null) || (pyList.Count == 0))
			{
				return;
			}
			string key = null;
			bool bValued = false;
			foreach (object val in pyList)
			{
				// Here val is the value for the pending key; once it is checked, the state resets
				// to look for the next key.
				if (bValued)
				{
					if (!IsPrimitiveType(val) && !IsPyList(val))
					{
						throw new Exception("A block func's key(\"" + key + " can only have a primitive value or a nested block func");
					}
					key = null;
					bValued = false;
				}
				else if (IsPrimitiveType(val))
				{
					string strKey = val as string;
					if ((strKey != null) && strKey.EndsWith(":="))
					{
						key = strKey;
						bValued = true;
					}
				}
				else
				{
					throw new Exception("A block func can only have primitives, or keyed nested block_funcs.");
				}
			}
			// A key in the last position leaves bValued set and is rejected.
			if (bValued)
			{
				throw new Exception("Key: " + key + " has no associated value in block_func");
			}
		}

		/// <summary>
		/// Converts each array element through PythonObjectFromVariant with the same callback, so
		/// nested arrays and dispatch handles are handled recursively, and returns the results as
		/// an IronPython list.
		/// </summary>
		private static object _convertToPythonArray(ICOMProxyAPI proxyAPI, int comScopeID, List<VariantBlock> blocks, VariantUtil.DispatchAction postIDispatchCreationDelegate)
		{
			if (blocks == null)
			{
				return null;
			}
			List<object> arr = new List<object>();
			foreach (VariantBlock blk in blocks)
			{
				arr.Add(VariantUtil.PythonObjectFromVariant(proxyAPI, comScopeID, blk, postIDispatchCreationDelegate));
			}
			return IronPython.Runtime.Operations.PythonOps.MakeListNoCopy(arr.ToArray());
		}

		private static PythonDictionary _asPyDict(object obj)
		{
			return obj as PythonDictionary;
		}

		private static PythonList _asPyList(object obj)
		{
			return obj as PythonList;
		}

		/// <summary>
		/// True only when the element before currIdx is a string ending in ":=" after trimming;
		/// index 0 has no previous element.
		/// </summary>
		private static bool isPrevItemAKey(PythonList pyList, int currIdx)
		{
			if (currIdx == 0)
			{
				return false;
			}
			if (pyList.Count == 0)
			{
				return false;
			}
			string prevVarName = pyList[currIdx - 1] as string;
			if (prevVarName == null)
			{
				return false;
			}
			return prevVarName.Trim().EndsWith(":=");
		}

		/// <summary>
		/// Removes one trailing ":=", keeping everything before the last one: "Box:=" gives "Box",
		/// "a:=:=" gives "a:=", and text without it is returned unchanged.
		/// </summary>
		private static string cleanName(string nameOrKey)
		{
			if (nameOrKey == null)
			{
				return null;
			}
			Match m = Regex.Match(nameOrKey, @"^(.*?)(:=)$");
			if (m.Success)
			{
				return m.Groups[1].Value;
			}
			return nameOrKey;
		}
	}
}
