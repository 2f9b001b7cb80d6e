/*
 * Runs the arc probe command through the test host on two models. On the sample model it must
 * succeed, add four walls and one dimension, write a report to the temp folder and list an
 * accepted arc-length dimension. On a model with only a 3D view it must fail.
 */
using AutoDimension.App;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>The arc probe on the circular test layout.</summary>
public class ArcProbeTests
{
    [Fact]
    public void ProbeBuildsTheLayoutReportsItsAttemptsAndKeepsOneDimension()
    {
        var m = Host.Sample();
        var (result, dialogs) = Host.Run(new ArcProbeCommand(), m);

        Assert.Equal(Result.Succeeded, result);
        // Added elements are those not listed under any key of the model file.
        var created = m.Document.AllElements().Where(e => !m.Keys.ContainsValue(e)).ToList();
        Assert.Equal(4, created.OfType<Wall>().Count());
        Assert.Single(created.OfType<Dimension>());
        var report = File.ReadAllText(Path.Combine(Path.GetTempPath(), "nivela-teste-arco.txt"));
        // The count must start with a digit from 1 to 9, so zero accepted dimensions fails.
        Assert.Matches(@"Resumo: [1-9]\d* aceita", report);
        Assert.Contains("  OK  ArcLengthDimension", dialogs.Single());
    }

    [Fact]
    public void WithoutAPlanViewTheProbeSaysSo()
    {
        var m = RevitStandIn.ModelFile.Parse(@"{ ""levels"": [ { ""id"": ""L"", ""elevation"": 0 } ], ""views"": [ { ""id"": ""V"", ""type"": ""3d"" } ] }");
        var (result, dialogs) = Host.Run(new ArcProbeCommand(), m);
        Assert.Equal(Result.Failed, result);
        Assert.Contains("Abra um projeto e ative uma planta.", dialogs.Single());
    }
}
