using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using System.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using System.Threading;
using Garvelix.PelroZo.Drawing;
using System.IO;
using System.Globalization;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// This class manages thread-based rendering of terrain tiles.
	/// An instance of this class is the main interface with the PelroZo
	/// file system cache.
	/// </summary>
	internal class TerrainTileEngine : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance with the specified data manager.
		/// </summary>
		/// <param name="dataManager">The data manager providing the terrain data.</param>
		/// <param name="dataManagerHost">The data manager host used to invalidate the map.</param>
		public static TerrainTileEngine CreateAsynchronous(DataManager dataManager, IDataManagerHost dataManagerHost)
		{
			return new TerrainTileEngine(dataManager, false) { dataManagerHost = dataManagerHost };
		}

		/// <summary>
		/// Creates a new instance that renders terrain in an inline and
		/// blocking fashion. This synchronous version only exists to serve
		/// obsolete versions of PelroZo.
		/// </summary>
		/// <param name="dataManager">The data mamanger providing the terrain data.</param>
		public static TerrainTileEngine CreateSynchronous(DataManager dataManager)
		{
			TerrainTileEngine engine = new TerrainTileEngine(dataManager, true);
			return engine;
		}
		/// <summary>
		/// Constructs a new instance with the specified data manager.
		/// </summary>
		/// <param name="dataManager">The data manager providing the terrain data.</param>
		/// <param name="synchronous">Whether to process synchronously or asynchronous.</param>
		private TerrainTileEngine(DataManager dataManager, bool synchronous)
		{
			// The thread is only started for the delayed schedule, so evt stays null in
			// synchronous mode and FetchTile draws inline instead of queuing.
			this.dataManager = dataManager;
			this.renderingSchedule = synchronous ? TerrainRenderingSchedule.Immediate : TerrainRenderingSchedule.Delayed;

			neededTiles = new List<TerrainTileAddress>();
			tiles = new Dictionary<TerrainTileAddress, TerrainTileEntry>();

			// Both handlers drop every in-memory tile, because tiles drawn from old terrain data
			// or with an old renderer's colours are no longer valid. Dispose must unsubscribe
			// them.
			dataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnTerrainDataAvailabilityChanged;
			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;

			// in synchronous mode, we don't want the extra thread, and we need the rendering
			// pipeline workflow to be exactly as outdated versions of PelroZo require it to
			// be (e.g. renderer in use is updated when, which happens inside the drawing
			// operation being when in a background thread that quick switch would break things)
			if (!synchronous)
			{
				evt = new AutoResetEvent(false);
				// Lowest priority keeps tile rendering from competing with the UI thread.
				// IsBackground lets the process exit even if the loop is still waiting.
				new Thread(Calculate) { Name = "Terrain Rendering", Priority = ThreadPriority.Lowest, IsBackground = true }.Start();
			}
		}
		#endregion // Constructors

		#region Dispose

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		public void Dispose()
		{
			dataManager.TerrainElevation.TerrainDataAvailabilityChanged -= OnTerrainDataAvailabilityChanged;
			ChartRenderer.ChartRendererChanged -= OnChartRendererChanged;
			if (evt != null)
			{
				// The flag is set before waking the thread so that Calculate sees it right after
				// WaitOne returns and exits instead of starting another cycle.
				disposed = true;
				evt.Set();
			}
		}
		#endregion // Dispose


		#region Methods & Properties

		private TerrainRenderingSchedule renderingSchedule = TerrainRenderingSchedule.Delayed;

		/// <summary>
		/// Gets whether tiles are rendered immediately or queued for the rendering thread.
		/// </summary>
		public TerrainRenderingSchedule RenderingSchedule
		{
			get { return renderingSchedule; }
		}

		#region DynamicTerrain
		public DynamicTerrainBase DynamicTerrain
		{
			get { return dynamicTerrain; }
			set
			{
				if (value != dynamicTerrain)
				{
                    if (dynamicTerrain != null)
                    {
                        // The old source is unhooked first so its redraw requests cannot reach
                        // this engine after the switch.
                        dynamicTerrain.TilesNeedRedrawing -= OnDynamicTilesNeedRedrawing;
                    }

					dynamicTerrain = value;

					// The running cycle is cancelled and awaited before the cache is cleared, so
					// the thread cannot insert a tile coloured by the previous dynamic terrain.
					CancelTerrainOperation();
					ClearCache();
					OnTilesChanged(EventArgs.Empty);

                    if (dynamicTerrain != null)
                    {
                        dynamicTerrain.TilesNeedRedrawing += OnDynamicTilesNeedRedrawing;
                    }
				}
			}
		}

        void OnDynamicTilesNeedRedrawing(object sender, EventArgs e)
        {
            // The tiles are kept here rather than cleared. FetchTile re-queues any tile whose
            // CacheToken no longer matches, so the old image is shown until its replacement is
            // ready.
            CancelTerrainOperation();
            OnTilesChanged(EventArgs.Empty);
        }

		#endregion // DynamicTerrain


		#region CacheDirectory
		/// <summary>
		/// Gets or sets the directory to use as disk cache.
		/// </summary>
		public string CacheDirectory
		{
			get { return cacheDirectory; }
			set
			{
				// Only the change from one non-null directory to another is rejected. Setting null
				// is always allowed, which is how CacheTile turns disk caching off after a failed
				// save.
				if (value != null && cacheDirectory != null)
				{
					throw new InvalidOperationException();
				}
				cacheDirectory = value;
			}
		}

		public static void DeleteAllCachedImages()
		{
			string terrainCacheFolderPath = StorageServices.Instance.TerrainCachePath;
			if (Directory.Exists(terrainCacheFolderPath))
			{
				string[] scaleDirectories = Directory.GetDirectories(terrainCacheFolderPath);
				foreach (string scaleDirectory in scaleDirectories)
				{
					string[] cachedFiles = Directory.GetFiles(scaleDirectory);
					foreach (string cachedFile in cachedFiles)
					{
						DeleteCachedFile(cachedFile);
					}
				}
			}
		}

		public static void DeleteOldCachedImages()
		{
			string terrainCacheFolderPath = StorageServices.Instance.TerrainCachePath;
			if (Directory.Exists(terrainCacheFolderPath))
			{
				try
				{
					string[] scaleDirectories = Directory.GetDirectories(terrainCacheFolderPath);
					foreach (string scaleDirectory in scaleDirectories)
					{
						string[] cachedFiles = Directory.GetFiles(scaleDirectory);
						foreach (string cachedFile in cachedFiles)
						{
							// the version is encoded in the file name,
							// i.e. 'x,y,scale,version'
							string fileName = Path.GetFileNameWithoutExtension(cachedFile);
							string[] fileNameParts = fileName.Split(',');
							// File names are expected to be 'x,y,chartName,version', so any name
							// without exactly four comma-separated parts is deleted.
							if (fileNameParts.Length != 4)
							{
								// some dated file naming convention, nuke anyway
								DeleteCachedFile(cachedFile);
							}
							else
							{
								int version;
								// A version that does not parse leaves the file in place. Only a
								// parsed version lower than codeVersion causes deletion.
								if (TryParseInt(fileNameParts[3], out version))
								{
									if (version < codeVersion)
									{
										DeleteCachedFile(cachedFile);
									}
								}
							}
						}
					}
				}
				catch (IOException)
				{
					// some were not deleteable
				}
			}
		}

		/// <summary>
		/// Tries to parse an integer from a string. Returns 0 when it fails.
		/// </summary>
		/// <param name="s">The string to parse.</param>
		/// <param name="result">The variable to store the result in.</param>
		/// <returns>True if the parse function succeeded, else false.</returns>
		private static bool TryParseInt(string s, out int result)
		{
			try
			{
				result = int.Parse(s);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		private static void DeleteCachedFile(string file)
		{
			try
			{
				System.IO.File.Delete(file);
			}
			catch
			{
				// tile may have been loaded/locked
			}
		}
		#endregion // CacheDirectory


		#region Caching Related Methods

        private TerrainTileEntry LoadCachedImage(TerrainTileAddress tileAddress, ChartRenderer chartRenderer)
        {
			// Each scale has its own sub-folder named with two decimals, e.g. 12.5 pixels per mile
			// gives "12.50".
			string scaleString = tileAddress.PixelsPerMile.ToString("f2");
            string fileNameWithoutExtension = GetCacheFilenameWithoutExtension(tileAddress, chartRenderer);
            string path = Path.Combine(CacheDirectory, scaleString);
            path = Path.Combine(path, fileNameWithoutExtension);

            // PNG is the format written by CacheTile. BMP is still accepted on read.
            Bitmap image = LoadImageFromDiskIfAvailable(path + ".png");
			if (image == null)
			{
				image = LoadImageFromDiskIfAvailable(path + ".bmp");
			}

			if (image != null)
			{
				return new TerrainTileEntry(image, true, chartRenderer, tileAddress);
			}

            return null;
        }

        private Bitmap LoadImageFromDiskIfAvailable(string path)
        {
            if (File.Exists(path))
            {
                try
                {
					Bitmap bmp = new Bitmap(path);
					return bmp;
                }
                catch
                {
                    // we may collide with another thread saving this again, and in that case
                    // we'll throw since we cannot read the file.
                }
            }
            return null;
        }

        private string GetCacheFilenameWithoutExtension(TerrainTileAddress address, ChartRenderer chartRenderer)
        {
            // Every chart renderer gets its own file name, e.g. short name "vfr" gives "rmp.vfr".
            // An empty short name gives plain "rmp".
            string chartName = "rmp";
            if (chartRenderer.ShortName.Length != 0)
            {
                chartName = chartName + "." + chartRenderer.ShortName;
            }

            return address.X.ToString(CultureInfo.InvariantCulture) + "," +
                   address.Y.ToString(CultureInfo.InvariantCulture) + "," +
                   chartName + "," +
                   codeVersion.ToString(CultureInfo.InvariantCulture);
        }

        private bool SaveImageToDisk(Image image, string path)
        {
            try
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(path), ".png") == 0)
                {
                    image.Save(path, ImageFormat.Png);
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(path), ".bmp") == 0)
                {
                    image.Save(path, ImageFormat.Bmp);
                }
                else
                {
                    throw new NotSupportedException();
                }
				return true;
            }
            catch (Exception)
            {
				// we may collide with another thread or process saving this again, and
				// in that case we'll throw. It's safe to just ignore.
				return false;
            }
        }

        bool CacheTile(TerrainTileAddress address, Bitmap image, ChartRenderer chartRenderer)
        {
            if (CacheDirectory != null)
            {
				string scaleString = address.PixelsPerMile.ToString("f2");
                string path = Path.Combine(CacheDirectory, scaleString);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string fileNameWithoutExtension = GetCacheFilenameWithoutExtension(address, chartRenderer);
                string pngPath = Path.Combine(path, fileNameWithoutExtension + ".png");

				// After one failed save, disk caching is disabled for the rest of this instance's
				// life rather than retried for every tile.
				if (!SaveImageToDisk(image, pngPath))
				{
					CacheDirectory = null;
				}
			}
			return false;
        }

        #endregion // Caching Related Methods


		/// <summary>
        /// This event should be raised whenever the set of tiles changes,
        /// either because tiles have been rendered, because tiles have been thrown
        /// out etc. The hosting map should subscribe to this event, and invalidated
        /// itself when the event fires.
		/// </summary>
		public event System.EventHandler TilesChanged;

        private void OnChartRendererChanged(object sender, EventArgs e)
        {
            ClearCache();
            OnTilesChanged(EventArgs.Empty);
        }

        private void OnTerrainDataAvailabilityChanged(object sender, EventArgs e)
        {
            ClearCache();
            OnTilesChanged(EventArgs.Empty);
        }

		/// <summary>
		/// Forgets about all currently cached tiles.
		/// </summary>
		public void ClearCache()
		{
			lock (sync)
			{
				// While a frame is being drawn, its tiles must not be disposed. The clearance is
				// deferred to OnAfterRender.
				if (inDrawingOperation)
				{
					pendingCacheClearance = true;
				}
				else
				{
					if (tiles.Count > 0)
					{
						foreach (TerrainTileEntry tile in tiles.Values)
						{
							tile.Dispose();
						}
						tiles.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="TilesChanged" /> event.
		/// </summary>
		/// <param name="e">Arguments associated with the event.</param>
		protected virtual void OnTilesChanged(EventArgs e)
		{
			if (TilesChanged != null)
			{
				// When a host is set, the event is marshalled through the host queue because it is
				// raised from the rendering thread as well as from the caller's thread.
				if (dataManagerHost == null)
				{
					TilesChanged(this, e);
				}
				else
				{
					dataManagerHost.EnqueueOperation(new PelroZoAction(delegate { TilesChanged(this, e); }), false);
				}
			}
		}


		/// <summary>
		/// Cancels any pending or active rendering of terrain tiles.
		/// </summary>
		public void CancelTerrainOperation()
		{
			lock (sync)
			{
				// The flag is set under the lock so it cannot interleave with Calculate resetting
				// it at the start of a cycle.
				cycleCancelled = true;
			}
			// This returns only once the thread is back waiting. Callers that must not race a tile
			// insert depend on that.
			while (cycleRunning)
			{
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Informatorms the instance that the terrain tiles will soon be drawn.
		/// </summary>
		public void OnBeforeRender(MercatorProjection projection)
		{
			lock (sync)
			{
				inDrawingOperation = true;
				clippingRegion = projection.ClippingRegion;
				// The keys are copied first because removing entries while enumerating the
				// dictionary would throw.
				TerrainTileAddress[] addresses = new TerrainTileAddress[tiles.Count];
				tiles.Keys.CopyTo(addresses, 0);

				foreach (TerrainTileAddress address in addresses)
				{
					// Tiles that no longer intersect the visible region are freed, which bounds
					// memory to roughly one screen of tiles.
					if (!projection.ClippingRegion.IntersectsWith(address.CalculateCoverageArea()))
					{
						tiles[address].Dispose();
						tiles.Remove(address);
					}
				}

				// Requests from the previous frame are dropped. FetchTile calls during this frame
				// rebuild the list.
				neededTiles.Clear();
				cycleCancelled = true;
			}
			while (cycleRunning)
			{
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Informs the instance that terrain tiles have been drawn.
		/// The argument informs the instance whether the drawing was cancelled,
		/// in which case it will ignore any requests for tiles it has received
		/// while they were being drawn.
		/// </summary>
		public void OnAfterRender(bool cancelled)
		{
			lock (sync)
			{
				if (cancelled)
				{
					neededTiles.Clear();
				}
				else
				{
					if (neededTiles.Count > 0 && evt != null)
					{
						// The thread is woken only after a completed frame, so it renders exactly
						// the tiles that frame asked for.
						evt.Set();
					}
				}
			}
			// This is cleared outside the lock, and ClearCache then re-takes the lock to perform
			// the deferred clearance.
			inDrawingOperation = false;
			if (pendingCacheClearance)
			{
				pendingCacheClearance = false;
				ClearCache();
			}
		}

		/// <summary>
		/// Gets the set of rendered tiles. This is used to determine what tiles
		/// to draw while the rendering engine is busy rendering missing ones.
		/// </summary>
		public IEnumerable<TerrainTileEntry> Tiles
		{
			get { return tiles.Values; }
		}

		/// <summary>
		/// This method is the thread process in which terrain tiles are comptued and cached.
		/// </summary>
		private void Calculate()
		{
			while (!disposed)
			{
				// This is reset before waiting so that CancelTerrainOperation and OnBeforeRender
				// stop spinning while the thread is idle.
				cycleRunning = false;
				evt.WaitOne();
				if (disposed)
				{
					return;
				}
				cycleRunning = true;

				TerrainTileAddress[] addresses;
				lock (sync)
				{
					// The event is reset and the request list is taken in one step under the lock,
					// so a request added after this point sets the event again and gets its own
					// cycle.
					evt.Reset();
					addresses = new TerrainTileAddress[neededTiles.Count];
					neededTiles.CopyTo(addresses);
					neededTiles.Clear();
					cycleCancelled = false;
				}

				foreach (TerrainTileAddress address in addresses)
				{
					// The renderer is read per tile, so a renderer switch mid-cycle affects only
					// later tiles. OnChartRendererChanged then clears them anyway.
					ChartRenderer chartRenderer = ChartRenderer.Current;
					TerrainTileEntry tile = DrawTile(address, chartRenderer);
					lock (sync)
					{
						// A cancelled cycle discards the tile just drawn instead of inserting it.
						// The tile may be null if DrawTile noticed the cancellation.
						if (cycleCancelled)
						{
							break;
						}
						TerrainTileEntry old;
						if (tiles.TryGetValue(address, out old))
						{
							// The replaced entry is disposed here because nothing else holds a
							// reference that would free its bitmap.
							old.Dispose();
						}
						tiles[address] = tile;
					}
				}
				if (!cycleCancelled && !disposed)
				{
					OnTilesChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Retrieves a terrain tile for use during drawing, and initiates
		/// rendering of the tile if it's not available.
		/// </summary>
		/// <param name="tileAddress">The tile to fetch.</param>
		/// <returns>A rendered tile, or null.</returns>
		public TerrainTileEntry FetchTile(TerrainTileAddress tileAddress)
		{
			// if someone changes scale, hell has broken lose and we need
			// to discard all caches
			if (tileAddress.PixelsPerMile != lastScale)
			{
				lock (sync)
				{
					lastScale = tileAddress.PixelsPerMile;
					TerrainTileAddress[] addresses = new TerrainTileAddress[tiles.Count];
					tiles.Keys.CopyTo(addresses, 0);

					foreach (TerrainTileAddress address in addresses)
					{
						if (address.PixelsPerMile != lastScale)
						{
							tiles[address].Dispose();
							tiles.Remove(address);
						}
					}
				}
			}

			TerrainTileEntry tile;
			lock (sync)
			{
				if (tiles.TryGetValue(tileAddress, out tile))
				{
					// if the action set has changed, we want to redraw the tile,
					// however, as we know we got a chart renderer then, we can
					// just add the request to the current list
					if (DynamicTerrain != null &&
						tile.CacheToken != DynamicTerrain.CacheToken &&
						!neededTiles.Contains(tileAddress))
					{
						neededTiles.Add(tileAddress);
					}
					// note that this only works because we handled clearance beforehand.
					return tile;
				}
			}


			// Disk files carry no CacheToken, so they are bypassed while dynamic terrain colours
			// tiles.
			if (CacheDirectory != null && DynamicTerrain == null)
			{
				tile = LoadCachedImage(tileAddress, ChartRenderer.Current);
				if (tile != null)
				{
					// note that lack of a token does not break this, as the null token won't match...
					lock (sync)
					{
						tiles[tileAddress] = tile;
					}
					return tile;
				}
			}

			// should only be used under controlled conditions
			if (RenderingSchedule == TerrainRenderingSchedule.Immediate)
			{
				// sync should not be used
				cycleCancelled = false;
				TerrainTileEntry entry = DrawTile(tileAddress, ChartRenderer.Current);
				tiles[tileAddress] = entry;
				return entry;
			}
				// otherwise queue for processing
			else
			{
				lock (sync)
				{
					if (!neededTiles.Contains(tileAddress))
					{
						neededTiles.Add(tileAddress);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Draws a terrain tile, presumably in a thread other than the
		/// drawing thread, and frees the resources of the addressed tile from
		/// the current set.
		/// </summary>
		/// <param name="tileAddress">The tile to draw.</param>
		private TerrainTileEntry DrawTile(TerrainTileAddress tileAddress,
			ChartRenderer chartRenderer)
		{
			MercatorProjection projection = new MercatorProjection(ScaledRendering.DotsPerInch) { PixelsPerMile = tileAddress.PixelsPerMile };
			// Tile indices are in 300-pixel tiles, so tile (2, 3) starts at pixel (600, 900).
			int x = tileAddress.X * TILESIZE;
			int y = tileAddress.Y * TILESIZE;
			int boxSize = TerrainTileEngine.boxSize;
			// Terrain is sampled once per 2-pixel box: 300 / 2 + 1 = 151 samples per side. The
			// extra sample covers the tile's far edge.
			int pixelWidth = (TILESIZE / boxSize) + 1;
			int pixelHeight = (TILESIZE / boxSize) + 1;

			bool completeData = true;
			bool someData = false;
			Bitmap bitmap = new Bitmap(pixelWidth, pixelHeight, PixelFormat.Format32bppRgb);
			BitmapData bmpData = bitmap.LockBits(
				new Rectangle(0, 0, pixelWidth, pixelHeight),
				ImageLockMode.WriteOnly,
				PixelFormat.Format32bppRgb);

			IntPtr memory = bmpData.Scan0;
			// positions is static and shared by all instances, so filling it and reading it back
			// must both happen under arraySync.
			lock (arraySync)
			{
				if (positions == null || positions.GetUpperBound(0) + 3 != pixelWidth ||
					positions.GetUpperBound(1) + 3 != pixelHeight)
				{
					positions = new float[pixelWidth + 2, pixelHeight + 2];
				}
				DrawTileReliefShaded(chartRenderer, projection, x, y, pixelWidth, pixelHeight,
					ref completeData, ref someData, memory);
			}

			// A cancelled draw may have left rows unwritten, so the bitmap is discarded rather
			// than cached or returned.
			if (cycleCancelled)
			{
				bitmap.UnlockBits(bmpData);
				bitmap.Dispose();
				return null;
			}

			int token = DynamicTerrain != null ? DynamicTerrain.CacheToken : 0;

			bitmap.UnlockBits(bmpData);
			// Only tiles with no missing elevations go to disk. A partial tile is kept in memory
			// so it can be redrawn when data arrives.
			if (completeData && DynamicTerrain == null)
			{
				CacheTile(tileAddress, bitmap, chartRenderer);
			}
			return new TerrainTileEntry(bitmap, completeData, chartRenderer, tileAddress) { CacheToken = token };
		}

		private static float[,] positions;
		private static object sync = new object();
		private static object arraySync = new object();
		public const int TILESIZE = 300;
        static int codeVersion = 3;

		private unsafe void DrawTileReliefShaded(ChartRenderer chartRenderer,
			MercatorProjection projection, int tileX, int tileY, int pixelWidth, int pixelHeight,
			ref bool completeData, ref bool someData, IntPtr memory)
		{
			EarthPosition bottomLeft = projection.LocalToWorldCore(
				new PointF(tileX - TerrainTileEngine.boxSize, tileY)); // 1 horizontal box smaller than tile
			EarthPosition topRight = projection.LocalToWorldCore(
				new PointF(tileX + pixelWidth * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize,
				tileY + pixelWidth * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize));
			EarthPosition logicalTopLeft = projection.LocalToWorldCore(
				new PointF(tileX, tileY));
			EarthPosition logicalBottomLeft = projection.LocalToWorldCore(
				new PointF(tileX, tileY + TerrainTileEngine.boxSize));

			// for terrain interpolation we need to know the resolution
			// which depends on the distance of the two points
			double arcMinutes =
				(logicalTopLeft.LongitudeInDegrees - bottomLeft.LongitudeInDegrees) * 60;
			double offsetRight =
				(bottomLeft.LatitudeInDegrees - logicalBottomLeft.LatitudeInDegrees) * 60;

			// we use the tile center to optimize
			EarthPosition optimizationPosition = projection.LocalToWorldCore(
				new PointF(tileX + pixelWidth / 2 * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize * 0.5f,
				tileY + pixelHeight / 2 * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize * 0.5f));

			// due to no round nose use, we index by min. since the data is
			// for precision, we don't care that much.
			InterpolatedTerrainElevationProvider terrainData =
				dataManager.TerrainElevation.BeginInterpolatedData(
				optimizationPosition, Math.Min(arcMinutes, offsetRight));

			// The distances are multiplied by 6076.12 feet per nautical mile, so the gradients
			// below compare feet of height with feet of ground.
			double gridWidthInFeet = GreatCircle.CalculateDistance(bottomLeft, logicalTopLeft) * 6076.12;
			double gridHeightInFeet = GreatCircle.CalculateDistance(bottomLeft, logicalBottomLeft) * 6076.12;

			// The first 2 iterations ensure that we actually always have 1 box extra to aid
			// computation of height gradients...
			for (int y = -1; y < pixelHeight + 1; y++)
			{
				float sampleY = tileY + y * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize * 0.5f;
				float rowLatitude = (float)projection.LocalToWorldCore(new PointF(tileX, sampleY)).LatitudeInDegrees;

				// This is an optimization for slow terrain data access; it doesn't stop the rendering,
				// just makes it a little faster
				try
				{
					// Failing to optimize only slows sampling, so errors are swallowed or logged
					// and the row is still sampled.
					terrainData.OptimizeForInterpolationAlongLatitude(rowLatitude, bottomLeft.LongitudeInDegrees, topRight.LongitudeInDegrees);
				}
				catch (IOException)
				{
					// tryng to work with really bad SD cards...
				}
				catch (Exception ex)
				{
					CrashReporter.LogException(ex, "Optimizing for Terrain Interpolation " +
						rowLatitude + ", " + bottomLeft.LongitudeInDegrees + ", " + topRight.LongitudeInDegrees);
				}

				for (int x = -1; x < pixelWidth + 1; x++)
				{
					EarthPosition actual =
						projection.LocalToWorldCore(new PointF(tileX + x * TerrainTileEngine.boxSize + TerrainTileEngine.boxSize * 0.5f, sampleY));
					try
					{
						positions[x + 1, y + 1] = terrainData.GetTerrainElevation(actual);
					}
					catch
					{
						// A failed read counts as missing data, like a NaN returned by the
						// provider.
						positions[x + 1, y + 1] = float.NaN;
					}

					if (float.IsNaN(positions[x + 1, y + 1]))
					{
						completeData = false;
					}
					else if (!someData)
					{
						someData = true;
					}
				}
			}

			double scale = projection.Scale;

			int* pixels = (int*)memory.ToPointer();
			int width = pixelWidth;
			for (int y = 0; y < pixelHeight; y++)
			{
				for (int x = 0; x < pixelWidth; x++)
				{
					Color color = DynamicTerrain != null ?
						DynamicTerrain.GetTerrainColor(positions[x + 1, y + 1]) :
						GetTerrainColor(chartRenderer, scale, positions[x + 1, y + 1]);

					if (!float.IsNaN(positions[x + 1, y + 1]))
					{
						// Central differences over two grid steps. A NaN neighbour makes the shade
						// NaN, and that pixel is then left unshaded.
						double hGrad = (positions[x + 2, y + 1] - positions[x, y + 1]) / (2 * gridWidthInFeet);
						double vGrad = (positions[x + 1, y] - positions[x + 1, y + 2]) / (2 * gridHeightInFeet);
						// The light comes from the upper left. Flat ground gives 0.5, and the
						// value is clamped to 0..1.
						double shadingDegree = Math.Max(0, Math.Min(1, (1 + hGrad - vGrad) / 2));

						// This compresses 0..1 into about 0.167..0.833 to soften the relief. E.g.
						// 1.0 becomes 0.833, which blends 50% toward white, and 0.0 becomes 0.167,
						// which darkens by about 85.
						shadingDegree = (shadingDegree - 0.5) / 1.5 + 0.5;

						if (!double.IsNaN(shadingDegree))
						{
							if (shadingDegree < 0.5)
							{
								color = ColorUtility.AdjustColorBrightness(color, (int)((0.5 - shadingDegree) * -255));
							}
							else
							{
								color = ColorUtility.InterpolateColors(color, ColorUtility.White, (float)(shadingDegree - 0.5) * 1.5f);
							}
						}
					}
					else
					{
						// Missing data is drawn as a checkerboard of 15-sample squares (30
						// pixels), with alternate squares darkened by 10.
						if (y / 15 % 2 == 0)
						{
							if (x / 15 % 2 == 1)
							{
								color = ColorUtility.AdjustColorBrightness(color, -10);
							}
						}
						else
						{
							if (x / 15 % 2 == 0)
							{
								color = ColorUtility.AdjustColorBrightness(color, -10);
							}
						}
					}
					// Format32bppRgb ignores the top byte, so only blue, green and red are packed
					// into the low three bytes.
					pixels[y * width + x] = color.B + (color.G << 8) + (color.R << 16);
				}
				// Cancellation is checked once per row, so a cancel takes effect within one row of
				// work.
				if (cycleCancelled)
				{
					return;
				}
			}
		}

		public static readonly Color TerrainMissingColor = Color.FromArgb(255, 234, 243);

		private Color GetTerrainColor(ChartRenderer chartRenderer, double scale, double elevation)
		{
			int interval = 50;

			// The lookup is rebuilt only when the renderer or the scale changes. It holds 400
			// entries of 50 ft each, covering 0 to 19,950 ft.
			if (terrainColorLookup == null || cachedChartRenderer != chartRenderer || scale != cachedScale)
			{
				terrainColorLookup = new Color[400];
				int colorIndex = 0;
				KeyValuePair<int, Color>[] pairs = chartRenderer.GetTerrainColors(scale);
				for (int elevation2 = 0; elevation2 < 20000; elevation2 += interval)
				{
					// Each band takes the first colour whose key is above the band's lower edge.
					// E.g. keys 500 and 1000 give 0 to 450 ft the first colour.
					while (colorIndex < pairs.Length && pairs[colorIndex].Key <= elevation2)
					{
						colorIndex++;
					}
					if (colorIndex < pairs.Length)
					{
						terrainColorLookup[elevation2 / interval] = pairs[colorIndex].Value;
					}
					else
					{
						terrainColorLookup[elevation2 / interval] = ColorUtility.FromArgb(128, 0, 128);
					}
				}
				cachedChartRenderer = chartRenderer;
				cachedScale = scale;
			}
			if (double.IsNaN(elevation))
			{
				return TerrainMissingColor;
			}
			if (elevation < 0)
			{
				elevation = 0;
			}
			// Negative elevations are clamped to sea level. E.g. 1,234 ft gives index 24, the
			// 1,200 ft band. Anything at or above 20,000 ft falls through to the magenta-like
			// fallback colour.
			int index = (int)elevation / interval;
			if (index < terrainColorLookup.Length)
			{
				return terrainColorLookup[index];
			}
			return ColorUtility.FromArgb(128, 0, 128);
		}

		private static ChartRenderer cachedChartRenderer;
		private static double cachedScale;
		private static Color[] terrainColorLookup;

		#endregion // Methods & Properties


		#region Private Fields & Constants

		public static int boxSize = 2;
		private volatile bool inDrawingOperation;
		private volatile bool pendingCacheClearance;
		private volatile bool cycleCancelled;
		private volatile bool cycleRunning;
		private volatile bool disposed;
		private AutoResetEvent evt;
		private EarthClippingRegion clippingRegion;
		private DataManager dataManager;
		private IDataManagerHost dataManagerHost;
		private List<TerrainTileAddress> neededTiles;
		private Dictionary<TerrainTileAddress, TerrainTileEntry> tiles;
		private string cacheDirectory;
		private double lastScale;
		private DynamicTerrainBase dynamicTerrain;

		#endregion // Private Fields & Constants
	}

	/// <summary>
	/// Uniquely identifies a terrain tile.
	/// </summary>
	internal struct TerrainTileAddress
	{
		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="location">The tile location.</param>
		/// <param name="pixelsPerMile">The scale of this tile.</param>
		/// <param name="scale">A number that is unique for every projection instance.</param>
		public TerrainTileAddress(Point location, double pixelsPerMile, double scale)
		{
			X = location.X;
			Y = location.Y;
			PixelsPerMile = pixelsPerMile;
			Scale = scale;
		}

		/// <summary>
		/// Calculates the area covered by this tile.
		/// </summary>
		public EarthClippingRegion CalculateCoverageArea()
		{
			MercatorProjection projection = new MercatorProjection(ScaledRendering.DotsPerInch);
			projection.PixelsPerMile = PixelsPerMile;
			// The tile is widened by one box so that its coverage matches the extra sample drawn
			// at the far edge.
			projection.ClientBounds = new RectangleF(0, 0, TerrainTileEngine.TILESIZE + TerrainTileEngine.boxSize, TerrainTileEngine.TILESIZE + TerrainTileEngine.boxSize);
			projection.PixelOffset = new PointF(-X * TerrainTileEngine.TILESIZE - (TerrainTileEngine.TILESIZE / 2), -Y * TerrainTileEngine.TILESIZE - (TerrainTileEngine.TILESIZE / 2));
			return projection.ClippingRegion;
		}

		public override int GetHashCode()
		{
			// The hash uses only X and Y. This stays consistent with ==, which also compares
			// PixelsPerMile, because equal addresses always share X and Y.
			return X ^ Y;
		}

		public override bool Equals(object obj)
		{
			return obj is TerrainTileAddress && this == (TerrainTileAddress)obj;
		}

		public static bool operator ==(TerrainTileAddress left, TerrainTileAddress right)
		{
			// Scale takes no part in equality, so two projections with the same pixels per mile
			// share tiles.
			return left.X == right.X && left.Y == right.Y && left.PixelsPerMile == right.PixelsPerMile;
		}

		public static bool operator !=(TerrainTileAddress left, TerrainTileAddress right)
		{
			return !(left == right);
		}

		/// <summary>
		/// The tile x coordinate.
		/// </summary>
		public int X;

		/// <summary>
		/// The tile y coordinate.
		/// </summary>
		public int Y;

		/// <summary>
		/// Scale of this tile.
		/// </summary>
		public double PixelsPerMile;

		/// <summary>
		/// A field that uniquely identifies the projection for a particular view.
		/// </summary>
		public double Scale;
	}

	/// <summary>
	/// Represents a cached terrain tile.
	/// </summary>
	internal class TerrainTileEntry : IDisposable
	{
		/// <summary>
		/// Constructs a new instance with the specified image and completeness indicator.
		/// </summary>
		/// <param name="image">The rendered image.</param>
		/// <param name="completeData">Whether the imported topolographical data was complete when rendering the image.</param>
		/// <param name="chartRenderer">The chart renderer this tile was created in.</param>
		/// <param name="address">The tile address.</param>
		public TerrainTileEntry(Bitmap image, bool completeData,
			ChartRenderer chartRenderer, TerrainTileAddress address)
		{
			this.image = image;
			this.completeData = completeData;
			this.chartRenderer = chartRenderer;
			this.address = address;
		}

		/// <summary>
		/// Disposes all managed and unmanaged resources used by the instance.
		/// </summary>
		public void Dispose()
		{
			disposed = true;
			image.Dispose();
		}

		/// <summary>
		/// Whether or not the instance has been disposed.
		/// </summary>
		public bool Disposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		public Bitmap Image
		{
			get { return image; }
		}

		/// <summary>
		/// Gets whether or not the imported terrain data was complete when the
		/// image was created.
		/// </summary>
		public bool CompleteData
		{
			get { return completeData; }
		}

		/// <summary>
		/// Gets the chart renderer this tile was created in.
		/// </summary>
		public ChartRenderer ChartRenderer
		{
			get { return chartRenderer; }
		}

		/// <summary>
		/// Gets the tile address.
		/// </summary>
		public TerrainTileAddress Address
		{
			get { return address; }
		}

		/// <summary>
		/// This value is used to delete all tiles cache when
		/// they are set to be recalculated upon an action set
		/// change.
		/// </summary>
		public int CacheToken;

		private Bitmap image;
		private bool completeData;
		private bool disposed;
		private ChartRenderer chartRenderer;
		private TerrainTileAddress address;
	}
}
