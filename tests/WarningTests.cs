using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    // The in-flight services of the environment the program builds, flown by its GPS simulator.
    public class WarningTests
    {
        // Where frmMain starts the simulator on the emulator.
        internal static readonly EarthPosition Home = EarthPosition.Parse("N505922.75 W0020750.80");

        // The charts folder with a chart (README, "Chart file format") whose FIR holds Home and
        // whose danger area, from the surface to 2500 ft, lies fromEast to toEast nm east of
        // Home; the last map position, where the chart manager loads charts from, is Home.
        private static string DangerChart(string name, double fromEast, double toEast)
        {
            double factor = 60 * Math.Cos(Home.LatitudeInDegrees * Math.PI / 180);
            double west = Home.LongitudeInDegrees + fromEast / factor, east = Home.LongitudeInDegrees + toEast / factor;
            double south = Home.LatitudeInDegrees - 0.1, north = Home.LatitudeInDegrees + 0.1;
            string charts = ProgramStart.NewChartsFolder();
            AviationDataTests.WriteChart(Path.Combine(charts, "south.skydata"), "South", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(27), DateTime.UtcNow.AddDays(-2),
                AviationDataTests.Packed("south.chartairspace", true, w => { w.Write(1); AviationDataTests.WriteAirspace(w, "EGTT", 49.0, -5.0, 53.0, 2.0); }),
                AviationDataTests.Packed("south.airspace", true, w => { w.Write(1); AviationDataTests.WriteAirspace(w, name, south, west, north, east, AirspaceType.Danger); }));
            File.WriteAllText(ProgramStart.SettingsFile, string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "[LastDisplayOptions]\nLastMapCentrePosition={0:R} {1:R}\n", Home.LatitudeInDegrees, Home.LongitudeInDegrees));
            return charts;
        }

        // Flying east at a mile a second towards a danger area 2 nm ahead, in the chart loaded
        // at the start: the bar warns of it, dismissing clears the bar, and flying in gives the
        // flashing "Entered Airspace" alert, the radar keeping the area all the way.
        [Fact]
        public void FlyingIntoAnAirspaceWarnsThenAlertsEntry()
        {
            using (ProgramStart program = new ProgramStart(DangerChart("EGD999", 2, 40)))
            {
                NavigationServices services = program.Environment.InFlightServices;
                Assert.True(program.Until(() => program.Environment.DataManager.AirspaceManager.Any(a => a.Identifier == "EGD999"), 30));
                AirspaceEntity danger = program.Environment.DataManager.AirspaceManager.Single(a => a.Identifier == "EGD999");
                List<Alert> alerts = new List<Alert>();
                services.WarningService.AlertActivated += (s, e) => { if (e.Alert != null) alerts.Add(e.Alert); };
                int changes = 0;
                services.WarningService.WarningChanged += (s, e) => changes++;

                StartSimulator(program.Environment, 3600, 90);

                Assert.True(program.Until(() => services.WarningService.Warning is AirspaceWarning, 10));
                AirspaceWarning warning = (AirspaceWarning)services.WarningService.Warning;
                Assert.Same(danger, warning.PassedAirspace.Airspace);
                Assert.InRange(warning.Distance, 0, 2.5);
                string header, detail;
                PelroZoWarningColors colors;
                bool dismiss, information;
                WarningService.GetWarningParameters(warning, services.NavigationData, out header, out detail, out colors, out dismiss, out information);
                Assert.Contains("EGD999", header);
                Assert.True(dismiss && information);

                services.WarningService.DismissWarning(warning);
                Assert.Null(services.WarningService.Warning);
                Assert.Equal(2, changes);

                Assert.True(program.Until(() => alerts.Exists(a => a.Header == "Entered Airspace"), 15));
                Alert entered = alerts.Find(a => a.Header == "Entered Airspace");
                Assert.Contains("EGD999", entered.Detail);
                Assert.True(entered.Flash);
                Assert.Equal(PelroZoSound.DangerEntered, entered.Sound);
                Assert.Null(services.WarningService.Warning);
                Assert.Contains(services.ApproachingFeaturesData.Results.GeometryEntityResults, r => r.Airspace == danger);
            }
        }

        // The report (the main window's position report) names the nearest waypoint, the
        // distance and compass point from it.
        [Fact]
        public void PositionReportDescribesThePositionAgainstTheNearestWaypoint()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The receiver's position is 6 nm north of the point.
                program.Environment.DataManager.WaypointManager.VisualReportingPointManager.AddLooseItems(new[] {
                    new VisualReportingPoint(new EarthPosition(-11.516667, 48.0173), "CSTL", "Castle Hill", VisualReportingPointType.Visual, WaypointFlags.None, null) });
                GpsTests.OpenSerial(program, GpsTests.Rmc);
                Assert.True(program.Until(() => program.Environment.NavigationData.Position != EarthPosition.Unknown, 5));

                program.Form.PositionReport();

                Alert report = program.Environment.InFlightServices.WarningService.CurrentAlert;
                Assert.Equal("Position Report", report.Header);
                Assert.Contains("Castle Hill", report.Detail);
                Assert.Contains("N", report.Detail);
                Assert.Contains("6", report.Detail);
            }
        }

        // With a fix but no waypoint within reach the report gives the position itself, not the
        // notice that a position is needed.
        [Fact]
        public void PositionReportFarFromEveryPointGivesThePosition()
        {
            using (ProgramStart program = new ProgramStart())
            {
                GpsTests.OpenSerial(program, GpsTests.Rmc);
                Assert.True(program.Until(() => program.Environment.NavigationData.Position != EarthPosition.Unknown, 5));

                program.Form.PositionReport();

                Alert report = program.Environment.InFlightServices.WarningService.CurrentAlert;
                Assert.Equal("Position Report", report.Header);
                Assert.StartsWith(FormattingOptions.Default.FormatPosition(program.Environment.NavigationData.Position), report.Detail);
            }
        }

        // An alert (the position report's notice without a fix) shows over the flight display
        // and goes when it runs out.
        [Fact]
        public void AlertShowsOverTheDisplayUntilItRunsOut()
        {
            using (ProgramStart program = new ProgramStart())
            {
                FlightDisplay display = program.Form.FlightDisplay;

                program.Form.PositionReport();

                MessageControl shown = display.Controls.OfType<MessageControl>().Single();
                Assert.Equal(LanguageStrings.NoticePositionRequired, typeof(MessageControl).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shown));
                Assert.True(shown.Visible && shown.Width > 0 && shown.Height > 0);
                Assert.True(program.Until(() => !display.Controls.OfType<MessageControl>().Any(), 8));
            }
        }

        // A one-minute reminder set through the timer service alerts with its text once its minute
        // has been counted; its message, however short, is wide enough for the dismiss hint.
        [Fact]
        public void ReminderTimerAlertsWhenItRunsOut()
        {
            using (ProgramStart program = new ProgramStart())
            {
                NavigationServices services = program.Environment.InFlightServices;
                ScheduledTimer fuel = new ScheduledTimer("Check fuel", 1, ScheduledTimerDisplayType.Alert);
                services.TimerService.AddTimer(fuel);
                program.Until(() => false, 2);
                Assert.Null(services.WarningService.CurrentAlert);

                fuel.IncrementCounter();

                Assert.True(program.Until(() => services.WarningService.CurrentAlert != null, 3));
                Assert.Equal("Check fuel", services.WarningService.CurrentAlert.Detail);
                Assert.False(fuel.Due());
                MessageControl shown = program.Form.FlightDisplay.Controls.OfType<MessageControl>().Single();
                Size hint = (Size)typeof(MessageControl).GetField("dismissTextSize", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shown);
                Assert.True(shown.Width >= hint.Width + 4, shown.Width + " < " + hint.Width);
            }
        }

        // The simulator as frmMain starts it on the emulator (at its speed and heading unless given).
        internal static GpsSimulator StartSimulator(ApplicationEnvironment environment, float speed, float heading = 10)
        {
            GpsSimulator simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService, environment.DataManager.TerrainElevation, environment.AtmosphericModelManager, Home, 1700, speed, heading);
            simulator.Aircraft.Start();
            environment.InFlightServices.GpsServices.Open(simulator);
            return simulator;
        }

        private static void Press(ProgramStart program, Keys key)
        {
            typeof(frmMain).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(program.Form, new object[] { new KeyEventArgs(key) });
        }

        // The simulated aircraft moves along its heading at its speed; the arrow keys turn it and
        // change its speed, and Q moves it a mile along its heading.
        [Fact]
        public void SimulatorFliesAtItsHeadingAndSpeedAndTheKeysSteerIt()
        {
            using (ProgramStart program = new ProgramStart())
            {
                GpsSimulator simulator = StartSimulator(program.Environment, 100);
                NavigationData data = program.Environment.NavigationData;
                Assert.True(program.Until(() => data.Position != EarthPosition.Unknown, 5));
                EarthPosition first = data.Position;
                DateTime firstTime = DateTime.UtcNow;
                program.Until(() => false, 3);
                Assert.InRange(GreatCircle.CalculateHeading(first, data.Position), 8, 12);
                Assert.InRange(GreatCircle.CalculateDistance(first, data.Position) / (DateTime.UtcNow - firstTime).TotalHours, 60, 130);
                Assert.Equal(100f, data.Speed);
                Assert.Equal(10f, data.Heading);
                Assert.InRange(data.Altitude, 1699, 1701);

                foreach (Keys key in new[] { Keys.Right, Keys.Left, Keys.Left, Keys.Up, Keys.Down, Keys.Down })
                    Press(program, key);
                Assert.True(program.Until(() => data.Heading == 8f && data.Speed == 95f, 3));

                EarthPosition before = simulator.Aircraft.Position;
                Press(program, Keys.Q);
                EarthPosition after = simulator.Aircraft.Position;
                Assert.Equal(1, GreatCircle.CalculateDistance(before, after), 3);
                Assert.Equal(8, GreatCircle.CalculateHeading(before, after), 1);
                Assert.True(program.Until(() => GreatCircle.CalculateDistance(before, data.Position) >= 1, 3));
            }
        }

        // A log started by hand while flying is written to the logs folder and reads back with
        // the positions flown; the map's breadcrumb trail draws through them.
        [Fact]
        public void JourneyLogIsWrittenReadBackAndDrawnAsBreadcrumbs()
        {
            using (ProgramStart program = new ProgramStart())
            {
                NavigationServices services = program.Environment.InFlightServices;
                GpsSimulator simulator = StartSimulator(program.Environment, 7200);
                program.Environment.Options.AircraftDisplayOptions.FollowEnabled = false;
                NavigationData data = program.Environment.NavigationData;
                Assert.True(program.Until(() => data.Position != EarthPosition.Unknown, 5));
                EarthPosition first = data.Position;
                Assert.True(services.JourneyLogger.StartLogging());
                program.Until(() => false, 3);
                simulator.SuspendUpdates = true;
                program.Until(() => false, 1);
                EarthPosition last = data.Position;
                Assert.True(services.JourneyLogger.StopLogging());

                string[] logs = Directory.GetFiles(Path.Combine(program.DataFolder, "Logs"), "*.flightlog");
                Assert.Single(logs);
                FlightLog log = FlightLog.Deserialize(logs[0]);
                Assert.True(log.Snapshots.Count >= 3);
                Assert.InRange(GreatCircle.CalculateDistance(log.StartPosition, first), 0, 0.1);
                Assert.InRange(GreatCircle.CalculateDistance(log.FinishPosition, last), 0, 0.1);
                Assert.InRange(GreatCircle.CalculateDistance(first, last), 3, 9);

                MapControl map = program.Form.Map;
                map.Projection.CentrePoint = GreatCircle.CalculatePosition(first, 10, GreatCircle.CalculateDistance(first, last) / 2);
                map.Projection.Scale = 500000;
                MapOverlay breadcrumbs = (MapOverlay)typeof(AviationMapController).GetField("breadcrumbOverlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.MapController);
                using (Bitmap bitmap = new Bitmap(map.ClientSize.Width, map.ClientSize.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    breadcrumbs.Draw(new DrawingContext(graphics, bitmap), map.Projection, null, false);
                    // The points flown between the trail's ends lie on the drawn line.
                    List<EarthPosition> between = services.JourneyLogger.LastFlight.Positions.FindAll(p =>
                        GreatCircle.CalculateDistance(p, first) > 0.2 && GreatCircle.CalculateDistance(p, last) > 0.2);
                    Assert.NotEmpty(between);
                    foreach (EarthPosition position in between)
                    {
                        PointF point = map.Projection.WorldToLocalPlatform(position);
                        Assert.Equal(PelroZoColorTable.BreadcrumbTrailFillColor.ToArgb(), bitmap.GetPixel((int)Math.Round(point.X), (int)Math.Round(point.Y)).ToArgb());
                    }
                }
            }
        }
    }
}
