using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class RouteTests
    {
        // Collects what a penetration calculation reports.
        private class Supply : IPenetrationDataSupply
        {
            public PenetrationCalculationResults Results;
            public void SignalCalculationComplete(PenetrationCalculationResults results) { Results = results; }
            public TerrainElevationProvider TerrainElevation { get { return null; } }
            public void Invoke(PelroZoAction method) { method(); }
            public WarningThresholdOptions ThresholdOptions { get { return new WarningThresholdOptions(); } }
        }

        private static readonly EarthPosition Origin = new EarthPosition(-1.0, 52.0);

        // The lines the in-flight calculation is built on: 1 nm behind the aircraft, then 10 nm
        // ahead along its heading.
        private static InFlightParameters CreateParameters(float altitude, IEnumerable<AirspaceEntity> airspace)
        {
            RhumbLine behind = new RhumbLine(GreatCircle.CalculatePosition(Origin, 90 - 180, 1), Origin);
            RhumbLine ahead = new RhumbLine(Origin, RhumbLine.CalculatePosition(Origin, 90, 10));
            return new InFlightParameters(90, 120, altitude, 0, Origin, new[] { behind, ahead }, airspace, null,
                delegate { return altitude; });
        }

        private static AirspaceEntity Box(string name, double fromMiles, double toMiles, int bottom, int top)
        {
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
            navigationData.Altitude = 2000;
            navigationData.VerticalSpeed = 0;
            navigationData.Speed = 120;
            navigationData.Heading = 90;

            navigationData.Position = RhumbLine.CalculatePosition(Origin, 90, 5);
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
            AirspaceEntity low = Box("LOW", 4, 6, 0, 3000);
            AirspaceEntity high = Box("HIGH", 4, 6, 5000, 8000);
            // A zone 20 nm off the track is not passed at all.
            AirspaceEntity aside = new AirspaceEntity("ASIDE", "ASIDE", AirspaceType.Danger, null, AirspaceClassification.None, AirspaceActive.Yes,
                new CircleGeometry(GreatCircle.CalculatePosition(Origin, 0, 20), 3), low.VerticalGeometry, null, null);
            Supply supply = new Supply();

            new PenetrationCalculation(supply, CreateParameters(2000, new[] { low, high, aside })).CalculateAsync();

            IList<PassedGeometryEntity<AirspaceEntity>> passed = supply.Results.GeometryEntityResults;
            Assert.Equal(2, passed.Count);
            PassedGeometryEntity<AirspaceEntity> lowPass = passed[0].Airspace == low ? passed[0] : passed[1];
            PassedGeometryEntity<AirspaceEntity> highPass = passed[0].Airspace == high ? passed[0] : passed[1];
            // Distances run from the start of the line behind the aircraft, 1 nm back.
            Assert.Equal(5, lowPass.BeginsDistance, 1);
            Assert.Equal(7, lowPass.EndsDistance, 1);
            Assert.True(lowPass.Penetrated);
            Assert.Equal(5, lowPass.Penetrations[0].EnteredDistance, 1);
            Assert.False(highPass.Penetrated);
            // One MSA per line.
            Assert.Equal(2, supply.Results.Msa.Length);
        }
    }
}
