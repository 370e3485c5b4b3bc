/*
 * Checks how MercatorProjection turns earth positions into view pixels and back, and tests the
 * helpers that rely on it. The helpers under test are scale snapping and naming, clipping terrain
 * polygons to the view, and thinning a flight-log track. Each test builds its own projection,
 * mostly through CreateMap, so no projection state is shared between tests. Positions are made
 * with longitude first and latitude second, as EarthPosition(region.FurthestWest,
 * region.FurthestNorth) shows.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// Builds a 640 by 480 view at a scale of 500,000 and sets the centre after the bounds and
        /// scale. Several tests expect that centre to land at (320, 240), the middle of these
        /// bounds.
        /// </summary>
        static MercatorProjection CreateMap(EarthPosition centre)
        {
            MercatorProjection projection = new MercatorProjection(96);
            projection.ClientBounds = new RectangleF(0, 0, 640, 480);
            projection.Scale = 500000;
            projection.CentrePoint = centre;
            return projection;
        }

        [Fact]
        public void MapPlacesPositionsAroundTheCentreAndReadsThemBack()
        {
            EarthPosition centre = EarthPosition.Parse("N505922.75 W0020750.80");
            MercatorProjection projection = CreateMap(centre);

            // The comparisons use a precision of 0, so they only need to match to the nearest
            // whole pixel.
            PointF middle = projection.WorldToLocal(centre);
            Assert.Equal(320, middle.X, 0);
            Assert.Equal(240, middle.Y, 0);

            // Ten miles north-east: up (smaller Y) and to the right, and back to the same place.
            EarthPosition p = GreatCircle.CalculatePosition(centre, 45, 10);
            PointF local = projection.WorldToLocal(p);
            Assert.True(local.X > middle.X && local.Y < middle.Y);
            // LocalToWorld undoes WorldToLocal. The tolerance of 0.05 is in the same units as the
            // 10 given to CalculatePosition.
            EarthPosition back = projection.LocalToWorld(local);
            Assert.True(GreatCircle.CalculateDistance(p, back) < 0.05);
            // A point ten units from the centre still falls inside the view's clipping region at
            // this scale.
            Assert.True(projection.ClippingRegion.Contains(p));
        }

        [Fact]
        public void CentreIsPlacedInTheMiddleOfBoundsNotAtTheOrigin()
        {
            EarthPosition centre = new EarthPosition(-1.5, 52.0);
            MercatorProjection projection = new MercatorProjection(96);
            // The bounds start at (100, 50), so the middle is (100 + 320, 50 + 240) = (420, 290).
            // The scale is left at its default here.
            projection.ClientBounds = new RectangleF(100, 50, 640, 480);

            projection.CentrePoint = centre;

            PointF middle = projection.WorldToLocal(centre);
            Assert.Equal(420, middle.X, 0);
            Assert.Equal(290, middle.Y, 0);
            // CentrePoint reads back close to the position that was set, within 0.1.
            Assert.True(GreatCircle.CalculateDistance(centre, projection.CentrePoint) < 0.1);
        }

        [Fact]
        public void RotatingTheMapKeepsItsCentreAndTurnsTheView()
        {
            EarthPosition centre = new EarthPosition(-1.5, 52.0);
            MercatorProjection projection = CreateMap(centre);

            projection.Rotation = 90;

            Assert.True(GreatCircle.CalculateDistance(centre, projection.CentrePoint) < 0.1);
            // Heading 090 up: a point to the east is drawn above the centre.
            PointF east = projection.WorldToLocal(GreatCircle.CalculatePosition(centre, 90, 5));
            // A point due east, five units away, lies on the vertical centre line x = 320 and at
            // least 10 pixels above the centre row of 240.
            Assert.Equal(320, east.X, 0);
            Assert.True(east.Y < 240 - 10);
        }

        [Fact]
        public void ScaleReadsBackAsSetAndZoomKeepsTheCentre()
        {
            EarthPosition centre = new EarthPosition(10.0, 45.0);
            MercatorProjection projection = CreateMap(centre);

            projection.Scale = 250000;

            // The scale reads back exactly as set, and changing it leaves the map centred on the
            // same place.
            Assert.Equal(250000, projection.Scale);
            Assert.True(GreatCircle.CalculateDistance(centre, projection.CentrePoint) < 0.1);
        }

        [Fact]
        public void ProjectionCreatedForARegionShowsAllOfIt()
        {
            EarthClippingRegion region = new EarthClippingRegion(-3.0, 52.0, -1.0, 51.0);

            MercatorProjection projection = MercatorProjection.CreateProjectionFor(region, 2, new SizeF(400, 300), 96);

            // All four corners of the region must land inside the 400 by 300 view.
            foreach (EarthPosition corner in new[] {
                new EarthPosition(region.FurthestWest, region.FurthestNorth), new EarthPosition(region.FurthestEast, region.FurthestNorth),
                new EarthPosition(region.FurthestEast, region.FurthestSouth), new EarthPosition(region.FurthestWest, region.FurthestSouth) })
            {
                PointF p = projection.WorldToLocal(corner);
                Assert.InRange(p.X, 0, 400);
                Assert.InRange(p.Y, 0, 300);
            }
            // The region fills the height (it is taller than wide at this size).
            float top = projection.WorldToLocal(new EarthPosition(-2.0, region.FurthestNorth)).Y;
            float bottom = projection.WorldToLocal(new EarthPosition(-2.0, region.FurthestSouth)).Y;
            Assert.True(bottom - top > 250);
        }

        [Fact]
        public void PanningIsStoppedAtTheEdgeOfTheWorld()
        {
            MercatorProjection projection = CreateMap(new EarthPosition(0, 0));

            // An offset of a billion pixels to the left would pan far past the world's edge.
            projection.PixelOffset = new PointF(-1e9f, 0);

            // The offset is expected to be clamped to the negated x that WorldToLocalCore gives
            // for longitude 180.
            float worldEdge = projection.WorldToLocalCore(new EarthPosition(180, 0)).X;
            Assert.Equal(-worldEdge, projection.PixelOffset.X, 0);
        }

        [Fact]
        public void ScalesSnapToNearbyFixedZoomsAndAreNamed()
        {
            // Examples of snapping: 5400 becomes 5000, 6500 is kept as it is, 9200 becomes 10000
            // and 420000 becomes 350000.
            Assert.Equal(5000, MapScaleUtilities.SnapScale(5400));
            Assert.Equal(6500, MapScaleUtilities.SnapScale(6500));
            Assert.Equal(10000, MapScaleUtilities.SnapScale(9200));
            Assert.Equal(350000, MapScaleUtilities.SnapScale(420000));

            // Examples of short names: 995000 reads "1m", 1500000 reads "1.5m" and 347000 reads
            // "345k".
            Assert.Equal("1m", MapScaleUtilities.GetShortZoomLevel(995000));
            Assert.Equal("1.5m", MapScaleUtilities.GetShortZoomLevel(1500000));
            Assert.Equal("345k", MapScaleUtilities.GetShortZoomLevel(347000));

            // The thread's culture is switched to invariant so the thousands separator is a comma.
            // The finally block restores it so later code on this thread keeps its own culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal("1:345,000", MapScaleUtilities.GetFriendlyZoomLevel(347800));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TerrainPolygonsAreClippedToTheViewOnceAndReused()
        {
            MercatorProjection projection = CreateMap(new EarthPosition(-1.5, 52.0));
            TerrainClippingCache cache = new TerrainClippingCache();
            PolygonGeometry big = new PolygonGeometry(new[] {
                new EarthPosition(-10, 60), new EarthPosition(10, 60), new EarthPosition(10, 40), new EarthPosition(-10, 40) });
            PolygonGeometry farAway = new PolygonGeometry(new[] {
                new EarthPosition(100, 10), new EarthPosition(101, 10), new EarthPosition(101, 9) });

            // The big polygon spans 40N to 60N and 10W to 10E, which encloses the view around 52N.
            // The clipped result is cut down to latitudes between 50 and 54.
            PolygonGeometry clipped = cache.GetClippedPositions(big, projection);

            Assert.True(clipped.ClippingRegion.Contains(projection.ClippingRegion));
            foreach (EarthPosition p in clipped.GetPoints())
                Assert.InRange(p.LatitudeInDegrees, 50, 54);
            // A second request for the same polygon and projection returns the very same instance,
            // not a new clip.
            Assert.Same(clipped, cache.GetClippedPositions(big, projection));
            // A polygon nowhere near the view clips to null rather than to an empty polygon.
            Assert.Null(cache.GetClippedPositions(farAway, projection));
        }

        [Fact]
        public void FlightLogTrackIsThinnedToItsPrecision()
        {
            EarthPosition start = new EarthPosition(-1.0, 51.0);
            // Makes 101 positions due north, 0.01 apart, so the track is 1.0 long.
            EarthPosition[] positions = new EarthPosition[101];
            for (int i = 0; i < positions.Length; i++)
                positions[i] = GreatCircle.CalculatePosition(start, 0, i * 0.01);

            FlightLogLateralGeometryPart part = new FlightLogLateralGeometryPart(positions, false, 0.1);

            EarthPosition[] kept = part.Geometry.Points;
            // At a precision of 0.1 along a 1.0 track, one point is kept every tenth step: 0, 0.1
            // and so on up to 1.0, which makes 11 points including both ends.
            Assert.Equal(11, kept.Length);
            Assert.Equal(positions[0], kept[0]);
            Assert.Equal(positions[100], kept[kept.Length - 1]);
        }
    }
}
