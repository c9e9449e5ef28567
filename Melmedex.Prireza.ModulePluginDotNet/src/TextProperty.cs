/*
 * Implements a text property whose value is never null: the setter turns null into an empty
 * string, and the two-argument constructor sends its value through that setter.
 */
using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet
{
    namespace Common
    {
        namespace Impl
        {
            /// <summary>
            /// Concrete implementation of a text property.
            /// </summary>
            class TextProperty : ITextProperty
            {
                public TextProperty(string name)
                    : base(name)
                { 
                }
                public TextProperty(string name, string textValue)
                    : base(name)
                {
                    // Assigning through the property rather than the field keeps the null-to-empty
                    // rule, so constructing with a null text still gives Text an empty string.
                    Text = textValue;
                }
                public override string Text 
                {
                    get { return m_text; }
                    set
                    {
                        m_text = value;
                        if (m_text == null)
                            m_text = "";
                    }
                }
                /// <summary>
                /// Starts empty so the one-argument constructor also leaves Text non-null.
                /// </summary>
                private string m_text = "";

            }
        }
    }
}
