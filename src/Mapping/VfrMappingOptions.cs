using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Properties;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Settings for the map, contains the map options. Also handles culling of entities.
    /// </summary>
    public class VfrMappingOptions : BufferedOptions
    {
        /// <summary>
        /// The airspace, airfield and feature flags start visible. The constructor then turns FIRs
        /// and radio aids off, which overrides their initial values here.
        /// </summary>
        private bool showMatz = true;
        private bool showCtrCta = true;
        private bool showAtz = true;
        private bool showDanger = true;
        private bool showProhibited = true;
        private bool showSporting = true;
        private bool showNotam = true;
        private bool showFir = true;
        private bool showOther = true;
        private bool showTownWaypoints = true;
        private bool showAerodromes = true;
        private bool showObstructions = true;
        private bool showRadioAids = true;
        private bool showInstrumentReportingPoints;
        private bool showVisualReportingPoints = true;
        private bool showUserWaypoints = true;
        private bool showTerrain = true;
        private int minimumObstructionHeight;
        private bool showRoads;
        private bool showRoadNames = true;
        private bool showGeographicalNames = true;
        private bool showRivers = true;
        private bool showRailways;
        private bool showUrbanAreas = true;
        private bool showTrees = true;
        private bool showPoi = true;
        private bool showMef;
        private bool showHelicopterRoutes;
        private bool showVfrRoutes = true;
        /// <summary>
        /// NaN until SetVerticalClippingForPlanning or SetVerticalClippingForNavigation runs. Every
        /// comparison against NaN is false, so nothing is hidden by altitude until then.
        /// </summary>
        private float hideFeaturesAbove = float.NaN;
        private float hideFeaturesBelow = float.NaN;
        private int hidePlanningFeaturesBelow;
        private int hidePlanningFeaturesAbove = 4000;
        private int hideNavigationFeaturesAbove = 1000;
        private int hideNavigationFeaturesBelow = 5000;
        private float navigationAltitude = float.NaN;
        private int maximumPlannedAltitude;
        /// <summary>
        /// Records which of the two Set methods ran last. The margin setters use it to decide
        /// whether a changed margin should be reapplied straight away.
        /// </summary>
        private bool flying;
        private bool showHeliports = true;
        private bool showSeaplaneAirfields = true;
        private bool showMicrolightAirfields = true;
        private bool showGliderAirfields = true;
        private bool showPrivateAirfields = true;
        private double minimumRunwayLength = double.NaN;
        private bool showDisusedAirfields = true;
        private bool showNonIcaoAirfields = true;
        private EntityLabellingOptions entityLabelling;

        /// <summary>
        /// Constructor
        /// </summary>
        public VfrMappingOptions()
        {
            entityLabelling = new EntityLabellingOptions();
            entityLabelling.OptionsChanged += new EventHandler(OnDependentItemChanged);
            // Sets the default planning ceiling by likely country. The field is assigned directly,
            // so no change notification is raised during construction.
            switch (PelroZoOptions.GetLikelyCountryCode())
            {
                case "CH":
                case "AT": hidePlanningFeaturesAbove = 6000; break;
                case "DE":
                case "IT": hidePlanningFeaturesAbove = 5000; break;
                default: hidePlanningFeaturesAbove = 4000; break;
            }

            // These are written to the fields rather than the properties, which overrides the
            // initializers without raising NotifyPropertyChanged.
            showFir = false;
            showRadioAids = false;
        }

        /// <summary>
        /// Gets the user-friendly description of the current declluttering options to inform user
        /// that some features are not being shown
        /// </summary>
        public string FriendlyDeclutteringDescription
        {
            get
            {
                // Before any clipping is set, HideFeaturesBelow is NaN and "NaN > 0" is false, so
                // the text uses the above-only form.
                if (HideFeaturesBelow > 0)
                    return string.Format(LanguageStrings.NoticeAirspaceHidingAboveAndBelow, FormattingOptions.Default.FormatVerticalDistance(HideFeaturesAbove), FormattingOptions.Default.FormatVerticalDistance(HideFeaturesBelow));
                else
                    return string.Format(LanguageStrings.NoticeAirspaceHidingAbove, FormattingOptions.Default.FormatVerticalDistance(HideFeaturesAbove));
            }
        }

        /// <summary>
        /// Handles changes to the labelling options
        /// </summary>
        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // Forwards a labelling change as a change of these options, so listeners only need to
            // watch one object.
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Does this airfield pass the current set of options for the maps
        /// </summary>
        public bool AerodromePassesMappingFilter(Aerodrome airfield)
        {
            // Hide airfield identifier-only
            if (airfield.IcaoEntity == null && !ShowNonIcaoAirfields) return false;

            // Check up against filters
            switch (airfield.TrafficType)
            {
                // Each traffic type is hidden only by its own flag. Types not listed here pass
                // this step.
                case AirfieldPrimaryTrafficType.Heliport: if (!ShowHeliports) return false; break;
                case AirfieldPrimaryTrafficType.Seaplane: if (!ShowSeaplaneAirfields) return false; break;
                case AirfieldPrimaryTrafficType.Microlight: if (!ShowMicrolightAirfields) return false; break;
                case AirfieldPrimaryTrafficType.Disused: if (!ShowDisusedAirfields) return false; break;
                case AirfieldPrimaryTrafficType.Glider: if (!ShowGliderAirfields) return false; break;
            }

            // This check is independent of traffic type, so a private glider site needs both flags
            // on to be shown.
            if (!ShowPrivateAirfields && airfield.Availability == AirfieldAvailability.Private) return false;

            // NaN means no runway filter.
            if (!double.IsNaN(MinimumRunwayLength))
            {
                // Heliports are exempt from the runway filter. An airfield with no known longest
                // runway also passes.
                if (airfield.TrafficType != AirfieldPrimaryTrafficType.Heliport && airfield.LongestRunway != null
                    && airfield.LongestRunway.Length < MinimumRunwayLength)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Show points of interest
        /// </summary>
        public bool ShowPoi
        {
            get { return showPoi; }

            set
            {
                if (value != showPoi)
                {
                    showPoi = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show maximum elevation figures
        /// </summary>
        public bool ShowMef
        {
            get { return showMef; }

            set
            {
                if (value != showMef)
                {
                    showMef = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show airfields which don't have an ICAO identifier
        /// </summary>
        public bool ShowNonIcaoAirfields
        {
            get { return showNonIcaoAirfields; }

            set
            {
                if (value != showNonIcaoAirfields)
                {
                    showNonIcaoAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show glider airfields
        /// </summary>
        public bool ShowGliderAirfields
        {
            get { return showGliderAirfields; }

            set
            {
                if (value != showGliderAirfields)
                {
                    showGliderAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show private airfields
        /// </summary>
        public bool ShowPrivateAirfields
        {
            get { return showPrivateAirfields; }

            set
            {
                if (value != showPrivateAirfields)
                {
                    showPrivateAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The minimum length of the longest runway at an airfield, below which it will not be shown
        /// </summary>
        public double MinimumRunwayLength
        {
            get { return minimumRunwayLength; }

            set
            {
                if (value != minimumRunwayLength)
                {
                    minimumRunwayLength = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show disused airfields
        /// </summary>
        public bool ShowDisusedAirfields
        {
            get { return showDisusedAirfields; }

            set
            {
                if (value != showDisusedAirfields)
                {
                    showDisusedAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show heliports
        /// </summary>
        public bool ShowHeliports
        {
            get { return showHeliports; }
            set
            {
                if (value != showHeliports)
                {
                    showHeliports = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show SeaplaneAirfields
        /// </summary>
        public bool ShowSeaplaneAirfields
        {
            get { return showSeaplaneAirfields; }
            set
            {
                if (value != showSeaplaneAirfields)
                {
                    showSeaplaneAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Show MicrolightAirfields
        /// </summary>
        public bool ShowMicrolightAirfields
        {
            get { return showMicrolightAirfields; }
            set
            {
                if (value != showMicrolightAirfields)
                {
                    showMicrolightAirfields = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Deremines whether a geography entity should be culled (not drawn)
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one scale and not on another</remarks>
        public virtual bool ShouldCullGeography(GeographyEntity entity)
        {
            // Each rule only culls. Returning false means "draw", so a new entity type is drawn
            // unless a rule is added for it.
            if (entity is Road && !showRoads) return true;
            if (entity is Railway && !showRailways) return true;
            if (entity is River && !showRivers) return true;
            // Urban areas can come as their own type or as urban ground cover, and one flag hides
            // both.
            if (!showUrbanAreas && (entity is BuiltUpGeography || (entity is GroundCover && (entity as GroundCover).Type == GroundCoverType.Urban))) return true;
            if (!showTrees && (entity is TreesGeography || (entity is GroundCover && (entity as GroundCover).Type == GroundCoverType.Trees))) return true;
            if (entity is NameLine && !showGeographicalNames) return true;

            return false;
        }

        /// <summary>
        /// Determines whether a positioned aviation entity should be shown or not
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one map and not on another</remarks>
        public virtual bool ShouldCullPositionedEntity(Entity entity)
        {
            // Culling based on the display options flags

            if (entity is Obstruction)
            {
                // Obstructions are hidden by the flag, by the height threshold, or by the lower
                // clipping altitude. With no clipping set, the altitude test is false for NaN.
                var ob = (Obstruction)entity;
                if (!ShowObstructions)
                    return true;
                // Height is compared with MinimumObstructionHeight, which is clamped to 0..1000.
                if (ob.Height < MinimumObstructionHeight)
                    return true;
                // Altitude, not height, is compared with the lower clipping limit.
                if (ob.Altitude < hideFeaturesBelow)
                    return true;
            }

            var town = entity as Town;
            if (town != null)
            {
                if (!ShowTownWaypoints)
                    return true;
            }

            // Culling based on airfield type filtering (using AerodromePassesMappingFilter)

            var aerodrome = entity as Aerodrome;
            if (aerodrome != null)
            {
                if (!ShowAerodromes)
                    return true;
                if (!AerodromePassesMappingFilter(aerodrome))
                    return true;
            }

            if (entity is RadioAid && !ShowRadioAids)
                return true;
            if (entity is InstrumentReportingPoint && !ShowInstrumentReportingPoints)
                return true;
            if (entity is VisualReportingPoint && !ShowVisualReportingPoints)
                return true;
            if (entity is UserWaypoint && !ShowUserWaypoints)
                return true;

            // Tunnel entrances follow the flag of the network they belong to.
            if (entity is TunnelEntrance && !showRailways && ((TunnelEntrance)entity).Type == TunnelEntranceType.Railway)
                return true;
            if (entity is TunnelEntrance && !showRoads && ((TunnelEntrance)entity).Type == TunnelEntranceType.Road)
                return true;
            // Road labels need both roads and road names switched on.
            if (entity is RoadLabel && (!showRoads || !showRoadNames))
                return true;
            if (entity is NamePoint && !showGeographicalNames)
                return true;

            // Mountain passes belong to the terrain layer.
            if (entity is MountainPass && !showTerrain)
                return true;

            if (entity is PointOfInterest && !showPoi) return true;

            if (entity is MaximumElevationFigureEntity && !showMef) return true;
            
            return false;
        }

        /// <summary>
        /// Determines whether a segment group should be shown as an airway or not
        /// </summary>
        public virtual bool ShouldCullAirwaySegment(AirwaySegmentGroupEntity segmentGroup)
        {
            // The altitude is read with a ground elevation of 0. A ground-referenced minimum is
            // therefore treated as if the ground were at sea level.
            VerticalPosition vp = segmentGroup.SegmentGroup.MinimumAltitude;
            if (vp.GetAltitude(0) > hideFeaturesAbove)
                return true;

            // The airway is hidden only when its whole band lies outside the clipping window. Both
            // tests are false while the limits are NaN.
            if (segmentGroup.SegmentGroup.MaximumAltitude.GetAltitude(0) < hideFeaturesBelow)
                return true;
            
            // Drag airways are always hidden here, whatever the flags say.
            if (segmentGroup.SegmentGroup.Type == AirwayType.Drag)
                return true;

            if (segmentGroup.SegmentGroup.Type == AirwayType.HelicopterRoute && !ShowHelicopterRoutes)
                return true;

            if ((segmentGroup.SegmentGroup.Type == AirwayType.VfrRoute || segmentGroup.SegmentGroup.Type == AirwayType.Highway) && !ShowVfrRoutes)
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether an airspace should be shown or not
        /// </summary>
        /// <remarks>Option flags are used to determine which elements should be shown. Note that only one map
        /// can be shown at a time - no items can be shown on one map and not on another</remarks>
        internal virtual bool ShouldCullAirspace(AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
        {
            // Airspace drawing options
            if (airspace.Type == AirspaceType.Fir && !ShowFir) return true;
            // One flag covers both CTR and CTA.
            if (airspace.Type == AirspaceType.Matz && !ShowMatz) return true;
            if (airspace.Type == AirspaceType.Ctr || airspace.Type == AirspaceType.Cta) if (!ShowCtrCta) return true;
            if (airspace.Type == AirspaceType.Atz && !ShowAtz) return true;
            if (airspace.Type == AirspaceType.Danger && !ShowDanger) return true;
            // ShowProhibited hides restricted airspace as well as prohibited airspace.
            if (!ShowProhibited) if (airspace.Type == AirspaceType.Prohibited || airspace.Type == AirspaceType.Restricted) return true;
            if (airspace.Type == AirspaceType.Training && !ShowSporting) return true;
            // GenericNotam follows ShowOther, not ShowNotam.
            if (airspace.Type == AirspaceType.GenericNotam && !ShowOther) return true;
            if (airspace.Type == AirspaceType.Notam && !ShowNotam) return true;


            // Culling based on vertical extent
            VerticalPosition bottom = airspace.VerticalGeometry.Bottom;

            // The bottom is tested with a ground elevation of 0.
            if (bottom.GetAltitude(0) > hideFeaturesAbove)
                return true;

            // A NaN lower limit also enters this branch. Its comparisons are false, but a variable
            // top still triggers the terrain lookup.
            if (hideFeaturesBelow != 0)
            {
                // A ground-referenced top, or one with a valid TopMax, depends on terrain. It is
                // evaluated at the highest terrain under the airspace, so the airspace is hidden
                // only if even its highest top is below the limit.
                if (airspace.VerticalGeometry.Top.Type == VerticalPositionType.ReferenceToGround || airspace.VerticalGeometry.TopMax != VerticalPosition.Invalid)
                {
                    // Variable top
                    if (atec != null)
                    {
                        // With no cache supplied, a variable-top airspace is never hidden by the
                        // lower limit.
                        int elevation = atec.GetMaximumTerrainElevationUnderAirspace(airspace);
                        if (airspace.VerticalGeometry.GetTopAltitude(elevation) < hideFeaturesBelow)
                            return true;
                    }
                }
                else
                {
                    // Fixed top
                    if (airspace.VerticalGeometry.Top.GetAltitude(0) < hideFeaturesBelow)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Label options
        /// </summary>
        public EntityLabellingOptions EntityLabelling
        {
            get { return entityLabelling; }
        }

        /// <summary>
        /// Show or hide the terrain elevation contours
        /// </summary>
        public bool ShowTerrain
        {
            get { return showTerrain; }

            set
            {
                if (value != showTerrain)
                {
                    showTerrain = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether roads are visible or not
        /// </summary>
        public bool ShowRoads
        {
            get { return showRoads; }

            set
            {
                if (value != showRoads)
                {
                    showRoads = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether railways are visible or not
        /// </summary>
        public bool ShowRailways
        {
            get { return showRailways; }

            set
            {
                if (value != showRailways)
                {
                    showRailways = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether geographical names are visible or not (place names and points of interest)
        /// </summary>
        public bool ShowGeographicalNames
        {
            get { return showGeographicalNames; }

            set
            {
                if (value != showGeographicalNames)
                {
                    showGeographicalNames = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether road names are visible
        /// </summary>
        public bool ShowRoadNames
        {
            get { return showRoadNames; }

            set
            {
                if (value != showRoadNames)
                {
                    showRoadNames = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether rivers are visible or not
        /// </summary>
        public bool ShowRivers
        {
            get { return showRivers; }

            set
            {
                if (value != showRivers)
                {
                    showRivers = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether restricted and notified aereas are visible
        /// </summary>
        public bool ShowOther
        {
            get { return showOther; }

            set
            {
                if (value != showOther)
                {
                    showOther = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether IRPS are visible or not
        /// </summary>
        public bool ShowInstrumentReportingPoints
        {
            get { return showInstrumentReportingPoints; }

            set
            {
                if (value != showInstrumentReportingPoints)
                {
                    showInstrumentReportingPoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether VRPS are visible or not
        /// </summary>
        public bool ShowVisualReportingPoints
        {
            get { return showVisualReportingPoints; }

            set
            {
                if (value != showVisualReportingPoints)
                {
                    showVisualReportingPoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether user waypoints are visible or not
        /// </summary>
        public bool ShowUserWaypoints
        {
            get { return showUserWaypoints; }

            set
            {
                if (value != showUserWaypoints)
                {
                    showUserWaypoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether air traffic service FIRs are visible or not
        /// </summary>
        public bool ShowFir
        {
            get { return showFir; }

            set
            {
                if (value != showFir)
                {
                    showFir = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether radio aids are visibile or not
        /// </summary>
        public bool ShowRadioAids
        {
            get { return showRadioAids; }

            set
            {
                if (value != showRadioAids)
                {
                    showRadioAids = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether built up areas are visible or not
        /// </summary>
        public bool ShowUrbanAreas
        {
            get { return showUrbanAreas; }

            set
            {
                if (value != showUrbanAreas)
                {
                    showUrbanAreas = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether trees are visible or not
        /// </summary>
        public bool ShowTrees
        {
            get { return showTrees; }

            set
            {
                if (value != showTrees)
                {
                    showTrees = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether town waypoints are visible or not
        /// </summary>
        public bool ShowTownWaypoints
        {
            get { return showTownWaypoints; }

            set
            {
                if (value != showTownWaypoints)
                {
                    showTownWaypoints = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether aerodromes (airfields) are visible or not
        /// </summary>
        public bool ShowAerodromes
        {
            get { return showAerodromes; }

            set
            {
                if (value != showAerodromes)
                {
                    showAerodromes = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Determines whether obstructions are visible or not
        /// </summary>
        public bool ShowObstructions
        {
            get { return showObstructions; }

            set
            {
                if (value != showObstructions)
                {
                    showObstructions = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether NOTAM are visible or not
        /// </summary>
        public bool ShowNotam
        {
            get { return showNotam; }

            set
            {
                if (value != showNotam)
                {
                    showNotam = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether sporting/recreational airspaces are visible or not
        /// </summary>
        public bool ShowSporting
        {
            get { return showSporting; }

            set
            {
                if (value != showSporting)
                {
                    showSporting = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether prohibited and restricted airspace are visible or not
        /// </summary>
        public bool ShowProhibited
        {
            get { return showProhibited; }

            set
            {
                if (value != showProhibited)
                {
                    showProhibited = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether danger areas are visible or not
        /// </summary>
        public bool ShowDanger
        {
            get { return showDanger; }

            set
            {
                if (value != showDanger)
                {
                    showDanger = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether ATZ airspace are visible or not
        /// </summary>
        public bool ShowAtz
        {
            get { return showAtz; }

            set
            {
                if (value != showAtz)
                {
                    showAtz = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether CTR and CTA airspaces are visible or not
        /// </summary>
        public bool ShowCtrCta
        {
            get { return showCtrCta; }

            set
            {
                if (value != showCtrCta)
                {
                    showCtrCta = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether MATZ airspace are visible or not
        /// </summary>
        public bool ShowMatz
        {
            get { return showMatz; }

            set
            {
                if (value != showMatz)
                {
                    showMatz = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether helicopter routes are visible or not
        /// </summary>
        public bool ShowHelicopterRoutes
        {
            get { return showHelicopterRoutes; }

            set
            {
                if (value != showHelicopterRoutes)
                {
                    showHelicopterRoutes = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether VFR routes are visible or not
        /// </summary>
        public bool ShowVfrRoutes
        {
            get { return showVfrRoutes; }

            set
            {
                if (value != showVfrRoutes)
                {
                    showVfrRoutes = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether airways airspace are visible or not
        /// </summary>
        /// <remarks>Settable so that it appears in options list</remarks>
        public bool ShowAirwaysAirspace
        {
            // Always true, and the setter discards the value. Airways airspace cannot be hidden.
            get { return true; }
            set { }
        }

        /// <summary>
        /// The minimum height of an obstruction to show
        /// </summary>
        public int MinimumObstructionHeight
        {
            get { return minimumObstructionHeight; }
            set
            {
                // Clamped to 0..1000. An out-of-range value is stored as the nearest bound, and a
                // repeat of that bound raises no notification.
                value = Math.Max(value, 0);
                value = Math.Min(value, 1000);
                if (value != minimumObstructionHeight)
                {
                    minimumObstructionHeight = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// NaN until a vertical clipping method has run.
        /// </summary>
        public float HideFeaturesAbove
        {
            get { return hideFeaturesAbove; }
        }

        public float HideFeaturesBelow
        {
            get { return hideFeaturesBelow; }
        }
        

        /// <summary>
        /// Clipping for ground planning. The ceiling is the planned maximum rounded up to 500, plus
        /// 1000, and never below HidePlanningFeaturesAbove. For example, 3200 gives ceil(6.4)×500 +
        /// 1000 = 4500, and with a 4000 setting the result is 4500. The floor is
        /// HidePlanningFeaturesBelow, used as it stands.
        /// </summary>
        public void SetVerticalClippingForPlanning(int maximumPlannedAltitude)
        {
            this.maximumPlannedAltitude = maximumPlannedAltitude;
            // Planning mode: from now on, the planning setters reapply clipping and the navigation
            // margin setters do not.
            flying = false;

            float above = Math.Max((int)Math.Round(Math.Ceiling(maximumPlannedAltitude / 500d) * 500 + 1000), HidePlanningFeaturesAbove);
            float below = HidePlanningFeaturesBelow;

            // Notifies only on a real change, so repeated calls with the same altitude do not
            // cause redraws.
            if (above != hideFeaturesAbove || below != hideFeaturesBelow)
            {
                Console.WriteLine("Clipping: " + below + " to " + above);
                hideFeaturesAbove = above;
                hideFeaturesBelow = below;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Clipping in flight around the current altitude. For 3200 with margins 1000/5000, the
        /// ceiling is max(3500 + 1000, 4000) = 4500. The floor is max(3000 − 5000, 0) = 0, so the
        /// floor never goes below zero and the ceiling never below 4000.
        /// </summary>
        public void SetVerticalClippingForNavigation(float navigationAltitude)
        {
            // The altitude and mode are stored before the NaN check, so a later margin change
            // reapplies with this altitude.
            this.navigationAltitude = navigationAltitude;
            flying = true;
            // A NaN altitude keeps the previous clipping window unchanged.
            if (float.IsNaN(navigationAltitude))
                return;

            float above = Math.Max((int)Math.Round(Math.Ceiling(navigationAltitude / 500d) * 500 + HideNavigationFeaturesAbove), 4000);
            float below = Math.Max((int)Math.Round(Math.Floor(navigationAltitude / 500d) * 500 - HideNavigationFeaturesBelow), 0);

            if (above != hideFeaturesAbove || below != hideFeaturesBelow)
            {
                Console.WriteLine("Clipping: " + below + " to " + above);
                hideFeaturesAbove = above;
                hideFeaturesBelow = below;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The margin above the navigation altitude above which features are hidden
        /// </summary>
        public int HideNavigationFeaturesAbove
        {
            get { return hideNavigationFeaturesAbove; }
            set
            {
                // Clamped to 500..60000. A change is reapplied only in flight. The setter raises
                // no notification itself, so listeners hear of it only if the clipping window
                // moves.
                value = Math.Max(value, 500);
                value = Math.Min(value, 60000);
                if (value != hideNavigationFeaturesAbove)
                {
                    hideNavigationFeaturesAbove = value;
                    if (flying)
                        SetVerticalClippingForNavigation(navigationAltitude);
                }
            }
        }

        /// <summary>
        /// The margin below the navigation altitude below which features are hidden
        /// </summary>
        public int HideNavigationFeaturesBelow
        {
            get { return hideNavigationFeaturesBelow; }
            set
            {
                // Same clamp and reapply rule as HideNavigationFeaturesAbove.
                value = Math.Max(value, 500);
                value = Math.Min(value, 60000);
                if (value != hideNavigationFeaturesBelow)
                {
                    hideNavigationFeaturesBelow = value;
                    if (flying)
                        SetVerticalClippingForNavigation(navigationAltitude);
                }
            }
        }

        /// <summary>
        /// The altitude above which features are hidden
        /// </summary>
        public int HidePlanningFeaturesAbove
        {
            get { return hidePlanningFeaturesAbove; }
            set
            {
                // Clamped to 500..60000. Lowering this pulls the planning floor down with it,
                // which keeps floor ≤ ceiling.
                value = Math.Max(value, 500);
                value = Math.Min(value, 60000);
                if (value != hidePlanningFeaturesAbove)
                {
                    hidePlanningFeaturesAbove = value;
                    hidePlanningFeaturesBelow = Math.Min(hidePlanningFeaturesBelow, hidePlanningFeaturesAbove);
                    // Reapplied only while planning. Notification comes through
                    // SetVerticalClippingForPlanning, and only if the window changes.
                    if (!flying)
                        SetVerticalClippingForPlanning(maximumPlannedAltitude);
                }
            }
        }

        /// <summary>
        /// The altitude below which features are hidden
        /// </summary>
        public int HidePlanningFeaturesBelow
        {
            get { return hidePlanningFeaturesBelow; }
            set
            {
                // Clamped to 0..10000. Raising this pushes the planning ceiling up with it, which
                // keeps floor ≤ ceiling.
                value = Math.Max(value, 0);
                value = Math.Min(value, 10000);
                if (value != hidePlanningFeaturesBelow)
                {
                    hidePlanningFeaturesBelow = value;
                    hidePlanningFeaturesAbove = Math.Max(hidePlanningFeaturesAbove, hidePlanningFeaturesBelow);
                    if (!flying)
                        SetVerticalClippingForPlanning(maximumPlannedAltitude);
                }
            }
        }
    }
}
