namespace AutoDimension.App;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

/// <summary>
/// Manual mode is needed because each attempt opens, commits or rolls back its own transaction.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class ArcProbeCommand : Autodesk.Revit.UI.IExternalCommand
{
    private const double MetroEmPes = 1.0 / 0.3048;
    private readonly System.Text.StringBuilder _rel = new System.Text.StringBuilder();
    private bool _mantido;
    private int _ok;
    private int _falhas;

    public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
    {
        try { return Rodar(commandData); }
        catch (System.Exception ex)
        {
            System.Exception a = ex;
            while (a.InnerException != null) a = a.InnerException;
            // The file is written before the dialog, so the attempts logged up to the failure
            // survive even if the dialog is closed without reading.
            Gravar(_rel.ToString() + "\nERRO GERAL " + a.GetType().Name + ": " + a.Message + "\n" + a.StackTrace);
            Autodesk.Revit.UI.TaskDialog.Show("Sonda de arco: falhou", _rel.ToString() + "\nERRO GERAL " + a.GetType().Name + ": " + a.Message + "\n" + a.StackTrace);
            message = a.Message;
            return Autodesk.Revit.UI.Result.Failed;
        }
    }

    private Autodesk.Revit.UI.Result Rodar(Autodesk.Revit.UI.ExternalCommandData commandData)
    {
        Autodesk.Revit.DB.Document doc = commandData.Application.ActiveUIDocument?.Document;
        Autodesk.Revit.DB.ViewPlan view = doc?.ActiveView as Autodesk.Revit.DB.ViewPlan;
        if (view == null) { Autodesk.Revit.UI.TaskDialog.Show("Sonda de arco", "Abra um projeto e ative uma planta."); return Autodesk.Revit.UI.Result.Failed; }
        // Falls back to the first level in the project when the view has none. First throws on a
        // project without levels, which Execute reports as a general error.
        Autodesk.Revit.DB.Level level = view.GenLevel ?? new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level)).Cast<Autodesk.Revit.DB.Level>().First();
        // Throws when no Basic wall type exists. The exception surfaces through Execute.
        Autodesk.Revit.DB.WallType tipo = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.WallType)).Cast<Autodesk.Revit.DB.WallType>().First(t => t.Kind == Autodesk.Revit.DB.WallKind.Basic);
        System.Collections.Generic.List<Autodesk.Revit.DB.Wall> montadas = CircularTestCommand.Montar(doc, level, tipo);
        Autodesk.Revit.DB.Wall radial0 = montadas[0], radial1 = montadas[1], curva = montadas[3];

        _rel.AppendLine("Revit " + commandData.Application.Application.VersionNumber);
        _rel.AppendLine("Parede curva alvo: Id " + curva.Id.Value + " | radiais Id " + radial0.Id.Value + " e " + radial1.Id.Value);
        _rel.AppendLine();

        // 1) arco(s) externos candidatos
        double meio = 190.0;
        // r1 = 201.9 and mr = 195.95, the midpoint. So the third point passed to Arc.Create lies
        // between the two end values.
        double r1 = meio + 11.9, mr = (meio + r1) / 2, z = 24.0;
        Autodesk.Revit.DB.Arc arcoCota = Autodesk.Revit.DB.Arc.Create(CircularTestCommand.PontoPolar(z, meio), CircularTestCommand.PontoPolar(z, r1), CircularTestCommand.PontoPolar(z, mr));
        var arcRefs = new System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)>();
        foreach (Autodesk.Revit.DB.ShellLayerType lado in new[] { Autodesk.Revit.DB.ShellLayerType.Interior, Autodesk.Revit.DB.ShellLayerType.Exterior })
        {
            try { foreach (Autodesk.Revit.DB.Reference faceRef in Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(curva, lado)) arcRefs.Add(("face lateral " + lado, faceRef)); }
            catch (System.Exception ex) { _rel.AppendLine("GetSideFaces " + lado + ": " + Curto(ex)); }
        }
        AddPlano(doc, curva, 1, "plano 1 (eixo)", arcRefs);
        try
        {
            // ComputeReferences is required, or the edges come back without a Reference and are
            // all skipped.
            Autodesk.Revit.DB.Options opts = new Autodesk.Revit.DB.Options { ComputeReferences = true, View = view, IncludeNonVisibleObjects = false };
            Autodesk.Revit.DB.GeometryElement ge = curva.get_Geometry(opts);
            int extras = 0;
            foreach (Autodesk.Revit.DB.GeometryObject g in ge)
            {
                Autodesk.Revit.DB.Solid s = g as Autodesk.Revit.DB.Solid; if (s == null) continue;
                foreach (Autodesk.Revit.DB.Edge e in s.Edges)
                {
                    Autodesk.Revit.DB.Arc a = e.AsCurve() as Autodesk.Revit.DB.Arc;
                    if (a == null || e.Reference == null) continue;
                    // The post-increment lets at most six arc edges through (counter values 0 to
                    // 5). The counter is never reset, so after that each further solid stops at
                    // its first referenced arc edge.
                    if (extras++ > 5) break;
                    arcRefs.Add((System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "aresta em arco r={0:0.00} m z={1:0.00}", a.Radius / MetroEmPes, (a.Center.Z + a.GetEndPoint(0).Z * 0) ), e.Reference));
                }
            }
        }
        catch (System.Exception ex) { _rel.AppendLine("Geometria: " + Curto(ex)); }
        _rel.AppendLine("Referencias candidatas ao arco: " + arcRefs.Count);
        foreach (var r in arcRefs) _rel.AppendLine("  - " + r.nome + " | " + Descrever(doc, r.@ref));
        _rel.AppendLine();

        // 2) ArcLengthDimension.Create
        System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)> refs0 = RefsDaRadial(doc, radial0);
        System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)> refs1 = RefsDaRadial(doc, radial1);

        _rel.AppendLine("=== ArcLengthDimension.Create ===");
        // Every combination is tried in its own transaction. For example, 3 arc references × 3 × 3
        // radial references give 27 attempts.
        foreach (var arcRef in arcRefs)
            foreach (var r0 in refs0)
                foreach (var r1b in refs1)
                    Tentar(doc, arcRef.nome + " + " + r0.nome + " + " + r1b.nome,
                        () => Autodesk.Revit.DB.ArcLengthDimension.Create(doc, view, arcoCota, arcRef.@ref, new System.Collections.Generic.List<Autodesk.Revit.DB.Reference> { r0.@ref, r1b.@ref }));

        // 3) RadialDimension.Create so com o arco
        _rel.AppendLine();
        _rel.AppendLine("=== RadialDimension.Create ===");
        foreach (var arcRef in arcRefs)
            Tentar(doc, "raio | " + arcRef.nome,
                () => Autodesk.Revit.DB.RadialDimension.Create(doc, view, arcRef.@ref, false));

        // 4) AngularDimension.Create entre os eixos das radiais com arco de referencia
        _rel.AppendLine();
        _rel.AppendLine("=== AngularDimension.Create (eixo das radiais) ===");
        Autodesk.Revit.DB.DimensionType tipoAng = new Autodesk.Revit.DB.FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.DimensionType)).Cast<Autodesk.Revit.DB.DimensionType>().FirstOrDefault(t => t.StyleType == Autodesk.Revit.DB.DimensionStyleType.Angular);
        if (tipoAng == null) _rel.AppendLine("  sem DimensionType angular no projeto");
        else
        {
            Autodesk.Revit.DB.Reference eixo0 = PlanoRef(doc, radial0, 1), eixo1 = PlanoRef(doc, radial1, 1);
            Autodesk.Revit.DB.Arc arcoAng = Autodesk.Revit.DB.Arc.Create(CircularTestCommand.PontoPolar(11.0, meio), CircularTestCommand.PontoPolar(11.0, r1), CircularTestCommand.PontoPolar(11.0, mr));
            if (eixo0 == null || eixo1 == null) _rel.AppendLine("  sem referencia de eixo nas radiais");
            else Tentar(doc, "angular | eixo radial0 + eixo radial1",
                () => Autodesk.Revit.DB.AngularDimension.Create(doc, view, arcoAng, new System.Collections.Generic.List<Autodesk.Revit.DB.Reference> { eixo0, eixo1 }, tipoAng));
        }

        _rel.AppendLine();
        _rel.AppendLine(System.String.Format("Resumo: {0} aceita(s), {1} recusada(s).", _ok, _falhas));
        Gravar(_rel.ToString());
        // Long reports are cut down to the OK and summary lines. The full text stays in the temp
        // file.
        Autodesk.Revit.UI.TaskDialog.Show("Sonda de arco", _rel.ToString().Length > 3500 ? Resumo() : _rel.ToString());
        return Autodesk.Revit.UI.Result.Succeeded;
    }

    private string Resumo()
    {
        // AppendLine ends lines with Environment.NewLine, so split lines may keep a trailing '\r'.
        // StartsWith is unaffected.
        System.Collections.Generic.List<string> linhas = _rel.ToString().Split('\n').Where(l => l.StartsWith("  OK") || l.StartsWith("Resumo")).ToList();
        // At most 25 lines are shown.
        return string.Join("\n", linhas.Take(25)) + "\n\n(relatorio completo em %TEMP%)";
    }

    private void Tentar(Autodesk.Revit.DB.Document doc, string nome, System.Func<Autodesk.Revit.DB.Element> criar)
    {
        using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Sonda de arco"))
        {
            t.Start();
            try
            {
                Autodesk.Revit.DB.Element e = criar();
                string extra = "";
                if (e is Autodesk.Revit.DB.Dimension d)
                {
                    // Angular values come in radians and are turned into degrees. Others come in
                    // feet and are divided by 3.2808, so 3.2808 ft reads 1.000 m. A failure to
                    // read the value is swallowed so the attempt still counts as OK.
                    try { extra = d.Value.HasValue ? System.String.Format(System.Globalization.CultureInfo.InvariantCulture, " valor={0:0.000} (m ou graus conforme o tipo)", d.DimensionShape == Autodesk.Revit.DB.DimensionShape.Angular ? d.Value.Value * 180.0 / System.Math.PI : d.Value.Value / MetroEmPes) : ""; } catch (System.Exception) { }
                }
                if (e == null) { _rel.AppendLine("  recusou (devolveu null): " + nome); _falhas++; t.RollBack(); return; }
                _rel.AppendLine("  OK  " + e.GetType().Name + extra + " :: " + nome);
                _ok++;
                // Only the first accepted creation whose commit goes through is kept, so the model
                // keeps exactly one probe dimension. Every later success is still counted as OK
                // but rolled back.
                if (!_mantido) _mantido = t.Commit() == Autodesk.Revit.DB.TransactionStatus.Committed;
                else t.RollBack();
            }
            catch (System.Exception ex)
            {
                _rel.AppendLine("  falhou: " + nome + " -> " + Curto(ex));
                _falhas++;
                // Only roll back while still Started. The exception may come after the transaction
                // has already been committed or rolled back.
                if (t.GetStatus() == Autodesk.Revit.DB.TransactionStatus.Started) t.RollBack();
            }
        }
    }

    private static System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)> RefsDaRadial(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Wall radial)
    {
        var saida = new System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)>();
        foreach (Autodesk.Revit.DB.ShellLayerType lado in new[] { Autodesk.Revit.DB.ShellLayerType.Interior, Autodesk.Revit.DB.ShellLayerType.Exterior })
        {
            // Unreadable sides of a radial wall are skipped silently. Only the curved wall's
            // failures are logged.
            try { foreach (Autodesk.Revit.DB.Reference r in Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(radial, lado)) saida.Add(("radial " + radial.Id.Value + " face " + lado, r)); }
            catch (System.Exception) { }
        }
        Autodesk.Revit.DB.Reference eixo = PlanoRef(doc, radial, 1);
        if (eixo != null) saida.Add(("radial " + radial.Id.Value + " eixo", eixo));
        return saida;
    }

    private static void AddPlano(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Wall w, int indice, string nome, System.Collections.Generic.List<(string nome, Autodesk.Revit.DB.Reference @ref)> destino)
    {
        Autodesk.Revit.DB.Reference r = PlanoRef(doc, w, indice);
        if (r != null) destino.Add((nome, r));
    }

    private static Autodesk.Revit.DB.Reference PlanoRef(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Wall w, int indice)
    {
        try
        {
            // This builds a reference to surface index 1 of the wall from its UniqueId. A result
            // that resolves to another element, or a parse that throws, is treated as absent
            // (null).
            Autodesk.Revit.DB.Reference r = Autodesk.Revit.DB.Reference.ParseFromStableRepresentation(doc, w.UniqueId + ":" + indice + ":SURFACE");
            return r != null && r.ElementId == w.Id ? r : null;
        }
        catch (System.Exception) { return null; }
    }

    private static string Descrever(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Reference r)
    {
        // A reference whose element or geometry object cannot be resolved is labelled "sem
        // geometria" rather than throwing.
        try { return doc.GetElement(r)?.GetGeometryObjectFromReference(r) == null ? "sem geometria" + " | " + r.ElementReferenceType : doc.GetElement(r).GetGeometryObjectFromReference(r).GetType().Name + " | " + r.ElementReferenceType; }
        catch (System.Exception ex) { return "erro ao descrever: " + Curto(ex); }
    }

    private static string Curto(System.Exception ex)
    {
        System.Exception a = ex;
        while (a.InnerException != null) a = a.InnerException;
        // Keep only the first line of the innermost message, capped at 160 characters, so the
        // report stays one line per attempt.
        string msg = (a.Message ?? "").Split('\n')[0];
        return a.GetType().Name + ": " + (msg.Length > 160 ? msg.Substring(0, 160) : msg);
    }

    private static void Gravar(string texto)
    {
        // Write errors are ignored so reporting never changes the command's result. Each run
        // overwrites the same file.
        try { System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nivela-teste-arco.txt"), texto); } catch (System.Exception) { }
    }
}
