using System;
using System.IO;
using System.Reflection;

namespace Melmedex.Prireza.CoreDotNet.Util
{
    /// <summary>
    /// Helpers for loading assemblies.
    /// </summary>
    public class AssemblyUtil
    {
        /// <summary>
        /// Loads an assembly from a file path, or by its short name when no path is given.
        /// The same path always gives the same assembly.
        /// </summary>
        /// <param name="assemblyPathOrName">The path of the assembly file, or the short name of the assembly.</param>
        /// <returns>The loaded assembly; throws when it cannot be loaded.</returns>
        public static Assembly VerifyAndLoadFrom(string assemblyPathOrName)
        {
            if (string.IsNullOrEmpty(assemblyPathOrName))
                throw new ArgumentException("No assembly path or name given");

            if (File.Exists(assemblyPathOrName))
                return Assembly.LoadFrom(Path.GetFullPath(assemblyPathOrName));

            string ext = Path.GetExtension(assemblyPathOrName).ToLower();
            if (assemblyPathOrName.IndexOfAny(new char[] { '/', '\\' }) >= 0 || ext == ".dll" || ext == ".exe")
                throw new FileNotFoundException("Assembly file not found: " + assemblyPathOrName, assemblyPathOrName);

            foreach (Assembly assy in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assy.GetName().Name == assemblyPathOrName)
                    return assy;
            }
            return Assembly.Load(assemblyPathOrName);
        }
    }
}
