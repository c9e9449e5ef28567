using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet
{
    namespace Common
    {
        namespace IO
        {
            /// <summary>
            /// This class defines a block in a circuit description file.
            /// You construct it using a number property.
            /// This block has the same property as "NumberProperty" so that the circuit description file syntax is the same
            /// as the OPAL syntax.
            /// </summary>
            class NumberPropBlock : BasePropBlock
            {
                public NumberPropBlock(INumberProperty prop)
                    : base("NumberProperty", prop)
                {
                    m_numProp = prop;
                    InjectFieldsInto(this);
                }
                INumberProperty m_numProp;

                public INumberProperty Property
                {
                    get { return m_numProp; }
                }
                public override void InjectFieldsInto(Block block)
                {
                    base.InjectFieldsInto(block);
                    block.Add("Units", m_numProp.Units == null ? "" : m_numProp.Units);
                    block.Add("Value", m_numProp.ValueSI);
                }

            }
        }
    }
}
