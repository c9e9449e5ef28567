/*
 * Computes one real output quantity, Product, from a real probe and a complex probe, scaled by a
 * Gain property the user can edit. GetInputUDSParams declares both probes and the Gain property.
 * Compute later reads their data by those same names and stores the result under the quantity name
 * that GetQuantityNames reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmedex.Prireza.ModulePluginDotNet.Common.API.Interfaces;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Attributes;

namespace Examples
{
    /// <summary>
    /// An example .NET user-defined output: the product of a real probe and the magnitude of a complex one.
    /// </summary>
    [PluginExtension]
    public class ExampleUdoExtension : IUDOPluginExtension
    {
        public override string GetUDSName() { return "Product"; }

        public override string GetUDSDescription() { return ".NET example: real probe times magnitude of complex probe"; }

        public override IEnumerable<string> GetUDSSweepNames() { return new string[0]; }

        public override IEnumerable<string> GetCategoryNames() { return new[] { "Results" }; }

        public override IEnumerable<string> GetQuantityNames(string categoryName) { return new[] { "Product" }; }

        public override QuantityInfo GetQuantityInfo(string quantityName) { return new QuantityInfo("DoubleParam"); }

        public override bool GetInputUDSParams(List<UDSProbeParams> udsParams, IPropertyList propList, List<UDSProbeParams> userSelectionForDynamicProbes)
        {
            udsParams.Add(new UDSProbeParams("Voltage", "the real probe", "DoubleParam", "Sweep", "V"));
            // Compute reads this probe's array as interleaved real and imaginary parts, so each
            // point takes two values.
            udsParams.Add(new UDSProbeParams("Current", "the complex probe", "ComplexParam", "Sweep", "I"));
            // The Gain property is declared with the text "2" as its starting value.
            propList.AddNumberProperty("Gain", "2");
            return true;
        }

        public override bool GetDynamicProbes(List<UDSDynamicProbes> udsParams) { return true; }

        public override bool Compute(IUDSInputData inData, IUDSOutputData outData, IPropertyList propList, IProgressMonitor progressMonitor)
        {
            progressMonitor.BeginTask("Product");
            double[] voltage = inData.GetDoubleProbeData("Voltage");
            double[] current = inData.GetComplexProbeData("Current");
            // When there is no property list or no Gain property, the gain falls back to 1.0;
            // otherwise the property's ValueSI is used.
            double gain = propList != null && propList.GetProperty("Gain") != null ? propList.GetNumberProperty("Gain").ValueSI : 1.0;
            // Each output point is gain times voltage times the magnitude of the matching complex
            // point. For example, gain 2, voltage 3 and current 3+4i give 2*3*5 = 30. The output
            // has one value per voltage point, so the current array must hold at least twice as
            // many values as the voltage array.
            double[] product = voltage.Select((v, i) => gain * v * Math.Sqrt(current[2 * i] * current[2 * i] + current[2 * i + 1] * current[2 * i + 1])).ToArray();
            outData.SetDoubleQuantityData("Product", product);
            // The task is ended only after the output has been stored.
            progressMonitor.EndTask(true);
            return true;
        }
    }
}
