// Stand-in for the Revit API (host program), written for this add-in's callers only: it is not
// Revit. The UI side: applications, the ribbon (recorded), task dialogs (printed to standard
// output, answered from a queue that the runner or a test fills) and selection (answered from a
// queue of picks, each passed through the command's selection filter).
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub's ElementSet has no members. Revit's ElementSet holds a set of elements. Commands
    /// here always receive it empty.
    /// </summary>
    public class ElementSet : APIObject { }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;

    public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>Commands posted to run after this one ends, recorded.</summary>
        public List<RevitCommandId> Posted { get; } = new();
        public void PostCommand(RevitCommandId commandId) => Posted.Add(commandId);
    }

    public enum PostableCommand { DetailLine = 1, ModelLine = 2 }

    public class RevitCommandId
    {
        public PostableCommand Command { get; private init; }
        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new() { Command = command };
        public override string ToString() => Command.ToString();
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        public Document Document { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
        public Selection.Selection Selection { get; }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
    [Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    /// <summary>Prints each dialog; the answer is the next queued one, or the default button.</summary>
    public class TaskDialog
    {
        /// <summary>Answers for the coming dialogs, in order.</summary>
        public static Queue<TaskDialogResult> Answers { get; } = new();
        /// <summary>Every dialog shown, as printed.</summary>
        public static List<string> Shown { get; } = new();

        private readonly List<(TaskDialogCommandLinkId id, string text)> _links = new();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public string ExpandedContent { get; set; }
        public string VerificationText { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Ok;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;
        private bool _verified;
        public bool WasVerificationChecked() => _verified;
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainInstruction) => _links.Add((id, mainInstruction));
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainInstruction, string supportingText) => _links.Add((id, mainInstruction + " — " + supportingText));

        public TaskDialogResult Show()
        {
            var text = new System.Text.StringBuilder();
            text.AppendLine($"[{Title}] {MainInstruction}");
            if (!string.IsNullOrEmpty(MainContent)) text.AppendLine(MainContent);
            if (!string.IsNullOrEmpty(ExpandedContent)) text.AppendLine(ExpandedContent);
            foreach (var (id, t) in _links) text.AppendLine($"  ({(int)id - 1000}) {t}");
            if (!string.IsNullOrEmpty(VerificationText)) text.AppendLine($"  [ ] {VerificationText}");
            if (!string.IsNullOrEmpty(FooterText)) text.AppendLine(FooterText);
            Shown.Add(text.ToString());
            Console.Write(text);
            // If nothing is queued and no default is set, a dialog still answers Ok even when its
            // buttons include neither Ok nor Close. Revit's dialog can only return a button or
            // command link it actually offered.
            var answer = Answers.Count > 0 ? Answers.Dequeue()
                : DefaultButton != TaskDialogResult.None ? DefaultButton
                : CommonButtons.HasFlag(TaskDialogCommonButtons.Close) ? TaskDialogResult.Close
                : TaskDialogResult.Ok;
            // Here the box counts as ticked only when the answer is Yes and verification text was
            // set. In Revit, WasVerificationChecked reports whether the user ticked the box,
            // whichever button closed the dialog.
            _verified = answer == TaskDialogResult.Yes && VerificationText != null;
            Console.WriteLine($"  -> {answer}");
            return answer;
        }

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
            new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
    }

    public enum UITheme { Light, Dark }

    public static class UIThemeManager
    {
        public static UITheme CurrentTheme { get; set; } = UITheme.Light;
    }

    public enum ContextualHelpType { None, Url, ContextId, ChmFile }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType type, string path) { HelpType = type; HelpPath = path; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
        /// <summary>The host's image type is WPF's ImageSource; kept untyped here.</summary>
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public string LongDescription { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className) { }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Enabled { get; set; } = true;
        public ContextualHelp Help { get; private set; }
        public void SetContextualHelp(ContextualHelp help) => Help = help;
    }

    public class RibbonButton : RibbonItem
    {
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        public string ClassName { get; internal set; }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string tab, string name) { Tab = tab; Name = name; Title = name; }
        public string Tab { get; }
        public string Name { get; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new();

        public RibbonItem AddItem(RibbonItemData data)
        {
            // This stub accepts only PushButtonData, and any other item data fails this cast.
            // Revit's AddItem also takes pulldown, split, combo box, text box and radio group data
            // and creates the matching item.
            var b = (PushButtonData)data;
            var item = new PushButton
            {
                Name = b.Name, ItemText = b.Text, ToolTip = b.ToolTip, LongDescription = b.LongDescription,
                Image = b.Image, LargeImage = b.LargeImage, ClassName = b.ClassName,
            };
            Items.Add(item);
            return item;
        }
        /// <summary>
        /// This stub adds nothing, so Items never holds a separator. Revit's AddSeparator places a
        /// separator on the panel.
        /// </summary>
        public void AddSeparator() { }
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(Autodesk.Revit.ApplicationServices.ControlledApplication app) { ControlledApplication = app; }
        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }
        public List<string> Tabs { get; } = new();
        public List<RibbonPanel> Panels { get; } = new();
        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A tab with this name already exists.");
            Tabs.Add(tabName);
        }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!Tabs.Contains(tabName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("No tab has this name.");
            var p = new RibbonPanel(tabName, panelName);
            Panels.Add(p);
            return p;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using Autodesk.Revit.DB;

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    /// <summary>The user's picks, queued; a pick the filter refuses is skipped, as the host would not take it.</summary>
    public class Selection
    {
        private readonly Document _doc;
        private List<ElementId> _selected = new();
        internal Selection(Document doc) { _doc = doc; }

        /// <summary>Element ids the user will pick, in order; an empty queue is the user pressing Esc.</summary>
        public Queue<ElementId> Picks { get; } = new();

        public ICollection<ElementId> GetElementIds() => _selected.ToList();
        public void SetElementIds(ICollection<ElementId> ids) => _selected = ids.ToList();

        public Reference PickObject(ObjectType type, string prompt) => PickObject(type, null, prompt);

        public Reference PickObject(ObjectType type, ISelectionFilter filter, string prompt)
        {
            Console.WriteLine($"[pick] {prompt}");
            while (Picks.Count > 0)
            {
                var e = _doc.GetElement(Picks.Dequeue());
                if (e != null && (filter == null || filter.AllowElement(e))) return new Reference(e);
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
        }

        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter, string prompt)
        {
            Console.WriteLine($"[pick many] {prompt}");
            var picked = new List<Reference>();
            while (Picks.Count > 0)
            {
                var e = _doc.GetElement(Picks.Dequeue());
                if (e != null && (filter == null || filter.AllowElement(e))) picked.Add(new Reference(e));
            }
            if (picked.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            return picked;
        }
    }
}
