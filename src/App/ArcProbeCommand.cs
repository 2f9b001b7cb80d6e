/*
 * Probes which Revit dimension-creation calls accept references taken from a curved wall and its
 * two radial walls, all built by CircularTestCommand.Montar. Rodar first collects candidate
 * references on the curved wall: side faces, surface plane 1 and arc edges. It then tries
 * arc-length, radial and angular dimensions for each combination, running every attempt through
 * Tentar in its own transaction. Every outcome is appended to the shared report _rel, which ends
 * up both written to the temp folder and shown in a dialog. Tentar shares the _mantido flag, so at
 * most one created dimension stays in the model.
 */
namespace AutoDimension.App;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

[Transaction(TransactionMode.Manual)]
public class ArcProbeCommand : IExternalCommand
{
    /// <summary>
    /// Feet per metre (about 3.2808), since Revit lengths are internal feet; for example a radius
    /// of 32.8084 ft divided by this gives 10.00 m.
    /// </summary>
    private const double MetroEmPes = 1.0 / 0.3048;
    private readonly StringBuilder _rel = new StringBuilder();
    /// <summary>
    /// Set once the first successful creation commits; after that Tentar rolls every success back.
    /// </summary>
    private bool _mantido;
    /// <summary>
    /// Success and failure counts feed the closing summary line.
    /// </summary>
    private int _ok;
    private int _falhas;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try { return Rodar(commandData); }
        catch (Exception ex)
        {
            // Walks to the innermost exception so the file, the dialog and message all show the
            // root cause, after whatever report text was gathered so far.
            Exception a = ex;
            while (a.InnerException != null) a = a.InnerException;
            Gravar(_rel.ToString() + "\nERRO GERAL " + a.GetType().Name + ": " + a.Message + "\n" + a.StackTrace);
            TaskDialog.Show("Sonda de arco: falhou", _rel.ToString() + "\nERRO GERAL " + a.GetType().Name + ": " + a.Message + "\n" + a.StackTrace);
            message = a.Message;
            return Result.Failed;
        }
    }

    private Result Rodar(ExternalCommandData commandData)
    {
        Document doc = commandData.Application.ActiveUIDocument?.Document;
        // The null-conditionals mean that having no open document ends up at the same "activate a
        // plan" message as a non-plan view.
        ViewPlan view = doc?.ActiveView as ViewPlan;
        if (view == null) { TaskDialog.Show("Sonda de arco", "Abra um projeto e ative uma planta."); return Result.Failed; }
        // First() throws when the project has no Level; that exception, like the next line's with
        // no basic wall type, reaches the catch in Execute.
        Level level = view.GenLevel ?? new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().First();
        WallType tipo = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().First(t => t.Kind == WallKind.Basic);
        List<Wall> montadas = CircularTestCommand.Montar(doc, level, tipo);
        // Montar's list must hold at least four walls: items 0 and 1 are used as radials and item
        // 3 as the curved target.
        Wall radial0 = montadas[0], radial1 = montadas[1], curva = montadas[3];

        _rel.AppendLine("Revit " + commandData.Application.Application.VersionNumber);
        _rel.AppendLine("Parede curva alvo: Id " + curva.Id.Value + " | radiais Id " + radial0.Id.Value + " e " + radial1.Id.Value);
        _rel.AppendLine();

        // 1) arco(s) externos candidatos
        // The sector's own angles: anguloMedio = 195.95 is the midpoint, so the third point passed
        // to Arc.Create lies between the two end values.
        double anguloInicial = CircularTestCommand.AnguloInicial, anguloFinal = CircularTestCommand.AnguloFinal;
        double anguloMedio = (anguloInicial + anguloFinal) / 2, raioCota = 24.0;
        Arc arcoCota = Arc.Create(CircularTestCommand.PontoPolar(raioCota, anguloInicial), CircularTestCommand.PontoPolar(raioCota, anguloFinal), CircularTestCommand.PontoPolar(raioCota, anguloMedio));
        // Each entry pairs a human-readable label with the reference it describes, so failures in
        // the report can be traced back to their source.
        var arcRefs = new List<(string nome, Reference @ref)>();
        foreach (ShellLayerType lado in new[] { ShellLayerType.Interior, ShellLayerType.Exterior })
        {
            // A side without faces or a thrown error only adds a report line; the probe continues
            // with the other side.
            try { foreach (Reference faceRef in HostObjectUtils.GetSideFaces(curva, lado)) arcRefs.Add(("face lateral " + lado, faceRef)); }
            catch (Exception ex) { _rel.AppendLine("GetSideFaces " + lado + ": " + Curto(ex)); }
        }
        AddPlano(doc, curva, 1, "plano 1 (eixo)", arcRefs);
        try
        {
            // ComputeReferences must be true, or edge references come back null and every edge is
            // skipped below.
            Options opts = new Options { ComputeReferences = true, View = view, IncludeNonVisibleObjects = false };
            GeometryElement ge = curva.get_Geometry(opts);
            int extras = 0;
            foreach (GeometryObject g in ge)
            {
                Solid s = g as Solid; if (s == null) continue;
                foreach (Edge e in s.Edges)
                {
                    Arc a = e.AsCurve() as Arc;
                    if (a == null || e.Reference == null) continue;
                    // The post-increment lets counts 0 to 5 pass, so at most six arc edges are
                    // added in total; once extras exceeds 5, any later solid stops at its first
                    // arc edge.
                    if (extras++ > 5) break;
                    // The radius is converted to metres, but Z is printed in internal units
                    // unconverted.
                    arcRefs.Add((string.Format(CultureInfo.InvariantCulture, "aresta em arco r={0:0.00} m z={1:0.00}", a.Radius / MetroEmPes, a.Center.Z), e.Reference));
                }
            }
        }
        catch (Exception ex) { _rel.AppendLine("Geometria: " + Curto(ex)); }
        _rel.AppendLine("Referencias candidatas ao arco: " + arcRefs.Count);
        foreach (var r in arcRefs) _rel.AppendLine("  - " + r.nome + " | " + Descrever(doc, r.@ref));
        _rel.AppendLine();

        // 2) ArcLengthDimension.Create
        List<(string nome, Reference @ref)> refs0 = RefsDaRadial(doc, radial0);
        List<(string nome, Reference @ref)> refs1 = RefsDaRadial(doc, radial1);

        _rel.AppendLine("=== ArcLengthDimension.Create ===");
        // Tries every triple, so the number of attempts is arcRefs × refs0 × refs1; for example 3
        // × 3 × 3 gives 27 separate transactions.
        foreach (var arcRef in arcRefs)
            foreach (var r0 in refs0)
                foreach (var r1b in refs1)
                    Tentar(doc, arcRef.nome + " + " + r0.nome + " + " + r1b.nome,
                        () => ArcLengthDimension.Create(doc, view, arcoCota, arcRef.@ref, new List<Reference> { r0.@ref, r1b.@ref }));

        // 3) RadialDimension.Create so com o arco
        _rel.AppendLine();
        _rel.AppendLine("=== RadialDimension.Create ===");
        foreach (var arcRef in arcRefs)
            Tentar(doc, "raio | " + arcRef.nome,
                () => RadialDimension.Create(doc, view, arcRef.@ref, false));

        // 4) AngularDimension.Create entre os eixos das radiais com arco de referencia
        _rel.AppendLine();
        _rel.AppendLine("=== AngularDimension.Create (eixo das radiais) ===");
        // Without an angular DimensionType, step 4 is skipped and only noted in the report.
        DimensionType tipoAng = new FilteredElementCollector(doc).OfClass(typeof(DimensionType)).Cast<DimensionType>().FirstOrDefault(t => t.StyleType == DimensionStyleType.Angular);
        if (tipoAng == null) _rel.AppendLine("  sem DimensionType angular no projeto");
        else
        {
            Reference eixo0 = PlanoRef(doc, radial0, 1), eixo1 = PlanoRef(doc, radial1, 1);
            // Same start, end and middle angles as arcoCota, but at radius 11.0, giving the
            // angular dimension its own arc.
            Arc arcoAng = Arc.Create(CircularTestCommand.PontoPolar(11.0, anguloInicial), CircularTestCommand.PontoPolar(11.0, anguloFinal), CircularTestCommand.PontoPolar(11.0, anguloMedio));
            if (eixo0 == null || eixo1 == null) _rel.AppendLine("  sem referencia de eixo nas radiais");
            else Tentar(doc, "angular | eixo radial0 + eixo radial1",
                () => AngularDimension.Create(doc, view, arcoAng, new List<Reference> { eixo0, eixo1 }, tipoAng));
        }

        _rel.AppendLine();
        _rel.AppendLine(string.Format("Resumo: {0} aceita(s), {1} recusada(s).", _ok, _falhas));
        Gravar(_rel.ToString());
        // Reports longer than 3500 characters are shown through Resumo instead; the full text
        // stays in the file.
        TaskDialog.Show("Sonda de arco", _rel.ToString().Length > 3500 ? Resumo() : _rel.ToString());
        return Result.Succeeded;
    }

    private string Resumo()
    {
        // Keeps only success lines and the summary. Because the summary comes last, it survives
        // Take(25) only when fewer than 25 OK lines precede it.
        List<string> linhas = _rel.ToString().Split('\n').Where(l => l.StartsWith("  OK") || l.StartsWith("Resumo")).ToList();
        return string.Join("\n", linhas.Take(25)) + "\n\n(relatorio completo em %TEMP%)";
    }

    private void Tentar(Document doc, string nome, Func<Element> criar)
    {
        using (Transaction t = new Transaction(doc, "Sonda de arco"))
        {
            t.Start();
            try
            {
                Element e = criar();
                string extra = "";
                if (e is Dimension d)
                {
                    // Angular values are in radians and converted to degrees (π/2 gives 90.000);
                    // others are feet converted to metres. Any exception leaves extra empty.
                    try { extra = d.Value.HasValue ? string.Format(CultureInfo.InvariantCulture, " valor={0:0.000} (m ou graus conforme o tipo)", d.DimensionShape == DimensionShape.Angular ? d.Value.Value * 180.0 / Math.PI : d.Value.Value / MetroEmPes) : ""; } catch (Exception) { }
                }
                // A null return counts as a refusal and undoes whatever the transaction started.
                if (e == null) { _rel.AppendLine("  recusou (devolveu null): " + nome); _falhas++; t.RollBack(); return; }
                _rel.AppendLine("  OK  " + e.GetType().Name + extra + " :: " + nome);
                _ok++;
                // Only the first accepted creation whose commit goes through is kept, so the model
                // keeps exactly one probe dimension. Every later success is still counted as OK
                // but rolled back.
                if (!_mantido) _mantido = t.Commit() == TransactionStatus.Committed;
                else t.RollBack();
            }
            catch (Exception ex)
            {
                _rel.AppendLine("  falhou: " + nome + " -> " + Curto(ex));
                _falhas++;
                // RollBack is called only while the transaction is still Started; otherwise
                // disposal of the using block is left to handle it.
                if (t.GetStatus() == TransactionStatus.Started) t.RollBack();
            }
        }
    }

    private static List<(string nome, Reference @ref)> RefsDaRadial(Document doc, Wall radial)
    {
        var saida = new List<(string nome, Reference @ref)>();
        foreach (ShellLayerType lado in new[] { ShellLayerType.Interior, ShellLayerType.Exterior })
        {
            // Unlike the curved wall's faces, failures here are dropped silently, so a radial may
            // contribute only its axis reference.
            try { foreach (Reference r in HostObjectUtils.GetSideFaces(radial, lado)) saida.Add(("radial " + radial.Id.Value + " face " + lado, r)); }
            catch (Exception) { }
        }
        Reference eixo = PlanoRef(doc, radial, 1);
        if (eixo != null) saida.Add(("radial " + radial.Id.Value + " eixo", eixo));
        return saida;
    }

    private static void AddPlano(Document doc, Wall w, int indice, string nome, List<(string nome, Reference @ref)> destino)
    {
        Reference r = PlanoRef(doc, w, indice);
        if (r != null) destino.Add((nome, r));
    }

    /// <summary>
    /// Builds a stable-representation string of the form UniqueId:indice:SURFACE; with indice 1
    /// that is "&lt;UniqueId&gt;:1:SURFACE".
    /// </summary>
    private static Reference PlanoRef(Document doc, Wall w, int indice)
    {
        try
        {
            Reference r = Reference.ParseFromStableRepresentation(doc, w.UniqueId + ":" + indice + ":SURFACE");
            // A parsed reference that points at another element is treated as absent, and any
            // parse exception also yields null.
            return r != null && r.ElementId == w.Id ? r : null;
        }
        catch (Exception) { return null; }
    }

    private static string Descrever(Document doc, Reference r)
    {
        // Reports the resolved geometry object's type and the reference type; an element or
        // geometry lookup that yields null gives "sem geometria".
        try { return doc.GetElement(r)?.GetGeometryObjectFromReference(r) == null ? "sem geometria | " + r.ElementReferenceType : doc.GetElement(r).GetGeometryObjectFromReference(r).GetType().Name + " | " + r.ElementReferenceType; }
        catch (Exception ex) { return "erro ao descrever: " + Curto(ex); }
    }

    private static string Curto(Exception ex)
    {
        Exception a = ex;
        while (a.InnerException != null) a = a.InnerException;
        // Keeps only the first line of the innermost message (empty when it is null), cut to 160
        // characters.
        string msg = (a.Message ?? "").Split('\n')[0];
        return a.GetType().Name + ": " + (msg.Length > 160 ? msg.Substring(0, 160) : msg);
    }

    private static void Gravar(string texto)
    {
        // Overwrites the same file in the temp folder on every run; write errors are swallowed so
        // reporting never fails the command.
        try { File.WriteAllText(Path.Combine(Path.GetTempPath(), "nivela-teste-arco.txt"), texto); } catch (Exception) { }
    }
}
