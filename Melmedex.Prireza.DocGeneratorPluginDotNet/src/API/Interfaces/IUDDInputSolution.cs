/*
 * Declares access to a solution's data by quantity name. The data comes as Double-to-Double maps,
 * Double-to-Double-array maps or text maps, and each has an overload narrowed by a variation map
 * of string pairs. CategoryNames and QuantityNames list what can be requested, and VariableValues
 * lists the variation maps.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputSolution : IUDDInputData
    {
        IDictionary<Double, Double> DoubleData(String name);
        IDictionary<Double, Double> DoubleData(String name, IDictionary<String,String> variation);

        IDictionary<Double, Double[]> ComplexData(String name);
        IDictionary<Double, Double[]> ComplexData(String name, IDictionary<String,String> variation);

        IDictionary<String, String> TextData(String name, IDictionary<String,String> variation);
        IDictionary<String, String> TextData(String name);

        IList<String> CategoryNames();

        IList<String> QuantityNames(String category);

        IList<Dictionary<String, String>> VariableValues();

    }
}
