# An example user-defined document: a report on a trace and a solution, with a table and an image.
from System.Collections.Generic import Dictionary
from Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces import IUDDPluginExtension
from Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data import UDDInputParams
from Melmedex.Prireza.PluginCoreDotNet.Util import NGDesktop


class UDDExtension(IUDDPluginExtension):
    def GetUDDName(self):
        return "ExampleReport"

    def GetUDDDescription(self):
        return "Example report: a trace, a solution's quantities, a table and an image"

    def GetDescription(self):
        return self.GetUDDDescription()

    def ShowDefaultSetupDialog(self):
        return False

    def GetUDDInputParams(self, inputHelper, uddInputs):
        uddInputs.Add(UDDInputParams("ShowTable", "include the data table", "Bool", True))
        uddInputs.Add(UDDInputParams("Limit", "highest magnitude shown", "Number", 0.5))
        uddInputs.Add(UDDInputParams("Author", "who wrote the report", "Text", "Prireza"))
        uddInputs.Add(UDDInputParams("S11", "the trace to report", "Trace", "Sweep", "Setup1", "Freq", "S(1,1)"))
        uddInputs.Add(UDDInputParams("Solution", "the solution to report", "Solution", "Sweep", "", "", ""))
        return True

    def SetupUDDInputParams(self, inputHelper, uddInputs):
        solutions = inputHelper.UDSolutionNames()
        for param in uddInputs:
            if param.Type == "Solution" and solutions and solutions.Count > 0:
                param.SolutionName = solutions[0]
                param.Description = "contexts " + ", ".join(inputHelper.UDSContextNames(solutions[0])) + \
                    "; script " + inputHelper.UDSScriptFileName(solutions[0])
            if param.Type == "Number":
                param.DoubleData = param.DoubleData * 2
        return True

    def HandleUDDEvents(self, eventTags):
        NGDesktop.AddInfoMessage("event links followed: " + ", ".join(eventTags))
        return True

    def Generate(self, uddInputs, generator, progressMonitor):
        progressMonitor.BeginTask("ExampleReport")
        inputs = dict((i.Name(), i) for i in uddInputs)
        root = generator.GetDocumentRoot()
        root.AddTitle("Example report")
        root.AddSubTitle("written by " + inputs["Author"].Data())

        section = root.AddSection("Trace " + inputs["S11"].Name(), "real, complex and text data")
        trace = inputs["S11"]
        text = section.AddText("Magnitudes up to %g are shown. " % inputs["Limit"].Data())
        text.SetEmphasisBold()
        link = section.AddText("Data source")
        link.SetXLink("https://example.com/data")
        event = section.AddText("Recompute")
        event.SetEventLink("recompute")
        real = trace.DoubleData()
        cplx = trace.ComplexData()
        labels = trace.TextData()
        variations = trace.VariableValues()
        if inputs["ShowTable"].Data():
            table = section.AddTable("Trace data")
            table.SetBgColor("#eeeeee")
            group = table.AddTableGroup(3)
            header = group.AddHeader()
            header.Add(0, "Frequency")
            header.Add(1, "Real")
            header.Add(2, "Complex")
            for x in sorted(real.Keys):
                row = group.AddContent(2)
                row.AddSpanningRows(0, 0, 1, "%g" % x)
                value = row.Add(1, 0, real[x])
                if abs(real[x]) > inputs["Limit"].Data():
                    value.SetColor("red")
                row.Add(2, 0, "%g%+gj" % (cplx[x][0], cplx[x][1]))
                row.AddSpanningColumns(1, 1, 2, labels["%g" % x] if labels.ContainsKey("%g" % x) else "")
        if variations and variations.Count > 0:
            variation = Dictionary[str, str](variations[0])
            other = trace.DoubleData(variation)
            section.AddText("For %s: %s" % (", ".join("%s=%s" % (k, variation[k]) for k in variation.Keys),
                                            ", ".join("%g" % other[x] for x in sorted(other.Keys))))
        section.AddImage("Plot of " + trace.Name(), trace.Image())
        progressMonitor.SetTaskProgressPercentage(50)

        solution = inputs["Solution"]
        results = root.AddSection("Solution " + solution.Name())
        for category in solution.CategoryNames():
            for quantity in solution.QuantityNames(category):
                data = solution.DoubleData(quantity)
                results.AddText("%s/%s: %s" % (category, quantity, ", ".join("%g" % data[x] for x in sorted(data.Keys))))
        generator.Write(False)
        generator.WriteHTML()
        generator.WritePDF()
        progressMonitor.EndTask(True)
        return True
