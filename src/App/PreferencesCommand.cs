using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AutoDimension.UI;

namespace AutoDimension.App;

/// <summary>Preferências: o que os botões de fachada e de linha cotam, e o idioma.</summary>
[Transaction(TransactionMode.ReadOnly)]
public class PreferencesCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) =>
        new PreferencesWindow().ShowDialog() == true ? Result.Succeeded : Result.Cancelled;
}
