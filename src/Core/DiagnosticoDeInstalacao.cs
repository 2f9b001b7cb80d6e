using System.Diagnostics;

namespace AutoDimension.Core;

// ============================================================================
// Diagnóstico de instalação — assunto autocontido.
//
// Procura outras cópias de "AutoDimension.dll" nas pastas de complementos do
// Revit e aponta as de outra versão instaladas para o mesmo ano.
//
// Não decide, não apaga nada — só aponta o atrito.
// ============================================================================
public static class DiagnosticoDeInstalacao
{
    /// <summary>
    /// Returns null when no copy of another version exists for the same year, or when anything
    /// throws; otherwise a localized warning naming this version and each other version with its
    /// folder.
    /// </summary>
    public static string Verificar()
    {
        try
        {
            string self = System.Reflection.Assembly.GetExecutingAssembly().Location;
            Version ownVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var duplicates = new List<string>();

            // O ANO da pasta de cada instalação: versões de Revit de anos
            // diferentes podem coexistir.
            string ownYear = AnoDoCaminho(self);

            foreach (string path in Procurar())
            {
                // The running DLL is found too, so skip it; ignoring case keeps the same path with
                // different casing from counting as a second copy.
                if (string.Equals(path, self, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Anos diferentes nunca são duplicata. Dois no MESMO ano, sim.
                string otherYear = AnoDoCaminho(path);
                // Copies are compared if either path has no year folder, so an unrecognised layout
                // leans toward warning.
                if (ownYear != null && otherYear != null && ownYear != otherYear) continue;

                Version? v = LerVersao(path);
                // An unreadable version and an identical version are both left out; only a
                // differing version in the same year is reported.
                if (v is null || v == ownVer) continue;
                duplicates.Add($"{v} em {System.IO.Path.GetDirectoryName(path)}");
            }
            if (duplicates.Count == 0)
                return null;

            return Strings.Get("diag.duasInstalacoes", ownVer.ToString(), string.Join("; ", duplicates));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static IEnumerable<string> Procurar()
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        string[] roots =
        {
            System.IO.Path.Combine(appData, "Autodesk", "Revit", "Addins"),
            System.IO.Path.Combine(common, "Autodesk", "Revit", "Addins"),
            System.IO.Path.Combine(common, "Autodesk", "ApplicationPlugins")
        };
        foreach (string root in roots)
        {
            if (!System.IO.Directory.Exists(root)) continue;
            string[] found;
            // With AllDirectories, one inaccessible subfolder fails the whole root. That root is
            // skipped and the other roots are still searched.
            try { found = System.IO.Directory.GetFiles(root, "AutoDimension.dll",
                      System.IO.SearchOption.AllDirectories); }
            catch (Exception) { continue; }
            foreach (string p in found) yield return p;
        }
    }

    private static string AnoDoCaminho(string caminho)
    {
        if (string.IsNullOrEmpty(caminho)) return null;
        // A primeira pasta de 4 dígitos ENTRE DOIS SEPARADORES; a guarda aceita
        // barra das duas plataformas.
        System.Text.RegularExpressions.Match m =
            System.Text.RegularExpressions.Regex.Match(caminho, @"[\\/](20\d\d)[\\/]");
        // For example, "...\Addins\2025\AutoDimension.dll" gives "2025". Only 2000 to 2099 match,
        // and a year that is not between two separators is ignored.
        return m.Success ? m.Groups[1].Value : null;
    }

    private static Version LerVersao(string caminho)
    {
        try
        {
            FileVersionInfo vi = FileVersionInfo.GetVersionInfo(caminho);
            // A null or non-numeric FileVersion fails TryParse, so that copy is never reported.
            return Version.TryParse(vi.FileVersion, out Version v) ? v : null;
        }
        catch (Exception) { return null; }
    }
}
