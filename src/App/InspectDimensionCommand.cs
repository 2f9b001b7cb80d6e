/*
 * Lets the user pick one element and rejects anything that is not a Dimension. For a dimension, it
 * shows a dialog whose expanded section holds the report from Relatorio. Every property read that
 * could throw goes through Ler, so one unreadable value becomes an error line and the remaining
 * lines still print.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AutoDimension.Core;

namespace AutoDimension.App;

/// <summary>
/// Inspecionar cota, somente leitura: o usuário escolhe uma cota e vê o tipo, o estilo, os
/// segmentos e, para cada referência, o elemento, a categoria, o tipo de referência e a
/// representação estável.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
public class InspectDimensionCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var uidoc = commandData.Application.ActiveUIDocument;
        // With no open document, the not-a-dimension message is reused.
        if (uidoc?.Document == null) { message = Strings.Get("error.notADimension"); return Result.Failed; }
        Element escolhido;
        // Pressing Esc throws OperationCanceledException, which ends the command as Cancelled.
        try { escolhido = uidoc.Document.GetElement(uidoc.Selection.PickObject(ObjectType.Element, Strings.Get("pickPrompt.dimension"))); }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return Result.Cancelled; }

        if (escolhido is not Dimension cota)
        {
            TaskDialog.Show(Strings.Get("inspect.dialogTitle"), Strings.Get("error.notADimension"));
            return Result.Failed;
        }
        new TaskDialog(Strings.Get("inspect.dialogTitle"))
        {
            // The reference count goes into the headline, and the report sits in the expandable
            // section.
            MainInstruction = Strings.Get("inspect.mainInstruction", cota.References.Size),
            MainContent = Strings.Get("inspect.mainContent"),
            ExpandedContent = Relatorio(uidoc.Document, cota),
        }.Show();
        return Result.Succeeded;
    }

    /// <summary>O relatório da cota, uma linha por dado.</summary>
    internal static string Relatorio(Document doc, Dimension cota)
    {
        var linhas = new List<string>
        {
            Strings.Get("inspect.dimType", Ler(() => cota.DimensionType?.Name ?? Strings.Get("fallback.noType"))),
            Strings.Get("inspect.styleType", Ler(() => cota.DimensionType?.StyleType.ToString() ?? Strings.Get("fallback.noType"))),
            Strings.Get("inspect.segments", Ler(() => cota.NumberOfSegments.ToString())),
            Strings.Get("inspect.references", cota.References.Size),
        };
        // The counter is pre-incremented below, so references are numbered from 1.
        int i = 0;
        foreach (Reference referencia in cota.References)
        {
            linhas.Add(Strings.Get("inspect.refSeparator", ++i));
            // This is null when the reference resolves to no element, and the fallback null text
            // is shown instead.
            var elemento = Ler(() => doc.GetElement(referencia) is { } e ? e.Name : null);
            // ElementId is read outside Ler, so it is printed even when the element name fails.
            linhas.Add(Strings.Get("inspect.element", elemento ?? Strings.Get("fallback.null"), referencia.ElementId));
            linhas.Add(Strings.Get("inspect.category", Ler(() => doc.GetElement(referencia)?.Category?.Name ?? Strings.Get("fallback.noCategory"))));
            linhas.Add(Strings.Get("inspect.refType", Ler(() => referencia.ElementReferenceType.ToString())));
            linhas.Add(Strings.Get("inspect.stableRep", Ler(() => referencia.ConvertToStableRepresentation(doc) ?? Strings.Get("fallback.unreadable"))));
        }
        return string.Join("\n", linhas);
    }

    /// <summary>O valor lido, ou o erro em texto: um dado ilegível não derruba o relatório.</summary>
    private static string Ler(Func<string> ler)
    {
        // Any exception is caught and its message is wrapped in the fallback error text.
        try { return ler(); }
        catch (Exception ex) { return Strings.Get("fallback.error", ex.Message); }
    }
}
