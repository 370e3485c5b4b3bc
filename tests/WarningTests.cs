using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    // The in-flight services built the way NavigationServices builds them, flown by the program's
    // GPS simulator.
    public class WarningTests
    {
        // Work handed to the UI thread waits until the test pumps messages, as on the device.
        private class Host : IDataManagerHost
        {
            public readonly Queue<PelroZoAction> Pending = new Queue<PelroZoAction>();
            public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file) { return true; }
            public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers) { return true; }
            public void EnqueueOperation(PelroZoAction operation, bool immediate) { RunOnUIThread(operation); }
            public bool RunOnUIThread(PelroZoAction operation) { lock (Pending) Pending.Enqueue(operation); return true; }
        }

        private class Services
        {
            public Host Host = new Host();
            public DataManager DataManager;
            public NavigationData NavigationData = new NavigationData();
            public NavigationOptions NavigationOptions = new NavigationOptions();
            public GpsServices GpsServices;
            public SituationService SituationService;
            public TimerService TimerService;
            public CourseGuard CourseGuard;
            public WarningService WarningService;
            public JourneyLogger JourneyLogger;
            public GpsSimulator Simulator;

            public Services()
            {
                DataManager = new DataManager(Host, new MessageLog(), ".", ".", ".");
                WarningThresholdOptions thresholds = new WarningThresholdOptions();
                GpsServices = new GpsServices(NavigationData, Host);
                SituationService = new SituationService(GpsServices, NavigationData, DataManager);
                TimerService = new TimerService(SituationService);
                ApproachingFeaturesData approaching = new ApproachingFeaturesData(DataManager, NavigationData, GpsServices, SituationService, thresholds);
                CourseGuard = new CourseGuard(new Trip(null), GpsServices, NavigationData, NavigationOptions, SituationService);
                WarningService = new WarningService(GpsServices, SituationService, approaching, NavigationData, NavigationOptions, thresholds, CourseGuard, TimerService);
                JourneyLogger = new JourneyLogger(new MessageLog(), GpsServices, NavigationData, DataManager.WaypointManager, WarningService, SituationService);
            }

            public void Fly(EarthPosition start, float altitude, float speed, float heading)
            {
                Simulator = new GpsSimulator(new OtherAircraftService(NavigationData, SituationService), DataManager.TerrainElevation,
                    null, start, altitude, speed, heading);
                GpsServices.Open(Simulator);
                Simulator.Aircraft.Start();
            }

            // Pumps messages until the condition holds or the time runs out.
            public bool Until(Func<bool> condition, int seconds)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (!condition() && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    while (true)
                    {
                        PelroZoAction action;
                        lock (Host.Pending)
                        {
                            if (Host.Pending.Count == 0) break;
                            action = Host.Pending.Dequeue();
                        }
                        action();
                    }
                    Thread.Sleep(20);
                }
                return condition();
            }

            public void Close()
            {
                GpsServices.CloseDevice();
            }
        }

        private static readonly EarthPosition Start = new EarthPosition(-3.0, 50.0);

        private static AirspaceEntity Danger(string name, double fromEast, double toEast)
        {
            double west = -3.0 + fromEast / 60 / Math.Cos(50.0 * Math.PI / 180), east = -3.0 + toEast / 60 / Math.Cos(50.0 * Math.PI / 180);
            return new AirspaceEntity(name, name, AirspaceType.Danger, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(new[] { new EarthPosition(west, 49.9), new EarthPosition(west, 50.1), new EarthPosition(east, 50.1), new EarthPosition(east, 49.9) }),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
        }

        // Flying east at a mile a second towards a danger area 2 nm ahead: the bar warns of it,
        // dismissing clears the bar, and flying in gives the flashing "Entered Airspace" alert.
        [Fact]
        public void FlyingIntoAnAirspaceWarnsThenAlertsEntry()
        {
            Services services = new Services();
            AirspaceEntity danger = Danger("EGD999 TESTRANGE", 2, 40);
            services.DataManager.AirspaceManager.AddLooseItems(new[] { danger });
            new WarningsMapOverlay(services.WarningService, new MappingOptions());
            List<Alert> alerts = new List<Alert>();
            services.WarningService.AlertActivated += (s, e) => { if (e.Alert != null) alerts.Add(e.Alert); };
            int changes = 0;
            services.WarningService.WarningChanged += (s, e) => changes++;
            try
            {
                services.Fly(Start, 2000, 3600, 90);

                Assert.True(services.Until(() => services.WarningService.Warning is AirspaceWarning, 10));
                AirspaceWarning warning = (AirspaceWarning)services.WarningService.Warning;
                Assert.Same(danger, warning.PassedAirspace.Airspace);
                Assert.InRange(warning.Distance, 0, 2.5);
                string header, detail;
                Drawing.PelroZoWarningColors colors;
                bool dismiss, information;
                WarningService.GetWarningParameters(warning, services.NavigationData, out header, out detail, out colors, out dismiss, out information);
                Assert.Contains("EGD999", header);
                Assert.True(dismiss && information);

                services.WarningService.DismissWarning(warning);
                Assert.Null(services.WarningService.Warning);
                Assert.Equal(2, changes);

                Assert.True(services.Until(() => alerts.Exists(a => a.Header == "Entered Airspace"), 15));
                Alert entered = alerts.Find(a => a.Header == "Entered Airspace");
                Assert.Contains("EGD999", entered.Detail);
                Assert.True(entered.Flash);
                Assert.Equal(PelroZoSound.DangerEntered, entered.Sound);
                Assert.Null(services.WarningService.Warning);
            }
            finally
            {
                services.Close();
            }
        }

        // The report names the nearest waypoint, the distance and compass point from it.
        [Fact]
        public void PositionReportDescribesThePositionAgainstTheNearestWaypoint()
        {
            Services services = new Services();
            services.DataManager.WaypointManager.VisualReportingPointManager.AddLooseItems(new[] {
                new VisualReportingPoint(new EarthPosition(-3.0, 49.9), "CSTL", "Castle Hill", VisualReportingPointType.Visual, WaypointFlags.None, null) });
            try
            {
                services.Fly(Start, 2300, 90, 0);
                Assert.True(services.Until(() => services.NavigationData.Position != EarthPosition.Unknown, 5));
                services.Simulator.SuspendUpdates = true;

                services.WarningService.ProducePositionReport(services.DataManager.WaypointManager, new MappingOptions());

                Alert report = services.WarningService.CurrentAlert;
                Assert.Equal("Position Report", report.Header);
                Assert.Contains("Castle Hill", report.Detail);
                Assert.Contains("N", report.Detail);
                Assert.Contains("6", report.Detail);
            }
            finally
            {
                services.Close();
            }
        }

        // A one-minute reminder set through the timer service alerts with its text once its minute
        // has been counted.
        [Fact]
        public void ReminderTimerAlertsWhenItRunsOut()
        {
            Services services = new Services();
            ScheduledTimer fuel = new ScheduledTimer("Change fuel tanks", 1, ScheduledTimerDisplayType.Alert);
            services.TimerService.AddTimer(fuel);
            services.Until(() => false, 2);
            Assert.Null(services.WarningService.CurrentAlert);

            fuel.IncrementCounter();

            Assert.True(services.Until(() => services.WarningService.CurrentAlert != null, 3));
            Assert.Equal("Change fuel tanks", services.WarningService.CurrentAlert.Detail);
            Assert.False(fuel.Due());
        }

        // The simulator as frmMain starts it on the emulator.
        private static GpsSimulator StartSimulator(ApplicationEnvironment environment, float speed)
        {
            GpsSimulator simulator = new GpsSimulator(environment.InFlightServices.OtherAircraftService, environment.DataManager.TerrainElevation, environment.AtmosphericModelManager, EarthPosition.Parse("N505922.75 W0020750.80"), 1700, speed, 10);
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
