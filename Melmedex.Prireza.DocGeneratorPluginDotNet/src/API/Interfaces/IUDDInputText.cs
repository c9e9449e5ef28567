/*
 * Declares a named, typed input whose value is a string.
 */
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputText : IUDDInputData
    {
        string Data();
    }
}
