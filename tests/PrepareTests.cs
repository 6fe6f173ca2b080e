/*
 * Checks that JALREZO_Initialize prepares a project and stays stable when run again. It must keep
 * the user's shared parameters file, add the JALREZO_SERIES project parameter, add the
 * JALREZO_Lines filter with two 3D views that show and hide it, and write the version and
 * application global parameters. Running it twice adds no elements. A stored version of 2020 is
 * raised to 2021, and any other older version makes it throw. Each test runs Initialize itself, so
 * the project starts unprepared.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Xunit;

namespace LorroRel.Tests
{
    public class PrepareTests : AddinTest
    {
        /// <summary>
        /// Reads the integer value of the JALREZO_version global parameter, so the tests can
        /// compare versions before and after Initialize.
        /// </summary>
        int Version() => ((IntegerParameterValue)((GlobalParameter)doc.GetElement(GlobalParametersManager.FindByName(doc, "JALREZO_version"))).GetValue()).Value;

        /// <summary>
        /// Creates a 3 ft tray of the "Cable Tray with Fittings" type inside Add and writes the
        /// given label, so the filter can be tested on a real element.
        /// </summary>
        CableTray Tray(string label) => Add(() =>
        {
            var t = CableTray.Create(doc, JALREZO_Util.FindCableTrayTypeId(doc, "Cable Tray with Fittings"), XYZ.Zero, new XYZ(3, 0, 0), ElementId.InvalidElementId);
            t.LookupParameter("JALREZO_LABEL").Set(label);
            return t;
        });

        [Fact]
        public void FirstRunPreparesTheProject()
        {
            // A shared parameters file is set before Initialize, to check that Initialize uses its
            // own file and then puts the user's one back.
            app.SharedParametersFilename = "user.txt";
            JALREZO_Util.JALREZO_Initialize(app, doc);

            Assert.Equal("user.txt", app.SharedParametersFilename);
            Assert.NotNull(JALREZO_Util.GetProjectParameterId(doc, "JALREZO_SERIES"));
            var filter = new FilteredElementCollector(doc).OfClass(typeof(ParameterFilterElement)).Cast<ParameterFilterElement>().Single(f => f.Name == "JALREZO_Lines");
            // The category ids are sorted before the comparison, so the order in which the filter
            // stores them does not matter.
            Assert.Equal(new[] { -2008150, (int)BuiltInCategory.OST_CableTray, (int)BuiltInCategory.OST_CableTrayFitting },
                         filter.GetCategories().Select(c => c.IntegerValue).OrderBy(i => i));
            // The label is given in lower case, so a match here shows the filter's label rule
            // ignores case, and "OTHER" shows that non-matching labels fail.
            Assert.True(filter.GetElementFilter().PassesFilter(Tray("jalrezo_line_L1")));
            Assert.False(filter.GetElementFilter().PassesFilter(Tray("OTHER")));

            var views = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().ToList();
            var shown = views.Single(v => v.Name == "JALREZO Construction Lines");
            var hidden = views.Single(v => v.Name == "JALREZO Hidden Construction Lines");
            Assert.True(shown.GetFilterVisibility(filter.Id));
            // In the view that shows construction lines, the filter override colours projection
            // lines with a red component of 255.
            Assert.Equal(255, shown.GetFilterOverrides(filter.Id).ProjectionLineColor.Red);
            Assert.False(hidden.GetFilterVisibility(filter.Id));
            Assert.Equal(2021, Version());
            var application = (GlobalParameter)doc.GetElement(GlobalParametersManager.FindByName(doc, "JALREZO_application"));
            Assert.Equal("LorroRel", ((StringParameterValue)application.GetValue()).Value);
        }

        [Fact]
        public void SecondRunAddsNothing()
        {
            JALREZO_Util.JALREZO_Initialize(app, doc);
            // The element count is taken after a first run, so the second Initialize and the extra
            // CreateJALREZOViews call must each find and reuse what is already there.
            int count = new FilteredElementCollector(doc).Count();
            JALREZO_Util.JALREZO_Initialize(app, doc);
            JALREZO_Util.CreateJALREZOViews(doc);
            Assert.Equal(count, new FilteredElementCollector(doc).Count());
        }

        [Fact]
        public void Version2020IsRaised()
        {
            // Stores the older version before Initialize runs; the upgrade must raise it to 2021
            // and make JALREZO_SERIES readable on trays made afterwards.
            JALREZO_Util.CreateNewGlobalInteger(doc, "JALREZO_version", 2020);
            JALREZO_Util.JALREZO_Initialize(app, doc);
            Assert.Equal(2021, Version());
            Assert.NotNull(Tray("JALREZO_LINE_L1").LookupParameter("JALREZO_SERIES"));
        }

        [Fact]
        public void AnotherVersionThrows()
        {
            // 2019 is neither the current version nor the one upgrade path, so Initialize must
            // refuse it with InvalidOperationException.
            JALREZO_Util.CreateNewGlobalInteger(doc, "JALREZO_version", 2019);
            Assert.Throws<InvalidOperationException>(() => JALREZO_Util.JALREZO_Initialize(app, doc));
        }
    }
}
