using Autodesk.Revit.DB;
using AutoDimension.Geometry;
using AutoDimension.Rules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoDimension.Core;

/// <summary>
/// Motor de cotagem. Cria cotas lineares ao longo das paredes, usando os
/// pontos gerados pelo conjunto ativo de regras. Quando o Revit recusa as
/// referências, troca o modo de referência e tenta de novo.
/// </summary>
public class DimensionEngine
{
    private readonly Document _doc;
    private readonly View _activeView;
    private readonly DimensionSettings _settings;
    private readonly List<IDimensionRule> _rules;
    private XYZ _offsetAnchor;  // referência para descobrir o lado interno/externo
    private int _partialCount;

    public const string OwnershipTag = "Brabevo AutoDimension";

    /// <summary>Paredes cujas cotas antigas o Replace apaga; null apaga as das paredes cotadas.</summary>
    public IEnumerable<Wall> ReplaceWalls { get; set; }

    private void RecordUsage(string modeLabel, bool partial)
    {
        // A missing key leaves count at 0, so the first use of a mode stores 1.
        _modeUsage.TryGetValue(modeLabel, out int count);
        _modeUsage[modeLabel] = count + 1;
        if (partial) _partialCount++;
    }

    private void ResetUsage()
    {
        _modeUsage.Clear();
        _partialCount = 0;
    }

    private void ApplyUsageTo(BatchDimensionResult result)
    {
        result.PartialCount = _partialCount;
        // Modes are listed with the most used first. A null summary means nothing was recorded.
        result.ModeSummary = _modeUsage.Count == 0
            ? null
            : string.Join(", ", _modeUsage
                .OrderByDescending(p => p.Value)
                .Select(p => $"{p.Key}: {p.Value}"));
    }

    private readonly Dictionary<string, int> _modeUsage = new Dictionary<string, int>();

    public DimensionEngine(Document doc, View activeView, DimensionSettings settings, IEnumerable<IDimensionRule> rules)
    {
        _doc = doc;
        _activeView = activeView;
        _settings = settings;
        _rules = rules.ToList();
    }

    public BatchDimensionResult CreateDimensionsForWalls(IEnumerable<Wall> walls)
    {
        var result = new BatchDimensionResult();
        var pending = new List<(Wall Wall, Dimension Dim, string Points)>();
        var wallList = walls.ToList();
        // The anchor must be computed before any BuildDimension call, because OffsetDimensionLine
        // reads it to pick the side. If no wall has a location curve, the anchor is null and the
        // normal keeps its default side.
        _offsetAnchor = ComputeCenter(wallList);
        // The counters belong to this batch only. Without this reset, totals from an earlier call
        // on the same engine would leak into the summary.
        ResetUsage();

        using (var t = new Transaction(_doc, "Auto Dimension - Paredes"))
        {
            t.Start();

            // Old dimensions are deleted inside the same transaction as the new ones, so a
            // rollback restores them too. The deletion also runs before the new dimensions are
            // built, so newly created ones cannot be matched and deleted.
            if (_settings.ExistingDimensions == ExistingDimensionPolicy.Replace)
            {
                result.Deleted += DeletePreviousDimensions((ReplaceWalls ?? wallList).ToList(), out var replaceReport);
                result.ReplaceReport = replaceReport;
            }

            // Monta as cotas de todas as paredes; a verificação de cada uma
            // vem depois do Regenerate.
            foreach (var wall in wallList)
            {
                try
                {
                    var dimension = BuildDimension(wall, out var pointsUsed);
                    pending.Add((wall, dimension, pointsUsed));
                }
                catch (Exception ex)
                {
                    result.Failures.Add(Strings.Get("failure.wallSimple", wall.Id, ex.Message));
                }
            }

            // Regenera ANTES de medir: sem isto as cotas novas ainda não têm
            // o valor calculado pelo Revit.
            _doc.Regenerate();

            // A dimension that the host created but then left without a value or with a zero value
            // is reported as a failure. It is not removed, and it still stays in the committed
            // transaction.
            foreach (var (wall, dimension, pointsUsed) in pending)
            {
                string problem = DescribeDimensionProblem(dimension);
                if (problem == null)
                {
                    result.Created++;
                }
                else
                {
                    result.Failures.Add(Strings.Get("failure.wallProblem",
                        wall.Id, problem, pointsUsed ?? Strings.Get("fallback.none")));
                }
            }

            t.Commit();
        }

        ApplyUsageTo(result);
        return result;
    }

