/*
 * Redirects the add-in's data folder to a temporary folder for each process, and provides Host,
 * which builds a UI application around a model and runs one command. Init runs before any test, so
 * every AppDataDir lookup resolves under DataRoot. Tests run one at a time and share that folder
 * and the static TaskDialog queues.
 */
using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AutoDimension.Tests;

internal static class TestSetup
{
    /// <summary>The add-in's data folder (ApplicationData) points at a temporary folder, never the real one.</summary>
    public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "autodim-tests-" + Environment.ProcessId);

    /// <summary>
    /// A module initializer runs once, before any other code in this assembly, so no test can reach
    /// the real folder first.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(DataRoot);
        // On Unix, .NET resolves SpecialFolder.ApplicationData from XDG_CONFIG_HOME, so this puts
        // the lookup under DataRoot.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataRoot);
        Environment.SetEnvironmentVariable("APPDATA", DataRoot);
    }

    /// <summary>
    /// Evaluated on each call, so it follows the variables Init set.
    /// </summary>
    public static string AppDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brabevo", "AutoDimension");
}

/// <summary>Runs a command as the host does: the model as the runner loads it, picks and answers queued.</summary>
internal static class Host
{
    public static RevitStandIn.ModelFile Sample() => RevitStandIn.ModelFile.Load(Path.Combine(AppContext.BaseDirectory, "sample.json"));

    public static (Autodesk.Revit.UI.Result result, List<string> dialogs) Run(
        Autodesk.Revit.UI.IExternalCommand command, RevitStandIn.ModelFile model, string[] picks = null,
        Autodesk.Revit.UI.TaskDialogResult[] answers = null)
    {
        var app = new Autodesk.Revit.UI.UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        // With no model, ActiveUIDocument stays unset, and picks are ignored.
        if (model != null)
        {
            app.ActiveUIDocument = new Autodesk.Revit.UI.UIDocument(model.Document);
            foreach (var p in picks ?? Array.Empty<string>()) app.ActiveUIDocument.Selection.Picks.Enqueue(model[p].Id);
        }
        // Answers left over from an earlier run are cleared before this command's queued answers
        // go in.
        Autodesk.Revit.UI.TaskDialog.Answers.Clear();
        foreach (var a in answers ?? Array.Empty<Autodesk.Revit.UI.TaskDialogResult>()) Autodesk.Revit.UI.TaskDialog.Answers.Enqueue(a);
        // Shown keeps every dialog of the process; remembering its length lets the return value
        // hold only this command's dialogs.
        int shown = Autodesk.Revit.UI.TaskDialog.Shown.Count;
        string message = "";
        var result = command.Execute(new Autodesk.Revit.UI.ExternalCommandData { Application = app }, ref message, new Autodesk.Revit.DB.ElementSet());
        return (result, Autodesk.Revit.UI.TaskDialog.Shown.Skip(shown).ToList());
    }
}
