/*
 * Writes one door or window as JSON properties through a Utf8JsonWriter: host id, location point,
 * facing vector, width, height and the family's references.
 */
using System.Text.Json;
using Autodesk.Revit.DB;

namespace AutoDimension.App
{
    public partial class LeituraCompletaCommand
    {
        /// <summary>Porta ou janela: família, hospedeira, ponto, frente, largura, altura e referências.</summary>
        private void Abertura(Utf8JsonWriter w, FamilyInstance fi)
        {
            Doc(w, fi);
            Id(w, "hospedeira", fi.Host?.Id);
            // Only point-located instances write the point; otherwise the key is left out.
            if (fi.Location is LocationPoint lp) Pt(w, "ponto", lp.Point);
            Vec(w, "frente", fi.FacingOrientation);
            var largura = LerMm(fi, new[] { BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.FAMILY_WIDTH_PARAM });
            // Values are rounded to one decimal, for example 900.04 becomes 900.0. A missing value
            // is written as JSON null so the key is always present.
            if (largura.HasValue) w.WriteNumber("larguraMm", Math.Round(largura.Value, 1));
            else w.WriteNull("larguraMm");
            var altura = LerMm(fi, new[] { BuiltInParameter.DOOR_HEIGHT, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.FAMILY_HEIGHT_PARAM });
            if (altura.HasValue) w.WriteNumber("alturaMm", Math.Round(altura.Value, 1));
            else w.WriteNull("alturaMm");
            ReferenciasDaFamilia(w, fi);
        }
    }
}
