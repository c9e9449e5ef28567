/*
 * Wraps a property list in a block named "PropList" and fills it during construction. Each
 * property becomes a menu, text or number sub-block, chosen by its property type. The sub-blocks
 * are added to a target block as one list named "Properties".
 */
using System.Collections.Generic;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;

namespace Melmedex.Prireza.ModulePluginDotNet.Common.IO
{
    internal class PropListBlock : Block
    {
        private ModulePluginDotNet.Common.API.PropList m_propList;

        public PropListBlock(PropList propList)
            : base("PropList")
        {
            m_propList = propList;
            // Injection runs in the constructor, so the "Properties" list reflects the property
            // list as it stands at that moment. A null list adds no list at all.
            InjectFieldsInto(this);
        }

        public ModulePluginDotNet.Common.API.PropList PropertyList
        {
            get { return m_propList; }
        }

        /// <summary>
        /// Can also fill a different block than this one; each call adds a freshly built
        /// "Properties" list.
        /// </summary>
        override public void InjectFieldsInto(Block block)
        {
            if (m_propList != null)
            {
                List<Block> lst = new List<Block>();

                foreach (IProperty prop in m_propList.AllProperties)
                {
                    Block propBlock = null;
                    switch (prop.PropType)
                    {
                        case ModulePluginDotNet.Common.API.Constants.EPropType.PT_MENU:
                            propBlock = new MenuPropertyBlock(prop as IMenuProperty);
                            break;

                        case ModulePluginDotNet.Common.API.Constants.EPropType.PT_TEXT:
                            propBlock = new TextPropertyBlock(prop as ITextProperty);
                            break;

                        case ModulePluginDotNet.Common.API.Constants.EPropType.PT_NUMBER:
                            propBlock = new NumberPropBlock(prop as INumberProperty);
                            break;
                        default:

                            // Unknown types are logged and skipped, so the list can hold fewer
                            // blocks than there are properties.
                            Melmedex.Prireza.PluginCoreDotNet.Util.NGDesktop.LogError("Seen unknown PropType in PropListBlock\n");
                            break;
                    }

                    if (propBlock != null)
                    {
                        lst.Add(propBlock);
                    }
                }

                block.AddList<Block>("Properties", lst);
            }
        }
    }
}
