using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class RouteTests
    {
        // Collects what a penetration calculation reports.
        private class Supply : IPenetrationDataSupply
        {
            /// <summary>
            /// Set by SignalCalculationComplete, and read straight after CalculateAsync.
            /// </summary>
            public PenetrationCalculationResults Results;
            public void SignalCalculationComplete(PenetrationCalculationResults results) { Results = results; }
            public TerrainElevationProvider TerrainElevation { get { return null; } }
            /// <summary>
            /// Runs the callback at once on the calling thread.
            /// </summary>
            public void Invoke(PelroZoAction method) { method(); }
            public WarningThresholdOptions ThresholdOptions { get { return new WarningThresholdOptions(); } }
        }

        /// <summary>
        /// Longitude comes first in each position, and these are internal for the other test
        /// classes.
        /// </summary>
        internal static readonly EarthPosition Oxford = new EarthPosition(-1.32, 51.84);
        internal static readonly EarthPosition Popham = new EarthPosition(-1.23, 51.19);
        internal static readonly EarthPosition Goodwood = new EarthPosition(-0.76, 50.86);

        // Answers the next window of type T the program shows (modally) from a timer that runs in
        // that window's message loop.
        internal static void Answer<T>(Action<T> answer) where T : Control
        {
            // One timer per call: it answers the first visible window that holds a T, then stops.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Only visible forms are searched.
                    T window = form.Visible ? form.Controls.OfType<T>().FirstOrDefault() : null;
                    if (window != null)
                    {
                        // Disposed before answering, so the timer stops even if answer runs a
                        // modal loop of its own.
                        timer.Dispose();
                        answer(window);
                        return;
                    }
                }
            };
            timer.Start();
        }

        // Answers the next notice (message box) with the button of that text.
        internal static void AnswerNotice(string button)
        {
            // Any window with buttons matches. The button is then chosen by its text with &
            // accelerator marks removed, so "&OK" matches "OK".
            Answer<Button>(b => b.FindForm().Controls.OfType<Button>().Single(c => c.Text.Replace("&", "") == button).PerformClick());
        }

        // A press of the pen on a control, as ProgramStart presses the splash's button.
        internal static void Press(Control control, Point point)
        {
            // One left click at point, delivered by invoking the protected OnMouseDown and then
            // OnMouseUp.
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
            foreach (string step in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { press });
        }

        internal static void Press(ScaledUIControl window, string button)
        {
            // Exactly one of the window's buttons must carry that text, and it is pressed at its
            // centre.
            Control control = window.Buttons.Single(b => b.Text == button);
            Press(control, new Point(control.Width / 2, control.Height / 2));
        }

        // Taps the right-hand end of a row, where its Insert or Remove button is drawn.
        static void TapRowButton(SimpleList list, SimpleListItem item)
        {
            // The list is refreshed first, so its row bounds are current.
            list.Refresh();
            Rectangle row = list.BoundsFromItem(item);
            // The tap lands 6 pixels inside the row's right edge at half its height. Adding the
            // row's origin puts the point in list coordinates.
            list.TouchTap(new PointF(row.X + item.Bounds.Right - 6, row.Y + row.Height / 2));
        }

        static Aerodrome Field(string identifier, EarthPosition position)
        {
            // A minimal aerodrome named by its identifier, with default enum values and no runways
            // or frequencies.
            return new Aerodrome(identifier, null, identifier, position, 0, default(AirfieldPrimaryTrafficType), default(AirfieldOwnership),
                default(AirfieldAvailability), null, null, null, null, null, null, null, null, null, null, null);
        }

        // A leg as a row of the route window shows it when it is looked at.
        class Shown
        {
            /// <summary>
            /// The values are read from the leg when the row is looked at, before the route is
            /// edited any further.
            /// </summary>
            public readonly EarthPosition Start, Finish;
            public readonly double Distance, Track;
            public Shown(RhumbLineLeg leg) { Start = leg.Start.Position; Finish = leg.Finish.Position; Distance = leg.Distance; Track = leg.Track; }
        }

        // A typed route's point given by bearing and distance from a named point: the bearing is
        // magnetic, as from a VOR, so the point lies on the true bearing the declination there gives.
        [Fact]
        public void TypedRouteBearingFromANamedPointIsMagnetic()
        {
            using (ProgramStart program = new ProgramStart())
            {
                DataManager dataManager = program.Environment.DataManager;
                // BOSOX is added as an instrument reporting point at 70°W, 45°N.
                EarthPosition point = new EarthPosition(-70.0, 45.0);
                dataManager.WaypointManager.InstrumentReportingPointManager.AddLooseItems(new[] { new InstrumentReportingPoint("BOSOX", point) });
                int minimumAltitude;
                string errors, warnings;
                // "BOSOX090020" means BOSOX, then bearing 090 and distance 020. The departure is
                // 50 nm west of BOSOX and the destination 100 nm east.
                RhumbLineLeg[] legs = FlightPlanImporter.ParseFlightPlan("BOSOX090020", dataManager, GreatCircle.CalculatePosition(point, 270, 50),
                    GreatCircle.CalculatePosition(point, 90, 100), out minimumAltitude, out errors, out warnings);

                MagneticDeclinationWarning warning;
                // The declination at BOSOX now. The expected true bearing from BOSOX is 90 plus
                // this value.
                float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, 45f, -70f, 0f, out warning);
                // Two legs result, and the first one ends at the typed point.
                Assert.Equal(2, legs.Length);
                Assert.Equal(20, GreatCircle.CalculateDistance(point, legs[0].Finish.Position), 3);
                Assert.Equal(90 + declination, GreatCircle.CalculateHeading(point, legs[0].Finish.Position), 1);
            }
        }

        // Route View (start menu): one row per point and per leg with the leg's distance and track,
        // the total above; Insert, Remove and Reverse edit the route and the rows follow, and
        // Alternate sets the journey's alternate.
        [Fact]
        public void RouteViewListsTheLegsAndItsButtonsEditTheRoute()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                Journey journey = environment.Trip.SelectedJourney;
                journey.AddTurningpoint(Oxford);
                journey.AddTurningpoint(Popham);
                journey.AddTurningpoint(Goodwood);
                // The window's header row is a WeatherBriefing.HeaderItem, whose caption sits in
                // its private text field.
                FieldInfo headerText = typeof(WeatherBriefing.HeaderItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
                List<string> headers = new List<string>();
                List<Shown[]> shownLegs = new List<Shown[]>();
                bool alternateShown = false;
                // Leg rows are told apart from point rows by their type name.
                Func<SimpleList, SimpleListItem[]> legRows = list => list.Items.Where(i => i.GetType().Name == "BetweenTurningpointsItem").ToArray();
                // Each call records the header caption and every leg row. It is called four times:
                // at the start, after Insert, after Remove and after Reverse.
                Action<SimpleList> look = list =>
                {
                    headers.Add((string)headerText.GetValue(list.Items.OfType<WeatherBriefing.HeaderItem>().Single()));
                    shownLegs.Add(legRows(list).Select(i => new Shown((RhumbLineLeg)i.GetType().GetProperty("Leg").GetValue(i, null))).ToArray());
                };

                using (RouteEditorWindow window = new RouteEditorWindow(environment, environment.Trip, environment.DocumentManagement,
                    environment.DataManager, environment.InFlightServices, environment.TafMetarContainer, environment.NotamDownloadManager, environment.Options))
                {
                    // ShowAndClose passes the window's list to the callback, and every step below
                    // runs while the window is open.
                    DisplayWindowTests.ShowAndClose(window, list =>
                    {
                        look(list);
                        // Insert on the second leg, answered with a position typed into the finder.
                        Answer<WaypointFinder>(finder =>
                        {
                            // The position is typed into the finder's only text box, and OK
                            // accepts it.
                            finder.Controls.OfType<TextBox>().Single().Text = "N510000.00 W0010000.00";
                            Press(finder, "OK");
                        });
                        // The answer is queued before the tap, because the tap opens the finder
                        // modally and only returns once OK closes it.
                        TapRowButton(list, legRows(list)[1]);
                        look(list);
                        // Remove on the inserted point, then Reverse.
                        TapRowButton(list, list.Items[list.Items.IndexOf(legRows(list)[1]) + 1]);
                        look(list);
                        Press(window, "Reverse");
                        look(list);
                        // Alternate, answered with a position typed into the finder.
                        alternateShown = window.Buttons.Any(b => b.Text == "Alternate");
                        if (alternateShown)
                        {
                            Answer<WaypointFinder>(finder =>
                            {
                                finder.Controls.OfType<TextBox>().Single().Text = "N505000.00 W0011000.00";
                                Press(finder, "OK");
                            });
                            Press(window, "Alternate");
                        }
                    });
                }

                // The leg counts run 2, then 3 after Insert, 2 after Remove, and still 2 after
                // Reverse.
                Assert.Equal(new[] { 2, 3, 2, 2 }, shownLegs.Select(l => l.Length));
                Shown[] legs = shownLegs[0];
                Assert.Equal(Oxford, legs[0].Start);
                Assert.Equal(Popham, legs[0].Finish);
                // Distances and tracks are rhumb-line values, compared to 3 decimals.
                Assert.Equal(RhumbLine.CalculateDistance(Oxford, Popham), legs[0].Distance, 3);
                Assert.Equal(RhumbLine.CalculateHeading(Oxford, Popham), legs[0].Track, 3);
                Assert.Equal(RhumbLine.CalculateHeading(Popham, Goodwood), legs[1].Track, 3);
                // Popham lies almost due south of Oxford and slightly east of it, so the first
                // track is just under 180.
                Assert.InRange(legs[0].Track, 170, 180);
                // The header total is the sum of both leg distances, formatted with the default
                // options.
                Assert.Equal("Total Distance: " + FormattingOptions.Default.FormatDistance(legs[0].Distance + legs[1].Distance, true), headers[0]);
                // The inserted point ends the second leg, and Goodwood still ends the third.
                Assert.Equal(EarthPosition.Parse("N510000.00 W0010000.00"), shownLegs[1][1].Finish);
                Assert.Equal(Goodwood, shownLegs[1][2].Finish);
                // With the inserted point removed, the total matches the original route again.
                Assert.Equal(headers[0], headers[2]);
                // The reversed route runs from Goodwood back to Oxford.
                Assert.Equal(Goodwood, shownLegs[3][0].Start);
                Assert.Equal(Oxford, shownLegs[3][1].Finish);
                Assert.Equal(RhumbLine.CalculateHeading(Goodwood, Popham), shownLegs[3][0].Track, 3);
                Assert.True(alternateShown);
                Assert.Equal(EarthPosition.Parse("N505000.00 W0011000.00"), environment.Trip.SelectedJourney.Alternate.Finish.Position);
            }
        }

        // Direct To (start menu): the airfields within 50 nm of the aircraft, nearest first; OK on
        // the one chosen replaces the route with one leg from the aircraft to it.
        [Fact]
        public void DirectToListsNearbyAirfieldsAndRoutesToTheChosenOne()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                Aerodrome oxford = Field("EGTK", Oxford), popham = Field("EGHP", Popham), goodwood = Field("EGHR", Goodwood);
                // From the aircraft, Oxford is about 18 nm away, Popham about 22 and Goodwood
                // about 45. EGKA, at 0.30°W 50.83°N, is about 56 nm away, beyond the 50 nm limit.
                environment.DataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { goodwood, oxford, popham, Field("EGKA", new EarthPosition(-0.30, 50.83)) });
                // These aerodromes have no runways, so airfields without runways must be included.
                environment.Options.NavigationOptions.DirectToIncludeNoRunways = true;
                EarthPosition here = new EarthPosition(-1.25, 51.55);
                environment.InFlightServices.NavigationData.Position = here;
                List<Aerodrome> listed = null;

                Answer<DirectToWindow>(window =>
                {
                    SimpleList list = window.Controls.OfType<SimpleList>().Single();
                    // Each row exposes its aerodrome through an Airfield property, read by
                    // reflection to record the listed order.
                    listed = list.Items.Select(i => (Aerodrome)i.GetType().GetProperty("Airfield").GetValue(i, null)).ToList();
                    // Index 1 is Popham.
                    list.SelectedIndex = 1;
                    Press(window, LanguageStrings.ButtonOK);
                });
                // ShowShell returns once OK closes the window.
                DirectToWindow.ShowShell(environment);

                Assert.Equal(new[] { oxford, popham, goodwood }, listed);
                Journey journey = environment.Trip.SelectedJourney;
                Assert.Single(journey.Legs);
                // The single leg starts at the aircraft position set above.
                Assert.Equal(here, journey.Start.Position);
                Assert.Equal(Popham, journey.FinishPosition);
            }
        }

        // Building a route on the map: a tap on one airfield starts the route there (through the
        // route overlay AviationMapController puts on the map), a tap on a second adds the leg.
        [Fact]
        public void TappingTwoAirfieldsOnTheMapMakesALegBetweenThem()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                environment.DataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { Field("EGTK", Oxford), Field("EGHP", Popham) });
                MapControl map = program.Form.FlightDisplay.Map;
                // The map is centred between the two fields at 4 pixels per mile, so both are in
                // view.
                map.Projection.CentrePoint = new EarthPosition(-1.27, 51.5);
                map.Projection.PixelsPerMile = 4;
                map.InvalidateMap();
                // Presses go to aerodromes the map has rendered, so the presses wait until the
                // render results hold both.
                Assert.True(program.Until(() => map.PrimaryMap != null && map.PrimaryMap.EntityRenderResults.Keys.OfType<Aerodrome>().Count() == 2, 10));

                foreach (EarthPosition airfield in new[] { Oxford, Popham })
                {
                    // Each field's screen point comes from the projection, rounded to whole
                    // pixels.
                    PointF point = map.Projection.WorldToLocal(airfield);
                    Press(map, Point.Round(point));
                    // Waiting longer than the double-click time keeps the second press from being
                    // read as a double click of the first.
                    System.Threading.Thread.Sleep(SystemInformation.DoubleClickTime + 50);
                }

                Journey journey = environment.Trip.SelectedJourney;
                Assert.Single(journey.Legs);
                Assert.Equal(Oxford, journey.Start.Position);
                Assert.Equal(Popham, journey.FinishPosition);
            }
        }

        private static readonly EarthPosition Origin = new EarthPosition(-1.0, 52.0);

        // The lines the in-flight calculation is built on: 1 nm behind the aircraft, then 10 nm
        // ahead along its heading.
        private static InFlightParameters CreateParameters(float altitude, IEnumerable<AirspaceEntity> airspace)
        {
            // The line behind starts 1 nm west of Origin (bearing 90 − 180 = −90) and ends at
            // Origin. The line ahead runs 10 nm east along the rhumb line.
            RhumbLine behind = new RhumbLine(GreatCircle.CalculatePosition(Origin, 90 - 180, 1), Origin);
            RhumbLine ahead = new RhumbLine(Origin, RhumbLine.CalculatePosition(Origin, 90, 10));
            // The parameters give heading 90, speed 120 and the given altitude. The final delegate
            // answers every altitude query with that same altitude.
            return new InFlightParameters(90, 120, altitude, 0, Origin, new[] { behind, ahead }, airspace, null,
                delegate { return altitude; });
        }

        private static AirspaceEntity Box(string name, double fromMiles, double toMiles, int bottom, int top)
        {
            // The box spans fromMiles to toMiles east of Origin and 2 nm either side of the track.
            // Box("LOW", 4, 6, …) covers the stretch 4 to 6 nm ahead.
            EarthPosition west = RhumbLine.CalculatePosition(Origin, 90, fromMiles);
            EarthPosition east = RhumbLine.CalculatePosition(Origin, 90, toMiles);
            EarthPosition[] points =
            {
                GreatCircle.CalculatePosition(west, 0, 2), GreatCircle.CalculatePosition(east, 0, 2),
                GreatCircle.CalculatePosition(east, 180, 2), GreatCircle.CalculatePosition(west, 180, 2),
            };
            return new AirspaceEntity(name, name, AirspaceType.Danger, null, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(points), new VerticalGeometry(VerticalPosition.Altitude(bottom), VerticalPosition.Altitude(top)), null, null);
        }

        [Fact]
        public void InFlightParametersStayAlignedOnlyAlongTheAheadLine()
        {
            InFlightParameters parameters = CreateParameters(2000, new AirspaceEntity[0]);
            NavigationData navigationData = new NavigationData();
            // The navigation data matches the parameters: 2000 ft, level flight, 120 kt, heading
            // 90.
            navigationData.Altitude = 2000;
            navigationData.VerticalSpeed = 0;
            navigationData.Speed = 120;
            navigationData.Heading = 90;

            navigationData.Position = RhumbLine.CalculatePosition(Origin, 90, 5);
            // 5 nm ahead on the line, so the data is aligned.
            Assert.True(parameters.IsCurrentDataAligned(navigationData));

            // Past the end of the 10 nm ahead line.
            navigationData.Position = RhumbLine.CalculatePosition(Origin, 90, 10.5);
            Assert.False(parameters.IsCurrentDataAligned(navigationData));

            // Off to the side of the track.
            navigationData.Position = RhumbLine.CalculatePosition(Origin, 135, 5);
            Assert.False(parameters.IsCurrentDataAligned(navigationData));
        }

        [Fact]
        public void AirspaceAheadIsPenetratedOnlyWhereTheAltitudeIsWithinItsLimits()
        {
            // LOW spans 0 to 3000 ft, which contains 2000. HIGH spans 5000 to 8000 ft, so the
            // aircraft crosses it laterally but passes below.
            AirspaceEntity low = Box("LOW", 4, 6, 0, 3000);
            AirspaceEntity high = Box("HIGH", 4, 6, 5000, 8000);
            // A zone 20 nm off the track is not passed at all.
            AirspaceEntity aside = new AirspaceEntity("ASIDE", "ASIDE", AirspaceType.Danger, null, AirspaceClassification.None, AirspaceActive.Yes,
                new CircleGeometry(GreatCircle.CalculatePosition(Origin, 0, 20), 3), low.VerticalGeometry, null, null);
            Supply supply = new Supply();

            new PenetrationCalculation(supply, CreateParameters(2000, new[] { low, high, aside })).CalculateAsync();

            IList<PassedGeometryEntity<AirspaceEntity>> passed = supply.Results.GeometryEntityResults;
            // The aside zone gives no result, while LOW and HIGH both appear, in either order.
            Assert.Equal(2, passed.Count);
            PassedGeometryEntity<AirspaceEntity> lowPass = passed[0].Airspace == low ? passed[0] : passed[1];
            PassedGeometryEntity<AirspaceEntity> highPass = passed[0].Airspace == high ? passed[0] : passed[1];
            // Distances run from the start of the line behind the aircraft, 1 nm back.
            Assert.Equal(5, lowPass.BeginsDistance, 1);
            // LOW lies 4 to 6 nm ahead, and adding the 1 nm behind gives 5 and 7.
            Assert.Equal(7, lowPass.EndsDistance, 1);
            Assert.True(lowPass.Penetrated);
            Assert.Equal(5, lowPass.Penetrations[0].EnteredDistance, 1);
            // HIGH is listed as passed but not penetrated. The calculation also gives one MSA for
            // each of the two lines.
            Assert.False(highPass.Penetrated);
            // One MSA per line.
            Assert.Equal(2, supply.Results.Msa.Length);
        }
    }
}