    /// <summary>
    /// Cria a cota de uma única parede, numa transação própria.
    /// </summary>
    public Dimension CreateDimensionForWall(Wall referenceWall)
    {
        using (var t = new Transaction(_doc, "Auto Dimension - Parede"))
        {
            t.Start();
            // This path does not reset the usage counters and does not set the offset anchor, so
            // the side follows whatever anchor the last batch left behind.
            var d = BuildDimension(referenceWall);
            t.Commit();
            return d;
        }
    }

    private Dimension BuildDimension(Wall referenceWall)
    {
        return BuildDimension(referenceWall, out _);
    }

    /// <summary>
    /// Monta a cota de uma parede e informa também quais pontos acabaram nela,
    /// para o relatório descrever, parede a parede, o que foi medido de fato.
    /// </summary>
    private Dimension BuildDimension(Wall referenceWall, out string pointsUsed)
    {
        // A reta AQUI é o eixo da parede — usada só para ORDENAR os pontos ao
        // longo da parede. A linha da cota é deslocada separadamente, depois
        // que os pontos ficam prontos (ver OffsetDimensionLine).
        var axis = WallGeometryService.GetAxisLine(referenceWall);

        var attempts = new List<string>();
        Dimension best = null;
        int bestAccepted = 0;
        string bestPointsUsed = null;
        string bestMode = null;

        foreach (var mode in ModesToTry())
        {
            var ruleErrors = new List<string>();
            var rawPoints = CollectRawPoints(referenceWall, mode, _rules, ruleErrors);
            if (rawPoints.Count < 2)
            {
                attempts.Add($"[{ModeLabel(mode)}] menos de 2 pontos coletados. " +
                             DescribeDiagnostics(rawPoints, ruleErrors));
                continue;
            }

            var points = OrderAndMerge(axis, rawPoints, out var discarded);
            if (points.Count < 2)
            {
                attempts.Add($"[{ModeLabel(mode)}] {rawPoints.Count} pontos viraram {points.Count} na limpeza. " +
                             $"Descartados: {discarded} {DescribeDiagnostics(rawPoints, ruleErrors)}");
                continue;
            }

            var dimensionLine = OffsetDimensionLine(axis, referenceWall);
            var candidate = TryCreateDimension(points, dimensionLine, ModeLabel(mode), attempts, out int accepted);
            string usedSummary = $"[{ModeLabel(mode)}] " + string.Join("; ",
                points.Select(p => p.SourceDescription));

            // --- Chegou nos pontos esperados: melhor caso. Para de procurar. ---
            if (candidate != null && accepted >= points.Count)
            {
                if (best != null) _doc.Delete(best.Id);
                RecordUsage(ModeLabel(mode), partial: false);
                pointsUsed = usedSummary;
                return candidate;
            }

            // --- Guarda o melhor resultado PARCIAL visto até agora, mas NÃO
            //     aceita ele ainda: pode haver um modo que mede os pontos
            //     esperados. ---
            int prevBest = bestAccepted;
            // KeepBetterDimension either deletes the candidate or deletes the previous best, so at
            // most one partial dimension stays alive between modes.
            KeepBetterDimension(ref best, ref bestAccepted, ref bestPointsUsed,
                                candidate, accepted,
                                $"{usedSummary} (parcial: {accepted} de {points.Count})");
            // bestMode changes only when a strictly larger accepted count is seen, which keeps the
            // mode label matched with the dimension held in best.
            if (bestAccepted > prevBest) bestMode = ModeLabel(mode);
        }

        // Esgotou os modos sem chegar nos pontos esperados. Se sobrou algo
        // parcial, fica — e fica REGISTRADO como parcial, para o relatório
        // dizer isso em vez de fingir sucesso.
        if (best != null)
        {
            // Reaching this line means no mode was complete, so the usage entry carries the
            // "(parcial)" suffix and also increments the partial counter.
            RecordUsage(bestMode + " (parcial)", partial: true);
            pointsUsed = bestPointsUsed;
            return best;
        }

        pointsUsed = null;
        // Every mode failed, so the messages from all attempts are joined into the exception. The
        // batch caller turns that exception into a failure line for the wall.
        throw new InvalidOperationException(string.Join(" — ", attempts));
    }

