using System;

using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    /// <summary>
    /// Container for a type information and the name of a parameter.
    /// </summary>
    public class DispatchFunctionParameter : DispatchTypeInfo
    {
        public DispatchFunctionParameter()
            : base()
        {
        }

        /// <summary>
        /// @brief Construct a dispatch function parameter containing the passed
        /// in evartype..
        /// </summary>
        public DispatchFunctionParameter(EVartype basicType)
            :
            base(basicType)
        {
        }

        /// <summary>
        /// @brief Set/Get the name of this parameter.
        /// </summary>
        public string Name
        {
            get { return _paramName; }

            set { _paramName = value; }
        }

        /// <summary>
        /// @brief Set/Get the optional flag.
        /// </summary>
        public bool Optional
        {
            get { return _bOptional; }

            set { _bOptional = value; }
        }

        /// <summary>
        /// @throw ParameterTypeIsUnsupportedException From COMUtil call.
        /// @throw ParameterTypeMismatchException If the call to VariantUtil fails to parse.
        /// </summary>
        public DispatchInvokeParamBlock MarshalArgumentAsVariantBlock(object obj)
        {
            try
            {
                VariantBlock varBlock = (COMType == EVartype.VT_VOID) ?
                    VariantBlock.Simple(EVartype.VT_VOID, "")
                    :
                    Util.VariantUtil.FromPythonCommandArgument(COMType, obj);
                
                return new DispatchInvokeParamBlock(Name, varBlock);
            }
            catch (Exceptions.VariantTypeIsUnsupportedException)
            {
                throw new Exceptions.ParameterTypeIsUnsupportedException(Name, this);
            }
            catch (Exceptions.VariantTypeMismatchException e)
            {
                throw new Exceptions.ParameterTypeMismatchException(Name, this, e.VariantParseString);
            }
        }

        /// <summary>
        /// @brief The parameter name.
        /// </summary>
        private string _paramName = "";

        /// <summary>
        /// @brief Flags the parameter as optional.
        /// </summary>
        private bool _bOptional = false;
    }
}
