/*
 * Reads the active view of the open Revit document and saves it as one indented JSON file. The
 * file holds view settings, levels, grids, and walls with their joins, layers and references. It
 * also holds the wall runs from the plugin's own grouping, doors and windows, columns, rooms with
 * boundaries, dimensions with values and references, and warnings that touch those walls or
 * dimensions. Rodar calls the section writers in a fixed order on one Utf8JsonWriter over a memory
 * stream, and each section opens and closes its own JSON node and logs its failures to the shared
 * _erros list. Per-element output goes through Elemento, so one failing element becomes a stub
 * with its error and the rest of the file still builds. Lengths go from Revit's feet to
 * millimetres, counts collect into "resumo", and the bytes reach disk only after the root object
 * is closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using AutoDimension.Core;
using AutoDimension.Geometry;

namespace AutoDimension.App
{
    /// <summary>
    /// Leitura COMPLETA do modelo vivo — nada de PNG.
    /// Lê a vista ativa inteira (vista, níveis, eixos, paredes, fileiras, aberturas,
    /// pilares, ambientes, cotas e avisos) e grava um único arquivo JSON.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public partial class LeituraCompletaCommand : IExternalCommand
    {
        /// <summary>
        /// Holds one "where: short exception" line per failed section or element, shared by every
        /// writer method. It is written out as the "erros" array near the end, so it only becomes
        /// complete after all sections have run.
        /// </summary>
        private readonly List<string> _erros = new List<string>();
        /// <summary>
        /// Millimetres per foot, the factor behind every length and point in the output; for
        /// example 10 ft becomes 3048 mm.
        /// </summary>
        private const double MmPorPe = 304.8;

        /// <summary>
        /// Entry point. Everything runs inside Rodar, and any exception that escapes it is reported
        /// in a dialog and returned as Failed, with the root message copied into the out message.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                return Rodar(commandData);
            }
            catch (Exception ex)
            {
                // Walks to the innermost exception, so the dialog shows the underlying cause and
                // not a wrapper around it.
                var raiz = ex;
                while (raiz.InnerException != null) raiz = raiz.InnerException;
                TaskDialog.Show("Leitura completa: falhou",
                    raiz.GetType().Name + ": " + raiz.Message + "\n\n" +
                    (raiz.StackTrace ?? string.Empty).Split('\n').FirstOrDefault());
                message = raiz.Message;
                return Result.Failed;
            }
        }

        /// <summary>
        /// Builds the whole report for the active view. Once the active document is confirmed,
        /// sections are written in a fixed order, the JSON is saved under the roaming application
        /// data folder, and a summary dialog is shown.
        /// </summary>
        private Result Rodar(ExternalCommandData commandData)
        {
            var uidoc = commandData.Application.ActiveUIDocument;
            var doc = uidoc?.Document;
            // With no active document nothing is read or written, and the command reports Failed.
            if (doc == null)
            {
                TaskDialog.Show("Leitura completa", "Nenhum documento aberto.");
                return Result.Failed;
            }

            var view = doc.ActiveView;
            // The collector is limited to the active view, so only walls visible there are read.
            // This same list feeds the exterior detection, the run grouping, the "paredes" array
            // and the id set used to filter warnings.
            var paredes = new FilteredElementCollector(doc, view.Id)
                .OfClass(typeof(Wall)).Cast<Wall>().ToList();

            // Stays null if detection throws. Parede then leaves out the "externa" key rather than
            // reporting false.
            HashSet<ElementId> externas = null;
            try { externas = WallExteriorDetector.FindExterior(paredes); }
            catch (Exception ex) { Erro("classificacao externa/interna", ex); }

            // Fileiras: o MESMO algoritmo do plugin, para comparar contra o IFC
            // com os MESMOS números e não contra outra conta feita aqui.
            List<WallRun> fileiras = null;
            try { fileiras = WallRunFinder.FindRuns(paredes); }
            catch (Exception ex) { Erro("agrupamento em fileiras", ex); }

            // Qual fileira cada parede integrou (ou nenhuma).
            var fileiraDe = new Dictionary<long, int>();
            if (fileiras != null)
                for (int f = 0; f < fileiras.Count; f++)
                    foreach (var w in fileiras[f].Walls)
                        fileiraDe[w.Id.Value] = f;

            // The whole document is built in memory and written to disk in one call, only after
            // the writer has been disposed and has flushed.
            using (var mem = new MemoryStream())
            {
                var opt = new JsonWriterOptions
                {
                    Indented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                };

                // Collects named counts from each section. Cotas adds further keys to it, and
                // everything is written out as "resumo" near the end.
                var contagem = new Dictionary<string, int>();

                using (var w = new Utf8JsonWriter(mem, opt))
                {
                    w.WriteStartObject();

                    Meta(w, commandData, doc);
                    Vista(w, doc, view);
                    Niveis(w, doc);
                    Eixos(w, doc);

                    w.WriteStartArray("paredes");
                    // A wall whose Location is not a LocationCurve counts as straight, because
                    // curva is false when lcParede is null.
                    int retas = 0, curvas = 0;
                    foreach (var p in paredes)
                    {
                        var lcParede = p.Location as LocationCurve;
                        bool curva = lcParede != null && !(lcParede.Curve is Line);
                        if (curva) curvas++; else retas++;
                        // The label is what appears in "erros" if this wall fails. The id goes
                        // into the stub object written in its place.
                        Elemento(w, "parede " + p.Id.Value, p.Id.Value, e =>
                            Parede(e, doc, view, p, externas, fileiraDe));
                    }
                    w.WriteEndArray();
                    contagem["paredesRetas"] = retas;
                    contagem["paredesCurvas"] = curvas;

                    w.WriteStartArray("fileiras");
                    if (fileiras != null)
                        for (int i = 0; i < fileiras.Count; i++)
                        {
                            int idx = i;
                            Elemento(w, "fileira " + i, i, e => Fileira(e, idx, fileiras[idx]));
                        }
                    w.WriteEndArray();
                    // Reports 0 runs when grouping threw and fileiras stayed null.
                    contagem["fileiras"] = fileiras?.Count ?? 0;

                    // Doors and windows are written by the Abertura delegate. The count returned
                    // includes instances whose own output failed.
                    contagem["aberturas"] = Colecao(w, "aberturas", doc, view, new[]
                    {
                        BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows,
                    }, Abertura);

                    contagem["pilares"] = Colecao(w, "pilares", doc, view, new[]
                    {
                        BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns,
                    }, Pilar);

                    contagem["ambientes"] = Ambientes(w, doc, view);

                    // Avisos uses these two id sets to keep only warnings about walls and
                    // dimensions read here. idsCotas is filled by Cotas, so Cotas must run before
                    // Avisos.
                    var idsParedes = new HashSet<long>(paredes.Select(p => p.Id.Value));
                    var idsCotas = new HashSet<long>();
                    // Besides returning the total, Cotas writes "cotasDoPlugin" and one
                    // "cotasForma_<shape>" key into contagem.
                    contagem["cotas"] = Cotas(w, doc, view, contagem, idsCotas);

                    Avisos(w, doc, idsParedes, idsCotas);

                    w.WriteStartObject("resumo");
                    // Sorting by key gives "resumo" an alphabetical order that does not depend on
                    // the order in which sections added their counts.
                    foreach (var kv in contagem.OrderBy(p => p.Key)) w.WriteNumber(kv.Key, kv.Value);
                    w.WriteEndObject();

                    // Written after every other section, so it includes failures from all of them.
                    w.WriteStartArray("erros");
                    foreach (var e in _erros) w.WriteStringValue(e);
                    w.WriteEndArray();

                    w.WriteEndObject();
                }

                // CreateDirectory does nothing when the folder already exists.
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Brabevo", "AutoDimension", "leituras");
                Directory.CreateDirectory(dir);
                // The title and view name are cleaned by Limpa, and the timestamp only goes down
                // to the minute. A second run on the same view within that minute overwrites the
                // earlier file, since WriteAllBytes replaces an existing file.
                var arq = Path.Combine(dir,
                    $"leitura-{Limpa(doc.Title)}-{Limpa(view.Name)}-{DateTime.Now:yyyyMMdd-HHmm}.json");
                File.WriteAllBytes(arq, mem.ToArray());

                TaskDialog.Show("Leitura completa",
                    $"{paredes.Count} parede(s) ({contagem["paredesRetas"]} retas, {contagem["paredesCurvas"]} curvas), " +
                    $"{(contagem.ContainsKey("cotas") ? contagem["cotas"] : 0)} cota(s).\n" +
                    $"{_erros.Count} item(ns) não lido(s).\n\n{arq}");
                return Result.Succeeded;
            }
        }

        // -------------------------------------------------------------
        private void Meta(Utf8JsonWriter w, ExternalCommandData cd, Document doc)
        {
            // The try sits inside the object, so WriteEndObject still runs after a failure and
            // "meta" stays closed, holding whatever was written before the error.
            w.WriteStartObject("meta");
            try
            {
                w.WriteString("pluginVersao", Assembly.GetExecutingAssembly().GetName().Version?.ToString());
                w.WriteString("revit", cd.Application.Application.VersionName);
                w.WriteString("revitBuild", cd.Application.Application.VersionBuild);
                w.WriteString("data", DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                w.WriteString("modelo", doc.Title);
                // A fixed note telling readers of the file which units the numbers use.
                w.WriteString("unidade", "mm e graus (o Revit guarda em pes)");
                w.WriteString("idiomaPlugin", Strings.Current.ToString());
                w.WriteBoolean("prefIntersecoes", BrabevoPreferencias.Intersecoes);
                w.WriteBoolean("prefAberturas", BrabevoPreferencias.Aberturas);
                w.WriteBoolean("prefEixos", BrabevoPreferencias.Eixos);
            }
            catch (Exception ex) { Erro("meta", ex); }
            w.WriteEndObject();
        }

        // -------------------------------------------------------------
        private void Vista(Utf8JsonWriter w, Document doc, View view)
        {
            // Writes name, type, scale, detail level and id. Plan views add their level and view
            // range, and every view adds crop-box settings and the view direction.
            w.WriteStartObject("vista");
            try
            {
                w.WriteString("nome", view.Name);
                w.WriteString("tipo", view.ViewType.ToString());
                w.WriteNumber("escala", view.Scale);
                w.WriteString("detalhe", view.DetailLevel.ToString());
                Id(w, "id", view.Id);

                // Only plan views expose a generating level and a view range. Other view types
                // skip this block.
                if (view is ViewPlan plan)
                {
                    var gen = plan.GenLevel;
                    if (gen != null)
                    {
                        w.WriteString("nivel", gen.Name);
                        Mm(w, "nivelElevacaoMm", gen.Elevation);
                    }
                    try
                    {
                        var faixa = plan.GetViewRange();
                        w.WriteStartObject("faixaDaVista");
                        // Writes four planes of the view range, each keyed by its enum name, with
                        // the level it is tied to and its offset in mm.
                        foreach (PlanViewPlane ponto in new[]
                        {
                            PlanViewPlane.CutPlane, PlanViewPlane.TopClipPlane,
                            PlanViewPlane.BottomClipPlane, PlanViewPlane.ViewDepthPlane,
                        })
                        {
                            w.WriteStartObject(ponto.ToString());
                            Id(w, "nivelId", faixa.GetLevelId(ponto));
                            Mm(w, "deslocamentoMm", faixa.GetOffset(ponto));
                            w.WriteEndObject();
                        }
                        w.WriteEndObject();
                    }
                    catch (Exception ex) { Erro("faixa da vista", ex); }
                }

                w.WriteBoolean("regiaoDeCorteAtiva", view.CropBoxActive);
                w.WriteBoolean("regiaoDeCorteVisivel", view.CropBoxVisible);
                try
                {
                    // Crop box min and max are in the box's own coordinates. Its transform origin
                    // and X/Y axes are written so a reader can place the box in model space.
                    var box = view.CropBox;
                    if (box != null)
                    {
                        w.WriteStartObject("regiaoDeCorte");
                        Pt(w, "min", box.Min);
                        Pt(w, "max", box.Max);
                        Pt(w, "origemTransformacao", box.Transform.Origin);
                        Vec(w, "eixoX", box.Transform.BasisX);
                        Vec(w, "eixoY", box.Transform.BasisY);
                        w.WriteEndObject();
                    }
                }
                catch (Exception ex) { Erro("regiao de corte", ex); }

                Pt(w, "direcaoDaVista", view.ViewDirection);
            }
            catch (Exception ex) { Erro("vista", ex); }
            w.WriteEndObject();
        }

        // -------------------------------------------------------------
        private void Niveis(Utf8JsonWriter w, Document doc)
        {
            // Covers every level in the document, not just those seen in the view, in ascending
            // order of elevation.
            w.WriteStartArray("niveis");
            try
            {
                foreach (var lv in new FilteredElementCollector(doc).OfClass(typeof(Level))
                             .Cast<Level>().OrderBy(l => l.Elevation))
                {
                    w.WriteStartObject();
                    Id(w, "id", lv.Id);
                    w.WriteString("nome", lv.Name);
                    Mm(w, "elevacaoMm", lv.Elevation);
                    w.WriteEndObject();
                }
            }
            catch (Exception ex) { Erro("niveis", ex); }
            w.WriteEndArray();
        }

        /// <summary>
        /// Covers every grid in the document. Each grid goes through Elemento, so one bad grid
        /// curve does not drop the others.
        /// </summary>
        private void Eixos(Utf8JsonWriter w, Document doc)
        {
            w.WriteStartArray("eixos");
            try
            {
                foreach (var g in new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>())
                    Elemento(w, "eixo " + g.Id.Value, g.Id.Value, e =>
                    {
                        Id(e, "id", g.Id);
                        e.WriteString("nome", g.Name);
                        Curva(e, "curva", g.Curve);
                    });
            }
            catch (Exception ex) { Erro("eixos", ex); }
            w.WriteEndArray();
        }

        // -------------------------------------------------------------
        private void Parede(Utf8JsonWriter w, Document doc, View view, Wall parede,
            HashSet<ElementId> externas, Dictionary<long, int> fileiraDe)
        {
            // Writes one wall. Risky reads are wrapped in Seguro or their own try, so a property
            // that throws is written as null or left out instead of losing the whole wall.
            Id(w, "id", parede.Id);

            var tipo = parede.WallType;
            w.WriteString("tipo", tipo?.Name);
            // Seguro returns null when the read throws, and WriteString then writes a JSON null.
            w.WriteString("funcao", Seguro(() => tipo?.Function.ToString()));
            w.WriteString("natureza", Seguro(() => tipo?.Kind.ToString()));
            // A wall with no readable type reports 0 mm thickness.
            Mm(w, "espessuraMm", tipo?.Width ?? 0);
            // A meia espessura que o PLUGIN usou ao agrupar fileiras.
            Mm(w, "meiaEspessuraPluginMm", WallMetrics.HalfWidth(parede));

            // The flip state and orientation vector tell a reader which side of the wall the
            // exterior face is on.
            w.WriteBoolean("virada", parede.Flipped);
            Vec(w, "orientacao", parede.Orientation);

            if (parede.Location is LocationCurve lc)
            {
                Curva(w, "eixo", lc.Curve);
                try
                {
                    w.WriteString("linhaDeLocalizacao",
                        Seguro(() => parede.get_Parameter(BuiltInParameter.WALL_KEY_REF_PARAM)?.AsValueString()));
                }
                catch (Exception) { }

                w.WriteStartArray("pontas");
                // Index 0 is the start and 1 the end of the location curve. Each end has its own
                // try, so a failure at one end still writes the other.
                for (int i = 0; i < 2; i++)
                {
                    w.WriteStartObject();
                    w.WriteNumber("indice", i);
                    try
                    {
                        w.WriteString("uniao", lc.get_JoinType(i).ToString());
                        w.WriteBoolean("uniaoPermitida", WallUtils.IsWallJoinAllowedAtEnd(parede, i));
                        w.WriteStartArray("unidaCom");   // o que a união fez de fato
                        // Lists the ids of the elements the join actually connected at this end,
                        // which can differ from what "uniaoPermitida" allows.
                        foreach (Element outra in lc.get_ElementsAtJoin(i)) w.WriteNumberValue(outra.Id.Value);
                        w.WriteEndArray();
                    }
                    catch (Exception ex) { Erro("pontas da parede " + parede.Id.Value, ex); }
                    w.WriteEndObject();
                }
                w.WriteEndArray();
            }

            w.WriteStartObject("alturas");
            // Only parameters that exist and hold doubles are written. Missing ones just leave
            // their key out of "alturas".
            foreach (var (nome, bip) in new[]
            {
                ("alturaNaoConectadaMm", BuiltInParameter.WALL_USER_HEIGHT_PARAM),
                ("deslocamentoBaseMm", BuiltInParameter.WALL_BASE_OFFSET),
                ("deslocamentoTopoMm", BuiltInParameter.WALL_TOP_OFFSET),
            })
            {
                try
                {
                    var pr = parede.get_Parameter(bip);
                    if (pr != null && pr.StorageType == StorageType.Double) Mm(w, nome, pr.AsDouble());
                }
                catch (Exception) { }
            }
            w.WriteEndObject();

            // A yes/no parameter is read as an integer where 1 means true. A missing parameter
            // compares null to 1, which gives false, and an exception gives Seguro's default of
            // false.
            w.WriteBoolean("estrutural", Seguro(() =>
                parede.get_Parameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT)?.AsInteger() == 1));
            w.WriteBoolean("delimitaAmbiente", Seguro(() =>
                parede.get_Parameter(BuiltInParameter.ROOM_BOUNDING)?.AsInteger() == 1));
            w.WriteBoolean("empilhada", Seguro(() => parede.IsStackedWall));
            w.WriteBoolean("cortina", Seguro(() => parede.CurtainGrid != null));

            try
            {
                // Types without a compound structure return null here, and the "camadas" object is
                // then left out.
                var cs = tipo?.GetCompoundStructure();
                if (cs != null)
                {
                    w.WriteStartObject("camadas");
                    w.WriteNumber("quantidade", cs.LayerCount);
                    // Core boundary indices refer to positions in "lista" below.
                    w.WriteNumber("primeiraDoNucleo", cs.GetFirstCoreLayerIndex());
                    w.WriteNumber("ultimaDoNucleo", cs.GetLastCoreLayerIndex());
                    w.WriteStartArray("lista");
                    foreach (var camada in cs.GetLayers())
                    {
                        w.WriteStartObject();
                        w.WriteString("funcao", camada.Function.ToString());
                        Mm(w, "larguraMm", camada.Width);
                        w.WriteEndObject();
                    }
                    w.WriteEndArray();
                    w.WriteEndObject();
                }
            }
            catch (Exception ex) { Erro("camadas da parede " + parede.Id.Value, ex); }

            w.WriteStartObject("referencias");
            w.WriteStartArray("facesLaterais");
            // Each side has its own try. If one side fails, an entry carrying "erro" is written
            // for it and the other side is still read.
            foreach (var lado in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
            {
                try
                {
                    var refs = HostObjectUtils.GetSideFaces(parede, lado);
                    if (refs == null) continue;
                    foreach (var r in refs)
                    {
                        w.WriteStartObject();
                        w.WriteString("lado", lado.ToString());
                        Referencia(w, doc, r, null, null);
                        w.WriteEndObject();
                    }
                }
                catch (Exception ex)
                {
                    w.WriteStartObject();
                    w.WriteString("lado", lado.ToString());
                    w.WriteString("erro", Curto(ex));
                    w.WriteEndObject();
                }
            }
            w.WriteEndArray();
            // Índices conhecidos, nunca busca recursiva de stable reference.
            w.WriteStartArray("planosInternos");
            // Tries seven candidate indices, 0 through 6 inclusive, each built as
            // "<UniqueId>:<i>:SURFACE". The result is "nao resolve" when parsing gives no
            // reference or one for another element, and "nao existe" when parsing throws.
            for (int i = 0; i <= 6; i++)
            {
                w.WriteStartObject();
                w.WriteNumber("indice", i);
                try
                {
                    var r = Reference.ParseFromStableRepresentation(doc,
                        parede.UniqueId + ":" + i + ":SURFACE");
                    // Checking the element id confirms that the parsed reference really points at
                    // this wall before its geometry is described.
                    if (r != null && r.ElementId == parede.Id) Referencia(w, doc, r, null, null);
                    else w.WriteString("estado", "nao resolve");
                }
                catch (Exception) { w.WriteString("estado", "nao existe"); }
                w.WriteEndObject();
            }
            w.WriteEndArray();
            w.WriteEndObject();   // referencias

            w.WriteStartObject("plugin");
            // "externa" appears only when exterior detection succeeded for the whole set of walls.
            if (externas != null) w.WriteBoolean("externa", externas.Contains(parede.Id));
            // "fileira" is a number when the wall belongs to a run and a string otherwise, so
            // readers must accept both types.
            if (fileiraDe.TryGetValue(parede.Id.Value, out int f)) w.WriteNumber("fileira", f);
            else w.WriteString("fileira", "nenhuma (sem eixo reto)");
            w.WriteEndObject();
        }

        /// <summary>
        /// Writes a run's index, axis curve, outward vector and member wall ids, in the same order
        /// the run finder returned them.
        /// </summary>
        private void Fileira(Utf8JsonWriter w, int indice, WallRun run)
        {
            w.WriteNumber("indice", indice);
            Curva(w, "eixo", run.Axis);
            Vec(w, "paraFora", run.Outward);
            w.WriteStartArray("paredes");
            foreach (var p in run.Walls) w.WriteNumberValue(p.Id.Value);
            w.WriteEndArray();
        }

        // -------------------------------------------------------------
        private delegate void EscreveInstancia(Utf8JsonWriter w, FamilyInstance fi);

        /// <summary>
        /// Collects family instances of each category in turn from the active view and writes each
        /// one through Elemento with the given writer. The counter goes up before writing, so
        /// failed instances still count. If the collector throws, the count reached so far is
        /// returned and the array is still closed.
        /// </summary>
        private int Colecao(Utf8JsonWriter w, string nome, Document doc, View view,
            BuiltInCategory[] categorias, EscreveInstancia escrever)
        {
            int n = 0;
            w.WriteStartArray(nome);
            try
            {
                foreach (var bic in categorias)
                    foreach (var fi in new FilteredElementCollector(doc, view.Id).OfCategory(bic)
                                 .WhereElementIsNotElementType().OfType<FamilyInstance>())
                    {
                        n++;
                        // Copies the instance into a local that the lambda captures.
                        var atual = fi;
                        Elemento(w, nome + " " + fi.Id.Value, fi.Id.Value, e => escrever(e, atual));
                    }
            }
            catch (Exception ex) { Erro(nome, ex); }
            w.WriteEndArray();
            return n;
        }

        /// <summary>
        /// Writes the shared header, the insertion point when the location is a point, the facing
        /// vector and the family reference counts.
        /// </summary>
        private void Pilar(Utf8JsonWriter w, FamilyInstance fi)
        {
            Doc(w, fi);
            if (fi.Location is LocationPoint lp) Pt(w, "ponto", lp.Point);
            Vec(w, "frente", fi.FacingOrientation);
            ReferenciasDaFamilia(w, fi);
        }

        /// <summary>
        /// Shared header with id, category, family and type names. Each part is null-tolerant, so
        /// an instance without a symbol writes nulls.
        /// </summary>
        private static void Doc(Utf8JsonWriter w, FamilyInstance fi)
        {
            Id(w, "id", fi.Id);
            w.WriteString("categoria", fi.Category?.Name);
            w.WriteString("familia", fi.Symbol?.Family?.Name);
            w.WriteString("tipo", fi.Symbol?.Name);
        }

        /// <summary>
        /// Counts references of each family reference kind. A kind that throws is written as null,
        /// which keeps it apart from a kind that simply has 0 references.
        /// </summary>
        private void ReferenciasDaFamilia(Utf8JsonWriter w, FamilyInstance fi)
        {
            w.WriteStartObject("referenciasDaFamilia");
            foreach (FamilyInstanceReferenceType f in new[]
            {
                FamilyInstanceReferenceType.Left, FamilyInstanceReferenceType.Right,
                FamilyInstanceReferenceType.CenterLeftRight,
                FamilyInstanceReferenceType.Front, FamilyInstanceReferenceType.Back,
                FamilyInstanceReferenceType.CenterFrontBack,
            })
            {
                try { w.WriteNumber(f.ToString(), fi.GetReferences(f).Count); }
                catch (Exception) { w.WriteNull(f.ToString()); }
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Rooms with zero or negative area are skipped entirely and left out of the count.
        /// </summary>
        private int Ambientes(Utf8JsonWriter w, Document doc, View view)
        {
            int n = 0;
            w.WriteStartArray("ambientes");
            try
            {
                foreach (var quarto in new FilteredElementCollector(doc, view.Id)
                             .OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                             .OfType<Room>())
                {
                    if (quarto.Area <= 0) continue;
                    n++;
                    var atual = quarto;
                    Elemento(w, "ambiente " + quarto.Id.Value, quarto.Id.Value, e =>
                    {
                        Id(e, "id", atual.Id);
                        e.WriteString("numero", atual.Number);
                        // Converts square feet to square metres using 0.3048² = 0.09290304; for
                        // example 100 ft² becomes 9.29 m².
                        Num(e, "areaM2", atual.Area * 0.09290304, 2);
                        if (atual.Location is LocationPoint lp) Pt(e, "ponto", lp.Point);
                        // Boundaries are taken at the finish face of the bounding elements. Each
                        // loop becomes an array of segments, each with its bounding element id and
                        // curve.
                        var opt = new SpatialElementBoundaryOptions
                        {
                            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                        };
                        e.WriteStartArray("contornos");
                        var loops = atual.GetBoundarySegments(opt);
                        if (loops != null)
                            foreach (var loop in loops)
                            {
                                e.WriteStartArray();
                                foreach (var seg in loop)
                                {
                                    e.WriteStartObject();
                                    Id(e, "elemento", seg.ElementId);
                                    Curva(e, "curva", seg.GetCurve());
                                    e.WriteEndObject();
                                }
                                e.WriteEndArray();
                            }
                        e.WriteEndArray();
                    });
                }
            }
            catch (Exception ex) { Erro("ambientes", ex); }
            w.WriteEndArray();
            return n;
        }

        /// <summary>
        /// Reads every dimension in the view. It records ids for Avisos, counts the ones the plugin
        /// owns and builds a histogram of shapes that goes into contagem.
        /// </summary>
        private int Cotas(Utf8JsonWriter w, Document doc, View view,
            Dictionary<string, int> contagem, HashSet<long> ids)
        {
            int n = 0, nossas = 0;
            var formas = new Dictionary<string, int>();
            w.WriteStartArray("cotas");
            try
            {
                foreach (var dim in new FilteredElementCollector(doc, view.Id)
                             .OfClass(typeof(Dimension)).Cast<Dimension>())
                {
                    n++;
                    ids.Add(dim.Id.Value);
                    var cota = dim;
                    bool nossa = false;
                    // If the ownership check throws, the dimension is treated as not belonging to
                    // the plugin.
                    try { nossa = DimensionOwnership.IsOurs(cota); } catch (Exception) { }
                    if (nossa) nossas++;
                    // An unreadable shape is recorded as "?", which produces the key
                    // "cotasForma_?".
                    var forma = Seguro(() => cota.DimensionShape.ToString()) ?? "?";
                    // Adds one to this shape's tally; three Linear dimensions, for example, end up
                    // as cotasForma_Linear = 3.
                    formas[forma] = formas.TryGetValue(forma, out var v) ? v + 1 : 1;

                    Elemento(w, "cota " + dim.Id.Value, dim.Id.Value, e => Cota(e, doc, cota, nossa, forma));
                }
            }
            catch (Exception ex) { Erro("cotas", ex); }
            w.WriteEndArray();
            // These keys are written even when the loop stopped early, in which case they hold
            // partial counts.
            contagem["cotasDoPlugin"] = nossas;
            foreach (var kv in formas) contagem["cotasForma_" + kv.Key] = kv.Value;
            return n;
        }

        private void Cota(Utf8JsonWriter w, Document doc, Dimension dim, bool nossa, string forma)
        {
            Id(w, "id", dim.Id);
            w.WriteString("forma", forma);
            w.WriteString("estilo", Seguro(() => dim.DimensionType?.StyleType.ToString()));
            w.WriteString("tipo", Seguro(() => dim.DimensionType?.Name));
            w.WriteBoolean("doPlugin", nossa);
            try { w.WriteString("marca", DimensionOwnership.DescribeMark(dim)); } catch (Exception) { }
            w.WriteBoolean("travada", Seguro(() => dim.IsLocked));

            // The dimension line's direction and start are kept only when its curve is a Line.
            // Referencia uses them to measure each referenced face against the dimension.
            XYZ direcao = null, origemLinha = null;
            try
            {
                var c = dim.Curve;
                if (c is Line l)
                {
                    direcao = l.Direction;
                    // An unbound line has no endpoints, so its Origin is used instead.
                    origemLinha = l.IsBound ? l.GetEndPoint(0) : l.Origin;
                }
                if (c != null) Curva(w, "linha", c);
            }
            catch (Exception ex) { w.WriteString("linhaErro", Curto(ex)); }
            // Gives the angle in the XY plane measured from the X axis, in the range -180 to 180;
            // for example a direction of (0,1,0) gives 90.
            if (direcao != null) Num(w, "direcaoGraus", Math.Atan2(direcao.Y, direcao.X) * 180 / Math.PI, 2);

            try { if (dim.Origin != null) Pt(w, "origem", dim.Origin); } catch (Exception) { }

            w.WriteStartArray("trechos");
            try
            {
                // Multi-segment dimensions write one entry per segment. Single-segment dimensions
                // write one entry from the dimension's own value, if it has one.
                if (dim.NumberOfSegments > 0)
                    foreach (DimensionSegment s in dim.Segments)
                    {
                        w.WriteStartObject();
                        // Angular values are converted from radians to degrees and all others from
                        // feet to mm; for example π/2 becomes 90 and 2 ft becomes 609.6.
                        if (s.Value.HasValue)
                            Num(w, forma == "Angular" ? "valorGraus" : "valorMm",
                                forma == "Angular" ? s.Value.Value * 180 / Math.PI : s.Value.Value * MmPorPe, 2);
                        w.WriteString("texto", s.ValueString);
                        // Override text is written only when it is non-empty.
                        if (!string.IsNullOrEmpty(s.ValueOverride)) w.WriteString("textoManual", s.ValueOverride);
                        try { Pt(w, "posicaoDoTexto", s.TextPosition); } catch (Exception) { }
                        w.WriteEndObject();
                    }
                else if (dim.Value.HasValue)
                {
                    w.WriteStartObject();
                    Num(w, forma == "Angular" ? "valorGraus" : "valorMm",
                        forma == "Angular" ? dim.Value.Value * 180 / Math.PI : dim.Value.Value * MmPorPe, 2);
                    w.WriteString("texto", dim.ValueString);
                    w.WriteEndObject();
                }
            }
            catch (Exception ex) { Erro("trechos da cota " + dim.Id.Value, ex); }
            w.WriteEndArray();

            try
            {
                // Text and leader positions are read only when the dimension allows its text
                // position to be adjusted.
                if (dim.IsTextPositionAdjustable())
                {
                    Pt(w, "textoPosicao", dim.TextPosition);
                    Pt(w, "fimDaLinha", dim.LeaderEndPosition);
                }
            }
            catch (Exception) { }

            w.WriteStartArray("referencias");
            try
            {
                // The line direction and start are passed along so that planar faces get a
                // deviation angle and a position along the dimension.
                foreach (Reference r in dim.References)
                {
                    w.WriteStartObject();
                    Referencia(w, doc, r, direcao, origemLinha);
                    w.WriteEndObject();
                }
            }
            catch (Exception ex) { Erro("referencias da cota " + dim.Id.Value, ex); }
            w.WriteEndArray();
        }

        /// <summary>
        /// Describes one reference: element id, stable string, reference type, and the element's
        /// category and class. It also describes the geometry object the reference lands on, with
        /// extra measurements for planar faces.
        /// </summary>
        private void Referencia(Utf8JsonWriter w, Document doc, Reference r, XYZ direcaoCota, XYZ origemCota)
        {
            Id(w, "elemento", r.ElementId);
            try { w.WriteString("estavel", r.ConvertToStableRepresentation(doc)); } catch (Exception) { }
            w.WriteString("tipoDeReferencia", r.ElementReferenceType.ToString());

            Element el = null;
            try { el = doc.GetElement(r); } catch (Exception) { }
            if (el != null)
            {
                w.WriteString("categoria", el.Category?.Name);
                w.WriteString("classe", el.GetType().Name);
            }

            GeometryObject go = null;
            try { go = el?.GetGeometryObjectFromReference(r); } catch (Exception) { }
            // References with no readable geometry get a descriptive "alvo" and nothing else.
            if (go == null)
            {
                w.WriteString("alvo", "sem geometria legivel (plano interno ou grade)");
                return;
            }
            w.WriteString("alvo", go.GetType().Name);

            // PlanarFace is tested before Face because it is a subclass of it. In the opposite
            // order, planar faces would fall into the area-only branch.
            if (go is PlanarFace pf)
            {
                Vec(w, "normal", pf.FaceNormal);
                Pt(w, "origemDaFace", pf.Origin);
                if (direcaoCota != null)
                {
                    // 0 = a cota mede AO LONGO da normal (a que encosta).
                    double cos = Math.Min(1, Math.Abs(pf.FaceNormal.Normalize().DotProduct(direcaoCota.Normalize())));
                    Num(w, "desvioDaNormalGraus", Math.Acos(cos) * 180 / Math.PI, 2);
                    if (origemCota != null)
                        Num(w, "posAoLongoDaCotaMm",
                            (pf.Origin - origemCota).DotProduct(direcaoCota.Normalize()) * MmPorPe, 1);
                }
            }
            else if (go is Edge ed)
            {
                try { Curva(w, "aresta", ed.AsCurve()); } catch (Exception) { }
            }
            else if (go is Face fa)
            {
                // Non-planar faces report only their area in m² and a false "facePlana" flag.
                Num(w, "areaM2", fa.Area * 0.09290304, 2);
                w.WriteBoolean("facePlana", false);
            }
        }

        /// <summary>
        /// Counts every warning in the project but lists only those that name a wall or dimension
        /// read here. Each listed warning carries only the matching ids.
        /// </summary>
        private void Avisos(Utf8JsonWriter w, Document doc, HashSet<long> paredes, HashSet<long> cotas)
        {
            w.WriteStartObject("avisos");
            try
            {
                var avisos = doc.GetWarnings();
                w.WriteNumber("totalNoProjeto", avisos.Count);
                w.WriteStartArray("relevantes");
                foreach (var fm in avisos)
                {
                    // Failing and additional elements are merged, so an id present in both lists
                    // appears twice.
                    var ids = fm.GetFailingElements().Concat(fm.GetAdditionalElements())
                        .Select(i => i.Value).Where(i => paredes.Contains(i) || cotas.Contains(i)).ToList();
                    if (ids.Count == 0) continue;
                    w.WriteStartObject();
                    w.WriteString("texto", fm.GetDescriptionText());
                    w.WriteString("severidade", fm.GetSeverity().ToString());
                    w.WriteStartArray("elementos");
                    foreach (var i in ids) w.WriteNumberValue(i);
                    w.WriteEndArray();
                    w.WriteEndObject();
                }
                w.WriteEndArray();
            }
            catch (Exception ex) { Erro("avisos", ex); }
            w.WriteEndObject();
        }

        // -------------------------------------------------------------
        private void Elemento(Utf8JsonWriter w, string onde, long id, Action<Utf8JsonWriter> escrever)
        {
            // Um elemento que falha NÃO tira os outros: escreve o erro e segue.
            using (var mem = new MemoryStream())
            {
                try
                {
                    // A separate compact writer renders the element into its own buffer, so an
                    // exception cannot leave the main writer with a half-written object.
                    using (var jw = new Utf8JsonWriter(mem, new JsonWriterOptions
                    {
                        Indented = false, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    }))
                    {
                        jw.WriteStartObject();
                        escrever(jw);
                        jw.WriteEndObject();
                    }
                    // Adds the finished object as raw JSON. Validation is skipped because a
                    // Utf8JsonWriter produced it, and it stays compact inside the indented output.
                    w.WriteRawValue(Encoding.UTF8.GetString(mem.ToArray()), skipInputValidation: true);
                }
                catch (Exception ex)
                {
                    // Nothing from the failed buffer reaches the main writer. A stub object with
                    // the id and the short error takes its place.
                    Erro(onde, ex);
                    w.WriteStartObject();
                    w.WriteNumber("id", id);
                    w.WriteString("erro", Curto(ex));
                    w.WriteEndObject();
                }
            }
        }

        // -------------------------------------------------------------
        private static void Curva(Utf8JsonWriter w, string nome, Curve c)
        {
            // A missing curve is written as JSON null.
            if (c == null) { w.WriteNull(nome); return; }
            w.WriteStartObject(nome);
            w.WriteString("tipo", c.GetType().Name);
            // Bound curves get endpoints and length in mm. Lines add their angle, and arcs add
            // center, radius, normal and the XY angles of both endpoints around the center; for
            // example an arc centered at the origin from (1,0) to (0,1) gives 0 and 90.
            if (c.IsBound)
            {
                Pt(w, "p0", c.GetEndPoint(0));
                Pt(w, "p1", c.GetEndPoint(1));
                Mm(w, "comprimentoMm", c.Length);
                if (c is Line l)
                {
                    var d = l.Direction;
                    Num(w, "anguloGraus", Math.Atan2(d.Y, d.X) * 180 / Math.PI, 2);
                }
                else if (c is Arc a)
                {
                    Pt(w, "centro", a.Center);
                    Mm(w, "raioMm", a.Radius);
                    Vec(w, "normal", a.Normal);
                    var v0 = c.GetEndPoint(0) - a.Center;
                    var v1 = c.GetEndPoint(1) - a.Center;
                    Num(w, "angulo0Graus", Math.Atan2(v0.Y, v0.X) * 180 / Math.PI, 2);
                    Num(w, "angulo1Graus", Math.Atan2(v1.Y, v1.X) * 180 / Math.PI, 2);
                }
            }
            else if (c is Line li)
            {
                Pt(w, "origem", li.Origin);
                Vec(w, "direcao", li.Direction);
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// NaN and infinity become null, since JSON numbers cannot hold them. Math.Round uses its
        /// default midpoint-to-even rule.
        /// </summary>
        private static void Num(Utf8JsonWriter w, string nome, double v, int casas = 2)
        {
            if (double.IsNaN(v) || double.IsInfinity(v)) w.WriteNull(nome);
            else w.WriteNumber(nome, Math.Round(v, casas));
        }

        /// <summary>
        /// Feet to mm at one decimal; for example 1.5 ft becomes 457.2.
        /// </summary>
        private static void Mm(Utf8JsonWriter w, string nome, double pes) => Num(w, nome, pes * MmPorPe, 1);

        /// <summary>
        /// Writes a point as [x,y,z] in mm at one decimal, so (1,2,0) ft becomes [304.8, 609.6, 0].
        /// NaN coordinates become 0 here, unlike Num, which writes null.
        /// </summary>
        private static void Pt(Utf8JsonWriter w, string nome, XYZ p)
        {
            if (p == null) { w.WriteNull(nome); return; }
            w.WriteStartArray(nome);
            foreach (var c in new[] { p.X, p.Y, p.Z })
                w.WriteNumberValue(double.IsNaN(c) ? 0 : Math.Round(c * MmPorPe, 1));
            w.WriteEndArray();
        }

        /// <summary>
        /// Direction vectors stay unscaled and are rounded to four decimals.
        /// </summary>
        private static void Vec(Utf8JsonWriter w, string nome, XYZ v)
        {
            if (v == null) { w.WriteNull(nome); return; }
            w.WriteStartArray(nome);
            foreach (var c in new[] { v.X, v.Y, v.Z })
                w.WriteNumberValue(double.IsNaN(c) ? 0 : Math.Round(c, 4));
            w.WriteEndArray();
        }

        /// <summary>
        /// Null and invalid ids become JSON null. Any other id is written as its numeric value.
        /// </summary>
        private static void Id(Utf8JsonWriter w, string nome, ElementId id)
        {
            if (id == null || id == ElementId.InvalidElementId) w.WriteNull(nome);
            else w.WriteNumber(nome, id.Value);
        }

        /// <summary>
        /// Returns the first candidate parameter holding a positive double, converted to mm. It
        /// tries the instance first and then its type, and returns null when none qualifies.
        /// </summary>
        private static double? LerMm(Element fi, BuiltInParameter[] candidatos)
        {
            foreach (var bip in candidatos)
            {
                try
                {
                    Parameter pr = fi.get_Parameter(bip);
                    if (pr == null && fi is FamilyInstance inst) pr = inst.Symbol?.get_Parameter(bip);
                    if (pr != null && pr.StorageType == StorageType.Double && pr.AsDouble() > 0)
                        return pr.AsDouble() * MmPorPe;
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// Returns padrao on any exception without logging to _erros, so these failures show up
        /// only as null or default values in the output.
        /// </summary>
        private static T Seguro<T>(Func<T> f, T padrao = default)
        {
            try { return f(); } catch (Exception) { return padrao; }
        }

        /// <summary>
        /// Adds a "where: cause" entry that later appears in the "erros" array and in the count
        /// shown in the dialog.
        /// </summary>
        private void Erro(string onde, Exception ex) => _erros.Add(onde + ": " + Curto(ex));

        /// <summary>
        /// Takes the innermost exception and keeps only the first line of its message, cut to 200
        /// characters, prefixed with its type name.
        /// </summary>
        private static string Curto(Exception ex)
        {
            var raiz = ex;
            while (raiz.InnerException != null) raiz = raiz.InnerException;
            var msg = (raiz.Message ?? string.Empty).Split('\n')[0];
            return raiz.GetType().Name + ": " + (msg.Length > 200 ? msg.Substring(0, 200) : msg);
        }

        /// <summary>
        /// Replaces characters that are invalid in file names, and spaces, with '_'; for example
        /// "Planta Térreo" becomes "Planta_Térreo". A null input becomes "x" on the first pass of
        /// the loop.
        /// </summary>
        private static string Limpa(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = (s ?? "x").Replace(c, '_');
            return s.Replace(' ', '_');
        }
    }
}
