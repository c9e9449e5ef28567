using System;
using System.Collections.Generic;

using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.Common.Impl;
using Melmedex.Prireza.ModulePluginDotNet.Common.IO;
using Melmedex.Prireza.CoreDotNet;

using Melmedex.Prireza.PluginCoreDotNet.Util; 

namespace Melmedex.Prireza.ModulePluginDotNet
{
    namespace Common
    {
        namespace API
        {
            public class PropList : IPropertyList
            {
                /// <summary>
                /// All properties.
                /// </summary>
                public override IEnumerable<IProperty> AllProperties
                {
                    get { return m_lcNamePropMap.Values; }
                }
                /// <summary>
                /// Numbe of properties this contains.
                /// </summary>
                public override int NumProperties
                {
                    get { return m_lcNamePropMap.Count; }
                }
                /// <summary>
                /// Get the properity with the given name.
                /// </summary>
                /// <param name="propName"></param>
                /// <returns></returns>
                public override IProperty GetProperty(string propName)
                {
                    IProperty result = null;
                    if (m_lcNamePropMap.TryGetValue(propName.Trim().ToLower(), out result))
                        return result;
                    return null;
                }
                /// <summary>
                /// Get the property with the given name and if it's a menu property, cast it 
                /// as a menu,.
                /// </summary>
                /// <param name="propName"></param>
                /// <returns></returns>
                public override IMenuProperty GetMenuProperty(string propName)
                {
                    IProperty result = GetProperty(propName);
                    if (result != null && result is IMenuProperty)
                        return result as IMenuProperty;
                    NGDesktop.LogError("Error: No such property: \"" + propName + "\" or not a menur\n");
                    return null;
                }
                /// <summary>
                /// Get the property with the given name and if it's a text property, cast it 
                /// as a text property,.
                /// </summary>
                /// <param name="propName"></param>
                /// <returns></returns>
                public override ITextProperty GetTextProperty(string propName)
                {
                    IProperty result = GetProperty(propName);
                    if (result != null && result is ITextProperty)
                        return result as ITextProperty;
                    NGDesktop.LogError("Error: No such property: \"" + propName + "\" or not text\n");
                    return null;
                }
                /// <summary>
                /// Get the property with the given name and if it's a number property, cast it 
                /// as a number property.
                /// </summary>
                /// <param name="propName"></param>
                /// <returns></returns>
                public override INumberProperty GetNumberProperty(string propName)
                {
                    IProperty result = GetProperty(propName);
                    if (result != null && result is INumberProperty)
                        return result as INumberProperty;
                    NGDesktop.LogError("Error: No such property: \"" + propName + "\" or not a number\n");
                    return null;
                }
                /// <summary>
                /// Delete the named property. 
                /// </summary>
                /// <param name="propName"></param>
                /// <returns></returns>
                public override void DeleteProperty(string propName)
                {
                    m_lcNamePropMap.Remove(propName.Trim().ToLower());
                }
                /// <summary>
                /// Add a number property from a string in the form 
                /// [number] then space then [units].
                /// For Example: Height 10 meters   
                /// </summary>
                /// <param name="name"></param>
                /// <param name="numberWithUnits"></param>
                /// <returns></returns>
                public override INumberProperty AddNumberProperty(string name, string numberWithUnits)
                {
                    NumberProperty np = new NumberProperty(name);
                    np.Set(numberWithUnits);
                    _addProp(np);
                    return np;
                }
                /// <summary>
                /// Add a number property to this property list.
                /// </summary>
                /// <param name="name"></param>
                /// <param name="number"></param>
                /// <param name="units"></param>
                /// <returns></returns>
                public INumberProperty AddNumberProperty(string name, double number, string units)
                {
                    NumberProperty np = new NumberProperty(name);
                    np.SetDouble(number, units);
                    _addProp(np);
                    return np;
                }
                /// <summary>
                /// Add the text property.
                /// </summary>
                /// <param name="name"></param>
                /// <param name="textValue"></param>
                /// <returns></returns>
                public override ITextProperty AddTextProperty(string name, string textValue)
                {
                    TextProperty tp = new TextProperty(name, textValue);
                    _addProp(tp);
                    return tp;
                }
                /// <summary>
                /// Add the menu property.
                /// </summary>
                /// <param name="name"></param>
                /// <param name="menuChoices"></param>
                /// <returns></returns>
                public override IMenuProperty AddMenuProperty(string name, IList<string> menuChoices)
                {
                    MenuProperty mp = new MenuProperty(name);
                    mp.MenuChoices = new List<string>(menuChoices);
                    _addProp(mp);
                    return mp;
                }

                private void _addProp(IProperty prop)
                {
                    string s = prop.Name.Trim().ToLower();
                    m_lcNamePropMap.Remove(s);
                    m_lcNamePropMap.Add(s, prop);
                }

                Dictionary<string, IProperty> m_lcNamePropMap = new Dictionary<string, IProperty>();

            }
        }
    }
}
