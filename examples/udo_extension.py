# An example user-defined output: the sum of a real probe and the magnitude of a complex one, per sweep point.
import math
from System.Collections.Generic import List
from Melmedex.Prireza.ModulePluginDotNet.UDO.API.Interfaces import IUDOPluginExtension
from Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data import UDSProbeParams, UDSDynamicProbes, QuantityInfo


class UDOExtension(IUDOPluginExtension):
    def GetUDSName(self):
        return "SumAndMagnitude"

    def GetUDSDescription(self):
        return "Sum of the real probe and magnitude of the complex probe"

    def GetContextNames(self):
        return List[str](["Sweep"])

    def GetUDSSweepNames2(self, contextName):
        return List[str](["Freq"])

    def GetCategoryNames2(self, contextName):
        return List[str](["Results"])

    def GetQuantityNames2(self, categoryName, contextName):
        return List[str](["Total", "Magnitude", "Scaled", "Label"]) if categoryName == "Results" else List[str]()

    def GetQuantityInfo2(self, quantityName, contextName):
        if quantityName == "Label":
            return QuantityInfo("TextStringParam")
        if quantityName == "Scaled":
            return QuantityInfo("ComplexParam")
        return QuantityInfo("DoubleParam", "Voltage")

    def GetInputUDSParams(self, udsParams, propList, userSelectionForDynamicProbes):
        udsParams.Add(UDSProbeParams("Voltage", "the real probe", "DoubleParam", "Sweep", "V"))
        udsParams.Add(UDSProbeParams("Current", "the complex probe", "ComplexParam", "Sweep", "I"))
        propList.AddNumberProperty("Scale", "2.5mV")
        propList.AddTextProperty("Label", "result")
        propList.AddMenuProperty("Mode", List[str](["sum", "difference"]))
        return True

    def GetDynamicProbes(self, dynamicProbes):
        dynamicProbes.Add(UDSDynamicProbes(UDSProbeParams("Extra", "a probe the user picks", "DoubleParam", "Sweep", ""), "Voltage"))
        return True

    def Validate(self, errors, udsProbeParams, propList, userSelectionForDynamicProbes):
        names = [p.ProbeName for p in udsProbeParams] if udsProbeParams else []
        for required in ("Voltage", "Current"):
            if required not in names:
                errors.Add("missing probe " + required)
        scale = propList.GetNumberProperty("Scale") if propList else None
        if scale is None or scale.ValueSI <= 0:
            errors.Add("Scale must be positive")
        return errors.Count == 0

    def Compute(self, inData, outData, propList, progressMonitor):
        progressMonitor.BeginTask("SumAndMagnitude")
        freq = inData.GetSweepsDataForProbe("Voltage", inData.GetSweepNamesForProbe("Voltage")[0])
        voltage = inData.GetDoubleProbeData("Voltage")
        current = inData.GetComplexProbeData("Current")
        orders = inData.GetInterpolationOrdersData("Voltage")
        variables = inData.GetVariableValues()
        scale = propList.GetNumberProperty("Scale").ValueSI if propList and propList.GetProperty("Scale") else 1.0
        magnitude = [math.hypot(current[2 * i], current[2 * i + 1]) for i in range(len(current) // 2)]
        total = [v + m for v, m in zip(voltage, magnitude)]
        progressMonitor.SetTaskProgressPercentage(50)
        outData.SetSweepsData("Freq", List[float](freq))
        outData.SetDoubleQuantityData("Total", List[float](total))
        outData.SetDoubleQuantityData("Magnitude", List[float](magnitude))
        outData.SetComplexQuantityData("Scaled", List[float]([c * scale for c in current]))
        outData.SetTextStringQuantityData("Label", "", List[str](["%s=%s" % (k, variables[k]) for k in sorted(variables.Keys)] + ["orders %s" % list(orders)]))
        progressMonitor.SetTaskProgressPercentage(100)
        progressMonitor.EndTask(True)
        return True
