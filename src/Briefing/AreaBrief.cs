using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Does the search for NOTAM for the area briefing.
    /// </summary>
    static class AreaBrief
    {
        public static NotamBriefing PrepareAreaBrief(NotamAreaBriefParameters parameters)
        {
            // Create the new brief to store in the journey
            NotamBriefing areaBrief = new NotamBriefing(
                new List<NotamBriefingCategory>(), new List<PlanningWarning>());

            // Get the NOTAMs for the area
            List<Notam> notamList = new List<Notam>();
            Dictionary<Notam, string> groupingNameMap = new Dictionary<Notam, string>();

            //collect all notams which apply for the airfield. First go through the waypoints
            bool warnAboutNoAirfield;
            // With legs, the journey's start, finish and alternate aerodromes are used; otherwise
            // only the aerodrome nearest the centre.
            if (parameters.Journey.Legs.Count != 0)
            {
                NarrowRouteBrief.AddAerodromeNotam(notamList,
                    parameters.DataManager.NotamManager,
                    parameters.Journey,
                    parameters.DataManager.WaypointManager,
                    out warnAboutNoAirfield);
            }
            else
            {
                warnAboutNoAirfield = NarrowRouteBrief.AddAerodromeNotam(notamList,
                   parameters.DataManager.NotamManager,
                   parameters.DataManager.WaypointManager,
                   parameters.CentrePosition);
            }

            // An airfield could not be matched to an ICAO identifier.
            if (warnAboutNoAirfield)
            {
                areaBrief.Warnings.Add(new PlanningWarning(
                    Guid.NewGuid(),
                    LanguageStrings.NoticeNOTAMNoAirfield,
                    PelroZoColorTable.YellowPlanningWarningColors));
            }

            //Get the firs overlapping or within our region
            List<IcaoEntity> penetratedfir = GetFirsFromArea(parameters.DataManager.AirspaceManager,
                parameters.CentrePosition, parameters.Radius);

            // Process NOTAM scope:
            // Search for area NOTAMs simply by checking if they intersect with the region's
            // minimum extents box. This is fast and very unlikely to be the cause of unwanted
            // NOTAMs in the final list.
            EarthClippingRegion clippingRegion = new EarthClippingRegion(parameters.CentrePosition);
            // Four compass points at the radius (0, 90, 180, 270 degrees) bound the circle with a
            // box used for a cheap overlap test.
            for (int angle = 0; angle < 360; angle += 90)
            {
                //circle will overlap with the clipping zone
                clippingRegion.AddRangePoint(
                    GreatCircle.CalculatePosition(
                        parameters.CentrePosition,
                        (double)angle,
                        parameters.Radius));
            }

            foreach (Notam n in parameters.DataManager.NotamManager.FilteredNotams)
            {
                // Restrict to aerodrome/area/navaid/water
                switch (n.Scope2)
                {
                    case NotamScope2.Aerodrome:
                    case NotamScope2.Area:
                    case NotamScope2.Navigation:
                    case NotamScope2.Water:
                        {
                            // if it overlaps with union of a circle with a radius of
                            // span (the search radius), otherwise skip it
                            if (!n.Geometry.ClippingRegion.IntersectsWith(clippingRegion)
                                || GreatCircle.CalculateDistance(parameters.CentrePosition,
                                    n.Position) > (parameters.Radius + n.Radius)
                                || !NotamBriefing.NotamBelongsToFir(penetratedfir, n)
                                || notamList.Contains(n))
                            {
                                continue;
                            }

                            // Successful test so far; add to list
                            notamList.Add(n);

                            break;
                        }
                }
            }

            // Sorting must happen before headings are computed, as consecutive NOTAMs with the
            // same heading share a category.
            NotamComparer comparer =
                new NotamComparer(
                    parameters.Journey,
                    parameters.DataManager.WaypointManager.AerodromeManager);

            notamList.Sort(comparer);

            foreach (Notam n in notamList)
            {
                groupingNameMap[n] = comparer.GetNarrowRouteGroupHeadingText(
                    n,
                    comparer.GetPrimaryCategory(n));
            }

            // Add NOTAM into its respective categories
            NotamBriefingCategory currentCategory = null;
            foreach (Notam n in notamList)
            {
                string headingText = groupingNameMap[n];
                // A new category starts whenever the heading changes, so NOTAMs with equal
                // headings that are not adjacent end up in separate categories.
                if (currentCategory == null || currentCategory.Heading != headingText)
                {
                    // Create a new category
                    currentCategory = new NotamBriefingCategory(headingText, new List<Notam>());
                    areaBrief.Categories.Add(currentCategory);
                }

                currentCategory.Notams.Add(n);
            }

            // Added after categories so coverage warnings follow the no-airfield warning.
            areaBrief.PopulateUnsupportedFirWarnings(
                parameters.NotamDownloadManager, penetratedfir);

            areaBrief.PopulateBriefingAgeWarnings(parameters.DataManager.NotamManager,
                parameters.DataManager.AirspaceManager);

            return areaBrief;
        }

        private static IEnumerable<AirspaceEntity> GetFirs(IEnumerable<AirspaceEntity> airspace)
        {
            foreach (AirspaceEntity ae in airspace)
            {
                if (ae.Type == AirspaceType.FlightInformationRegion)
                {
                    yield return ae;
                }
            }
        }

        public static List<IcaoEntity> GetFirsFromArea(IEnumerable<AirspaceEntity> airspaceSupply,
            EarthPosition centre, double radius)
        {
            List<IcaoEntity> entities = new List<IcaoEntity>();

            // GetFirs already filters to FIRs; the type check below repeats that test.
            foreach (AirspaceEntity airspace in
                GetAirspacesFromArea(GetFirs(airspaceSupply), centre, radius))
            {
                // Ignore non FIRs
                if (airspace.Type != AirspaceType.FlightInformationRegion)
                {
                    continue;
                }

                // FIRs whose identifier is not a valid ICAO code are left out and cannot match
                // NOTAMs.
                if (!IcaoEntity.IsValidIdentifier(airspace.Identifier))
                {
                    continue;
                }

                IcaoEntity e = IcaoEntity.GetIcaoEntity(airspace.Identifier);
                entities.Add(e);
            }

            return entities;
        }

        public static IEnumerable<AirspaceEntity> GetAirspacesFromArea(
            IEnumerable<AirspaceEntity> firSupply, EarthPosition centre, double radius)
        {
            // Create the clipping region as the extent of the area
            EarthClippingRegion clippingRegion = new EarthClippingRegion(centre);
            for (int angle = 0; angle < 360; angle += 90)
            {
                clippingRegion.AddRangePoint(
                    GreatCircle.CalculatePosition(centre, (double)angle, radius));
            }

            // Quickly reject airspaces if their clipping region does not
            // intersect with our radius circle
            List<AirspaceEntity> firAirspaces = new List<AirspaceEntity>();

            // Assemble the points for the airspaces
            Dictionary<AirspaceEntity, EarthPosition[]> firPoints =
                new Dictionary<AirspaceEntity, EarthPosition[]>();

            foreach (AirspaceEntity airspace in firSupply)
            {
                // Only include airspaces that overlap with our clipping region
                if (!airspace.Geometry.ClippingRegion.IntersectsWith(clippingRegion))
                {
                    continue;
                }

                // Assemble the points for the airspace and clip it to the
                // clipping region to give the visible portion of its boundary
                EarthPosition[] points = airspace.Geometry.GetPoints();
                if (points == null)
                {
                    continue;
                }

                // Clip this airspace with our clipping region to produce the
                // visible portion of its boundary
                points = GeometryUtilities.SutherlandHodgman(clippingRegion, points);

                // If there were no points then this FIR does not actually
                // overlap with our clipping region, so skip it
                if (points == null || points.Length < 3)
                {
                    continue;
                }

                firAirspaces.Add(airspace);
                firPoints[airspace] = points;
            }

            // Now see if each airspace actually overlaps with the radius circle
            foreach (AirspaceEntity airspace in firAirspaces)
            {
                // If the centre lies inside the FIR, just include it
                EarthPosition[] points = firPoints[airspace];
                // A centre inside the clipped boundary means the FIR covers the area, so no border
                // test is needed.
                if (GeometryUtilities.PointInPolygon(points, centre))
                {
                    yield return airspace;
                    continue;
                }

                // Does any part of the border of the fir fall within the radius circle?

                // To do this, simplify the FIR border to a point spacing of half the radius.
                double pointSpacing = radius / 2;
                points = GeometryUtilities.ReduceLineComplexity(points, pointSpacing, false);

                // If necessary, increase complexity so that no two points are more than half
                // the radius apart
                List<EarthPosition> newPoints = new List<EarthPosition>();

                // p2 starts at the last point so the closing segment from last to first is
                // densified too.
                int p1 = 0;
                int p2 = points.Length - 1;
                while (p1 < points.Length)
                {
                    // There is always this point in the polyline
                    newPoints.Add(points[p2]);

                    // Equal consecutive points are skipped to avoid a heading between identical
                    // positions.
                    if (points[p1] != points[p2])
                    {
                        EarthPosition p = points[p2];
                        // Steps from p2 toward p1 at fixed spacing, adding intermediate points
                        // until the remainder is within spacing.
                        while (GreatCircle.CalculateDistance(p, points[p1]) > pointSpacing)
                        {
                            p = GreatCircle.CalculatePosition(
                                p, GreatCircle.CalculateHeading(p, points[p1]), pointSpacing);
                            newPoints.Add(p);
                        }
                    }

                    // Move to next segment
                    p2 = p1++;
                }

                // Find the first point of the border that is within both the clipping
                // bounds and the radius
                foreach (EarthPosition pos in newPoints)
                {
                    // Only points inside both the box and the true circle count, since the box
                    // reaches beyond the circle at its corners.
                    if (clippingRegion.Contains(pos)
                        && GreatCircle.CalculateDistance(centre, pos) <= radius)
                    {
                        yield return airspace;
                        break;
                    }
                }
            }
        }
    }
}
