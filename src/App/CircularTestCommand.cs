using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AutoDimension.App;

/// <summary>
/// Teste circular: monta, no nível da planta ativa, um setor de coroa circular para testar cotas
/// de arco: duas paredes radiais (a 190° e a 201,9°, de 5 a 20 pés do centro) e duas curvas que as
/// fecham (a interna, de 5 pés, e a externa, de 20). A sonda de arco usa o mesmo setor.
/// </summary>
[Transaction(TransactionMode.Manual)]
public class CircularTestCommand : IExternalCommand
{
    private const double RaioInterno = 5.0, RaioExterno = 20.0, Altura = 10.0;
    internal const double AnguloInicial = 190.0, AnguloFinal = 201.9;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var doc = commandData.Application.ActiveUIDocument?.Document;
        if (doc?.ActiveView is not ViewPlan view || view.GenLevel == null)
        {
            TaskDialog.Show("Teste circular", "Abra um projeto e ative uma planta.");
            return Result.Failed;
        }
        var tipo = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().FirstOrDefault(t => t.Kind == WallKind.Basic);
        if (tipo == null)
        {
            TaskDialog.Show("Teste circular", "O projeto não tem tipo de parede básica.");
            return Result.Failed;
        }
        var paredes = Montar(doc, view.GenLevel, tipo);
        TaskDialog.Show("Teste circular", $"{paredes.Count} paredes criadas no nível {view.GenLevel.Name}.");
        return Result.Succeeded;
    }

    /// <summary>
    /// Cria o setor numa transação própria: [0] e [1] as radiais, [2] a curva interna, [3] a
    /// curva externa.
    /// </summary>
    public static List<Wall> Montar(Document doc, Level level, WallType tipo)
    {
        double meio = (AnguloInicial + AnguloFinal) / 2;
        var curvas = new Curve[]
        {
            Line.CreateBound(PontoPolar(RaioInterno, AnguloInicial), PontoPolar(RaioExterno, AnguloInicial)),
            Line.CreateBound(PontoPolar(RaioInterno, AnguloFinal), PontoPolar(RaioExterno, AnguloFinal)),
            Arc.Create(PontoPolar(RaioInterno, AnguloInicial), PontoPolar(RaioInterno, AnguloFinal), PontoPolar(RaioInterno, meio)),
            Arc.Create(PontoPolar(RaioExterno, AnguloInicial), PontoPolar(RaioExterno, AnguloFinal), PontoPolar(RaioExterno, meio)),
        };
        using (var t = new Transaction(doc, "Teste circular"))
        {
            t.Start();
            var paredes = curvas.Select(c => Wall.Create(doc, c, tipo.Id, level.Id, Altura, 0, false, false)).ToList();
            t.Commit();
            return paredes;
        }
    }

    /// <summary>Ponto em planta a <paramref name="raio"/> pés da origem, no ângulo dado em graus.</summary>
    public static XYZ PontoPolar(double raio, double anguloGraus)
    {
        double a = anguloGraus * Math.PI / 180.0;
        return new XYZ(raio * Math.Cos(a), raio * Math.Sin(a), 0);
    }
}
