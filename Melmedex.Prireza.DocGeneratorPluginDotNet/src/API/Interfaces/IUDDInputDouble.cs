/*
 * Declares a named, typed input whose value is a double.
 */
namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputDouble : IUDDInputData
    {
        double Data();
    }
}
