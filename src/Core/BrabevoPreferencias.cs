namespace AutoDimension.Core;

/// <summary>
/// Preferências dos botões de fachada e de traçar cota: o que entra nas cadeias (interseções de
/// paredes, portas e janelas, eixos). Ficam gravadas ao lado de language.txt e valem até serem
/// mudadas. Sem arquivo, valem os padrões da tela de configuração (<see cref="DimensionSettings"/>).
/// </summary>
public static class BrabevoPreferencias
{
    private static readonly string Arquivo = System.IO.Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "Brabevo", "AutoDimension", "preferences.txt");

    public static bool Intersecoes { get; set; }
    public static bool Aberturas { get; set; }
    public static bool Eixos { get; set; }

    static BrabevoPreferencias() => Carregar();

    /// <summary>Lê o arquivo gravado; sem ele (ou com linha ilegível), os padrões.</summary>
    public static void Carregar()
    {
        var padrao = new DimensionSettings();
        Intersecoes = padrao.IncludeWallIntersections;
        Aberturas = padrao.IncludeOpenings;
        Eixos = padrao.IncludeGrids;
        if (!System.IO.File.Exists(Arquivo)) return;
        foreach (var linha in System.IO.File.ReadAllLines(Arquivo))
        {
            var partes = linha.Split('=');
            if (partes.Length != 2 || !bool.TryParse(partes[1].Trim(), out bool valor)) continue;
            switch (partes[0].Trim())
            {
                case "intersecoes": Intersecoes = valor; break;
                case "aberturas": Aberturas = valor; break;
                case "eixos": Eixos = valor; break;
            }
        }
    }

    public static void Salvar()
    {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Arquivo));
        System.IO.File.WriteAllLines(Arquivo, new[]
        {
            "intersecoes=" + Intersecoes, "aberturas=" + Aberturas, "eixos=" + Eixos,
        });
    }
}
