using System;
using Melmedex.Prireza.PluginCoreDotNet.Interfaces;

namespace Melmedex.Prireza.PluginCoreDotNet.Scripting
{
	/// <summary>
	/// This class maintains a handle to a plugin extension (or exception), which is
	/// retrieved from a python script.
	/// </summary>

	class PluginExtensionInstantiator
	{
		private IPluginExtension m_ext;
		private Exception m_initException;
		private string m_expectedType = "PluginExtension";

		public PluginExtensionInstantiator(string expectedType) {
			m_expectedType = expectedType;
		}

		/// <summary>
		/// Recovered extension, or null if one could not be grabbed.
		/// </summary>
		public IPluginExtension Extension {
			get {
				return m_ext;
			}
		}

		/// <summary>
		/// If no extension could be recovered from a script, an exception explaining.
		/// </summary>
		public Exception InitException {
			get {
				return m_initException;
			}
		}

		/// <summary>
		/// Uses an IronPython engine to instantiate a class with the name given in
		/// our constructor (default is "PluginExtension"), and put into one's handle.
		/// </summary>
		public void InitPluginInstance(IScriptingEngine engine) {
			m_ext = null;
			m_initException = null;
			try {
				object ob = engine.GetGlobal<object>(m_expectedType);
				if ( (ob != null) && (ob is IronPython.Runtime.Types.PythonType) ) {
					object subInst = engine.CreateInstance((IronPython.Runtime.Types.PythonType)ob);
					if (subInst is IPluginExtension) {
						m_ext = (IPluginExtension)subInst;
					}
					else {
						throw new Exception("Type \"" + m_expectedType + "\" found but is not derived from IPluginExtension\n");
					}
				}
				else {
					throw new Exception("Type \"" + m_expectedType + "\" cannot be found\n");
				}
			}
			catch (Exception e) {
				m_initException = e;
			}
		}
	}
}
