using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Generates a NOTAM brief for a journey from the set of enroute and warning NOTAM
    /// matching the narrow route filter settings.
    /// </summary>
    static class NarrowRouteBrief
    {
        /// <summary>
        /// Returns the FIRs that overlap with routeWidth either side of journey.
        /// </summary>
        public static List<AirspaceEntity> GetPenetratedFirs(IEnumerable<AirspaceEntity> firSupply,
            IPenetrationDataSupply dataSupply, double routeWidth, Journey journey)
        {
            // Non-FIRs are removed before the penetration test so only FIRs can be returned.
            List<AirspaceEntity> firList = new List<AirspaceEntity>();
            foreach (AirspaceEntity airspace in firSupply)
            {
                // Ignore non FIRs
                if (airspace.Type != AirspaceType.FlightInformationRegion)
                {
                    continue;
                }

                firList.Add(airspace);
            }

            // Calculate the penetration
            PlannedRouteParameters plannedRouteParameters =
                new PlannedRouteParameters(journey, firList, null);

            PenetrationCalculation penetrationCalculation =
                new PenetrationCalculation(dataSupply, plannedRouteParameters);

            List<PassedGeometryEntity<AirspaceEntity>> penetratedFirSections =
                new List<PassedGeometryEntity<AirspaceEntity>>(
                    penetrationCalculation.TestAirspace2<AirspaceEntity>());

            List<AirspaceEntity> matchedFirList = new List<AirspaceEntity>();

            foreach (PassedGeometryEntity<AirspaceEntity> geometry in penetratedFirSections)
            {
                if (geometry.Penetrated)
                {
                    // A FIR can be penetrated by several route sections; each is listed once.
                    if (!matchedFirList.Contains(geometry.Airspace))
                    {
                        matchedFirList.Add(geometry.Airspace);
                    }
                }
            }

            return matchedFirList;
        }

        /// <summary>
        /// Adds the NOTAM for the start, finish and alternate aerodromes of a journey to a NOTAM list
        /// </summary>
        /// <param name="warnAboutNoAirfield">whether any of these positions is not a known aerodrome</param>
        public static void AddAerodromeNotam(List<Notam> notam, NotamManager notamManager,
            Journey journey, WaypointManager waypointManager, out bool warnAboutNoAirfield)
        {
            // Default to false
            warnAboutNoAirfield = false;

            // Without legs there is no start or finish, so no NOTAMs are added and no warning is
            // raised.
            if (journey.Legs.Count == 0)
            {
                // No legs
                return;
            }

            // Add start, finish and alternate
            if (AddAerodromeNotam(notam, notamManager, waypointManager, journey.Start.Position))
            {
                warnAboutNoAirfield = true;
            }

            if (AddAerodromeNotam(notam, notamManager, waypointManager,
                journey.FinishPosition))
            {
                warnAboutNoAirfield = true;
            }

            // The alternate is optional and only checked when the journey has one.
            if (journey.Alternate != null)
            {
                if (AddAerodromeNotam(notam, notamManager, waypointManager,
                    journey.Alternate.Finish.Position))
                {
                    warnAboutNoAirfield = true;
                }
            }
        }

        /// <summary>
        /// Adds the aerodrome notam to the notam list.
        /// </summary>
        /// <returns>whether to warn that no aerodrome was found at the position</returns>
        public static bool AddAerodromeNotam(List<Notam> notamList,
            NotamManager notamManager, WaypointManager waypointManager,
            EarthPosition aerodromePosition)
        {
            // Starts as a warning; cleared only when an ICAO aerodrome is found or when the
            // position resolves to a known waypoint.
            bool warnAboutNoAirfield = true;

            // Searches within a distance of 1 of the position for an aerodrome.
            Aerodrome ad = waypointManager.AerodromeManager.FindNearest(aerodromePosition, 1);
            if (ad != null)
            {
                // We know the airfield and we can see which NOTAMs apply
                if (ad.IcaoEntity != null)
                {
                    foreach (Notam n in notamManager.FilteredNotams)
                    {
                        if (n.IsAerodrome)
                        {
                            // Single-entry Item A is matched directly; multi-entry lists are
                            // scanned and stop at the first match.
                            if (n.ItemA.Count == 1)
                            {
                                if (n.ItemA[0] == ad.IcaoEntity)
                                {
                                    if (!notamList.Contains(n))
                                    {
                                        notamList.Add(n);
                                    }
                                }
                            }
                            else
                            {
                                foreach (IcaoEntity ie in n.ItemA)
                                {
                                    if (ie == ad.IcaoEntity)
                                    {
                                        if (!notamList.Contains(n))
                                        {
                                            notamList.Add(n);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Matched by ICAO identifier, so the 5 nm proximity search below is skipped.
                    return false;
                }
                else
                {
                    // The airfield does not have an ICAO identifier
                    warnAboutNoAirfield = false;
                }
            }
            else if (waypointManager.ResolveWaypoint(aerodromePosition) != null)
            {
                warnAboutNoAirfield = false; // position resolves to a known waypoint
            }

            // Include any NOTAM within 5 nm of the airfield
            foreach (Notam n in notamManager.FilteredNotams)
            {
                if (!n.IsAerodrome)
                {
                    continue;
                }

                if (GreatCircle.CalculateDistance(aerodromePosition, n.Position) <= 5)
                {
                    if (!notamList.Contains(n))
                    {
                        notamList.Add(n);
                    }
                }
            }

            return warnAboutNoAirfield;
        }

        /// <summary>
        /// Generates the notam input into a format which is able to be hit tested by the journey.
        /// </summary>
        /// <param name="horizontalProximity">this give the horizontal dimensions which the
        /// pilot would be using to search for Notam</param>
        /// <param name="verticalProximity">this give the vertical dimensions which the
        /// pilot would be using to search for Notam</param>
        public static IEnumerable<AirspaceEntity> GetNarrowRouteNotamInput(
            NotamManager notamManager, double horizontalProximity, int verticalProximity)
        {
            // Only aerodrome, area, navigation and water NOTAMs are wrapped; others can never
            // reach the route brief.
            List<AirspaceEntity> hitTestItems =
                new List<AirspaceEntity>(notamManager.FilteredNotams.Count);

            foreach (Notam n in notamManager.FilteredNotams)
            {
                // Only include aerodrome, area, navigation and water
                switch (n.Scope2)
                {
                    case NotamScope2.Aerodrome:
                    case NotamScope2.Area:
                    case NotamScope2.Navigation:
                    case NotamScope2.Water:
                        {
                            // Each NOTAM is widened by the route width and height so the route hit
                            // test finds NOTAMs near the track, not only on it.
                            hitTestItems.Add(
                                new HitTestNotam(n, horizontalProximity, verticalProximity));
                            break;
                        }
                }
            }

            return hitTestItems;
        }

        #region Penetration

        public static NotamBriefing PrepareNarrowRouteBrief(
            NotamNarrowRouteBriefParameters parameters)
        {
            // Create the new brief to store in the journey
            NotamBriefing narrowRouteBrief = new NotamBriefing(
                new List<NotamBriefingCategory>(),
                new List<PlanningWarning>());

            // Get the NOTAMs for the route
            List<Notam> notam = new List<Notam>();

            // Cached results are reused; only when absent are NOTAMs and FIRs recomputed and
            // stored back into parameters.
            if (parameters.EnrouteAndWarningNotams == null)
            {
                List<IcaoEntity> penetratedFirs;
                parameters.EnrouteAndWarningNotams = GetPenetratedEnrouteAndWarningNotams(
                    parameters.DataManager.NotamManager,
                    parameters.Journey,
                    parameters.DataManager.AirspaceManager,
                    parameters.PenetrationDataSupply, parameters.RouteWidth,
                    parameters.RouteHeightHundredsOfFeet,
                    out penetratedFirs);

                // PenetratedFirs is set only on this path, so a caller supplying cached NOTAMs
                // must supply matching FIRs too.
                parameters.PenetratedFirs = penetratedFirs;
            }

            // Aerodrome NOTAMs are added after route NOTAMs; duplicates are skipped in
            // AddAerodromeNotam.
            notam.AddRange(parameters.EnrouteAndWarningNotams);
            bool warnAboutNoAirfield;
            AddAerodromeNotam(notam, parameters.DataManager.NotamManager,
                              parameters.Journey,
                              parameters.DataManager.WaypointManager,
                              out warnAboutNoAirfield);

            if (warnAboutNoAirfield)
            {
                narrowRouteBrief.Warnings.Add(new PlanningWarning(
                    Guid.NewGuid(),
                    LanguageStrings.NoticeNOTAMNoAirfield,
                    PelroZoColorTable.YellowPlanningWarningColors));
            }

            NotamComparer comparer = new NotamComparer(parameters.Journey,
                                                       parameters.DataManager.WaypointManager.
                                                           AerodromeManager);
            //sort the notams into the order we want them in
            notam.Sort(comparer);

            // Do this after the notams are sorted as the grouping name is dependent on the
            // ordering of the NOTAM in the final enumeration

            Dictionary<Notam, string> groupingNameMap = new Dictionary<Notam, string>();

            //compile a grouping name for all the notams in the list
            foreach (Notam n in notam)
            {
                groupingNameMap[n] = comparer.GetNarrowRouteGroupHeadingText(n,
                    comparer.GetPrimaryCategory(n));
            }

            // Add NOTAM into its respective categories
            NotamBriefingCategory currentCategory = null;
            foreach (Notam n in notam)
            {
                string headingText = groupingNameMap[n];
                if (currentCategory == null || currentCategory.Heading != headingText)
                {
                    // Create a new category
                    currentCategory = new NotamBriefingCategory(headingText, new List<Notam>());
                    narrowRouteBrief.Categories.Add(currentCategory);
                }

                currentCategory.Notams.Add(n);
            }

            narrowRouteBrief.PopulateUnsupportedFirWarnings(parameters.NotamDownloadManager,
                parameters.PenetratedFirs);

            narrowRouteBrief.PopulateBriefingAgeWarnings(parameters.DataManager.NotamManager,
                parameters.DataManager.AirspaceManager);
            return narrowRouteBrief;
        }

        /// <returns>Returns the NOTAM for a journey.</returns>
        /// <param name="journey">The journey to brief for.</param>
        private static List<Notam> GetPenetratedEnrouteAndWarningNotams(NotamManager notamManager,
            Journey journey, IEnumerable<AirspaceEntity> firSupply,
            IPenetrationDataSupply dataSupply, double routeWidth, int routeHeightHundredsOfFeet,
            out List<IcaoEntity> penetratedFirs)
        {
            // NOTAMs and FIRs are tested together in one penetration pass, so both lists come from
            // the same route geometry.
            List<AirspaceEntity> notamInput = new List<AirspaceEntity>(
                NarrowRouteBrief.GetNarrowRouteNotamInput(notamManager, routeWidth,
                routeHeightHundredsOfFeet));

            foreach (AirspaceEntity airspace in firSupply)
            {
                // Ignore non FIRs
                if (airspace.Type != AirspaceType.FlightInformationRegion)
                {
                    continue;
                }

                notamInput.Add(airspace);
            }

            // Calculate the penetration
            PlannedRouteParameters plannedRouteParameters =
                new PlannedRouteParameters(journey, notamInput, null);

            PenetrationCalculation penetrationCalculation =
                new PenetrationCalculation(dataSupply, plannedRouteParameters);

            List<PassedGeometryEntity<AirspaceEntity>> penetratedEntities =
                new List<PassedGeometryEntity<AirspaceEntity>>(
                penetrationCalculation.TestAirspace2<AirspaceEntity>());

            penetratedFirs = new List<IcaoEntity>();
            foreach (PassedGeometryEntity<AirspaceEntity> geometry in penetratedEntities)
            {
                if (geometry.Penetrated)
                {
                    // FIRs and wrapped NOTAMs come back mixed; FIRs are picked out by type here,
                    // NOTAMs by cast below.
                    if (geometry.Airspace.Type == AirspaceType.FlightInformationRegion)
                    {
                        // Unlike the area brief, identifiers are not validated before conversion.
                        IcaoEntity n = IcaoEntity.GetIcaoEntity(geometry.Airspace.Identifier);
                        if (!penetratedFirs.Contains(n))
                        {
                            penetratedFirs.Add(n);
                        }
                    }
                }
            }
            List<HitTestNotam> matchedNotamList = new List<HitTestNotam>();

            foreach (PassedGeometryEntity<AirspaceEntity> geometry in penetratedEntities)
            {
                if (geometry.Penetrated)
                {
                    HitTestNotam hitNotam = geometry.Airspace as HitTestNotam;
                    if (hitNotam != null && !matchedNotamList.Contains(hitNotam))
                    {
                        matchedNotamList.Add(hitNotam);
                    }
                }
            }

            return GetNotamsWithinPenetratedFirs(penetratedFirs, matchedNotamList);
        }

        /// <summary>
        /// Discovers which of the penetrate points are within fir's
        /// </summary>
        public static List<Notam>
            GetNotamsWithinPenetratedFirs(IList<IcaoEntity> penetratedFir,
                                          List<HitTestNotam> penetratedNotam)
        {
            List<Notam> notamEntityList = new List<Notam>();
            foreach (HitTestNotam pentratedNotam in penetratedNotam)
            {
                // A NOTAM hit by the route still counts only if it belongs to a FIR the route
                // actually crosses.
                if (NotamBriefing.NotamBelongsToFir(penetratedFir, pentratedNotam.OriginalNotam) &&
                    !notamEntityList.Contains(pentratedNotam.OriginalNotam))
                {
                    notamEntityList.Add(pentratedNotam.OriginalNotam);
                }
            }

            return notamEntityList;
        }
        #endregion
    }
}
