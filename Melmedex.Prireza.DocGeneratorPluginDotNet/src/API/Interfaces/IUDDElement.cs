/*
 * Declares a document element: the base node plus an alignment setter.
 */
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDElement : IUDDBase
    {
        void SetAlignment(string align);
    }
}
