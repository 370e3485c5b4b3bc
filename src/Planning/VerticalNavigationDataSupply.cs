/*
 * Supplies a vertical-navigation flight model with wind, ground elevation and magnetic
 * declination, reading from the shared data manager and atmospheric model; courses are magnetic,
 * and BeginSession and EndSession pass straight through to the atmospheric model.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
    class VerticalNavigationDataSupply : IFlightModelDataSupply
    {
        DataManager dataManager;

        AtmosphericModelManager atmosphericModel;

        public VerticalNavigationDataSupply(DataManager dataManager, AtmosphericModelManager atmosphericModel)
        {
            this.dataManager = dataManager;
            this.atmosphericModel = atmosphericModel;
        }

        public CourseType CourseType
        {
            get { return CourseType.Magnetic; }
        }

        public Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg)
        {
            // A leg's override wind wins unless it equals Velocity.Invalid; otherwise the model is
            // queried with the altitude truncated to an integer, so 1500.9 becomes 1500.
            if (leg.OverrideWind != Velocity.Invalid)
            {
                return leg.OverrideWind;
            }
            else
            {
                return atmosphericModel.GetWind(time, position, new VerticalPosition((int)altitude));
            }
        }
        
        public double GetAltitude(EarthPosition position)
        {
            // Prefers the elevation of the aerodrome FindNearest returns, falling back to
            // simplified maximum terrain elevation when none is found or it has no elevation.
            Aerodrome nearestAirfield = dataManager.WaypointManager.AerodromeManager.FindNearest(
                position, 1);

            if (nearestAirfield != null && nearestAirfield.HasElevation)
            {
                return nearestAirfield.Elevation;
            }

            return TerrainElevationProvider.SimplifyElevation(dataManager.TerrainElevation.GetMaximumElevationFeet(position));
        }

        public double CalculateMagneticDeclination(
            DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
        {
            return dataManager.MagneticDeclination.CalculateDeclination(date, latitude, longitude, altitude, out warning);
        }

        public void BeginSession()
        {
            atmosphericModel.BeginSession();
        }

        public void EndSession()
        {
            atmosphericModel.EndSession();
        }

    }

}
