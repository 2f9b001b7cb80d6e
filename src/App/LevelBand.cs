namespace AutoDimension.App;

/// <summary>
/// Faixa vertical de uma planta, em pés: de <see cref="Bottom"/> (plano inferior) a
/// <see cref="Top"/> (plano de corte). Sem faixa legível, <see cref="IsUnbounded"/>.
/// </summary>
public class LevelBand
{
    public double Top { get; set; } = double.MaxValue;
    public double Bottom { get; set; } = double.MinValue;
    public bool IsUnbounded { get; set; }
}
