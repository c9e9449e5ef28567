/*
 * Processing-instruction node type with a public constructor, which text elements use to add color
 * instructions.
 */
using System.Xml;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Impl
{
    public class UDDPIImpl : XmlProcessingInstruction
    {
        // Constructor
        public UDDPIImpl(string target, string data, XmlDocument doc) :
            base(target, data, doc)
        {
        }
    }
}
