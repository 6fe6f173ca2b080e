// Stand-in for Revit itself (see README): loads the add-ins of a .addin manifest as Revit does, opens one new
// project and runs commands named on standard input.
//   Host.exe <manifest.addin> [data tree laid out into the working folder as its C: drive]
// Input, a line each: a command class (LorroRel.JALREZO_ForgePath, or without the namespace) runs that command
// as a click would; the lines after it answer its picks (an element id; a point "x y z"; a face "x y z nx ny nz";
// an empty line or "cancel" cancels). "list" lists the project; "quit" ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: Host.exe <manifest.addin> [data tree]"); return 2; }
            if (args.Length > 1) CDrive.Lay(args[1], Environment.CurrentDirectory);
            var app = new Autodesk.Revit.ApplicationServices.Application();
            var addins = new List<Assembly>();
            foreach (var addin in XDocument.Load(args[0]).Root.Elements("AddIn"))
            {
                var asm = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), (string)addin.Element("Assembly")));
                addins.Add(asm);
                if ((string)addin.Attribute("Type") != "Application") continue;
                string cls = (string)addin.Element("FullClassName");
                try
                {
                    var a = (IExternalApplication)Activator.CreateInstance(asm.GetType(cls, true));
                    Console.WriteLine(cls + ".OnStartup: " + a.OnStartup(new UIControlledApplication(app)));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Revit: the add-in " + cls + " failed to start. " + Inner(e));
                }
            }
            app.ActiveDocument = app.NewProjectDocument("Project1");
            Autodesk.Revit.UI.Selection.Selection.Input = Console.In;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line == "cancel") continue;
                if (line == "quit") break;
                if (line == "list") { List(app.ActiveDocument); continue; }
                var type = addins.Select(a => a.GetType(line) ?? a.GetType("LorroRel." + line)).FirstOrDefault(t => t != null);
                if (type == null || !typeof(IExternalCommand).IsAssignableFrom(type)) { Console.WriteLine("Revit: the command " + line + " was not found."); continue; }
                Console.WriteLine(line + ": " + Run(app, type));
            }
            return 0;
        }

        /// <summary>Runs a command as a click does; a transaction left open is rolled back, as Revit does.</summary>
        public static Result Run(Autodesk.Revit.ApplicationServices.Application app, Type command)
        {
            string message = "";
            try
            {
                var cmd = (IExternalCommand)Activator.CreateInstance(command);
                return cmd.Execute(new ExternalCommandData(new UIApplication(app)), ref message, new ElementSet());
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (Exception e)
            {
                Console.WriteLine("Revit: External Tool Failure in " + command.FullName + ". " + Inner(e));
                return Result.Failed;
            }
            finally
            {
                app.ActiveDocument.open?.RollBack();
            }
        }

        static string Inner(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            return e.GetType().FullName + ": " + e.Message;
        }

        /// <summary>Each element: id, class, name, location, parameters and connectors (joined to which elements).</summary>
        public static void List(Document doc)
        {
            foreach (var e in new FilteredElementCollector(doc))
            {
                var line = new List<string> { e.Id.ToString(), e.GetType().Name, e.Name };
                if (e.Location is LocationPoint lp) line.Add("at " + lp.Point);
                if (e.Location is LocationCurve lc) line.Add("from " + lc.Curve.GetEndPoint(0) + " to " + lc.Curve.GetEndPoint(1));
                if (e is GlobalParameter g) line.Add("value " + ((dynamic)g.GetValue()).Value);
                if (e is View v) line.AddRange(v.GetFilters().Select(f => "filter " + f + (v.GetFilterVisibility(f) ? " shown" : " hidden")));
                line.AddRange(e.Parameters.Cast<Parameter>().Where(p => p.AsValueString() != null).Select(p => p.ToString()));
                ConnectorSet cons = (e as FamilyInstance)?.MEPModel.ConnectorManager.Connectors ?? (e as Autodesk.Revit.DB.Electrical.CableTray)?.ConnectorManager.Connectors;
                if (cons != null)
                    foreach (Connector c in cons)
                        line.Add("connector " + c.Id + " at " + c.Origin + " Z " + c.CoordinateSystem.BasisZ + " Y " + c.CoordinateSystem.BasisY
                                 + (c.IsConnected ? " to " + string.Join(",", c.AllRefs.Cast<Connector>().Select(r => r.Owner.Id)) : " free"));
                Console.WriteLine(string.Join("; ", line));
            }
        }
    }
}
