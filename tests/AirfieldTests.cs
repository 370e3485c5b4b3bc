using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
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
    }
}
