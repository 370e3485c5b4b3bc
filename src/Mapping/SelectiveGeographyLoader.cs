using System;
using System.Threading;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The SelectiveGeographyLoader class is a kind of jigsaw piece in the overall
	/// geography loading machinery.
	/// </summary>
	/// <remarks>
	/// SelectiveGeographyLoader has two main roles: to decide when to call out to
	/// the RegionalGeographyLoader, and to pass geographical items read from files
	/// by the RegionalGeographyLoader back to the DataManager for representation in
	/// the main viewer.
	/// 
	/// The map advises it of the visible area and scale through
	/// AdviseMapClippingRegion whenever the user pans or zooms.
	/// 
	/// It listens to DataManager.BackgroundLoadingStatusChanged; no selective load
	/// is started until the background load has completed.
	/// 
	/// It listens to DataManager.PackagesChanged to know when the set of loaded
	/// packs changes.  When this happens, it reloads selectively.
	/// 
	/// When it sees that the map clipping region or the scale has changed enough,
	/// it stops the current load (if there is one), creates a new
	/// RegionalGeographyLoader with the current clipping region, scale, and set of
	/// resident geography files, and triggers a new selective load on a background
	/// thread.  No loads are started while a print job is in progress.
	/// 
	/// When loaded items are communicated back asynchronously to
	/// OnLoaderFinished, it takes them and passes them back to the
	/// DataManager to be loaded into the appropriate managers.  It remembers and
	/// unloads the previously loaded items from the managers.
	/// 
	/// Note just one thing here: when a a new selective load starts, it cancels any
	/// existing load in progress, it does not remove the geography and point
	/// geography loaded by the previous one until the new one completes.  This gives
	/// a much smoother map experience at the expense of the memory needed to hold
	/// both sets of geography at once during the interim.
	/// </remarks>
	internal class SelectiveGeographyLoader
	{
		DataManager dataManager;
		MappingOptions mappingOptions;

		EarthClippingRegion clippingRegion;
		/// <summary>
		/// NaN marks that no selective load has been made yet; AdviseMapClippingRegion treats it
		/// like a missing clipping region.
		/// </summary>
		float scale = float.NaN;
		object syncObject;
		bool ready;
		bool printing;

		RegionalGeographyLoader loader;

		List<EntityPackage<GeographyEntity>> loadedGeography;
		List<EntityPackage<PointGeography>> loadedPointGeography;
		List<EntityPackage<Town>> loadedTowns;

		//Distance by which the loaded region extends beyond the visible map on
		//each side, so that the user can pan around for some time without
		//triggering new reloads of selective geography.
		static double CLIPPINGREGIONLOADTHRESHOLD = 40.0;	// miles

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectiveGeographyLoader"/> class.
		/// </summary>
		public SelectiveGeographyLoader (DataManager dataManager, MappingOptions mappingOptions)
		{
			this.dataManager = dataManager;
			this.mappingOptions = mappingOptions;
			dataManager.BackgroundLoadingStatusChanged += OnBackgroundLoadingStatusChanged;
			dataManager.PackagesChanged += OnPackagesChanged;
			this.syncObject = new object ();
		}

		void OnPackagesChanged (object sender, EventArgs e)
		{
			if (clippingRegion != null)
				TriggerReload ();
		}

		void OnBackgroundLoadingStatusChanged (object sender, EventArgs e)
		{
			// Acts only on the first transition out of background loading; later status changes
			// leave ready set and trigger nothing.
			if (!this.ready && !dataManager.IsBackgroundLoading)
			{
				this.ready = true;
				if (clippingRegion != null)
					TriggerReload ();
			}
		}

		/// <summary>
		/// Advises the loader of the map's visible region and scale.  A new
		/// selective load is triggered when the region leaves the previously
		/// loaded area or the scale changes to another zoom level.
		/// </summary>
		/// <param name="mapClippingRegion">The region currently visible on the map.</param>
		/// <param name="pixelsPerMile">The map's pixels per mile.</param>
		/// <param name="scale">The map's current scale.</param>
		public void AdviseMapClippingRegion (EarthClippingRegion mapClippingRegion,
			double pixelsPerMile, double scale)
		{
			// Views zoomed out beyond 1:2,000,000 neither load nor change the stored region, so
			// the previous selective geography stays.
			if (scale > 2000000)
				return;

			// After this first-time block the region contains the map and the scale matches, so
			// the check below returns without a second reload.
			if ((clippingRegion == null) || Single.IsNaN (this.scale))
			{
				//No selective load yet, do it.
				this.clippingRegion = MakeEnlargedClippingRegion (
					mapClippingRegion, CLIPPINGREGIONLOADTHRESHOLD);
				this.scale = GetNextLargestScale (scale);
				TriggerReload ();
			}

			// Panning within the enlarged region, or zooming within the same fixed zoom step,
			// keeps the current load.
			if (clippingRegion.Contains (mapClippingRegion)
				&& GetNextLargestScale (scale) == this.scale)
				//No need to change pre-exising selective load.
				return;

			this.clippingRegion = MakeEnlargedClippingRegion (
				mapClippingRegion, CLIPPINGREGIONLOADTHRESHOLD);
			this.scale = GetNextLargestScale (scale);

			TriggerReload ();
		}

		/// <summary>
		/// Walks the fixed zoom sizes from the last entry down and returns the first that is no
		/// larger than scale, or any size up to 50,000. Falls back to the first entry when none
		/// qualifies.
		/// </summary>
		float GetNextLargestScale (double scale)
		{
			double[] mapScales = MapScaleUtilities.FixedZoomSizes;
			for (int i = mapScales.Length - 1; i >= 0; i--)
			{
				// Sizes of 50,000 and below are always accepted, so a very detailed scale never
				// goes below that step while walking down.
				if (mapScales[i] > scale && mapScales[i] > 50000)
					continue;

				return (float) mapScales[i];
			}

			return (float) mapScales[0];
		}

		void TriggerReload ()
		{
			// Before the initial background load finishes, or during printing, nothing starts; the
			// stored region and scale are kept so a later trigger loads them.
			if (ready == true && !printing)
				lock (syncObject)
				{
					// Detaching the handler before cancelling means a superseded loader that
					// completes anyway cannot push stale geography.
					CancelCurrentLoad ();

					// Null when no packs are loaded; then loader stays null and the previously
					// pushed geography remains on the map.
					this.loader = CreateGeographyLoader (this.clippingRegion, this.scale);
					if (loader != null)
					{
						Thread thread = new Thread (
							new ThreadStart (loader.Go));
						thread.Name = "Selective Geography Loader";
						thread.IsBackground = true;
						// Below normal priority keeps file reading from slowing the map's own
						// drawing.
						thread.Priority = ThreadPriority.BelowNormal;
						thread.Start ();
					}
				}
		}

		private void CancelCurrentLoad ()
		{
			if (loader != null)
			{
				loader.FinishedLoading -= OnLoaderFinished;
				loader.Cancel ();
				loader = null;
			}
		}

		/// <summary>
		/// Should be called at the beginning of a print job to prevent data
		/// manager changes affecting what's being printed.
		/// </summary>
		public void BeginPrintJob ()
		{
			// Set before taking the lock so a TriggerReload that acquires the lock next sees
			// printing and starts nothing.
			printing = true;
			lock (syncObject)
			{
				CancelCurrentLoad ();
			}
		}

		/// <summary>
		/// Only for use when printing, when loading needs to be synchronous.
		/// </summary>
		public void LoadSync (EarthClippingRegion clippingRegion, float scale)
		{
			// Runs on the caller's thread; its result reaches OnLoaderFinished while printing is
			// set and is pushed directly.
			RegionalGeographyLoader loader = CreateGeographyLoader (
				clippingRegion, scale);
			if (loader != null)
				loader.Go ();
		}

		/// <summary>
		/// Should be called when a print job is complete; the selective geography
		/// can hence be re-enabled.
		/// </summary>
		public void EndPrintJob ()
		{
			printing = false;
			// A region exists only if AdviseMapClippingRegion ran, so prints made before any map
			// view start no load.
			if (clippingRegion != null)
				//triggerreload only if there was previously a load
				TriggerReload ();
		}

		private RegionalGeographyLoader CreateGeographyLoader (
			EarthClippingRegion clippingRegion, float scale)
		{
			List<string> chartFiles = new List<string> ();

			foreach (SkyDataPackage pack in dataManager.GetPackages ())
			{
				chartFiles.Add (pack.Headers.Filename);
			}

			if (chartFiles.Count == 0)
				return null;

			RegionalGeographyLoader loader = new RegionalGeographyLoader (
				clippingRegion, chartFiles.ToArray (), scale);
			// The subscription is the only path by which results reach the data manager;
			// CancelCurrentLoad removes it again.
			loader.FinishedLoading += OnLoaderFinished;

			return loader;
		}

		void PushNewGeography (GeographyEntityEventArgs e)
		{
			// Removal and addition sit inside one Begin/EndChanges pair so the map never shows the
			// gap between old and new sets.
			dataManager.MapData.BeginChanges ();
			if (loadedGeography != null)
			{
				foreach (EntityPackage<GeographyEntity> pack in loadedGeography)
					dataManager.GeographyManager.RemovePackage (pack);
			}

			if (loadedPointGeography != null)
			{
				foreach (EntityPackage<PointGeography> pack in loadedPointGeography)
					dataManager.PointGeographyManager.RemovePackage (pack);
			}

			if (loadedTowns != null)
			{
				foreach (EntityPackage<Town> pack in loadedTowns)
					dataManager.WaypointManager.TownManager.RemovePackage (pack);
			}

			// Replaces the remembered sets so the next push removes exactly what this one adds.
			// Null lists from the event are allowed and skipped.
			loadedGeography = e.Geography;
			loadedPointGeography = e.PointGeography;
			loadedTowns = e.Towns;

			if (loadedGeography != null)
			{
				foreach (EntityPackage<GeographyEntity> pack in loadedGeography)
					dataManager.GeographyManager.AddPackage (pack);
			}

			if (loadedPointGeography != null)
			{
				foreach (EntityPackage<PointGeography> pack in loadedPointGeography)
					dataManager.PointGeographyManager.AddPackage (pack);
			}

			if (loadedTowns != null)
			{
				foreach (EntityPackage<Town> pack in loadedTowns)
					dataManager.WaypointManager.TownManager.AddPackage (pack);
			}

			dataManager.MapData.EndChanges ();
		}

		void OnLoaderFinished (object sender, GeographyEntityEventArgs e)
		{
			// During printing the new geography is applied immediately on the calling thread
			// rather than queued, so it is in place for the synchronous print load.
			if (printing)
			{
				PushNewGeography (e); // Print job contents better not have changed
				return;
			}

			// Results come from a worker thread; queuing hands the manager changes to the host
			// instead of making them on the loader thread.
			dataManager.Host.EnqueueOperation
				(new PelroZoAction (delegate
			{
				PushNewGeography (e);
			}), false);
		}

		EarthClippingRegion MakeEnlargedClippingRegion (EarthClippingRegion cr,
			double miles)
		{
			EarthPosition nw = new EarthPosition (cr.FurthestWest, cr.FurthestNorth);
			EarthPosition se = new EarthPosition (cr.FurthestEast, cr.FurthestSouth);

			// 315 and 135 degrees move the corners diagonally outward; e.g. 40 miles gives about
			// 28 miles of latitude and of east-west distance each.
			nw = GreatCircle.CalculatePosition (nw, 315, miles);
			se = GreatCircle.CalculatePosition (se, 135, miles);

			//See if we've wrapped round past 180 degrees; clamp it if so
			if (se.LongitudeInDegrees < cr.FurthestEast)
				se.LongitudeInDegrees = 180;
			// Moving west past -180 wraps to a positive longitude greater than the original west
			// edge, which this detects.
			if (nw.LongitudeInDegrees > cr.FurthestWest)
				nw.LongitudeInDegrees = -180;

			return new EarthClippingRegion (nw.LongitudeInDegrees, nw.LatitudeInDegrees,
				se.LongitudeInDegrees, se.LatitudeInDegrees);
		}

		#region static methods

		/// <summary>
		/// True if the file should be loaded at the given scale within the given
		/// clipping region, judged by its name and any scale or coordinate
		/// controls embedded in it.
		/// </summary>
		/// <param name="filename">The packed file name.</param>
		/// <param name="scale">The scale being loaded.</param>
		/// <param name="clippingRegion">The region being loaded.</param>
		public static bool ShouldSelectivelyLoadAtScale
			(string filename, float scale, EarthClippingRegion clippingRegion)
		{
			if (filename == null)
				throw new ArgumentNullException ("filename");
			if (clippingRegion == null)
				throw new ArgumentNullException ("clippingRegion");

			// These name fragments are matched case-sensitively, unlike the suffix checks below.
			if (filename.IndexOf (".secondaryroad.") != -1 ||
				filename.IndexOf (".sliproad.") != -1 ||
				filename.IndexOf (".roadlabels.") != -1 ||
				filename.IndexOf (".tinyriver.") != -1)
				//Suppress minor roads, road number signs and tiny rivers.
				return false;

			if (filename.IndexOf (".towns") != -1)
				return false;

			// Beyond 1:1,000,000 only lakes, water shapes and trees are kept, whatever their scale
			// or coordinate controls say.
			if (scale > 1000000)
				return filename.EndsWith (".LAKES.SKG",
					StringComparison.InvariantCultureIgnoreCase)
					|| filename.EndsWith (".water.shapes.skg",
					StringComparison.InvariantCultureIgnoreCase)
					|| filename.IndexOf (".trees.",
					StringComparison.InvariantCultureIgnoreCase) != -1;


			// The control text runs from '(' to the next '.', so a name like
			// "x.z(LE500)(G100).skg" yields "(LE500)(G100)"; every group must pass.
			int pos = filename.IndexOf (".z(",
				StringComparison.InvariantCultureIgnoreCase);
			if (pos != -1)
			{
				int end = filename.IndexOf ('.', pos + 1);
				if (end != -1)
				{
					string scaleControls = filename.Substring (pos + 2, end - pos - 2);
					if (! ScaleMatchesControls (scale, scaleControls))
						return false;
				}
			}

			pos = filename.IndexOf (".c(",
				StringComparison.InvariantCultureIgnoreCase);
			if (pos != -1)
			{
				int end = filename.IndexOf (")", pos + 1);
				if (end != -1)
				{
					string coordControls = filename.Substring (pos + 3, end - pos - 3);
					string[] coords = coordControls.Split (',');
					int[] ci = new int[4];
					if (coords.Length == 4
						&& FlightPlan.TryParseInt (coords[0], out ci[0])
						&& FlightPlan.TryParseInt (coords[1], out ci[1])
						&& FlightPlan.TryParseInt (coords[2], out ci[2])
						&& FlightPlan.TryParseInt (coords[3], out ci[3]))
					{
						// The four integers read as west, south, width and height: c(10,50,2,3)
						// gives west 10, north 53, east 12, south 50.
						EarthClippingRegion control = new EarthClippingRegion
							(ci[0], ci[1] + ci[3], ci[0] + ci[2], ci[1]);
						if (! clippingRegion.IntersectsWith (control))
							return false;
					}
				}
			}

			return true;
		}

		private static bool ScaleMatchesControls (float scale, string scaleControls)
		{
			int pos = 0;
			int p; // temp
			while (pos < scaleControls.Length)
			{
				// Anything between groups other than '(' rejects the file rather than being
				// skipped.
				if (scaleControls[pos] != '(')
					return false;

				p = scaleControls.IndexOf (')', pos);
				if (p == -1)
					return false;
				string subControl = scaleControls.Substring (pos + 1, p - pos - 1);
				pos = p + 1;

				// Starts at index 1 because the first character is always part of the comparator;
				// "GE250" splits into "GE" and 250.
				p = 1; // From [1] to skip the 'L' or 'G'!
				for (; p < subControl.Length; p++)
				{
					if (char.IsDigit (subControl, p))
						break;
				}

				if (p == subControl.Length)
					return false;

				string comparator = subControl.Substring (0, p);
				float scaleLimit;
				try
				{
					scaleLimit = Single.Parse (subControl.Substring (p),
						CultureInfo.InvariantCulture);
				}
				catch
				{
					return false;
				}
				// Limits are written in thousands: LE500 means scale no greater than 500,000.
				scaleLimit *= 1000;

				// An unrecognised comparator imposes no limit and the group passes.
				switch (comparator)
				{
					case "LE":
						if (scale > scaleLimit)
							return false;
						break;
					case "L":
						if (scale >= scaleLimit)
							return false;
						break;
					case "GE":
						if (scale < scaleLimit)
							return false;
						break;
					case "G":
						if (scale <= scaleLimit)
							return false;
						break;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false for all files except .BUILTUP.SKG, .LAKES.SKG, .RIVERS.SKG,
		/// .RIVERS.SKG2, .RIVERS2.SKG, .TREES.SKG, .TREES.SKG2, .ROADS.SKG, .ROADS2.SKG,
		/// .RAILWAYS.SKG, .POINTS.SKG, .SHAPES.SKG, .SAND.SKG,
		/// and .SELECTIVE.TOWNS.
		/// </summary>
		/// <param name="filename">The file being considered for selective loading.</param>
		public static bool CanBeLoadedSelectively (string filename)
		{
			if (filename.EndsWith(".TREES.SKG2", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".RIVERS.SKG2", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".TREES.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".RIVERS.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".RIVERS2.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".BUILTUP.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".LAKES.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".ROADS.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".ROADS2.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".RAILWAYS.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".POINTS.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".SHAPES.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".SAND.SKG", StringComparison.InvariantCultureIgnoreCase))
				return true;

			if (filename.EndsWith(".SELECTIVE.TOWNS", StringComparison.InvariantCultureIgnoreCase))
				return true;

			return false;
		}

		#endregion
	}
}
