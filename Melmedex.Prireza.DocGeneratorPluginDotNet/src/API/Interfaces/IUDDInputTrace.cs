/*
 * Declares one trace's data in the same shapes as a solution's, but without a quantity name. It
 * offers Double-to-Double, Double-to-array and text maps, each optionally narrowed by a variation
 * map, plus VariableValues and an Image string.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputTrace : IUDDInputData
    {
        IDictionary<Double, Double> DoubleData();
        IDictionary<Double, Double> DoubleData(IDictionary<String,String> variation);

        IDictionary<Double, Double[]> ComplexData();
        IDictionary<Double, Double[]> ComplexData(IDictionary<String,String> variation);

        IDictionary<String, String> TextData();
        IDictionary<String, String> TextData(IDictionary<String,String> variation);

        IList<Dictionary<String, String>> VariableValues();

        String Image();
    }
}
