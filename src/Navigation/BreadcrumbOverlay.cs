/*
 * Draws the latest recorded flight as an outlined line on the map, which BreadcrumbOptions can
 * switch off. The overlay keeps a simplified copy of the track and rebuilds it only when the scale
 * changes or the newest fix has moved away from the cached end. On each redraw it projects, clips
 * and strokes that copy twice. Option changes trigger a redraw through OptionsChanged, and Dispose
 * removes that subscription.
 */
using System;
using System.Drawing;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Navigation
{
	public class BreadcrumbOptions : BufferedOptions
	{
		bool showBreadcrumbs = true;

		public BreadcrumbOptions()
		{
		}

		public bool ShowBreadcrumbs
		{
			get
			{
				return this.showBreadcrumbs;
			}
			set
			{
				// Only a real change raises the notification, so setting the same value again
				// causes no redraw.
				if (value != this.showBreadcrumbs)
				{
					this.showBreadcrumbs = value;
					NotifyPropertyChanged();
				}
			}
		}
	}

	class BreadcrumbOverlay : MapOverlay
	{
		static float penWidth = ScaledRendering.MM(1.4f);

		JourneyLogger journeyLogger;
		BreadcrumbOptions options;
		EarthPosition[] cachedPositions;
		double cachedScale;

		public BreadcrumbOverlay(JourneyLogger journeyLogger, BreadcrumbOptions options)
		{
			this.journeyLogger = journeyLogger;
			this.options = options;
			this.Layer = OverlayLayers.JourneyLogger;
			this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
			this.options.OptionsChanged += OnOptionsChanged;
		}

		public override void Dispose()
		{
			this.options.OptionsChanged -= OnOptionsChanged;
			base.Dispose();
		}

		void OnOptionsChanged(object sender, EventArgs e)
		{
			this.RequestRedraw();
		}

		/// <summary>
		/// Coarser scales get a larger simplification tolerance. A scale of 600000 falls to the
		/// second branch and yields 0.05, while 100000 yields 0.01. Draw skips scales above
		/// 1000000, so the first branch is reached only at exactly 1000000.
		/// </summary>
		double GetLineComplexityThreshold(double scale)
		{
			if (scale >= 1000000.0)
            {
                return 0.1;
            }
			else if (scale >= 500000.0)
            {
                return 0.05;
            }
            else if (scale >= 250000.0)
            {
                return 0.025;
            }
            return 0.01;
        }

		protected override internal void Draw(Garvelix.PelroZo.Drawing.DrawingContext context, Garvelix.PelroZo.Mapping.MercatorProjection projection, Garvelix.PelroZo.Mapping.MapFonts mapFonts, bool printing)
		{
			if (this.options.ShowBreadcrumbs && this.journeyLogger.LastFlight != null && this.journeyLogger.LastFlight.Positions.Count > 1 && this.Map.Projection.Scale <= 1000000.0)
			{
				// The simplified track is rebuilt when none exists yet, when the newest logged fix
				// is 1.0 or more from the cached last point, or when the scale differs from the
				// one it was built for.
				if (cachedPositions == null || GreatCircle.CalculateDistance(cachedPositions[cachedPositions.Length - 1], journeyLogger.LastFlight.Positions[journeyLogger.LastFlight.Positions.Count - 1]) >= 1.0 || cachedScale != projection.Scale)
				{
					this.cachedScale = projection.Scale;
					this.cachedPositions = GeometryUtilities.ReduceLineComplexity(this.journeyLogger.LastFlight.Positions.ToArray(), GetLineComplexityThreshold(cachedScale), false);
				}
				
				PointF[] localPoints = new PointF[cachedPositions.Length + 1];
				for (int i = 0; i < cachedPositions.Length; i++)
                {
					localPoints[i] = this.Map.Projection.WorldToLocalPlatform(cachedPositions[i]);
                }
				// The extra final slot holds the unsimplified newest fix, so the line reaches the
				// current position even when the cached, simplified points end short of it.
				localPoints[localPoints.Length - 1] = this.Map.Projection.WorldToLocalPlatform(this.journeyLogger.LastFlight.Positions[this.journeyLogger.LastFlight.Positions.Count - 1]);

				RectangleF bounds = this.Map.Projection.GetClientBoundsInPlatformCoordinates();
				// Inflating by the pen width keeps clipped ends just outside the visible area, so
				// the stroke is not cut short at the edge.
				bounds = bounds.InflateRect(BreadcrumbOverlay.penWidth, BreadcrumbOverlay.penWidth);
				localPoints = PolygonUtilities.ClipPolyline(bounds, localPoints);
				if (localPoints.Length >= 2)
				{
					PelroZoPen outerBorderPen = new PelroZoPen(PelroZoColorTable.BreadcrumbTrailOutlineColor, BreadcrumbOverlay.penWidth);
					// The full-width outline pen is drawn first and this pen, 2 narrower, over it,
					// which leaves an outlined trail.
					PelroZoPen innerPen = new PelroZoPen(PelroZoColorTable.BreadcrumbTrailFillColor, BreadcrumbOverlay.penWidth - 2.0f);

					context.DrawLines(outerBorderPen, localPoints);
					context.DrawLines(innerPen, localPoints);
				}
			}			
		}
	}
}
