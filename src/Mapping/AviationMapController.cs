/*
 * Builds the map view for the flight application and connects it to options, GPS state, routes,
 * highlights and terrain events. It acts as the glue between the map control, its renderer, an
 * aircraft follower and a set of overlays. The constructor restores the last scale and centre,
 * creates the renderer and follower, subscribes handlers and adds most overlays at once. The
 * breadcrumb, approach and instruments overlays are added only when a GPS device opens and are
 * removed when it closes. Handlers mostly turn events into follower suspend or resume calls,
 * animated projection changes or map invalidation.
 */
using System; 
using System.Collections.Generic; 
using System.Drawing; 
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation;
using Garvelix.Mapping.Managers;
using System.Drawing.Imaging;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Mapping
{
    internal class AviationMapController
    {
        #region Initialisation

        // Important objects
        private ApplicationEnvironment environment;
        private MapControl mapView;
        private AviationMapRenderer renderer;
        private MapFollower follower;
        /// <summary>
        /// Records whether following was running when a touch began. A pan clears it, so lifting
        /// the finger after panning leaves following suspended.
        /// </summary>
        private bool touchInProgressResetFollow;
        /// <summary>
        /// Owned by this controller; OnGpsDeviceStateChanged switches its annotation type between
        /// weather and none.
        /// </summary>
        private MapOptions mapOptions;

        // Overlays of PelroZo-specific functionality
        private RouteInteractionOverlay routeInteractionOverlay;
        private MapHighlightingOverlay highlightingOverlay;
        private AircraftOverlay aircraftOverlay;
        private WarningsMapOverlay warningsOverlay;
        private BreadcrumbOverlay breadcrumbOverlay;
        private ApproachServicesOverlay approachServicesOverlay;
        private MapInspectionOverlay mapInspectionOverlay;
        private GlideSafeOverlay glideSafeOverlay;
        private InstrumentsOverlay instrumentsOverlay;

        // Construct the map and associated interactions
        public AviationMapController(ApplicationEnvironment environment, frmMain mainScreen)
		{
            this.environment = environment;
            this.mapOptions = new MapOptions();

            // Create map view control and appropriate overlays
            this.mapView = new MapControl(true);
            // The current chart renderer's sea colour becomes the map background;
            // OnChartRendererChanged repeats this whenever the renderer changes.
            SetMapBackgroundColor(ChartRenderer.Current.SeaColor);
            this.mapView.Projection.Scale = environment.Options.LastDisplayOptions.LastMapScale;
            // The saved centre is applied only when it is known; otherwise OnPackagesChanged may
            // pick one once data loads.
            if (environment.Options.LastDisplayOptions.LastMapCentrePosition != Garvelix.Mapping.EarthPosition.Unknown)
            {
                mapView.Projection.CentrePoint = environment.Options.LastDisplayOptions.LastMapCentrePosition;
            }

            // Hook up events
            mapView.Renderer.AfterRender += OnAfterRender;
            mapView.RenderAhead += OnRenderAhead;
            mapView.TouchInProgressChanged += OnTouchInProgressChanged;
            mapView.UserPanned += OnUserPanned;
            mapView.CreateOverlayFonts += OnCreateOverlayFonts;

            // Data
            mapView.MapData = environment.DataManager.MapData;

            // **************************************************
            // Renderer
            // **************************************************
            this.renderer = new AviationMapRenderer(
                mapView.Renderer, 
                environment.DataManager, 
                environment, 
                environment.Options.MappingOptions, 
                environment.Options.NotamMappingOptions);
            renderer.CommonRenderer.TerrainTileEngine.CacheDirectory = StorageServices.Instance.TerrainCachePath;
            // Terrain tile changes, terrain availability changes and rendering option changes all
            // go to OnMapDependentItemChanged, which only invalidates the map.
            renderer.CommonRenderer.TerrainTileEngine.TilesChanged += OnMapDependentItemChanged;

            // **************************************************
            // From PelroZo
            // **************************************************

            // Construct map follower
            follower = new MapFollower(mapView, 
                environment.InFlightServices.NavigationData, 
                environment.InFlightServices.CourseGuard, 
                environment.Options.AircraftDisplayOptions);
            follower.GetFollowBounds += OnGetFollowBounds;
            // Following starts off. OnGpsDeviceStateChanged turns it on when a GPS device opens,
            // and OnAircraftArrowClick can turn it on by hand.
            environment.Options.AircraftDisplayOptions.FollowEnabled = false;

            // We need to subscribe to chart renderer changed events to change base map background color
            ChartRenderer.ChartRendererChanged += OnChartRendererChanged;
            environment.Options.MappingOptions.OptionsChanged += OnMappingOptionsChanged;
            environment.InFlightServices.GpsServices.DeviceStateChanged += OnGpsDeviceStateChanged;

            // Tell PelroZo about this
            environment.InFlightServices.SituationService.SituationChanged += OnSituationChanged;
            environment.DataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnMapDependentItemChanged;

            // Options
            mapOptions.OptionsChanged += OnMapOptionsChanged;

            // Highlighting
            environment.HighlightingService.HighlightRequested += OnHighlightRequested;

            // React to loaded journeys
            environment.DocumentManagement.RouteLoaded += OnRouteLoaded;
            environment.DataManager.PackagesChanged += OnPackagesChanged;

            // OnMapDependentItemChanged
            environment.Options.LastDisplayOptions.RenderingChanged += OnMapDependentItemChanged;
            environment.Options.InstrumentOptions.OptionsChanged += OnInstrumentOptionsChanged;

            // **************************************************
            // PelroZo data overlays
            // **************************************************
            mapView.AddOverlay(environment.FlightLogsOverlay);

            // Overlays
            routeInteractionOverlay = new RouteInteractionOverlay(
                environment.PlanningServices, 
                environment.Trip, 
                environment.DataManager, 
                environment.PlanningServices.PenetrationData, 
                environment.Options.PlanningWarningThresholdOptions, 
                environment.InFlightServices, 
                environment.AtmosphericModelManager.TimeService);
            routeInteractionOverlay.ShowInformation += OnShowInformation;
            mapView.AddOverlay(routeInteractionOverlay);

            highlightingOverlay = new MapHighlightingOverlay(
                environment.HighlightingService, 
                TimeSpan.FromSeconds(10), 
                PelroZoColorTable.NotamCoordinateHighlightBackgroundColor, 
                PelroZoColorTable.NotamCoordinateHighlightForegroundColor);
            mapView.AddOverlay(highlightingOverlay);

            this.aircraftOverlay = new AircraftOverlay(
                environment.InFlightServices.GpsServices, 
                environment.InFlightServices.NavigationData, 
                environment.Options.AircraftDisplayOptions, 
                false, true);
            this.aircraftOverlay.ArrowClick += OnAircraftArrowClick;
            this.aircraftOverlay.SimulatorManipulated += OnSimulatorManipulated;
            // The arrow bounds come from the same handler as the follower's bounds, so both use
            // the area the instruments overlay leaves free.
            this.aircraftOverlay.GetArrowBounds += OnGetFollowBounds;
            this.aircraftOverlay.AircraftClick += OnAircraftClick;
            mapView.AddOverlay(aircraftOverlay);

            this.warningsOverlay = new WarningsMapOverlay(
                environment.InFlightServices.WarningService, 
                environment.Options.MappingOptions);
            mapView.AddOverlay(warningsOverlay);

            // Created here but not added to the map. OnGpsDeviceStateChanged adds and removes this
            // overlay, the approach overlay and the instruments overlay together.
            breadcrumbOverlay = new BreadcrumbOverlay(
                environment.InFlightServices.JourneyLogger, 
                environment.Options.BreadcrumbOptions);

            approachServicesOverlay = new ApproachServicesOverlay(environment.InFlightServices.ExtendedCentrelinePlotter);
            approachServicesOverlay.RunwayTouched += OnRunwayTouched;

            mapInspectionOverlay = new MapInspectionOverlay(environment, mainScreen);
            mapView.AddOverlay(mapInspectionOverlay);

            this.glideSafeOverlay = new GlideSafeOverlay(
                environment.InFlightServices.GlideSafe,
                environment.InFlightServices.NavigationData,
                environment.InFlightServices.SituationService);
            mapView.AddOverlay(glideSafeOverlay);

            // Assigned last. Until then, OnGetFollowBounds leaves the follow bounds unchanged
            // because of its null check.
            this.instrumentsOverlay = new InstrumentsOverlay(environment, mapView);
		}

        #endregion

        #region Overlay Event Handlers

        /// <summary>
        /// Supplies a render-ahead projection three times the visible width and height, anchored at
        /// the origin, with a PixelSize of the same size. Nothing is rendered ahead while a
        /// GPS is open.
        /// </summary>
        private void OnRenderAhead(object sender, MapRenderAheadEventArgs e)
        {
            // 3 x the size of the region being rendered
            if (environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                return;
            }

            MercatorProjection aheadProjection = this.mapView.Projection.Clone();

            aheadProjection.ClientBounds = new RectangleF(
                0,
                0,
                aheadProjection.ClientBounds.Width * 3,
                aheadProjection.ClientBounds.Height * 3);
            // Ceiling keeps fractional sizes from losing a pixel: a 400.5 px wide view is tripled
            // to 1201.5 and gives a PixelSize width of 1202.
            e.PixelSize = new Size(
                (int)Math.Ceiling(aheadProjection.ClientBounds.Width),
                (int)Math.Ceiling(aheadProjection.ClientBounds.Height));

            e.AheadProjection = aheadProjection;
        }

        private void OnCreateOverlayFonts(object sender, MapFontsEventArgs e)
        {
            // Fonts are rebuilt from the user's text size multiplier each time the map asks for
            // them.
            float multiplier = environment.Options.MappingOptions.TextSizeMultiplier;
            e.MapFonts = new MapFonts(multiplier);
        }

        private void OnShowInformation(object sender, Garvelix.PelroZo.Planning.EarthPositionEventArgs e)
        {
        }

        private void OnInstrumentOptionsChanged(object sender, EventArgs e)
        {
            this.follower.ResumeFollowing();
        }

        /// <summary>
        /// Acts only while no centre has ever been saved. It picks a random aerodrome from the
        /// loaded data, saves its position as the last centre and centres the map there. With no
        /// aerodromes nothing changes, and once a centre is saved, later package changes return at
        /// once.
        /// </summary>
        private void OnPackagesChanged(object sender, EventArgs e)
        {
            if (environment.Options.LastDisplayOptions.LastMapCentrePosition != EarthPosition.Unknown)
                return;

            Random random = new Random();
            AerodromeManager aerodromeManager = this.environment.DataManager.WaypointManager.AerodromeManager;
            if (aerodromeManager.Count > 0)
                {
                    Aerodrome[] aerodromes = aerodromeManager.ToArray();
                    Aerodrome aerodrome = aerodromes[random.Next(aerodromes.Length)];
                    environment.Options.LastDisplayOptions.LastMapCentrePosition = aerodrome.Position;
                    mapView.Projection.CentrePoint = environment.Options.LastDisplayOptions.LastMapCentrePosition;
                }
        }

        private void OnRouteLoaded(object sender, EventArgs e)
        {
            // Leaves the view alone while the map is following a live GPS position.
            if (environment.InFlightServices.GpsServices.IsDeviceOpen 
                && this.follower.IsFollowingEnabledAndRunning)
                return;
                
            // Animates to the journey start over 1000, the same one-second duration used in
            // ZoomToRoute, when the journey has at least one leg or a known start.
            if (environment.Trip.SelectedJourney.Legs.Count > 0 ||
                environment.Trip.SelectedJourney.Start.Position != EarthPosition.Unknown)
            {
                mapView.AnimateTo(environment.Trip.SelectedJourney.Start.Position, 1000);
            }
        }

        private void OnSimulatorManipulated(object sender, System.EventArgs e)
        {
            // Following is suspended at once. Resumption is queued as an operation on the
            // environment, so it happens only when that queued operation runs, not inside this
            // handler.
            this.follower.SuspendFollowing();
            environment.EnqueueOperation(
                new PelroZoAction(
                    delegate
                    {
                        this.follower.ResumeFollowing();
                    }), false);
            environment.InFlightServices.WarningService.OnSimulatorManipulated();
        }

        /// <summary>
        /// A pan during a touch clears the resume flag, so OnTouchInProgressChanged will not resume
        /// following when the touch ends.
        /// </summary>
        private void OnUserPanned(object sender, System.EventArgs e)
        {
            this.touchInProgressResetFollow = false;
        }

        private void OnTouchInProgressChanged(object sender, EventArgs e)
        {
            // At touch start, the handler records whether following was running, then suspends it
            // and tells the renderer. At touch end, it resumes only if following was running and
            // no pan has cleared the flag since.
            if (mapView.TouchInProgress)
            {
                this.touchInProgressResetFollow = follower.IsFollowingEnabledAndRunning;
                this.follower.SuspendFollowing();
                this.renderer.OnUserStartedTouching();
            }
            else if (this.touchInProgressResetFollow)
            {
                this.follower.ResumeFollowing();
            }
        }
        
        private void OnGetFollowBounds(object sender, GetFollowBoundsEventArgs e)
        {
            Rectangle bounds = e.ControlBounds;
            // FollowBounds is replaced only once the instruments overlay exists; that overlay
            // works out the follow area from the control bounds.
            if (instrumentsOverlay != null)
                e.FollowBounds = this.instrumentsOverlay.GetFollowBounds(e.ControlBounds);
        }

        /// <summary>
        /// Two kinds of highlight move the map. A list of aerodromes is framed at a clamped scale.
        /// Highlight geometries are framed, using the scale rules below, only when the event asks
        /// to zoom and scroll. Both keep the current rotation and animate over 1000.
        /// </summary>
        private void OnHighlightRequested(object sender, HighlightRequestedEventArgs e)
        {
            SizeF displaySize = new SizeF(MapView.Bounds.Width, MapView.Bounds.Height);

            // Is this an aerodrome highlight?
            List<Aerodrome> aerodromes = e.HighlightObject as List<Aerodrome>;
            if (aerodromes != null)
            {
                // Construct region
                EarthClippingRegion startRegion = new EarthClippingRegion(aerodromes[0].Position);
                for (int i = 1; i < aerodromes.Count; i++)
                {
                    startRegion.AddRangePoint(aerodromes[i].Position);
                }
                MercatorProjection projection = MercatorProjection.CreateProjectionFor(
                    startRegion, 0, displaySize, ScaledRendering.DotsPerInch);

                // Clamps the fitted scale into the range 3,000,000 to 10,000,000. For example,
                // 1,200,000 becomes 3,000,000, 25,000,000 becomes 10,000,000, and values in
                // between are kept.
                projection.Scale = Math.Max(Math.Min(projection.Scale, 10000000), 3000000);
                // The target projection covers the whole view rectangle and keeps the current
                // rotation.
                projection.ClientBounds = new RectangleF(0, 0, displaySize.Width, displaySize.Height);
                projection.Rotation = this.MapView.Projection.Rotation;

                this.MapView.AnimateTo(projection, 1000);
                return;
            }
            else if (e.HighlightGeometries != null && e.ZoomAndScrollMap)
            {
                List<Geometry> highlightObjects = new List<Geometry>(e.HighlightGeometries);

                if (highlightObjects.Count == 0)
                    return;

                EarthClippingRegion startRegion = new EarthClippingRegion(highlightObjects[0].GetPosition());
                // Area geometries merge their clipping region into the start region, and point
                // geometries extend it by their position. Any other geometry type is ignored.
                for (int i = 0; i < highlightObjects.Count; i++)
                {
                    TwoDimensionalGeometry twoD = highlightObjects[i] as TwoDimensionalGeometry;
                    PositionGeometry oneD = highlightObjects[i] as PositionGeometry;
                    if (twoD != null)
                    {
                        startRegion.Union(twoD.ClippingRegion);
                    }
                    else if (oneD != null)
                    {
                        startRegion.AddRangePoint(oneD.Position);
                    }
                }

                MercatorProjection projection = MercatorProjection.CreateProjectionFor(
                    startRegion, 5, displaySize, ScaledRendering.DotsPerInch);
                // Limits how far a small fitted region zooms in. When the fitted scale value is
                // 500,000 or less: a view at 500,000 or beyond stops at 500,000; a view at 250,000
                // or beyond keeps its current scale, as does a single-longitude region whose
                // north-west corner is already visible; otherwise 250,000 is used. For example, a
                // fitted 100,000 with the view at 300,000 keeps 300,000.
                if (projection.Scale <= 500000)
                {
                    if (this.MapView.Projection.Scale >= 500000)
                    {
                        projection.Scale = 500000;
                    }
                    else if (this.MapView.Projection.Scale >= 250000 || 
                        startRegion.FurthestWest == startRegion.FurthestEast && 
                        this.MapView.Projection.ClippingRegion.Contains(new EarthPosition(
                        startRegion.FurthestWest, startRegion.FurthestNorth)))
                    {
                        projection.Scale = this.MapView.Projection.Scale;
                    }
                    else
                    {
                        projection.Scale = 250000;
                    }
                }
                projection.ClientBounds = new RectangleF(0, 0, 
                    this.MapView.Bounds.Width, this.MapView.Bounds.Height);
                projection.Rotation = this.MapView.Projection.Rotation;

                this.MapView.AnimateTo(projection, 1000);
            }

            // The aerodrome branch returns before reaching this line. So only geometry highlights
            // suspend following, and they do so during a GPS session even when the map was not
            // zoomed.
            if ((e.HighlightGeometries != null) && environment.InFlightServices.GpsServices.IsDeviceOpen)
                this.follower.SuspendFollowing();
        }

        private void OnMapOptionsChanged(object sender, EventArgs e)
        {
        }

        private void OnSituationChanged(object sender, EventArgs e)
        {
        }

        private void OnGpsDeviceStateChanged(object sender, EventArgs e)
        {
            // While a GPS device is open, the map cannot be rotated by hand and following is
            // enabled; closing the device reverses both.
            this.MapView.AllowUserRotate = !environment.InFlightServices.GpsServices.IsDeviceOpen;
            environment.Options.AircraftDisplayOptions.FollowEnabled = 
                environment.InFlightServices.GpsServices.IsDeviceOpen;

            if (environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                // GPS-only overlays are added here and removed in the else branch. Annotation is
                // none while the GPS is open and weather otherwise.
                MapView.AddOverlay(breadcrumbOverlay);
                MapView.AddOverlay(approachServicesOverlay);
                MapView.AddOverlay(instrumentsOverlay);
                mapOptions.MapAnnotation = MapAnnotationType.None;

                // Dynamic terrain is requested only when terrain-safe mapping is on, and closing
                // the GPS always sets it to false.
                if (environment.Options.MappingOptions.TerrainSafe)
                    DynamicTerrain = true;
            }
            else
            {
                MapView.RemoveOverlay(breadcrumbOverlay);
                MapView.RemoveOverlay(approachServicesOverlay);
                MapView.RemoveOverlay(instrumentsOverlay);
                mapOptions.MapAnnotation = MapAnnotationType.Weather;
                DynamicTerrain = false;
            }
        }

        private void OnAircraftClick(object sender, EventArgs e)
        {
            this.environment.Interface.PositionReport();
        }

        private void OnAircraftArrowClick(object sender, EventArgs e)
        {
            // The first click turns following on. Later clicks, with following already enabled,
            // resume it after a touch, highlight or simulator change suspended it.
            if (this.environment.Options.AircraftDisplayOptions.FollowEnabled)
            {
                this.follower.ResumeFollowing();
            }
            else
            {
                this.environment.Options.AircraftDisplayOptions.FollowEnabled = true;
            }
        }

        private void OnRunwayTouched(object sender, RunwayEventArgs e)
        {
            ApproachServices approachServices = this.environment.InFlightServices.ExtendedCentrelinePlotter;
            // Touching the runway of the current explicit approach clears that approach. Touching
            // any other runway selects an explicit approach to it, so repeated touches on one
            // runway toggle the approach.
            if (approachServices.IsExplicitApproach && approachServices.SelectedApproach.Runway == e.Runway)
            {
                approachServices.ClearExplicitApproach();
            }
            else
            {
                approachServices.SelectExplicitApproach(new Aviation.RunwayApproach(
                    e.Runway.Runway.Airfield, e.Runway));
            }
        }

        private void OnMapDependentItemChanged(object sender, EventArgs e)
        {
            this.mapView.InvalidateMap();
        }

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            // Hiding terrain clears the terrain tile cache. Dynamic terrain then follows the same
            // GPS-open and terrain-safe rule as OnGpsDeviceStateChanged, and the map is redrawn.
            if (!environment.Options.MappingOptions.CurrentMappingOptions.ShowTerrain)
                this.renderer.CommonRenderer.TerrainTileEngine.ClearCache();

            if (environment.InFlightServices.GpsServices.IsDeviceOpen && environment.Options.MappingOptions.TerrainSafe)
                DynamicTerrain = true;
            else
                DynamicTerrain = false;
            this.mapView.InvalidateMap();
        }

        private void OnChartRendererChanged(object sender, EventArgs e)
        {
            SetMapBackgroundColor(ChartRenderer.Current.SeaColor);
        }

        private void SetMapBackgroundColor(Color color)
        {
            this.mapView.BackColor = ChartRenderer.Current.SeaColor;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Whether or not to use dynamic tiled terrain
        /// </summary>
        private bool DynamicTerrain
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        /// <summary>
        /// Gets the options of this control
        /// </summary>
        public MapOptions MapOptions
        {
            get
            {
                return this.mapOptions;
            }
        }

        /// <summary>
        /// Gets the object responsible for following the aircraft
        /// </summary>
        public MapFollower MapFollower
        {
            get
            {
                return this.follower;
            }
        }

        /// <summary>
        /// Gets the map view object managed by this controller
        /// </summary>
        public MapControl MapView
        {
            get
            {
                return this.mapView;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Zoom the map projection to fit the selected route
        /// </summary>
        public void ZoomToRoute()
        {
            Journey currentJourney = environment.Trip.SelectedJourney;
            if (currentJourney.Legs.Count == 0)
            {
                return;
            }
            // Determine the region that we need to display
            EarthClippingRegion clipRegion = new EarthClippingRegion(currentJourney.Start.Position);
            // The region starts at the journey start and grows by each leg's finish, so it covers
            // every turning point in AllLegs.
            foreach (RhumbLineLeg leg in currentJourney.AllLegs)
            {
                clipRegion.AddRangePoint(leg.Finish.Position);
            }

            // Determine the projection attributes that must be used
            MercatorProjection projection = MercatorProjection.CreateProjectionFor(
                clipRegion,
                5,
                new SizeF(MapView.ClientRectangle.Width, MapView.ClientRectangle.Height),
                Garvelix.PelroZo.Drawing.ScaledRendering.DotsPerInch);

            // Apply the changes to the framework (animated over 1 sec)
            MapView.AnimateTo(projection, 1000);
        }
        #endregion

        #region AfterRender handler
        private void OnAfterRender(object sender, AfterRenderEventArgs e)
        {
            // Render-ahead jobs cover the three-times-larger area built in OnRenderAhead. Skipping
            // them means the geography loader is told only about the projection actually on
            // screen.
            if((e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
                return;

            environment.SelectiveGeographyLoader.AdviseMapClippingRegion(e.Projection.ClippingRegion,
                e.Projection.PixelsPerMile, e.Projection.Scale);
        }
        #endregion
    }
}
