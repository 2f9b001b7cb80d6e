using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AutoDimension.Core;
using AutoDimension.Geometry;

namespace AutoDimension.App;

/// <summary>
/// Cotar fachada: o usuário escolhe um conjunto de paredes; as externas viram cadeias de cota
/// por fachada, com o que as preferências pedem (interseções, aberturas, eixos); as internas não
/// são cotadas, só entram no agrupamento, junto com os ambientes da vista. O conjunto fica
/// guardado para o botão da linha.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class FacadeWallsCommand : IExternalCommand
{
    private const string Titulo = "Brabevo AutoDimension";

    /// <summary>O último conjunto escolhido nesta sessão, reaproveitado pelo botão da linha.</summary>
    internal static List<ElementId> UltimoConjunto { get; private set; } = new List<ElementId>();

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uidoc = commandData.Application.ActiveUIDocument;
        if (uidoc?.Document == null) { message = Strings.Get("error.noWallsFound"); return Result.Failed; }
        if (!LicenseGate.Liberado()) return Result.Cancelled;

        var paredes = AutoDimensionCommand.EscolherParedes(uidoc, Strings.Get("pickPrompt.facadeWalls"));
        if (paredes == null) return Result.Cancelled;
        return CotarFachada(uidoc.Document, uidoc.Document.ActiveView, paredes) == null ? Result.Failed : Result.Succeeded;
    }

    /// <summary>
    /// O trabalho depois da escolha: separa externas e internas, cota as fachadas e mostra o
    /// resultado. Devolve null (e avisa) quando não há parede externa.
    /// </summary>
    internal static BatchDimensionResult CotarFachada(Document doc, View view, List<Wall> paredes)
    {
        UltimoConjunto = paredes.Select(w => w.Id).ToList();
        var externas = WallExteriorDetector.FindExterior(paredes);
        var paredesExternas = paredes.Where(w => externas.Contains(w.Id)).ToList();
        var internas = paredes.Where(w => !externas.Contains(w.Id)).ToList();
        if (paredesExternas.Count == 0)
        {
            TaskDialog.Show(Titulo, Strings.Get("msg.facade.noExterior"));
            return null;
        }

        var settings = new DimensionSettings
        {
            IncludeWallIntersections = BrabevoPreferencias.Intersecoes,
            IncludeOpenings = BrabevoPreferencias.Aberturas,
            IncludeGrids = BrabevoPreferencias.Eixos,
        };
        var resultado = new DimensionEngine(doc, view, settings, AutoDimensionCommand.Regras(settings))
            .CreateFacadeDimensions(paredesExternas, internas, RoomBoundaryIndex.Build(doc, view));
        TaskDialog.Show(Titulo, Strings.Get("msg.facade.done", resultado.Created, paredesExternas.Count, internas.Count));
        return resultado;
    }
}
