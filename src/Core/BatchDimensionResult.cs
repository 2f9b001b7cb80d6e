namespace AutoDimension.Core;

/// <summary>
/// Resultado de criar cotas em um LOTE de vistas.
/// Falhas de vistas individuais vão para Failures.
/// </summary>
public class BatchDimensionResult
{
    public int Created { get; set; }
    public int Deleted { get; set; }
    public int SkippedAlreadyDimensioned { get; set; }
    public int Runs { get; set; }
    public List<string> Failures { get; } = new();
    public List<string> Diagnostics { get; } = new();

    /// <summary>Resumo de substituição: "7 apagadas (1 em vistas diferentes, 2 presas)".</summary>
    public string ReplaceReport { get; set; }

    /// <summary>Quantas das cotas criadas ficaram incompletas.</summary>
    public int PartialCount { get; set; }

    /// <summary>"46 finas + 14 grossas": por que a execução tomou o caminho que tomou.</summary>
    public string ModeSummary { get; set; }


    /// <summary>
    /// Adds created dimensions to failure entries. Deleted, skipped and partial counts are not part
    /// of it.
    /// </summary>
    public int Total => Created + Failures.Count;

    /// <summary>
    /// Soma dois resultados. Os dois campos de texto (ReplaceReport e
    /// ModeSummary) são concatenados com " | ", ignorando os vazios.
    /// </summary>
    public static BatchDimensionResult Combine(BatchDimensionResult a, BatchDimensionResult b)
    {
        // Counts are summed. If both texts are empty or null, Join gives an empty string rather
        // than null, so a combined result never holds null there.
        var r = new BatchDimensionResult
        {
            Created = a.Created + b.Created,
            Deleted = a.Deleted + b.Deleted,
            SkippedAlreadyDimensioned = a.SkippedAlreadyDimensioned + b.SkippedAlreadyDimensioned,
            Runs = a.Runs + b.Runs,
            PartialCount = a.PartialCount + b.PartialCount,
            ReplaceReport = string.Join(" | ", new[] { a.ReplaceReport, b.ReplaceReport }
                .Where(r => !string.IsNullOrEmpty(r))),
            ModeSummary = string.Join(" | ", new[] { a.ModeSummary, b.ModeSummary }
                .Where(m => !string.IsNullOrEmpty(m)))
        };
        // Failures and Diagnostics are get-only, so they are filled after construction, with a's
        // entries before b's.
        r.Failures.AddRange(a.Failures);
        r.Failures.AddRange(b.Failures);
        r.Diagnostics.AddRange(a.Diagnostics);
        r.Diagnostics.AddRange(b.Diagnostics);
        return r;
    }
}
