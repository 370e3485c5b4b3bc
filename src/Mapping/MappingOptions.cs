/*
 * Holds the map's display settings and raises change notifications for them. The first instance in
 * a process picks a default chart style from the current region. Every instance builds its own VFR
 * and IFR option sets and forwards a change from either set only when that set matches the active
 * Features. Culling questions first apply the weekend and terrain-safe rules here, then defer to
 * whichever option set is current. Setting ChartStyle4 replaces the shared ChartRenderer.Current
 * instead of raising a property change.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System;
    using System.Globalization;
	using System.Xml.Serialization;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.PelroZo.Mapping;

	#region MappingOptions Class
	/// <summary>
	/// Settings for PelroZo's mapping subsystem, such as drawing styles.
	/// </summary>
    public class MappingOptions : BufferedOptions
	{
		/// <summary>
		/// The flag is static, so only the first MappingOptions created in the process runs the
		/// region check; later instances skip it and start with PelroZo2 from the field
		/// initializer.
		/// </summary>
		private static bool performedInitialChartSetup;
		
		// Options
		private ChartStyle chartStyle = ChartStyle.PelroZo2;
		private ChartFeatures features;
		private int textSizePercentage = 100;

        private VfrMappingOptions vfrMappingOptions;
        private IfrMappingOptions ifrMappingOptions;
		private int waypointSizePercentage = 100;

        private AirspaceTerrainElevationCache atec;
		private bool weekendView;
		private bool terrainSafe;
		
		public MappingOptions()
		{
			if (!performedInitialChartSetup)
			{
                performedInitialChartSetup = true;
                string country = GetCurrentCountry();
                // In these regions the default chart style becomes PelroZo3; all others keep
                // PelroZo2.
                switch (country)
                {
                    case "DE":
                    case "CH":
                    case "AT":
                    case "LI":
                        // Assigning through the property also installs a PelroZo3 renderer as
                        // ChartRenderer.Current; in other regions the constructor leaves the
                        // renderer unchanged.
                        ChartStyle4 = ChartStyle.PelroZo3;
                        break;
                }
            }
            vfrMappingOptions = new VfrMappingOptions();
			vfrMappingOptions.OptionsChanged += new EventHandler(OnVfrMappingOptionsChanged);
            ifrMappingOptions = new IfrMappingOptions();
            ifrMappingOptions.OptionsChanged += new EventHandler(OnIfrMappingOptionsChanged);
            // This runs after both option sets exist because it passes the limit to both; each
            // starts with planning clipping at altitude 0.
            SetVerticalClippingForPlanning(0);
        }

        public static string GetCurrentCountry()
        {
            try
            {
                // An exception while reading the region is swallowed, and the method returns "GB"
                // in that case as well as when CurrentRegion is null.
                if (RegionInfo.CurrentRegion != null)
                {
                    return RegionInfo.CurrentRegion.TwoLetterISORegionName;
                }
            }
            catch
            {
            }
            return "GB";
        }

		#region Chart Appearance

		public ChartStyle ChartStyle4
		{
			get { return this.chartStyle; }
			set
			{
				if (value != this.chartStyle)
				{
					this.chartStyle = value;
					// The renderer is rebuilt only on a real change. It is stored in
					// ChartRenderer.Current rather than on this instance, so every drawing that
					// reads it is affected.
					ChartRenderer.Current = CreateChartRenderer(this.chartStyle);
				}
			}
		}

		public ChartFeatures Features
		{
			get { return this.features; }
			set
			{
				if (value != this.features)
				{
					this.features = value;
					this.NotifyPropertyChanged();
				}
			}
		}

        public float WaypointSizeMultiplier
        {
            // A setting of 150 percent gives a multiplier of 1.5.
            get { return WaypointSizePercentage / 100.0f; }
        }

        public int WaypointSizePercentage
		{
			get { return this.waypointSizePercentage; }
			set
			{
				// The value is clamped to 50..200 before the comparison, so 300 is stored as 200,
				// and setting 300 again when 200 is already stored raises no notification.
				value = Math.Max(value, 50);
				value = Math.Min(value, 200);
				if (value != this.waypointSizePercentage)
				{
					this.waypointSizePercentage = value;
					this.NotifyPropertyChanged();
				}
			}
		}

        public float TextSizeMultiplier
        {
            get { return this.TextSizePercentage / 100.0f; }
        }

        public int TextSizePercentage
		{
			get { return this.textSizePercentage; }
			set
			{
				// The same 50..200 clamp applies here, so 20 is stored as 50.
				value = Math.Max(value, 50);
				value = Math.Min(value, 200);
				if (value != this.textSizePercentage)
				{
					this.textSizePercentage = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		public bool TerrainSafe
		{
			get { return this.terrainSafe; }
			set
			{
				if (value != this.terrainSafe)
				{
					this.terrainSafe = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		#endregion

		#region Miscellaneous

		[DoNotSerialize]
		public bool WeekendView
		{
			get { return this.weekendView; }
			set
			{
				if (value != this.weekendView)
				{
					this.weekendView = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		#endregion

		#region Accessors for Services

		public VfrMappingOptions Vfr
		{
			get { return this.vfrMappingOptions; }
		}

        public IfrMappingOptions Ifr
		{
            get { return this.ifrMappingOptions; }
		}

        public VfrMappingOptions CurrentMappingOptions
        {
            // Any Features value other than Vfr selects the IFR options.
            get { return this.Features != ChartFeatures.Vfr ? (VfrMappingOptions)this.ifrMappingOptions : this.vfrMappingOptions; }
        }

		#endregion

		#region Initialization

        internal static ChartRenderer CreateChartRenderer(ChartStyle chartStyle)
        {
            // Unknown styles fall back to the PelroZo2 renderer, the same as the PelroZo2 case.
            switch (chartStyle)
            {
                case ChartStyle.PelroZo:
                    return new PelroZo1ChartRenderer();

                case ChartStyle.UKCaa:
                    return new UkCaaChartRenderer();

                case ChartStyle.FrenchSia:
                    return new FrenchChartRenderer();

                case ChartStyle.GermanDfs:
                    return new GermanDfsChartRenderer();

                case ChartStyle.PelroZo2:
                    return new PelroZo2ChartRenderer();

                case ChartStyle.Italian:
                    return new ItalianChartRenderer();

                case ChartStyle.PelroZo3:
                    return new PelroZo3ChartRenderer();

                case ChartStyle.PelroZoHighContrast:
                    return new HighContrastChartRenderer();
                default:
                    return new PelroZo2ChartRenderer();
            }
        }

        /// <summary>
        /// Both option sets get the same limit, so changing Features later keeps the vertical
        /// clipping the same.
        /// </summary>
        public void SetVerticalClippingForPlanning(int maximumAltitude)
        {
            this.vfrMappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
            this.ifrMappingOptions.SetVerticalClippingForPlanning(maximumAltitude);
        }

        public void SetVerticalClippingForNavigation(float navigationAltitude)
        {
            this.vfrMappingOptions.SetVerticalClippingForNavigation(navigationAltitude);
            this.ifrMappingOptions.SetVerticalClippingForNavigation(navigationAltitude);
        }

        public bool ShouldCullAirspace(AirspaceEntity airspace)
        {
            // In weekend view, airspace that is active only on weekdays is culled before the
            // current option set is asked.
            if (airspace.Active == AirspaceActive.Weekdays && this.WeekendView)
            {
                return true;
            }
            // atec is null until InitializeTerrainElevationCache runs, and it is passed on as it
            // is.
            return this.CurrentMappingOptions.ShouldCullAirspace(airspace, this.atec);
        }

        public bool ShouldCullGeography(GeographyEntity geography)
        {
            // Terrain-safe mode hides these ground-cover types whatever the current option set
            // says; other types go on to that set.
            if (geography is GroundCover && this.TerrainSafe)
            {
                switch (((GroundCover)geography).Type)
                {
                    case GroundCoverType.Urban:
                    case GroundCoverType.Airport:
                    case GroundCoverType.Windfarm:
                    case GroundCoverType.Parachute:
                    case GroundCoverType.Military:
                        return true;
                }
            }
            return this.CurrentMappingOptions.ShouldCullGeography(geography);
        }

        public bool ShouldCullAirwaySegment(AirwaySegmentGroupEntity segmentGroup)
        {
            return this.CurrentMappingOptions.ShouldCullAirwaySegment(segmentGroup);
        }

        public bool ShouldCullPositionedEntity(Garvelix.Mapping.Entity entity)
        {
            return this.CurrentMappingOptions.ShouldCullPositionedEntity(entity);
        }

        public void InitializeTerrainElevationCache(TerrainElevationProvider terrainElevation)
        {
            this.atec = new AirspaceTerrainElevationCache(terrainElevation);
            // A redraw request from the cache is reported as a property change of this object.
            this.atec.RedrawNeeded += (o, e) => { this.NotifyPropertyChanged(); };
        }

		void OnVfrMappingOptionsChanged(object sender, EventArgs e)
		{
			// Changes to the inactive VFR set raise nothing; they take effect when Features
			// switches to it.
			if (this.Features == ChartFeatures.Vfr)
			{
				this.NotifyPropertyChanged();
			}
		}

        void OnIfrMappingOptionsChanged(object sender, EventArgs e)
        {
            // Changes to the inactive IFR set are ignored in the same way as for VFR.
            if (this.Features == ChartFeatures.Ifr)
            {
                this.NotifyPropertyChanged();
            }
        }

		#endregion
    }
	#endregion
}
