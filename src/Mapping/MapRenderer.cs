/*
 * Draws map entities for a Mercator projection into bitmaps, either on the caller's thread through
 * RenderSynchronous or on a background worker fed by RenderAsync. Both paths end in Render, which
 * gets the entities in view from the clipping manager, culls them, and hands each one to
 * RenderEntity handlers before labels are drawn, with BeforeRender and AfterRender around the
 * pass. RenderAsync and the worker share a job stack and the current job under one lock, and an
 * AutoResetEvent wakes the worker. Only the newest queued job is rendered, and a new request flags
 * the running job as cancelled.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

using System.Drawing;
using Garvelix.Mapping.Managers;
using System.Threading;
using Garvelix.PelroZo.Mapping;

using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Mapping
{		
	internal class MapRenderer : IDisposable
	{
		/// <summary>
		/// Assigned through the MapData property, which rebuilds clippingManager for the new data.
		/// </summary>
		MapDataManager mapData;				
		/// <summary>
		/// Passed to every event handler; Render tells it the projection of each pass, and
		/// DidReceiveMemoryWarning empties it.
		/// </summary>
		ProjectedDataCache projectedDataCache;
		EarthClippingManager clippingManager;
		/// <summary>
		/// Written by Dispose on the caller's thread and read by the worker loop, hence volatile.
		/// </summary>
		volatile bool disposed;
		
		System.Threading.Thread thread;
		AutoResetEvent evt;
		/// <summary>
		/// Jobs queued by RenderAsync; the worker takes the top (newest) one and drops the rest.
		/// Guarded by sync together with currentRender.
		/// </summary>
		Stack<MapRenderJob> pendingRenders;
		object sync;
		/// <summary>
		/// The job the worker is running, or null; it is set and cleared under sync so
		/// CancelCurrentRender and RenderAsync can flag it.
		/// </summary>
		MapRenderJob currentRender;

		public event EventHandler<RenderEntityEventArgs> RenderEntity;
		public event EventHandler<EntityCullEventArgs> ShouldCullEntity;
		public event EventHandler<BeforeRenderEventArgs> BeforeRender;
		public event EventHandler<AfterRenderEventArgs> AfterRender;
		public event EventHandler<AsyncRenderCompletedEventArgs> AsyncRenderCompleted;
		public event EventHandler<PreviewRenderEventArgs> PreviewRender;
		public event EventHandler RenderCompleted;
		
		public MapRenderer(MapDataManager mapData, bool asynchronous)
		{		
			// Goes through the property so an EarthClippingManager exists for the data before
			// Render needs it.
			this.MapData = mapData;
            this.projectedDataCache = new ProjectedDataCache();			
			this.pendingRenders = new Stack<MapRenderJob>();
			this.sync = new object();

            // Without this, no event or thread exists: Asynchronous reports false, Dispose does
            // nothing, and RenderAsync cannot signal evt, so only RenderSynchronous applies.
            if (asynchronous)
            {
                this.evt = new AutoResetEvent(false);
                thread = new System.Threading.Thread(RenderLoop);
                thread.Name = "Map Render Loop";
                // A background thread lets the process exit while the loop is still waiting on
                // evt.
                thread.IsBackground = true;
                thread.Priority = ThreadPriority.BelowNormal;                
                thread.Start();
            }
		}

        public void Dispose()
        {
			// Only the asynchronous mode has a worker to stop. disposed is set before the event so
			// the woken loop sees it and returns instead of looking for a job.
			if (evt != null) {
				this.disposed = true;
				this.evt.Set();
			}
        }

        protected virtual void OnRenderCompleted(EventArgs e) {
			if (RenderCompleted != null) RenderCompleted(this, e);
		}

		protected virtual void OnPreviewRender(PreviewRenderEventArgs e) {
			if (PreviewRender != null) PreviewRender(this, e);
		}
		
		public void DidReceiveMemoryWarning()
		{			
			this.projectedDataCache.Clear();			
		}
				
		public bool Busy
		{
			get {
				// True only while the worker runs a job; synchronous calls to Render do not set
				// it.
				return this.currentRender != null;
			}
		}
		
		protected virtual void OnAsyncRenderCompleted(AsyncRenderCompletedEventArgs e)
		{
			if (AsyncRenderCompleted != null) AsyncRenderCompleted(this, e);
		}
		        
		private void RenderLoop() {
			while (!disposed) {
				// Several Set calls before the wait collapse into one wake, which is enough
				// because all queued jobs but the newest are dropped.
				this.evt.WaitOne();
				if (disposed) return;
				lock (sync) {
					if (pendingRenders.Count > 0) {
						// Newest request wins: if A, B and C are pushed while the worker is busy,
						// C is rendered and A and B are discarded unseen.
						this.currentRender = pendingRenders.Pop();
						while (this.pendingRenders.Count > 0) this.pendingRenders.Pop();
					}					
				}


                // Stays null if the stack was empty when woken, and the loop simply waits again.
                if (currentRender != null)
                {
                    float currentMapPixelsPerMercatorPixel = ((float)currentRender.PixelSize.Width) / currentRender.Projection.ClientBounds.Width;
                    Bitmap layer = new Bitmap(currentRender.PixelSize.Width, currentRender.PixelSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    MapRenderResult result = null;
                    using (Graphics g = Graphics.FromImage(layer))
                    {                        
                        DrawingContext context = new DrawingContext(g, layer);
                        
                        // Runs outside the lock so RenderAsync and CancelCurrentRender can reach
                        // this job while it draws.
                        result = Render(context, currentRender);
                    }

                    // The bitmap is attached only to a job that finished without being cancelled.
                    if (!currentRender.CancellationToken.Cancelled)
                    {									
                        result.Layer = layer;
                    }

                    // Read before currentRender is cleared; after that, CancelCurrentRender can no
                    // longer reach this job.
                    bool cancelled = currentRender.CancellationToken.Cancelled;
                    lock (sync)
                    {
                        // Cleared before any event is raised, so Busy is already false inside the
                        // handlers.
                        this.currentRender = null;
                    }                    

                    // On success the bitmap passes to AsyncRenderCompleted handlers through
                    // result.Layer; otherwise it is disposed here.
                    if (cancelled || result.Layer == null)
                    {
                        layer.Dispose();
                    }
                    else
                    {
                        OnAsyncRenderCompleted(new AsyncRenderCompletedEventArgs(result));
                    }


                    // Raised on the worker thread after every job it ran, cancelled or not.
                    OnRenderCompleted(EventArgs.Empty);
                }								
			}
		}

		protected virtual void OnAfterRender(AfterRenderEventArgs e) {
			if (AfterRender != null) AfterRender(this, e);
		}
		
		protected virtual void OnBeforeRender(BeforeRenderEventArgs e) {
			if (BeforeRender != null) BeforeRender(this, e);
		}
	
		protected virtual void OnRenderEntity(RenderEntityEventArgs e) {
			if (RenderEntity != null) RenderEntity(this, e);
		}

		public MapDataManager MapData {
			get {
				return mapData;
			}
			set {				
				if (!ReferenceEquals(value, mapData)) {
					if (mapData != null) {
						// The old manager is disposed before replacement; setting null leaves no
						// clipping manager.
						clippingManager.Dispose();
						clippingManager = null;
					}
					this.mapData = value;
					if (mapData != null) {
						clippingManager = new EarthClippingManager(mapData);
					}					
				}
			}
		}
		
		
        /// <summary>
        /// Only sets the flag; Render checks it after each entity, so the entity being drawn
        /// finishes first.
        /// </summary>
        public void CancelCurrentRender()
        {
            lock (sync)
            {
                if (currentRender != null)
                {
                    this.currentRender.CancellationToken.Cancelled = true;
                }
            }
        }

        public bool Asynchronous
        {
            get
            {
                return this.evt != null;
            }
        }

        public void RenderAsync(Graphics screenGraphics, MercatorProjection projection, Size pixelSize, MapRenderJobFlags flags)
		{
			// The size must be at least 1 × 1 pixel.
			if (pixelSize.Width < 1 || pixelSize.Height < 1) {
				throw new InvalidOperationException("Invalid async render size detected.");
			}
			
            lock (sync)
			{
				if (currentRender != null) {
					// Flags the running job so the worker finishes early and reaches this newer
					// request.
					this.currentRender.CancellationToken.Cancelled = true;
				}				

                // Cloned so changes the caller makes to its projection afterwards do not reach the
                // queued job.
                projection = projection.Clone();
                this.pendingRenders.Push(new MapRenderJob(projection, flags, pixelSize));
                this.evt.Set();
            }
		}

        /// <summary>
        /// Runs on the caller's thread. The bitmap size is the ceiling of the client bounds, e.g.
        /// 320.4 × 240.0 gives 321 × 240, and the caller takes ownership of it through
        /// result.Layer.
        /// </summary>
        public MapRenderResult RenderSynchronous(Graphics graphics, MercatorProjection projection, MapRenderJobFlags flags)
        {
			MapRenderResult result;
            RectangleF bounds = projection.ClientBounds;
            Size pixelSize = new Size((int)Math.Ceiling(bounds.Width), (int) Math.Ceiling(projection.ClientBounds.Height));            
			Bitmap layer = new Bitmap((int) Math.Ceiling(projection.ClientBounds.Width), (int) Math.Ceiling(projection.ClientBounds.Height), System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(layer)) {                
                DrawingContext context = new DrawingContext(g, layer);
                result = Render(context, new MapRenderJob(projection, flags));
				result.Layer = layer;
            }

            return result;
        }

		public MapRenderResult Render(DrawingContext drawingContext, MapRenderJob job) {
			int startTime = Environment.TickCount;

			// Handlers receive this clone, not the job's projection.
			MercatorProjection projection = job.Projection.Clone();
			
			int projectionStart = Environment.TickCount;
			this.projectedDataCache.NotifyProjection(projection);
            // Minimum entity size of 1 mm in scaled units; the clipping manager and ShouldCull
            // both use it.
            float minSize = ScaledRendering.MM(1f);
            List<Entity> entities = this.clippingManager.GetEntities(projection.ClippingRegion, projection.PixelsPerMile, projection.Scale, minSize);
			// Paired with Restore at the end, which runs even after a handler throws, since that
			// path only breaks the loop.
			drawingContext.Save();

			BeforeRenderEventArgs brargs = new BeforeRenderEventArgs(job, this.projectedDataCache, entities, drawingContext);
			// Handlers can supply the two font sets and a State object that is passed on to every
			// RenderEntity and to AfterRender.
			OnBeforeRender(brargs);
			
			MapFonts scaledFonts = brargs.ScaledFonts;
			MapFonts unscaledFonts = brargs.UnscaledFonts;
			if (scaledFonts == null) scaledFonts = new MapFonts();
			if (unscaledFonts == null) unscaledFonts = new MapFonts();

			LabelContext labelContext = new LabelContext(scaledFonts, unscaledFonts);

			
			List<Entity> entitiesToRender = new List<Entity>(entities.Count);
			int cullCount = 0;
			double scale = projection.Scale;

			// Two-stage cull: the entity's own test first, then the ShouldCullEntity event only
			// for entities that pass it.
			foreach (Entity entity in entities) {
				if (entity.ShouldCull(projection.ClippingRegion, projection.PixelsPerMile, scale, minSize)) {
					cullCount ++;
					continue;
				}
                if (ShouldCullEntityWrapper(entity, projection))
                {
                    cullCount++;
                    continue;
                }

				entitiesToRender.Add(entity);				
			}

            
			MapRenderResult result = new MapRenderResult(job, null);
			

			for (int i = 0; i < entitiesToRender.Count; i++) {
				// Each event gets the whole render list with index i, plus the shared label
				// context and State from BeforeRender.
				RenderEntityEventArgs rearg = new RenderEntityEventArgs(job, entitiesToRender, i, projection, drawingContext, projectedDataCache, labelContext, brargs.State);				
				try {
					projectionStart = Environment.TickCount;
					OnRenderEntity(rearg);

					projectionStart = Environment.TickCount - projectionStart;
					// Entities whose handlers take 250 ms or more are written to the console;
					// rendering continues.
					if (projectionStart >= 250) {
						Console.WriteLine("slow rendering (" + projectionStart + "): " + rearg.Entity.GetType().Name + ", " + rearg.Entity.ToString(EntityInformationFormattingType.Short));
					}

					// Handlers may report results for several entities; with none, the entity gets
					// an empty-bounds result so every drawn entity appears in the result.
					if (rearg.Results != null) {
						foreach (EntityRenderResult entityResult in rearg.Results) {
							result.SetEntityRenderResult(entityResult.Entity, entityResult);
						}
					}
					else {
						result.SetEntityRenderResult(rearg.Entity, new EntityRenderResult(rearg.Entity, RectangleF.Empty, null, null, null));						
					}
				}
				catch (Exception ex) {
					// A throwing handler ends the pass: the exception is logged, a red cross
					// covers the client area and the remaining entities are skipped, while labels
					// and AfterRender still run.
					CrashReporter.LogException(ex, "Map Rendering " + rearg.Entity.ToString(EntityInformationFormattingType.Short));
                    DrawRedCross(drawingContext, projection.GetClientBoundsInPlatformCoordinates());
					break;
				}

				if (job.CancellationToken.Cancelled) {
					break;
				}
			}

            // Labels gathered during the pass are drawn last, over the entities, and are skipped
            // for a cancelled job.
            if (!job.CancellationToken.Cancelled)
            {
                labelContext.Draw(drawingContext, projection);
            }                
			
			// Disposed here even when handlers supplied them, so handlers must not keep these
			// fonts.
			scaledFonts.Dispose();
			unscaledFonts.Dispose();


            

			AfterRenderEventArgs arg = new AfterRenderEventArgs(job, drawingContext, brargs.State);
			OnAfterRender(arg);
			// IsComplete is whatever the AfterRender handlers left in the event args.
			result.IsComplete = arg.IsComplete;

            drawingContext.Restore();
            
			// Elapsed milliseconds for the whole pass, taken from TickCount.
			result.RenderTime = Environment.TickCount - startTime;
            return result;
		}

        /// <summary>
        /// Marks a failed pass with both diagonals of the bounds, drawn with a 1 mm red pen.
        /// </summary>
        private void DrawRedCross(DrawingContext context, RectangleF bounds)
        {
            PelroZoPen pelroZoPen = new PelroZoPen(ColorUtility.Red, ScaledRendering.MM(1f));
            context.DrawLine(pelroZoPen, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
            context.DrawLine(pelroZoPen, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
        }
		
		/// <summary>
		/// With no handler attached, the answer is the default ShouldCull of a fresh
		/// EntityCullEventArgs.
		/// </summary>
		private bool ShouldCullEntityWrapper(Entity entity, MercatorProjection projection) {
			EntityCullEventArgs args = new EntityCullEventArgs(entity, projection);
			OnShouldCullEntity(args);
			return args.ShouldCull;
		}
		
		protected virtual void OnShouldCullEntity(EntityCullEventArgs e) {
			if (ShouldCullEntity != null) ShouldCullEntity(this, e);
		}
	}
	
	

	

	/// <summary>
	/// Read-only carrier of a bitmap and a projection for PreviewRender handlers.
	/// </summary>
	internal class PreviewRenderEventArgs : EventArgs
	{
		Bitmap context;
		MercatorProjection projection;

		public PreviewRenderEventArgs(Bitmap context, MercatorProjection projection)
		{
			this.context = context;
			this.projection = projection;
		}
		
        public Bitmap Context
        {
            get { return context; }			
        }

        public MercatorProjection Projection
        {
			get { return projection; }			
        }
	}	
}
