using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class AirfieldTests
    {
        private class Host : IDataManagerHost
        {
            public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file) { return true; }
            public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers) { return true; }
            public void EnqueueOperation(PelroZoAction operation, bool immediate) { operation(); }
            public bool RunOnUIThread(PelroZoAction operation) { operation(); return true; }
        }

        private static readonly EarthPosition Field = new EarthPosition(-1.0, 52.0);

        private static Runway MakeRunway(string baseEnd, string farEnd, double bearing)
        {
            return new Runway(new RunwayEnd(baseEnd, GreatCircle.CalculatePosition(Field, bearing + 180, 0.3), 300, 0, bearing),
                new RunwayEnd(farEnd, GreatCircle.CalculatePosition(Field, bearing, 0.3), 300, 0, bearing + 180),
                1100, 30, RunwaySurfaceType.Asphalt, true, 0, null);
        }

        private static Aerodrome MakeAerodrome(IEnumerable<Runway> runways, IEnumerable<RadioStation> frequencies)
        {
            return new Aerodrome("EGXY", null, "Testfield", Field, 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian,
                AirfieldAvailability.Public, runways, frequencies, null, null, null, null, null, null, null, null, null);
        }

        // Renders the aerodrome's info pages as the static info window does, and counts the dark pixels.
        private static int RenderInk(DataManager dataManager, Aerodrome airfield, out int pages)
        {
            // The program's own PrintAction shares its full name with System.Drawing's, so it is
            // taken from the constructor.
            Type printAction = typeof(ApproachPlatePrinter).GetConstructors()[0].GetParameters()[3].ParameterType;
            ApproachPlatePrinter printer = (ApproachPlatePrinter)Activator.CreateInstance(typeof(ApproachPlatePrinter),
                PrintingOptions.Screen, dataManager, airfield, Enum.Parse(printAction, "PrintToScreen"), 96);
            printer.BeginPrint();
            printer.SkipMap();
            int ink = 0;
            pages = 0;
            bool more;
            do
            {
                using (Bitmap bitmap = new Bitmap(480, 640, NativeSupport.DisplayPixelFormat))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        more = printer.PrintPage(new DrawingContext(graphics, bitmap), new Rectangle(0, 0, 479, 639), 0);
                    }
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
            DataManager dataManager = new DataManager(new Host(), new MessageLog(), ".", ".", ".");
            int pagesWithout, pagesWith;
            int without = RenderInk(dataManager, MakeAerodrome(null, null), out pagesWithout);
            int with = RenderInk(dataManager, MakeAerodrome(new[] { MakeRunway("09", "27", 90), MakeRunway("03", "21", 30) }, null), out pagesWith);

            Assert.Equal(1, pagesWith);
            Assert.True(without > 0);
            Assert.True(with > without * 1.1, with + " vs " + without);
        }

        // GlideSafe: with no wind and flat terrain (no terrain data, so sea level), the glide from
        // the given height reaches the same distance on every one of the 36 bearings, height times
        // the glide ratio, and twice as far from twice the height.
        [Fact]
        public void GlideSafeReachableAreaGrowsWithHeight()
        {
            NavigationData navigation = new NavigationData();
            GlideSafeOptions options = new GlideSafeOptions();
            Trip trip = new Trip(null);
            GlideSafe glideSafe = new GlideSafe(navigation, new TerrainElevationProvider(),
                new AtmosphericModelManager(new WeatherTimeService()), trip, options);
            options.Mode = GlideSafeMode.On;

            navigation.Position = new EarthPosition(-1.0, 52.0);
            navigation.Altitude = 3000;
            GlideProjection[] low = glideSafe.GlideProjection;
            navigation.Altitude = 6000;
            GlideProjection[] high = glideSafe.GlideProjection;

            Assert.Equal(36, low.Length);
            double expected = 3000 * trip.Aircraft.GlideRatio / 6076.1157;
            for (int i = 0; i < 36; i++)
            {
                Assert.Equal(i * 10, low[i].InitialBearing, 3);
                Assert.InRange(low[i].Distance, expected * 0.9, expected * 1.02);
                Assert.InRange(high[i].Distance, low[i].Distance * 1.9, low[i].Distance * 2.1);
            }
        }

        // Plate list: with no licences held, a plate of a product shows only while unpurchased
        // plates are allowed; a free plate follows its type's switch even when withdrawn.
        [Fact]
        public void PlateFilteringHidesUnpurchasedAndFollowsTypeSwitches()
        {
            PelroZoLicenseContainer licences = PelroZoLicenseContainer.InitializeEmptyDevice();
            PlateFilteringOptions options = new PlateFilteringOptions();
            DocumentPublisher publisher = new DocumentPublisher("AIP");
            AirfieldPlate bought = new AirfieldPlate("Approach", AirfieldDocumentType.VisualApproach, publisher, Guid.NewGuid(), false, DateTime.MaxValue);
            AirfieldPlate ils = new AirfieldPlate("ILS 26", AirfieldDocumentType.ILSApproach, publisher, Guid.Empty, true, DateTime.MaxValue);

            Assert.True(options.DocumentPassesFiltering(bought, licences));
            Assert.False(options.DocumentPassesFiltering(ils, licences));
            options.ShowUnpurchasedDocuments = false;
            options.ShowWithdrawnDocuments = false;
            options.ShowInstrumentApproachCharts = true;
            Assert.False(options.DocumentPassesFiltering(bought, licences));
            Assert.True(options.DocumentPassesFiltering(ils, licences));
        }

        // Airfield info: the approach window lists the aerodrome's name (as its title), its runways
        // and frequencies and the decoded METAR of the aerodrome, which the weather cache holds.
        [Fact]
        public void ApproachInfoWindowListsRunwaysFrequenciesAndDecodedMetar()
        {
            Host host = new Host();
            DataManager dataManager = new DataManager(host, new MessageLog(), ".", ".", ".");
            Aerodrome airfield = MakeAerodrome(new[] { MakeRunway("09", "27", 90) }, new[] { new RadioStation("TWR", "Testfield Tower", 118.5m, null, double.NaN) });
            dataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { airfield });

            DateTime observed = DateTime.UtcNow.AddMinutes(-20);
            string metar = observed.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\nMETAR EGXY " +
                observed.ToString("ddHHmm", CultureInfo.InvariantCulture) + "Z 24015KT 9999 SCT030 12/08 Q1013";
            TafMetarContainer weather = new TafMetarContainer();
            using (MemoryStream stream = new MemoryStream())
            {
                // The sync package TafMetarPackage reads: signature, length, two empty null lists,
                // one METAR, no TAF.
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                writer.Write(226435133);
                writer.Write(0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ushort)1);
                writer.Write(metar);
                writer.Write((ushort)0);
                stream.Seek(4, SeekOrigin.Begin);
                writer.Write((int)stream.Length - 8);
                weather.Merge(TafMetarPackage.Deserialize(new MemoryStream(stream.ToArray())), new MessageLog());
            }

            NavigationData navigation = new NavigationData();
            GpsServices gps = new GpsServices(navigation, host);
            SituationService situation = new SituationService(gps, navigation, dataManager);
            Trip trip = new Trip(null);
            CourseGuard courseGuard = new CourseGuard(trip, gps, navigation, new NavigationOptions(), situation);
            ApproachServices approach = new ApproachServices(trip, courseGuard, situation, dataManager.WaypointManager, new ExtendedCentrelineOptions(), navigation);
            FieldInfo headerText = typeof(HeaderListItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            List<SimpleListItem> items = null;

            using (ApproachInfoWindow window = new ApproachInfoWindow(dataManager, airfield, gps, navigation, approach, new AircraftDisplayOptions(), weather, null))
            {
                Assert.Equal("Testfield (EGXY)", window.Title);
                window.Load += delegate
                {
                    window.BeginInvoke(new MethodInvoker(delegate
                    {
                        items = window.Controls.OfType<SimpleList>().Single().Items.ToList();
                        window.Close();
                    }));
                };
                window.ShowDialog(null);
            }

            Assert.Equal(new[] { "General", "Runways", "Frequencies" }, items.OfType<HeaderListItem>().Select(h => (string)headerText.GetValue(h)).ToArray());
            Assert.Equal(2, items.OfType<TableListItem>().Count());
            Assert.Contains(items, i => i.GetType().Name == "MetarTafTitleItem");
        }

        // Radio: the panel lists, under a heading per aerodrome, the frequencies of the aerodromes
        // in reach, nearest first; an aerodrome too far for its tower is left out. The in-flight
        // services are otherwise built by ApplicationEnvironment, which needs a licence, so only
        // the two services the panel reads are put in.
        [Fact]
        public void RadioPanelListsNearbyAerodromeFrequenciesNearestFirst()
        {
            Host host = new Host();
            DataManager dataManager = new DataManager(host, new MessageLog(), ".", ".", ".");
            Func<string, string, double, Aerodrome> aerodrome = (identifier, name, miles) => new Aerodrome(identifier, null, name,
                GreatCircle.CalculatePosition(Field, 90, miles), 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian, AirfieldAvailability.Public,
                null, new[] { new RadioStation("TWR", name + " Tower", 118.5m, null, double.NaN) }, null, null, null, null, null, null, null, null, null);
            dataManager.WaypointManager.AerodromeManager.AddLooseItems(new[] { aerodrome("EGXC", "Far", 20), aerodrome("EGXA", "Near", 2), aerodrome("EGXB", "Middle", 8) });

            NavigationData navigation = new NavigationData();
            GpsServices gps = new GpsServices(navigation, host);
            SituationService situation = new SituationService(gps, navigation, dataManager);
            NavigationServices services = (NavigationServices)FormatterServices.GetUninitializedObject(typeof(NavigationServices));
            typeof(NavigationServices).GetField("navigationData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(services, navigation);
            typeof(NavigationServices).GetField("approachingFeaturesData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(services,
                new ApproachingFeaturesData(dataManager, navigation, gps, situation, new WarningThresholdOptions()));
            navigation.Position = Field;
            navigation.Altitude = 2000;

            FieldInfo headerText = typeof(HeaderListItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            List<string> headers = null;
            using (NearbyAts panel = new NearbyAts(dataManager, services, new Trip(null).SelectedJourney))
            {
                panel.Load += delegate
                {
                    panel.BeginInvoke(new MethodInvoker(delegate
                    {
                        List<SimpleListItem> items = panel.Controls.OfType<SimpleList>().Single().Items.ToList();
                        headers = items.Select(i => i is HeaderListItem ? (string)headerText.GetValue(i) : "-").ToList();
                        panel.Close();
                    }));
                };
                panel.ShowDialog(null);
            }

            Assert.Equal(4, headers.Count);
            Assert.StartsWith("Near (", headers[0]);
            Assert.Equal("-", headers[1]);
            Assert.StartsWith("Middle (", headers[2]);
        }
    }
}