    /// <summary>
    /// Medição em lote pensada para FACHADA. Reconstrói as fileiras de paredes
    /// (WallRunFinder) e, em cada uma, monta os níveis:
    ///
    ///   • O nível PAREDES — com as regras que não são de abertura.
    ///   • O nível ABERTURAS — só com as regras de abertura, quando houver.
    ///   • O nível TOTAL — só quando o nível paredes montou uma cadeia de mais
    ///     de dois pontos; liga o primeiro ponto ao último da fileira.
    /// </summary>
    public BatchDimensionResult CreateFacadeDimensions(IEnumerable<Wall> exteriorWalls)
        => CreateFacadeDimensions(exteriorWalls, null, null);

    /// <summary>
    /// As acima, com as paredes internas (<paramref name="contexto"/>) e os ambientes
    /// (<paramref name="rooms"/>) entrando só na formação das fileiras: não são cotados.
    /// </summary>
    public BatchDimensionResult CreateFacadeDimensions(IEnumerable<Wall> exteriorWalls, IList<Wall> contexto, RoomBoundaryIndex rooms)
    {
        var result = new BatchDimensionResult();
        var walls = exteriorWalls.ToList();
        ResetUsage();

        var runs = WallRunFinder.FindRuns(walls, contexto, rooms);
        result.Runs = runs.Count;

        // Regras de abertura medem o nível ABERTURAS; as demais, o nível PAREDES.
        var openingRules = _rules.OfType<OpeningRule>().Cast<IDimensionRule>().ToList();
        var wallTierRules = _rules.Where(r => !(r is OpeningRule)).ToList();

        // Recebe (rótulo, cota, pontos usados) para poder checar cada cota
        // DEPOIS do Regenerate, quando o valor já foi calculado.
        var built = new List<(string Label, Dimension Dim, string Points)>();

        using (var t = new Transaction(_doc, "Auto Dimension - Fachadas"))
        {
            t.Start();

            if (_settings.ExistingDimensions == ExistingDimensionPolicy.Replace)
            {
                result.Deleted += DeletePreviousDimensions((ReplaceWalls ?? walls).ToList(), out var replaceReport);
                result.ReplaceReport = replaceReport;
            }

            foreach (var run in runs)
            {
                string runLabel = DescribeRun(run);
                try
                {
                    BuildFacadeChain(run, wallTierRules, openingRules, runLabel, built);
                }
                catch (Exception ex)
                {
                    result.Failures.Add(Strings.Get("failure.runPrefix", runLabel, ex.Message));
                }
            }

            _doc.Regenerate();

            foreach (var (label, dim, pts) in built)
            {
                string problem = DescribeDimensionProblem(dim);
                if (problem == null)
                {
                    result.Created++;
                }
                else
                {
                    result.Failures.Add(Strings.Get("failure.labeledProblem",
                        label, problem, pts ?? Strings.Get("fallback.none")));
                }
            }

            t.Commit();
        }

        ApplyUsageTo(result);
        return result;
    }

