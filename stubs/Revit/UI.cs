// Stand-in for Revit's UI API (commands, documents, picks, dialogs, ribbon) and the AdWindows ribbon: see README.
// Where Revit takes a WPF type (button images, panel brushes) this takes object, so nothing here needs WPF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionMode Mode { get; }
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2 }
    public enum PostableCommand { PlaceAComponent = 32959 }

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
        public UIApplication Application { get; }
        public ExternalCommandData(UIApplication app) { Application = app; }
    }

    public class UIApplication
    {
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIApplication(Autodesk.Revit.ApplicationServices.Application app) { Application = app; }
        public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);
        /// <summary>Revit runs a posted command once the current one ends; the host reports it.</summary>
        public void PostCommand(RevitCommandId commandId) => Console.WriteLine("Posted command: " + commandId.Name);
    }

    public class RevitCommandId
    {
        public string Name { get; }
        RevitCommandId(PostableCommand c) { Name = c.ToString(); }
        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command);
    }

    public class UIDocument
    {
        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
        public UIDocument(Document doc) { Document = doc; Selection = new Autodesk.Revit.UI.Selection.Selection(doc); }
    }

    public static class TaskDialog
    {
        /// <summary>Shows "title: text" on standard output.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            return TaskDialogResult.Ok;
        }
    }

    // ------------------------------------------------------------------ ribbon

    public class UIControlledApplication
    {
        public Autodesk.Revit.ApplicationServices.Application ControlledApplication { get; }
        public UIControlledApplication(Autodesk.Revit.ApplicationServices.Application app) { ControlledApplication = app; }

        public void CreateRibbonTab(string tabName)
        {
            var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            if (ribbon.Tabs.Any(t => t.Id == tabName)) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " already exists.");
            ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
        }

        /// <summary>
        /// Revit throws when the tab already has a panel of that name, while this stub adds a
        /// second one.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var tab = Autodesk.Windows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == tabName)
                      ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " does not exist.");
            var panel = new Autodesk.Windows.RibbonPanel();
            panel.Source.Name = panel.Source.Title = panelName;
            tab.Panels.Add(panel);
            return new RibbonPanel(tabName, panel);
        }
    }

    public class RibbonPanel
    {
        readonly string tab;
        readonly Autodesk.Windows.RibbonPanel panel;
        internal RibbonPanel(string tabName, Autodesk.Windows.RibbonPanel p) { tab = tabName; panel = p; }
        public string Name => panel.Source.Name;

        public RibbonItem AddItem(RibbonItemData data)
        {
            var w = new Autodesk.Windows.RibbonButton { Id = "CustomCtrl_%CustomCtrl_%" + tab + "%" + Name + "%" + data.Name, Text = data.Text };
            panel.Source.Items.Add(w);
            RibbonItem item;
            // Here any data other than PushButtonData becomes a ComboBox. Revit builds the item
            // its data type names and throws on a name already used in the panel.
            if (data is PushButtonData) item = new PushButton(w);
            else item = new ComboBox(w);
            item.Name = data.Name;
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) =>
            new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };
    }

    public abstract class RibbonItemData
    {
        public string Name { get; }
        public string Text { get; set; }
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// The assembly and class names are dropped, so pressing the button runs nothing. Revit
        /// keeps them and runs that class's Execute when the button is pressed.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
    }

    public class ComboBoxData : RibbonItemData { public ComboBoxData(string name) : base(name, name) { } }

    public class ComboBoxMemberData : RibbonItemData { public ComboBoxMemberData(string name, string text) : base(name, text) { } }

    public abstract class RibbonItem
    {
        internal readonly Autodesk.Windows.RibbonItem item;
        internal RibbonItem(Autodesk.Windows.RibbonItem w) { item = w; }
        public string Name { get; internal set; }
        public string ItemText { get => item.Text; set => item.Text = value; }
        public bool Enabled { get => item.IsEnabled; set => item.IsEnabled = value; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(Autodesk.Windows.RibbonItem w) : base(w) { }
        public object LargeImage { get; set; }
    }

    public class ComboBoxMember
    {
        public string Name { get; }
        public string ItemText { get; }
        internal ComboBoxMember(ComboBoxMemberData d) { Name = d.Name; ItemText = d.Text; }
    }

    public class ComboBox : RibbonItem
    {
        readonly List<ComboBoxMember> members = new List<ComboBoxMember>();
        ComboBoxMember current;
        internal ComboBox(Autodesk.Windows.RibbonItem w) : base(w) { }
        public event EventHandler<Autodesk.Revit.UI.Events.ComboBoxCurrentChangedEventArgs> CurrentChanged;
        public ComboBoxMember AddItem(ComboBoxMemberData data)
        {
            var m = new ComboBoxMember(data);
            members.Add(m);
            if (current == null) current = m;
            return m;
        }
        /// <summary>Choosing a member raises CurrentChanged, as a user's choice does.</summary>
        public ComboBoxMember Current
        {
            get => current;
            set
            {
                var old = current;
                current = value;
                if (old != value) CurrentChanged?.Invoke(this, new Autodesk.Revit.UI.Events.ComboBoxCurrentChangedEventArgs(old, value));
            }
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ComboBoxCurrentChangedEventArgs : EventArgs
    {
        public ComboBoxMember OldValue { get; }
        public ComboBoxMember NewValue { get; }
        internal ComboBoxCurrentChangedEventArgs(ComboBoxMember o, ComboBoxMember n) { OldValue = o; NewValue = n; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    /// <summary>Picks take their answers from a queue that a test fills, then from the host's standard input:
    /// an element id; a point "x y z"; a face "x y z nx ny nz" (the picked point and the face's normal).
    /// An empty or missing answer, or "cancel", is the user cancelling.</summary>
    public class Selection
    {
        public static readonly Queue<string> Answers = new Queue<string>();
        public static TextReader Input;
        readonly Document doc;
        internal Selection(Document d) { doc = d; }

        static double[] Answer(string prompt, int count)
        {
            Console.WriteLine(prompt);
            string line = Answers.Count > 0 ? Answers.Dequeue() : Input?.ReadLine();
            var parts = (line ?? "").Split(new[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var values = new double[count];
            if (parts.Length < count || parts.Take(count).Where((p, i) => !double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])).Any())
                throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            return values;
        }

        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            if (objectType == ObjectType.Face)
            {
                var v = Answer(statusPrompt, 6);
                var p = new XYZ(v[0], v[1], v[2]);
                // Revit's face reference points at the picked element, while this one carries
                // InvalidElementId and holds the face itself.
                return new Reference(ElementId.InvalidElementId, p) { face = new PlanarFace { Origin = p, FaceNormal = new XYZ(v[3], v[4], v[5]) } };
            }
            // Beyond Face, the object type is not checked, and the reference has no GlobalPoint,
            // whereas Revit gives the picked point for PointOnElement.
            var e = doc.GetElement(new ElementId((int)Answer(statusPrompt, 1)[0]));
            if (e == null) throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            return new Reference(e);
        }

        public XYZ PickPoint(string statusPrompt)
        {
            var v = Answer(statusPrompt, 3);
            return new XYZ(v[0], v[1], v[2]);
        }
    }
}

namespace Autodesk.Windows
{
    public class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        /// <summary>
        /// The searchActiveTabOnly flag is ignored and every tab is searched, unlike AdWindows,
        /// which limits the search to the active tab when the flag is true.
        /// </summary>
        public RibbonItem FindItem(string id, bool searchActiveTabOnly) =>
            Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Source.Items).FirstOrDefault(i => i.Id == id);
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; } = new RibbonPanelSource();
        public object CustomPanelTitleBarBackground { get; set; }
        public object CustomPanelBackground { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public object Tag { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; } = true;
        public bool ShowImage { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public double MinWidth { get; set; }
    }

    public class RibbonButton : RibbonItem { }
}
