/*
 * Integration tests that write chart, terrain and waypoint files to disk, start the program or its
 * environment over them, and check what loads, what the chart window and waypoint finder do, and
 * how airspace culling follows altitude. Each test gets its own temporary folder, which the
 * constructor creates and Dispose deletes after clearing the data-folder environment variable.
 * Small static writers compose: Packed turns a record-writing callback into one named entry,
 * compressed with Brotli if asked, and WriteChart puts such entries after the header. Private
 * state is reached by reflection where no public hook exists, and waits go through program.Until.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class AviationDataTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form (32 hex digits, no hyphens) makes the name unique, and xUnit builds a
        /// new instance for each test, so no two tests share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "avdata-" + Guid.NewGuid().ToString("N"));

        public AviationDataTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Cleared before the folder goes, so a later test that never calls StartEnvironment
            // isn't pointed at a deleted folder.
            Environment.SetEnvironmentVariable("PELROZO_DATA", null);
            // The recursive delete also takes the data subfolder and everything written under it.
            Directory.Delete(folder, true);
        }

        // Chart files in the documented format (README, "Chart file format"): header, then
        // name, length and bytes of each packed file.
        internal static void WriteChart(string path, string name, DateTime validFrom, DateTime validTo, DateTime produced,
            params KeyValuePair<string, byte[]>[] files)
        {
            // With this writer each string is a 7-bit-encoded length followed by its UTF-8 bytes,
            // and each DateTime below goes in as its Int64 tick count.
            using (BinaryWriter writer = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                // The byte-array overload writes the four ASCII bytes raw, with no length prefix,
                // unlike the string writes that follow.
                writer.Write(Encoding.ASCII.GetBytes("SKYD"));
                writer.Write(7);
                writer.Write(name);
                writer.Write(validFrom.Ticks);
                writer.Write(validTo.Ticks);
                writer.Write(produced.Ticks);
                // No entry count is written, so the packed entries run to the end of the file; an
                // empty files array gives a chart with only the header.
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    writer.Write(file.Key);
                    // The Int32 length comes before the bytes; for a compressed entry it is the
                    // compressed length.
                    writer.Write(file.Value.Length);
                    writer.Write(file.Value);
                }
            }
        }

        internal static KeyValuePair<string, byte[]> Packed(string name, bool brotli, Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8))
                write(writer);
            // The bytes are read only after the using block has disposed the writer, so all
            // buffered output has reached the stream; MemoryStream.ToArray still works on a closed
            // stream.
            byte[] bytes = ms.ToArray();
            // Compression covers the whole record buffer, including the leading record count the
            // callers write.
            if (brotli)
                bytes = BrotliSharpLib.Brotli.CompressBuffer(bytes, 0, bytes.Length, 5, 22, null);
            return new KeyValuePair<string, byte[]>(name, bytes);
        }

        // One airspace record with a rectangular boundary, from the surface to 2500 ft unless
        // another top is given.
        internal static void WriteAirspace(BinaryWriter w, string identifier, double south, double west, double north, double east,
            AirspaceType type = AirspaceType.ControlZone, VerticalPositionType topType = VerticalPositionType.Altitude, int top = 2500)
        {
            w.Write(identifier);
            w.Write(identifier + " Zone");
            w.Write((int)type);
            w.Write(string.Empty);
            w.Write((int)AirspaceClassification.D);
            w.Write((int)AirspaceActive.Yes);
            // The floor is a type-and-value pair, here the reference type with value 0; the top
            // pair follows in the same form.
            w.Write((int)VerticalPositionType.Reference); w.Write(0);
            w.Write((int)topType); w.Write(top);
            // The vertex count comes first, then the corners as latitude-longitude pairs:
            // south-west, north-west, north-east, south-east. For EGTT below that gives (50,-2),
            // (51,-2), (51,0), (50,0).
            w.Write(4);
            foreach (double[] p in new[] { new[] { south, west }, new[] { north, west }, new[] { north, east }, new[] { south, east } })
            {
                w.Write(p[0]);
                w.Write(p[1]);
            }
            w.Write(string.Empty);
        }

        // A terrain grid: 0.1 degree spacing from 50N 1W, heights in feet, row by row from the south.
        private static void WriteTerrain(string path, short[,] heights)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("SKTR"));
                // The origin goes in as -1.0 then 50.0, which is 1W 50N, followed by the spacing
                // in degrees.
                writer.Write(-1.0);
                writer.Write(50.0);
                writer.Write(0.1);
                // The column count comes before the row count, so a 6 by 6 array spans 50.0N to
                // 50.5N and 1.0W to 0.5W.
                writer.Write(heights.GetLength(1));
                writer.Write(heights.GetLength(0));
                // The grid is row-major from the southern row, and each height is a 16-bit value.
                for (int row = 0; row < heights.GetLength(0); row++)
                    for (int column = 0; column < heights.GetLength(1); column++)
                        writer.Write(heights[row, column]);
            }
        }

        // The environment as the program builds it (with the test's licences), its data folder
        // (PELROZO_DATA) in the test's folder.
        private ApplicationEnvironment StartEnvironment()
        {
            // The variable is set before Build so the environment finds its data folder inside the
            // test folder; Dispose clears it.
            Environment.SetEnvironmentVariable("PELROZO_DATA", Path.Combine(folder, "data"));
            return ProgramStart.Build();
        }

        private static void WriteAerodrome(BinaryWriter w, string identifier, string name, double latitude, double longitude)
        {
            // The order is identifier, an empty string, name, then latitude and longitude as
            // doubles; the finder test matches on the identifier and reads the name and position
            // back.
            w.Write(identifier);
            w.Write(string.Empty);
            w.Write(name);
            w.Write(latitude);
            w.Write(longitude);
            w.Write(36f);
            w.Write(0); w.Write(0); w.Write(0);
        }

        // The Load or Unload button of the chart's row in the Load/Unload Charts window, tapped
        // as the list hands a tap to its row.
        private static void TapChartButton(SimpleList list, string chartName)
        {
            list.Refresh();
            // Single fails unless exactly one ChartItem row holds a chart whose private header
            // name matches, so a missing or duplicated chart stops the test here.
            SimpleListItem row = list.Items.Single(i => i.GetType().Name == "ChartItem" && ((SkyDataHeaders)i.GetType().GetField("chart", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(i)).Name == chartName);
            Rectangle button = (Rectangle)row.GetType().GetField("hyperlinkBounds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(row);
            // An empty rectangle means the row has no button laid out. The tap goes to the
            // button's centre: a button at (200, 10, 40, 20) is tapped at (220, 20).
            Assert.False(button.IsEmpty);
            list.TouchTap(new PointF(button.X + button.Width / 2, button.Y + button.Height / 2));
        }

        // Charts, from the program's start with the charts in the program folder's Data and the
        // last map position in South's FIR: South loads once; in Load/Unload Charts, Load brings
        // North in once and Unload takes it out; a chart produced after the licence's data
        // eligibility date is refused with a message; a fix in North's FIR then swaps South for
        // North. The main window's queue drains each time.
        [Fact]
        public void ChartsLoadOnceFromTheStartAndTheChartWindowLoadsAndUnloadsAnother()
        {
            string charts = ProgramStart.NewChartsFolder();
            // Validity runs from yesterday's UTC date for 28 days; South and North were produced a
            // week before that date.
            DateTime from = DateTime.UtcNow.Date.AddDays(-1), to = from.AddDays(28);
            WriteChart(Path.Combine(charts, "south.skydata"), "South", from, to, from.AddDays(-7),
                Packed("south.chartairspace", true, w => { w.Write(1); WriteAirspace(w, "EGTT", 50.0, -2.0, 51.0, 0.0); }),
                Packed("south.aerodromes", true, w => { w.Write(2); WriteAerodrome(w, "EGHH", "Bournemouth", 50.78, -1.84); WriteAerodrome(w, "EGHI", "Southampton", 50.95, -1.36); }));
            WriteChart(Path.Combine(charts, "north.skydata"), "North", from, to, from.AddDays(-7),
                Packed("north.chartairspace", true, w => { w.Write(1); WriteAirspace(w, "EGPX", 55.0, -6.0, 60.0, 0.0); }),
                Packed("north.aerodromes", true, w => { w.Write(1); WriteAerodrome(w, "EGPH", "Edinburgh", 55.95, -3.37); }));
            WriteChart(Path.Combine(charts, "later.skydata"), "Later", from, to, DateTime.UtcNow.AddYears(2),
                Packed("later.chartairspace", true, w => { w.Write(1); WriteAirspace(w, "LFRR", 45.0, -6.0, 48.0, 0.0); }));
            // The map centre 50.5N 1W lies inside South's airspace box (50 to 51N, 2W to 0) and
            // outside North's.
            File.WriteAllText(ProgramStart.SettingsFile, "[LastDisplayOptions]\nLastMapCentrePosition=50.5 -1\n");
            using (ProgramStart program = new ProgramStart(charts))
            {
                DataManager data = program.Environment.DataManager;
                ChartManager chartManager = program.Environment.ChartManager;
                // The main window's private queue and the chart manager's private busy flag are
                // read by reflection because settled needs both, along with background loading.
                IList queue = (IList)typeof(frmMain).GetField("pendingOperations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form);
                FieldInfo busy = typeof(ChartManager).GetField("weBusy", BindingFlags.NonPublic | BindingFlags.Instance);
                // A state counts as settled only when all three are idle, so no assert sees a load
                // or unload that is only half applied.
                Func<bool> settled = () => queue.Count == 0 && !data.IsBackgroundLoading && !(bool)busy.GetValue(chartManager);
                // The identifiers are sorted so the comparisons don't depend on the order in which
                // charts were merged.
                Func<string[]> aerodromes = () => data.WaypointManager.AerodromeManager.Select(a => a.Identifier).OrderBy(i => i).ToArray();

                Assert.True(chartManager.AutoChartLoadingAvailable);
                Assert.True(program.Until(() => data.GetPackages().Length > 0 && settled(), 30));
                Assert.Equal(new[] { "South" }, data.GetPackages().Select(p => p.Headers.Name));
                Assert.Equal(new[] { "EGHH", "EGHI" }, aerodromes());

                string[] withNorth = null, afterUnload = null, packagesWithNorth = null;
                // A Windows Forms timer ticks on the UI thread, so the steps run while the chart
                // window is shown. The asserts after this block rely on PerformActivate returning
                // only after the last step closes the window.
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                {
                    int step = 0;
                    timer.Interval = 50;
                    timer.Tick += delegate
                    {
                        ChartManagerWindow window = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().SelectMany(f => f.Controls.OfType<ChartManagerWindow>()).SingleOrDefault();
                        // A tick before the window opens, or while work is pending, does nothing
                        // and doesn't advance step, so each tap waits for the previous one to
                        // finish.
                        if (window == null || !settled())
                            return;
                        SimpleList list = window.Controls.OfType<SimpleList>().Single();
                        // Step 0 loads North, step 1 records the state and unloads North, step 2
                        // records again and tries Later, and any later tick closes the window.
                        if (step == 0)
                            TapChartButton(list, "North");
                        else if (step == 1)
                        {
                            withNorth = aerodromes();
                            packagesWithNorth = data.GetPackages().Select(p => p.Headers.Name).ToArray();
                            TapChartButton(list, "North");
                        }
                        else if (step == 2)
                        {
                            afterUnload = aerodromes();
                            TapChartButton(list, "Later");
                        }
                        else
                            window.Close();
                        step++;
                    };
                    timer.Start();
                    HostTests.StartMenuItem(program, LanguageStrings.MenuChart, "Load/Unload Charts").PerformActivate();
                }

                Assert.Equal(new[] { "South", "North" }, packagesWithNorth);
                Assert.Equal(new[] { "EGHH", "EGHI", "EGPH" }, withNorth);
                Assert.Equal(new[] { "EGHH", "EGHI" }, afterUnload);
                Assert.Equal(new[] { "South" }, data.GetPackages().Select(p => p.Headers.Name));
                // The refusal appears only as a message-log entry; Later never joins the packages.
                Assert.Contains(program.Environment.MessageLog.GetMessagesSynchronized(), m => m.Text == "The file \"later.skydata\" cannot be loaded because your license does not cover this chart.");
                // The test waits again after the window closes, so the position change below
                // starts from a settled state.
                Assert.True(program.Until(settled, 10));

                // A fix in North's FIR brings North in and takes South out.
                program.Environment.InFlightServices.NavigationData.Position = new EarthPosition(-3.37, 55.95);
                // EarthPosition takes longitude first: (-3.37, 55.95) lies inside North's box (55
                // to 60N, 6W to 0) and outside South's.
                Assert.True(program.Until(() => data.GetPackages().Any(p => p.Headers.Name == "North") && settled(), 30));
                Assert.Equal(new[] { "North" }, data.GetPackages().Select(p => p.Headers.Name));
                Assert.Equal(new[] { "EGPH" }, aerodromes());
            }
        }

        // Go To Waypoint: the finder lists the aerodrome whose identifier is typed, and choosing it
        // gives its position.
        [Fact]
        public void WaypointFinderFindsAnAerodromeByIdentifier()
        {
            string charts = ProgramStart.NewChartsFolder();
            WriteChart(Path.Combine(charts, "south.skydata"), "South", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(27), DateTime.UtcNow.AddDays(-2),
                Packed("south.aerodromes", true, w => { w.Write(2); WriteAerodrome(w, "EGHH", "Bournemouth", 50.78, -1.84); WriteAerodrome(w, "EGHI", "Southampton", 50.95, -1.36); }));
            using (ProgramStart program = new ProgramStart(charts))
            using (WaypointFinder finder = new WaypointFinder(program.Environment.DataManager.WaypointManager, program.Environment.PostCodeSearch))
            {
                // The search waits until both aerodromes are loaded, or it could run against an
                // empty manager.
                Assert.True(program.Until(() => program.Environment.DataManager.WaypointManager.AerodromeManager.Count() == 2, 10));
                // The mixed-case "egHH" is expected to match EGHH and not EGHI, so exactly one row
                // should appear.
                finder.SearchText = "egHH";
                // The private timer handler is called directly instead of waiting for the search
                // timer to fire.
                typeof(WaypointFinder).GetMethod("tmrSearch_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(finder, new object[] { null, EventArgs.Empty });
                SimpleList list = finder.Controls.OfType<SimpleList>().Single();
                Assert.Single(list.Items);
                list.SelectedIndex = 0;

                Aerodrome found = Assert.IsType<Aerodrome>(finder.SelectedWaypoint);
                Assert.Equal("Bournemouth", found.Name);
                Assert.Equal(new EarthPosition(-1.84, 50.78), finder.SelectedWaypointPosition);
            }
        }

        // User waypoints: userwaypoints.xml (GPX) in the documents folder is read as the
        // environment starts, into the user waypoint manager.
        [Fact]
        public void EnvironmentLoadsTheUserWaypointFile()
        {
            // The file is written before the environment starts because StartEnvironment points
            // PELROZO_DATA at this same data folder.
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            File.WriteAllText(Path.Combine(folder, "data", "userwaypoints.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
                "  <wpt lat=\"51.5\" lon=\"-0.25\"><name>FARM</name><desc>Farm strip</desc><sym>Square</sym></wpt>\n</gpx>\n");

            ApplicationEnvironment environment = StartEnvironment();

            UserWaypoint waypoint = environment.DataManager.WaypointManager.UserWaypointManager.Single();
            Assert.Equal("FARM", waypoint.Identifier);
            Assert.Equal("Farm strip", waypoint.Name);
            Assert.Equal(UserWaypointSymbol.Square, waypoint.Symbol);
            // Positions are (longitude, latitude), so lat 51.5 lon -0.25 in the GPX reads back as
            // (-0.25, 51.5).
            Assert.Equal(new EarthPosition(-0.25, 51.5), waypoint.Position);
        }

        // Airspace culling in flight, through the cache the program builds over its terrain: an
        // ATZ up to 2000 ft above ground is judged by the highest terrain under it (1200 ft, in
        // the grid cell its north-east corner cuts), so at 8000 ft, the map hiding what lies
        // below 3000 ft, its 3200 ft top stays on the map; at 9000 ft it is left off.
        [Fact]
        public void AirspaceWhoseTopIsAboveGroundIsLeftOffTheMapFlyingWellAboveIt()
        {
            string charts = ProgramStart.NewChartsFolder();
            WriteChart(Path.Combine(charts, "south.skydata"), "South", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(27), DateTime.UtcNow.AddDays(-2),
                Packed("south.chartairspace", true, w => { w.Write(1); WriteAirspace(w, "EGXX", 50.05, -0.95, 50.25, -0.75, AirspaceType.Atz, VerticalPositionType.ReferenceToGround, 2000); }));
            // The 6 by 6 grid covers 50.0 to 50.5N and 1.0W to 0.5W; cells not set below keep a
            // height of 0.
            short[,] heights = new short[6, 6];
            heights[1, 1] = 400;   // 50.1N 0.9W, under the airspace
            heights[2, 3] = 1200;  // 50.2N 0.7W, in the grid cell its north-east corner cuts
            heights[5, 5] = 3000;  // 50.5N 0.5W, well away from it
            WriteTerrain(Path.Combine(charts, "south.terrain"), heights);
            File.WriteAllText(ProgramStart.SettingsFile, "[LastDisplayOptions]\nLastMapCentrePosition=50.15 -0.85\n");

            using (ProgramStart program = new ProgramStart(charts))
            {
                ApplicationEnvironment environment = program.Environment;
                Assert.True(program.Until(() => environment.DataManager.AirspaceManager.Any(), 20));
                // Assert.Single also fails if the chart gave more than one airspace.
                AirspaceEntity airspace = Assert.Single(environment.DataManager.AirspaceManager);
                MapControl map = program.Form.FlightDisplay.Map;
                EarthPosition centre = new EarthPosition(-0.85, 50.15);
                // This scale and centre put the airspace box (50.05 to 50.25N, 0.95W to 0.75W) in
                // view, so EntityRenderResults can hold it once the map draws it.
                map.Projection.Scale = 500000;
                map.Projection.CentrePoint = centre;

                GpsSimulator simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService, environment.DataManager.TerrainElevation,
                    environment.AtmosphericModelManager, centre, 8000, 60, 90);
                simulator.Aircraft.Start();
                environment.InFlightServices.GpsServices.Open(simulator);
                // Altitude > 7990 waits for the simulated 8000 ft to reach the navigation data.
                // The airspace must then be both kept by the culling rule and present in the map's
                // render results.
                Assert.True(program.Until(() => environment.NavigationData.Altitude > 7990 && !environment.Options.MappingOptions.ShouldCullAirspace(airspace)
                    && map.PrimaryMap != null && map.PrimaryMap.EntityRenderResults.ContainsKey(airspace), 10));

                // After a climb of 1000 ft, both must change: the rule culls the airspace and the
                // render results drop it.
                simulator.Aircraft.Altitude = 9000;
                Assert.True(program.Until(() => environment.Options.MappingOptions.ShouldCullAirspace(airspace)
                    && !map.PrimaryMap.EntityRenderResults.ContainsKey(airspace), 10));
            }
        }
    }
}
