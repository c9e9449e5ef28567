/*
 * Declares the members shared by every document node: setting an ID and adding an XML processing
 * instruction.
 */
using System.Xml;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDBase
    {
        void SetID(string id);
        XmlProcessingInstruction AddProcessingInstruction(string target, string data);
    }
}
