using System;

namespace Melmedex.Prireza.PluginCoreDotNet.Attributes
{
    /// <summary>
    /// Attribute to define a class as a plugin document extension for a python script.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExtensionAttribute : System.Attribute
    {
    }
}
