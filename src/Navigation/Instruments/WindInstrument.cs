/*
 * Shows the forecast wind at the aircraft's position and altitude as an instrument tile. It has
 * two layouts: a wind symbol under a direction/speed heading, or two speed components with arrows.
 * Altitude, position, heading and forecast changes all end in SetText. SetText queries the
 * atmospheric model, stores the result in windValue, and sets HeadingText and ReadingText.
 * DrawHeading and DrawReading use those texts as markers to pick a layout and reuse windValue for
 * the drawing. A click flips DisplayMode, which also reruns SetText.
 */
namespace Garvelix.PelroZo.Navigation.Instruments
{
	using System;
	using System.Drawing;

	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Briefing;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Mapping;
	using Garvelix.PelroZo.Properties;

	internal class WindInstrument : SimpleInstrumentBase
	{
		private const string WindText = "WIND";
		private const string HeadText = "HDWND";
		private const string TailText = "TLWND";

		private NavigationData navigationData;
		private AtmosphericModelManager atmosphericModel;
		private InstrumentOptions options;
		private WindInstrumentDisplayMode displayMode;
		private MercatorProjection mapProjection;
		/// <summary>
		/// Last wind from the model. It is left as it was when SetText finds position, altitude or
		/// heading unknown, and both draw methods read it.
		/// </summary>
		private Velocity windValue = Velocity.Invalid;

		public WindInstrument(NavigationData navigationData, AtmosphericModelManager atmosphericModel, InstrumentOptions options)
			: base(options, WindText, "250/17")
		{
			this.navigationData = navigationData;
			this.atmosphericModel = atmosphericModel;
			this.options = options;
			// Altitude, position and forecast changes alter the wind itself, so each recomputes
			// it. Heading changes only affect the component split and have their own handler.
			navigationData.GetAltitudeMonitor(100).ValueChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(2).ValueChanged += OnDependentItemChanged;
			navigationData.GetHeadingMonitor(5).ValueChanged += OnHeadingChanged;
			atmosphericModel.ForecastDataChanged += OnDependentItemChanged;
			SetText();
		}

		public MercatorProjection MapProjection
		{
			get { return mapProjection; }
			// Moves the RotationChanged handler from the old projection to the new one; setting
			// null just detaches it. Rotation triggers a redraw because DrawReading turns the wind
			// symbol by the map rotation.
			set
			{
				if (value != mapProjection)
				{
					if (mapProjection != null)
					{
						mapProjection.RotationChanged -= OnMapRotationChanged;
					}
					mapProjection = value;
					if (mapProjection != null)
					{
						mapProjection.RotationChanged += OnMapRotationChanged;
					}
				}
			}
		}

		private void OnMapRotationChanged(object sender, EventArgs e)
		{
			RequestRedraw();
		}

		private void OnHeadingChanged(object sender, EventArgs e)
		{
			// In WindValue mode the texts do not depend on heading, so heading changes are ignored
			// there.
			if (DisplayMode == WindInstrumentDisplayMode.ComponentValue)
			{
				SetText();
			}
		}

		public override void Dispose()
		{
			// Uses the same monitor arguments as the constructor.
			navigationData.GetAltitudeMonitor(100).ValueChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(2).ValueChanged -= OnDependentItemChanged;
			navigationData.GetHeadingMonitor(5).ValueChanged -= OnHeadingChanged;
			atmosphericModel.ForecastDataChanged -= OnDependentItemChanged;
			base.Dispose();
		}

		public WindInstrumentDisplayMode DisplayMode
		{
			get { return displayMode; }
			set
			{
				if (value != displayMode)
				{
					displayMode = value;
					SetText();
				}
			}
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			SetText();
		}

		protected override void DrawHeading(DrawingContext context, Font headingFont, Rectangle bounds)
		{
			// HeadingText differs from WindText in component mode only after SetText has computed
			// a split, so arrows replace the text. Otherwise, including the NIL and no-data cases,
			// the base draws the heading text.
			if (DisplayMode == WindInstrumentDisplayMode.ComponentValue && HeadingText != WindText)
			{
				if (!float.IsNaN(navigationData.Heading))
				{
					// The factor turns the degree difference into radians. Example: speed 20 at a
					// 30° difference gives head 20·cos30 ≈ 17.3 and cross 20·sin30 = 10.
					double relative = BearingUtilities.GetDifference(navigationData.Heading, windValue.Direction);
					double head = windValue.Speed * Math.Cos(relative * 0.01745329238474369);
					double cross = windValue.Speed * Math.Sin(relative * 0.01745329238474369);
					// For a 40-pixel-high area, each arrow spans 24 pixels (12 either side of
					// centre) with 6-pixel heads.
					float radius = bounds.Height * 0.3f;
					float headw = bounds.Height * 0.15f;
					// Components under 1 get no arrow. This arrow is vertical, a quarter of the
					// width in, and the sign of head picks whether it points down or up.
					if (Math.Abs(head) >= 1)
					{
						PointF left = new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height / 2 - radius);
						PointF right = new PointF(bounds.X + bounds.Width * 0.25f, bounds.Y + bounds.Height / 2 + radius);
						context.DrawArrow(ColorUtility.Yellow, head > 0 ? left : right, head > 0 ? right : left, headw);
					}
					// This arrow is horizontal, three quarters of the width in, and the sign of
					// cross picks whether it points right or left.
					if (Math.Abs(cross) >= 1)
					{
						PointF top = new PointF(bounds.X + bounds.Width * 0.75f - radius, bounds.Y + bounds.Height / 2);
						PointF bottom = new PointF(bounds.X + bounds.Width * 0.75f + radius, bounds.Y + bounds.Height / 2);
						context.DrawArrow(ColorUtility.Yellow, cross < 0 ? top : bottom, cross < 0 ? bottom : top, headw);
					}
				}
			}
			else
			{
				base.DrawHeading(context, headingFont, bounds);
			}
		}