    /// <summary>
    /// Monta a cadeia da fachada: nível paredes (wallTierRules) + nível
    /// aberturas (openingRules, se houver) + nível total (se o nível paredes
    /// gerou cadeia de mais de dois pontos). O nível aberturas fica no offset
    /// inicial; os seguintes sobem <see cref="DimensionSettings.TierSpacingFeet"/>
    /// cada um.
    /// </summary>
    private void BuildFacadeChain(WallRun run, List<IDimensionRule> wallTierRules,
        List<IDimensionRule> openingRules, string runLabel,
        List<(string Label, Dimension Dim, string Points)> built)
    {
        bool hasOpenings = openingRules.Count > 0;
        double openingsOffset = _settings.DimensionOffsetFeet;
        // When opening rules exist, the openings tier takes the base offset and the walls tier
        // moves out by one spacing. With an offset of 3 and a spacing of 2, openings sit at 3,
        // walls at 5 and the total at 7. Without openings, walls sit at 3 and the total at 5.
        double wallsOffset = hasOpenings ? _settings.DimensionOffsetFeet + _settings.TierSpacingFeet
                                         : _settings.DimensionOffsetFeet;
        double totalOffset = wallsOffset + _settings.TierSpacingFeet;

        // If this call throws, the exception propagates and the whole run is reported as failed,
        // unlike the openings tier below.
        Dimension wallsDim = BuildRunTier(run, wallTierRules, wallsOffset, "paredes",
            out var wallPoints, out var wallsPoints);
        built.Add((runLabel + " · nível paredes", wallsDim, wallsPoints));

        if (hasOpenings)
        {
            try
            {
                Dimension d = BuildRunTier(run, openingRules, openingsOffset, "aberturas",
                    out var pts, out var ptsDesc);
                // A tier built with fewer than 2 final points is not added to the list, so it is
                // never checked or counted. Its dimension, if one was created, is still left in
                // the model.
                if (pts.Count >= 2)
                    built.Add((runLabel + " · nível aberturas", d, ptsDesc));
            }
            catch (InvalidOperationException)
            {
                // O nível aberturas não achou pontos medíveis: fica de fora
                // sem marcar a fileira inteira como falha.
            }
        }

        // Nível total: liga o primeiro e o último ponto da cadeia do nível
        // paredes. Só faz sentido se houver algo marcado entre esses dois pontos.
        if (wallPoints.Count > 2)
        {
            // The total uses the first and last points already merged on the walls tier, so it
            // spans the same extent as that chain.
            var totalPts = new List<PointCandidate> { wallPoints.First(), wallPoints.Last() };
            var totalLine = OffsetRunLine(run, totalOffset);
            var totalAttempts = new List<string>();
            var totalDim = TryCreateDimension(totalPts, totalLine, "total", totalAttempts, out int totalAccepted);
            // A total that the host accepted with fewer than 2 references measures nothing, so it
            // is deleted.
            if (totalDim != null && totalAccepted < 2)
            {
                _doc.Delete(totalDim.Id);
                totalDim = null;
            }
            if (totalDim != null)
            {
                string totalSummary = "[total] " + string.Join("; ",
                    totalPts.Select(p => p.SourceDescription));
                built.Add((runLabel + " · nível total", totalDim, totalSummary));
            }
            else
            {
                // A cota total não saiu: entra no relatório com as tentativas.
                built.Add((runLabel + " · nível total", null,
                    string.Join(" — ", totalAttempts)));
            }
        }
    }

    /// <summary>
    /// Uma cota linear ao longo do eixo de uma fileira. Coleta os pontos de
    /// todas as paredes da fileira em cada modo de referência, reordena sobre o
    /// eixo e fica com o modo que mede mais pontos. Para quando acha o
    /// resultado completo. Usado por cada nível da fachada.
    /// </summary>
    private Dimension BuildRunTier(WallRun run, List<IDimensionRule> rules, double offsetFeet,
        string tierLabel, out List<PointCandidate> finalPoints, out string pointsUsed)
    {
        var attempts = new List<string>();
        Dimension best = null;
        int bestAccepted = 0;
        string bestPointsUsed = null;
        List<PointCandidate> bestFinalPoints = null;
        string bestMode = null;

        foreach (var mode in ModesToTry())
        {
            var rawPoints = new List<PointCandidate>();
            var ruleErrors = new List<string>();
            // Points from every wall in the run are pooled before ordering, so merging and
            // deduplication act across wall boundaries.
            foreach (var wall in run.Walls)
                rawPoints.AddRange(CollectRawPoints(wall, mode, rules, ruleErrors));

            if (rawPoints.Count < 2)
            {
                attempts.Add($"[{ModeLabel(mode)}] menos de 2 pontos coletados no nível '{tierLabel}'. " +
                             DescribeDiagnostics(rawPoints, ruleErrors));
                continue;
            }

            var points = OrderAndMerge(run.Axis, rawPoints, out var discarded);
            if (points.Count < 2)
            {
                attempts.Add($"[{ModeLabel(mode)}] {rawPoints.Count} pontos viraram {points.Count} na limpeza do nível " +
                             $"'{tierLabel}'. Descartados: {discarded} {DescribeDiagnostics(rawPoints, ruleErrors)}");
                continue;
            }

            var dimensionLine = OffsetRunLine(run, offsetFeet);
            var candidate = TryCreateDimension(points, dimensionLine, ModeLabel(mode), attempts, out int accepted);
            string usedSummary = $"[{ModeLabel(mode)}] ({rawPoints.Count}→{points.Count}→{accepted} pontos, {run.Walls.Count} paredes na fileira] " +
                                 string.Join("; ", points.Select(p => p.SourceDescription));

            if (candidate != null && accepted >= points.Count)
            {
                if (best != null) _doc.Delete(best.Id);
                RecordUsage(ModeLabel(mode) + " · " + tierLabel, partial: false);
                finalPoints = points;
                pointsUsed = usedSummary;
                return candidate;
            }

            int prevBest = bestAccepted;
            KeepBetterDimension(ref best, ref bestAccepted, ref bestPointsUsed,
                                candidate, accepted,
                                $"{usedSummary} (parcial: {accepted} de {points.Count})");
            if (bestAccepted > prevBest)
            {
                bestFinalPoints = points;
                bestMode = ModeLabel(mode);
            }
        }

        if (best != null)
        {
            RecordUsage(bestMode + " · " + tierLabel + " (parcial)", partial: true);
            // bestFinalPoints is set whenever best is set, so the empty-list fallback only guards
            // the types.
            finalPoints = bestFinalPoints ?? new List<PointCandidate>();
            pointsUsed = bestPointsUsed;
            return best;
        }

        finalPoints = new List<PointCandidate>();
        pointsUsed = null;
        throw new InvalidOperationException(string.Join(" — ", attempts));
    }

