/*
 * Keeps the results of an airspace penetration calculation for the selected journey current and
 * publishes them to listeners. Changes to airspace, NOTAMs, terrain availability or warning
 * thresholds, and inserted journey legs, lead to Refresh. Refresh cancels any running calculation,
 * builds route parameters from the candidate airspace and starts the new calculation on a
 * background thread. When a calculation reports back through SignalCalculationComplete, the
 * penetrated FIRs and en-route NOTAMs are derived and per-leg MSA values are written on the UI
 * thread. DataChanged is then raised on the UI thread. Refreshes requested during background data
 * loading are held until loading ends.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Briefing;
using System.Threading;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Implementation of IPenetrationDataSupply which collects and provides
    /// access to the data necessary to perform PenetrationCalculations on the
    /// PelroZo PlanningVR
    /// </summary>
    class PenetrationData : IPenetrationDataSupply
    {
        DataManager dataManager;

        bool enabled = true;

        Trip trip;

        IDataManagerHost synchronize;

        WarningThresholdOptions planningWarningThresholds;

        NotamBriefingOptions notamBriefingOptions;

        /// <summary>
        /// Token of the most recently started calculation; Refresh marks it cancelled before
        /// starting another.
        /// </summary>
        PenetrationCalculationCancellationToken cancellationToken;

        /// <summary>
        /// Guards passingCalculation, which is written on the thread calling Refresh and read on
        /// the calculation thread.
        /// </summary>
        object sync = new object();

        /// <summary>
        /// Set when a change arrives during background loading; several such changes collapse into
        /// a single Refresh once loading ends.
        /// </summary>
        bool refreshPending;

        IList<Notam> enrouteNotams;

        IList<IcaoEntity> penetratedFirs;

        PenetrationCalculationResults results;

        /// <summary>
        /// Calculation handed from Refresh to the thread it starts.
        /// </summary>
        PenetrationCalculation passingCalculation;

        public event EventHandler DataChanged;

        public PenetrationData(DataManager dataManager, Trip trip,
            IDataManagerHost synchronize, WarningThresholdOptions planningWarningThresholds, NotamBriefingOptions notamBriefingOptions)
        {
            this.dataManager = dataManager;
            this.trip = trip;
            this.synchronize = synchronize;
            this.planningWarningThresholds = planningWarningThresholds;
            this.notamBriefingOptions = notamBriefingOptions;

            enrouteNotams = new List<Notam>();
            penetratedFirs = new List<IcaoEntity>();

            // Airspace, NOTAM, terrain-availability and threshold changes all share
            // OnDependentItemChanged.
            dataManager.AirspaceManager.EntitiesChanged += new EventHandler(OnDependentItemChanged);
            dataManager.NotamManager.NotamsChanged += new EventHandler(OnDependentItemChanged);
            dataManager.TerrainElevation.TerrainDataAvailabilityChanged += new EventHandler(OnDependentItemChanged);

            dataManager.BackgroundLoadingStatusChanged += new EventHandler(OnBackgroundLoadingStatusChanged);

            planningWarningThresholds.OptionsChanged += new EventHandler(OnDependentItemChanged);

            trip.SelectedJourneyChanged += new EventHandler<RouteChangeEventArgs>(OnSelectedJourneyChanged);
        }

        void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
        {
            // Runs the deferred refresh only once loading has finished and a change actually asked
            // for it.
            if (!dataManager.IsBackgroundLoading && refreshPending)
            {
                refreshPending = false;
                Refresh();
            }
        }

        void OnDependentItemChanged(object sender, EventArgs e)
        {
            // With no legs there is nothing to recalculate, so the change is ignored rather than
            // deferred.
            if (trip.SelectedJourney.Legs.Count > 0)
            {
                if (dataManager.IsBackgroundLoading)
                {
                    refreshPending = true;
                }
                else
                {
                    Refresh();
                }
            }
        }

        void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            // Only insertions trigger a recalculation; other change types are ignored here.
            if (e.ChangeType == RouteChangeType.Insertion)
            {
                Refresh();
            }
        }

        protected virtual void OnDataChanged(EventArgs e)
        {
            if (DataChanged != null)
            {
                // Handlers run on the UI thread, whichever thread completed the calculation.
                synchronize.RunOnUIThread(delegate() { DataChanged(this, e); });
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (value != enabled)
                {
                    enabled = value;

                    // Re-enabling recalculates at once because Refresh returned early for every
                    // change made while disabled; disabling only stops later refreshes.
                    if (enabled)
                    {
                        Refresh();
                    }
                }
            }
        }

        internal void Refresh()
        {
            if (!Enabled)
            {
                return;
            }

            // Marks the earlier calculation cancelled so its work can stop; a fresh token replaces
            // it below.
            if (cancellationToken != null)
            {
                cancellationToken.Cancelled = true;
            }

            IEnumerable<AirspaceEntity> candidateEntities = GetPlanningCandidateAirspace();

            PlannedRouteParameters routeParameters;

            // A journey with no legs or zero total distance gets default parameters instead of
            // route-based ones.
            if (trip.SelectedJourney.Legs.Count > 0 &&
                trip.SelectedJourney.TotalDistance > 0)
            {
                routeParameters = new PlannedRouteParameters(
                   trip.SelectedJourney, candidateEntities, dataManager);
            }
            else
            {
                routeParameters = new PlannedRouteParameters();
            }

            cancellationToken = new PenetrationCalculationCancellationToken();
            routeParameters.CancellationToken = cancellationToken;

            PenetrationCalculation newCalculation = new PenetrationCalculation(this, routeParameters);

            // Each refresh gets its own background, below-normal-priority thread, so it does not
            // keep the process alive.
            Thread t = new Thread(TriggerAsyncCalculation);

            t.Name = "Planning Virtual Radar";
            t.IsBackground = true;
            t.Priority = ThreadPriority.BelowNormal;

            // Stored under the lock before Start so the new thread finds this calculation.
            lock (sync)
            {
                passingCalculation = newCalculation;
            }

            t.Start();
        }

        /// <summary>
        /// Returns the airspace which is candidates for insersection with the planned trip
        /// </summary>
        /// <returns></returns>
        IEnumerable<AirspaceEntity> GetPlanningCandidateAirspace()
        {
            // As an iterator, this reads the managers only when the sequence is enumerated, not
            // when Refresh calls it; entities come in order: airspace, then NOTAM-mapped entities,
            // then narrow-route NOTAMs.
            foreach (AirspaceEntity entity in dataManager.AirspaceManager)
            {
                yield return entity;
            }

            foreach (AirspaceEntity entity in dataManager.NotamManager.MappedEntities)
            {
                yield return entity;
            }

            // NOTAM hit-test shapes are built using the briefing options' horizontal and vertical
            // proximity.
            foreach (HitTestNotam notam in NarrowRouteBrief.GetNarrowRouteNotamInput(
                dataManager.NotamManager,
                notamBriefingOptions.HorizontalProximity,
                notamBriefingOptions.VerticalProximity))
            {
                yield return notam;
            }
        }

        void TriggerAsyncCalculation()
        {
            PenetrationCalculation calculation = null;

            lock (sync)
            {
                // Takes whichever calculation is stored at the moment this thread runs.
                calculation = passingCalculation;
            }

            if (calculation != null)
            {
                calculation.CalculateAsync();
            }
        }

        /// <summary>
        /// Collects distinct ICAO entities for FIR airspace that was penetrated and has a valid
        /// identifier, in first-seen order; for example two penetrated segments of the same FIR
        /// yield one entry, and an FIR that was not penetrated yields none.
        /// </summary>
        public static List<IcaoEntity> GetPenetratedFirs(IList<PassedGeometryEntity<AirspaceEntity>> penetratedAirspace)
        {
            List<IcaoEntity> penetratedFirs = new List<IcaoEntity>();

            foreach (PassedGeometryEntity<AirspaceEntity> entity in penetratedAirspace)
            {
                if (entity.Penetrated && entity.Airspace.Type == AirspaceType.FlightInformationRegion &&
                    IcaoEntity.IsValidIdentifier(entity.Airspace.Identifier))
                {
                    IcaoEntity fir = IcaoEntity.GetIcaoEntity(entity.Airspace.Identifier);

                    if (!penetratedFirs.Contains(fir))
                    {
                        penetratedFirs.Add(fir);
                    }
                }
            }
            
            return penetratedFirs;
        }

        public void SignalCalculationComplete(PenetrationCalculationResults results)
        {
            // FIRs are derived from the unfiltered results, before NOTAM entries are removed
            // below.
            PenetratedFirs = GetPenetratedFirs(results.GeometryEntityResults);

            List<PassedGeometryEntity<AirspaceEntity>> filteredResults = new List<PassedGeometryEntity<AirspaceEntity>>();
            List<HitTestNotam> extractedNotams = new List<HitTestNotam>();

            // NOTAM entries leave the geometry results; penetrated ones are kept once each for the
            // en-route NOTAM list, unpenetrated ones are dropped.
            foreach (PassedGeometryEntity<AirspaceEntity> result in results.GeometryEntityResults)
            {
                HitTestNotam notam = result.Airspace as HitTestNotam;

                if (notam != null)
                {
                    if (result.Penetrated && !extractedNotams.Contains(notam))
                    {
                        extractedNotams.Add(notam);                      
                    }
                }
                else
                {
                    filteredResults.Add(result);
                }
            }

            results.GeometryEntityResults = filteredResults;

            // Uses the penetratedFirs just assigned, so en-route NOTAMs are limited to FIRs this
            // route crosses.
            EnrouteNotams = NarrowRouteBrief.GetNotamsWithinPenetratedFirs(penetratedFirs, extractedNotams);

            Results = results;

            if (Results.Msa != null)
            {
                // Legs are modified on the UI thread.
                Invoke(delegate()
                {
                    // Msa holds one value per leg plus one extra at each end; for example 3 legs
                    // with an alternate give 4, so Msa must have 6 entries and leg values sit at
                    // indexes 1 to 4; any other length leaves the legs unchanged.
                    int checklen = trip.SelectedJourney.Legs.Count
                        + (trip.SelectedJourney.HasAlternate ? 1 : 0);

                    if (checklen == Results.Msa.Length - 2)
                    {
                        int i = 0;

                        foreach (RhumbLineLeg leg in trip.SelectedJourney.AllLegs)
                        {
                            // Rounds up to the next hundred, e.g. 1234 becomes 1300 and 1300 stays
                            // 1300; the rounded value is also written back into Results.
                            Results.Msa[i + 1] = (float)Math.Ceiling(Results.Msa[i + 1] / 100.0f) * 100.0f;

                            leg.Msa = Results.Msa[i + 1];

                            i++;
                        }
                    }
                });
            }

            OnDataChanged(EventArgs.Empty);
        }

        public PenetrationCalculationResults Results
        {
            get { return results; }
            private set { results = value; }
        }

        public IList<Notam> EnrouteNotams
        {
            get { return enrouteNotams; }
            private set { enrouteNotams = value; }
        }

        public IList<IcaoEntity> PenetratedFirs
        {
            get { return penetratedFirs; }
            private set { penetratedFirs = value; }
        }


        public TerrainElevationProvider TerrainElevation
        {
            get { return dataManager.TerrainElevation; }
        }

        /// <summary>
        /// Lets the calculation run code on the UI thread through the same host used for
        /// DataChanged.
        /// </summary>
        public void Invoke(PelroZoAction method)
        {
            synchronize.RunOnUIThread(method);
        }

        public WarningThresholdOptions ThresholdOptions
        {
            get { return planningWarningThresholds; }
        }
    }
}
