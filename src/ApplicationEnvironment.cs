using System;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Microsoft.WindowsCE.Forms;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;
using System.Xml.Serialization;
using Garvelix.PelroZo.IO;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Loaders;
using System.Collections.Generic;
using System.Security.Cryptography;
using Garvelix.PelroZo.Properties;
using Message = Garvelix.Aviation.Message;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// This class performs application-wide setup and housekeeping operations
	/// associated with the PelroZo main navigational application.
	/// </summary>
	internal class ApplicationEnvironment: IDisposable, IDataManagerHost
	{
		// Registry Constants
		const string REGISTRYKEY = @"Software\Garvelix Limited\PelroZo InFlight";

		/// <summary>
		/// A static reference to the ApplicationEnvironment, which allows it to be retrieved from
		/// anywhere inside the application.
		/// </summary>
		public static ApplicationEnvironment Instance;

		#region Member Variables
		Options options;
		DataManager dataManager; // contains all NavAid archives
		Trip trip;
		frmMain interFace;
		DocumentManagement documentManagement;
		ConnectivityQueue connectivityQueue;
		MessageLog messageLog;
		NavigationServices inFlightServices;
		ChartManager chartManager;
		TafMetarContainer tafMetarContainer;
		SelectiveGeographyLoader selectiveGeographyLoader;
		AircraftLibrary aircraftLibrary;
		WeatherTimeService timeService;
		AtmosphericModelManager atmosphericModelManager;
		InternetConnectivity connectivity;
		NotamDownloadManager notamDownloadManager;
		MapHighlightingService highlightingService;
		FlightLogsOverlay flightLogsOverlay;
		PlanningServices planningServices;
		PostCodeSearch postCodeSearch;
		LicensingService licensing;

		public event EventHandler SelectionChanged;

		bool checkForSyncUpdates;
		bool syncUpdatesDisabled;
		DateTime syncFileTime = DateTime.MinValue;

		#endregion

		#region Installation

		public ApplicationEnvironment()
		{
			string codeBase, mixedPath, newDataStoreDirectory;
			// Data is read from a Data folder beside the executable, falling back to the
			// executable's own folder. Custom data always goes to CustomData.
			if(Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Replace("file://", ""));
				mixedPath = System.IO.Path.Combine(codeBase, "Data");
				if(!Directory.Exists(mixedPath))
				{
					mixedPath = codeBase;
				}
				newDataStoreDirectory = Path.Combine(codeBase, "CustomData");
			}
			else
			{
				// On other platforms the paths stay empty after this message, and construction
				// carries on.
				MessageBox.Show("This application is supported only on Windows Mobile and CE platforms.", ProductName);
				mixedPath = string.Empty;
				codeBase = string.Empty;
				newDataStoreDirectory = string.Empty;
			}

			// Licensing
			licensing = new LicensingService();

			// Options
			options = new Options();
			messageLog = new MessageLog();

			// The same path is given for both of the first two data locations.
			dataManager = new DataManager(this, messageLog, mixedPath, mixedPath, newDataStoreDirectory);
			dataManager.NotamManager.MappingOptions.SetGeneralDates(12, false);
			// Airspace with a ground-referenced top is clipped over the highest terrain under it.
			options.MappingOptions.InitializeTerrainElevationCache(dataManager.TerrainElevation);
			// Charts are not all loaded at startup until the chart manager below has been built
			// and has reported whether automatic chart loading is available.
			this.dataManager.LoadAllChartsOnStartup = false;
			// Sync data is read whenever the data manager begins a background load. Sync checks
			// then turn on for the idle loop.
			dataManager.PreBackgroundLoad += OnPreBackgroundLoad;

			SoundService.SoundPath = DataManager.PackagedResourcesPath;

			// Create these services many other the libraries depend upon.
			aircraftLibrary = new AircraftLibrary();
			connectivity = new InternetConnectivity(ApplicationEnvironment.ProductName, ApplicationEnvironment.ProductVersion.ToString(), licensing);
			connectivityQueue = new ConnectivityQueue(this, messageLog, connectivity);

			timeService = new WeatherTimeService();
			atmosphericModelManager = new AtmosphericModelManager(timeService);
			// Create trip object
			trip = new Trip(new VerticalNavigationDataSupply(dataManager, atmosphericModelManager));

			documentManagement = new DocumentManagement(this);
			tafMetarContainer = new TafMetarContainer();
			// The NOTAM endpoint is built over plain HTTP from the connectivity server address.
			string targetUrl = "http://" + InternetConnectivity.ServerAddress + "/data/notam.aspx";
			notamDownloadManager = new NotamDownloadManager(messageLog, dataManager.NotamManager, targetUrl, connectivity);

			planningServices = new PlanningServices(this);
			planningServices.PenetrationData.Enabled = false;
			planningServices.AutoGetPlates = false;

			// Create the instances we use
			inFlightServices = new NavigationServices(this, Trip, DataManager, Options.InFlightWarningThresholdOptions);
			inFlightServices.VerticalNavigationService.Enabled = false;
			highlightingService = new MapHighlightingService();
			selectiveGeographyLoader = new SelectiveGeographyLoader(DataManager, options.MappingOptions);

			// Create the overlays we will use.
			flightLogsOverlay = new FlightLogsOverlay(options.AircraftDisplayOptions);
			postCodeSearch = new PostCodeSearch(mixedPath);

			// Load user settings
			LoadSettings();

			// Load the user waypoint file.
			string path = System.IO.Path.Combine(StorageServices.Instance.DocumentsPath, "userwaypoints.xml");
			if(File.Exists(path))
			{
				List<UserWaypoint> waypoints = null;
				// A waypoint file that cannot be read is ignored, and the user waypoint manager is
				// then not marked as loaded.
				try
				{
					using(Stream stream = FileSystem.OpenReadStream(path))
						waypoints = new List<UserWaypoint>(UserWaypointManager.ImportFromGpx(stream));
				}
				catch
				{
					;
				}
				if(waypoints != null)
				{
					DataManager.WaypointManager.UserWaypointManager.AddLooseItems(waypoints.ToArray());
					DataManager.WaypointManager.UserWaypointManager.NotifySuccessfullyLoaded();
				}
			}

			chartManager = new ChartManager(this, Options.LastDisplayOptions.LastMapCentrePosition);
			// When charts can be loaded automatically, loading every chart at startup is left off.
			dataManager.LoadAllChartsOnStartup = !chartManager.AutoChartLoadingAvailable;

			// Instance is published only once construction has finished. Code that reads it during
			// construction sees the previous value or null.
			Instance = this;
		}

		void OnPreBackgroundLoad(object sender, EventArgs e)
		{
			this.ReloadSyncDataCore();
			this.checkForSyncUpdates = true;
		}

		#endregion

		public static bool IsEmulated
		{
			get
			{
				// This is true only on Windows CE when the OEM string matches the device emulator
				// exactly.
				return Environment.OSVersion.Platform == PlatformID.WinCE && Win32.GetOEMInfo() == "Microsoft DeviceEmulator";
			}
		}

		public static string NewLine
		{
			get
			{
				return "\r\n";
			}
		}

		#region Exposed Services

		/// <summary>
		/// Gets the licensing service.
		/// </summary>
		public LicensingService Licensing
		{
			get
			{
				return this.licensing;
			}
		}

		public PostCodeSearch PostCodeSearch
		{
			get
			{
				return this.postCodeSearch;
			}
		}
		/// <summary>
		/// Gets the service which allows for actions to be queued until a suitable moment of connectivity
		/// is available.
		/// </summary>
		public ConnectivityQueue ConnectivityQueue
		{
			get
			{
				return connectivityQueue;
			}
		}

		public PlanningServices PlanningServices
		{
			get
			{
				return this.planningServices;
			}
		}


		/// <summary>
		/// Gets the service responsible for downloading the latest NOTAMs.
		/// </summary>
		public NotamDownloadManager NotamDownloadManager
		{
			get
			{
				return this.notamDownloadManager;
			}
		}

		/// <summary>
		/// Gets the flight logs overlay, used to manage how the flight logs are displayed on the map display.
		/// </summary>
		public FlightLogsOverlay FlightLogsOverlay
		{
			get
			{
				return this.flightLogsOverlay;
			}
		}


		/// <summary>
		/// Gets the Internet connectivity papperat.
		/// </summary>
		public InternetConnectivity Connectivity
		{
			get
			{
				return connectivity;
			}
		}

		public AtmosphericModelManager AtmosphericModelManager
		{
			get
			{
				return atmosphericModelManager;
			}
		}

		/// <summary>
		/// Gets the aircraft library, which contains all the aircraft types available for use for that route.
		/// </summary>
		public AircraftLibrary AircraftLibrary
		{
			get
			{
				return aircraftLibrary;
			}
		}

		/// <summary>
		/// Gets the selective geography loader service, which is responsible for loading basemap and coastline data.
		/// </summary>
		public SelectiveGeographyLoader SelectiveGeographyLoader
		{
			get
			{
				return selectiveGeographyLoader;
			}
		}

		/// <summary>
		/// Gets the TAF METAR service, used to load and retrieve downloaded METARs.
		/// </summary>
		public TafMetarContainer TafMetarContainer
		{
			get
			{
				return tafMetarContainer;
			}
		}

		/// <summary>
		/// Gets the chart manager, which is responsible for managing the chart downloads and overlay.
		/// </summary>
		public ChartManager ChartManager
		{
			get
			{
				return chartManager;
			}
		}

		public static string ProductName
		{
			get
			{
				return "PelroZo Mobile";
			}
		}

		public static Version ProductVersion
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version;
			}
		}

		public NavigationServices InFlightServices
		{
			get
			{
				return this.inFlightServices;
			}
		}

		public MapHighlightingService HighlightingService
		{
			get
			{
				return this.highlightingService;
			}
		}

		/// <summary>
		/// Gets the service which gets the GPS data from a external GPS receiver 
		/// and distributes it to its subscribers.
		/// </summary>
		public GpsServices GpsServices
		{
			get
			{
				return inFlightServices.GpsServices;
			}
		}

		/// <summary>
		/// Exposes the error message log file which is written to during application operation.
		/// </summary>
		public MessageLog MessageLog
		{
			get
			{
				return messageLog;
			}
		}

		/// <summary>
		/// Gets access to the course guard.
		/// </summary>
		public CourseGuard CourseGuard
		{
			get
			{
				return inFlightServices.CourseGuard;
			}
		}

		/// <summary>
		/// Gets access to the journey logger.
		/// </summary>
		public JourneyLogger JourneyMonitor
		{
			get
			{
				return inFlightServices.JourneyLogger;
			}
		}


		/// <summary>
		/// Gets the approach service, which monitors when a checkpoint will be approached by the aircraft.
		/// </summary>
		public ApproachingFeaturesData ApproachingFeaturesData
		{
			get
			{
				return inFlightServices.ApproachingFeaturesData;
			}
		}

		/// <summary>
		/// Gets the navigation data object, exposing the navigation data to the application.
		/// </summary>
		public NavigationData NavigationData
		{
			get
			{
				return inFlightServices.NavigationData;
			}
		}
		#endregion

		#region Environmental Elements

		/// <summary>
		/// Gets the user options.
		/// </summary>
		/// <value>The options object.</value>
		public Options Options
		{
			get
			{
				return options;
			}
		}

		/// <summary>
		/// Gets the document management service.
		/// </summary>
		/// <value>The document management service.</value>
		public DocumentManagement DocumentManagement
		{
			get
			{
				return documentManagement;
			}
		}

		/// <summary>
		/// Gets or sets the main window for the PelroZo application.
		/// </summary>
		public frmMain Interface
		{
			get
			{
				return interFace;
			}
			set
			{
				// Setting the main window triggers the first chart load, so it must be set once
				// the form is ready to take chart updates.
				interFace = value;
				this.DocumentManagement.MainForm = value;
				if(value != null)
				{
					this.DataManager.PerformInitialChartLoad();
				}
			}
		}

		/// <summary>
		/// The <see cref="DataManager"/> instance used to enable spatial searching across various datasets included
		/// with the PelroZo product.
		/// </summary>
		/// <value>The data manager instance for the application environment.</value>
		public DataManager DataManager
		{
			get
			{
				return dataManager;
			}
		}

		/// <summary>
		/// Gets the current trip.
		/// </summary>
		/// <value>The trip instance for this application.</value>
		public Trip Trip
		{
			get
			{
				return trip;
			}
		}

		#endregion

		#region Destruction

		public void Dispose()
		{
			// save settings for next session
			SaveSettings();

			// Destroy the various major components to release resources and cleanup.
			((IDisposable)dataManager).Dispose();

			// GPS is closed only if the device is open, so calling this when GPS was never started
			// is allowed.
			if(GpsServices.IsDeviceOpen)
				GpsServices.CloseDevice();
		}

		#endregion

		#region Data & Settings Persistence

		#region Serialization of App Setings

		private void LoadSettings()
		{
			string codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Replace("file://", ""));
			bool successfullyLoaded = false;
			if(File.Exists(Path.Combine(codeBase, "settings.ini")))
			{
				
				try
				{
					IniOptionsSerializer.DeserializeOptions(this.Options, Path.Combine(codeBase, "settings.ini"), this);
					successfullyLoaded = true;
				}
				catch(Exception ex)
				{
					this.messageLog.ShowMessage(new Message("Error Reading INI Settings: " + ex.Message, MessageSeverity.Error));
				}
			}

			
			// When there is no file or it failed to parse, landscape is taken from the current
			// screen rotation, where 90 or 270 degrees means landscape.
			if(!successfullyLoaded)
			{
				this.Options.LastDisplayOptions.Landscape = (SystemSettings.ScreenOrientation == ScreenOrientation.Angle90 ||
                                                      SystemSettings.ScreenOrientation == ScreenOrientation.Angle270);
			}
			
		}

		public void SaveSettings()
		{
			string codeBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Replace("file://", ""));
			string newIniPath = Path.Combine(codeBase, "settings.ini");
			// Settings are always written as INI. Any leftover settings.xml is deleted so that
			// only the INI copy remains.
			IniOptionsSerializer.SerializeOptions(this.Options, newIniPath, this);

			string newXmlPath = Path.Combine(codeBase, "settings.xml");
			if(File.Exists(newXmlPath))
			{
				File.Delete(newXmlPath);
			}
		}

		#endregion

		#endregion

		#region Utilities

		public bool RunOnUIThread(PelroZoAction operation)
		{
			if(Interface != null)
			{
				// BeginInvoke only queues the operation and does not wait for it. False means
				// there is no window yet, and the operation was not run.
				Interface.BeginInvoke(operation);
				return true;
			}
			else
			{
				return false;
			}
		}

		public void EnqueueOperation(PelroZoAction operation, bool immediate)
		{
			// If there is no main window yet, the operation is dropped without notice.
			if(Interface != null)
				Interface.EnqueueOperation(operation, immediate);
		}

		#endregion

		#region IDataManagerHost Members

		/// <summary>
		/// Determines whether the calling <see cref="DataManager"/> object can begin the loading of a
		/// particular <see cref="SkyDataPackedFile"/> file.
		/// </summary>
		/// <param name="messageLog">The message log service of the data manager.</param>
		/// <param name="file">The <see cref="SkyDataPackedFile"/> which contains the data which is to be loaded.</param>
		/// <returns>True if the load should be allowed to proceed, false if not.</returns>		
		public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file)
		{
			// Files the selective geography loader can handle are refused here, so the data
			// manager does not load them in full.
			if(SelectiveGeographyLoader.CanBeLoadedSelectively(file.Filename))
				return false;
			else
				return true;
		}

		public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers)
		{
			// Only format version 7 is accepted. Older and newer files are rejected with different
			// messages.
			if(headers.FormatVersion < 7)
			{
				messageLog.ShowMessage(new Message("The file \"" + Path.GetFileName(headers.Filename) + "\" is designed for an earlier version of this software and cannot be loaded. To fix this problem, download the latest version of the data.", MessageSeverity.Error));
				return false;
			}
			else if(headers.FormatVersion > 7)
			{
				messageLog.ShowMessage(new Message("The file \"" + Path.GetFileName(headers.Filename) + "\" is designed for a newer version of this software and cannot be loaded. To fix this problem, upgrade to the latest version of the software.", MessageSeverity.Error));
				return false;
			}
			else if(headers.ValidTo < DateTime.UtcNow.AddDays(-1.0))
			{
				messageLog.ShowMessage(new Message(string.Format(Resources.NoticeDataExpired, headers.Name), MessageSeverity.Error));
			}

			// A chart loads only if it was produced before the planning licence's data eligibility
			// date.
			if(headers.Produced < Licensing.Licenses.PlanningLicense.DataEligibilityExpiration)
			{
				return true;
			}
			else
			{
				messageLog.ShowMessage(new Message("The file \"" + Path.GetFileName(headers.Filename) + "\" cannot be loaded because your license does not cover this chart.", MessageSeverity.Error));
				return false;
			}
			
			
		}

		#endregion

		#region Sync Data Management

		/// <summary>
		/// This method is intended only to be called from OnIdle.
		/// </summary>
		public bool IsSyncReloadRequired()
		{
			// This returns false while a reload is running, since ReloadSyncData clears the flag,
			// and also after a failed load has disabled sync updates.
			if(!this.checkForSyncUpdates || this.syncUpdatesDisabled)
				return false;

			string syncFileName = Path.Combine(StorageServices.Instance.DocumentsPath, "syncdata.skds");
			// A reload is needed when the file's last write time differs from the one stored after
			// the last successful load. An empty file never triggers one.
			if(File.Exists(syncFileName) && new FileInfo(syncFileName).Length > 0)
			{
				DateTime newTime = new FileInfo(syncFileName).LastWriteTime;
				bool result = newTime != syncFileTime;
				return result;
			}

			return false;
		}
		
		public void ReloadSyncData()
		{
			// We want to allow this to be run just once.
			checkForSyncUpdates = false;

			// Load the sync data if there is any.
			Thread th = new Thread(new ThreadStart(ReloadSyncDataCore));
			th.IsBackground = true;
			th.Priority = ThreadPriority.BelowNormal;
			th.Start();
		}

		void ReloadSyncDataCore()
		{
			
			string syncFileName = Path.Combine(StorageServices.Instance.DocumentsPath, "syncdata.skds");
			if(!File.Exists(syncFileName) || new FileInfo(syncFileName).Length == 0)
				return;

			try
			{
				try
				{
					// FileShare.None stops the file being written while it is read.
					using(Stream stream = new FileStream(syncFileName, FileMode.Open, FileAccess.Read, FileShare.None))
						{
						SyncUtilities.ReadSyncData(stream, MessageLog, this, StorageServices.Instance.RoutesPath, DataManager.NotamManager, TafMetarContainer, DataManager.WaypointManager.UserWaypointManager, AircraftLibrary, AtmosphericModelManager);
						}
					// The time is recorded only after a successful read, so a failed load leaves
					// it unchanged.
					syncFileTime = new FileInfo(syncFileName).LastWriteTime;
				}
				catch(Exception ex)
				{
					CrashReporter.LogException(ex, "Loading Sync Data");
					// After a failure, automatic reloads stop for the rest of the session. This
					// avoids repeating the error on every idle check.
					this.syncUpdatesDisabled = true;
					MessageLog.ShowMessage(new Message("There was an error while attempting to load your sync data. This is usually because the sync file is corrupt, and re-syncing will solve the problem. If the problem persists please contact PelroZo.", MessageSeverity.Error));
				}
			}
			// Check again for sync updates.
			finally
			{
				// The finally block also runs on the early-return path above, for a missing or
				// empty file, so checking resumes in every case.
				this.checkForSyncUpdates = true;
			}
		}

		#endregion
	}
}
