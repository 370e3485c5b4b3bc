/*
 * Instrument showing two lines of text about where the aircraft is, chosen from position, ground
 * state, tracking waypoint, final approach or active course. It subscribes to change events from
 * waypoints, course guard, centreline plotter, situation service, mapping options and one position
 * monitor. Every event runs CalculateFields, which rebuilds both strings and requests a redraw
 * only when either changed. DrawForeground and GetRequiredSize use the same cached strings, fonts
 * and format, so measured size matches what is drawn. A click clears any tracking waypoint and
 * raises Click unless that waypoint was what the lines described.
 */
using System;
using Garvelix.PelroZo.Drawing;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class PositionInstrument : InstrumentBase
	{
		WaypointManager waypointManager;
		NavigationServices navigationServices;
		MagneticDeclination magneticDeclination;
		InstrumentOptions options;
		MappingOptions mappingOptions;

		Color backgroundColor;

		/// <summary>
		/// Selects which position monitor is subscribed. 0.0 means none yet; it is 0.1 while a
		/// tracking waypoint exists and 1.0 otherwise.
		/// </summary>
		double positionCoarseness;

		string bottomLine;
		string topLine;

		/// <summary>
		/// Set by CalculateFields when the top line describes the tracking waypoint, and read by
		/// NotifyClick.
		/// </summary>
		bool trackingWaypointDisplayed;

		/// <summary>
		/// When false, CalculateFields nulls the bottom line, so it is neither drawn nor measured.
		/// </summary>
		bool showPosition;

		public event EventHandler Click;

		public PositionInstrument(WaypointManager waypointManager, NavigationServices navigationServices, MagneticDeclination magneticDeclination,
			InstrumentOptions options, MappingOptions mappingOptions, bool showPosition)
		{
			this.waypointManager = waypointManager;
			this.navigationServices = navigationServices;
			this.magneticDeclination = magneticDeclination;
			this.options = options;
			this.mappingOptions = mappingOptions;
			this.showPosition = showPosition;

			// Must run before CalculateFields. Because the field starts at 0.0, this first set
			// always differs and subscribes to a position monitor.
			SetPositionCoarseness();

			waypointManager.WaypointsChanged += new EventHandler(OnDependentItemChanged);
			navigationServices.CourseGuard.CourseChanged += new EventHandler(OnDependentItemChanged);
			navigationServices.CourseGuard.TrackingWaypointChanged += new EventHandler(OnTrackingWaypointChanged);
			navigationServices.ExtendedCentrelinePlotter.FinalApproachChanged += new EventHandler(OnDependentItemChanged);
			navigationServices.SituationService.SituationChanged += new EventHandler(OnDependentItemChanged);
			mappingOptions.OptionsChanged += new EventHandler(OnDependentItemChanged);

			CalculateFields();
		}

		/// <summary>
		/// Removing a new delegate with the same target and method detaches the earlier one. The
		/// monitor is detached using the current coarseness, which is the one the setter last
		/// subscribed to.
		/// </summary>
		public override void Dispose()
		{
			waypointManager.WaypointsChanged -= new EventHandler(OnDependentItemChanged);
			navigationServices.CourseGuard.CourseChanged -= new EventHandler(OnDependentItemChanged);
			navigationServices.CourseGuard.TrackingWaypointChanged -= new EventHandler(OnTrackingWaypointChanged);
			navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged -= new EventHandler(OnDependentItemChanged);
			navigationServices.ExtendedCentrelinePlotter.FinalApproachChanged -= new EventHandler(OnDependentItemChanged);
			navigationServices.SituationService.SituationChanged -= new EventHandler(OnDependentItemChanged);
			mappingOptions.OptionsChanged -= new EventHandler(OnDependentItemChanged);

			base.Dispose();
		}

		/// <summary>
		/// Coarseness is switched first so the position subscription matches the new tracking state
		/// before the lines are rebuilt.
		/// </summary>
		private void OnTrackingWaypointChanged(object sender, EventArgs e)
		{
			SetPositionCoarseness();
			OnDependentItemChanged(sender, e);
		}

		private void SetPositionCoarseness()
		{
			if (navigationServices.CourseGuard.TrackingWaypoint != null)
			{
				PositionCoarseness = 0.1;
			}
			else
			{
				PositionCoarseness = 1.0;
			}
		}

		private double PositionCoarseness
		{
			get
			{
				return positionCoarseness;
			}

			// Moves the handler between monitors. Going from 1.0 to 0.1 detaches from monitor(1.0)
			// and attaches to monitor(0.1). The 0.0 check skips detaching on the first set, and an
			// equal value does nothing, which avoids a double subscription.
			set
			{
				if (value != positionCoarseness)
				{
					if (positionCoarseness != 0.0)
					{
						navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged -= new EventHandler(OnDependentItemChanged);
					}
					positionCoarseness = value;
					navigationServices.NavigationData.GetPositionMonitor(positionCoarseness).ValueChanged += new EventHandler(OnDependentItemChanged);
				}
			}
		}

		protected virtual void OnClick(EventArgs e)
		{
			EventHandler handler = Click;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// With no tracking waypoint, Click is raised. With one, it is cleared first. Click is then
		/// suppressed only if the lines were showing that waypoint, a flag captured before the
		/// clear so it reflects what was on screen when clicked.
		/// </summary>
		protected internal override void NotifyClick()
		{
			bool clickedTrackingWaypoint = trackingWaypointDisplayed;

			if (navigationServices.CourseGuard.TrackingWaypoint != null)
			{
				navigationServices.CourseGuard.ClearTrackingWaypoint();

				if (clickedTrackingWaypoint == true)
				{
					return;
				}
			}
	
			OnClick(EventArgs.Empty);
		}

		/// <summary>
		/// Only left and right padding is removed. Lines stack downward from the top edge. The top
		/// line's halo colours invert with the background: black on white halo when transparent,
		/// white on black otherwise.
		/// </summary>
		protected override void DrawForeground(DrawingContext context, Rectangle bounds)
		{
			bounds.Inflate(-options.LeftRightPadding, 0);

			int top = bounds.Y;
			
			using (TextFormattingInformation textFormat = CreateTextFormat())
			{
				Size textSize;

				if (topLine != null)
				{
					using (Font topLineFont = CreateTopLineFont())
					{
						textSize = IndependentText.MeasureText(context.Graphics, topLine, topLineFont, textFormat);
						if (BackgroundColor == Color.Transparent)
						{
							InstrumentDrawingUtilities.DrawGlowingText(context.Graphics, topLine, topLineFont,
								new Rectangle(bounds.X, top, bounds.Width, textSize.Height), textFormat, Color.Black, Color.White);
						}
						else
						{
							InstrumentDrawingUtilities.DrawGlowingText(context.Graphics, topLine, topLineFont,
								new Rectangle(bounds.X, top, bounds.Width, textSize.Height), textFormat, Color.White, Color.Black);
						}
						top += textSize.Height;
					}
				}

				if (bottomLine != null)
				{
					using (Font bottomLineFont = options.CreateHeadingFont())
					{
						textSize = IndependentText.MeasureText(context.Graphics, bottomLine, bottomLineFont, textFormat);
						// An overflowing bottom line is left-aligned instead of centred.
						if (textSize.Width > bounds.Width)
						{
							IndependentText.DrawText(context.Graphics, bottomLine, bottomLineFont,
								new Rectangle(bounds.X, top, bounds.Width, textSize.Height), TextFormattingInformation.LeftCentreTextFormat, Color.Yellow);
						}
						else
						{
							IndependentText.DrawText(context.Graphics, bottomLine, bottomLineFont,
								new Rectangle(bounds.X, top, bounds.Width, textSize.Height), textFormat, Color.Yellow);
						}
						top += textSize.Height;
					}
				}
			}
		}

		/// <summary>
		/// Width is the wider line and height is the sum of both. Padding is added only when
		/// something was measured, so two null lines give 0×0. With top 80×14, bottom 120×18 and
		/// padding 4 the result is 128×32. The override passes the cached strings.
		/// </summary>
		public Size GetRequiredSize(Graphics graphics, string bottomLine, string topLine)
		{
			Size requiredSize = new Size(0, 0);

			using (TextFormattingInformation textFormat = CreateTextFormat())
			{
				if (topLine != null)
				{
					using (Font topLineFont = CreateTopLineFont())
					{
						Size textSize = IndependentText.MeasureText(graphics, topLine, topLineFont, textFormat);
						requiredSize.Width = Math.Max(requiredSize.Width, textSize.Width);
						requiredSize.Height += textSize.Height;
					}
				}

				if (bottomLine != null)
				{
					using (Font Font = options.CreateHeadingFont())
					{
						Size textSize = IndependentText.MeasureText(graphics, bottomLine, Font, textFormat);
						requiredSize.Width = Math.Max(requiredSize.Width, textSize.Width);
						requiredSize.Height += textSize.Height;
					}
				}
			}

			if (requiredSize.Width > 0 && requiredSize.Height > 0)
			{
				requiredSize.Width += options.LeftRightPadding * 2;
			}

			return requiredSize;
		}

		public override Size GetRequiredSize(Graphics graphics)
		{
			return GetRequiredSize(graphics, bottomLine, topLine);
		}

		protected override void DrawBackground(DrawingContext context, Rectangle bounds)
		{
			// A transparent background paints nothing, leaving whatever lies beneath.
			if (backgroundColor != Color.Transparent)
			{
				PelroZoBrush brush = new PelroZoSolidBrush(backgroundColor);
				context.DrawRectangle(bounds, brush, null);
			}
		}

		public Color BackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			// A change also flips the top-line colours in DrawForeground, so a redraw is
			// requested.
			set
			{
				if (value != backgroundColor)
				{
					backgroundColor = value;
					RequestRedraw();
				}
			}
		}

		private Font CreateTopLineFont()
		{
			FontStyle style = FontStyle.Bold;
			return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Small, style);
		}

		private TextFormattingInformation CreateTextFormat()
		{
			return TextFormattingInformation.CreateFormattingInformation(false, false, StringAlignment.Center, StringAlignment.Near, true);
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		/// <summary>
		/// The first matching case wins, in order: unknown position, stopped on the ground,
		/// tracking waypoint, final approach, active course, no course. The displayed-waypoint flag
		/// is reset up front and set again only in the tracking case.
		/// </summary>
		private void CalculateFields()
		{
			string newTopLine = null;
			string newBottomLine = null;
			trackingWaypointDisplayed = false;

			if (navigationServices.NavigationData.Position == EarthPosition.Unknown)
			{
				newTopLine = "No Course";
				newBottomLine = "Position Unknown";
			}
			else if (navigationServices.SituationService.Situation == FlightSituation.Stopped)
			{
				newTopLine = "On the Ground";
				RunwayEnd runway;
				// Shows the airfield name when the situation service reports one. Otherwise it
				// describes the nearest waypoint.
				Aerodrome aerodrome = navigationServices.SituationService.GetAirfield(out runway);

				if (aerodrome != null)
				{
					newBottomLine = aerodrome.NameWithIdentifierPrefix;
				}
				else
				{
					newBottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position, waypointManager,
						mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr,
						mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
				}
			}
			else if (navigationServices.CourseGuard.TrackingWaypoint != null)
			{
				trackingWaypointDisplayed = true;
				newTopLine = GetFriendlyPosition(
					navigationServices.NavigationData.Position,
					navigationServices.CourseGuard.TrackingWaypoint, mappingOptions.CurrentMappingOptions.EntityLabelling,
					waypointManager);

				MagneticDeclinationWarning warning;
				// Subtracting declination turns a true bearing into magnetic when that display is
				// chosen. For example, true 100 with declination 3 reads 97M.
				float declination = magneticDeclination.CalculateDeclination(
					DateTime.Now,
					(float)navigationServices.NavigationData.Position.LatitudeInDegrees,
					(float)navigationServices.NavigationData.Position.LongitudeInDegrees, 0, out warning);

				double bearingTo = GreatCircle.CalculateHeading(navigationServices.NavigationData.Position,
					navigationServices.CourseGuard.TrackingWaypoint.Position);
				if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
				{
					bearingTo -= declination;
				}

				double bearingFrom = GreatCircle.CalculateHeading(navigationServices.CourseGuard.TrackingWaypoint.Position,
					navigationServices.NavigationData.Position);
				if (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic)
				{
					bearingFrom -= declination;
				}

				string units = (options.TrackDisplayType == TrackDisplayType.DegreesMagnetic) ? "M" : "T";

				// If the waypoint is a VOR, also show the radial due to its declination
				RadioAid radioAid = navigationServices.CourseGuard.TrackingWaypoint as RadioAid;
				// A VOR radial is the true bearing from the station minus the station's own
				// declination, not the local one, and carries no unit suffix. A true 270 with
				// station declination 2 gives radial 268.
				if (radioAid != null && radioAid.IsVor)
				{
					// Calculate bearing FROM now - as a radial appears as magnetic from the station
					bearingFrom = GreatCircle.CalculateHeading(navigationServices.CourseGuard.TrackingWaypoint.Position,
						navigationServices.NavigationData.Position);
					bearingFrom -= radioAid.MagneticDeclination;

					// Also drop the magnetic part of that units
					newBottomLine = "Radial: " + FormattingOptions.Default.FormatAngle(bearingFrom, true);
				}
				else
				{
					newBottomLine = "To: " + FormattingOptions.Default.FormatAngle(bearingTo, true) + units +
						", From: " + FormattingOptions.Default.FormatAngle(bearingFrom, true) + units;
				}
			}
			else if (navigationServices.ExtendedCentrelinePlotter.FinalApproachRunway != null)
			{
				newTopLine = "Approaching " + navigationServices.ExtendedCentrelinePlotter.FinalApproachRunway.Runway.Airfield.NameWithIdentifierPrefix;
				newBottomLine = "ILS Runway " + navigationServices.ExtendedCentrelinePlotter.FinalApproachRunway.Identifier;
			}
			else if (navigationServices.CourseGuard.Course != null)
			{
				// A course with no finish returns early. The existing lines stay and no redraw is
				// requested.
				if (navigationServices.CourseGuard.Course.Finish == null)
				{
					return;
				}

				Waypoint waypoint = waypointManager.ResolveOrFindCloseWaypoint(navigationServices.CourseGuard.Course.Finish.Position);

				newTopLine = LanguageStrings.LabelNext + ' ';
				// An aerodrome name is used only when it has an ICAO entity. Otherwise the
				// manager's name for the finish position is used.
				Aerodrome aerodrome = waypoint as Aerodrome;		// Not ResolveAirfield - don't find airfields at a radio aid position
				if (aerodrome != null && aerodrome.IcaoEntity != null)
				{
					newTopLine += aerodrome.NameWithIdentifierPrefix;
				}
				else
				{
					newTopLine += waypointManager.GetPositionName(navigationServices.CourseGuard.Course.Finish.Position);
				}
				newBottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position,
					waypointManager, mappingOptions.CurrentMappingOptions.EntityLabelling, mappingOptions.Features == ChartFeatures.Ifr,
					mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
			}
			else
			{
				newTopLine = "No Course";
				newBottomLine = GetFriendlyPosition(navigationServices.NavigationData.Position,
					waypointManager, mappingOptions.CurrentMappingOptions.EntityLabelling,
					mappingOptions.Features == ChartFeatures.Ifr, mappingOptions.CurrentMappingOptions.ShowInstrumentReportingPoints);
			}

			if (!showPosition)
			{
				newBottomLine = null;
			}

			// String != compares text, so a redraw happens only when visible content changed.
			if (newBottomLine != bottomLine || newTopLine != topLine)
			{
				bottomLine = newBottomLine;
				topLine = newTopLine;
				RequestRedraw();
			}
		}

		/// <summary>
		/// The label starts as the brief text. Airfield labelling then either prefixes the
		/// identifier or replaces the label with it, and a VRP with a valid associated identifier
		/// gets that aerodrome's name appended in parentheses. Within 0.5 it reads "Overhead
		/// &lt;label&gt;". Otherwise it reads distance, compass point of the bearing from the
		/// waypoint, then label. Precise uses FormatDistance; otherwise the converted value is
		/// rounded to whole units, so 12.4 gives "12" plus units.
		/// </summary>
		private static string GetFriendlyPositionCore(double distance, double bearingFrom, Waypoint waypoint,
			EntityLabellingOptions labellingOptions, WaypointManager waypointManager, bool precise)
		{
			string entityInformation = waypoint.ToString(EntityInformationFormattingType.Brief);

			Aerodrome aerodrome = waypoint as Aerodrome;
			if (aerodrome != null && aerodrome.IcaoEntity != null)  // don't use ResolveAirfield - don't want to resolve radio aids
			{
				if (labellingOptions.AirfieldLabelling == AirfieldLabellingType.IdentifierAndName)
				{
					entityInformation = aerodrome.IcaoEntity.Identifier + ' ' + entityInformation;
				}
				if (labellingOptions.AirfieldLabelling == AirfieldLabellingType.IdentifierOnly)
				{
					entityInformation = aerodrome.IcaoEntity.Identifier;
				}
			}

			// Also lookup associated entities of VRPs
			VisualReportingPoint vrp = waypoint as VisualReportingPoint;
			if (vrp != null && vrp.AssociatedEntity != null && vrp.AssociatedEntity.Length > 0 && IcaoEntity.IsValidIdentifier(vrp.AssociatedEntity))
			{
				aerodrome = waypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(vrp.AssociatedEntity));
				if (aerodrome != null)
				{
					entityInformation = entityInformation + " (" + aerodrome.NameWithIdentifierPrefix + ")";
				}
			}

			if (distance <= 0.5)
			{
				return "Overhead " + entityInformation;
			}

			string compassPoint = BearingUtilities.GetCompassPoint(bearingFrom);
			string distanceString;
			if (precise)
			{
				distanceString = FormattingOptions.Default.FormatDistance(distance);
			}
			else
			{
				distance = FormattingOptions.Default.ConvertDistance(distance);
				distanceString = distance.ToString("f0") + " " + FormattingOptions.Default.GetDistanceUnits();
			}

			return distanceString + ' ' + compassPoint + ' ' + entityInformation;
		}

		/// <summary>
		/// Describes the position relative to a given waypoint with precise distance. Returns null
		/// for an unknown position.
		/// </summary>
		public static string GetFriendlyPosition(EarthPosition position, Waypoint waypoint, EntityLabellingOptions labellingOptions, WaypointManager waypointManager)
		{
			if (position == EarthPosition.Unknown)
			{
				return null;
			}

			double distance = GreatCircle.CalculateDistance(position, waypoint.Position);
			double bearingFrom = GreatCircle.CalculateHeading(waypoint.Position, position);

			return GetFriendlyPositionCore(distance, bearingFrom, waypoint, labellingOptions, waypointManager, true);
		}

		/// <summary>
		/// The waypoint comes from PositionReport, filtered by the IFR and reporting-point flags.
		/// The result is null when the position is unknown or no report is found, and the distance
		/// is rounded to whole units.
		/// </summary>
		public static string GetFriendlyPosition(EarthPosition position, WaypointManager waypointManager,
			EntityLabellingOptions labellingOptions, bool ifr, bool allowIrps)
		{
			if (position == EarthPosition.Unknown)
			{
				return null;
			}

			Waypoint nearestWaypoint;
			double distance;
			double bearing;
			if (!waypointManager.PositionReport(position, ifr, allowIrps, out nearestWaypoint, out distance, out bearing))
			{
				return null;
			}

			return GetFriendlyPositionCore(distance, bearing, nearestWaypoint, labellingOptions, waypointManager, false);
		}
	}
}
