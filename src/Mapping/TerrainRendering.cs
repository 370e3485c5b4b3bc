using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.WindowsCE.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Handles the rendering of terrain maps.
	/// </summary>
	internal class TerrainRendering : IDisposable
	{
		/// <summary>
		/// Degrees-to-radians factor (pi / 180), used by RotatePoint.
		/// </summary>
		private const float DEGTORAD = 0.017453292F; // For rotations.

		private object sync = new object();
		private MercatorProjection projection;
		private TerrainTileEngine tileEngine;
		private bool rendering;
		private bool pendingInvalidation;
		private bool pendingCacheClearance;
		/// <summary>
		/// Keeps track of the cancellation state of the current rendering operation.
		/// </summary>
		private MapRenderCancellationToken cancellationToken;

		/// <summary>
		/// Invalid means the cached layer must be redrawn; Valid means it was drawn but is
		/// incomplete or cancelled; ValidAndComplete means it can be reused until the view changes.
		/// </summary>
		private TerrainLayerStatus terrainLayerStatus;
		/// <summary>
		/// The pattern brush and the layer bitmap are GDI handles owned by this instance and
		/// released only through DeleteObject.
		/// </summary>
		private IntPtr screenBrush;
		private IntPtr terrainLayer;
		private Bitmap emptyImage;
		private NativeSupport bitmapRotator2;

		/// <summary>
		/// This integer defines a token that, when changed, identifies a version of the tile engine 
		/// that is clearly different to a previous version, therefore requiring a cache clearance.
		/// </summary>
		private volatile int scaleVersion;

		/// <summary>
		/// Initializes a new instance of the <see cref="TerrainRendering"/> class.
		/// </summary>
		public TerrainRendering(TerrainTileEngine tileEngine)
		{
			this.tileEngine		= tileEngine;
			// Downloaded tiles only invalidate the layer, so the next render draws it again with
			// the new images.
			this.tileEngine.TilesChanged += this.OnTilesChanged;
			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing,
		/// or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.tileEngine.TilesChanged -= this.OnTilesChanged;
			ChartRenderer.ChartRendererChanged -= OnChartRendererChanged;
			ClearCaches();
		}

		/// <summary>
		/// Handles the TilesChanged event when the tile engine tells that tiles were downloaded.
		/// </summary>
		private void OnTilesChanged(object sender, EventArgs e)
		{
			InvalidateCachesAsap();
		}

		/// <summary>
		/// Carries out necessary preparations to render terrain.
		/// </summary>
		public void OnBeforeRender(BeforeRenderEventArgs e)
		{
			// The comparisons use the previous projection, so they must run before it is replaced
			// below; a null projection counts as every kind of change.
			bool scaleChanged	= (projection == null || e.Projection.PixelsPerMile != projection.PixelsPerMile),
				sizeChanged		= (projection == null || e.Projection.ClientBounds.Width != projection.ClientBounds.Width
								|| e.Projection.ClientBounds.Height != projection.ClientBounds.Height),
				rotationChanged	= (projection == null || e.Projection.Rotation != projection.Rotation),
				panned			= (projection == null || e.Projection.PixelOffset != projection.PixelOffset);

			// A clone is kept so that later changes to the caller's projection cannot alter the
			// saved view this comparison relies on.
			this.projection		= (MercatorProjection)e.Projection.Clone();

			// It'd be great if the scaled projection didn't necessarily need a recalc when the ClientBounds
			// didn't changed, but what happens is that for some reason the scale and offset get screwed up with 
			// no ClientBounds change (probably precision related), which messes up further calculations.

			// Also, when the pixel offset (panning) changes, only the scaled projection changes.
			if (scaleChanged || rotationChanged || sizeChanged || panned)
			{
				// Any view change makes the cached layer unusable, because the layer bitmap
				// matches one exact screen view pixel for pixel.
				this.terrainLayerStatus = TerrainLayerStatus.Invalid;
			}

			// Requests that arrive while rendering are deferred, so flags left over from before
			// this render start cleared.
			this.cancellationToken = e.Job.CancellationToken;
			this.rendering = true;
			this.pendingCacheClearance	= false;
			this.pendingInvalidation = false;
		}

		/// <summary>
		/// Carries out necessary operations after terrain rendering.
		/// </summary>
		public void OnAfterRender(bool cancelled)
		{
			// A clearance requested while rendering runs first, before the invalidation check
			// below.
			if (this.pendingCacheClearance)
			{
				ClearCaches();
			}

			this.rendering				= false;
			// A Valid layer is incomplete or cancelled, so it is never reused on the next frame;
			// only ValidAndComplete survives between renders.
			if (terrainLayerStatus == TerrainLayerStatus.Valid)
			{
				// Account for rendering special cases.
				//
				// In certain rendering modes the terrain won't draw all the land and be incomplete.
				// With the automatic switch over from vector rendering to bitmap rendering imposed, the terrain
				// mode by that is very incomplete, so it will stay as "complete", but it will never switch
				// over to vector render mode otherwise, so we only need to draw it once anyway.
				// Another (not guaranteed) scenario is when no rendering is done, but we think it is.
				//
				// Anyway: mark it as invalid, because we're not sure about the current state anyway.
				terrainLayerStatus = TerrainLayerStatus.Invalid;
			}

			if (this.pendingInvalidation)
			{
				InvalidateCaches();
			}
		}

		/// <summary>
		/// Invalidates the caches (as soon as possible).
		/// </summary>
		public void InvalidateCachesAsap()
		{
			// While a render is running the layer may still be in use, so the invalidation is
			// deferred to OnAfterRender.
			if (this.rendering)
			{
				this.pendingInvalidation = true;
				return;
			}

			InvalidateCaches();
		}

		/// <summary>
		/// Invalidates the caches
		/// </summary>
		private void InvalidateCaches()
		{
			this.terrainLayerStatus = TerrainLayerStatus.Invalid;
		}

		/// <summary>
		/// Like InvalidateCachesAsap, but it also frees the GDI handles and resets the projection;
		/// while rendering it is deferred to OnAfterRender.
		/// </summary>
		public void ClearCachesAsap()
		{
			if (this.rendering)
			{
				this.pendingCacheClearance = true;
				return;
			}

			ClearCaches();
		}

		private void ClearCaches()
		{
			// Any change to scaleVersion tells readers that the earlier tile scale no longer
			// applies.
			this.scaleVersion++;

			// A fresh projection makes the next OnBeforeRender see every property as changed, so
			// the whole layer is rebuilt.
			this.projection = new MercatorProjection(ScaledRendering.DotsPerInch);
			this.terrainLayerStatus	= TerrainLayerStatus.Invalid;

			if (this.screenBrush != IntPtr.Zero)
			{
				DrawingMethods.DeleteObject(this.screenBrush);
			}
			if (this.terrainLayer != IntPtr.Zero)
			{
				DrawingMethods.DeleteObject(this.terrainLayer);
			}

			// Handles are zeroed after deletion so a later clearance or rebuild never deletes the
			// same handle twice.
			this.screenBrush	= IntPtr.Zero;
			this.terrainLayer	= IntPtr.Zero;
		}

		/// <summary>
		/// Ensure we've got a terrain layer to render with, and return it (or GDI failure).
		/// </summary>
		private TerrainLayerStatus EnsureTerrainLayer()
		{
			// Only an Invalid layer is rebuilt; Valid and ValidAndComplete layers are returned as
			// they are.
			if (this.terrainLayerStatus == TerrainLayerStatus.Invalid)
			{
				// Release any previous resources.
				if (this.screenBrush != IntPtr.Zero)
				{
					DrawingMethods.DeleteObject(this.screenBrush);
					this.screenBrush = IntPtr.Zero;
				}
				if (this.terrainLayer != IntPtr.Zero)
				{
					DrawingMethods.DeleteObject(this.terrainLayer);
					this.terrainLayer = IntPtr.Zero;
				}

				// Create the new layer and brush.
				DrawTerrainLayerResult result;
				// Rotated drawing writes through LockBits as 32bpp in DrawTerrainLayer, so the
				// layer must use that format when rotated; unrotated layers use the display format
				// (16bpp 565 on the device), which needs half the memory. The size is rounded up so
				// a fractional client size is still fully covered.
				using (Bitmap layerBitmap = new Bitmap(
					(int)Math.Ceiling(this.projection.ClientBounds.Width),
					(int)Math.Ceiling(this.projection.ClientBounds.Height)
					, (this.projection.Rotation != 0 ? PixelFormat.Format32bppRgb : NativeSupport.DisplayPixelFormat)))
				{
					result = this.DrawTerrainLayer(layerBitmap);

					// The handles are taken while the bitmap is still alive; the GDI copy outlives
					// the managed bitmap disposed at the end of the using block.
					this.terrainLayer	= layerBitmap.GetHbitmap();
					this.screenBrush	= DrawingMethods.CreatePatternBrush(this.terrainLayer);
				}

				// With NoTiles the status field stays Invalid, so the next call tries again.
				if (result == DrawTerrainLayerResult.NoTiles)
				{
					// Signal that nothing was drawn, so we can't report anything.
					return TerrainLayerStatus.Invalid;
				}
				else if (result == DrawTerrainLayerResult.CompletedWithAllTiles)
				{
					// Complete and no cancellation, so we now can save it.
					this.terrainLayerStatus = TerrainLayerStatus.ValidAndComplete;
				}
				else
				{
					// Signal that drawing was aborted, so we can't save it yet.
					this.terrainLayerStatus = TerrainLayerStatus.Valid;
				}
			}

			return this.terrainLayerStatus;
		}

		/// <summary>
		/// Fills the given polygon with the current cached screen brush using DrawingMethods GDI routines.
		/// This doesn't work completely: brush gets left out, so you sometimes see the background.
		/// </summary>
		private void FillPolygonWithScreenBrush(Graphics graphics, PointF[] polygon)
		{
			// The brush is selected into the raw DC and the old brush put back before the DC is
			// released, so the Graphics object gets its DC back unchanged.
			IntPtr hdcScreen	= graphics.GetHdc();
			IntPtr oBrush		= DrawingMethods.SelectObject(hdcScreen, this.screenBrush);

			Point[] ipolygon	= new Point[polygon.Length];
			for (int i = 0; i < polygon.Length; i++)
			{
				// GDI Polygon accepts only integer points, so the float vertices are rounded
				// first.
				ipolygon[i]		= polygon[i].Round();
			}

			// For some reason the first pair of dots isn't drawn (in PNA).
			DrawingMethods.Polygon(hdcScreen, ipolygon, ipolygon.Length);

			DrawingMethods.SelectObject(hdcScreen, oBrush);
			graphics.ReleaseHdc(hdcScreen);
		}
		/// <summary>
		/// Fills the given polygon with the current cached screen brush using DrawingMethods GDI routines.
		/// This doesn't work completely: brush gets left out, so you sometimes see the background.
		/// </summary>
		private void FillPolygonWithScreenBrush(Graphics graphics, Point[] polygon)
		{
			IntPtr hdcScreen	= graphics.GetHdc();
			IntPtr oBrush		= DrawingMethods.SelectObject(hdcScreen, this.screenBrush);

			// For some reason the first pair of dots isn't drawn (in PNA).
			DrawingMethods.Polygon(hdcScreen, polygon, polygon.Length);

			DrawingMethods.SelectObject(hdcScreen, oBrush);
			graphics.ReleaseHdc(hdcScreen);
		}

		/// <summary>
		/// Paint the terrain layer to the whole specified area.
		/// </summary>
		public TerrainLayerStatus RenderTerrain(Graphics graphics, RectangleF clientRectangle)
		{
			// A layer that cannot be produced leaves the target untouched and reports Invalid to
			// the caller.
			TerrainLayerStatus result	= EnsureTerrainLayer();
			if (result == TerrainLayerStatus.Invalid)
			{
				return result; // Invalid: error in GDI.
			}

			// Use DrawingMethods instead of graphics.FillRectangle.
			// Don't use the new RasterOperation method; it's way too slow (a few secs instead).
			IntPtr hdcScreen		= graphics.GetHdc();
			// The layer bitmap has to be selected into a memory DC before BitBlt can copy from it;
			// the old bitmap is selected back before the DC is deleted.
			IntPtr hdcTerrain		= DrawingMethods.CreateCompatibleDC(hdcScreen);
			IntPtr oldBitmap		= DrawingMethods.SelectObject(hdcTerrain, this.terrainLayer);
			// The copy starts at the screen origin and ignores the rectangle's X and Y; only its
			// width and height, truncated to integers, are used.
			Win32.BitBlt(hdcScreen, 0, 0, (int)clientRectangle.Width, (int)clientRectangle.Height,
				hdcTerrain, 0, 0, 13369376U /* SRCCOPY */);
			DrawingMethods.SelectObject(hdcTerrain, oldBitmap);
			DrawingMethods.DeleteDC(hdcTerrain);
			graphics.ReleaseHdc(hdcScreen);

			return result;
		}

		/// <summary>
		/// Paint a terrain layer section using the given polygon as a base.
		/// </summary>
		public TerrainLayerStatus RenderTerrain(Graphics graphics, PointF[] polygon, bool showElevation)
		{
			TerrainLayerStatus result;

			// Don't use the new RasterOperation method; it's way too slow (a few secs instead).
			if (showElevation)
			{
				result				= EnsureTerrainLayer();
				if (result == TerrainLayerStatus.Invalid)
				{
					return result; // Invalid: GDI error.
				}

				FillPolygonWithScreenBrush(graphics, polygon);
			}
			else
			{
				// With elevation shading off, the fill is the plain land colour, and the result
				// always counts as ValidAndComplete because no tiles are needed.
				PelroZoBrush landFillColor = new PelroZoSolidBrush(ChartRenderer.Current.LandFillColor);
				graphics.FillPolygon(landFillColor, polygon);
				result = TerrainLayerStatus.ValidAndComplete;
			}

			// The outline is drawn in both branches, over the elevation fill or the plain land
			// fill.
			using (Pen borderPen = new Pen(ChartRenderer.Current.LandOutlineColor))
				GraphicsExtensions.DrawPolygon(graphics, borderPen, polygon);

			return result;
		}

		/// <summary>
		/// Get the scale to use for DSM elevation tiles from the given projection scale.
		/// This allows us to decouple the map scale from the DSM scale, because we only
		/// have a few DSM tilesets.
		/// </summary>
		/// <remarks>
		/// Note: there is no guarantee that the returned scale allows exact downscaling to
		/// the given scale. The TerrainTileEngine will fetch an approximately downscaled set
		/// if the exact method can be approximated to a less detailed set.
		/// </remarks>
		private double GetTerrainScale(double projectionScale)
		{
			// Example: a projection scale of 50000 yields 100000, so the tile scale never goes
			// below 100000; larger scales pass through unchanged.
			if (projectionScale < 100000d) return 100000d;

			return projectionScale;
		}

		/// <summary>
		/// Draws the entire terrain layer at the current scale/settings.
		/// </summary>
		private DrawTerrainLayerResult DrawTerrainLayer(Bitmap layer)
		{
			// Rotation is rounded to whole degrees and normalised to 0–359; for example, -90.4
			// becomes 270. Rotations under half a degree therefore draw unrotated.
			int rotation = (int)Math.Round(this.projection.Rotation);
			while (rotation < 0) rotation += 360;
			rotation %= 360;

			// This projection defines the new projection that is used for the DSM elevation map tiles.
			// This could be a different scale and consequently a different view on the coordinates in this
			// projection.
			MercatorProjection dsmProjection = projection.Clone();
			// Tiles are fetched and placed in unrotated space; rotation is applied per tile when
			// drawing.
			dsmProjection.Rotation = 0;

			// Zoom the copy to the DSM zoom level.
			// Don't base centre on the world centre point, as the lat/lons might be out of bounds; you might end
			// up with extreme bounds on the world map (entire planetary circle; center ~ 0/0). Makes sense.
			MercatorProjection sb2 = dsmProjection.Clone();
			sb2.Scale = GetTerrainScale(sb2.Scale);

			// Determine the tile coordinates to draw.
			EarthPosition newCentrePoint = sb2.CentrePoint;
			// The screen corners are mapped to world positions and then into the tile-scale
			// projection, giving the view size measured in tile-scale pixels.
			PointF worldTopRight = sb2.WorldToLocalCore(dsmProjection.LocalToWorld(new PointF(dsmProjection.ClientBounds.Right, dsmProjection.ClientBounds.Y)));
			PointF worldTopLeft = sb2.WorldToLocalCore(dsmProjection.LocalToWorld(new PointF(dsmProjection.ClientBounds.X, dsmProjection.ClientBounds.Y)));
			PointF worldBottomRight = sb2.WorldToLocalCore(dsmProjection.LocalToWorld(new PointF(dsmProjection.ClientBounds.Right, dsmProjection.ClientBounds.Bottom)));
			sb2.ClientBounds = new RectangleF(0, 0, worldTopRight.X - worldTopLeft.X, worldBottomRight.Y - worldTopRight.Y);
			// Setting ClientBounds can move the centre, so the centre saved beforehand is put
			// back.
			sb2.CentrePoint = newCentrePoint;

			RectangleF boundsTileCoords = new RectangleF(0, 0, sb2.ClientBounds.Width, sb2.ClientBounds.Height);
			if (rotation != 0)
			{
				// A rotated view reaches past its unrotated box, so the tile range is widened to
				// the bounding box of the rotated corners.
				boundsTileCoords = AdjustRectangleForRotation(boundsTileCoords, rotation);
			}

			// Determine a new pixelOffset for the tileCoordinates calc. This pixelOffset doesn't try to position
			// teh map correctly in the framework; it is a startup local coordinate to retrieve the box the user
			// is viewing (this projection's coordinate box). The other offset is corrected by drawing the
			// DSM image tiles later on.
			PointF pixelOffset = new PointF(sb2.PixelOffset.X + sb2.ClientBounds.Width / 2,
				sb2.PixelOffset.Y + sb2.ClientBounds.Height / 2);
			boundsTileCoords.X += -pixelOffset.X - sb2.ClientBounds.X;
			boundsTileCoords.Y += -pixelOffset.Y - sb2.ClientBounds.Y;

			// Calculate the box size.
			float boxNumber = TerrainTileEngine.boxSize + 300;
			// Tile size converted from tile-scale pixels to screen pixels, using the ratio of the
			// two scales' pixels per mile.
			float extraBoxSize = boxNumber * (float)(dsmProjection.PixelsPerMile / sb2.PixelsPerMile);

			bool retrieveForAll = true;

			RectangleF currentBoundsTileCoords = dsmProjection.ClientBounds;
			// Take overhang into account.
			currentBoundsTileCoords = currentBoundsTileCoords.InflateRect(
				(float)Math.Sqrt(Math.Pow(extraBoxSize, 2) * 2) / 2, (float)Math.Sqrt(Math.Pow(extraBoxSize, 2) * 2) / 2);

			// Prepare the box graphics we'll be drawing.
			Graphics boxGraphics	= Graphics.FromImage(layer);
			BitmapData bitmapData	= null;
			try
			{
				// Areas no tile covers show the land fill colour.
				boxGraphics.Clear(ChartRenderer.Current.LandFillColor);

				// All boxes into which we divided this:
				//   0,0			1,0			2,0
				//   0,1			1,1			2,1
				//   0,2			1,2			2,2

				// Outer bounds for x, y tile coordinate loop: determine the begin/end coordinates (in tile coordinates)
				// to draw.
				for (int x = (int)(Math.Floor(boundsTileCoords.X / 300d));
						 x < Math.Floor(boundsTileCoords.Right / 300d) + 1; x++)
				{
					for (int y = (int)(Math.Floor(boundsTileCoords.Y / 300d));
							 y < Math.Floor(boundsTileCoords.Bottom / 300d) + 1; y++)
					{
						Point boxCoords = new Point(x, y);

						// Grab the tile image here.
						Garvelix.PelroZo.Mapping.TerrainTileEntry terrainTileEntry
							= tileEngine.FetchTile(new TerrainTileAddress(boxCoords, sb2.PixelsPerMile, sb2.Scale));

						Bitmap loadedTile = null;
						if (terrainTileEntry != null)
						{
							loadedTile	= terrainTileEntry.Image;
							if (terrainTileEntry.Disposed)
							{
								// I'd have expected a more appropriate error here, but apparently it's not.
								throw new ArgumentNullException("image disposed!");
							}
						}
						// A missing tile is drawn as the checkered placeholder and keeps the
						// result from counting as complete.
						if (loadedTile == null)
						{
							loadedTile	= this.GetEmptyImage();
							retrieveForAll		= false;
						}

						// Zoom the map in, and determine where the drawing point is on that projection.
						PointF globalTopLeft	= new PointF(boxCoords.X * 300 + pixelOffset.X + boxNumber / 2,
																							 boxCoords.Y * 300 + pixelOffset.Y + boxNumber / 2);
						EarthPosition drawTopLeft = sb2.LocalToWorld(globalTopLeft);
						PointF topLeft = dsmProjection.WorldToLocal(drawTopLeft);

						// Rotation is only relevant if >= 1 degrees rotation is used.
						if (rotation != 0)
						{
							topLeft	= RotatePoint(topLeft, new PointF(dsmProjection.ClientBounds.Width / 2, dsmProjection.ClientBounds.Height / 2), rotation);
							// Tiles outside the enlarged screen area are skipped before anything
							// is drawn.
							if (!currentBoundsTileCoords.Contains(topLeft)) continue;

							// Lock the bitmap now.
							if (bitmapData == null)
							{
								// The bitmap is locked only once and only when a rotated tile is
								// actually drawn; it stays locked until the finally block.
								bitmapData = layer.LockBits(new Rectangle(0, 0, layer.Width, layer.Height),
									ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
							}
						}

						DrawImage(boxGraphics, bitmapData, topLeft, new SizeF(extraBoxSize, extraBoxSize),
							rotation, loadedTile);
						// Cancellation is checked after each tile, so a cancelled layer keeps the
						// tiles drawn so far and is reported as Cancelled.
						if (this.cancellationToken != null && this.cancellationToken.Cancelled)
						{
							return DrawTerrainLayerResult.Cancelled;
						}
					}
				}
			}
			finally
			{
				// The finally block unlocks the bitmap and releases the Graphics on every exit
				// path, including cancellation and exceptions.
				if (bitmapData != null)
					layer.UnlockBits(bitmapData);
				if (boxGraphics != null)
					((IDisposable)boxGraphics).Dispose();
			}

			if (!retrieveForAll) return DrawTerrainLayerResult.Completed;
			else return DrawTerrainLayerResult.CompletedWithAllTiles;
		}

		/// <summary>
		/// Rotates and stretches a given image upon the given graphics canvas.
		/// Relies on destinationBitmapData being non-null if rotation different than 0.
		/// </summary>
		/// <param name="graphics">Graphics interface to paint on.</param>
		/// <param name="destinationBitmapData">Destination bitmap data retrieved with a LockBits call.</param>
		/// <param name="centre">Point to set as the centre (rotation) of the image.</param>
		/// <param name="rotation">Amount of degrees clockwise a predefined upright image should be rotated.</param>
		/// <param name="size">Size to stretch the image to.</param>
		/// <param name="image">Image to use as DSM data reference.</param>
		private void DrawImage(Graphics graphics, BitmapData destinationBitmapData, PointF centre, SizeF size, float rotation, Image image)
		{
			if (rotation != 0)
			{
				if (bitmapRotator2 == null)
				{
					bitmapRotator2 = new NativeSupport();
				}

				// Win32 optimized rotator:
				this.bitmapRotator2.RotateStretchBlt2((Bitmap)image, destinationBitmapData,
					new Size(destinationBitmapData.Width, destinationBitmapData.Height),
					centre.Round(), (int)Math.Round(rotation), (int)(size.Width / image.Width));
			}
			else
			{
				using (Graphics g2 = Graphics.FromImage(image))
				{
					IntPtr hdcDestTexture = g2.GetHdc();
					IntPtr hdcDestScreen = graphics.GetHdc();

					// Without rotation the tile is stretched with GDI so that it is centred on the
					// given point.
					DrawingMethods.StretchBlt(hdcDestScreen,
						(int)Math.Round(centre.X - (size.Width / 2)), (int)Math.Round(centre.Y - (size.Height / 2)),
						(int)(Math.Round(size.Width)), (int)Math.Round(size.Height),
						hdcDestTexture, 0, 0, image.Width, image.Height, 13369376U);

					graphics.ReleaseHdc(hdcDestScreen);
					g2.ReleaseHdc(hdcDestTexture);
				}
			}
		}

		/// <summary>
		/// Clear terrain cache when chart renderer changed, so we make sure to repaint it.
		/// </summary>
		private void OnChartRendererChanged(object sender, EventArgs e)
		{
			// The placeholder is built from the current land colour, so it is thrown away and
			// rebuilt after a renderer change.
			if (this.emptyImage != null)
			{
				this.emptyImage.Dispose();
				this.emptyImage = null;
			}
			this.terrainLayerStatus = TerrainLayerStatus.Invalid;
		}

		/// <summary>
		/// Returns an empty placeholder bitmap for unavailable DSM data.
		/// </summary>
		/// <returns>Resulting image.</returns>
		private Bitmap GetEmptyImage()
		{
			const int blockSize = 15;

			// The placeholder is built once and reused until the chart renderer changes.
			if (this.emptyImage != null) return this.emptyImage;

			Color bgColour = ChartRenderer.Current.LandFillColor;
			unchecked
			{
				int bgColourId		= (int)bgColour.ToArgb();
				int fillColourId	= (int)ColorUtility.AdjustColorBrightness(bgColour, -10).ToArgb();

				int width			= 300 / TerrainTileEngine.boxSize + 1;
				int height			= 300 / TerrainTileEngine.boxSize + 1;
				
				// Pixels are written as 32-bit ints, so the bitmap format and the lock format must
				// both be 32bpp RGB.
				Bitmap result		= new Bitmap(width, height, PixelFormat.Format32bppRgb);

				BitmapData bitmapData	= result.LockBits(new Rectangle(0, 0, width, height),
											ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
				IntPtr scan0		= bitmapData.Scan0;
				unsafe
				{
					int* pointer = (int*)scan0;
					// The row stride is taken as the width, which holds when every 32bpp row is
					// packed without padding.
					int scanWidth = width;

					for (int y = 0; y < height; y++)
					{
						int v = y / blockSize;
						for (int x = 0; x < width; x++)
						{
							int u = x / blockSize;
							// Cells are blockSize pixels square and alternate between the land
							// colour and a shade 10 darker, forming a checkerboard.
							if (u % 2 == 1)
							{
								pointer[y * scanWidth + x] = (v % 2 == 1 ? bgColourId : fillColourId);
							}
							else
							{
								pointer[y * scanWidth + x] = (v % 2 == 1 ? fillColourId : bgColourId);
							}
						}
					}
				}
				result.UnlockBits(bitmapData);

				this.emptyImage		= result;
				return this.emptyImage;
			}
		}

		/// <summary>
		/// Inflate a rectangle to compensate for the rotation.
		/// </summary>
		private RectangleF AdjustRectangleForRotation(RectangleF bounds, float rotation)
		{
			PointF centre		= new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			PointF topLeft		= new PointF(bounds.X, bounds.Y);
			PointF bottomLeft	= new PointF(bounds.Right, bounds.Bottom);
			PointF topRight		= new PointF(bounds.Right, bounds.Y);
			PointF bottomRight	= new PointF(bounds.X, bounds.Bottom);

			topLeft				= this.RotatePoint(topLeft, centre, rotation);
			bottomLeft			= this.RotatePoint(bottomLeft, centre, rotation);
			topRight			= this.RotatePoint(topRight, centre, rotation);
			bottomRight			= this.RotatePoint(bottomRight, centre, rotation);

			float left			= Math.Min(Math.Min(Math.Min(topLeft.X, bottomLeft.X), topRight.X), bottomRight.X);
			float top			= Math.Min(Math.Min(Math.Min(topLeft.Y, bottomLeft.Y), topRight.Y), bottomRight.Y);
			float right			= Math.Max(Math.Max(Math.Max(topLeft.X, bottomLeft.X), topRight.X), bottomRight.X);
			float bottom		= Math.Max(Math.Max(Math.Max(topLeft.Y, bottomLeft.Y), topRight.Y), bottomRight.Y);

			return new RectangleF(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Rotate a given point around a given origin by a given angle.
		/// </summary>
		private PointF RotatePoint(PointF point, PointF origin, float rotation)
		{
			// The angle is negated to convert clockwise map rotation into the mathematically
			// positive direction used by the standard rotation formula.
			rotation *= -DEGTORAD;		
			double x	= origin.X + ((Math.Cos(rotation) * (point.X - origin.X))
					- (Math.Sin(rotation) * (point.Y - origin.Y)));
			double y	= origin.Y + ((Math.Sin(rotation) * (point.X - origin.X))
					+ (Math.Cos(rotation) * (point.Y - origin.Y)));
			return new PointF((float)x, (float)y);
		}
	}
}
