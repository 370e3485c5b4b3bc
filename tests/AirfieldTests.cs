using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class AirfieldTests
    {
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
