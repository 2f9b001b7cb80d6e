namespace AutoDimension.Geometry;

/// <summary>
/// Porta pura para o índice de fronteiras de cômodos, sem dependência da API do Revit.
/// </summary>
public interface IRoomLink
{
    /// <summary>
    /// The result is false when either wall has no indexed room. The caller picks the fallback.
    /// </summary>
    bool ShareRoom(long wallIdA, long wallIdB);
}
