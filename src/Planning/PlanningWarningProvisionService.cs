/*
 * Builds the planning warnings for the trip's selected journey and keeps them current in a
 * PlanningWarningService. The constructor subscribes to several change sources: penetration data,
 * data packages, warning and mapping options, connectivity and the selected journey's fuel and
 * weight results. Each of these calls UpdateWarnings, which runs a series of Analyse methods
 * between BeginChanges and EndChanges. Each Analyse method first removes all warnings carrying its
 * own type GUID and then adds fresh ones, so a refresh replaces warnings rather than piling them
 * up. Clicking a warning applies a fuel fix, asks to raise a leg's level, or highlights airspace
 * on the map.
 */
namespace Garvelix.PelroZo.Planning
{
    using System;
    using System.Collections.Generic;

    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.Mapping;
    using Garvelix.PelroZo;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;
    using Garvelix.PelroZo.Properties;

    /// <summary>
    /// Service that provides warnings to the PlanningWarningService
    /// </summary>
    internal class PlanningWarningProvisionService
    {
        /// <summary>
        /// Initialises a new instance of the PlanningWarningProvisionService class
        /// </summary>
        public PlanningWarningProvisionService(ApplicationEnvironment environment, PenetrationData penetrationData,
            PlanningWarningService warningService, PlanningWarningOptions planningWarningOptions)
        {
            // None of the subscriptions made below is ever removed, so this instance
            // lives as long as the sources it listens to and keeps refreshing warnings for them.
            this.environment = environment;
            this.penetrationData = penetrationData;
            this.warningService = warningService;
            this.planningWarningOptions = planningWarningOptions;
            // Starts empty. It is only cleared here, on RouteCleared, and is read by
            // AnalyseAirspaceWarnings to skip listed airspaces.
            this.dismissedAirspaceWarnings = new List<AirspaceEntity>();
            // New penetration results change what the airspace, NOTAM, MSA and miscellaneous
            // analyses can see, so they trigger a full refresh.
            this.penetrationData.DataChanged += OnDependentItemChanged;
            this.environment.DocumentManagement.RouteCleared += OnRouteCleared;
            this.environment.DataManager.PackagesChanged += OnDependentItemChanged;
            // Toggling any warning option, such as WarnAboutClassD, re-runs the analyses, so the
            // change shows up at once.
            this.planningWarningOptions.OptionsChanged += OnDependentItemChanged;
            this.environment.Options.MappingOptions.OptionsChanged += OnDependentItemChanged;
            // The offline notice is built in AnalyseMiscWarnings, so a connectivity change must
            // trigger a refresh.
            this.environment.ConnectivityQueue.OfflineChanged += OnDependentItemChanged;
            // Journey changes are routed through the SelectedJourney setter, which moves the fuel
            // and weight subscriptions to the new journey.
            this.environment.Trip.SelectedJourneyChanged += OnSelectedJourneyChanged;
            // Assigning the property here attaches the current journey's fuel and weight handlers,
            // because the field starts null and so differs from it. No refresh runs at this point.
            this.SelectedJourney = this.environment.Trip.SelectedJourney;

            // Check for data eligibility expiration
            if (this.environment.Licensing.Licenses.PlanningLicense.DataEligibilityExpiration < DateTime.Now)
            {
                // A fresh Guid.NewGuid() is used as the warning type, so no RemoveWarnings call in
                // this class can match it. Once added, the expiry notice is not cleared by any
                // refresh made here. The expiry date is compared with DateTime.Now, which is local
                // time.
                this.warningService.AddWarning(new PlanningWarning(
                    Guid.NewGuid(),
                    string.Format(
                        LanguageStrings.NoticeSubscriptionExpired,
                        FormattingOptions.Default.FormatDateTime(
                            this.environment.Licensing.Licenses.PlanningLicense.DataEligibilityExpiration, false))));
            }
        }

        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            // The event arguments are ignored; the current journey is read back from the trip
            // instead.
            this.SelectedJourney = this.environment.Trip.SelectedJourney;
        }

