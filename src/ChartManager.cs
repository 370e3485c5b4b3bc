/*
 * Decides which chart packages the data manager should hold. At construction it scans the charts
 * folder for .skydata files, keeps the format-7 ones and reads the airspace entities packed in
 * each. If every kept chart has at least one airspace, position changes and the data manager going
 * idle trigger a selection. That selection is the charts whose airspaces lie within 30.0 of the
 * current or last known position, plus the user-forced charts. When it differs by filename from
 * the loaded packages, a background thread loads the missing charts and unloads the rest, and
 * weBusy blocks overlapping runs.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using System.IO;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Briefing;
using System.Threading;
using System.Collections;

namespace Garvelix.PelroZo
{
	internal class ChartManager
	{
		private ApplicationEnvironment environment;
		private NavigationData navigationData;
		private EarthPosition lastKnownPosition;

		private bool autoChartLoadingAvailable;
		private bool dataManagerBusy;
		private bool hadGpsFix;
		/// <summary>
		/// Set before the worker thread starts and cleared when it ends; it is volatile because the
		/// worker writes it while event handlers read it.
		/// </summary>
		private volatile bool weBusy;

		private List<SkyDataHeaders> availableCharts;
		private List<SkyDataHeaders> forcedCharts;
		/// <summary>
		/// Kept between runs: with no live position after a fix was seen, the previous selection is
		/// reused unchanged.
		/// </summary>
		private List<SkyDataHeaders> loadedChartsBasedOnPosition;
		private Dictionary<SkyDataHeaders, List<AirspaceEntity>> availableChartFirs;
		/// <summary>
		/// Hands the chosen list to the worker thread; DoWork takes it and resets this field to
		/// null.
		/// </summary>
		private List<SkyDataHeaders> pickupCharts;
		
		public ChartManager(ApplicationEnvironment environment, EarthPosition lastKnownPosition)
		{
			this.environment = environment;
			this.navigationData = environment.InFlightServices.NavigationData;
			this.lastKnownPosition = lastKnownPosition;

			// Must run first, because it fills availableCharts and decides
			// AutoChartLoadingAvailable, which gates the subscriptions below.
			ReadChartMetadata();

			this.forcedCharts = new List<SkyDataHeaders>();
			this.loadedChartsBasedOnPosition = new List<SkyDataHeaders>();

			if (AutoChartLoadingAvailable)
			{
				navigationData.GetPositionMonitor(2.0).ValueChanged += OnDependentItemChanged;
				environment.DataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;
			}
		}

		public IEnumerable<AirspaceEntity> AvailableFirs
		{
			get
			{
				// Flattens every chart's airspaces in dictionary order; GetChartFromAirspace maps
				// each instance back to its chart by reference.
				foreach (List<AirspaceEntity> chartFirs in availableChartFirs.Values)
					foreach (AirspaceEntity fir in chartFirs)
						yield return fir;
			}
		}

		public IEnumerable<SkyDataHeaders> AvailableCharts
		{
			get
			{
				return availableCharts;
			}
		}

		public bool IsChartForced(SkyDataHeaders chart)
		{
			return forcedCharts.Contains(chart);
		}

		public void AddForcedChart(SkyDataHeaders chart)
		{
			// A duplicate is ignored and does not trigger a reload check.
			if (forcedCharts.Contains(chart))
				return;
			forcedCharts.Add(chart);
			ProcessAutomaticChartLoading();
		}

		public void RemoveForcedChart(SkyDataHeaders chart)
		{
			if (!forcedCharts.Contains(chart))
				return;
			forcedCharts.Remove(chart);
			ProcessAutomaticChartLoading();
		}

		private void OnBackgroundLoadingStatusChanged(object sender, EventArgs e)
		{
			// While the data manager loads in the background, no evaluation runs; once it goes
			// idle the selection is re-evaluated so that changes seen in the meantime are applied.
			dataManagerBusy = environment.DataManager.IsBackgroundLoading;
			if (!dataManagerBusy)
				ProcessAutomaticChartLoading();
		}

		private void ReadChartMetadata()
		{
			bool dodgyFirs = false;
			List<string> chartFilenames = new List<string>();
			if (Directory.Exists(environment.DataManager.ChartsTerrainPath))
				chartFilenames.AddRange(Directory.GetFiles(environment.DataManager.ChartsTerrainPath, "*.skydata"));
			IEnumerable<SkyDataHeaders> charts = SkyDataManager.GetLatestCharts(chartFilenames);

			availableCharts = new List<SkyDataHeaders>();
			availableChartFirs = new Dictionary<SkyDataHeaders,List<AirspaceEntity>>();

			foreach (SkyDataHeaders chart in charts)
			{
				if (chart.FormatVersion == 7) // Skip any other chart formats
				{
					availableCharts.Add(chart);
					using (Stream chartStream = new FileStream(chart.Filename, FileMode.Open, FileAccess.Read))
					{
						// The packed files are read starting HeaderSize bytes into the file, so
						// the stream is positioned there first.
						chartStream.Seek(chart.HeaderSize, SeekOrigin.Begin);
						List<AirspaceEntity> chartFirs = ReadFlightInformationRegionsFromChart(chartStream, SkyDataManager.ReadFilesFromStream(chartStream, null));
						availableChartFirs[chart] = chartFirs;
						if (chartFirs.Count == 0)
							dodgyFirs = true;
					}
				}
			}

			// A single format-7 chart without airspaces disables automatic loading; with no charts
			// at all the flag stays true.
			autoChartLoadingAvailable = !dodgyFirs;
		}

		private List<AirspaceEntity> ReadFlightInformationRegionsFromChart(Stream chartStream, IEnumerable<SkyDataPackedFile> chartFiles)
		{
			List<AirspaceEntity> firs = new List<AirspaceEntity>();
			foreach (SkyDataPackedFile chartFile in chartFiles)
			{
				// Only packed entries ending in .chartairspace, matched ignoring case, are
				// decompressed as Brotli and have their entities collected; a chart with none
				// yields an empty list.
				if (chartFile.Filename.EndsWith(".chartairspace", StringComparison.InvariantCultureIgnoreCase))
				{
					using (Stream airspaceStream = SkyDataManager.ReadFileFromStream(chartStream, chartFile, PackedFileStreamType.Brotli))
					{
						EntityPackage<AirspaceEntity> airspaces = AirspaceLoader.LoadBinaryData(airspaceStream);
						foreach (AirspaceEntity fir in airspaces.Entities)
							firs.Add(fir);
					}
				}
			}
			return firs;
		}

		public bool AutoChartLoadingAvailable
		{
			get { return autoChartLoadingAvailable; }
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			ProcessAutomaticChartLoading();
		}

		private void ProcessAutomaticChartLoading()
		{
			// Returns early while the data manager or an earlier worker is busy; a later position
			// or status event runs the check again.
			if (dataManagerBusy || weBusy)
				return;

			if (navigationData.Position != EarthPosition.Unknown)
			{
				hadGpsFix = true;
				loadedChartsBasedOnPosition = GetChartsFromArea(AvailableFirs, navigationData.Position, 30.0);
			}
			else if (!hadGpsFix && lastKnownPosition != EarthPosition.Unknown)
			{
				loadedChartsBasedOnPosition = GetChartsFromArea(AvailableFirs, lastKnownPosition, 30.0);
			}

			// Forced charts are appended without duplicates; for example, positional {A, B} and
			// forced {B, C} give {A, B, C}.
			List<SkyDataHeaders> pickupCharts = new List<SkyDataHeaders>(loadedChartsBasedOnPosition);
			foreach (SkyDataHeaders chart in forcedCharts)
				if (!pickupCharts.Contains(chart))
					pickupCharts.Add(chart);

			bool chartsAreDifferent = AreChartsDifferentFromLoadedCharts(pickupCharts);
			if (chartsAreDifferent)
			{
				weBusy = true;
				this.pickupCharts = pickupCharts;
				Thread t = new Thread(DoWork);
				t.IsBackground = true;
				t.Start();
			}
		}

		/// <summary>
		/// Each airspace returned by AreaBrief.GetAirspacesFromArea is mapped to its chart, and
		/// each chart is listed once however many of its airspaces fall in the area.
		/// </summary>
		private List<SkyDataHeaders> GetChartsFromArea(IEnumerable<AirspaceEntity> firSupply, EarthPosition centre, double radius)
		{
			List<SkyDataHeaders> loadedChartFiles = new List<SkyDataHeaders>();
			foreach (AirspaceEntity fir in AreaBrief.GetAirspacesFromArea(firSupply, centre, radius))
			{
				SkyDataHeaders chart = GetChartFromAirspace(fir);
				if (!loadedChartFiles.Contains(chart))
					loadedChartFiles.Add(chart);
			}
			return loadedChartFiles;
		}

		private SkyDataHeaders GetChartFromAirspace(AirspaceEntity airspace)
		{
			foreach (KeyValuePair<SkyDataHeaders, List<AirspaceEntity>> kvp in availableChartFirs)
				foreach (AirspaceEntity he in kvp.Value)
					if (object.ReferenceEquals(he, airspace))
						return kvp.Key;
			return null;
		}

		private bool AreChartsDifferentFromLoadedCharts(List<SkyDataHeaders> newCharts)
		{
			SkyDataPackage[] loadedCharts = environment.DataManager.GetPackages();

			// A count mismatch alone decides the result. With equal counts, both directions are
			// checked by filename ignoring case; for example, loaded {a, b} against new {a, c}
			// counts as different because b is not due.
			bool chartsAreDifferent = (loadedCharts.Length != newCharts.Count);
			if (!chartsAreDifferent)
			{
				foreach (SkyDataPackage package in loadedCharts)
				{
					if (!IsChartDueToBeLoaded(newCharts, package.Headers.Filename))
					{
						chartsAreDifferent = true;
						break;
					}
				}

				foreach (SkyDataHeaders chart in newCharts)
				{
					if (!IsChartLoaded(loadedCharts, chart.Filename))
					{
						chartsAreDifferent = true;
						break;
					}
				}
			}
			return chartsAreDifferent;
		}

		private void DoWork()
		{
			List<SkyDataHeaders> newCharts = pickupCharts;
			pickupCharts = null;

			// The snapshot is taken before loading, so the unload pass below considers only charts
			// loaded when the work started, never the ones just added.
			SkyDataPackage[] loadedCharts = environment.DataManager.GetPackages();

			// New charts are loaded before old ones are unloaded.
			foreach (SkyDataHeaders chart in newCharts)
			{
				if (!IsChartLoaded(loadedCharts, chart.Filename))
					using (Stream chartStream = new FileStream(chart.Filename, FileMode.Open, FileAccess.Read))
						environment.DataManager.LoadChart(chart, chartStream, true, true);
			}

			environment.DataManager.BackgroundLoadStatusUpdate(string.Empty);

			foreach (SkyDataPackage loadedChart in loadedCharts)
			{
				if (!IsChartDueToBeLoaded(newCharts, loadedChart.Headers.Filename))
					environment.DataManager.UnloadChart(loadedChart, true);
			}

			environment.DataManager.BackgroundLoadStatusFinish();
			// Cleared only after both passes, so triggers during the work return early.
			weBusy = false;
		}

		private bool IsChartDueToBeLoaded(IEnumerable<SkyDataHeaders> newCharts, string filename)
		{
			foreach (SkyDataHeaders chart in newCharts)
				if (StringComparer.InvariantCultureIgnoreCase.Compare(chart.Filename, filename) == 0)
					return true;
			return false;
		}

		public static bool IsChartLoaded(SkyDataPackage[] loadedCharts, string filename)
		{
			foreach (SkyDataPackage package in loadedCharts)
				if (StringComparer.InvariantCultureIgnoreCase.Compare(package.Headers.Filename, filename) == 0)
					return true;
			return false;
		}
	}
}
