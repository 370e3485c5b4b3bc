using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class NotamTests
    {
        private class Host : IDataManagerHost
        {
            public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file) { return true; }
            public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers) { return true; }
            public void EnqueueOperation(PelroZoAction operation, bool immediate) { operation(); }
            public bool RunOnUIThread(PelroZoAction operation) { operation(); return true; }
        }

        private static readonly IcaoEntity London = IcaoEntity.GetIcaoEntity("EGTT");

        private static Notam MakeNotam(string number, string code1, string code2, NotamScope2 scope, EarthPosition position, int radius,
            DateTime from, DateTime to, string itemE)
        {
            return new Notam(London, code1, code2, NotamTraffic2.VFR | NotamTraffic2.IFR, NotamPurpose.OperationallySignificant, scope,
                0, 50, position, radius, new List<IcaoEntity> { London }, from, to, false, number, string.Empty, itemE, string.Empty);
        }

        private static AirspaceEntity Area(string identifier, double south, double west, double north, double east)
        {
            return new AirspaceEntity(identifier, identifier, AirspaceType.Danger, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(new[] { new EarthPosition(west, south), new EarthPosition(west, north), new EarthPosition(east, north), new EarthPosition(east, south) }),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
        }

        private static List<Geometry> Highlight(DataManager dataManager, Notam notam)
        {
            MapHighlightingService service = new MapHighlightingService();
            List<Geometry> highlighted = new List<Geometry>();
            service.HighlightRequested += (s, e) => { Assert.Same(notam, e.HighlightObject); highlighted.AddRange(e.HighlightGeometries); };
            MapHighlightingUtilities.HighlightNotam(service, notam, dataManager);
            return highlighted;
        }

        // A NOTAM activating a danger area by name is highlighted as that loaded area; one with
        // coordinates in its text as the shape they draw; any other as its own circle.
        [Fact]
        public void HighlightingANotamShowsTheAirspaceItNamesOrTheShapeItsTextDraws()
        {
            DataManager dataManager = new DataManager(new Host(), new MessageLog(), ".", ".", ".");
            AirspaceEntity danger = Area("EGD323A", 50.0, -1.0, 50.2, -0.8);
            dataManager.AirspaceManager.AddLooseItems(new[] { Area("EGD324", 51.0, -1.0, 51.2, -0.8), danger });

            DateTime now = DateTime.UtcNow;
            EarthPosition centre = new EarthPosition(-0.9, 50.1);
            Notam activation = MakeNotam("A0001/26", "RD", "CA", NotamScope2.Warning, centre, 10, now, now.AddHours(4), "EG D323A ACTIVE.");
            Notam shape = MakeNotam("A0002/26", "WE", "LW", NotamScope2.Warning, centre, 10, now, now.AddHours(4),
                "EXERCISE WI AREA 5000N00100W 5010N00100W 5010N00050W 5000N00100W.");
            Notam plain = MakeNotam("A0003/26", "MR", "LC", NotamScope2.Aerodrome, centre, 5, now, now.AddHours(4), "RWY 09/27 CLSD.");
            dataManager.NotamManager.Add(new FirBriefing(London, now, new List<Notam> { activation, shape, plain }));

            Assert.Same(danger.Geometry, Assert.Single(Highlight(dataManager, activation)));

            PolygonGeometry area = Assert.IsType<PolygonGeometry>(Assert.Single(Highlight(dataManager, shape)));
            Assert.Equal(3, area.Points.Length);
            Assert.Equal(50.1666, area.Points[1].LatitudeInDegrees, 3);
            Assert.Equal(-0.8333, area.Points[2].LongitudeInDegrees, 3);

            CircleGeometry circle = Assert.IsType<CircleGeometry>(Assert.Single(Highlight(dataManager, plain)));
            Assert.Equal(5, circle.Radius);
        }
    }
}
