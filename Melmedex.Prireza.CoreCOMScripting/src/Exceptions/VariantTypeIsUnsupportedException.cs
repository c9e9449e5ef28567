/*
 * Signals a variant type that cannot be handled, carrying the type and a message naming it as
 * rendered by COMUtil.TypeToIronPythonType.
 */
using System;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.Util;

namespace Melmedex.Prireza.CoreCOMScripting.Exceptions
{
    class VariantTypeIsUnsupportedException : Exception
    {
        public VariantTypeIsUnsupportedException(EVartype type)
            : base("Variant type " + COMUtil.TypeToIronPythonType(type) + " is not supported")//override the message; 
        {
            _unsupportedVarType = type;
        }

        /// <summary>
        /// The VT_NULL default is always replaced by the constructor argument.
        /// </summary>
        private EVartype _unsupportedVarType = EVartype.VT_NULL;

        public EVartype UnsupportedVariantType { get { return _unsupportedVarType; } }
    }
}
