using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, DisableTestParallelization = true)]

namespace LorroRel.Tests
{
    /// <summary>
    /// Each test runs in a fresh temporary copy of the data tree, laid out as the host lays out its C: drive,
    /// on a new project of the Revit stand-in, with the add-in's static state new and standard output caught.
    /// </summary>
    public abstract class AddinTest : IDisposable
    {
        protected readonly Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
        protected readonly Document doc;
        protected readonly StringWriter output = new StringWriter();
        readonly string work = Path.Combine(Path.GetTempPath(), "lorrorel-" + Guid.NewGuid().ToString("N"));
        readonly string cwd = Environment.CurrentDirectory;
        readonly TextWriter stdout = Console.Out;

        protected AddinTest()
        {
            Directory.CreateDirectory(work);
            Host.CDrive.Lay(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data"), work);
            Environment.CurrentDirectory = work;
            Console.SetOut(output);
            doc = app.NewProjectDocument("Test");
            app.ActiveDocument = doc;
            Autodesk.Revit.UI.Selection.Selection.Answers.Clear();
            // The start reads the saved language: every test starts in the table's first one.
            ForgetLanguage();
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Clear();
            App.Globals.lang = new JALREZO_Lang();
            App.Globals.series = new JALREZO_Series();
            App.Globals.nLanguage = 1;
            App.Globals.TSeries = App.Globals.Label_Series = null;
            App.Globals.guLine = new JALREZO_Line();
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            Environment.CurrentDirectory = cwd;
            // Directory.Delete would map the backslash names inside under MONO_IOMAP.
            System.Diagnostics.Process.Start("rm", "-rf \"" + work + "\"").WaitForExit();
        }

        protected static void ForgetLanguage() => Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\LorroRel", false);

        /// <summary>Calls one of App's own start methods.</summary>
        protected static void CallApp(string method, params object[] args) =>
            typeof(App).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        /// <summary>The start as far as Mono reaches it, then the series catalogue on the series button that
        /// the stand-in's ribbon gives, as AddRibbonButtons makes it.</summary>
        protected IList<Autodesk.Revit.UI.RibbonItem> Start()
        {
            CallApp("LoadLanguage");
            var uca = new UIControlledApplication(app);
            uca.CreateRibbonTab("Calberix Busbars");
            var items = uca.CreateRibbonPanel("Calberix Busbars", "Designer").AddStackedItems(
                new PushButtonData("JALREZO_btn_series0", "JALREZO_SERIES", "LorroRel.dll", "LorroRel.JALREZO_AutoPath"),
                new PushButtonData("JALREZO_btn_series", "XCP-HP 2500A AL", "LorroRel.dll", "LorroRel.JALREZO_SelectSeries"),
                new PushButtonData("JALREZO_btn_series2", "(empty)", "LorroRel.dll", "LorroRel.JALREZO_AutoPath"));
            App.Globals.Label_Series = items[0] as PushButton;
            App.Globals.TSeries = items[1] as PushButton;
            CallApp("LoadSeries");
            return items;
        }

        /// <summary>Runs a command as the host does on a click, the picks answered in turn.</summary>
        protected Result Run<T>(params string[] answers) where T : IExternalCommand
        {
            foreach (var a in answers) Autodesk.Revit.UI.Selection.Selection.Answers.Enqueue(a);
            return Host.Program.Run(app, typeof(T));
        }

        /// <summary>Answers the next dialogs of type F in turn, as a user would, each once it is open.</summary>
        protected static void OnDialog<F>(params Action<F>[] answers) where F : System.Windows.Forms.Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            var queue = new Queue<Action<F>>(answers);
            F last = null;
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.OfType<F>().FirstOrDefault();
                if (form == null || form == last) return;
                last = form;
                queue.Dequeue()(form);
                if (queue.Count == 0) timer.Stop();
            };
            timer.Start();
        }

        /// <summary>The type of a family file, loaded (or found, when it is loaded already) and activated; inside Add.</summary>
        protected FamilySymbol Symbol(string path)
        {
            Family f;
            if (!doc.LoadFamily(path, out f))
                f = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Single(x => path.EndsWith("\\" + x.Name + ".rfa"));
            var s = (FamilySymbol)doc.GetElement(f.GetFamilySymbolIds().First());
            s.Activate();
            return s;
        }

        protected T Add<T>(Func<T> make) where T : Element
        {
            var t = new Transaction(doc, "test input");
            t.Start();
            var e = make();
            t.Commit();
            return e;
        }
    }
}