    /// <summary>
    /// Rótulo curto de uma fileira para as mensagens de erro: diz de qual parede
    /// veio a falha (o Id da primeira parede da fileira).
    /// </summary>
    private static string DescribeRun(WallRun run)
    {
        return run.Walls.Count == 1
            ? Strings.Get("run.single", run.Walls[0].Id)
            : Strings.Get("run.multiple", run.Walls.Count, run.Walls[0].Id);
    }

    // ------------------------------------------------------------------
    // Coleta de pontos
    // ------------------------------------------------------------------

    private DimensionContext BuildContext(Wall wall, WallReferenceMode mode)
        => new DimensionContext(_doc, _activeView, wall, _settings.WithWallReferences(mode));

    private List<PointCandidate> CollectRawPoints(Wall wall, WallReferenceMode mode,
        IEnumerable<IDimensionRule> rules, List<string> ruleErrors)
    {
        var context = BuildContext(wall, mode);
        var all = new List<PointCandidate>();
        foreach (var rule in rules)
        {
            try
            {
                all.AddRange(rule.Collect(context));
            }
            catch (Exception ex)
            {
                ruleErrors.Add($"'{rule.DisplayName}' falhou: {ex.Message}");
            }
        }
        return all;
    }

    // ------------------------------------------------------------------
    // Criação da cota
    // ------------------------------------------------------------------

