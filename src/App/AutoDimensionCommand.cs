/*
 * Runs the plan-dimensioning flow. It passes the license gate, shows a backup notice once per
 * session, then loops on the settings window, whose live count calls ContarParedes, until the user
 * confirms. ParedesDoEscopo gathers and filters the scope's walls. Cotar sends straight walls to
 * DimensionEngine, either per wall or as facade chains plus interior walls, and merges arc and
 * angular results through BatchDimensionResult.Combine. MostrarResumo shows the totals and can
 * copy the plain-text report. Static fields keep the last settings and scope, so the window
 * reopens with them during the session.
 */
using System.Globalization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AutoDimension.Core;
using AutoDimension.Geometry;
using AutoDimension.Rules;
using AutoDimension.UI;

namespace AutoDimension.App;

/// <summary>
/// Cotar planta: a licença primeiro; o aviso de backup uma vez por sessão; a tela de
/// configuração (com a contagem ao vivo, a escolha de paredes e a troca de idioma); depois a
/// cotagem das paredes do escopo e o resumo.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class AutoDimensionCommand : IExternalCommand
{
    private const string Titulo = "Brabevo AutoDimension";
    /// <summary>
    /// Static, so it lives for the whole session of the loaded add-in rather than for one run.
    /// </summary>
    private static bool _avisoDeBackupMostrado;
    // As últimas escolhas da sessão reabrem a tela.
    private static DimensionSettings _ultimas = new DimensionSettings();
    private static ScopeOptions _ultimoEscopo = new ScopeOptions();

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uidoc = commandData.Application.ActiveUIDocument;
        // The no-walls message is reused when no document is open.
        if (uidoc?.Document == null) { message = Strings.Get("error.noWallsFound"); return Result.Failed; }
        // A denied license ends as Cancelled rather than Failed; LicenseGate has already shown its
        // own window.
        if (!LicenseGate.Liberado()) return Result.Cancelled;

        var doc = uidoc.Document;
        var view = doc.ActiveView;
        AvisarBackup();

        // The list of dimension types is built once and handed to every reopened window.
        var tipos = TiposDeCotaLinear(doc);
        // The current selection seeds the Selection scope; elements that are not walls are
        // dropped.
        List<Wall> selecionadas = uidoc.Selection.GetElementIds().Select(doc.GetElement).OfType<Wall>().ToList();
        var settings = _ultimas;
        var escopo = _ultimoEscopo;
        // Each pass builds a fresh window from the latest settings and scope. Only a confirmed
        // window (ok) leaves the loop; a plain cancel returns.
        while (true)
        {
            var janela = new DimensionSettingsWindow(settings, escopo, tipos,
                (opcoes, politica) => ContarParedes(doc, view, selecionadas, opcoes, politica));
            bool ok = janela.ShowDialog() == true;
            // Escolher paredes e trocar de idioma fecham a tela para reabri-la com o que foi preenchido.
            if (!ok && !janela.PickRequested && !janela.LanguageChanged) return Result.Cancelled;
            settings = janela.Settings;
            escopo = janela.ScopeOptions;
            if (janela.PickRequested)
                selecionadas = EscolherParedes(uidoc, Strings.Get("pickPrompt.walls")) ?? selecionadas;
            if (ok) break;
        }
        // These are saved only after confirmation, so a cancelled run leaves the previous choices
        // in place.
        _ultimas = settings;
        _ultimoEscopo = escopo;

        // AlwaysAdd is passed here so already-dimensioned walls are not removed yet. Cotar applies
        // SkipIfDimensioned itself and counts those walls for the summary.
        var paredes = ParedesDoEscopo(doc, view, selecionadas, escopo, ExistingDimensionPolicy.AlwaysAdd, out _, out _);
        // When nothing survives the filters, SemParedeDiagnostico explains why and the run ends as
        // Failed.
        if (paredes.Count == 0)
        {
            TaskDialog.Show(Titulo, SemParedeDiagnostico.Explicar(doc, view));
            return Result.Failed;
        }
        var resultado = Cotar(doc, view, settings, paredes);
        MostrarResumo(resultado, settings, RotuloDoEscopo(escopo));
        return Result.Succeeded;
    }

    private static void AvisarBackup()
    {
        if (_avisoDeBackupMostrado) return;
        // The flag is set before the dialog opens, so the notice is not repeated even if showing
        // it throws.
        _avisoDeBackupMostrado = true;
        string instalacao = DiagnosticoDeInstalacao.Verificar();
        new TaskDialog(Titulo)
        {
            MainInstruction = Strings.Get("backup.mainInstruction"),
            MainContent = Strings.Get("backup.mainContent") + (instalacao == null ? "" : "\n\n" + instalacao),
        }.Show();
    }

    /// <summary>
    /// Only linear-style dimension types are offered, each carrying its id, name and style text.
    /// </summary>
    private static List<DimensionTypeOption> TiposDeCotaLinear(Document doc) =>
        new FilteredElementCollector(doc).OfClass(typeof(DimensionType)).Cast<DimensionType>()
            .Where(t => t.StyleType == DimensionStyleType.Linear)
            .Select(t => new DimensionTypeOption(t.Id, t.Name, t.StyleType.ToString()))
            .ToList();

    /// <summary>As paredes que o usuário escolhe; null se ele cancelar.</summary>
    internal static List<Wall> EscolherParedes(UIDocument uidoc, string prompt)
    {
        try
        {
            // WallSelectionFilter limits what can be picked. Pressing Esc throws
            // OperationCanceledException, which becomes null so callers can tell a cancel from an
            // empty pick.
            return uidoc.Selection.PickObjects(ObjectType.Element, new WallSelectionFilter(), prompt)
                .Select(r => uidoc.Document.GetElement(r)).OfType<Wall>().ToList();
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return null; }
    }

    /// <summary>A contagem ao vivo da tela: paredes do escopo, as que passam nos filtros e o diagnóstico.</summary>
    internal static WallCountInfo ContarParedes(Document doc, View view, IList<Wall> selecionadas,
        ScopeOptions escopo, ExistingDimensionPolicy politica)
    {
        var paredes = ParedesDoEscopo(doc, view, selecionadas, escopo, politica, out int noEscopo, out string diagnostico);
        // InScope counts the walls before any filter and AfterFilters counts the walls after all
        // of them, so the window can show both.
        return new WallCountInfo { InScope = noEscopo, AfterFilters = paredes.Count, Diagnostic = diagnostico };
    }

    /// <summary>
    /// As paredes do escopo (vista ativa, nível da vista ou seleção) que passam nos filtros: função
    /// dimensionável, comprimento mínimo, construção principal, externas/internas e, com
    /// <see cref="ExistingDimensionPolicy.SkipIfDimensioned"/>, sem cota do plugin.
    /// </summary>
    internal static List<Wall> ParedesDoEscopo(Document doc, View view, IList<Wall> selecionadas, ScopeOptions escopo,
        ExistingDimensionPolicy politica, out int noEscopo, out string diagnostico)
    {
        List<Wall> paredes;
        // Selection uses the caller's list unchanged. Level collects every wall in the document
        // that falls inside the view's vertical band. Any other scope takes the walls collected
        // for the active view.
        switch (escopo.Scope)
        {
            case WallScope.Selection:
                paredes = selecionadas.ToList();
                diagnostico = Strings.Get("diagnostic.manualSelection");
                break;
            case WallScope.Level:
                var faixa = WallLevelScope.GetLevelBand(view, doc);
                paredes = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>()
                    .Where(w => WallLevelScope.IsInBand(w, doc, faixa)).ToList();
                // An unbounded band gets its own text; otherwise both band limits are formatted by
                // Cota.
                diagnostico = faixa.IsUnbounded ? Strings.Get("levelBand.unbounded")
                    : Strings.Get("levelBand.range", Cota(faixa.Bottom), Cota(faixa.Top));
                break;
            default:
                paredes = new FilteredElementCollector(doc, view.Id).OfClass(typeof(Wall)).Cast<Wall>().ToList();
                // Null here still works with the += below, because C# concatenation treats null as
                // empty.
                diagnostico = null;
                break;
        }
        // This is counted before the filters, so it is the "in scope" figure shown by the live
        // count.
        noEscopo = paredes.Count;

        paredes = paredes.Where(WallPurpose.IsDimensionable)
            .Where(w => w.Location is LocationCurve lc && lc.Curve.Length * 304.8 >= escopo.MinLengthMm)
            .ToList();
        // The main-block reduction is never applied to a manual selection.
        if (escopo.MainBlockOnly && escopo.Scope != WallScope.Selection)
            paredes = WallRunFinder.BlocoPrincipal(paredes);
        if (escopo.Filter != WallFilter.All)
        {
            var externas = WallExteriorDetector.FindExterior(paredes);
            diagnostico += Strings.Get("diagnostic.classification", externas.Count, paredes.Count - externas.Count);
            // A wall is kept when being exterior matches an Exterior filter. With Exterior, only
            // exterior walls stay; with Interior, only the rest stay.
            paredes = paredes.Where(w => externas.Contains(w.Id) == (escopo.Filter == WallFilter.Exterior)).ToList();
        }
        if (politica == ExistingDimensionPolicy.SkipIfDimensioned)
        {
            var cotadas = ParedesComCotaDoPlugin(doc, view);
            paredes = paredes.Where(w => !cotadas.Contains(w.Id)).ToList();
        }
        return paredes;
    }

    private static string Cota(double pes) =>
        Math.Abs(pes) > 1e9 ? Strings.Get("levelBand.unlimited") : (pes * 304.8).ToString("0", CultureInfo.CurrentCulture) + " mm";

    /// <summary>Paredes que já têm, na vista, uma cota feita pelo plugin.</summary>
    private static HashSet<ElementId> ParedesComCotaDoPlugin(Document doc, View view) =>
        new HashSet<ElementId>(new FilteredElementCollector(doc, view.Id).OfClass(typeof(Dimension)).Cast<Dimension>()
            .Where(DimensionOwnership.IsOurs)
            .SelectMany(d => d.References.Cast<Reference>().Select(r => r.ElementId)));

    /// <summary>
    /// A cotagem: as regras que as configurações escolhem; por parede, ou por fachada (externas
    /// em cadeia, internas uma cota cada); paredes em arco e ângulos pelos seus serviços.
    /// </summary>
    internal static BatchDimensionResult Cotar(Document doc, View view, DimensionSettings settings, IList<Wall> paredes)
    {
        int ignoradas = 0;
        if (settings.ExistingDimensions == ExistingDimensionPolicy.SkipIfDimensioned)
        {
            var cotadas = ParedesComCotaDoPlugin(doc, view);
            // The count is taken before filtering and added to the result at the end, so the
            // summary reports skipped walls.
            ignoradas = paredes.Count(w => cotadas.Contains(w.Id));
            paredes = paredes.Where(w => !cotadas.Contains(w.Id)).ToList();
        }
        var regras = Regras(settings);
        // Arc walls are left out of the straight-wall passes only; the arc and angular services
        // below receive the full list.
        var retas = paredes.Where(w => !ArcDimensionService.IsArcWall(w)).ToList();
        BatchDimensionResult resultado;
        if (settings.ConsolidateByFacade)
        {
            var externas = WallExteriorDetector.FindExterior(retas);
            var paredesExternas = retas.Where(w => externas.Contains(w.Id)).ToList();
            var internas = retas.Where(w => !externas.Contains(w.Id)).ToList();
            // Replace runs once, in the facade pass, for every wall of the run: the interior pass
            // must not delete the facade chains that cross its walls.
            resultado = new DimensionEngine(doc, view, settings, regras) { ReplaceWalls = retas }.CreateFacadeDimensions(paredesExternas);
            // Copies of the settings are used for interior walls, with AlwaysAdd forced, so the
            // Replace and Skip policies are not applied a second time in this pass.
            var interiores = settings.ForInteriorWalls();
            interiores.ExistingDimensions = ExistingDimensionPolicy.AlwaysAdd;
            // The interior engine runs only when there are interior walls.
            if (internas.Count > 0)
                resultado = BatchDimensionResult.Combine(resultado,
                    new DimensionEngine(doc, view, interiores, regras).CreateDimensionsForWalls(internas));
        }
        else
        {
            resultado = new DimensionEngine(doc, view, settings, regras).CreateDimensionsForWalls(retas);
        }
        resultado = BatchDimensionResult.Combine(resultado, new ArcDimensionService(doc, view, settings).Create(paredes));
        resultado = BatchDimensionResult.Combine(resultado, new AngularDimensionService(doc, view, settings).Create(paredes));
        // This is added after every Combine, so this method's own skips are counted once in the
        // final result.
        resultado.SkippedAlreadyDimensioned += ignoradas;
        return resultado;
    }

    /// <summary>As regras que as configurações escolhem: os extremos sempre.</summary>
    internal static List<IDimensionRule> Regras(DimensionSettings settings)
    {
        // EndPointRule is always first, and the optional rules follow in a fixed order set by the
        // settings flags.
        var regras = new List<IDimensionRule> { new EndPointRule() };
        if (settings.IncludeWallIntersections) regras.Add(new IntersectionRule());
        if (settings.IncludeOpenings) regras.Add(new OpeningRule());
        if (settings.IncludeGrids) regras.Add(new GridRule());
        if (settings.IncludeColumns) regras.Add(new ColumnRule());
        return regras;
    }

    private static string RotuloDoEscopo(ScopeOptions escopo) =>
        Strings.Get(escopo.Scope == WallScope.Selection ? "scope.selection" : escopo.Scope == WallScope.Level ? "scope.level" : "scope.activeView")
        + (escopo.Filter == WallFilter.Exterior ? Strings.Get("filter.exteriorSuffix")
            : escopo.Filter == WallFilter.Interior ? Strings.Get("filter.interiorSuffix") : "");

    private static string Plural(string chave, int n) =>
        n == 1 ? Strings.Get(chave + ".one") : Strings.Get(chave + ".many", n);

    /// <summary>O resumo da execução, com o link que copia o relatório.</summary>
    internal static void MostrarResumo(BatchDimensionResult r, DimensionSettings settings, string escopo)
    {
        var texto = Strings.Get("summary.scope", escopo);
        if (r.Runs > 0) texto += Plural("summary.runs", r.Runs);
        // The deleted line appears only under the Replace policy, and zero has its own wording.
        if (settings.ExistingDimensions == ExistingDimensionPolicy.Replace)
            texto += r.Deleted == 0 ? Strings.Get("summary.deleted.zero") : Plural("summary.deleted", r.Deleted);
        if (r.SkippedAlreadyDimensioned > 0) texto += Plural("summary.skipped", r.SkippedAlreadyDimensioned);
        if (r.PartialCount > 0) texto += Plural("summary.partial", r.PartialCount);
        if (r.Failures.Count > 0) texto += Strings.Get("summary.failuresNote", r.Failures.Count);
        if (!string.IsNullOrEmpty(r.ModeSummary)) texto += "\n\n" + Strings.Get("summary.modesUsed") + r.ModeSummary;
        if (!string.IsNullOrEmpty(r.ReplaceReport)) texto += "\n" + Strings.Get("summary.replacement") + r.ReplaceReport;

        // At most ten failures are listed. With 14 failures, ten lines appear plus an overflow
        // line reporting 4 more.
        var falhas = r.Failures.Take(10).ToList();
        if (r.Failures.Count > falhas.Count) falhas.Add(Strings.Get("summary.failuresOverflow", r.Failures.Count - falhas.Count));
        var dialogo = new TaskDialog(Titulo)
        {
            MainInstruction = Strings.Get("summary.mainInstruction", r.Created, r.Total),
            MainContent = texto,
            ExpandedContent = falhas.Count > 0 ? string.Join("\n", falhas) : null,
            CommonButtons = TaskDialogCommonButtons.Close,
            DefaultButton = TaskDialogResult.Close,
        };
        dialogo.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Strings.Get("summary.copyButton.label"), Strings.Get("summary.copyButton.description"));
        // The report is built and copied only when the copy link is chosen.
        if (dialogo.Show() == TaskDialogResult.CommandLink1) CopiarRelatorio(Relatorio(r, settings, escopo));
    }

    private static void CopiarRelatorio(string texto)
    {
        // Any clipboard exception is discarded, so a failed copy shows nothing.
        try { System.Windows.Clipboard.SetText(texto); }
        catch (Exception) { }
    }

    /// <summary>O relatório completo, em texto puro, para colar num e-mail de suporte.</summary>
    internal static string Relatorio(BatchDimensionResult r, DimensionSettings settings, string escopo)
    {
        // The date uses the invariant culture and a fixed pattern, and the plugin version comes
        // from this assembly's name.
        var linhas = new List<string>
        {
            Strings.Get("report.header"),
            Strings.Get("report.pluginVersion") + typeof(AutoDimensionCommand).Assembly.GetName().Version,
            Strings.Get("report.date") + DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            Strings.Get("report.mode") + Strings.Get(settings.ConsolidateByFacade ? "report.mode.facade" : "report.mode.perWall"),
            Strings.Get("report.scope") + escopo,
            Strings.Get("report.created", r.Created, r.Total),
            Strings.Get("report.facades", r.Runs),
            Strings.Get("report.replaced", r.Deleted),
            Strings.Get("report.skipped", r.SkippedAlreadyDimensioned),
            Strings.Get("report.partial", r.PartialCount),
            Strings.Get("report.modesUsed", r.ModeSummary ?? ""),
            Strings.Get("report.replacement", r.ReplaceReport ?? ""),
            Strings.Get("report.failuresHeader", r.Failures.Count),
        };
        // Every failure is listed here, not only the first ten, followed by the engine's
        // diagnostics.
        linhas.AddRange(r.Failures);
        linhas.AddRange(r.Diagnostics);
        return string.Join(Environment.NewLine, linhas);
    }
}