		protected override  void DrawReading(DrawingContext context, Font dataFont, Rectangle bounds)
		{
			// Component readings arrive as "head cross" with one space, so the two values go in
			// the left and right halves.
			if (DisplayMode == WindInstrumentDisplayMode.ComponentValue && ReadingText.IndexOf(' ') != -1)
			{
				context.DrawText(ReadingText.Substring(0, ReadingText.IndexOf(' ')), dataFont, new Rectangle(bounds.X, bounds.Y, bounds.Width / 2, bounds.Height), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
				context.DrawText(ReadingText.Substring(ReadingText.IndexOf(' ') + 1), dataFont, new Rectangle(bounds.Right - (bounds.Width / 2), bounds.Y, bounds.Width / 2, bounds.Height), TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
			}
			else if (ReadingText.Length == 0)
			{
				// Empty text means no wind is known.
				base.DrawReading(context, dataFont, bounds);
			}
			else
			{
				// Any other text, such as "wind" or "NIL", is not drawn; the wind symbol is drawn
				// instead, with the map rotation subtracted so it lines up with a rotated map.
				Velocity arrow = windValue;
				if (MapProjection != null)
				{
					arrow.Direction -= mapProjection.Rotation;
				}
				WeatherDrawing.DrawWind(context, new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), (int)(bounds.Height * 0.45), arrow, ColorUtility.White, ColorUtility.Transparent);
			}
		}

		protected internal override void NotifyClick()
		{
			if (DisplayMode == WindInstrumentDisplayMode.WindValue)
			{
				DisplayMode = WindInstrumentDisplayMode.ComponentValue;
			}
			else
			{
				DisplayMode = WindInstrumentDisplayMode.WindValue;
			}
		}

		private void SetText()
		{
			// Heading is required even in WindValue mode; any unknown input clears the reading.
			if (navigationData.Position == EarthPosition.Unknown || float.IsNaN(navigationData.Altitude) || float.IsNaN(navigationData.Heading))
			{
				HeadingText = WindText;
				ReadingText = string.Empty;
			}
			else
			{
				// Wind for the current UTC time, with the altitude truncated to an int.
				windValue = atmosphericModel.GetWind(DateTime.UtcNow, navigationData.Position, new VerticalPosition((int)navigationData.Altitude));
				if (windValue == Velocity.Invalid)
				{
					HeadingText = WindText;
					ReadingText = string.Empty;
				}
				else
				{
					if (DisplayMode == WindInstrumentDisplayMode.WindValue)
					{
						HeadingText = Garvelix.Aviation.FormattingOptions.Default.FormatAngle(windValue.Direction, false) + "/" + Garvelix.Aviation.FormattingOptions.Default.FormatSpeed(windValue.Speed, false);
						// "wind" is only a marker: it is non-empty and has no space, so
						// DrawReading draws the wind symbol.
						ReadingText = "wind";
					}
					else
					{
						// display headwind or tailwind

						// get resultant as one vector in direction of aircraft then project onto aircraft direction to get headwind and crosswind
						double relative = BearingUtilities.GetDifference(navigationData.Heading, windValue.Direction);

						double head = windValue.Speed * Math.Cos(relative * 0.01745329238474369);
						double cross = windValue.Speed * Math.Sin(relative * 0.01745329238474369);

						// Both raw components must be under 2 in magnitude, before ConvertSpeed,
						// for NIL to show. Example: speed 2.5 at a 45° difference gives about 1.8
						// and 1.8, so NIL.
						if (head < 2 && head > -2 && cross < 2 && cross > -2)
						{
							HeadingText = WindText;
							ReadingText = "NIL";
						}
						else
						{
							string rt = "";
							// Only magnitudes are shown, rounded to whole numbers; the arrows
							// carry the signs. Example: head -17.3 and cross 10 give "17 10" if
							// ConvertSpeed keeps the unit.
							double h = FormattingOptions.Default.ConvertSpeed(Math.Abs(head));
							rt = h.ToString("n0");
							rt += " ";
							rt += FormattingOptions.Default.ConvertSpeed(Math.Abs(cross)).ToString("n0");
							// This string is never drawn. It only has to differ from WindText so
							// DrawHeading draws the arrows.
							HeadingText = head.ToString() + cross.ToString();
							ReadingText = rt;
						}
					}
				}
			}
		}
	}
}
