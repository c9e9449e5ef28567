/*
 * Declares a named, typed input whose value is a bool.
 */
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputBool : IUDDInputData
    {
        bool Data();
    }
}