    /// <summary>
    /// Tenta criar UMA cota com exatamente esses pontos, na ordem dada. Nunca
    /// descarta ponto por conta própria.
    /// </summary>
    /// <remarks>
    /// Devolve <c>null</c> se o Revit recusa as referências.
    /// <paramref name="accepted"/> é quantas referências a cota criada declara.
    /// </remarks>
    private Dimension TryCreateDimension(List<PointCandidate> points, Line dimensionLine,
        string modeLabel, List<string> attemptLog, out int accepted)
    {
        accepted = 0;
        var refs = new ReferenceArray();
        foreach (var p in points)
            refs.Append(p.GeometryReference);

        DimensionType dimType = GetDimensionType();
        Dimension created;
        try
        {
            created = dimType == null
                ? _doc.Create.NewDimension(_activeView, dimensionLine, refs)
                : _doc.Create.NewDimension(_activeView, dimensionLine, refs, dimType);

            accepted = CountReferences(created);
            // The dimension is kept even when the host silently dropped references. The caller
            // decides from the accepted count whether it is complete.
            if (accepted < refs.Size)
                attemptLog.Add($"[{modeLabel}] o Revit aceitou {accepted} de {refs.Size} referências");

            // Every created candidate is marked as owned, including ones that may be deleted
            // later, so any survivor can be found again by Replace.
            MarkAsOurs(created);
            return created;
        }
        catch (Exception ex)
        {
            attemptLog.Add($"[{modeLabel}] o Revit recusou as referências: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Fica em <paramref name="best"/> com a cota candidata de mais referências
    /// aceitas e apaga as demais. Mantém o <paramref name="bestPointsUsed"/>
    /// alinhado ao escolhido.
    /// </summary>
    private void KeepBetterDimension(ref Dimension best, ref int bestAccepted, ref string bestPointsUsed,
        Dimension candidate, int candidateAccepted, string candidatePointsUsed)
    {
        // Cota com menos de 2 referências não mede nada: descarta.
        if (candidate == null || candidateAccepted < 2)
        {
            if (candidate != null)
                _doc.Delete(candidate.Id);
            return;
        }

        // Candidata não melhor que a que já temos: descarta a nova e fica com
        // a anterior.
        if (candidateAccepted <= bestAccepted)
        {
            _doc.Delete(candidate.Id);
            return;
        }

        // Guarda a candidata atual e apaga a anterior.
        if (best != null)
            _doc.Delete(best.Id);

        best = candidate;
        bestAccepted = candidateAccepted;
        bestPointsUsed = candidatePointsUsed;
    }

    /// <summary>
    /// Descreve o problema de uma cota candidata, ou <c>null</c> se ela está
    /// boa. Chamada DEPOIS do <c>Regenerate</c>, quando a cota já tem o valor
    /// calculado pelo Revit.
    /// </summary>
    private static string DescribeDimensionProblem(Dimension dimension)
    {
        if (dimension == null) return Strings.Get("problem.noDimension");
        if (!dimension.IsValidObject) return Strings.Get("problem.discarded");

        // Multi-segmento: não há valor único para conferir; a cota é válida.
        if (dimension.NumberOfSegments > 1) return null;

        double? value = dimension.Value;
        if (value == null) return Strings.Get("problem.noValue");
        // A value below 1e-9 ft means the two references coincide.
        if (Math.Abs(value.Value) < 1e-9) return Strings.Get("problem.zeroValue");
        return null;
    }

    /// <summary>
    /// Quantas referências o Revit DECLARA estar usando na cota; 0 se a cota
    /// não existe mais ou não pode ser lida.
    /// </summary>
    private static int CountReferences(Dimension dimension)
    {
        if (dimension == null || !dimension.IsValidObject) return 0;
        try
        {
            var refs = dimension.References;
            if (refs == null) return 0;
            return refs.Size;
        }
        catch (Exception)
        {
            // "Não foi possível contar" e "sem referências" são a mesma
            // notícia para quem chamou.
            return 0;
        }
    }

    /// <summary>
    /// Marca a cota como criada pelo plugin para que a re-cotagem a identifique.
    /// </summary>
    private static void MarkAsOurs(Dimension dimension)
    {
        DimensionOwnership.Mark(dimension);
    }

    private static bool IsOurs(Dimension dimension)
    {
        return DimensionOwnership.IsOurs(dimension);
    }

    // ------------------------------------------------------------------
    // Substituição de cotas anteriores
    // ------------------------------------------------------------------

    /// <summary>
    /// Apaga, na vista ativa, as cotas do plugin que tocam alguma das paredes.
    /// Cotas do usuário ficam. <paramref name="report"/> resume o que foi visto.
    /// </summary>
    private int DeletePreviousDimensions(List<Wall> walls, out string report)
    {
        var wallIds = new HashSet<ElementId>(walls.Select(w => w.Id));
        var toDelete = new List<ElementId>();
        var dimensions = new FilteredElementCollector(_doc, _activeView.Id)
            .OfClass(typeof(Dimension))
            .Cast<Dimension>()
            .ToList();

        int touching = 0;
        var marks = new List<string>();
        foreach (var dimension in dimensions)
        {
            bool touchesWall = ReferencesAnyWall(dimension, wallIds);
            if (!touchesWall) continue;

            touching++;
            // Only the first four marks are listed, to keep the report short.
            if (marks.Count < 4) marks.Add(DimensionOwnership.DescribeMark(dimension));

            // A dimension that touches the walls but is not recognised as owned still counts as
            // touching, but it is never deleted.
            if (!IsOurs(dimension)) continue;
            toDelete.Add(dimension.Id);
        }

        report = $"{dimensions.Count} cotas na vista, {touching} tocam estas paredes, {toDelete.Count} reconhecidas como do plugin" +
                 (marks.Count > 0 ? " (marcas: " + string.Join(", ", marks) + ")" : string.Empty) +
                 ".";

        // Skips the delete call when the list is empty.
        if (toDelete.Count == 0) return 0;
        _doc.Delete(toDelete);
        return toDelete.Count;
    }

    private static bool ReferencesAnyWall(Dimension dimension, HashSet<ElementId> wallIds)
    {
        try
        {
            foreach (Reference reference in dimension.References)
            {
                if (reference != null && wallIds.Contains(reference.ElementId))
                    return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
        return false;
    }

    // ------------------------------------------------------------------
    // Configuração
    // ------------------------------------------------------------------

    private DimensionType GetDimensionType()
    {
        // A null or invalid id means no type is configured, and the host's overload without a type
        // is used.
        if (_settings.DimensionTypeId == null || _settings.DimensionTypeId == ElementId.InvalidElementId)
            return null;
        return _doc.GetElement(_settings.DimensionTypeId) as DimensionType;
    }

    /// <summary>
    /// O modo configurado e, se permitido, as faces da parede como alternativa.
    /// </summary>
    private IEnumerable<WallReferenceMode> ModesToTry()
    {
        yield return _settings.WallReferences;
        // Faces of the wall are the only fallback. When the configured mode is already WallFaces,
        // only one mode is tried.
        if (!_settings.AllowFallbackMode) yield break;
        if (_settings.WallReferences != WallReferenceMode.WallFaces)
            yield return WallReferenceMode.WallFaces;
    }

    private static string ModeLabel(WallReferenceMode mode)
    {
        switch (mode)
        {
            case WallReferenceMode.WallCenterline:
                return "linhas c. parede";
            case WallReferenceMode.CoreCenter:
                return "centro do núcleo";
            case WallReferenceMode.CoreFaces:
                return "faces do núcleo";
            default:
                return "faces da parede";
        }
    }

    // ------------------------------------------------------------------
    // Linha da cota
    // ------------------------------------------------------------------

    /// <summary>
    /// Desloca o eixo da parede para o lado configurado: a face externa da
    /// parede, ou para dentro/fora em relação ao centro do conjunto de paredes.
    /// </summary>
    private Line OffsetDimensionLine(Line axis, Wall wall)
    {
        // A zero offset returns the axis itself, and the side logic is skipped.
        if (Math.Abs(_settings.DimensionOffsetFeet) < 1e-9) return axis;

        var direction = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();
        var normal = new XYZ(-direction.Y, direction.X, 0).Normalize();

        if (_settings.OffsetSide == OffsetSide.ExteriorFace)
        {
            // The orientation is flattened to plan. If it is vertical or missing, the code falls
            // through to the side based on the anchor.
            var orientation = wall.Orientation;
            if (orientation != null)
            {
                var flat = new XYZ(orientation.X, orientation.Y, 0);
                if (flat.GetLength() > 1e-9)
                    return Shift(axis, flat.Normalize() * _settings.DimensionOffsetFeet);
            }
        }

        if (_offsetAnchor != null)
        {
            var mid = (axis.GetEndPoint(0) + axis.GetEndPoint(1)) / 2;
            var fromCenter = mid - _offsetAnchor;
            // This is the plan dot product of the centre-to-midpoint vector with the left-hand
            // normal. A value of zero, meaning the midpoint lies on the anchor line, counts as
            // outward.
            double side = fromCenter.X * normal.X + fromCenter.Y * normal.Y;
            bool pointsOutward = side >= 0;
            // Any side other than TowardCenter, including ExteriorFace when it fell through, is
            // treated as outward.
            bool wantOutward = _settings.OffsetSide != OffsetSide.TowardCenter;
            if (pointsOutward != wantOutward) normal = normal.Negate();
        }

        return Shift(axis, normal * _settings.DimensionOffsetFeet);
    }

    private static Line OffsetRunLine(WallRun run, double offsetFeet)
    {
        if (Math.Abs(offsetFeet) < 1e-9) return run.Axis;
        return Shift(run.Axis, run.Outward * offsetFeet);
    }

    private static Line Shift(Line axis, XYZ shift)
    {
        return Line.CreateBound(axis.GetEndPoint(0) + shift, axis.GetEndPoint(1) + shift);
    }

    /// <summary>
    /// Centro (em planta) da caixa que envolve as paredes; <c>null</c> se
    /// nenhuma parede tem curva de localização.
    /// </summary>
    private static XYZ ComputeCenter(List<Wall> walls)
    {
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;
        bool any = false;

        foreach (var wall in walls)
        {
            var location = wall.Location as LocationCurve;
            if (location == null || location.Curve == null) continue;

            var curve = location.Curve;
            foreach (var p in new[] { curve.GetEndPoint(0), curve.GetEndPoint(1) })
            {
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
                any = true;
            }
        }

        // The Z coordinate is forced to 0 because only the plan position is used by the side test.
        return any ? new XYZ((minX + maxX) / 2, (minY + maxY) / 2, 0) : null;
    }

    // ------------------------------------------------------------------
    // Diagnóstico e limpeza de pontos
    // ------------------------------------------------------------------

    private static string DescribeDiagnostics(List<PointCandidate> points, List<string> ruleErrors)
    {
        string pointsText = points.Count == 0
            ? "Nenhum ponto coletado."
            : "Pontos: " + string.Join("; ", points.Select(p => p.SourceDescription)) + ".";
        string errorsText = ruleErrors.Count == 0
            ? string.Empty
            : " Erros de regra: " + string.Join(" | ", ruleErrors) + ".";
        return pointsText + errorsText;
    }

    /// <summary>
    /// Assinatura do plano de uma face referenciada (normal canônica e
    /// distância à origem, arredondadas ao milímetro), para descartar duas
    /// referências no mesmo plano. <c>null</c> se não for face plana.
    /// </summary>
    private string PlaneSignature(Reference reference)
    {
        if (reference == null) return null;
        try
        {
            var element = _doc.GetElement(reference);
            if (element == null) return null;

            var face = element.GetGeometryObjectFromReference(reference) as PlanarFace;
            if (face == null) return null;

            var normal = face.FaceNormal;
            double distance = face.Origin.DotProduct(normal);

            // Flips the normal so that its first non-zero component is positive, with the distance
            // flipped along with it. This makes both sides of the same plane give one signature: a
            // normal of (-1,0,0) at distance -3 becomes (1,0,0) at 3.
            bool flip = normal.X < -1e-9
                        || (Math.Abs(normal.X) < 1e-9 && normal.Y < -1e-9)
                        || (Math.Abs(normal.X) < 1e-9 && Math.Abs(normal.Y) < 1e-9 && normal.Z < 0);
            if (flip)
            {
                normal = normal.Negate();
                distance = -distance;
            }

            // Normal components are quantized with the same millimetre step as the distance, so
            // normals that differ by less than about 0.0033 collapse together.
            return $"{Quantize(normal.X)},{Quantize(normal.Y)},{Quantize(normal.Z)}|{Quantize(distance)}";
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Rounds to whole millimetres, since 0.0032808398950131233 ft is 1 mm. For example, 1.0 ft
    /// becomes 305.
    /// </summary>
    private static long Quantize(double valueInFeet)
    {
        // 0.0032808398950131233 pés = 1 mm
        return (long)Math.Round(valueInFeet / 0.0032808398950131233);
    }

    /// <summary>
    /// Ordena os pontos ao longo do eixo e descarta os muito próximos do
    /// anterior, os de Reference repetida e os de plano já usado.
    /// <paramref name="discarded"/> descreve o que saiu.
    /// </summary>
    private List<PointCandidate> OrderAndMerge(Line axis, List<PointCandidate> points, out string discarded)
    {
        var axisOrigin = axis.GetEndPoint(0);
        var axisDirection = (axis.GetEndPoint(1) - axisOrigin).Normalize();

        var ordered = points
            .OrderBy(pc => (pc.Point - axisOrigin).DotProduct(axisDirection))
            .ToList();

        var kept = new List<PointCandidate>();
        var seenReferences = new HashSet<string>();
        var seenPlanes = new HashSet<string>();
        var discardedList = new List<string>();

        foreach (var candidate in ordered)
        {
            if (kept.Count > 0)
            {
                double distance = kept.Last().Point.DistanceTo(candidate.Point);
                if (distance < _settings.MergeTolFeetForClosePoints)
                {
                    discardedList.Add($"'{candidate.SourceDescription}' a {distance * 304.8:F1}mm do anterior");
                    continue;
                }
            }

            // Two candidates whose references have the same stable representation would give the
            // host the same reference twice, so only the first is kept. A candidate with a null
            // reference skips both this check and the plane check.
            string stable = candidate.GeometryReference?.ConvertToStableRepresentation(_doc);
            if (stable != null && !seenReferences.Add(stable))
            {
                discardedList.Add($"'{candidate.SourceDescription}' (Reference repetida)");
                continue;
            }

            // Two references on the same plane would give a zero-length segment, so the second one
            // is dropped even though its reference differs.
            string plane = PlaneSignature(candidate.GeometryReference);
            if (plane != null && !seenPlanes.Add(plane))
            {
                discardedList.Add($"'{candidate.SourceDescription}' (plano já usado)");
                continue;
            }

            kept.Add(candidate);
        }

        discarded = discardedList.Count == 0 ? "nenhum" : string.Join(", ", discardedList) + ".";
        return kept;
    }
}
