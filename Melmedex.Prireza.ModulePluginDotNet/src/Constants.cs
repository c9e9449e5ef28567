/*
 * Defines shared constants: an enumeration of property kinds with fixed integer values, and two
 * string names for parameter kinds.
 */
using Melmedex.Prireza.CoreDotNet; 

using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.ModulePluginDotNet
{
    namespace Common
    {
        namespace API
        {
            /// <summary>
            /// Constants to be used by the UDO code.
            /// </summary>
            public class Constants
            {
                /// <summary>
                /// The explicit values fix each member's integer, so reordering the members does
                /// not change what a stored integer maps to.
                /// </summary>
                public enum EPropType
                {
                    PT_NUMBER = 0,
                    PT_TEXT = 1,
                    PT_MENU = 2
                }
                public const string kDoubleParamStr = "DoubleParam";
                public const string kComplexParamStr = "ComplexParam";
            }
        }
    }
}
