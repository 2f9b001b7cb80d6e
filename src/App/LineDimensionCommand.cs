using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AutoDimension.Core;
using AutoDimension.Geometry;
using AutoDimension.Rules;

namespace AutoDimension.App;

/// <summary>
/// Traçar cota, em dois cliques. O primeiro arma: reaproveita o conjunto do botão Fachada (ou
/// pede um), realça as paredes internas dele, abre a ferramenta de linha de detalhe do Revit e
/// põe o botão em "Concluir". O segundo converte cada traço feito desde então numa cadeia de cotas
/// medindo as paredes do conjunto que ele atravessa, apaga os traços e desarma o botão.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class LineDimensionCommand : IExternalCommand
{
    private const string Titulo = "Brabevo AutoDimension";
    private static bool _armado;
    private static bool _avisoSuprimido;
    private static HashSet<ElementId> _linhasAntes = new HashSet<ElementId>();
    private static List<ElementId> _conjunto = new List<ElementId>();

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uiapp = commandData.Application;
        var uidoc = uiapp.ActiveUIDocument;
        if (uidoc?.Document == null) { message = Strings.Get("error.noWallsFound"); return Result.Failed; }
        if (!LicenseGate.Liberado()) return Result.Cancelled;
        var doc = uidoc.Document;
        var view = doc.ActiveView;

        if (_armado)
        {
            Concluir(doc, view, _conjunto.Select(doc.GetElement).OfType<Wall>().ToList(), TracosDesdeQueArmou(doc, view));
            _armado = false;
            AutoDimensionApplication.EstadoDoBotaoLinha(false);
            return Result.Succeeded;
        }

        var paredes = FacadeWallsCommand.UltimoConjunto.Select(doc.GetElement).OfType<Wall>().ToList();
        if (paredes.Count == 0) paredes = AutoDimensionCommand.EscolherParedes(uidoc, Strings.Get("pickPrompt.lineWalls"));
        if (paredes == null || !Armar(uiapp, paredes)) return Result.Cancelled;
        AutoDimensionApplication.EstadoDoBotaoLinha(true);
        return Result.Succeeded;
    }

    /// <summary>
    /// O primeiro clique: realça as internas do conjunto, guarda os traços que já existem e abre a
    /// ferramenta de linha de detalhe. Sem parede interna, avisa e não arma.
    /// </summary>
    internal static bool Armar(UIApplication uiapp, List<Wall> paredes)
    {
        var uidoc = uiapp.ActiveUIDocument;
        var doc = uidoc.Document;
        var externas = WallExteriorDetector.FindExterior(paredes);
        var internas = paredes.Where(w => !externas.Contains(w.Id)).Select(w => w.Id).ToList();
        if (internas.Count == 0)
        {
            TaskDialog.Show(Titulo, Strings.Get("msg.line.noInterior"));
            return false;
        }

        uidoc.Selection.SetElementIds(internas);
        _conjunto = paredes.Select(w => w.Id).ToList();
        _linhasAntes = new HashSet<ElementId>(LinhasDaVista(doc, doc.ActiveView).Select(l => l.Id));
        uiapp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.DetailLine));
        if (!_avisoSuprimido)
        {
            var aviso = new TaskDialog(Titulo)
            {
                MainContent = Strings.Get("msg.line.armed"),
                VerificationText = Strings.Get("msg.line.dontShowAgain"),
            };
            aviso.Show();
            _avisoSuprimido = aviso.WasVerificationChecked();
        }
        _armado = true;
        return true;
    }

    private static List<DetailLine> LinhasDaVista(Document doc, View view) =>
        new FilteredElementCollector(doc, view.Id).OfClass(typeof(CurveElement)).OfType<DetailLine>().ToList();

    /// <summary>Se o traço corre ao longo da parede reta, dentro da espessura dela mais 1 pé.</summary>
    private static bool PercorreAParede(Line linha, Wall parede)
    {
        if (parede.Location is not LocationCurve { Curve: Line eixo }) return false;
        var afastamento = linha.Origin - eixo.Origin;
        var normal = new XYZ(-eixo.Direction.Y, eixo.Direction.X, 0);
        return Math.Abs(eixo.Direction.DotProduct(linha.Direction)) > 0.99
            && Math.Abs(afastamento.DotProduct(normal)) <= WallMetrics.HalfWidth(parede) + 1.0;
    }

    /// <summary>As linhas de detalhe traçadas na vista desde que o botão armou.</summary>
    internal static List<DetailLine> TracosDesdeQueArmou(Document doc, View view) =>
        LinhasDaVista(doc, view).Where(l => !_linhasAntes.Contains(l.Id)).ToList();

    /// <summary>
    /// O segundo clique: cada traço vira uma cadeia de cotas; os traços são apagados e o
    /// resultado é mostrado. Devolve quantas cadeias foram criadas.
    /// </summary>
    internal static int Concluir(Document doc, View view, IList<Wall> conjunto, IList<DetailLine> tracos)
    {
        if (tracos.Count == 0)
        {
            TaskDialog.Show(Titulo, Strings.Get("msg.line.nothingDrawn"));
            return 0;
        }
        int criadas = 0;
        var desenhadas = new MedidasDesenhadas();
        var ids = new HashSet<ElementId>(conjunto.Select(w => w.Id));
        using (var t = new Transaction(doc, "Auto Dimension - Linha"))
        {
            t.Start();
            foreach (var traco in tracos)
            {
                if (traco.GeometryCurve is Line linha && CotarTraco(doc, view, linha, conjunto, ids, desenhadas) != null)
                    criadas++;
            }
            doc.Delete(tracos.Select(l => l.Id).ToList());
            t.Commit();
        }
        TaskDialog.Show(Titulo, Strings.Get("msg.line.done", criadas, tracos.Count, conjunto.Count));
        return criadas;
    }

    /// <summary>
    /// Uma cadeia ao longo do traço: as faces de cada parede do conjunto que ele atravessa (as
    /// curvas pelas arestas do cruzamento), na ordem do traço. Null quando não há o que medir ou
    /// quando um traço anterior já mediu os mesmos pontos.
    /// </summary>
    private static Dimension CotarTraco(Document doc, View view, Line linha, IList<Wall> conjunto, HashSet<ElementId> ids, MedidasDesenhadas desenhadas)
    {
        var direcao = linha.Direction;
        var excluir = new HashSet<ElementId>(new FilteredElementCollector(doc, view.Id).OfClass(typeof(Wall)).ToElementIds().Where(id => !ids.Contains(id)));
        var candidatas = WallIntersectionFinder.CollectCandidateWalls(doc, view, linha, 1.0, excluir);
        var pontos = new List<PointCandidate>();
        foreach (var curva in candidatas.Where(ArcDimensionService.IsArcWall))
            pontos.AddRange(WallGeometryService.GetCurvedWallCrossing(curva, linha, direcao, $"linha x parede Id {curva.Id}"));
        var cruzamentos = WallIntersectionFinder.FindIntersectionPoints(linha, 0, candidatas.Where(w => !ArcDimensionService.IsArcWall(w)), out var paredeDoPonto);
        foreach (var p in cruzamentos)
            pontos.AddRange(WallGeometryService.GetWallCandidatesAtPoint(doc, view, paredeDoPonto[p], p, direcao,
                WallReferenceMode.WallFaces, $"linha x parede Id {paredeDoPonto[p].Id}"));
        // As preferências decidem o resto: eixos que o traço cruza e aberturas das paredes que
        // ele percorre.
        if (BrabevoPreferencias.Eixos) pontos.AddRange(new GridRule().Collect(doc, view, linha));
        if (BrabevoPreferencias.Aberturas)
            foreach (var parede in conjunto.Where(w => PercorreAParede(linha, w)))
                pontos.AddRange(new OpeningRule().Collect(new DimensionContext(doc, view, parede, new DimensionSettings()))
                    .Where(c => (c.Point - linha.Origin).DotProduct(direcao) is var t && t >= 0 && t <= linha.Length));

        var ordenados = pontos
            .GroupBy(c => c.GeometryReference.ConvertToStableRepresentation(doc))
            .Select(g => g.First())
            .OrderBy(c => (c.Point - linha.Origin).DotProduct(direcao))
            .ToList();
        if (ordenados.Count < 2 || desenhadas.JaCoberta(direcao, ordenados.Select(c => c.Point))) return null;

        var refs = new ReferenceArray();
        foreach (var c in ordenados) refs.Append(c.GeometryReference);
        try
        {
            var cota = doc.Create.NewDimension(view, linha, refs);
            DimensionOwnership.Mark(cota);
            desenhadas.Registrar(direcao, ordenados.Select(c => c.Point));
            return cota;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { return null; }
    }
}
