using System;
using System.Collections.Generic;
using System.IO;

using Melmedex.Prireza.PluginCoreDotNet.Interfaces;

namespace Melmedex.Prireza.PluginCoreDotNet
{
    /// <summary>
    /// Maps plugin files (python scripts in project manager) to plugin extensions written in c#.
    /// </summary>
    public class PluginExtensionRegistrar : IPluginExtensionRegistrar
    {
        private PluginExtensionRegistrar() { }
        public static PluginExtensionRegistrar Instance { get { return gInstance; } }

        /// <summary>
        /// Associate the given plugin file path with the given plugin extension.
        /// </summary>
        /// <param name="fPath">plugin file path</param>
        /// <param name="extension">plugin extension</param>
        public void RegisterPluginExtension(string fPath, IPluginExtension extension)
        {
            lock (gLock)
            {
                string fullPath = Path.GetFullPath(fPath);
                // drop the entries that the path's old extension and the extension's old path had
                IPluginExtension oldExtension;
                string oldPath;
                if (_pathPluginMap.TryGetValue(fullPath, out oldExtension))
                    _pluginPathMap.Remove(oldExtension);
                if (_pluginPathMap.TryGetValue(extension, out oldPath))
                    _pathPluginMap.Remove(oldPath);
                _pathPluginMap[fullPath] = extension;
                _pluginPathMap[extension] = fullPath;
            }
        }

        /// <summary>
        /// Retrieve the plugin extension for the given plugin path if it exists.
        /// </summary>
        /// <param name="fPath">in, plugin file path</param>
        /// <param name="extension">out, the plugin extension</param>
        /// <returns>true if extension was found.</returns>
        public bool GetPluginExtensionForFile(string fPath, out IPluginExtension extension)
        {
            lock (gLock)
            {
                string fullPath = Path.GetFullPath(fPath);               
                return _pathPluginMap.TryGetValue(fullPath, out extension);
            }
        }

        /// <summary>
        /// Retrieve the plugin file path for the given plugin extension.
        /// </summary>
        /// <param name="extension">in, plugin extension</param>
        /// <param name="fPath">out, the plugin file path</param>
        /// <returns>true if path was found</returns>
        public bool GetFileForPluginExtension(IPluginExtension extension, out string fPath)
        {
            fPath = null;
            lock (gLock)
            {
                if (_pluginPathMap.TryGetValue(extension, out fPath))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Retrieve the extension for the given plugin file path, but don't throw an exception
        /// if the given plugin file path is not registered. Return null instead.
        /// </summary>
        /// <typeparam name="T">plugin extension type</typeparam>
        /// <param name="fPath">in, plugin file path</param>
        /// <returns>plugin extension that is associated with the given file path</returns>
        public T GetPluginExtensionNoThrow<T>(string fPath) where T : class
        {
            IPluginExtension extension;
            if (GetPluginExtensionForFile(fPath, out extension))
            {
                return extension as T;
            }
            return default(T);
        }

        /// <summary>
        /// Retrieve the extension for the given plugin file path.
        /// </summary>
        /// <typeparam name="T">plugin extension type</typeparam>
        /// <param name="fPath">in, plugin file path</param>
        /// <returns>plugin extension that is associated with the given file path</returns>
        /// <exception cref="System.Exception">If the plugin file path is not registered or if the type is wrong.</exception>
        public T GetPluginExtensionThrow<T>(string fPath) where T : class
        {
            IPluginExtension extension;
            if (GetPluginExtensionForFile(fPath, out extension))
            {
                if (extension is T)
                {
                    return extension as T;
                }
                throw new System.Exception("Found plugin registered for \"" +
                    fPath + "\" but it is not of requested type " + typeof(T).ToString());
            }
            throw new System.Exception("Could not find any plugin registered for \"" + fPath + "\"\n");
        }

        private object gLock = new object();
        private Dictionary<string, IPluginExtension> _pathPluginMap = new Dictionary<string, IPluginExtension>();
        private Dictionary<IPluginExtension, string> _pluginPathMap = new Dictionary<IPluginExtension, string>();
        private static PluginExtensionRegistrar gInstance = new PluginExtensionRegistrar();
    }
}
