/*
 * Registers a Revit external application that builds one ribbon tab with one panel holding two
 * push buttons: the main dimension command and the inspect command. Each button gets localized
 * texts, a contextual help link and icons drawn in code at 32 and 16 px. OnStartup first sets the
 * default language in Strings from Revit's language, because every label below is read only once,
 * when its button is created.
 */
using System;
using System.Reflection;
using System.Windows;
using AutoDimension.Core;
using Autodesk.Revit.UI;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AutoDimension.App;

public class AutoDimensionApplication : IExternalApplication
{
    private const string TabName = "Brabevo";
    private const string HelpUrl = "https://cydedex.com/plugins/cotagem-automatica-revit/";

    /// <summary>
    /// Read from Strings each time it is accessed, so the panel title is in whatever language
    /// Strings holds when OnStartup creates the panel.
    /// </summary>
    private static string PanelName => Strings.Get("app.panelName");

    public Result OnStartup(UIControlledApplication application)
    {
        // This has to run before any Strings.Get call below, since labels, tooltips and the panel
        // title are read once here and nothing in this class refreshes them later.
        Strings.InitializeDefaultIfUnset(application.ControlledApplication.Language);
        try
        {
            application.CreateRibbonTab(TabName);
        }
        catch (Exception)
        {
            // Tab already exists; adding to an existing tab is expected.
        }

        // The panel is created on the tab whether CreateRibbonTab just made it or it already
        // existed.
        RibbonPanel panel = application.CreateRibbonPanel(TabName, PanelName);

        string assembly = Assembly.GetExecutingAssembly().Location;
        // Revit runs the command by loading this assembly's path and resolving the class by its
        // full type name, so the button stays tied to AutoDimensionCommand's namespace and name.
        PushButtonData buttonData = new(
            "AutoDimensionRun",
            Strings.Get("app.mainButton.label"),
            assembly,
            typeof(AutoDimensionCommand).FullName!);

        // AddItem returns a general RibbonItem, and the pattern match configures it only when it
        // is a PushButton. Any other result keeps the label but gets no tooltip, help or icons.
        if (panel.AddItem(buttonData) is PushButton pushButton)
        {
            pushButton.ToolTip = Strings.Get("app.mainButton.tooltip");
            pushButton.LongDescription = Strings.Get("app.mainButton.longDescription");
            pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
            pushButton.LargeImage = CreateDimensionIcon(32);
            pushButton.Image = CreateDimensionIcon(16);
        }

        AddInspectButton(panel);

        return Result.Succeeded;
    }

    private static void AddInspectButton(RibbonPanel panel)
    {
        string assembly = Assembly.GetExecutingAssembly().Location;
        PushButtonData buttonData = new(
            "AutoDimensionInspect",
            Strings.Get("app.inspectButton.label"),
            assembly,
            typeof(InspectDimensionCommand).FullName!);

        if (panel.AddItem(buttonData) is PushButton pushButton)
        {
            pushButton.ToolTip = Strings.Get("app.inspectButton.tooltip");
            pushButton.LongDescription = Strings.Get("app.inspectButton.longDescription");
            pushButton.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
            pushButton.LargeImage = CreateInspectIcon(32);
            pushButton.Image = CreateInspectIcon(16);
        }
    }

    private static ImageSource CreateInspectIcon(int size)
    {
        // Shapes are laid out on a 32-unit grid and multiplied by scale. At 16 px scale is 0.5, so
        // the lens centre 13 becomes 6.5 and its radius 8 becomes 4.
        double scale = size / 32d;

        // The stroke is 2 at 32 px; at 16 px, 2 × 0.5 = 1 reaches the Math.Max floor of 1, so
        // strokes never fall below one pixel.
        Pen darkPen = new(new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x25)), Math.Max(1d, 2d * scale));
        darkPen.Freeze();

        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            context.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, size, size));
            // Lente da lupa: círculo no canto superior esquerdo
            context.DrawEllipse(null, darkPen, new Point(13 * scale, 13 * scale), 8 * scale, 8 * scale);
            // Cabo da lupa em diagonal
            context.DrawLine(darkPen, new Point(19 * scale, 19 * scale), new Point(28 * scale, 28 * scale));
        }

        // Rendering at 96 DPI maps one drawing unit to one pixel, so the size × size bitmap
        // matches the grid; Freeze makes it read-only and usable across threads.
        RenderTargetBitmap bitmap = new(
            size, size,
            96d, 96d,
            System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// The class holds only constants, so there is nothing to release.
    /// </summary>
    public Result OnShutdown(UIControlledApplication application)
    {
        return Result.Succeeded;
    }

    private static ImageSource CreateDimensionIcon(int size)
    {
        double scale = size / 32d;

        // 1.6 × scale is 1.6 at 32 px and 0.8 at 16 px, and Math.Max raises the latter to 1.
        Pen darkPen = new(new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x25)), Math.Max(1d, 1.6 * scale));
        darkPen.Freeze();

        // At 16 px these become baseY 10, left 2, right 14 and tickHeight 2, which puts the middle
        // tick at x 8.
        double baseY = 20 * scale;
        double left = 4 * scale;
        double right = 28 * scale;
        double tickHeight = 4 * scale;

        DrawingVisual visual = new();
        using (DrawingContext context = visual.RenderOpen())
        {
            context.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, size, size));

            // Linha horizontal principal da cota
            context.DrawLine(darkPen, new Point(left, baseY), new Point(right, baseY));

            // Marcas verticais nas extremidades e no meio da linha
            double[] xs = { left, (left + right) / 2, right };
            foreach (double x in xs)
            {
                context.DrawLine(darkPen, new Point(x, baseY - tickHeight), new Point(x, baseY + tickHeight));
            }

            // Linhas de chamada que sobem a partir de cada marca
            foreach (double x in xs)
            {
                // Each extension line starts at the top of its tick (baseY − tickHeight) and rises
                // to y = 6 × scale: at 32 px it runs from 16 up to 6.
                context.DrawLine(darkPen, new Point(x, baseY - tickHeight), new Point(x, 6 * scale));
            }
        }

        RenderTargetBitmap bitmap = new(
            size, size,
            96d, 96d,
            System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }
}
