// Stands in for the data manager of the outside Garvelix.Aviation library, written from its
// callers in src/: it loads chart files (README, "Chart file format") into the entity managers,
// loads the terrain grids, and tells its host and listeners about background loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// All the aviation data the program has loaded, with the spatial searches over it. Partial,
	/// so that other parts of the library (NOTAMs) add their own managers beside these.
	/// </summary>
	public partial class DataManager : IDisposable
	{
		IDataManagerHost host;
		MessageLog messageLog;
		string packagedResourcesPath;
		string chartsTerrainPath;
		/// <summary>Where the host keeps the user's own data; kept for the host, nothing here reads it.</summary>
		string customDataPath;

		WaypointManager waypointManager = new WaypointManager();
		AirspaceManager airspaceManager = new AirspaceManager();
		AirwayManager airwayManager = new AirwayManager();
		GeographyManager geographyManager = new GeographyManager();
		PointGeographyManager pointGeographyManager = new PointGeographyManager();
		EntityManager<Obstruction> obstructionManager = new EntityManager<Obstruction>();
		MapDataManager mapData = new MapDataManager();
		TerrainElevationProvider terrainElevation = new TerrainElevationProvider();
		MagneticDeclination magneticDeclination = new MagneticDeclination();
		GridMefService mefService;

		List<SkyDataPackage> packages = new List<SkyDataPackage>();
		volatile bool isBackgroundLoading;
		string backgroundLoadStatus = string.Empty;
		bool loadAllChartsOnStartup = true;

		/// <summary>Raised after a chart is loaded or unloaded.</summary>
		public event EventHandler PackagesChanged;

		/// <summary>Raised when background loading starts, reports progress or finishes.</summary>
		public event EventHandler BackgroundLoadingStatusChanged;

		/// <summary>Raised as the initial background load begins.</summary>
		public event EventHandler PreBackgroundLoad;

		/// <summary>
		/// Creates the data manager for the host. Packaged resources (sounds, geoid tables) are read
		/// from the first folder, charts (*.skydata) and terrain (*.terrain) from the second.
		/// </summary>
		public DataManager(IDataManagerHost host, MessageLog messageLog, string packagedResourcesPath,
			string chartsTerrainPath, string customDataPath)
		{
			this.host = host;
			this.messageLog = messageLog;
			this.packagedResourcesPath = packagedResourcesPath;
			this.chartsTerrainPath = chartsTerrainPath;
			this.customDataPath = customDataPath;
			this.mefService = new GridMefService(terrainElevation);

			// The map draws whatever the managers hold at the time it asks.
			mapData.AddSource(() => airspaceManager);
			mapData.AddSource(() => geographyManager);
			mapData.AddSource(() => pointGeographyManager);
			mapData.AddSource(() => obstructionManager);
			mapData.AddSource(() => waypointManager.TownManager);
			mapData.AddSource(() => waypointManager.AerodromeManager);
			mapData.AddSource(() => waypointManager.RadioAidManager);
			mapData.AddSource(() => waypointManager.VisualReportingPointManager);
			mapData.AddSource(() => waypointManager.InstrumentReportingPointManager);
			mapData.AddSource(() => waypointManager.UserWaypointManager);
			mapData.AddSource(() => NotamManager.MappedEntities);
			EventHandler changed = delegate { mapData.NotifyChanged(); };
			airspaceManager.EntitiesChanged += changed;
			geographyManager.EntitiesChanged += changed;
			pointGeographyManager.EntitiesChanged += changed;
			obstructionManager.EntitiesChanged += changed;
			waypointManager.TownManager.EntitiesChanged += changed;
			waypointManager.WaypointsChanged += changed;
			NotamManager.NotamsChanged += changed;
		}

		public IDataManagerHost Host { get { return host; } }

		public string PackagedResourcesPath { get { return packagedResourcesPath; } }

		public string ChartsTerrainPath { get { return chartsTerrainPath; } }

		public WaypointManager WaypointManager { get { return waypointManager; } }

		public AirspaceManager AirspaceManager { get { return airspaceManager; } }

		public AirwayManager AirwayManager { get { return airwayManager; } }

		public GeographyManager GeographyManager { get { return geographyManager; } }

		public PointGeographyManager PointGeographyManager { get { return pointGeographyManager; } }

		public EntityManager<Obstruction> ObstructionManager { get { return obstructionManager; } }

		/// <summary>The entities of every manager, as the map draws them.</summary>
		public MapDataManager MapData { get { return mapData; } }

		public TerrainElevationProvider TerrainElevation { get { return terrainElevation; } }

		public MagneticDeclination MagneticDeclination { get { return magneticDeclination; } }

		public GridMefService MefService { get { return mefService; } }

		/// <summary>Whether <see cref="PerformInitialChartLoad"/> loads every chart, or leaves them to the caller.</summary>
		public bool LoadAllChartsOnStartup
		{
			get { return loadAllChartsOnStartup; }
			set { loadAllChartsOnStartup = value; }
		}

		public bool IsBackgroundLoading { get { return isBackgroundLoading; } }

		/// <summary>The charts loaded, in the order they were loaded.</summary>
		public SkyDataPackage[] GetPackages()
		{
			lock (packages)
				return packages.ToArray();
		}

		/// <summary>
		/// Runs the work straight away, or, for work from a background load, hands it to the
		/// host's user interface thread.
		/// </summary>
		void Run(PelroZoAction work, bool background)
		{
			if (background)
				host.EnqueueOperation(work, false);
			else
				work();
		}

		/// <summary>
		/// Sets the background load status and hands the change to the host's user interface
		/// thread, after the work queued before it. The background thread that changes it waits
		/// until listeners have seen it, so they see each status in order while the work that set
		/// it is still under way; the user interface thread does not wait for itself.
		/// </summary>
		void SetBackgroundLoadStatus(string status, bool loading, bool wait)
		{
			backgroundLoadStatus = status ?? string.Empty;
			isBackgroundLoading = loading;
			ManualResetEvent delivered = new ManualResetEvent(false);
			Run(delegate
			{
				try
				{
					EventHandler handler = BackgroundLoadingStatusChanged;
					if (handler != null)
						handler(this, EventArgs.Empty);
				}
				finally
				{
					delivered.Set();
				}
			}, true);
			if (wait)
				delivered.WaitOne();
		}

		/// <summary>Marks a background load as running, with what it is doing now.</summary>
		public void BackgroundLoadStatusUpdate(string status)
		{
			SetBackgroundLoadStatus(status, true, true);
		}

		/// <summary>Marks the background load as finished.</summary>
		public void BackgroundLoadStatusFinish()
		{
			SetBackgroundLoadStatus(string.Empty, false, true);
		}

		/// <summary>
		/// Starts the first load on a background thread: the terrain grids and, when
		/// <see cref="LoadAllChartsOnStartup"/> is set, the latest edition of every chart.
		/// </summary>
		public void PerformInitialChartLoad()
		{
			EventHandler handler = PreBackgroundLoad;
			if (handler != null)
				handler(this, EventArgs.Empty);

			SetBackgroundLoadStatus("Loading terrain", true, false);
			Thread thread = new Thread(InitialLoad);
			thread.Name = "Initial Chart Load";
			thread.IsBackground = true;
			thread.Start();
		}

		void InitialLoad()
		{
			try
			{
				TerrainElevationGrid grid = TerrainElevationProvider.ReadTerrainFiles(chartsTerrainPath);
				Run(delegate { terrainElevation.InstallTerrain(grid); }, true);

				if (loadAllChartsOnStartup && !string.IsNullOrEmpty(chartsTerrainPath) && Directory.Exists(chartsTerrainPath))
				{
					foreach (SkyDataHeaders chart in SkyDataManager.GetLatestCharts(Directory.GetFiles(chartsTerrainPath, "*.skydata")))
					{
						try
						{
							using (Stream stream = new FileStream(chart.Filename, FileMode.Open, FileAccess.Read, FileShare.Read))
								LoadChart(chart, stream, true, true);
						}
						catch (IOException ex)
						{
							messageLog.ShowMessage(new Message("The chart \"" + chart.Name + "\" could not be read: " + ex.Message, MessageSeverity.Error));
						}
					}
				}
			}
			finally
			{
				BackgroundLoadStatusFinish();
			}
		}

		/// <summary>
		/// Loads the chart from its stream (read from the start of the file). A background load
		/// shows its progress and hands the change of managers to the host's user interface
		/// thread. When the host is consulted, it may refuse the chart and any of its packed files;
		/// refused or unreadable files are left out, and the rest loaded. The chart is in
		/// <see cref="GetPackages"/> once this returns; a chart already loaded is not loaded again.
		/// </summary>
		public void LoadChart(SkyDataHeaders headers, Stream stream, bool background, bool consultHost)
		{
			lock (packages)
				if (packages.Exists(delegate(SkyDataPackage p) { return StringComparer.InvariantCultureIgnoreCase.Equals(p.Headers.Filename, headers.Filename); }))
					return;
			if (consultHost && !host.CanLoadChart(messageLog, headers))
				return;
			if (background)
				BackgroundLoadStatusUpdate("Loading " + headers.Name);

			SkyDataPackage package = new SkyDataPackage(headers);
			Predicate<SkyDataPackedFile> filter = null;
			if (consultHost)
				filter = delegate(SkyDataPackedFile file) { return host.CanLoadData(messageLog, file); };

			try
			{
				stream.Seek(headers.HeaderSize, SeekOrigin.Begin);
				foreach (SkyDataPackedFile file in SkyDataManager.ReadFilesFromStream(stream, filter))
				{
					try
					{
						LoadPackedFile(stream, file, package);
					}
					catch (Exception ex)
					{
						// Damaged packed files (bad records, bad Brotli data) are reported and left out.
						messageLog.ShowMessage(new Message("\"" + file.Filename + "\" in the chart \"" + headers.Name + "\" could not be read: " + ex.Message, MessageSeverity.Error));
					}
				}
			}
			catch (IOException ex)
			{
				// A chart cut short keeps what was read before the cut.
				messageLog.ShowMessage(new Message("The chart \"" + headers.Name + "\" is damaged: " + ex.Message, MessageSeverity.Error));
			}

			lock (packages)
				packages.Add(package);
			Run(delegate
			{
				ChangeManagers(package, true);
				OnPackagesChanged();
			}, background);
		}

		void LoadPackedFile(Stream stream, SkyDataPackedFile file, SkyDataPackage package)
		{
			string name = file.Filename;
			if (EndsWith(name, ".chartairspace") || EndsWith(name, ".airspace"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.Airspace.Add(AirspaceLoader.LoadBinaryData(s));
			else if (EndsWith(name, ".aerodromes"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.Aerodromes.Add(ChartRecords.ReadAll<Aerodrome>(s, ChartRecords.ReadAerodrome));
			else if (EndsWith(name, ".radioaids"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.RadioAids.Add(ChartRecords.ReadAll<RadioAid>(s, ChartRecords.ReadRadioAid));
			else if (EndsWith(name, ".reportingpoints"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.ReportingPoints.Add(ChartRecords.ReadAll<VisualReportingPoint>(s, ChartRecords.ReadVisualReportingPoint));
			else if (EndsWith(name, ".instrumentpoints"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.InstrumentPoints.Add(ChartRecords.ReadAll<InstrumentReportingPoint>(s, ChartRecords.ReadInstrumentReportingPoint));
			else if (EndsWith(name, ".obstructions"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Brotli))
					package.Obstructions.Add(ObstructionLoader.LoadObstructions(s));
			else if (EndsWith(name, ".towns"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Binary))
					package.Towns.Add(TownLoader.LoadTowns(s));
			else if (EndsWith(name, ".points.skg"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Binary))
					package.PointGeography.Add(PointGeographyLoader.ReadBinaryGeography(name, s, null));
			else if (EndsWith(name, ".shapes.skg"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Binary))
					package.Geography.Add(ShapeGeographyLoader.ReadBinaryGeography(name, s, null, float.NaN, true));
			else if (EndsWith(name, ".skg") || EndsWith(name, ".skg2"))
				using (Stream s = SkyDataManager.ReadFileFromStream(stream, file, PackedFileStreamType.Binary))
					package.Geography.Add(SkgLoader.LoadGeography(name, s, null, float.NaN));
			// Packed files of other kinds are not the data manager's to load.
		}

		static bool EndsWith(string name, string ending)
		{
			return name.EndsWith(ending, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>Adds the chart's entities to their managers, or takes them out, as one map change.</summary>
		void ChangeManagers(SkyDataPackage package, bool add)
		{
			mapData.BeginChanges();
			Change(package.Airspace, airspaceManager, add);
			Change(package.Aerodromes, waypointManager.AerodromeManager, add);
			Change(package.RadioAids, waypointManager.RadioAidManager, add);
			Change(package.ReportingPoints, waypointManager.VisualReportingPointManager, add);
			Change(package.InstrumentPoints, waypointManager.InstrumentReportingPointManager, add);
			Change(package.Obstructions, obstructionManager, add);
			Change(package.Towns, waypointManager.TownManager, add);
			Change(package.Geography, geographyManager, add);
			Change(package.PointGeography, pointGeographyManager, add);
			mapData.EndChanges();
		}

		static void Change<T>(IEnumerable<EntityPackage<T>> packages, EntityManager<T> manager, bool add) where T : Entity
		{
			foreach (EntityPackage<T> p in packages)
			{
				if (add) manager.AddPackage(p);
				else manager.RemovePackage(p);
			}
		}

		/// <summary>
		/// Takes the chart out of <see cref="GetPackages"/> and its entities out of the managers. A
		/// background unload hands the change of managers to the host's user interface thread.
		/// </summary>
		public void UnloadChart(SkyDataPackage package, bool background)
		{
			lock (packages)
				if (!packages.Remove(package))
					return;
			Run(delegate
			{
				ChangeManagers(package, false);
				OnPackagesChanged();
			}, background);
		}

		void OnPackagesChanged()
		{
			EventHandler handler = PackagesChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		void IDisposable.Dispose()
		{
			foreach (SkyDataPackage package in GetPackages())
				UnloadChart(package, false);
		}
	}
}
