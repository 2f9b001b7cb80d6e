/*
 * Exports the walls and dimensions visible in the active Revit view to a JSON file, without
 * changing the model. Execute wraps Exportar so that any exception ends in a dialog with the
 * innermost error and a Failed result. Exportar collects one hand-built JSON object string per
 * wall and per dimension, then joins them into one document. Dimensions that cannot be read are
 * skipped, and each reason is counted through Anotar into a summary shown at the end. N, Texto and
 * Limpa format numbers, JSON strings and file-name parts.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AutoDimension.Core;
using AutoDimension.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AutoDimension.App;

/// <summary>
/// Exporta a geometria da vista ativa em JSON. As paredes saem por ID, com o eixo
/// e a meia-espessura da face; as cotas, com pontas, valores e referências.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public class ExportGeometryCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try { return Exportar(commandData); }
        catch (Exception ex)
        {
            // Walks down to the innermost exception, because wrapped exceptions often carry only a
            // generic outer message.
            var raiz = ex;
            while (raiz.InnerException != null) raiz = raiz.InnerException;

            TaskDialog.Show(
                "Exportar geometria — falhou",
                raiz.GetType().Name + ": " + raiz.Message + "\n\n" +
                (raiz.StackTrace ?? "").Split('\n').FirstOrDefault());

            // The message goes back to Revit through the ref parameter alongside the Failed
            // result.
            message = raiz.Message;
            return Result.Failed;
        }
    }

    private Result Exportar(ExternalCommandData commandData)
    {
        var uidoc = commandData.Application.ActiveUIDocument;
        // With no active document there is nothing to read, so the command fails before touching
        // any view.
        if (uidoc?.Document == null)
        {
            TaskDialog.Show("Exportar geometria", "Nenhum documento aberto.");
            return Result.Failed;
        }

        var doc = uidoc.Document;
        var view = doc.ActiveView;

        // — Paredes —
        var paredes = new List<string>();
        int totalParedes = 0, retas = 0;

        // The collector is scoped to the view id, so only walls visible in the active view are
        // read.
        foreach (var wall in new FilteredElementCollector(doc, view.Id)
                     .OfClass(typeof(Wall)).Cast<Wall>())
        {
            // Counted before the location check, so walls without a location curve still appear in
            // the total shown in the final dialog.
            totalParedes++;

            if (wall.Location is not LocationCurve lc || lc.Curve == null) continue;

            var curva = lc.Curve;
            bool reta = curva is Line;
            // Despite its name, the counter counts curved walls, and the final dialog reports them
            // as such.
            if (!reta) retas++;

            var p0 = curva.GetEndPoint(0);
            var p1 = curva.GetEndPoint(1);

            string funcao = "desconhecida";
            string tipo = "desconhecido";
            // If reading the wall type throws, the defaults set above stay in place and the wall
            // is still exported.
            try { funcao = wall.WallType?.Function.ToString() ?? "desconhecida"; } catch { }
            try { tipo = wall.WallType?.Kind.ToString() ?? "desconhecido"; } catch { }

            paredes.Add(
                "    {" +
                $"\"id\": {wall.Id.Value}, " +
                $"\"x0\": {N(p0.X)}, \"y0\": {N(p0.Y)}, " +
                $"\"x1\": {N(p1.X)}, \"y1\": {N(p1.Y)}, " +
                $"\"meiaEspessura\": {N(WallMetrics.HalfWidth(wall))}, " +
                $"\"reta\": {(reta ? "true" : "false")}, " +
                $"\"funcao\": \"{funcao}\", \"tipo\": \"{tipo}\"" +
                "}");
        }

        // — Cotas —
        var cotas = new List<string>();
        int cotasIlegiveis = 0;
        var motivos = new Dictionary<string, int>();   // o que o Revit NÃO deu

        foreach (var dim in new FilteredElementCollector(doc, view.Id)
                     .OfClass(typeof(Dimension)).Cast<Dimension>())
        {
            try
            {
                // — Geometria da cota: Line com pontas; sem limites, Origin + valor como fallback —
                Line linha = null;
                // Curved or unusual dimensions can have no Line curve. These are recorded under
                // "Curve" once and skipped.
                try { linha = dim.Curve as Line; }
                catch (Exception ex) { Anotar(motivos, "Curve", ex); continue; }

                if (linha == null) { Anotar(motivos, "Curve", null); continue; }

                XYZ p0, p1;

                // A bound line gives real endpoints; an unbound one only has an origin and a
                // direction, so a segment is rebuilt around the origin.
                if (linha.IsBound)
                {
                    p0 = linha.GetEndPoint(0);
                    p1 = linha.GetEndPoint(1);
                }
                else
                {
                    XYZ origem = null;
                    try { origem = linha.Origin; } catch { }
                    if (origem == null) { try { origem = dim.Origin; } catch { } }
                    if (origem == null) { Anotar(motivos, "Origin", null); continue; }

                    double comprimento = 0;
                    try
                    {
                        // If the total value is missing or zero on a multi-segment dimension, the
                        // segment values are summed; for segments 3 and 4 the length is 7 and the
                        // line runs from origin−3.5·d to origin+3.5·d.
                        comprimento = dim.Value ?? 0.0;
                        if (comprimento <= 0 && dim.NumberOfSegments > 1)
                            foreach (DimensionSegment seg in dim.Segments)
                                comprimento += seg.Value ?? 0.0;
                    }
                    catch { }

                    // Linha pela origem paralela à Direction, comprimento = valor total:
                    // a linha passa no MEIO da cota.
                    var meio = linha.Direction * (comprimento / 2.0);
                    p0 = origem - meio;
                    p1 = origem + meio;
                }

                // A zero-length line has no direction, so it is replaced by a unit-length segment
                // starting at the dimension origin.
                if ((p1 - p0).GetLength() < 1e-9) { p0 = dim.Origin; p1 = dim.Origin + linha.Direction; }

                var dirLinha = (p1 - p0).Normalize();
                // Normal unitária da cota: rotação de 90° anti-horária de d, (-dy, dx).
                //   horizontal (d=+X): (0,1) → +Y.
                //   vertical (d=+Y):   (-1,0) → -X.
                var dirPerp = new XYZ(-dirLinha.Y, dirLinha.X, 0);

                var valores = new List<string>();
                try
                {
                    // Segment values are used when there is more than one segment, otherwise the
                    // total; missing values are left out, so the list can be shorter than
                    // "trechos".
                    if (dim.NumberOfSegments > 1)
                    {
                        foreach (DimensionSegment seg in dim.Segments)
                            if (seg.Value.HasValue) valores.Add(N(seg.Value.Value));
                    }
                    else if (dim.Value.HasValue)
                        valores.Add(N(dim.Value.Value));
                }
                catch { }

                // Referências da cota — fonte de verdade de "esta parede é medida por esta
                // cota". Reference.ElementId basta.
                var refsLiteral = new List<string>();
                try
                {
                    // References with no valid element id are dropped, so the list holds only ids
                    // of measured elements.
                    foreach (Reference r in dim.References)
                        if (r?.ElementId != null && r.ElementId != ElementId.InvalidElementId)
                            refsLiteral.Add(r.ElementId.Value.ToString(CultureInfo.InvariantCulture));
                }
                catch { }

                bool ours = false;
                // If the ownership check throws, the reason is counted and the dimension is
                // exported with doPlugin false.
                try { ours = DimensionOwnership.IsOurs(dim); }
                catch (Exception ex) { Anotar(motivos, "IsOurs", ex); }

                long dimId = 0;
                // An unreadable id is written as 0, not skipped.
                try { dimId = dim.Id.Value; }
                catch (Exception ex) { Anotar(motivos, "Id", ex); }

                cotas.Add(
                    "    {" +
                    $"\"id\": {dimId}, " +
                    $"\"x0\": {N(p0.X)}, \"y0\": {N(p0.Y)}, " +
                    $"\"x1\": {N(p1.X)}, \"y1\": {N(p1.Y)}, " +
                    $"\"posicaoPerp\": {N(p0.DotProduct(dirPerp))}, " +
                    $"\"trechos\": {dim.NumberOfSegments}, " +
                    $"\"valores\": [{string.Join(", ", valores)}], " +
                    $"\"referencias\": [{string.Join(", ", refsLiteral)}], " +
                    $"\"doPlugin\": {(ours ? "true" : "false")}" +
                    "}");
            }
            catch (Exception ex)
            {
                // Only failures caught here count as unreadable; the earlier Curve and Origin
                // skips show up only in the reasons list.
                cotasIlegiveis++;
                Anotar(motivos, "geral", ex);
            }
        }

        // — Monta e grava —
        var sb = new StringBuilder();
        // The JSON is assembled by hand; only the title and view name go through Texto.
        sb.AppendLine("{");
        sb.AppendLine($"  \"modelo\": {Texto(doc.Title)},");
        sb.AppendLine($"  \"vista\": {Texto(view.Name)},");
        sb.AppendLine($"  \"escala\": {view.Scale},");
        sb.AppendLine("  \"unidade\": \"pes (interna do Revit)\",");

        sb.AppendLine("  \"paredes\": [");
        // An empty list gives an empty line between the brackets, which is still valid JSON.
        sb.AppendLine(string.Join(",\n", paredes));
        sb.AppendLine("  ],");

        sb.AppendLine("  \"cotas\": [");
        sb.AppendLine(string.Join(",\n", cotas));
        sb.AppendLine("  ]");
        sb.AppendLine("}");

        var pasta = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Brabevo", "AutoDimension", "modelos");
        // Creates the folder only if it does not exist yet.
        Directory.CreateDirectory(pasta);

        var caminho = Path.Combine(pasta,
            $"{Limpa(doc.Title)}-{Limpa(view.Name)}-{DateTime.Now:yyyyMMdd-HHmm}.json");
        // UTF-8 without a byte order mark, so JSON readers do not see a stray character at the
        // start.
        File.WriteAllText(caminho, sb.ToString(), new UTF8Encoding(false));

        TaskDialog.Show(
            "Geometria exportada",
            $"{paredes.Count} parede(s) de {totalParedes} na vista.\n" +
            (retas > 0 ? $"{retas} com eixo curvo.\n" : "") +
            $"{cotas.Count} cota(s) exportada(s).\n" +
            (cotasIlegiveis > 0 ? $"{cotasIlegiveis} cota(s) ilegivel(is), fora do arquivo.\n" : "") +
            (motivos.Count > 0
                ? "\nMotivos:\n" + string.Join("\n", motivos.Select(m => $"  {m.Value}x {m.Key}")) + "\n"
                : "") +
            $"\n{caminho}");

        return Result.Succeeded;
    }

    /// <summary>
    /// Conta o motivo de NÃO ter o dado: onde falhou e o tipo da exceção, ou
    /// "devolveu nulo" quando não houve exceção.
    /// </summary>
    private static void Anotar(Dictionary<string, int> motivos, string onde, Exception ex)
    {
        string chave = onde + ": " +
            (ex == null ? "devolveu nulo" : ex.GetType().Name + " — " + ex.Message);
        // The first occurrence of a key stores 1, and each repeat adds 1.
        motivos[chave] = motivos.TryGetValue(chave, out int n) ? n + 1 : 1;
    }

    // N(): double invariante para JSON — ponto decimal, nunca vírgula (pt-BR Revit).
    // Texto(): aspa no valor vira \\" — sem isso o JSON quebra em título de vista com aspa.
    private static string N(double valor) => valor.ToString("0.######", CultureInfo.InvariantCulture);

    /// <summary>
    /// Backslashes are doubled before quotes are escaped; the other order would double the
    /// backslash just added, so a"b must become "a\"b".
    /// </summary>
    private static string Texto(string valor) => "\"" + (valor ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    private static string Limpa(string valor)
    {
        var sb = new StringBuilder();
        // Every character that is not a letter or digit becomes a hyphen, so "Planta 1:50" gives
        // "Planta-1-50"; a null value gives "modelo".
        foreach (char ch in valor ?? "modelo") sb.Append(char.IsLetterOrDigit(ch) ? ch : '-');
        return sb.ToString();
    }
}
