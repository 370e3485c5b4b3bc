/*
 * Map overlay that draws a position instrument centred at the top of the map control and, when
 * enabled, a direction indicator centred at the bottom. The indicator is either a wheel or a
 * course correction indicator, chosen from the instrument options, and tapping it switches between
 * the two. Draw records positionBounds and trackBounds, and the tap handlers and shortcut menu
 * test against those, so hit testing follows the last drawn layout. GetFollowBounds shrinks a
 * rectangle by the indicator height, which is cached in trackHeight and cleared whenever the style
 * or options change.
 */
using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class InstrumentsOverlay : MapOverlay
	{
		private ApplicationEnvironment environment;
		private NavigationServices navigationServices;
		private DataManager dataManager;
		private MapControl mapControl;
		private int trackHeight;
		private PositionInstrument position;
		private InstrumentBase trackInstrument;
		private WheelTrackInstrument wheel;
		private CourseCorrectionIndicator cci;
		/// <summary>
		/// Starts outside the enum's real values, so the constructor's first DisplayStyle
		/// assignment always counts as a change and creates an instrument.
		/// </summary>
		private DirectionIndicatorDisplayStyle displayStyle = (DirectionIndicatorDisplayStyle)(-1);
		private Rectangle positionBounds, trackBounds;
		
		public InstrumentsOverlay(ApplicationEnvironment environment, MapControl mapControl)
		{
			this.environment = environment;
			this.navigationServices = environment.InFlightServices;
			this.dataManager = environment.DataManager;
			this.mapControl = mapControl;

			this.Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
			this.Layer = 50;
			this.position = new PositionInstrument(this.dataManager.WaypointManager, this.navigationServices, this.dataManager.MagneticDeclination,
				this.environment.Options.InstrumentOptions, this.environment.Options.MappingOptions, false);
			this.position.BackgroundColor = Color.Transparent;
			this.position.RedrawRequested += this.OnRedrawRequested;
			this.position.Click += this.OnPositionClick;
			this.DisplayStyle = this.environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle;
			this.environment.Options.InstrumentOptions.OptionsChanged += this.OnOptionsChanged;
		}

		InstrumentBase TrackInstrument
		{
			get { return this.trackInstrument; }
			set
			{
				// The casts to object force a reference comparison that ignores any overloaded ==
				// operator.
				if((object)value != (object)this.trackInstrument)
				{
					// Moves the redraw subscription from the old instrument to the new one, so
					// only the current instrument can trigger redraws.
					if(this.trackInstrument != null)
						this.trackInstrument.RedrawRequested -= this.OnRedrawRequested;

					this.trackInstrument = value;
					this.OnRedrawRequested(this, EventArgs.Empty);

					if(this.trackInstrument != null)
						this.trackInstrument.RedrawRequested += this.OnRedrawRequested;
				}
			}
		}

		DirectionIndicatorDisplayStyle DisplayStyle
		{
			get { return this.displayStyle; }
			set
			{
				if(value != this.displayStyle)
				{
					this.displayStyle = value;
					// Keeps the outgoing instrument so it can be disposed after the new one is in
					// place.
					InstrumentBase lastTrackInstrument = this.TrackInstrument;

					if(this.displayStyle == DirectionIndicatorDisplayStyle.Wheel)
					{
						if(this.wheel == null)
							this.wheel = new WheelTrackInstrument(this.navigationServices.CourseGuard, this.navigationServices.NavigationData, this.dataManager.MagneticDeclination,
								this.environment.Options.InstrumentOptions);
						this.TrackInstrument = this.wheel;
						// Dropping the other instrument's field means a later switch back creates
						// a fresh one instead of reusing the one disposed below.
						this.cci = null;
					}
					else if(this.displayStyle == DirectionIndicatorDisplayStyle.Cci)
					{
						if(this.cci == null)
							this.cci = new CourseCorrectionIndicator(this.navigationServices.CourseGuard, this.navigationServices.NavigationData, 
								this.environment.Options.InstrumentOptions);
						this.TrackInstrument = this.cci;
						this.wheel = null;
					}
					else
					{
						throw new NotSupportedException();
					}
					if(lastTrackInstrument != null)
						lastTrackInstrument.Dispose();
					// Forces GetFollowBounds to measure the new instrument.
					this.trackHeight = 0;
				}
			}
		}


		private void OnPositionClick(object sender, EventArgs e)
		{
			// Anchors the menu at the horizontal centre of the position instrument's bottom edge,
			// as last drawn.
			this.environment.Interface.ShowShortcutMenu(this.Map, new Point(this.positionBounds.X + this.positionBounds.Width / 2, this.positionBounds.Bottom));
		}

		
		private void OnOptionsChanged(object sender, EventArgs e)
		{
			this.DisplayStyle = this.environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle;
			// Reset even when the style is unchanged, because other options also feed the measured
			// height, such as ShowDirectionIndicator and the data font.
			this.trackHeight = 0;
		}

		
		// Event response functions( for the events fired when some values are changed in the displaying Instruments)
		private void OnRedrawRequested(object sender, EventArgs e)
		{
			this.RequestRedraw();
		}

		
		
		// Function that draws the instruments in the context provided. The context provides the reference to the graphic
		// object  that is used to draw the instruments.
		protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
		{
			
			
			// Draw the Position instrument
			Size size = this.position.GetRequiredSize(context.Graphics);
			// Centred with integer division. For a client width of 800 and an instrument width of
			// 200, X is 400 − 100 = 300.
			this.positionBounds = new Rectangle(this.mapControl.ClientRectangle.X + this.mapControl.ClientRectangle.Width / 2 - size.Width / 2,
				this.mapControl.ClientRectangle.Y, size.Width, size.Height);
			// Skips drawing when the measured size is zero in either direction.
			if (this.positionBounds.Width > 0 && this.positionBounds.Height > 0)
				this.position.Draw(context, this.positionBounds);

			// Draw the course indicator
			if (this.environment.Options.InstrumentOptions.ShowDirectionIndicator)
			{
				if (this.DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
				{
					float totalTrackWidth, totalTrackHeight;
					this.wheel.GetRequiredSize(context.Graphics, out totalTrackWidth, out totalTrackHeight);
					// Centred on the bottom edge. For a 240×240 wheel in an 800-wide client area
					// with bottom 600, the bounds are (280, 360, 240, 240).
					this.trackBounds = Rectangle.Round(new RectangleF(this.mapControl.ClientRectangle.Width / 2 - totalTrackWidth / 2f,
							this.mapControl.ClientRectangle.Bottom - totalTrackHeight, totalTrackWidth, totalTrackHeight));
					this.trackInstrument.Draw(context, this.trackBounds);
				}
				else
				{
					Size requiredSize = this.cci.GetRequiredSize(context.Graphics);
					this.trackBounds = Rectangle.Round(new RectangleF(this.mapControl.ClientRectangle.Width / 2 - requiredSize.Width / 2, this.mapControl.ClientRectangle.Bottom - requiredSize.Height,
							requiredSize.Width, requiredSize.Height));
					this.cci.Draw(context, this.trackBounds);
				}
			}
			else
			{
				// Empty bounds contain no point, so taps stop hitting the hidden indicator.
				this.trackBounds = Rectangle.Empty;
			}
		}
		
		// return the given bounds reduced by the height of the track instrument.
		public Rectangle GetFollowBounds(Rectangle bounds)
		{
			// Measure the height of the larger of the track instruments
			if (this.trackHeight == 0 && this.environment.Options.InstrumentOptions.ShowDirectionIndicator)
			{
				// A temporary Graphics is created because this measurement can happen outside
				// Draw. The result is cached until trackHeight is reset.
				using (Graphics graphics = this.mapControl.CreateGraphics())
				{
					if (this.DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
					{
						float width, height;
						this.wheel.GetRequiredSize(graphics, out width, out height);
						// The float height is truncated, so 120.7 becomes 120.
						this.trackHeight = (int)height;
					}
					else
					{
						using (Font font = environment.Options.InstrumentOptions.CreateDataFont())
						using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Center, false))
						{
							// In the CCI style the reserved height is one line of the data font,
							// measured on sample text, rather than the indicator's full size.
							this.trackHeight = IndependentText.MeasureText(graphics, "abc", font, format).Height;
						}
					}
				}
			}

			// Only the bottom is trimmed. A height of 600 with trackHeight 120 becomes 480, and Y
			// stays the same.
			bounds.Height -= this.trackHeight;
			return bounds;
		}

		// Ask our map whether it likes the gesture.   Typically a true response would result
		// in TouchTap.  If you return true in this function you can get multiple queries per
		// gesture, so implementation must be fast.
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			if (type == MapGestureType.Tap && this.positionBounds.Contains(new Point((int)location.X, (int)location.Y)))
			{
				return true;
			}

			if (type == MapGestureType.Tap && this.trackBounds.Contains(new Point((int)location.X, (int)location.Y)))
			{
				if (this.DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
				{
					// Treats the wheel as a circle whose diameter is the bounds width, centred
					// half a width below the top. With bounds (280, 360, 240, 240) the centre is
					// (400, 480). A tap at (290, 370) is about 156 away, which is beyond the
					// radius of 120, so it falls through to the base.
					float distance = PolygonUtilities.CalculateDistance(location, new PointF(this.trackBounds.X + this.trackBounds.Width / 2, this.trackBounds.Y + this.trackBounds.Width / 2));
					if (distance <= this.trackBounds.Width / 2)
						return true;
				}
				else
				{
					return true;
				}
			}
			// Any other gesture, or any tap outside the instruments, is left to the base overlay.
			return base.WouldLikeGesture(type, location, data);
		}

		// The gesture actually reached us.
		public override void TouchTap(PointF point)
		{
			if (this.positionBounds.Contains(new Point((int)point.X, (int)point.Y)))
			{
				// The position instrument's Click event was wired to OnPositionClick in the
				// constructor.
				this.position.NotifyClick();
			}
			else if (this.trackBounds.Contains(new Point((int)point.X, (int)point.Y)))
			{
				// The new style is the opposite of the stored option, so any value other than Cci
				// becomes Cci.
				DirectionIndicatorDisplayStyle newStyle = (this.environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle == DirectionIndicatorDisplayStyle.Cci) ? DirectionIndicatorDisplayStyle.Wheel : DirectionIndicatorDisplayStyle.Cci;
				this.DisplayStyle = newStyle;
				// The style is applied before the option is written. If writing the option raises
				// OptionsChanged, the handler then finds the style already equal and only clears
				// trackHeight.
				this.environment.Options.InstrumentOptions.DirectionIndicatorDisplayStyle = newStyle;
			}
		}
	}
}
