using System.Collections.Generic;
using Melmedex.Prireza.PluginCoreDotNet.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.UDO.Util;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public abstract class IUDDPluginExtension : IPluginExtension
    {
        public abstract string GetUDDName();
        public abstract string GetUDDDescription();

        public abstract bool ShowDefaultSetupDialog();
        public abstract bool GetUDDInputParams(IUDDInputHelper inputHelper, List<UDDInputParams> uddInputs);

        // Return false to cancel generation. 
        public abstract bool Generate(List<UDDInputData> uddInputs, IUDDGenerator generator, IProgressMonitor progressMonitor);

        // Child classes can implement this to get initialized with the IUDDInputHelper, instead of calling GetUDDInputHelper()
        public virtual bool SetupUDDInputParams(IUDDInputHelper inputHelper, List<UDDInputParams> uddInputs) {
            return true;
        }

        // Child classes can implement this to get the list of event tags that were triggered during document generation
        public virtual bool HandleUDDEvents(List<string> eventTags) {
            return true;
        }

        public virtual bool GetLinkAction(string link) {
            return true;
        }

        // Child classes can implement these to return the location of files that get used while creating the output document

        public virtual string GetUDDSchema() {
            return null;
        }
        public virtual string GetUDDStyleSheetForHtml() {
            return null;
        }
        public virtual string GetUDDStyleSheetForPdf() {
            return null;
        }
        public virtual string GetFopExecutable() {
            return null;
        }

        ADispatchWrapper m_AppDispatch;
        ADispatchWrapper m_DesignDispatch;
        IUDDInputHelper m_InputHelper = null;

        public ADispatchWrapper GetUDDAppContext() { return m_AppDispatch; }
        public ADispatchWrapper GetUDDDesignContext() { return m_DesignDispatch; }

        public IUDDInputHelper GetUDDInputHelper() {
            return m_InputHelper;
        }

        internal void SetAppContext(ADispatchWrapper ownerIDispatch) { m_AppDispatch = ownerIDispatch; }
        internal void SetDesignContext(ADispatchWrapper ownerIDispatch) { m_DesignDispatch = ownerIDispatch; }        
        internal void SetUDDInputHelper(IUDDInputHelper inputHelper) { m_InputHelper = inputHelper;}

    }
}
