/*
 * Draws a compass wheel: the top slice of a large circle carrying notches and degree labels for 40
 * degrees either side of the current heading value. It also shows a centre marker, a bug for the
 * bearing to the active course's finish, and the track and desired track as text along the bottom.
 * Position, heading, course and option events feed CalculateFields, which derives track and bug,
 * applies magnetic declination when that display type is chosen, and requests a redraw only when
 * either value moves. DrawBackground and DrawForeground render from these two cached fields, and
 * GetRequiredSize gives the layout its height.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
namespace Garvelix.PelroZo.Navigation.Instruments
{
	class WheelTrackInstrument : InstrumentBase
	{
		private CourseGuard courseGuard;
		private NavigationData navigationData;
		private MagneticDeclination magneticDeclination;
		private InstrumentOptions instrumentOptions;

		/// <summary>
		/// Vertical space reserved above the wheel for the marker; both background and foreground
		/// shift the circle down by this amount.
		/// </summary>
		int MARKERSIZE = ScaledRendering.ScaleInt(9);
		int MARKERTHICKNESS = ScaledRendering.ScaleInt(3);
		/// <summary>
		/// Cached, display-adjusted values used by DrawForeground. A NaN heading draws the no-data
		/// flag, and a NaN bug hides the bug and the desired-track text.
		/// </summary>
		private float heading = float.NaN;
		private float bug = float.NaN;
		private Bitmap backgroundBitmap = null;

		public WheelTrackInstrument(
			CourseGuard courseGuard,
			NavigationData navigationData,
			MagneticDeclination magneticDeclination,
			InstrumentOptions instrumentOptions)
		{
			this.courseGuard = courseGuard;
			this.navigationData = navigationData;
			this.magneticDeclination = magneticDeclination;
			this.instrumentOptions = instrumentOptions;

			// Subscribe to notifications
			navigationData.GetPositionMonitor(0.25).ValueChanged += OnDependentItemChanged;
			navigationData.GetHeadingMonitor(2f).ValueChanged += OnDependentItemChanged;
			courseGuard.CourseChanged += OnDependentItemChanged;
			instrumentOptions.OptionsChanged += OnDependentItemChanged;

			CalculateFields();
		}

		/// <summary>
		/// Disposing
		/// </summary>
		public override void Dispose()
		{
			// Dispose notifications
			navigationData.GetPositionMonitor(0.25).ValueChanged -= OnDependentItemChanged;
			navigationData.GetHeadingMonitor(2f).ValueChanged -= OnDependentItemChanged;
			courseGuard.CourseChanged -= OnDependentItemChanged;
			instrumentOptions.OptionsChanged -= OnDependentItemChanged;

			if (backgroundBitmap != null) {
				backgroundBitmap.Dispose();
				backgroundBitmap = null;
			}

			base.Dispose();
		}
		/// <summary>
		/// The circle is as tall as the bounds are wide and starts MARKERSIZE below the top, so
		/// clipping to the bounds leaves only its upper slice. The previous clip is restored
		/// afterwards.
		/// </summary>
		protected override void DrawBackground(
			DrawingContext context,
			Rectangle bounds)
		{
			// Fill in the background
			Rectangle rect = new Rectangle(bounds.X, bounds.Y + MARKERSIZE, bounds.Width, bounds.Width);
			using (Brush brush = CreateBackgroundBrush())
			{
				Region oldClip = context.Graphics.Clip;
				context.Graphics.Clip = new Region(bounds);
				context.Graphics.FillEllipse(brush, rect);
				context.Graphics.Clip = oldClip;
			}
		}

	    protected override void DrawForeground(DrawingContext context, Rectangle clipBounds)
		{
			// Uses the same offset as DrawBackground so the rose lines up with the filled ellipse.
			clipBounds.Y += MARKERSIZE;
			clipBounds.Height -= MARKERSIZE;
			if (float.IsNaN(heading))
			{
				InstrumentDrawingUtilities.DrawNoDataFlag(context.Graphics, clipBounds);
			}
			else {
				Rectangle compassRose = new Rectangle(clipBounds.X, clipBounds.Y, clipBounds.Width, clipBounds.Width);
				float w = compassRose.Width / 2;
				float h = compassRose.Height / 2;

				Point center = new Point(
					compassRose.X + compassRose.Width / 2,
					compassRose.Y + compassRose.Height / 2);

				float lineThickness = Math.Max(compassRose.Width * 0.008f, 1);

				// For printing the degree numbers, so that the numbers are upright.
				using (TextFormattingInformation sf = TextFormattingInformation.CreateFormattingInformation(
					false,
					false,
					StringAlignment.Center,
                    StringAlignment.Center,
                    true))
				{
					// Draw the degree notches and numbers.
					int minDegree = (int)Math.Round((heading - 40)) / 5 * 5;
					// Ticks run over heading ±40, rounded, with integer division truncating toward
					// zero to a multiple of 5. For heading 123.4, 83 becomes 80 and 163 becomes
					// 160, giving ticks 80 to 160.
					int maxDegree = (int)Math.Round((heading + 40)) / 5 * 5;

					using (Pen pen = new Pen(
						Color.White,
						lineThickness))
					{
						for (
							int t = minDegree;
							t <= maxDegree;
							t += 5)
						{
							// Each tick angle is taken relative to the current heading value, so
							// that value falls at relative angle 0.
							float degree = t - heading;

							// Tens get a notch reaching 2.5% in from the rim and fives 1.5%; only
							// tens are labelled.
							float extent = t % 10 == 0 ? 0.025f : 0.015f;
							PointF outerPoint = Garvelix.PelroZo.Drawing.PolygonUtilities.GetCirclePoint(center, w, h, degree);
							PointF innerPoint = Garvelix.PelroZo.Drawing.PolygonUtilities.GetCirclePoint(center, w * (1f - extent), h * (1f - extent), degree);
							GraphicsExtensions.DrawLine(context.Graphics, pen, outerPoint, innerPoint);

							if (t % 10 == 0)
							{
								using (Font drawFontStd = instrumentOptions.CreateHeadingFont())
								{
									using (Font drawFontBold = new Font(drawFontStd.Name, drawFontStd.Size, FontStyle.Bold))
									{
										// Labels are brought into 0..359, so tick -20 near north
										// reads 340.
										int displayTarget = t % 360;
										while (displayTarget < 0)
											displayTarget += 360;
										string text = InstrumentDrawingUtilities.GetDegreesText(displayTarget);

										// Multiples of 90 are drawn in bold yellow; all other
										// labels are regular white.
										Font font = t % 90 == 0 ? drawFontBold : drawFontStd;
										Color color = t % 90 == 0 ? Color.Yellow : Color.White;

										// Measure the width of the rotated text.
										Size textSize = IndependentText.MeasureText(
											context.Graphics,
											text,
											font,
											sf);

										// The label radius is 97% of the rim, less the larger of
										// half the text height times |cos| and half the text width
										// times |sin| of the heading.
										float t1 = w * 0.97f - Math.Max(
											(float)(Math.Abs(Math.Cos(heading * Math.PI / 180d)) * textSize.Height * 0.5),
											(float)(Math.Abs(Math.Sin(heading * Math.PI / 180d)) * textSize.Width * 0.5));
										PointF point = Garvelix.PelroZo.Drawing.PolygonUtilities.GetCirclePoint(
											center,
											t1, t1,
											degree);

										Rectangle rect = Rectangle.Round(new RectangleF(
											point.X - textSize.Width / 2,
											point.Y - textSize.Height / 2,
											textSize.Width,
											textSize.Height));

										IndependentText.DrawText(
											context.Graphics,
											text,
											font,
											rect,
											sf,
											color);
									}
								}
							}
						}
					}

					// Add the compass rose marker and the bug.
					{
						var adjustedRect = compassRose;
						// Bug and marker sit on a circle grown by 2% of the width on each side.
						adjustedRect.Inflate((int)(adjustedRect.Width * 0.02), (int)(adjustedRect.Width * 0.02));

						if (!float.IsNaN(bug))
						{
							InstrumentDrawingUtilities.DrawCompassRoseBug(
								context,
								center,
								adjustedRect.Width / 2,
								adjustedRect.Height / 2,
								adjustedRect.Width * 0.02f,
								bug - heading,
								lineThickness);
						}
						InstrumentDrawingUtilities.DrawCompassRoseMarker(
							context,
							center,
							adjustedRect,
							adjustedRect.Width * 0.02f);
					}

					// Add the fp/gnd heading text to the bottom of the instrument.
					{
						Rectangle headingRect;
						using (Font drawFont = instrumentOptions.CreateDataFont())
						{
							// The track text turns lime when it is within 5 degrees of the bug.
							bool onTrack = !float.IsNaN(bug) && BearingUtilities.AreAnglesClose(heading, bug, 5d);
							string text = FormattingOptions.Default.FormatAngle(heading, false);

							Size textSize = IndependentText.MeasureText(
								context.Graphics,
								text,
								drawFont,
								sf);
							// The box is padded 1.5 mm in width and trimmed 1 mm in height before
							// it is anchored at the bottom centre.
							textSize.Width += (int)ScaledRendering.MM(1.5f);
							textSize.Height -= (int)ScaledRendering.MM(1f);

							headingRect = new Rectangle(
								center.X - textSize.Width / 2,
								clipBounds.Bottom - textSize.Height,
								textSize.Width,
								textSize.Height);

							DrawReadingBackground(context, headingRect);

							Color color = onTrack ? Color.Lime : Color.White;

							headingRect.Height += 2; // HACK ALERT
							IndependentText.DrawText(
								context.Graphics,
								text,
								drawFont,
								headingRect,
								sf,
								color);
						}

						// Add the desired track to the left or right of the reading if we're off course
						if (!float.IsNaN(bug) && !BearingUtilities.AreAnglesClose(heading, bug, 5d))
						{
							// Only when the track is more than 5 degrees off the bug is the
							// desired track drawn. It goes beside the track box, on the side
							// chosen by IsToTheLeftOf, and is nudged 0.5 mm down.
							using (Font drawFont = FontSizing.CreateReadingFont(
								FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Huge) * 0.8f, 0))
							{
								string text = FormattingOptions.Default.FormatAngle(bug, false);

								Size textSize = IndependentText.MeasureText(
									context.Graphics,
									text,
									drawFont,
									sf);
								textSize.Width += (int)ScaledRendering.MM(1f);

								Rectangle rect;
								if (BearingUtilities.IsToTheLeftOf(heading, bug))
								{
									rect = new Rectangle(
										headingRect.X - textSize.Width,
										clipBounds.Bottom - textSize.Height,
										textSize.Width,
										textSize.Height);
								}
								else {
									rect = new Rectangle(
										headingRect.Right,
										clipBounds.Bottom - textSize.Height,
										textSize.Width,
										textSize.Height);
								}
								rect.Y += (int)ScaledRendering.MM(.5f);
								IndependentText.DrawText(
									context.Graphics,
									text,
									drawFont,
									rect,
									sf,
									ColorUtility.White,
									ColorUtility.Black
									);
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Fills a black box with its top corners cut by 1 mm and outlines it in white along the
        /// sides and top. DrawLines leaves the path open, so the bottom edge is not stroked.
        /// </summary>
        private void DrawReadingBackground(DrawingContext graphics, RectangleF originalBounds)
        {
            RectangleF bounds = originalBounds;
            float dim = ScaledRendering.MM(1);

            PointF[] points = new PointF[] {
                                      new PointF( bounds.X,    bounds.Bottom ),
                                      new PointF( bounds.X,    bounds.Y + dim ),
                                      new PointF( bounds.X + dim, bounds.Y ),
                                      new PointF( bounds.Right - dim, bounds.Y ),
                                      new PointF( bounds.Right,   bounds.Y + dim ),
                                      new PointF( bounds.Right,   bounds.Bottom ),
                                  };

            graphics.DrawPolygon(
                points,
                new PelroZoSolidBrush(ColorUtility.Black),
                null);

            graphics.DrawLines(
                new PelroZoPen(ColorUtility.White),
                points);
        }

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		/// <summary>
		/// Recalculates the bug and heading, redrawing when either has changed.
		/// </summary>
		private void CalculateFields()
		{
            MagneticDeclinationWarning mdw;
            // Declination is computed only in magnetic mode with a known position. In magnetic
            // mode without a position it stays NaN, which makes heading NaN below and draws the
            // no-data flag.
            float magneticVariation = instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic && navigationData.Position != EarthPosition.Unknown ?
                magneticDeclination.CalculateDeclination(DateTime.Now, (float)navigationData.Position.LatitudeInDegrees, (float)navigationData.Position.LongitudeInDegrees, 0, out mdw) : float.NaN;
            float bug = float.NaN;
            if (courseGuard.Course != null && navigationData.Position != EarthPosition.Unknown)
            {
				// The bug is the bearing from the current position to the active leg's finish,
				// using rhumb-line or great-circle bearing to match the course type.
				if (courseGuard.Course.CourseType == Garvelix.Aviation.CourseType.RhumbLine)
				{
					bug = (float)RhumbLine.CalculateHeading(navigationData.Position, courseGuard.Course.Finish.Position);
				}
				else {
					bug = (float)GreatCircle.CalculateHeading( navigationData.Position, courseGuard.Course.Finish.Position);
				}
                
                if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
                {
                    bug -= magneticVariation;
                }
            }

			float heading = navigationData.Heading;
            if (instrumentOptions.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
            {
                heading -= magneticVariation;
            }
			// Both values are stored together, and a redraw is requested only when
			// AreNumbersDifferent, with tolerance 1, reports that either has moved from the cache.
			if (AreNumbersDifferent(bug, this.bug, 1d)
					|| AreNumbersDifferent(heading, this.heading, 1d))
			{
				this.bug = bug;
				this.heading = heading;
				RequestRedraw();
			}
		}

		/// <summary>
		/// Sizes the wheel from the heading font: the diameter is 21 times the height of "00", and
		/// the visible part is 12% of that plus MARKERSIZE. A 10-pixel height gives a diameter of
		/// 210 and a visible height of 25.2 plus the marker.
		/// </summary>
		public void GetRequiredSize(
			Graphics graphics,
			out float ellipseSize,
			out float visibleHeight)
		{
			using (Font drawFont = instrumentOptions.CreateHeadingFont())
			{
				SizeF chars = graphics.MeasureString("00", drawFont);
				ellipseSize = chars.Height * 21;
				visibleHeight = ellipseSize * 0.12f;
				visibleHeight += MARKERSIZE;
			}
		}
	}
}
