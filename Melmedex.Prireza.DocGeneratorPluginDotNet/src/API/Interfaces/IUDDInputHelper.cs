/*
 * Declares lookups keyed by a solution name. One call lists the solution names; for a single
 * solution the others return its context names, script file name, parameters as a PropList, probes
 * and variable values.
 */
using System;
using System.Collections.Generic;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputHelper
    {
        IList<String> UDSolutionNames();

        IList<String> UDSContextNames(String solutionName);

        String UDSScriptFileName(String solutionName);

        PropList UDSParameters(String solutionName);

        IDictionary<String, String> UDSProbes(String solutionName);

        IDictionary<String, String> UDSVariableValues(String solutionName);
    }
}
