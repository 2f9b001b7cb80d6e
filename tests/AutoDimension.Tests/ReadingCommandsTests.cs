/*
 * Runs ExportGeometryCommand and LeituraCompletaCommand through Host.Run on the sample model, then
 * parses the JSON each one writes. Each command names the written path in its last dialog, and
 * WrittenFile pulls it out. The recorded values are then compared with the sample's known walls,
 * dimensions and door. Further tests cover both commands with no open document, and
 * WallExteriorDetector on the sample walls.
 */
using System.Text.Json;
using AutoDimension.App;
using AutoDimension.Core;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace AutoDimension.Tests;

/// <summary>Export geometry and the full reading, on the sample model as the runner loads it.</summary>
public class ReadingCommandsTests
{
    /// <summary>
    /// Takes the last dialog's lines, trimmed, and returns the first that ends in .json; First
    /// throws if the dialog names no such file.
    /// </summary>
    private static string WrittenFile(List<string> dialogs) =>
        dialogs.Last().Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(".json"));

    [Fact]
    public void ExportGeometryWritesWallsAndDimensionsWithValuesAndOwnership()
    {
        var model = Host.Sample();
        var (result, dialogs) = Host.Run(new ExportGeometryCommand(), model);

        Assert.Equal(Result.Succeeded, result);
        using var json = JsonDocument.Parse(File.ReadAllText(WrittenFile(dialogs)));
        var walls = json.RootElement.GetProperty("paredes").EnumerateArray().ToList();
        Assert.Equal(5, walls.Count);
        // Entries are matched by element id, so the array's order does not matter.
        var w2 = walls.Single(w => w.GetProperty("id").GetInt64() == model["W2"].Id.Value);
        // Coordinates are written in feet: 10000 mm / 304.8.
        Assert.Equal(10000 / 304.8, w2.GetProperty("x1").GetDouble(), 4);
        Assert.Equal(100 / 304.8, w2.GetProperty("meiaEspessura").GetDouble(), 4);

        var dims = json.RootElement.GetProperty("cotas").EnumerateArray().ToList();
        // Single passes only because the sample holds exactly one dimension the add-in owns and
        // exactly one hand-made one.
        var ours = dims.Single(d => d.GetProperty("doPlugin").GetBoolean());
        Assert.Equal(10200 / 304.8, ours.GetProperty("valores")[0].GetDouble(), 4);
        // The reference ids must appear in the order W1, then W3.
        Assert.Equal(new[] { model["W1"].Id.Value, model["W3"].Id.Value },
            ours.GetProperty("referencias").EnumerateArray().Select(r => r.GetInt64()));
        var hand = dims.Single(d => !d.GetProperty("doPlugin").GetBoolean());
        Assert.Equal(6200 / 304.8, hand.GetProperty("valores")[0].GetDouble(), 4);
    }

    [Fact]
    public void FullReadingRecordsEveryPartOfTheViewWithoutErrors()
    {
        var model = Host.Sample();
        var (result, dialogs) = Host.Run(new LeituraCompletaCommand(), model);

        Assert.Equal(Result.Succeeded, result);
        using var json = JsonDocument.Parse(File.ReadAllText(WrittenFile(dialogs)));
        var root = json.RootElement;
        // An empty erros array means no part of the view failed to read.
        Assert.Equal(0, root.GetProperty("erros").GetArrayLength());
        var resumo = root.GetProperty("resumo");
        Assert.Equal(5, resumo.GetProperty("paredesRetas").GetInt32());
        Assert.Equal(2, resumo.GetProperty("aberturas").GetInt32());
        Assert.Equal(1, resumo.GetProperty("cotasDoPlugin").GetInt32());
        var door = root.GetProperty("aberturas").EnumerateArray().Single(a => a.GetProperty("categoria").GetString() == "Doors");
        Assert.Equal(900, door.GetProperty("larguraMm").GetDouble(), 1);
        Assert.Equal(model["W4"].Id.Value, door.GetProperty("hospedeira").GetInt64());
        Assert.Equal(22.27, root.GetProperty("ambientes")[0].GetProperty("areaM2").GetDouble(), 2);
    }

    [Fact]
    public void WithoutADocumentEachCommandSaysSo()
    {
        // With no model, Host.Run leaves ActiveUIDocument unset, and both commands must answer
        // that with Failed.
        Assert.Equal(Result.Failed, Host.Run(new ExportGeometryCommand(), null).result);
        var (result, dialogs) = Host.Run(new LeituraCompletaCommand(), null);
        Assert.Equal(Result.Failed, result);
        // The full reading shows exactly one dialog, and it carries the message.
        Assert.Contains("Nenhum documento aberto.", dialogs.Single());
    }

    [Fact]
    public void ExteriorDetectorKeepsInteriorAndLoneWallsOut()
    {
        var model = Host.Sample();
        var walls = new[] { "W1", "W2", "W3", "W4", "W5" }.Select(k => (Wall)model[k]).ToList();

        var exterior = WallExteriorDetector.FindExterior(walls);

        // Both sides are sorted by id, so only which walls are exterior is compared.
        Assert.Equal(new[] { "W1", "W2", "W3", "W4" }.Select(k => model[k].Id).OrderBy(i => i.Value), exterior.OrderBy(i => i.Value));
        Assert.Empty(WallExteriorDetector.FindExterior(new List<Wall> { (Wall)model["W5"], (Wall)model["W2"] }));
    }
}
