/*
 * Checks the program's aerodrome features through its real types: the info pages the approach
 * plate printer draws, the glide range projection, plate filtering, the approach window and its
 * map overlay, and the radio panel. Most tests start the whole program with ProgramStart and add
 * aerodromes, airspace or radio aids to its data manager as loose items. They then drive the user
 * interface by reflection, by timers that find and close the dialogs it opens, or by flying the
 * program's GPS simulator through Fly. Every aerodrome is built around the fixed point Field, so
 * drawn output, distances and nearest-first orderings follow from known geometry. Each test that
 * flies the simulator closes the GPS device before the program is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class AirfieldTests
    {
        /// <summary>
        /// Centre for every aerodrome, runway end and radio aid built here. EarthPosition takes
        /// longitude first, as the other positions in these tests show, so this point is 1°W, 52°N.
        /// </summary>
        private static readonly EarthPosition Field = new EarthPosition(-1.0, 52.0);

        /// <summary>
        /// Both runway ends lie 0.3 nm from Field, on opposite sides. The base end lies on the
        /// reciprocal of the bearing and faces the bearing, and the far end lies on the bearing and
        /// faces its reciprocal. For ("09", "27", 90), end 09 is 0.3 nm west heading 90 and end 27
        /// is 0.3 nm east heading 270.
        /// </summary>
        private static Runway MakeRunway(string baseEnd, string farEnd, double bearing)
        {
            return new Runway(new RunwayEnd(baseEnd, GreatCircle.CalculatePosition(Field, bearing + 180, 0.3), 300, 0, bearing),
                new RunwayEnd(farEnd, GreatCircle.CalculatePosition(Field, bearing, 0.3), 300, 0, bearing + 180),
                1100, 30, RunwaySurfaceType.Asphalt, true, 0, null);
        }

        /// <summary>
        /// Builds the EGXY aerodrome at Field with every other optional argument null. The tests
        /// pass null runways and frequencies for a bare aerodrome, and long remarks to overflow the
        /// info page.
        /// </summary>
        private static Aerodrome MakeAerodrome(IEnumerable<Runway> runways, IEnumerable<RadioStation> frequencies, string remarks = null)
        {
            return new Aerodrome("EGXY", null, "Testfield", Field, 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian,
                AirfieldAvailability.Public, runways, frequencies, null, null, null, null, null, null, null, remarks, null);
        }

        /// <summary>
        /// Builds a screen printer for the given aerodrome. Callers must go through BeginPrint
        /// before asking it for pages.
        /// </summary>
        private static ApproachPlatePrinter NewPrinter(DataManager dataManager, Aerodrome airfield)
        {
            // The program's own PrintAction shares its full name with System.Drawing's, so it is
            // taken from the constructor.
            Type printAction = typeof(ApproachPlatePrinter).GetConstructors()[0].GetParameters()[3].ParameterType;
            // Activator picks the constructor from the runtime types of the five arguments, so the
            // enum value must have the parameter's exact type, which Enum.Parse on that type
            // gives.
            return (ApproachPlatePrinter)Activator.CreateInstance(typeof(ApproachPlatePrinter),
                PrintingOptions.Screen, dataManager, airfield, Enum.Parse(printAction, "PrintToScreen"), 96);
        }

        // Renders the aerodrome's info pages as the static info window does, and counts the dark pixels.
        private static int RenderInk(DataManager dataManager, Aerodrome airfield, out int pages)
        {
            ApproachPlatePrinter printer = NewPrinter(dataManager, airfield);
            printer.BeginPrint();
            printer.SkipMap();
            // ink sums every non-white pixel over all the pages drawn, and pages counts the pages.
            int ink = 0;
            pages = 0;
            bool more;
            // Each pass draws one page on a fresh white bitmap and continues while PrintPage
            // returns true. The cap of five stops a printer that keeps asking for pages, so a
            // count of 5 signals runaway paging.
            do
            {
                using (Bitmap bitmap = new Bitmap(480, 640, NativeSupport.DisplayPixelFormat))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        // The page rectangle 0,0 to 479,639 leaves the last column and the last
                        // row of the 480x640 bitmap outside it.
                        more = printer.PrintPage(new DrawingContext(graphics, bitmap), new Rectangle(0, 0, 479, 639), 0);
                    }
                    // ToArgb compares the whole colour, so anti-aliased grey counts as ink just
                    // like black.
                    for (int y = 0; y < bitmap.Height; y++)
                        for (int x = 0; x < bitmap.Width; x++)
                            if (bitmap.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                                ink++;
                }
                pages++;
            }
            while (more && pages < 5);
            return ink;
        }

        // Static info page: the aerodrome page is drawn into a bitmap on one page, and its runway
        // table carries a row per runway end, so two runways put more on the page than none.
        [Fact]
        public void StaticInfoPageDrawsTheRunwayTable()
        {
            // ProgramStart brings the whole program up, and its Environment supplies the
            // DataManager that the printer reads. Disposing it at the end of the block shuts the
            // program down.
            using (ProgramStart program = new ProgramStart())
            {
                DataManager dataManager = program.Environment.DataManager;
                int pagesWithout, pagesWith;
                // The same aerodrome is drawn twice, first with no runways and then with 09/27 and
                // 03/21. Any difference in ink therefore comes from the runway table.
                int without = RenderInk(dataManager, MakeAerodrome(null, null), out pagesWithout);
                int with = RenderInk(dataManager, MakeAerodrome(new[] { MakeRunway("09", "27", 90), MakeRunway("03", "21", 30) }, null), out pagesWith);

                // Two runways still fit on one page. The page count without runways is not
                // checked.
                Assert.Equal(1, pagesWith);
                Assert.True(without > 0);
                // The runway rows must add more than 10% ink. For example, 20000 dark pixels
                // without runways requires more than 22000 with them, and the message prints both
                // counts on failure.
                Assert.True(with > without * 1.1, with + " vs " + without);

                // Remarks taller than a page start the next page below its title, and run off it
                // there rather than asking for pages without end.
                int pagesWithRemarks;
                // One remark sentence repeated 150 times is far taller than a 640-pixel page. A
                // result of exactly two pages means PrintPage stopped after the overflow page
                // instead of running into the five-page cap.
                RenderInk(dataManager, MakeAerodrome(null, null, string.Join(" ", Enumerable.Repeat("Noise abatement procedures apply to all departures.", 150))), out pagesWithRemarks);
                Assert.Equal(2, pagesWithRemarks);

                // A reporting point's nearest VOR is the one nearest the point, not the aerodrome.
                dataManager.WaypointManager.RadioAidManager.AddLooseItems(new[] {
                    new RadioAid("NER", "Near", GreatCircle.CalculatePosition(Field, 90, 5), RadioAidType.VorWithDme, 0, 0, 112.5m, 100),
                    new RadioAid("FAR", "Far", GreatCircle.CalculatePosition(Field, 0, 40), RadioAidType.VorWithDme, 0, 0, 113.5m, 100) });
                // NER lies 5 nm east of the field and FAR 40 nm north of it, while NTH lies 35 nm
                // north. FAR is therefore 5 nm from the point and NER about 35.4 nm from it, even
                // though NER is the one nearer the aerodrome.
                VisualReportingPoint point = new VisualReportingPoint(GreatCircle.CalculatePosition(Field, 0, 35), "NTH", "North Point",
                    VisualReportingPointType.Visual, WaypointFlags.None, "EGXY");
                // CreateVrpCells is private, so it is invoked by reflection on a fresh printer.
                // The fourth cell (index 3) must begin with the nearest VOR's identifier followed
                // by a space.
                TableCell[] cells = (TableCell[])typeof(ApproachPlatePrinter).GetMethod("CreateVrpCells", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(NewPrinter(dataManager, MakeAerodrome(null, null)), new object[] { point });
                Assert.StartsWith("FAR ", cells[3].Text);
            }
        }

        // GlideSafe: with no wind and flat terrain (no terrain data, so sea level), the glide from
        // the given height reaches the same distance on every one of the 36 bearings, height times
        // the glide ratio, and twice as far from twice the height.
        [Fact]
        public void GlideSafeReachableAreaGrowsWithHeight()
        {
            // No program is started. GlideSafe works from a bare NavigationData, a new Trip and
            // default options, and the terrain provider has no data loaded.
            NavigationData navigation = new NavigationData();
            GlideSafeOptions options = new GlideSafeOptions();
            Trip trip = new Trip(null);
            GlideSafe glideSafe = new GlideSafe(navigation, new TerrainElevationProvider(),
                new AtmosphericModelManager(new WeatherTimeService()), trip, options);
            // The mode is switched on after construction, before the projection is read.
            options.Mode = GlideSafeMode.On;

            navigation.Position = new EarthPosition(-1.0, 52.0);
            navigation.Altitude = 3000;
            // Each read of GlideProjection reflects the current altitude, so the two reads taken
            // either side of the altitude change can be compared.
            GlideProjection[] low = glideSafe.GlideProjection;
            navigation.Altitude = 6000;
            GlideProjection[] high = glideSafe.GlideProjection;

            Assert.Equal(36, low.Length);
            // Feet of height times the glide ratio, divided by 6076.1157 feet per nautical mile,
            // gives the still-air reach. For example, 3000 ft at a ratio of 10 gives about 4.94
            // nm.
            double expected = 3000 * trip.Aircraft.GlideRatio / 6076.1157;
            for (int i = 0; i < 36; i++)
            {
                // Projection i lies on bearing i × 10, so the 36 projections cover the full circle
                // in 10° steps.
                Assert.Equal(i * 10, low[i].InitialBearing, 3);
                // Each reach may fall up to 10% short of the still-air figure but may exceed it by
                // no more than 2%.
                Assert.InRange(low[i].Distance, expected * 0.9, expected * 1.02);
                // Doubling the height must give 1.9 to 2.1 times the distance on the same bearing.
                Assert.InRange(high[i].Distance, low[i].Distance * 1.9, low[i].Distance * 2.1);
            }
        }

        // Plate list: with no licences held, a plate of a product shows only while unpurchased
        // plates are allowed; a free plate follows its type's switch even when withdrawn.
        [Fact]
        public void PlateFilteringHidesUnpurchasedAndFollowsTypeSwitches()
        {
            // The filter is checked against an empty licence container, so no plate counts as
            // bought.
            PelroZoLicenseContainer licences = PelroZoLicenseContainer.InitializeEmptyDevice();
            PlateFilteringOptions options = new PlateFilteringOptions();
            DocumentPublisher publisher = new DocumentPublisher("AIP");
            // The first plate is tied to a product through a new Guid and is not flagged. The
            // second, an ILS plate, has Guid.Empty and the flag set, which is the free plate the
            // header describes. Both plates use DateTime.MaxValue.
            AirfieldPlate bought = new AirfieldPlate("Approach", AirfieldDocumentType.VisualApproach, publisher, Guid.NewGuid(), false, DateTime.MaxValue);
            AirfieldPlate ils = new AirfieldPlate("ILS 26", AirfieldDocumentType.ILSApproach, publisher, Guid.Empty, true, DateTime.MaxValue);

            // With default options the product plate shows even though it is unlicensed, while the
            // free ILS plate is hidden by its type's default switch.
            Assert.True(options.DocumentPassesFiltering(bought, licences));
            Assert.False(options.DocumentPassesFiltering(ils, licences));
            // Hiding unpurchased and withdrawn plates and showing instrument approach charts
            // reverses both results.
            options.ShowUnpurchasedDocuments = false;
            options.ShowWithdrawnDocuments = false;
            options.ShowInstrumentApproachCharts = true;
            Assert.False(options.DocumentPassesFiltering(bought, licences));
            Assert.True(options.DocumentPassesFiltering(ils, licences));
        }

        // Flies the program's GPS simulator as frmMain does on an emulator: 2000 ft, 100 kt.
        internal static void Fly(ApplicationEnvironment environment, EarthPosition start, float heading)
        {
            // The simulator starts at the given position and heading with the fixed 2000 and 100
            // from the header. It uses the environment's traffic, terrain and atmosphere services.
            // Its aircraft is started before GpsServices opens it as the device.
            GpsSimulator simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService, environment.DataManager.TerrainElevation,
                environment.AtmosphericModelManager, start, 2000, 100, heading);
            simulator.Aircraft.Start();
            environment.InFlightServices.GpsServices.Open(simulator);
        }

        // Shows a window the program opens as a dialog, reads its list once filled, and closes it.
        private static List<SimpleListItem> ReadDialog<T>(Action show, out T window) where T : ScaledUIControl
        {
            // items stays null until the window's list has at least one row, so the rows are
            // copied only once.
            List<SimpleListItem> items = null;
            T shown = null;
            // A Windows Forms timer ticks on the UI thread, so it keeps running inside the modal
            // loop that show starts. Closing the window from the tick lets show return.
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    // The window of type T is a control hosted inside an open form, so each form's
                    // controls are searched.
                    shown = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<T>()).FirstOrDefault();
                    // The window can appear before its rows are added, so the timer waits until
                    // the list is filled. Single requires the window to hold exactly one
                    // SimpleList.
                    if (shown != null && items == null && shown.Controls.OfType<SimpleList>().Single().Items.Any())
                    {
                        items = shown.Controls.OfType<SimpleList>().Single().Items.ToList();
                        shown.Close();
                    }
                };
                timer.Start();
                show();
            }
            // window is the last one found. If the list never filled, items is returned as null.
            window = shown;
            return items;
        }

        /// <summary>
        /// HeaderListItem keeps its caption in the private field text, which is read by reflection
        /// to compare section headers.
        /// </summary>
        private static readonly FieldInfo HeaderText = typeof(HeaderListItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);

        // Airfield info: flying a course to a two-runway aerodrome whose METAR the weather cache
        // holds, tapping the position instrument opens the approach window with its name, runways
        // and decoded METAR. On the map, the approach overlay labels the four runway ends; tapping
        // one makes it the chosen approach, and only its centreline is plotted after that.
        [Fact]
        public void ApproachInfoOpensFromThePositionAndARunwayLabelChoosesTheCentreline()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                // Two runways and one tower frequency give the approach window its General,
                // Runways and Frequencies sections.
                Aerodrome airfield = MakeAerodrome(new[] { MakeRunway("09", "27", 90), MakeRunway("03", "21", 30) },
                    new[] { new RadioStation("TWR", "Testfield Tower", 118.5m, null, double.NaN) });
                environment.DataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { airfield });

                // The report's day-hour-minute group and date line are stamped 20 minutes before
                // now.
                DateTime observed = DateTime.UtcNow.AddMinutes(-20);
                string metar = WeatherTests.DateLine(observed) + "METAR EGXY " + WeatherTests.Group(observed, "ddHHmm") + "Z 24015KT 9999 SCT030 12/08 Q1013";
                // One METAR and no TAF are packaged, deserialised and merged into the program's
                // weather cache, and the MessageLog takes any merge messages.
                environment.TafMetarContainer.Merge(TafMetarPackage.Deserialize(new MemoryStream(WeatherTests.Package(new[] { metar }, new string[0]))), new MessageLog());

                // The route runs from 6 nm west of the field to the field itself, and the
                // simulator flies heading 90 from that start, so the aircraft heads straight for
                // the aerodrome.
                EarthPosition start = GreatCircle.CalculatePosition(Field, 270, 6);
                environment.Trip.SelectedJourney.AddTurningpoint(start);
                environment.Trip.SelectedJourney.AddTurningpoint(Field);
                Fly(environment, start, 90);
                ApproachServices approach = environment.InFlightServices.ExtendedCentrelinePlotter;
                // Until polls up to its limit of 10 for the approach service to choose the
                // aerodrome by itself from the flight.
                Assert.True(program.Until(() => approach.ImplicitAirfield == airfield, 10));

                ApproachInfoWindow window;
                // ReadDialog catches the ApproachInfoWindow the shortcut menu opens and closes it
                // once its rows are in.
                List<SimpleListItem> items = ReadDialog(() => program.Form.ShowShortcutMenu(null, Point.Empty), out window);
                Assert.Equal("Testfield (EGXY)", window.Title);
                // The headers must appear in exactly this order, with no others.
                Assert.Equal(new[] { "General", "Runways", "Frequencies" }, items.OfType<HeaderListItem>().Select(h => (string)HeaderText.GetValue(h)).ToArray());
                // The METAR section is matched by the name of its item type.
                Assert.Contains(items, i => i.GetType().Name == "MetarTafTitleItem");

                MapControl map = program.Form.FlightDisplay.Map;
                ApproachServicesOverlay overlay = map.Overlays.OfType<ApproachServicesOverlay>().Single();
                // Centring on the field at scale 250000 puts all four runway ends in view, so each
                // one gets a label.
                map.Projection.CentrePoint = Field;
                map.Projection.Scale = 250000;
                // runwayLabels is the overlay's private list pairing each label outline with its
                // runway end, which Draw fills. draw renders into a throwaway bitmap and copies
                // the list with ToList.
                FieldInfo labels = typeof(ApproachServicesOverlay).GetField("runwayLabels", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<List<KeyValuePair<PointF[], RunwayEnd>>> draw = () =>
                {
                    using (Bitmap bitmap = new Bitmap(map.ClientSize.Width, map.ClientSize.Height))
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    using (MapFonts fonts = new MapFonts())
                        overlay.Draw(new DrawingContext(graphics, bitmap), map.Projection, fonts, false);
                    return ((List<KeyValuePair<PointF[], RunwayEnd>>)labels.GetValue(overlay)).ToList();
                };

                List<KeyValuePair<PointF[], RunwayEnd>> drawn = draw();
                // Labels follow the aerodrome's runway order, giving the base end then the far end
                // of each runway.
                Assert.Equal(new[] { "09", "27", "03", "21" }, drawn.Select(l => l.Value.Identifier).ToArray());
                KeyValuePair<PointF[], RunwayEnd> label21 = drawn[3];
                // The tap point is the mean of the label outline's points, which is its centre.
                overlay.TouchTap(new PointF(label21.Key.Average(p => p.X), label21.Key.Average(p => p.Y)));

                Assert.True(approach.IsExplicitApproach);
                Assert.Same(label21.Value, approach.SelectedApproach.Runway);
                // Once an end is chosen, a fresh draw labels only that end.
                Assert.Equal(new[] { "21" }, draw().Select(l => l.Value.Identifier).ToArray());
                // Closes the device opened by Fly before the program is disposed.
                environment.InFlightServices.GpsServices.CloseDevice();
            }
        }

        // Radio: flying inside an information service area, the panel lists its frequency first
        // (Now), then under a heading per aerodrome the frequencies of the aerodromes in reach,
        // nearest first; an aerodrome too far for its tower is left out.
        [Fact]
        public void RadioPanelListsTheAirspaceThenNearbyAerodromesNearestFirst()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                // Each aerodrome lies due east of Field at the given distance and has one tower
                // frequency, so only the distance sets the order.
                Func<string, string, double, Aerodrome> aerodrome = (identifier, name, miles) => new Aerodrome(identifier, null, name,
                    GreatCircle.CalculatePosition(Field, 90, miles), 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian, AirfieldAvailability.Public,
                    null, new[] { new RadioStation("TWR", name + " Tower", 118.5m, null, double.NaN) }, null, null, null, null, null, null, null, null, null);
                // The aerodromes are added out of distance order (20, 2, 8 nm), so any
                // nearest-first order must come from the panel.
                environment.DataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { aerodrome("EGXC", "Far", 20), aerodrome("EGXA", "Near", 2), aerodrome("EGXB", "Middle", 8) });
                // The FIS box spans 1.5°W to 0.5°W and 51.7°N to 52.3°N, which contains Field, and
                // reaches from the surface to FL50. It has one station.
                AirspaceEntity fis = new AirspaceEntity("FIS1", "Testland", AirspaceType.FlightInformationCentre, "FIS", AirspaceClassification.None, AirspaceActive.Yes,
                    new PolygonGeometry(new[] { new EarthPosition(-1.5, 51.7), new EarthPosition(-1.5, 52.3), new EarthPosition(-0.5, 52.3), new EarthPosition(-0.5, 51.7) }),
                    new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)),
                    new[] { new RadioStation("FIS", "Testland Information", 124.6m, null, double.NaN) }, string.Empty);
                environment.DataManager.AirspaceManager.AddLooseItems(new[] { fis });

                // The simulator starts at Field at 2000 ft, which puts the aircraft inside the box
                // and below FL50.
                Fly(environment, Field, 90);
                // The panel is read only once the passed-airspace data lists the FIS box.
                Assert.True(program.Until(() => environment.InFlightServices.ApproachingFeaturesData.PassedAirspace.Any(p => p.Airspace == fis), 10));

                NearbyAts panel;
                List<SimpleListItem> items = ReadDialog(() =>
                {
                    // The panel is shown modally over the main form. ReadDialog's timer closes it,
                    // and the using block disposes it after ShowDialog returns.
                    using (NearbyAts shown = new NearbyAts(environment.DataManager, environment.InFlightServices, environment.Trip.SelectedJourney))
                        shown.ShowDialog(program.Form);
                }, out panel);
                environment.InFlightServices.GpsServices.CloseDevice();

                // Each row becomes its header caption, or "-" for a frequency row. The expected
                // shape is header, station, header, station, header, station.
                List<string> headers = items.Select(i => i is HeaderListItem ? (string)HeaderText.GetValue(i) : "-").ToList();
                // Six rows make three sections: the FIS, then Near at 2 nm and Middle at 8 nm.
                // Far, at 20 nm, is left out.
                Assert.Equal(6, headers.Count);
                Assert.Equal("Flight Information and Clearances (Now)", headers[0]);
                // The FIS row keeps the station name in its private callsign field.
                Assert.Equal("Testland Information", items[1].GetType().GetField("callsign", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(items[1]));
                Assert.StartsWith("Near (", headers[2]);
                Assert.StartsWith("Middle (", headers[4]);
            }
        }
    }
}
