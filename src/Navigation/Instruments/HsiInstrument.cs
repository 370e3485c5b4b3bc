/*
 * Draws a horizontal situation indicator: a compass rose turned so the current heading sits at the
 * top, a heading bug, a mode box, and a lateral and optional vertical deviation scale with a
 * needle or off-scale triangle. The constructor subscribes to altitude, position and heading
 * monitors, course and approach events, option changes and a one-second timer, and each of these
 * runs CalculateFields. CalculateFields picks a mode (tracked waypoint radial first, then final
 * approach runway, then active course) and works out the bug and deviations into locals. It stores
 * them and requests a redraw only when one has moved past its tolerance. DrawForeground then
 * renders from those stored fields without recalculating anything.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	using System;
	using System.Drawing;
	using Garvelix.Aviation.Managers;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.Mapping;
	using Garvelix.Aviation;

	internal class HsiInstrument : InstrumentBase
	{
		#region Constants
		/// <summary>
		/// Multiplying degrees by this gives radians; dividing radians by it, as the glideslope
		/// step does, gives degrees.
		/// </summary>
		const double DEGTORAD = Math.PI / 180d;
		/// <summary>
		/// Span of the runway lateral scale in degrees; with 0.5 degree dot spacing the needle
		/// reads from -3 to +3 degrees across the scale.
		/// </summary>
		const double ILSLATERALDEGREES = 6d;
		const double ILSVERTICALDEGREES = 1.4d; // 1400' per nm
		#endregion Constants

		#region Members
		Bitmap backgroundBitmap;
		/// <summary>
		/// Shared by every instance and rebuilt whenever an instance draws at a different size, so
		/// instruments of different sizes replace each other's copy.
		/// </summary>
		static Bitmap InstrumentBackgroundBitmap;

		NavigationServices inflightServices;
		NavigationData navigationData;
		InstrumentOptions options;
		ApproachServices extendedCentreline;
		CourseGuard courseGuard;
		MagneticDeclination magneticDeclination;
		/// <summary>
		/// Stays NaN until a heading is known; while it is NaN, DrawForeground draws only the
		/// no-data flag.
		/// </summary>
		float heading = float.NaN;
		float bug = float.NaN;

		/// <summary>
		/// Deviation in scale units; NaN hides the needle and the dot scale. UnitCount is how many
		/// units span the scale width, UnitSpacing is the step between dots, and Angle is the
		/// direction in degrees (0 up, clockwise) along which the scale runs across the dial.
		/// </summary>
		float horizontalDeviationValue = float.NaN;
		float horizontalDeviationUnitCount = float.NaN;
		float horizontalDeviationUnitSpacing = float.NaN;
		float horizontalDeviationAngle = float.NaN;

		float verticalDeviationValue = float.NaN;
		float verticalDeviationUnitCount = float.NaN;
		float verticalDeviationUnitSpacing = float.NaN;
		/// <summary>
		/// Set once the descent-rate alert has been raised, so it is raised at most once per final
		/// approach; cleared when the approach runway changes.
		/// </summary>
		bool shownFpmGuide = false;
		IndependentTimer updateTimer;
		#endregion Members


		#region Constructors
		public HsiInstrument (NavigationServices inflightServices, InstrumentOptions options, MagneticDeclination magneticDeclination)
		{
			// Dispose unsubscribes by calling the same monitor getters with the same arguments, so
			// a threshold changed here must be changed there too.
			this.inflightServices = inflightServices;
			this.navigationData = inflightServices.NavigationData;
			this.options = options;
			this.extendedCentreline = inflightServices.ExtendedCentrelinePlotter;
			this.courseGuard = inflightServices.CourseGuard;
			this.magneticDeclination = magneticDeclination;

			extendedCentreline.FinalApproachChanged += new EventHandler(OnApproachingRunwayEndChanged);
			this.navigationData.GetAltitudeMonitor (1f).ValueChanged += new EventHandler(OnDependentItemChanged);
			this.navigationData.GetPositionMonitor (0.05).ValueChanged += new EventHandler(OnDependentItemChanged);
			this.navigationData.GetHeadingMonitor (0.5f).ValueChanged += new EventHandler(OnDependentItemChanged);
			courseGuard.CourseChanged += new EventHandler(OnDependentItemChanged);
			courseGuard.TrackingWaypointChanged += new EventHandler(OnDependentItemChanged);
			options.OptionsChanged += new EventHandler(OnDependentItemChanged);

			// Forces a recalculation every second on top of the monitor events;
			// OnApproachingRunwayEndChanged enables it only while a final approach runway is set.
			updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			updateTimer.Tick += new EventHandler (OnDependentItemChanged);

			// Runs last so the cached fields hold values before the first draw.
			CalculateFields();
		}

		/// <summary>
		/// Runs when the final approach runway changes. It enables the timer only while a runway is
		/// set, re-arms the descent-rate alert, and recalculates. It then forces a redraw even when
		/// CalculateFields saw no numeric change, because the mode box text depends on the runway.
		/// </summary>
		void OnApproachingRunwayEndChanged (object sender, EventArgs e)
		{
			bool shouldBeEnabled = RunwayEnd != null;
			if (shouldBeEnabled != updateTimer.IsEnabled)
				updateTimer.IsEnabled = shouldBeEnabled;
			shownFpmGuide = false;
			OnDependentItemChanged (sender, e);
			RequestRedraw();
		}

		/// <summary>
		/// Detaches from every source the constructor attached to and disposes the timer; the
		/// static background bitmap is left alone because other instances may still draw with it.
		/// </summary>
		public override void Dispose()
		{
			extendedCentreline.FinalApproachChanged -= new EventHandler(OnApproachingRunwayEndChanged);
			navigationData.GetAltitudeMonitor(1f).ValueChanged -= new EventHandler(OnDependentItemChanged);
			navigationData.GetPositionMonitor(0.05).ValueChanged -= new EventHandler(OnDependentItemChanged);
			navigationData.GetHeadingMonitor(0.5f).ValueChanged -= new EventHandler(OnDependentItemChanged);
			courseGuard.CourseChanged -= new EventHandler(OnDependentItemChanged);
			courseGuard.TrackingWaypointChanged -= new EventHandler(OnDependentItemChanged);
			options.OptionsChanged -= new EventHandler(OnDependentItemChanged);
			updateTimer.Dispose();

			if (backgroundBitmap != null)
			{
				backgroundBitmap.Dispose();
				backgroundBitmap = null;
			}

			base.Dispose();
		}
		#endregion Constructors


		#region Drawing

		/// <summary>
		/// A square in which the rose's numerals, fitted to "88" over 7% of its width, come out at
		/// the heading font's size.
		/// </summary>
		public override Size GetRequiredSize(Graphics graphics)
		{
			using (Font headingFont = options.CreateHeadingFont())
			{
				int size = (int)Math.Ceiling(IndependentText.MeasureText(graphics, "88", headingFont).Width / 0.07f);
				return new Size(size, size);
			}
		}

		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			// Rebuilds the shared bitmap when it is missing or sized differently, disposing the
			// old one first.
			if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Size != bounds.Size)
			{
				if (InstrumentBackgroundBitmap != null)
					InstrumentBackgroundBitmap.Dispose();

				InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Size);
			}

			context.Graphics.DrawImage(InstrumentBackgroundBitmap, 0, 0);
		}


		static Bitmap CreateInstrumentBackgroundBitmap(Size size)
		{
			return InstrumentDrawingUtilities.CreateInstrumentBackgroundImage(size);
		}

		/// <summary>
		/// True only when a waypoint is set and its radial is a number; this mode takes priority
		/// over the final approach runway in both CalculateFields and DrawForeground.
		/// </summary>
		bool TrackingWaypoint
		{
			get { return courseGuard.TrackingWaypoint != null && !double.IsNaN(courseGuard.TrackingRadial); }
		}

		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			if (float.IsNaN(heading))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context, bounds);
				return;
			}

			int textOccupiedRadius, tickOccupiedRadius;
			// The rose reports how far its ticks and numerals reach inward, and the deviation
			// scale is inset by that amount so it sits inside the numerals.
			DrawCompassRose(context, bounds, out textOccupiedRadius, out tickOccupiedRadius, this.heading);

			string trackingIdentifier;
			Color foregroundColor;
			// The mode order matches CalculateFields: waypoint radial, then approach runway, then
			// plain HSI.
			if (TrackingWaypoint)
			{
				trackingIdentifier = "TRK";
				foregroundColor = PelroZoColorTable.InstrumentTrackingColor;
			}
			else if (RunwayEnd != null)
			{
					trackingIdentifier = "ILS " + RunwayEnd.Identifier;
				foregroundColor = ColorUtility.FromArgb(0, 255, 255);
			}
			else
			{
				trackingIdentifier = "HSI";
				foregroundColor = ColorUtility.Lime;
			}

			// Font sized so "888" fills 10% of the width; if no font fits, the method returns here
			// and the deviation scale and ring are not drawn.
			using (Font boxFont = IndependentText.CreateFontToFitWidth(context.Graphics, FontSizing.ReadingFontFamily, FontStyle.Regular, bounds.Width * 0.1f, "888"))
			{
				if (boxFont == null)
					return;
				Size boxContentSize = IndependentText.MeasureText(context, trackingIdentifier, boxFont);
				// Padding widens the box only; its height is the measured text height.
				boxContentSize.Width = boxContentSize.Width + (UIElementSize.StandardPadding * 2);
				// Box centred 35% across and 35% down the instrument, in the rose's upper-left
				// quadrant.
				RectangleF boxArea = new Rectangle(bounds.X + (int)(bounds.Width * 0.35f) - boxContentSize.Width / 2,
												   bounds.Y + (int)(bounds.Height * 0.35f) - boxContentSize.Height / 2,
												   boxContentSize.Width,
												   boxContentSize.Height);

				context.DrawRectangle(boxArea, new PelroZoSolidBrush(ColorUtility.Black), new PelroZoPen(foregroundColor));

				IndependentText.DrawText(context, trackingIdentifier, boxFont, Rectangle.Round(boxArea), TextHAlign.Center, TextVAlign.Middle, foregroundColor);
			}

			// Inset on every side by textOccupiedRadius; for example 300 px bounds with a 30 px
			// inset give a 240 px square.
			Rectangle scaleRectangle = new Rectangle(bounds.X + textOccupiedRadius,
													 bounds.Y + textOccupiedRadius,
													 bounds.Width - (textOccupiedRadius * 2),
													 bounds.Height - (textOccupiedRadius * 2));

			float lateralScale, verticalScale;
			DrawScaleAndCrosshairs(context, scaleRectangle, out lateralScale, out verticalScale);

			// The ring marks one unit of deviation around the centre: a circle of radius
			// lateralScale * spacing with lateral data only, or an ellipse also stretched by the
			// vertical unit when both are present.
			if (!float.IsNaN(lateralScale))
			{
				PelroZoPen hollowCircleRingPen = new PelroZoPen(ColorUtility.FromArgb(0, 255, 0), ScaledRendering.MM(0.5f));

				if (float.IsNaN(verticalDeviationValue))
					context.DrawEllipse(new RectangleF(bounds.X + (bounds.Width / 2) - (lateralScale * horizontalDeviationUnitSpacing),
													   bounds.Y + (bounds.Height / 2) - (lateralScale * horizontalDeviationUnitSpacing),
													   lateralScale * 2f * horizontalDeviationUnitSpacing,
													   lateralScale * 2f * horizontalDeviationUnitSpacing),
										null,
										hollowCircleRingPen);
				else if (!float.IsNaN(horizontalDeviationValue))
					context.DrawEllipse(new RectangleF(bounds.X + (bounds.Width / 2) - (lateralScale * horizontalDeviationUnitSpacing),
													   bounds.Y + (bounds.Height / 2) - (verticalScale * verticalDeviationUnitSpacing),
													   lateralScale * 2f * horizontalDeviationUnitSpacing,
													   verticalScale * 2f * verticalDeviationUnitSpacing),
										null,
										hollowCircleRingPen);

			}
		}

		/// <summary>
		/// Lays out 72 ticks 5 degrees apart, long ones every 10 degrees and numerals every 30
		/// (bold yellow every 90), then the bug and the fixed marker. Each angle is (mark -
		/// heading), so the current heading lands at the top: at heading 090 the 90 mark gets angle
		/// 0.
		/// </summary>
		void DrawCompassRose(DrawingContext context, Rectangle bounds, out int textOccupiedRadius, out int tickOccupiedRadius, float heading)
		{
			float tickLength = bounds.Width * 0.035f;
			// Ticks reach inward from one tick length up to three tick lengths from the edge; at
			// 300 px width, 0.035 * 300 = 10.5 and ceil(31.5) gives 32 px.
			tickOccupiedRadius = (int)Math.Ceiling(tickLength * 3);

			textOccupiedRadius = tickOccupiedRadius;
			Point centrePoint = new Point(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height / 2));
			float halfWidth = bounds.Width / 2;
			float halfHeight = bounds.Height / 2;
			float penWidth = Math.Max(bounds.Width * 0.008f, 1f);

			using (TextFormattingInformation formatting = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, true))
			{
				PelroZoPen tickPen = new PelroZoPen(Color.White, penWidth);

				for (int i = 0; i < 360; i += 5)
				{
					// Divide 360 degrees into 72 ticks (5 degrees per tick)
					float compassAngle = (float)((i * Math.PI) / 180) - ((float)((heading * Math.PI) / 180));
					// Make every other tick stick out a bit further (every 10 degrees)
					float extendTickLength = i % 10 == 0 ? (tickLength * 2) : tickLength;

					// Find start and end points for the tick
					Point tickStart = GetCirclePointRadians(centrePoint, halfWidth - tickLength, halfHeight - tickLength, compassAngle);
					// The tick starts one tick length inside the edge and runs a further one or
					// two lengths inward.
					Point tickEnd = GetCirclePointRadians(centrePoint, halfWidth - tickLength - extendTickLength, halfHeight - tickLength - extendTickLength, compassAngle);

					// Draw the tick
					context.DrawLine(tickPen, tickStart, tickEnd);

					// Every 30 degrees (6th tick), draw a human-readable double or triple-digit compass heading
					if (i % 30 == 0)
					{
						// Numerals are fitted to "88" within twice the tick length; a new pair of
						// fonts is built for each labelled tick.
						using (Font baseFont = IndependentText.CreateFontToFitWidth(context.Graphics, FontSizing.ReadingFontFamily, FontStyle.Regular, tickLength * 2, "88"))
						using (Font boldFont = baseFont != null ? new Font(baseFont.Name, baseFont.Size, FontStyle.Bold) : null)
						{
							// With no font narrow enough, the ticks are drawn without labels.
							if (baseFont == null)
								continue;

							// Move our value so it is 0-359
							int heading10s = i % 360;
							while (heading10s < 0)
								heading10s += 360;

							string compassHeading = InstrumentDrawingUtilities.GetDegreesText(heading10s);

							Font textFont = i % 90 == 0 ? boldFont : baseFont;
							Color textForeColor = i % 90 == 0 ? Color.Yellow : Color.White;
							Size textSize = IndependentText.MeasureText(context.Graphics, compassHeading, textFont, formatting);

							// Pulls the numeral inward past the long tick by the larger of its
							// height and width shares, weighted by the cosine and sine of the
							// heading, so the text box stays clear of the ticks.
							float adjustedRadius = halfWidth - tickLength - extendTickLength - (float)(Math.Max(Math.Abs(Math.Cos(heading * Math.PI / 180d)) * textSize.Height * 0.6, Math.Abs(Math.Sin(heading * Math.PI / 180d)) * textSize.Width * 0.6));
							Point textPoint = GetCirclePointRadians(centrePoint, adjustedRadius, adjustedRadius, compassAngle);

							Rectangle textBounds = new Rectangle(textPoint.X - (textSize.Width / 2), textPoint.Y - (textSize.Height / 2), textSize.Width, textSize.Height);

							IndependentText.DrawText(context.Graphics, compassHeading, textFont, textBounds, formatting, textForeColor);

							// Only the width of the 30 degree label is added to the inset,
							// reserving room for one numeral beyond the ticks.
							if (i == 30)
								textOccupiedRadius += textSize.Width;
						}
					}
				}
			}

			if (!float.IsNaN(this.bug))
			{
				// The bug angle is taken relative to the heading, matching the rose rotation.
				InstrumentDrawingUtilities.DrawCompassRoseBug(context, centrePoint, halfWidth, halfHeight, tickLength, this.bug - heading, penWidth);
			}

			// Draw marker outside compass
			InstrumentDrawingUtilities.DrawCompassRoseMarker(context, centrePoint, bounds, tickLength);
		}

		/// <summary>
		/// Angle 0 points up and increases clockwise; the y offset is subtracted because screen y
		/// grows downward. For example, pi/2 radians with radius 100 gives origin + (100, 0).
		/// </summary>
		static Point GetCirclePointRadians(Point origin, float radiusX, float radiusY, float radians)
		{
			float xOffset = (float)Math.Sin(radians) * radiusX;
			float yOffset = (float)Math.Cos(radians) * radiusY;
			return new Point(origin.X + (int)Math.Round(xOffset), origin.Y - (int)Math.Round(yOffset));
		}

		/// <summary>
		/// Converts deviation units to pixels, draws the dot scales and the needles, and returns
		/// both scales so DrawForeground can size the ring.
		/// </summary>
		void DrawScaleAndCrosshairs(DrawingContext context, Rectangle bounds, out float lateralScale, out float verticalScale)
		{
			PointF centrePoint = new PointF(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height / 2));
			float blobRadius = bounds.Width * 0.012f;
			PelroZoBrush blobBrush = new PelroZoSolidBrush(ColorUtility.White);
			lateralScale = float.NaN;
			// Pixels per unit: a width of 240 over 10 units gives 24 px, and over the 6 runway
			// degrees gives 40 px.
			if (!float.IsNaN(horizontalDeviationValue))
				lateralScale = bounds.Width / horizontalDeviationUnitCount;

			verticalScale = float.NaN;
			if (!float.IsNaN(verticalDeviationValue))
				verticalScale = bounds.Height / (float)ILSVERTICALDEGREES;

			#region Lateral Blobs

			if (!float.IsNaN(lateralScale))
			{
				// Dots start two spacings out and stop before half the unit count, mirrored on
				// each side: spacing 1 and count 10 give 2, 3 and 4; spacing 0.5 and count 6 give
				// 1, 1.5, 2 and 2.5.
				float lateralBlobDistance = horizontalDeviationUnitSpacing * 2;
				while (lateralBlobDistance < horizontalDeviationUnitCount / 2)
				{
					PointF tempBlobPoint = GetCirclePointRadians(new Point((int)centrePoint.X, (int)centrePoint.Y), lateralBlobDistance * lateralScale, lateralBlobDistance * lateralScale, horizontalDeviationAngle * (float)DEGTORAD);
					context.DrawEllipse(new RectangleF(tempBlobPoint.X - blobRadius, tempBlobPoint.Y - blobRadius, blobRadius * 2, blobRadius * 2), blobBrush, null);

					// Same distance on the opposite side, 180 degrees round.
					tempBlobPoint = GetCirclePointRadians(new Point((int)centrePoint.X, (int)centrePoint.Y), lateralBlobDistance * lateralScale, lateralBlobDistance * lateralScale, (horizontalDeviationAngle - 180) * (float)DEGTORAD);
					context.DrawEllipse(new RectangleF(tempBlobPoint.X - blobRadius, tempBlobPoint.Y - blobRadius, blobRadius * 2, blobRadius * 2), blobBrush, null);

					lateralBlobDistance = lateralBlobDistance + horizontalDeviationUnitSpacing;
				}
			}
			#endregion Lateral Blobs

			#region Vertical Blobs (only if we're displaying vertical data)
			if (!float.IsNaN(verticalScale))
			{
				// With spacing 0.1 and count 1.4, dots sit at 0.2 to 0.6 above and below the
				// centre.
				float verticalBlobDistance = verticalDeviationUnitSpacing * 2;
				while (verticalBlobDistance < verticalDeviationUnitCount / 2)
				{
					PointF tempBlobPoint = new PointF(centrePoint.X, centrePoint.Y + verticalBlobDistance * verticalScale);
					context.DrawEllipse(new RectangleF(tempBlobPoint.X - blobRadius, tempBlobPoint.Y - blobRadius, blobRadius * 2, blobRadius * 2), blobBrush, null);

					tempBlobPoint = new PointF(centrePoint.X, centrePoint.Y - verticalBlobDistance * verticalScale);
					context.DrawEllipse(new RectangleF(tempBlobPoint.X - blobRadius, tempBlobPoint.Y - blobRadius, blobRadius * 2, blobRadius * 2), blobBrush, null);

					verticalBlobDistance = verticalBlobDistance + verticalDeviationUnitSpacing;
				}
			}
			#endregion Vertical Blobs

			#region Lateral Reading
			if (!float.IsNaN(horizontalDeviationValue))
			{
				// The needle's limit is half the scale width; readings beyond it show as an
				// off-scale triangle.
				DrawLateralReading(context, centrePoint, bounds.Width / 2, lateralScale, this.horizontalDeviationValue, blobRadius, horizontalDeviationAngle);
			}
			#endregion Lateral Reading

			#region Vertical Reading
			if (!float.IsNaN(verticalDeviationValue))
			{
				// Angle 0 runs this scale up and down, so the needle is a horizontal bar moved
				// above or below the centre.
				DrawLateralReading(context, centrePoint, bounds.Width / 2, verticalScale, this.verticalDeviationValue, blobRadius, 0f);
			}
			#endregion Vertical Reading
		}

		/// <summary>
		/// Places a needle lateralCorrection * lateralScale pixels from origin along angle. Beyond
		/// radius on either side, it draws a yellow triangle at the edge instead. Inside, it draws
		/// a magenta bar 1.2 * radius long across the scale direction, with a paler line of half
		/// the width over it. Example: 2 units at 24 px is 48 px, within a 120 px radius.
		/// </summary>
		void DrawLateralReading (Graphics graphics, PointF origin, float radius, float lateralScale, double lateralCorrection, float blobRadius, float angle)
		{
			if (!double.IsNaN (lateralCorrection))
			{
				// Offset in pixels from origin along angle.
				float currentDegrees = (float)(lateralCorrection) * lateralScale;

				if (currentDegrees < -radius)
				{
					// Off scale Left of Instrument
					PointF trianglePoint = PolygonUtilities.GetCirclePoint(origin, -radius, angle);
					PelroZoBrush triangleBrush = new PelroZoSolidBrush(ColorUtility.Yellow);
					// Triangle tip on the edge at -radius, with its other two corners 10 blob
					// radii away at angle -35 and angle +35.
					graphics.DrawPolygon (new PointF[] { trianglePoint,
						PolygonUtilities.GetCirclePoint (trianglePoint, blobRadius * 10, angle - 35),
						PolygonUtilities.GetCirclePoint (trianglePoint, blobRadius * 10, angle + 35) },
						triangleBrush, null);
				}
				else if (currentDegrees > radius)
				{
					// Off scale Right of Instrument
					PointF trianglePoint = PolygonUtilities.GetCirclePoint(origin, radius, angle);
					PelroZoBrush triangleBrush = new PelroZoSolidBrush(ColorUtility.Yellow);

					graphics.DrawPolygon (new PointF[] { trianglePoint,
						PolygonUtilities.GetCirclePoint (trianglePoint, blobRadius * 10, angle - 145),
						PolygonUtilities.GetCirclePoint (trianglePoint, blobRadius * 10, angle - 215) },
						triangleBrush, null);
				}
				else
				{
					// At least 2 scaled pixels wide so the bar stays visible on small instruments.
					float lineWidth = Math.Max(blobRadius * 2.25f, 2 * ScaledRendering.Scale);

					// Lateral Reading in middle
					PointF lineOrigin = PolygonUtilities.GetCirclePoint (origin, currentDegrees, angle);
					PelroZoPen pen = new PelroZoPen (PelroZoColorTable.InstrumentMagentaLineColor, lineWidth);
					graphics.DrawLine(pen, PolygonUtilities.GetCirclePoint(lineOrigin, radius * 0.6f, angle + 90), PolygonUtilities.GetCirclePoint(lineOrigin, radius * 0.6f, angle - 90));
					// Second, narrower pass in a blend of magenta and white, drawn over the first
					// bar.
					pen = new PelroZoPen (ColorUtility.InterpolateColors (PelroZoColorTable.InstrumentMagentaLineColor, ColorUtility.White, 0.75f), lineWidth / 2);
					graphics.DrawLine (pen, PolygonUtilities.GetCirclePoint(lineOrigin, radius * 0.6f, angle + 90), PolygonUtilities.GetCirclePoint(lineOrigin, radius * 0.6f, angle - 90));
				}
			}
		}

		#endregion Drawing

		#region Dependent Item Changed

		/// <summary>
		/// Every subscribed event and each timer tick funnels here; sender and arguments are
		/// ignored.
		/// </summary>
		void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		/// <summary>
		/// Computes into locals named like the fields, then compares them with the stored values.
		/// UnitCount and UnitSpacing are written straight to the fields, since they are fixed per
		/// mode.
		/// </summary>
		void CalculateFields()
		{
			MagneticDeclinationWarning resultMode;
			// NaN when magnetic display is off or position is unknown; in magnetic mode with no
			// position, the heading and bugs below become NaN and the no-data flag shows.
			float magneticDeclination = options.TrackDisplayType == TrackDisplayType.DegreesMagnetic && (navigationData.Position != EarthPosition.Unknown) ?
				this.magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0, out resultMode) :
				float.NaN;

			// Calculate new values
			float heading = navigationData.Heading;

			if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
				heading = heading - magneticDeclination;

			float bug = float.NaN;
			float horizontalDeviationValue = float.NaN;
			float horizontalDeviationAngle = float.NaN;
			float verticalDeviationValue = float.NaN;

			if (TrackingWaypoint)
			{
				if (navigationData.Position != EarthPosition.Unknown)
				{
					bug = (float)courseGuard.TrackingRadial;

					if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
						bug = bug - magneticDeclination;

					// A point 50 along the radial fixes the great circle that cross-track error is
					// measured against; the sign is flipped for display.
					EarthPosition fiftyMileBearingPosition = GreatCircle.CalculatePosition (courseGuard.TrackingWaypoint.Position, courseGuard.TrackingRadial, 50d);
					horizontalDeviationValue = -(float)GreatCircle.CalculateCrossTrackError (courseGuard.TrackingWaypoint.Position, fiftyMileBearingPosition, navigationData.Position);
					horizontalDeviationUnitSpacing = 1;
					horizontalDeviationUnitCount = 10;
					horizontalDeviationAngle = (float)courseGuard.TrackingRadial;
					// Flip the HSI so we are tracking that way, not "Which way to turn"
					horizontalDeviationAngle = horizontalDeviationAngle - (navigationData.Heading - 90);
				}
			}
			else if (RunwayEnd != null)
			{
				#region Set up bug values
				if (navigationData.Position != EarthPosition.Unknown && !float.IsNaN (heading))
				{
					// In runway mode the bug points at the threshold.
					bug = (float)GreatCircle.CalculateHeading (navigationData.Position, RunwayEnd.ThresholdPosition);

					if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
						bug = bug - magneticDeclination;
				}

				double headingToThreshold = GreatCircle.CalculateHeading (navigationData.Position, RunwayEnd.ThresholdPosition);
				bool mappedPrecisely;
				double trueBearing = RunwayEnd.GetTrueBearing(out mappedPrecisely);

				if (!mappedPrecisely)	// Ignore a bearing not mapped precisely, as we don't know what to compare it to
					trueBearing = double.NaN;

				// Difference in degrees between the runway bearing and the bearing to the
				// threshold.
				horizontalDeviationValue = (float)BearingUtilities.GetDifference (trueBearing, headingToThreshold);

				// If we're outside 60 degrees of the runway bearing, don't show anything
				if (Math.Abs (horizontalDeviationValue) >= 60)
					horizontalDeviationValue = float.NaN;
				#endregion Set up bug values

				#region Set up lateral and vertical deviations
				// Dots every 0.5 degree over a 6 degree span.
				horizontalDeviationUnitSpacing = 0.5f;
				horizontalDeviationUnitCount = (float)ILSLATERALDEGREES;
				// 90 degrees lays the lateral scale out horizontally
				horizontalDeviationAngle = 90.0f;

				#region Vertical Deviation
				// Don't do vertical deviations if the user has us suppressed, or the altitude is below 500ft above the runway threshold.
				// The user probably isn't on approach in this case.
				if (!float.IsNaN(navigationData.Altitude) && (!float.IsNaN(RunwayEnd.ThresholdElevation)) &&
					(navigationData.Altitude >= RunwayEnd.ThresholdElevation + 500) &&
					(options.EnableVerticalIls))
				{
					double distanceToThreshold = GreatCircle.CalculateDistance (navigationData.Position, RunwayEnd.ThresholdPosition);
					double altitudeAboveThreshold = navigationData.Altitude - RunwayEnd.ThresholdElevation;
					// Feet over 6076.11549 feet per nautical mile, so the ratio with
					// distanceToThreshold gives the pitch angle.
					double altitudeAboveThresholdMiles = altitudeAboveThreshold / 6076.11549d;

					// Example: 1000 ft at 3 nm gives 0.1646 / 3, which is about 3.14 degrees; a 3
					// degree glideslope then reads -0.14, outside the 0.1 alert window.
					double pitchToRunwayThresholdRadians = Math.Atan (altitudeAboveThresholdMiles / distanceToThreshold);
					double pitchToRunwayThresholdDegrees = pitchToRunwayThresholdRadians / DEGTORAD;
					verticalDeviationValue = (float)(extendedCentreline.Options.Glideslope - pitchToRunwayThresholdDegrees);
					verticalDeviationUnitSpacing = 0.1f;
					verticalDeviationUnitCount = (float)ILSVERTICALDEGREES;

					// Raised once per approach, when within 0.1 degree of the glideslope.
					if (Math.Abs (verticalDeviationValue) <= 0.1d && !shownFpmGuide)
					{
						ShowFpmGuide(distanceToThreshold, altitudeAboveThreshold);
						shownFpmGuide = true;
					}
				}
				#endregion
				#endregion Set up lateral and vertical deviations
			}
			else if (courseGuard.Course != null && navigationData.Position != EarthPosition.Unknown && !float.IsNaN (heading))
			{
				#region Set up bug values
				if (courseGuard.Course.CourseType == CourseType.RhumbLine)
					bug = (float)RhumbLine.CalculateHeading (navigationData.Position, courseGuard.Course.Finish.Position);
				else
					bug = (float)GreatCircle.CalculateHeading (navigationData.Position, courseGuard.Course.Finish.Position);

				if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
					bug = bug - magneticDeclination;
				#endregion

				#region Set up lateral and vertical deviations
				if (courseGuard.Course != null)
				{
					horizontalDeviationValue = -(float)GreatCircle.CalculateCrossTrackError (courseGuard.Course.Start.Position, courseGuard.Course.Finish.Position, navigationData.Position);
					horizontalDeviationUnitSpacing = 1;
					horizontalDeviationUnitCount = 10;
					horizontalDeviationAngle = (float)courseGuard.Course.Track;
					// Flip the HSI so we are tracking that way, not "Which way to turn"
					horizontalDeviationAngle = horizontalDeviationAngle - (navigationData.Heading - 90);
				}
				#endregion
			}

			// Redraws only when a value moves past its tolerance: 1 degree for bug and heading,
			// 0.1 lateral, 0.5 angle and 0.01 vertical. All five are stored together so they stay
			// consistent with each other.
			if (AreNumbersDifferent (bug, this.bug, 1d) ||
				AreNumbersDifferent (heading, this.heading, 1d) ||
				AreNumbersDifferent (horizontalDeviationValue, this.horizontalDeviationValue, 0.1d) ||
				AreNumbersDifferent(horizontalDeviationAngle, this.horizontalDeviationAngle, 0.5d) ||
				AreNumbersDifferent (verticalDeviationValue, this.verticalDeviationValue, 0.01d)
			)
			{
				this.bug = bug;
				this.heading = heading;
				this.horizontalDeviationValue = horizontalDeviationValue;
				this.horizontalDeviationAngle = horizontalDeviationAngle;
				this.verticalDeviationValue = verticalDeviationValue;
				RequestRedraw();
			}
		}

		/// <summary>
		/// Needs a known speed of at least 30; otherwise no alert is added, and shownFpmGuide is
		/// still set by the caller.
		/// </summary>
		void ShowFpmGuide(double distanceToThreshold, double altitudeAboveThresholdFeet)
		{
			if (!Single.IsNaN (navigationData.Speed) && navigationData.Speed >= 30)
			{
				// Example: 3 nm at 90 kt is 2 min, so 1000 ft gives 500 fpm.
				double minutes = distanceToThreshold / navigationData.Speed * 60;
				double fpm = altitudeAboveThresholdFeet / minutes;
				// Rounds to the nearest 10: 473 fpm becomes 47.3, then 47, then 470.
				int fpmRounded = (int)Math.Round(fpm / 10) * 10;
				string message = "Descend at " + fpmRounded + " fpm";
				inflightServices.WarningService.AddAlert(
					new Alert(message,
						PelroZoSound.Information));
			}
		}

		/// <summary>
		/// Null when no final approach is set; it is read fresh on each access so the mode follows
		/// the plotter.
		/// </summary>
		RunwayEnd RunwayEnd
		{
			get { return extendedCentreline.FinalApproachRunway; }
		}
		#endregion Dependent Item Changed

	}
}
