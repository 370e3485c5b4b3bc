/*
 * Builds or extends the selected journey of a trip from positions, an optional route string and an
 * aircraft. A land-away flight is rebuilt inside one bulk change and then reported to document
 * management as an imported route. A local flight clears the trip and passes the same centre and
 * radius to planning services and to the map highlighter. Extending a route adds at most one
 * turning point per call, and each new leg's level is raised above the terrain along it by a
 * shared helper.
 */
using System;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Planning
{
    // Dependency-free static class for creating new routes based on existing data
    // and services. Solely intended for grouping together route creation code in
    // one place to pave the way to facilitating additional route creation options
    // and views (i.e. not the Dashboard).
    //
    internal static class RouteCreationServices
    {

        /// <summary>
        /// When editing is false the whole trip is cleared first; when true only the selected
        /// journey's geography is cleared, but the aircraft is replaced in both cases.
        /// </summary>
        public static void CreateLandAwayFlight(
            DocumentManagement documentManagement,
            Trip trip,
            DataManager dataManager,
            PenetrationData penetrationData,
            NotamBriefingOptions notamBriefingOptions,
            EarthPosition fromPosition,
            EarthPosition toPosition,
            EarthPosition alternatePosition,
            Aircraft aircraft,
            string route,
            bool editing)
        {
            if (!editing)
                trip.Clear();
            trip.Aircraft = aircraft;
            Journey journey = trip.SelectedJourney;
            // Begun before the clear, so the clear and every leg addition fall inside one bulk
            // change, which is closed in the try block below.
            journey.BeginBulkChanges();
            if (editing)
                journey.ClearGeography();
            else
                journey.Clear();
            journey.Start.Position = fromPosition;
            // An empty route string sends the journey straight to the destination; route must not
            // be null, since its Length is read.
            if (route.Length > 0)
            {
                string errors, warnings;
                int minimumAltitude;
                // The parsed plan supplies its own legs between the two positions; the parse
                // errors and warnings are not used here.
                foreach (RhumbLineLeg leg in FlightPlanImporter.ParseFlightPlan(route, dataManager, fromPosition, toPosition, out minimumAltitude, out errors, out warnings))
                    journey.Legs.Add(leg);
                // The parsed minimum altitude only ever raises the journey level, never lowers it.
                if (minimumAltitude > journey.Level.GetAltitude(0))
                    journey.Level = new VerticalPosition(minimumAltitude);
            }
            else
            {
                if (GreatCircle.CalculateDistance(fromPosition, toPosition) < 0.1)
                {
                    // Origin and destination nearly coincide; insert two turning points so the route has some extent
                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(
                        GreatCircle.CalculatePosition(fromPosition, 315, 10))));
                    journey.Legs.Add(new RhumbLineLeg(new Turningpoint(
                        GreatCircle.CalculatePosition(fromPosition, 45, 10))));
                }
                journey.Legs.Add(new RhumbLineLeg(new Turningpoint(toPosition)));
            }
            if (alternatePosition != EarthPosition.Unknown)
                journey.Alternate = new RhumbLineLeg(new Turningpoint(alternatePosition));
            try
            {
                journey.EndBulkChanges();
            }
            catch (Exception x)
            {
                // The log entry records both positions and the raw route text, then the exception
                // is rethrown unchanged, so NotifyRouteImported is skipped on failure.
                CrashReporter.LogException(x, "Creating New Route " + fromPosition.ToPlainString() + ", " + toPosition.ToPlainString() + ", " + route);
                throw;
            }
            documentManagement.NotifyRouteImported();
        }

        public static void CreateLocalFlight(
            PlanningServices planningServices,
            MapHighlightingService highlightingService,
            EarthPosition fromPosition,
            double flyingWithinRadius)
        {
            planningServices.Trip.Clear();

            planningServices.SetLocalFlight(fromPosition, flyingWithinRadius);
            highlightingService.RequestHighlight(null, new CircleGeometry(fromPosition, flyingWithinRadius));
        }

        // Return value is one of: StartAnchor, Turningpoint or null
        //
        public static object ExtendRoute(
            Journey journey,
            DataManager dataManager,
            EarthPosition position,
            WarningThresholdOptions thresholdOptions,
            bool copyPreviousLeg
            )
        {
            // Each call handles one position: the first call on a journey with no known start only
            // sets the start and returns the start anchor, adding no leg and checking no level.
            if (journey.Start.Position == EarthPosition.Unknown)
            {
                journey.Start.Position = position;
                return journey.Start;
            }
            if (journey.Legs.Count == 0)
            {
                // With a start but no legs, a position equal to the start adds nothing and falls
                // through to return null.
                if (position != journey.Start.Position)
                {
                    journey.BeginBulkChanges();

                    Turningpoint turningpoint = new Turningpoint(position);
                    journey.Legs.Add(new RhumbLineLeg(turningpoint));

                    ApplySensibleCruisingLevels(journey.LastLeg, dataManager, thresholdOptions);

                    journey.EndBulkChanges();

                    return turningpoint;
                }
            }
            else if (position != journey.LastLeg.Finish.Position)
            {
                Turningpoint turningpoint = new Turningpoint(position);

                journey.BeginBulkChanges();

                if (copyPreviousLeg)
                {
                    // journey.LastLeg is read while the new leg is built, before Add runs, so here
                    // it is still the previous leg; after Add it is the new leg, which is the one
                    // passed to ApplySensibleCruisingLevels.
                    journey.Legs.Add(new RhumbLineLeg(turningpoint, journey.LastLeg));
                }
                else
                {
                    journey.Legs.Add(new RhumbLineLeg(turningpoint));
                }

                ApplySensibleCruisingLevels(journey.LastLeg, dataManager, thresholdOptions);

                journey.EndBulkChanges();

                return turningpoint;
            }
            return null;
        }

        /// <summary>
        /// Takes the highest terrain elevation along the leg, passing the horizontal clearance
        /// through, rounds it up to the next hundred and adds the vertical clearance; the level is
        /// only raised, never lowered. Example: a maximum of 1234 gives 1300, plus a clearance of
        /// 1000 gives 2300, so a leg at 1500 is set to 2300 and one at 3000 is left alone.
        /// </summary>
        private static void ApplySensibleCruisingLevels(RhumbLineLeg leg, DataManager dataManager, WarningThresholdOptions thresholdOptions)
        {
            EnrouteElevationEntry[] elevations = PenetrationCalculation.GetMaximumTerrainElevation(dataManager.TerrainElevation, new RhumbLine(leg.Start.Position, leg.Finish.Position), 0,
                thresholdOptions.HorizontalTerrainClearance);
            float maxElevation = 0;
            foreach (EnrouteElevationEntry entry in elevations)
            {
                maxElevation = Math.Max(maxElevation, entry.MaximumElevation);
            }
            float suggestedLevel = ((float)Math.Ceiling(maxElevation / 100) * 100 + thresholdOptions.VerticalTerrainClearance);
            if (leg.EffectiveLevel.GetAltitude(0) < suggestedLevel)
            {
                leg.Level = VerticalPosition.Altitude((int)suggestedLevel);
            }
        }
    }
}