        /// <summary>
        /// Tracks which journey's WeightBalanceFuel events this instance is subscribed to. Setting
        /// it does not itself refresh the warnings.
        /// </summary>
        private Journey SelectedJourney
        {
            get
            {
                return this.selectedJourney;
            }

            set
            {
                // Skipping an unchanged value keeps the same handlers from being attached twice,
                // which would make each fuel change refresh the warnings twice.
                if (value != this.selectedJourney)
                {
                    if (this.selectedJourney != null)
                    {
                        // Detaching from the previous journey first stops its later fuel or weight
                        // changes from refreshing warnings that now belong to another journey.
                        this.selectedJourney.WeightBalanceFuel.FuelResultsChanged -= OnDependentItemChanged;
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged -= OnDependentItemChanged;
                    }

                    this.selectedJourney = value;

                    // A null journey leaves no handlers attached.
                    if (this.selectedJourney != null)
                    {
                        this.selectedJourney.WeightBalanceFuel.FuelResultsChanged += OnDependentItemChanged;
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged += OnDependentItemChanged;
                    }
                }
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            this.UpdateWarnings();
        }

        /// <summary>
        /// Only forgets dismissed airspaces and does not refresh. Those airspaces are warned about
        /// again at the next UpdateWarnings.
        /// </summary>
        private void OnRouteCleared(object sender, EventArgs e)
        {
            this.dismissedAirspaceWarnings.Clear();
        }

        private void UpdateWarnings()
        {
            // Batches every removal and addition below into one change set. The finally block
            // makes sure EndChanges runs even if an analysis throws.
            this.warningService.BeginChanges();

            try
            {
                // Fuel analysis does not depend on penetration results, so it always runs first.
                this.AnalyseFuelWarning();

                // With no penetration results, these four analyses are skipped entirely. Their
                // removal calls live inside them, so warnings they produced on an earlier pass
                // stay in place. That includes the takeoff-time, offline and extra-time notices,
                // which are built in AnalyseMiscWarnings.
                if (this.penetrationData.Results != null)
                {
                    this.AnalyseMiscWarnings();
                    this.AnalyseMsaWarnings();
                    this.AnalyseAirspaceWarnings();
                    this.AnalyseNotamWarning();
                }

                // These three do their own checks and run whether or not penetration results
                // exist.
                this.AnalyseWeekendViewWarning();
                this.AnalyseFlightModelDataBrokenWarning();
                this.AnalyseVerticalPerformanceWarning();
            }
            finally
            {
                this.warningService.EndChanges();
            }
        }

        #region Analysis functions

        /// <summary>Analyses the weekend view warning</summary>
        private void AnalyseWeekendViewWarning()
        {
            // The notice is removed and re-added on every refresh, so turning WeekendView off
            // clears it at the next update.
            this.warningService.RemoveWarnings(WeekendViewWarningType);

            if (this.environment.Options.MappingOptions.WeekendView)
            {
                PlanningWarning warning = new PlanningWarning(WeekendViewWarningType,
                    LanguageStrings.NoticeWeekendView, PelroZoColorTable.BluePlanningWarningColors);

                this.warningService.AddWarning(warning);
            }
        }

        private void AnalyseFlightModelDataBrokenWarning()
        {
            this.warningService.RemoveWarnings(FlightModelDataBrokenType);

            // This method is called outside the results guard in UpdateWarnings, so it checks
            // Results itself. A null Model is skipped here; AnalyseVerticalPerformanceWarning
            // reports that case.
            if (this.penetrationData.Results != null && this.environment.Trip.SelectedJourney.Model != null && this.environment.Trip.SelectedJourney.Model.DataBroken)
            {
                PlanningWarning warning = new PlanningWarning(FlightModelDataBrokenType,
                    LanguageStrings.NoticeWindDataNotAvailableWholeJourney,
                    PelroZoColorTable.YellowPlanningWarningColors);

                this.warningService.AddWarning(warning);
            }
        }

        /// <summary>
        /// Analyse miscellaneous warnings
        /// </summary>
        private void AnalyseMiscWarnings()
        {
            // The flight-plan, takeoff-time, offline and extra-time notices all share
            // MiscWarningType, so this one call clears all four before they are re-evaluated.
            warningService.RemoveWarnings(MiscWarningType);

            // Check whether the route passes through dominant airspace of more than one country
            bool mixedCountries = false;
            string warningCountry = null;

            PlannedRouteParameters routeParameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            foreach (PassedGeometryEntity<AirspaceEntity> pa in this.penetrationData.Results.GeometryEntityResults)
            {
                // Only dominant airspaces with a four-character identifier count, and only if they
                // begin before the finish buffer starts (TotalDistance minus
                // FinishBufferDistance).
                if (pa.Airspace.Type == AirspaceType.Dominant &&
                    pa.Airspace.Identifier.Length == 4 &&
                    pa.BeginsDistance < routeParameters.TotalDistance - routeParameters.FinishBufferDistance)
                {
                    // The first two characters are treated as the country code. For example,
                    // "ABCD" followed by "ABXY" shares "AB" and raises nothing, while "ABCD"
                    // followed by "XYZW" sets mixedCountries and stops the loop.
                    string countryCode = pa.Airspace.Identifier.Substring(0, 2);

                    if (warningCountry == null)
                    {
                        warningCountry = countryCode;
                    }
                    else if (warningCountry != countryCode)
                    {
                        mixedCountries = true;
                        break;
                    }
                }
            }

            if (mixedCountries)
            {
                PlanningWarning flightPlanWarning;

                flightPlanWarning = new PlanningWarning(MiscWarningType,
                    LanguageStrings.NoticeFlightPlanMayBeRequired,
                    PelroZoColorTable.BluePlanningWarningColors);

                flightPlanWarning.Click += new EventHandler(OnFlightPlanWarningClick);
                flightPlanWarning.ActionType = WarningActionType.Fix;
                this.warningService.AddWarning(flightPlanWarning);
            }

            // DateTime.MinValue means no takeoff time is set. A set time is compared with
            // DateTime.UtcNow, so a takeoff already in the past raises the notice.
            if (this.environment.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue && this.environment.Trip.SelectedJourney.TakeoffTime < DateTime.UtcNow)
            {
                PlanningWarning warning = new PlanningWarning(MiscWarningType,
                    LanguageStrings.NoticeTakeoffTimePast,
                    PelroZoColorTable.BluePlanningWarningColors);

                this.warningService.AddWarning(warning);
            }

            // Check for offline mode
            if (this.environment.ConnectivityQueue.Offline)
            {
                PlanningWarning warning = new PlanningWarning(MiscWarningType,
                    LanguageStrings.NoticeOfflineModeWarning,
                    PelroZoColorTable.YellowPlanningWarningColors);

                this.warningService.AddWarning(warning);
            }

            // Check for extra time
            if (this.planningWarningOptions.WarnAboutExtraTime)
            {
                // Adds up the extra time at the start of every leg. For example, legs with 5 and
                // 10 minutes give a total of 15 minutes in the notice.
                TimeSpan extraTimeSum = TimeSpan.Zero;

                foreach (RhumbLineLeg leg in this.environment.Trip.SelectedJourney.Legs)
                {
                    extraTimeSum += leg.ExtraTimeAtStart;
                }

                // Only a positive total raises the notice. A zero or negative sum shows nothing.
                if (extraTimeSum.TotalMinutes > 0)
                {
                    string text = string.Format(LanguageStrings.NoticeExtraTime, FormattingOptions.Default.FormatTimeSpan(extraTimeSum));
                    PlanningWarning warning = new PlanningWarning(MiscWarningType,
                        text,
                        PelroZoColorTable.YellowPlanningWarningColors);

                    this.warningService.AddWarning(warning);
                }
            }
        }    

        /// <summary>
        /// Determines whether any journey in the trip other than the specified journey finishes at a point within the specified polygon
        /// </summary>
        private bool DoesAnotherTripReturnTo(Journey selectedJourney, EarthPosition[] polygon)
        {
            foreach (Journey journey in selectedJourney.Trip.Journeys)
            {
                if (journey != selectedJourney)
                {
                    if (journey.FinishPosition != EarthPosition.Unknown)
                    {
                        if (GeometryUtilities.PointInPolygon(polygon, journey.FinishPosition))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void OnGarReturnWarningClick(object sender, System.EventArgs e)
        {
        }

        private void OnGarWarningClick(object sender, System.EventArgs e)
        {
        }

        private void OnFlightPlanWarningClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Analyses fuel warnings
        /// </summary>
        private void AnalyseFuelWarning()
        {
            // The removal comes before the default-aircraft exit, so stale fuel and envelope
            // warnings are cleared even when no real aircraft is chosen.
            this.warningService.RemoveWarnings(FuelWarningType);

            if (this.environment.Trip.Aircraft == Aircraft.Default)
            {
                return;
            }

            // Capacity is checked before planned fuel, so at most one of the two fuel warnings
            // appears. For example, a minimum of 120 against a usable maximum of 100 gives only
            // the capacity warning. A minimum of 80 with a usable maximum of 100 and 60 planned
            // gives the planned-fuel warning.
            if (this.environment.Trip.SelectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel > this.environment.Trip.SelectedJourney.WeightBalanceFuel.GetMaximumUsableFuel())
            {
                // Insufficient fuel capacity
                this.warningService.AddWarning(new PlanningWarning(FuelWarningType, LanguageStrings.NoticeInsufficientFuelCapacity));
            }
            else if (this.environment.Trip.SelectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel > this.environment.Trip.SelectedJourney.WeightBalanceFuel.GetTotalPlannedFuel())
            {
                // Insufficient fuel planned
                PlanningWarning warning;

                warning = new PlanningWarning(FuelWarningType, LanguageStrings.NoticeInsufficientFuelPlanned);

                // The one-click fix is offered only when there is a single fuel loading point to
                // adjust. Otherwise the warning has no click action.
                FuelLoadingPoint fuel = this.environment.Trip.SelectedJourney.WeightBalanceFuel.GetSingleFuelLoadingPoint();

                if (fuel != null)
                {
                    warning.Click += (System.EventHandler)((sender, e) =>
                    {
                        // MinimumFuel is read again when the warning is clicked, not when it is
                        // created, and it is rounded up. For example, 80.2 sets the loading point
                        // to 81.
                        this.environment.Trip.SelectedJourney.WeightBalanceFuel.SetLoadingPointValue(fuel, Math.Ceiling(this.environment.Trip.SelectedJourney.WeightBalanceFuel.FuelResults.MinimumFuel));
                    });

                    warning.ActionType = WarningActionType.Fix;
                }

                this.warningService.AddWarning(warning);
            }

            // Check for envelope warning
            if (this.environment.Trip.SelectedJourney.WeightBalanceFuel.Results.LonEnvelopeValid == false || this.environment.Trip.SelectedJourney.WeightBalanceFuel.Results.LatEnvelopeValid == false)
            {
                // Outside the weight and balance envelope
                this.warningService.AddWarning(new PlanningWarning(FuelWarningType, LanguageStrings.NoticeWeightBalanceEnvelope));
            }
        }

        private void AnalyseVerticalPerformanceWarning()
        {
            this.warningService.RemoveWarnings(VerticalPerformanceType);

            // A journey with no legs never gets this warning. With legs, a null Model means no
            // flight model was produced.
            if (this.environment.Trip.SelectedJourney.Legs.Count > 0 && this.environment.Trip.SelectedJourney.Model == null)
            {
                PlanningWarning warning = new PlanningWarning(VerticalPerformanceType, LanguageStrings.NoticeFlightModelFailed);
                this.warningService.AddWarning(warning);
            }            
        }

        private void AnalyseNotamWarning()
        {
            warningService.RemoveWarnings(NotamWarningType);

            // Each penetrated NOTAM with codes "RT" and "CA" gets its own warning. Unlike airspace
            // warnings, matching entries are not merged.
            foreach (PassedGeometryEntity<AirspaceEntity> pa in this.penetrationData.Results.GeometryEntityResults)
            {
                Notam notam = pa.Airspace as Notam;

                if (pa.Penetrated && notam != null && notam.Code1 == "RT" && notam.Code2 == "CA")
                {
                    string text = LanguageStrings.NoticeFlightPenetratesRAT;

                    PlanningWarning warning = new PlanningWarning(NotamWarningType, text);
                    warning.Click += new EventHandler(this.OnAirspaceWarningClick);
                    // Data holds a single entity here. OnAirspaceWarningClick wraps it in a
                    // one-item list before highlighting.
                    warning.Data = pa.Airspace;
                    warning.ActionText = LanguageStrings.ButtonViewOnMap;
                    warning.ActionType = WarningActionType.CloserLook;

                    this.warningService.AddWarning(warning);
                }
            }
        }

        private void AnalyseMsaWarnings()
        {
            this.warningService.RemoveWarnings(MsaWarningType);

            // When the option is off, existing MSA warnings are still removed above, so switching
            // it off clears them.
            if (this.planningWarningOptions.WarnAboutMsa)
            {
                foreach (RhumbLineLeg leg in this.environment.Trip.SelectedJourney.Legs)
                {
                    // A NaN Msa means the leg has no MSA value, so it cannot be compared.
                    if (!double.IsNaN(leg.Msa))
                    {
                        // The leg's altitude from GetAltitude(0) is compared with its MSA. One
                        // warning is raised for each leg that sits below it.
                        if (leg.EffectiveLevel.GetAltitude(0) < leg.Msa)
                        {
                            string warningText = string.Format(LanguageStrings.NoticeRouteLegBelowMSA, this.environment.DataManager.WaypointManager.GetPositionName(leg.Start.Position), this.environment.DataManager.WaypointManager.GetPositionName(leg.Finish.Position), FormattingOptions.Default.FormatVerticalDistance(leg.Msa));
                            PlanningWarning warning = new PlanningWarning(MsaWarningType, warningText);
                            warning.Click += new System.EventHandler(OnMsaWarningClick);
                            warning.ActionType = WarningActionType.Fix;
                            // OnMsaWarningClick unpacks this array by position: index 0 is the leg
                            // and index 1 is the MSA as a double. The order and types must stay in
                            // step.
                            warning.Data = new object[] { leg, leg.Msa };
                            this.warningService.AddWarning(warning);
                        }
                    }                    
                }
            }
        }

        private void OnMsaWarningClick(object sender, EventArgs e)
        {
            // The casts rely on Data having been set exactly as in AnalyseMsaWarnings.
            object[] parameters = (object[])((PlanningWarning)sender).Data;
            RhumbLineLeg leg = (RhumbLineLeg)parameters[0];
            double altitude = (double)parameters[1];

            string text = string.Format(LanguageStrings.NoticeConfirmRaiseLegLevel, FormattingOptions.Default.FormatVerticalDistance(altitude));

            // The leg's level is changed only if the user confirms.
            UserInterfaceServices.Instance.ShowYesNo(text, () =>
            {
                // The MSA is rounded up to a whole number before being set, so the new level is
                // never below a fractional MSA. For example, 1500.4 becomes 1501.
                leg.SetNewLevel(new VerticalPosition((int)Math.Ceiling(altitude)));
            });
        }

        /// <summary>
        /// Uses a linear search with AreAirspacesSimilar rather than a dictionary lookup. Distinct
        /// entities that describe the same airspace are different keys but must share one warning.
        /// Returns the first similar key, or null.
        /// </summary>
        private AirspaceEntity AlreadyWarnedAboutAirspace(Dictionary<AirspaceEntity, PlanningWarning> warnedAirspace, AirspaceEntity airspace)
        {
            foreach (KeyValuePair<AirspaceEntity, PlanningWarning> pair in warnedAirspace)
            {
                if (this.AreAirspacesSimilar(pair.Key, airspace))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Entities match when type, subtype, name, classification and identifier are all equal,
        /// even if they are different objects.
        /// </summary>
        private bool AreAirspacesSimilar(AirspaceEntity a1, AirspaceEntity a2)
        {
            return a1.Type == a2.Type && a1.SubType == a2.SubType &&
                a1.Name == a2.Name && a1.Classification == a2.Classification &&
                a1.Identifier == a2.Identifier;
        }

        /// <summary>
        /// Analyses airspace warnings
        /// </summary>
        private void AnalyseAirspaceWarnings()
        {
            warningService.RemoveWarnings(AirspaceWarningType);

            // With IFR chart features, no airspace warnings are produced. The removal above still
            // clears any earlier ones.
            if (this.environment.Options.MappingOptions.Features == ChartFeatures.Ifr)
            {
                return;
            }

            Dictionary<AirspaceEntity, PlanningWarning> warnedAirspace = new Dictionary<AirspaceEntity, PlanningWarning>();
            // Works on a copy, so sorting does not reorder the penetration results other analyses
            // read.
            List<PassedGeometryEntity<AirspaceEntity>> sortedGeometry = new List<PassedGeometryEntity<AirspaceEntity>>(this.penetrationData.Results.GeometryEntityResults);

            // Sorting by BeginsDistance means the first warning for a group of similar airspaces
            // comes from the earliest one along the route. Later matches are appended in route
            // order.
            sortedGeometry.Sort((PassedGeometryEntity<AirspaceEntity> s1, PassedGeometryEntity<AirspaceEntity> s2) => s1.BeginsDistance.CompareTo(s2.BeginsDistance));

            PlannedRouteParameters routeParameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            foreach (PassedGeometryEntity<AirspaceEntity> passedAirspace in sortedGeometry)
            {
                // The && chain short-circuits, so Penetrations[0] is only read once Penetrated is
                // true. For example, with a total of 100 and both buffers at 5, an airspace is
                // skipped if it begins after 95, is first entered at or before 5, or ends before
                // 5.
                if (passedAirspace.Penetrated &&
                    this.ShouldWarnAboutAirspace(passedAirspace) &&
                    !this.dismissedAirspaceWarnings.Contains(passedAirspace.Airspace) &&
                    passedAirspace.BeginsDistance <= routeParameters.TotalDistance - routeParameters.FinishBufferDistance && // ignore if airspace starts within the finish buffer
                    passedAirspace.Penetrations[0].EnteredDistance > routeParameters.StartBufferDistance && // ignore if airspace is first entered within the start buffer
                    passedAirspace.EndsDistance >= routeParameters.StartBufferDistance) // ignore if airspace ends within the start buffer
                {
                    // Check whether another warning about the same airspace has been created
                    AirspaceEntity warnedAirspaceKey = this.AlreadyWarnedAboutAirspace(warnedAirspace, passedAirspace.Airspace);

                    if (warnedAirspaceKey != null)
                    {
                        // Add another geometry to the existing warning
                        PlanningWarning existingWarning = warnedAirspace[warnedAirspaceKey];

                        // A warning starts with one entity in Data. On the first merge it becomes
                        // a list, so a click highlights every merged airspace.
                        if (existingWarning.Data is AirspaceEntity)
                        {
                            existingWarning.Data = new List<AirspaceEntity>(new AirspaceEntity[] { (AirspaceEntity)existingWarning.Data });
                        }

                        List<AirspaceEntity> warnedAirspaceList = (List<AirspaceEntity>)existingWarning.Data;
                        warnedAirspaceList.Add(passedAirspace.Airspace);
                    }
                    else
                    {
                        // This is the first penetration onto this airspace
                        string text;

                        // The class is named in the text only for a real classification (not None
                        // or Unclassified) with a non-empty SubType. Otherwise the plain text is
                        // used.
                        if (passedAirspace.Airspace.Classification != AirspaceClassification.None && passedAirspace.Airspace.Classification != AirspaceClassification.Unclassified && passedAirspace.Airspace.SubType.Length > 0)
                        {
                            text = string.Format(LanguageStrings.NoticeFlightPenetratesAirspaceClass, passedAirspace.Airspace.ToString(EntityInformationFormattingType.Name), passedAirspace.Airspace.Classification.ToString());
                        }
                        else
                        {
                            text = string.Format(LanguageStrings.NoticeFlightPenetratesAirspace, passedAirspace.Airspace.ToString(EntityInformationFormattingType.Name));
                        }

                        PlanningWarning warning = new PlanningWarning(AirspaceWarningType, text, this.GetAirspaceWarningSeverity(passedAirspace.Airspace));
                        warning.Click += new EventHandler(this.OnAirspaceWarningClick);

                        warning.ActionType = WarningActionType.CloserLook;
                        warning.Data = passedAirspace.Airspace;
                        warning.ActionText = LanguageStrings.ButtonViewOnMap;

                        this.warningService.AddWarning(warning);
                        // The dictionary key is the entity that first raised the warning. Later
                        // similar entities are found through AlreadyWarnedAboutAirspace.
                        warnedAirspace.Add(passedAirspace.Airspace, warning);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the warning colours. Control airspace is red for class A and yellow for other
        /// classes; danger, match, ATZ and TMZ are yellow; restricted, prohibited and RAT are red;
        /// any other type is blue.
        /// </summary>
        private PelroZoWarningColors GetAirspaceWarningSeverity(AirspaceEntity airspaceEntity)
        {
            switch (airspaceEntity.Type)
            {
                case AirspaceType.Control:
                case AirspaceType.ControlArea:
                    if (airspaceEntity.Classification == AirspaceClassification.A)
                    {
                        return PelroZoColorTable.RedPlanningWarningColors;
                    }
                    else
                    {
                        return PelroZoColorTable.YellowPlanningWarningColors;
                    }

                case AirspaceType.Danger:
                case AirspaceType.Match:
                case AirspaceType.Atz:
                case AirspaceType.Tmz:
                    return PelroZoColorTable.YellowPlanningWarningColors;

                case AirspaceType.Restricted:
                case AirspaceType.Prohibited:
                case AirspaceType.Rat:
                    return PelroZoColorTable.RedPlanningWarningColors;

                default:
                    return PelroZoColorTable.BluePlanningWarningColors;
            }
        }

        /// <summary>
        /// Decides whether a penetrated airspace is worth a warning. Restricted, prohibited, RAT
        /// and control class A always qualify, several other types follow a user option, and any
        /// type not listed returns false.
        /// </summary>
        private bool ShouldWarnAboutAirspace(PassedGeometryEntity<AirspaceEntity> pa)
        {
            switch (pa.Airspace.Type)
            {
                case AirspaceType.Control:
                case AirspaceType.ControlArea:
                    // This is a class-based airspace type
                    if (pa.Airspace.Classification == AirspaceClassification.A)
                    {
                        return true;
                    }
                    else if (pa.Airspace.Classification == AirspaceClassification.B)
                    {
                        return this.planningWarningOptions.WarnAboutClassB;
                    }
                    else if (pa.Airspace.Classification == AirspaceClassification.C)
                    {
                        return this.planningWarningOptions.WarnAboutClassC;
                    }
                    else if (pa.Airspace.Classification == AirspaceClassification.D)
                    {
                        return this.planningWarningOptions.WarnAboutClassD;
                    }
                    else if (pa.Airspace.Classification == AirspaceClassification.E)
                    {
                        return this.planningWarningOptions.WarnAboutClassE;
                    }

                    // Control airspace with a classification other than A to E never raises a
                    // warning.
                    return false;

                case AirspaceType.Match:
                    return this.planningWarningOptions.WarnAboutMatz;

                case AirspaceType.Atz:
                    return this.planningWarningOptions.WarnAboutAtz;

                case AirspaceType.Danger:
                    // Danger areas follow the WarnAboutSporting option.
                    return this.planningWarningOptions.WarnAboutSporting;

                case AirspaceType.Gliding:
                    // Gliding areas follow the WarnAboutTmz option.
                    return this.planningWarningOptions.WarnAboutTmz;

                case AirspaceType.Tmz:
                    // A TMZ-type airspace needs both the IsTransponderMandatoryZone check and the
                    // option to raise a warning.
                    return AirspaceEntity.IsTransponderMandatoryZone(pa.Airspace) && this.planningWarningOptions.WarnAboutTmz;

                case AirspaceType.Restricted:
                case AirspaceType.Prohibited:
                case AirspaceType.Rat:
                    return true;
            }

            return false;
        }

        private bool IsStartOrFinishAirspace(PassedGeometryEntity<AirspaceEntity> passedAirspace)
        {
            PlannedRouteParameters routeParameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            CourseBase firstLeg = routeParameters.Routes[1];
            CourseBase lastLeg = routeParameters.Routes[routeParameters.Routes.Length - 2];

            if (GeometryUtilities.PointInPolygon(passedAirspace.Airspace.Geometry.GetPoints(), firstLeg.Start))
            {
                return true;
            }

            if (GeometryUtilities.PointInPolygon(passedAirspace.Airspace.Geometry.GetPoints(), lastLeg.Finish))
            {
                return true;
            }

            return false;
        }

        private void OnAirspaceWarningClick(object sender, EventArgs e)
        {
            PlanningWarning warning = (PlanningWarning)sender;
            // Data holds either one entity, set when the warning is created, or a list, after
            // merging. Both are turned into a list here.
            List<AirspaceEntity> airspaces = warning.Data as List<AirspaceEntity>;

            if (airspaces == null)
            {
                airspaces = new List<AirspaceEntity>(new AirspaceEntity[] { (AirspaceEntity)warning.Data });
            }

            // An empty list has nothing to highlight.
            if (airspaces.Count == 0)
            {
                return;
            }

            EarthClippingRegion composite = airspaces[0].Geometry.ClippingRegion;

            foreach (AirspaceEntity airspace in airspaces)
            {
                composite.AddRangePoint(new EarthPosition(airspace.Geometry.ClippingRegion.FurthestWest, airspace.Geometry.ClippingRegion.FurthestNorth));
                composite.AddRangePoint(new EarthPosition(airspace.Geometry.ClippingRegion.FurthestEast, airspace.Geometry.ClippingRegion.FurthestSouth));
            }

            {
                // Collects one geometry per airspace. NOTAMs may use their alternate geometry.
                List<Geometry> geometries = new List<Geometry>();

                foreach (AirspaceEntity airspace in airspaces)
                {
                    geometries.Add((Geometry)this.GetAirspaceGeometry(airspace));
                }

                this.environment.HighlightingService.RequestHighlight(null, geometries);
            }
        }

        /// <summary>
        /// For a NOTAM whose representation carries an AlternateGeometry, that geometry is
        /// returned. Every other case falls back to the entity's own geometry.
        /// </summary>
        private TwoDimensionalGeometry GetAirspaceGeometry(AirspaceEntity airspace)
        {
            Notam notam = airspace as Notam;

            if (notam != null)
            {
                NotamAlternateGeometryRepresentation representation = this.environment.DataManager.NotamManager.GetOrCreateRepresentation(notam) as NotamAlternateGeometryRepresentation;

                if (representation != null && representation.AlternateGeometry != null)
                {
                    return representation.AlternateGeometry;
                }
            }

            return (TwoDimensionalGeometry)airspace.Geometry;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Each GUID tags one category of warning, so an Analyse method's RemoveWarnings call
        /// clears only its own category. Two categories must never share a value.
        /// </summary>
        private static Guid FuelWarningType = new Guid("{DB48904F-318C-4bd1-A581-22F0B51D29FB}");
        private static Guid MsaWarningType = new Guid("{E44CDD78-3650-4b03-96FE-924CF56CE5D6}");
        private static Guid AirspaceWarningType = new Guid("{1089A99A-25D2-4294-93AB-814FE9704915}");
        private static Guid NotamWarningType = new Guid("{22094C3A-575C-4cdd-A2DA-52A5DED5247A}");
        private static Guid ChartWarningType = new Guid("{25DEFB1D-E106-49d8-80D1-79FEB2291AF1}");
        private static Guid VerticalPerformanceType = new Guid("{0D417997-E1A6-46d2-BD9E-0E26084B97E6}");
        private static Guid MiscWarningType = new Guid("{E501C249-C4B4-4a1e-A66A-E7045D21711A}");
        private static Guid FlightModelDataBrokenType = new Guid("{929C4A4B-D06C-4b4e-A7B5-9B337A20795C}");
        /// <summary>
        /// Written without braces; Guid parses both forms the same way.
        /// </summary>
        private static Guid WeekendViewWarningType = new Guid("6915ddb7-638d-4382-8abb-e15f891fecc3");
        private ApplicationEnvironment environment;
        private PenetrationData penetrationData;
        private PlanningWarningService warningService;
        private PlanningWarningOptions planningWarningOptions;
        /// <summary>
        /// The journey whose WeightBalanceFuel events are currently subscribed. It changes only
        /// through the SelectedJourney setter.
        /// </summary>
        private Journey selectedJourney;
        /// <summary>
        /// Airspaces listed here are left out by AnalyseAirspaceWarnings. The list is emptied when
        /// the route is cleared.
        /// </summary>
        private List<AirspaceEntity> dismissedAirspaceWarnings;

        #endregion
    }
}
