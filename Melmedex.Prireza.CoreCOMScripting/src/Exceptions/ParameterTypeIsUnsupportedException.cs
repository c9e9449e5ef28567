using System;

using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.Util;

namespace Melmedex.Prireza.CoreCOMScripting.Exceptions
{
    /// <summary>
    /// Exception that is thrown when a functions parameter is not a type we support.
    /// </summary>
    class ParameterTypeIsUnsupportedException : Exception
    {
        public ParameterTypeIsUnsupportedException(string name, DispatchTypeInfo expectedType)
            :
            base(" Parameter \"" + name + "\" has a type " +
                COMUtil.DispatchTypeToIronPythonType(expectedType) + " that is currently not supported\n")
        {
        }
    }
}
