/*
 * Builds a navigation log table for a journey, one row per leg with optional header and footer
 * rows, and collects the radio frequencies and radio aids met along the route. CreateWaypointCells
 * walks the legs and passes running time, distance and fuel totals by ref into
 * CreateWaypointLegCells, which adds cells according to the column set chosen in the constructor.
 * Building rows also records radio aids into the shared usedRadioAids, radioAidFrequencies and
 * plannedRadioAids lists. GatherFrequencies clears and refills the frequency lists from the route
 * waypoints and the penetration results, then sorts them by distance along the route. ExportToCsv
 * runs row building and then GatherFrequencies, and writes the table and both frequency lists as
 * CSV.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using System.Globalization;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.Mapping.Managers;
using Garvelix.Aviation.Loaders;
using System.IO;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Holds the state for one journey. The frequency lists are cleared and refilled in place, so a
	/// list obtained from a property before a later GatherFrequencies call shows the new contents.
	/// </summary>
	internal class PlogPreparation
	{
		private Journey journey;
		private DataManager dataManager;
		private PenetrationCalculationResults penetrationResults;
		private NavigationServices navigationServices;
		private PlogGenerationOptions options;
		private PlogColumnOptions columns;
		/// <summary>
		/// When set, waypoint cells carry HTML markup and LineBreak returns an HTML break, so it
		/// has to be set before rows are built.
		/// </summary>
		private bool emitHtml;
		private bool saveInk;
		/// <summary>
		/// Aerodromes found at route turning points during GatherFrequencies, each listed once.
		/// </summary>
		private List<Aerodrome> plannedAirfields;
		/// <summary>
		/// Frequencies from route aerodromes, penetrated airspace and radio services, sorted by
		/// distance along the route.
		/// </summary>
		private List<PlogFrequencyDetail> plannedDefiniteFrequencies;
		/// <summary>
		/// Frequencies from aerodromes passed near the route, kept apart from the definite list
		/// until both are merged into allPlannedFrequencies.
		/// </summary>
		private List<PlogFrequencyDetail> plannedLikelyFrequencies;
		private List<PlogFrequencyDetail> allPlannedFrequencies;
		/// <summary>
		/// Lookup set behind radioAidFrequencies: AddRadioAid lists an aid only the first time it
		/// appears here.
		/// </summary>
		private List<RadioAid> usedRadioAids;
		/// <summary>
		/// Aids met while building rows. GatherFrequencies does not clear this list, so repeated
		/// row building only adds aids not already present.
		/// </summary>
		private List<RadioAid> plannedRadioAids;
		private List<PlogFrequencyDetail> radioAidFrequencies;

		/// <summary>
		/// Pale backgrounds made by blending a base colour toward white, used for frequency
		/// categories and the live ETA/ATA cells.
		/// </summary>
		public static System.Drawing.Color ImportantBackground = ColorUtility.InterpolateColors(ColorUtility.Yellow, ColorUtility.White, 0.8f);
		public static System.Drawing.Color ControlColumnBackground = Printing.AlternateRowColor;
		public static System.Drawing.Color RadioBackground = ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.8f);
		public static System.Drawing.Color LiveBackground = ColorUtility.InterpolateColors(ColorUtility.Blue, ColorUtility.White, 0.85f);

		/// <summary>
		/// Navigation services are kept only when the GPS device is open. That one check picks the
		/// navigation or planning column set and, in the ETA/ATA columns, switches between one live
		/// column and a pair of ETA and ATA columns. A non-null navigationServices argument must
		/// have non-null GpsServices.
		/// </summary>
		public PlogPreparation (Journey journey, DataManager dataManager, PenetrationCalculationResults penetrationResults, NavigationServices navigationServices, PlogGenerationOptions options)
		{
			this.journey = journey;
			this.dataManager = dataManager;
			this.penetrationResults = penetrationResults;

			if (navigationServices != null && navigationServices.GpsServices.IsDeviceOpen)
				this.navigationServices = navigationServices;

			this.options = options;

			if (this.navigationServices != null)
				this.columns = options.NavigationColumns;
			else
				this.columns = options.PlanningColumns;

			this.plannedAirfields = new List<Aerodrome>();
			this.plannedDefiniteFrequencies = new List<PlogFrequencyDetail>();
			this.plannedLikelyFrequencies = new List<PlogFrequencyDetail>();
			this.allPlannedFrequencies = new List<PlogFrequencyDetail>();
			this.usedRadioAids = new List<RadioAid>();
			this.plannedRadioAids = new List<RadioAid>();
			this.radioAidFrequencies = new List<PlogFrequencyDetail>();
		}

		/// <summary>
		/// Returns RadioBackground for an Awy airspace, the airspace outline colour blended toward
		/// white for other airspace, and ImportantBackground when the entity is not airspace or no
		/// outline pen is made.
		/// </summary>
		public static Color GetFrequencyCategoryColor (Entity entity)
		{
			AirspaceEntity service = entity as AirspaceEntity;

			if (service != null)
			{
				if (service.Type == AirspaceType.Awy)
					return RadioBackground;
				else
				{
					PelroZoPen outlinePen = ChartRenderer.Current.CreateAirspaceOutlinePen (service, 1.0f);

					if (outlinePen != null)
						return ColorUtility.InterpolateColors (outlinePen.Color, ColorUtility.White, 0.8f);
				}
			}

			return ImportantBackground;
		}

		/// <summary>
		/// Leg rows are built in route order because each row adds to totals carried by ref from
		/// the previous leg. Example: 100 planned fuel with 5 taxi fuel starts at 5 used and 95
		/// remaining, and a first leg burning 12 gives 17 and 83.
		/// </summary>
		public TableRow[] CreateWaypointCells (bool header, bool footer)
		{
			List<TableRow> rows = new List<TableRow>();

			if (header)
				rows.Add (CreateWaypointHeaderCells());

			double distanceSoFar = 0.0;
			// Taxi fuel counts as used before the first leg, so the remaining figure starts below
			// the planned total.
			double fuelUsed = journey.WeightBalanceFuel.FuelResults.TaxiFuel;
			double fuelRemaining = journey.WeightBalanceFuel.GetTotalPlannedFuel() - journey.WeightBalanceFuel.FuelResults.TaxiFuel;

			TimeSpan waypointTime = TimeSpan.Zero;
			int legIndex = 0;

			foreach (RhumbLineLeg leg in journey.AllLegs)
			{
				// legIndex is passed so that CreateWaypointLegCells can shade every second row.
				rows.Add (CreateWaypointLegCells (leg, legIndex, ref waypointTime, ref distanceSoFar, ref fuelUsed, ref fuelRemaining));
				legIndex++;
			}

			if (footer)
				rows.Add (CreateWaypointFooterCells());

			return rows.ToArray();
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<RadioAid> PlannedRadioAids
		{
			get { return this.plannedRadioAids; }
		}

		/// <summary>
		/// Cells are added in the same order and under the same column flags as
		/// CreateWaypointHeaderCells and CreateWaypointFooterCells. A cell added here without a
		/// matching header and footer cell shifts the columns.
		/// </summary>
		private TableRow CreateWaypointLegCells (RhumbLineLeg leg, int legIndex, ref TimeSpan cumulativeTime, ref double cumulativeDistance, ref double fuelUsed, ref double fuelRemaining)
		{
			List<TableCell> cells = new List<TableCell>();

			// Extra time at the start of the leg is added before the leg time, so the ETA and
			// cumulative time include it.
			cumulativeTime = cumulativeTime + leg.ExtraTimeAtStart;

			// Name (and location if a radio aid)
			cells.Add (CreateWaypointCell (leg, legIndex));

			if (this.columns.ShowRNav)
			{
				RadioAid radioAid;
				// Zero decimal places give whole-degree bearings and whole distances in the RNAV
				// cell.
				string rnav = GetRNavString (this.dataManager, leg.Finish.Position, 0, 0, out radioAid);

				cells.Add (new TableCell (rnav));

				if (radioAid != null)
				{
					// cumulativeDistance still holds the distance up to the start of this leg
					// here, because this leg's distance is added further down.
					AddRadioAid (radioAid, cumulativeDistance);

					if (!this.plannedRadioAids.Contains (radioAid))
						this.plannedRadioAids.Add (radioAid);
				} // if (radioAid != null)
			} // if (columns.ShowRNav)

			if (columns.ShowPosition)
				cells.Add (new TableCell (FormattingOptions.Default.FormatPosition (leg.Finish.Position)));

			LegModelBase legModel = journey.GetLegModel (leg);

			if (columns.ShowMsa)
			{
				// A NaN MSA leaves the cell blank. Otherwise Convert.ToInt32 rounds to the nearest
				// whole number, with halves going to the even number, so 2450.5 shows as 2450.
				if (Double.IsNaN (leg.Msa))
					cells.Add (new TableCell (String.Empty));
				else
					cells.Add (new TableCell (Convert.ToInt32 (leg.Msa).ToString (CultureInfo.InvariantCulture)));
			} // if (columns.ShowMsa)

			if (columns.ShowPlannedCruiseLevel)
			{
				Color bgColor = ControlColumnBackground;
				Color fgColor = ColorUtility.Black;

				VerticalPosition cruiseLevel = leg.EffectiveLevel;

				// A cruise level below the MSA turns the cell red with white text. A NaN MSA makes
				// the comparison false, so such legs keep the normal colours.
				if (cruiseLevel.GetAltitude (0) < leg.Msa)
				{
					bgColor = ColorUtility.Red;
					fgColor = ColorUtility.White;
				}

				cells.Add (new TableCell (leg.EffectiveLevel.ToPlainString()) { BackColor = bgColor, ForeColor = fgColor, Bold = true });
			} // if (columns.ShowPlannedCruiseLevel)

			if (columns.ShowPlannedCruisePower)
			{
				// The airspeed type of the journey's first leg decides for every row whether the
				// indicated or the true airspeed is shown, matching the IAS or TAS header.
				AirspeedType airspeedType = leg.Journey.Legs[0].EffectiveCruiseProfile.AirspeedType;

				double trueAirspeed;

				if (airspeedType == AirspeedType.IndicatedAirspeed)
					trueAirspeed = leg.EffectiveCruiseProfile.GetIndicatedAirspeed (leg.EffectiveLevel.GetAltitude (0));
				else
					trueAirspeed = leg.EffectiveCruiseProfile.GetTrueAirspeed (leg.EffectiveLevel.GetAltitude (0));

				string cruiseSpeedString = FormattingOptions.Default.FormatSpeed (trueAirspeed, false);

				cells.Add (new TableCell (cruiseSpeedString) { BackColor = ControlColumnBackground });
			} // if (columns.ShowPlannedCruisePower)

			if (columns.ShowTrueTrack)
				cells.Add (new TableCell (FormattingOptions.Default.FormatAngle (legModel.TrueTrack, false)));

			if (columns.ShowMagTrack)
				cells.Add (new TableCell (FormattingOptions.Default.FormatAngle (legModel.MagneticTrack, false)));

			if (columns.ShowWind)
				cells.Add (new TableCell (this.options.ShowWindCalculations ? FormattingOptions.Default.FormatWindVector (legModel.Wind) : String.Empty));

			// The magnetic heading cell has no column flag and is added on every row, as are the
			// distance and time cells, which matches the fixed HdgM, Dist and Time header cells.
			Color magHeadingBGColor = ControlColumnBackground;

			string headingString = FormattingOptions.Default.FormatAngle (legModel.MagneticHeading, false);

			// A NaN heading shows as ERR, but when wind calculations are off the cell is blanked
			// anyway.
			if (Double.IsNaN (legModel.MagneticHeading))
				headingString = "ERR";

			if (!this.options.ShowWindCalculations)
				headingString = String.Empty;

			cells.Add (new TableCell (headingString) { BackColor = magHeadingBGColor, Bold = true });

			if (this.columns.ShowGroundSpeed)
			{
				string groundSpeedString = FormattingOptions.Default.FormatSpeed (legModel.GroundSpeed, false);

				if (Double.IsNaN (legModel.GroundSpeed))
					groundSpeedString = "ERR";

				if (!this.options.ShowWindCalculations)
					groundSpeedString = String.Empty;

				cells.Add (new TableCell (groundSpeedString));
			} // if (this.columns.ShowGroundSpeed)

			// This leg's distance is added only now, so the later radio aid lookup at the leg's
			// finish records the distance at the end of the leg.
			cumulativeDistance = cumulativeDistance + leg.Distance;

			string distanceString = FormattingOptions.Default.FormatDistance (leg.Distance, false);

			if (this.columns.ShowCumulativeDistance)
				distanceString = distanceString + " (" + FormattingOptions.Default.FormatDistance (cumulativeDistance, false) + ")";

			cells.Add (new TableCell (distanceString));

			cumulativeTime = cumulativeTime + legModel.Time;

			// Minutes are rounded with the current culture's n0 format, so 12.6 minutes shows as
			// 13.
			string timeString = this.options.ShowWindCalculations ? legModel.Time.TotalMinutes.ToString ("n0") : String.Empty;

			if (this.columns.ShowCumulativeTime && this.options.ShowWindCalculations)
				timeString = timeString + " (" + cumulativeTime.TotalMinutes.ToString ("n0") + ")";

			cells.Add (new TableCell (timeString));

			// Both fuel totals move on every leg, even when their columns are hidden, because the
			// ref values carry into the next row.
			fuelUsed = fuelUsed + legModel.FuelBurn;
			fuelRemaining = fuelRemaining - legModel.FuelBurn;

			if (columns.ShowFuelUsed)
				cells.Add (new TableCell (journey.Trip.Aircraft.FormatFuel (fuelUsed, false)));

			if (columns.ShowFuelRemaining)
				cells.Add (new TableCell (journey.Trip.Aircraft.FormatFuel (fuelRemaining, false)));

			if (this.columns.ShowEtaAta)
			{
				// In navigation mode one live column shows whichever of ETA or ATA
				// LivePlogPreparation supplies for the leg's finish point, blank when it returns
				// null.
				if (this.navigationServices != null)
				{
					string etaOrAta = LivePlogPreparation.GetEtaOrAta (leg.Finish, this.navigationServices);

					if (etaOrAta == null)
						etaOrAta = String.Empty;

					cells.Add (new TableCell (etaOrAta) { BackColor = LiveBackground });
				} // if (navigationServices != null)
				else
				{
					// The ETA is the takeoff time plus the cumulative time, so a 10:00 takeoff
					// with 25 minutes so far shows 10:25. It is blank unless PopulateEta is set
					// and a takeoff time exists. The second blank cell is the ATA column, left
					// empty for writing in.
					cells.Add (new TableCell (
						this.options.PopulateEta && journey.TakeoffTime != DateTime.MinValue ?
							FormattingOptions.Default.FormatTime (journey.TakeoffTime + cumulativeTime) :
							String.Empty)
						{
							BackColor = magHeadingBGColor,
							MinWidth = (int) ScaledRendering.MM (10)
						});

					cells.Add (new TableCell (String.Empty) { BackColor = magHeadingBGColor, MinWidth = (int) ScaledRendering.MM (10) });
				}
			}

			// See if any radio aids occur along this route and note them
			RadioAid nearestRadioAid = this.dataManager.WaypointManager.RadioAidManager.FindAt (leg.Finish.Position);

			if (nearestRadioAid != null)
			{
				AddRadioAid (nearestRadioAid, cumulativeDistance);

				if (!this.plannedRadioAids.Contains (nearestRadioAid))
					this.plannedRadioAids.Add (nearestRadioAid);
			} // if (nearestRadioAid != null)

			// Notify of the alternate.
			if (journey.HasAlternate)
			{
				// Every cell of the alternate leg is tinted orange toward white, which replaces
				// the other backgrounds set above, including the red cruise level warning.
				if (leg == journey.Alternate)
				{
					foreach (TableCell cell in cells)
						cell.BackColor = ColorUtility.InterpolateColors (ColorUtility.White, ColorUtility.Orange, 0.2f);
				}
			} // if (journey.HasAlternate)

			// The first cell, the waypoint name, keeps its own alignment and all other cells are
			// centred.
			for (int i = 1; i < cells.Count; i++)
				cells[i].HorizontalAlignment = TextHAlign.Center;

			TableRow row = new TableRow (cells.ToArray());
			row.MinHeight = (int) ScaledRendering.MM (10);

			// Every second leg row, starting with the second, gets a light blue-grey background.
			if (legIndex % 2 == 1)
				row.BackColor = ColorUtility.FromArgb (245, 245, 255);

			return row;
		}

		/// <summary>
		/// Starts from the chart renderer's label. A radio aid whose Location differs from its
		/// Identifier gets the location appended. Any other waypoint with a non-empty identifier
		/// that differs from the label text gets the identifier put in front, so identifier ABC
		/// with label Town gives "ABC Town". A visual reporting point's associated entity is
		/// appended in brackets.
		/// </summary>
		public static PelroZoLabel CreateWaypointLabel (Waypoint waypoint)
		{
			PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel (waypoint);

			RadioAid radioAid = waypoint as RadioAid;

			if (radioAid != null && radioAid.Location != radioAid.Identifier)
				label.Text = label.Text + " " + radioAid.Location;
			else if (waypoint.Identifier.Length > 0 && waypoint.Identifier != label.Text)
				label.Text = waypoint.Identifier + " " + label.Text;

			VisualReportingPoint vrp = waypoint as VisualReportingPoint;

			if (vrp != null && vrp.AssociatedEntity.Length > 0)
				label.Text = label.Text + " (" + vrp.AssociatedEntity + ")";

			return label;
		}



		public bool EmitHtml
		{
			get { return this.emitHtml; }
			set { this.emitHtml = value; }
		}

		public bool SaveInk
		{
			get { return this.saveInk; }
			set { this.saveInk = value; }
		}

		/// <summary>
		/// Used only between the takeoff name and the takeoff aerodrome details.
		/// </summary>
		string LineBreak
		{
			get
			{
				if (!this.EmitHtml)
					return "\r\n";
				else
					return "<br />";
			}
		}

		/// <summary>
		/// Returns null when the waypoint is not an aerodrome or its elevation is NaN. Otherwise it
		/// returns the elevation with an hPa figure on the first line and two sun times on the
		/// second line.
		/// </summary>
		private string GetAerodromeInformation (Waypoint waypoint, bool landing)
		{
			Aerodrome airfield = waypoint as Aerodrome;

			if (airfield != null && !Single.IsNaN (airfield.Elevation))
			{
				float qnh = 1013.25f - (float) Altimetry.ConvertAltitudeToPressure (airfield.Elevation);

				string info = LanguageStrings.HeadingElevation + " " + FormattingOptions.Default.FormatVerticalDistance (airfield.Elevation) + " (" + qnh.ToString ("n0") + " hPa)";

				// Without a takeoff time, the sun times are worked out for today's UTC date.
				DateTime takeoffDate = this.journey.TakeoffTime == DateTime.MinValue ? DateTime.UtcNow.Date : this.journey.TakeoffTime.Date;

				// The two calculations differ only in the last flag. The first supplies the SS and
				// SR times, the second the ECT and MCT times.
				SunCalculations dayDuskDawn = SunCalculations.ForDate (airfield.Position.LatitudeInDegrees, airfield.Position.LongitudeInDegrees, takeoffDate, false);
				SunCalculations nightDuskDawn = SunCalculations.ForDate (airfield.Position.LatitudeInDegrees, airfield.Position.LongitudeInDegrees, takeoffDate, true);

				// A landing shows the evening pair and a takeoff shows the morning pair.
				if (landing)
				{
					info = info + ApplicationEnvironment.NewLine;
					info = info + "SS ";

					// A time on the takeoff date is shown without its date. A time on another date
					// is shown with its date, so the date change is not lost.
					if (dayDuskDawn.Sunset.Date == takeoffDate.Date)
						info = info + FormattingOptions.Default.FormatTime (dayDuskDawn.Sunset);
					else
						info = info + FormattingOptions.Default.FormatDateTime (dayDuskDawn.Sunset);

					info = info + ", ECT ";

					if (nightDuskDawn.Sunset.Date == takeoffDate.Date)
						info = info + FormattingOptions.Default.FormatTime (nightDuskDawn.Sunset);
					else
						info = info + FormattingOptions.Default.FormatDateTime (nightDuskDawn.Sunset);
				}
				else
				{
					info = info + ApplicationEnvironment.NewLine;
					info = info + "SR ";

					if (dayDuskDawn.Sunrise.Date == takeoffDate.Date)
						info = info + FormattingOptions.Default.FormatTime (dayDuskDawn.Sunrise);
					else
						info = info + FormattingOptions.Default.FormatDateTime (dayDuskDawn.Sunrise);

					info = info + ", MCT ";

					if (nightDuskDawn.Sunrise.Date == takeoffDate.Date)
						info = info + FormattingOptions.Default.FormatTime (nightDuskDawn.Sunrise);
					else
						info = info + FormattingOptions.Default.FormatDateTime (nightDuskDawn.Sunrise);
				} // if (landing)

				return info;
			} // if (airfield != null)

			return null;
		}

		/// <summary>
		/// Removes at most one trailing colon, so "Tower:" becomes "Tower".
		/// </summary>
		private string TrimColon (string s)
		{
			if (s.EndsWith (":"))
				s = s.Substring (0, s.Length - 1);

			return s;
		}



		/// <summary>
		/// Shows only the destination aerodrome details, in small grey text, with an empty label
		/// when the finish position does not resolve to an aerodrome.
		/// </summary>
		private TableCell CreateLandingCell()
		{
			Waypoint landing = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint (this.journey.FinishPosition);

			string landingSummary = GetAerodromeInformation (landing, true);

			string label = (landingSummary != null) ? landingSummary : String.Empty;

			TableCell waypointTableCell = new TableCell (label);
			// Tags the cell with the last leg's finish, so Legs must not be empty.
			waypointTableCell.Tag = this.journey.Legs[this.journey.Legs.Count - 1].Finish;
			
			waypointTableCell.ForeColor = ColorUtility.Gray;
			waypointTableCell.FontSizeMultiplier = 0.75f;

			return waypointTableCell;
		}

		/// <summary>
		/// Uses the resolved waypoint's label, or the formatted start position when no waypoint is
		/// close enough, followed by the aerodrome details on a new line.
		/// </summary>
		private TableCell CreateTakeoffCell (Journey journey)
		{
			Waypoint takeoff = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint (journey.Start.Position);

			PelroZoLabel takeoffColumnLabel;

			if (takeoff == null)
			{
				takeoffColumnLabel = new PelroZoLabel (
					FormattingOptions.Default.FormatPosition (journey.Start.Position),
					ColorUtility.Black,
					0,
					PelroZoFontStyle.Medium);
			}
			else
			{
				takeoffColumnLabel = CreateWaypointLabel (takeoff);
			}

			// When no waypoint is found, the cast inside GetAerodromeInformation fails and the
			// method returns null, so only the position label is shown.
			string takeoffSummary = GetAerodromeInformation (takeoff, false);

			string label = takeoffColumnLabel.Text;

			if (takeoffSummary != null)
				label = label + LineBreak + takeoffSummary;

			TableCell waypointTableCell = new TableCell (label);
			waypointTableCell.Tag = journey;
			
			waypointTableCell.ForeColor = ColorUtility.Gray;
			waypointTableCell.FontSizeMultiplier = 0.75f;

			return waypointTableCell;
		}

		/// <summary>
		/// Resolves both ends of the leg to waypoints and falls back to formatted positions. HTML
		/// output shows the start name small and the finish name bold. Plain output shows only the
		/// finish name, and the cell is made bold instead.
		/// </summary>
		private TableCell CreateWaypointCell (RhumbLineLeg leg, int legIndex)
		{
			Waypoint fromWaypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint (leg.Start.Position);

			PelroZoLabel startLabel = (fromWaypoint != null) ? CreateWaypointLabel (fromWaypoint) :
				new PelroZoLabel (FormattingOptions.Default.FormatPosition (leg.Start.Position), ColorUtility.Black, 0, PelroZoFontStyle.Medium);

			Waypoint toWaypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint (leg.Finish.Position);

			PelroZoLabel finishLabel = (toWaypoint != null) ? CreateWaypointLabel (toWaypoint) :
				new PelroZoLabel (FormattingOptions.Default.FormatPosition (leg.Finish.Position), ColorUtility.Black, 0, PelroZoFontStyle.Medium);

			string label = String.Empty;

			if (this.EmitHtml)
			{
				label += "<div style='font-size: 80%'>" + startLabel.Text + "</div><div style='padding-left: 1mm; font-weight: bold'>" + GenerateWaypointImage (toWaypoint, "5mm") + CreateWrappedHtmlLabel (finishLabel) + "</div>";
			}
			else
				label = finishLabel.Text;

			TableCell waypointTableCell = new TableCell (label);
			waypointTableCell.Tag = leg;
			
			waypointTableCell.Bold = !EmitHtml;
			waypointTableCell.ExtraWidth = (int) ScaledRendering.MM (7);

			return waypointTableCell;
		}

		private string GenerateWaypointImage (Waypoint waypoint, string htmlWidth)
		{
			if (waypoint == null)
				return String.Empty;

			return String.Empty;
		}

		/// <summary>
		/// Wraps the label text in a span. The colour is written only when the label's colour has a
		/// non-zero alpha.
		/// </summary>
		private string CreateWrappedHtmlLabel (PelroZoLabel label)
		{
			string balloonHtml = "<span style='";

			if (label.ForeColor.A != 0)
			{
				Color color = label.ForeColor;

				// Colours brighter than 160 are replaced by black, so light label colours print
				// dark.
				if (ColorUtility.GetColorBrightness (color) > 160)
					color = ColorUtility.Black;

				balloonHtml = balloonHtml + "color: " + ColorUtility.GetHtmlColor (color) + "; ";
			}

			balloonHtml = balloonHtml + "'>" + label.Text + "</span>";

			return balloonHtml;
		}

		/// <summary>
		/// Adds one cell per column under the same flags as the leg rows. Only the distance, time
		/// and fuel unit cells carry content.
		/// </summary>
		private TableRow CreateWaypointFooterCells()
		{
			List<TableCell> cells = new List<TableCell>();

			cells.Add (CreateLandingCell());

			if (this.columns.ShowRNav)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowPosition)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowMsa)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowPlannedCruiseLevel)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowPlannedCruisePower)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowTrueTrack)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowMagTrack)
				cells.Add (new TableCell (String.Empty));

			if (columns.ShowWind)
				cells.Add (new TableCell (String.Empty));

			// Blank cell under the HdgM column, which has no flag.
			cells.Add (new TableCell (String.Empty));

			if (columns.ShowGroundSpeed)
				cells.Add (new TableCell (String.Empty));

			cells.Add (new TableCell (FormattingOptions.Default.FormatDistance (journey.TotalDistance, false), true));

			TimeSpan totalTime = journey.TotalTime;

			// Minutes are always two digits, and hours are put in front only past one hour, so 95
			// minutes gives "1:35" and 45 minutes gives "45".
			string totalTimeString = totalTime.Minutes.ToString ("00", CultureInfo.CurrentCulture);

			if (totalTime.TotalHours > 1)
				totalTimeString = ((int) totalTime.TotalHours).ToString (CultureInfo.CurrentCulture) + ":" + totalTimeString;

			if (!this.options.ShowWindCalculations)
				totalTimeString = String.Empty;

			cells.Add (new TableCell (totalTimeString, true));

			// The fuel columns show the unit in brackets instead of a total.
			if (columns.ShowFuelUsed)
				cells.Add (new TableCell ("(" + journey.Trip.Aircraft.GetFuelUnits() + ")"));

			if (columns.ShowFuelRemaining)
				cells.Add (new TableCell ("(" + journey.Trip.Aircraft.GetFuelUnits() + ")"));

			if (this.columns.ShowEtaAta)
			{
				if (navigationServices != null)
				{
					cells.Add (new TableCell (String.Empty));
				}
				else
				{
					// Planning mode has separate ETA and ATA columns, so two blanks keep the
					// footer aligned.
					cells.Add (new TableCell (String.Empty));
					cells.Add (new TableCell (String.Empty));
				}
			}

			for (int i = 1; i < cells.Count; i++)
				cells[i].HorizontalAlignment = TextHAlign.Center;

			TableRow footer = new TableRow (cells.ToArray());
			footer.MinHeight = (int) ScaledRendering.MM (10);

			return footer;
		}

		private TableRow CreateWaypointHeaderCells()
		{
			List<TableCell> cells = new List<TableCell>();

			// The first header cell holds the takeoff place and its aerodrome details, not a
			// column title.
			cells.Add (CreateTakeoffCell (journey));

			if (this.columns.ShowRNav)
				cells.Add (new TableCell ("RNav"));

			if (columns.ShowPosition)
				cells.Add (new TableCell ("Position"));

			if (columns.ShowMsa)
				cells.Add (new TableCell ("MSA"));

			if (columns.ShowPlannedCruiseLevel)
				cells.Add (new TableCell ("Level"));

			if (columns.ShowPlannedCruisePower)
			{
				// Reads the first leg's airspeed type, the same value every leg row uses.
				AirspeedType airspeedType = journey.Legs[0].EffectiveCruiseProfile.AirspeedType;

				if (airspeedType == AirspeedType.IndicatedAirspeed)
					cells.Add (new TableCell ("IAS"));
				else
					cells.Add (new TableCell ("TAS"));
			}

			if (columns.ShowTrueTrack)
				cells.Add (new TableCell ("TrkT"));

			if (columns.ShowMagTrack)
				cells.Add (new TableCell ("TrkM"));

			if (columns.ShowWind)
				cells.Add (new TableCell ("Wind"));

			cells.Add (new TableCell ("HdgM"));

			if (this.columns.ShowGroundSpeed)
				cells.Add (new TableCell ("GS"));

			cells.Add (new TableCell ("Dist"));
			cells.Add (new TableCell ("Time"));

			if (columns.ShowFuelUsed)
				cells.Add (new TableCell ("FuelU"));

			if (columns.ShowFuelRemaining)
				cells.Add (new TableCell ("FuelR"));

			if (this.columns.ShowEtaAta)
			{
				if (navigationServices != null)
					cells.Add (new TableCell ("ETA/ATA"));
				else
				{
					cells.Add (new TableCell ("ETA") { MinWidth = (int) ScaledRendering.MM (10) });
					cells.Add (new TableCell ("ATA") { MinWidth = (int) ScaledRendering.MM (10) });
				}
			}

			// Every header cell except the takeoff cell is centred and bold.
			for (int i = 1; i < cells.Count; i++)
			{
				cells[i].HorizontalAlignment = TextHAlign.Center;
				cells[i].Bold = true;
			}

			TableRow header = new TableRow (cells.ToArray());
			header.MinHeight = (int) ScaledRendering.MM (10);

			return header;
		}

		/// <summary>
		/// Builds rows with header and footer, so the CSV has the same columns as the printed
		/// table. Three CSV blocks follow, separated by blank lines: the table, the ATS frequencies
		/// and the radio aid frequencies.
		/// </summary>
		public void ExportToCsv (Stream stream)
		{
			TableRow[] rows = CreateWaypointCells (true, true);

			string csvContents = Csv.CreateCsv (ConvertCells (rows));

			csvContents += "\r\n";

			// Runs after row building, which clears the radio aid entries the rows added. It
			// re-adds RNAV aids when the RNav column is shown.
			GatherFrequencies();

			List<string[]> frequencyRows = new List<string[]>();

			foreach (PlogFrequencyDetail detail in AllPlannedFrequencies)
				frequencyRows.Add (new string[] { detail.Designation, detail.Callsign, detail.FormattedFrequency });

			csvContents += Csv.CreateCsv (frequencyRows);

			csvContents += "\r\n";

			frequencyRows = new List<string[]>();

			foreach (PlogFrequencyDetail radioAidFrequency in RadioAidFrequencies)
				frequencyRows.Add (new string[] { radioAidFrequency.Designation, radioAidFrequency.Callsign, radioAidFrequency.FormattedFrequency });

			csvContents += Csv.CreateCsv (frequencyRows);

			// The writer is flushed but not disposed, so the caller's stream stays open and
			// remains the caller's to close.
			StreamWriter writer = new StreamWriter (stream, Encoding.UTF8);
			writer.Write (csvContents);
			writer.Flush();
		}

		/// <summary>
		/// Copies each cell's Text into a jagged array, keeping each row's own length. When
		/// EmitHtml is set, the HTML markup from the waypoint cells ends up in the CSV.
		/// </summary>
		private string[][] ConvertCells (TableRow[] rows)
		{
			string[][] array = new string[rows.Length][];

			for (int i = 0; i < rows.Length; i++)
			{
				array[i] = new string[rows[i].Cells.Length];

				for (int j = 0; j < array[i].Length; j++)
					array[i][j] = rows[i].Cells[j].Text;
			}

			return array;
		}

		/// <summary>
		/// Formats the nearest VOR or DME as "identifier bearing/distance", with the distance
		/// converted to display units. It returns LanguageStrings.DataNone when there are no such
		/// aids.
		/// </summary>
		public static string GetRNavString (DataManager dataManager, EarthPosition position, int headingDecimalPlaces, int distanceDecimalPlaces, out RadioAid nearest)
		{
			nearest = null;

			double heading, distance;
			GetRNavRadioAid (position, dataManager.WaypointManager, out nearest, out heading, out distance);

			if (nearest != null)
			{
				double converted = FormattingOptions.Default.ConvertDistance (distance);

				string formatString = "000";
				// Bearings are zero-padded to three digits, so 45.3 with no decimals becomes
				// "045". With two decimals the format becomes 000.00.
				if (headingDecimalPlaces > 0) formatString += "." + new string ('0', headingDecimalPlaces);

				// A distance of exactly zero leaves only the identifier and a trailing space.
				string rnav = (distance.Equals (0)) ? String.Empty : heading.ToString (formatString) + "/" + converted.ToString ("n" + distanceDecimalPlaces.ToString (CultureInfo.InvariantCulture));

				return nearest.Identifier + " " + rnav;
			}

			return LanguageStrings.DataNone;
		}

		/// <summary>
		/// Scans every aid in the manager and keeps the closest VOR, DME or VOR/DME by great-circle
		/// distance. A tie keeps the first one found, because the comparison is strict.
		/// </summary>
		public static void GetRNavRadioAid (EarthPosition position, WaypointManager waypointManager, out RadioAid radioAid, out double heading, out double distance)
		{
			double bestDistance = Double.MaxValue;
			radioAid = null;

			foreach (RadioAid nav in waypointManager.RadioAidManager)
			{
				// Only the Vor, Dme and VorWithDme types take part in the search. Other types are
				// never picked.
				if (nav.Type == RadioAidType.Vor || nav.Type == RadioAidType.Dme || nav.Type == RadioAidType.VorWithDme)
				{
					double calculatedDistance = GreatCircle.CalculateDistance (position, nav.Position);

					if (calculatedDistance < bestDistance)
					{
						bestDistance = calculatedDistance;
						radioAid = nav;
					}
				}
			} // foreach (RadioAid nav in waypointManager.RadioAidManager)

			if (radioAid != null)
			{
				// The bearing runs from the aid to the position, is corrected by the aid's
				// magnetic declination and is normalised, so it reads as a radial from the aid.
				heading = GreatCircle.CalculateHeading (radioAid.Position, position) - radioAid.MagneticDeclination;
				distance = GreatCircle.CalculateDistance (radioAid.Position, position);
				heading = BearingUtilities.Normalize (heading);
			}
			else
			{
				// With no aid found, both outputs are NaN, and callers check the aid for null
				// before using them.
				heading = Double.NaN;
				distance = Double.NaN;
			}
		}



		public IList<PlogFrequencyDetail> PlannedDefiniteFrequencies
		{
			get { return this.plannedDefiniteFrequencies; }
		}

		public IList<PlogFrequencyDetail> AllPlannedFrequencies
		{
			get { return this.allPlannedFrequencies; }
		}

		public IList<PlogFrequencyDetail> RadioAidFrequencies
		{
			get { return this.radioAidFrequencies; }
		}

		/// <summary>
		/// Clears every frequency list first, so repeated calls do not pile up entries.
		/// </summary>
		public void GatherFrequencies()
		{
			this.usedRadioAids.Clear();
			this.radioAidFrequencies.Clear();

			this.plannedAirfields.Clear();
			this.plannedDefiniteFrequencies.Clear();
			this.plannedLikelyFrequencies.Clear();
			this.allPlannedFrequencies.Clear();

			// With frequencies turned off, the lists are left empty.
			if (!this.options.ShowFrequencies)
				return;

			// Shared by the route aerodrome and passing aerodrome passes, so a station already
			// taken from a route aerodrome is not listed again as likely.
			List<RadioStation> usedRadioStations = new List<RadioStation>();

			// Find overlying towers first.

			if (this.options.ShowIntegralAirfieldFrequencies)
			{
				double distanceSoFar = 0.0;

				// distanceSoFar is the route distance to each turning point, summed from the leg
				// finishing there.
				foreach (Turningpoint turningPoint in this.journey.GetWaypoints())
				{
					if (turningPoint != journey.Start)
						distanceSoFar += turningPoint.RouteFinishingAt.Distance;

					Aerodrome waypointField = this.dataManager.WaypointManager.AerodromeManager.FindAt (turningPoint.Position);

					if (waypointField != null)
					{
						if (!this.plannedAirfields.Contains (waypointField))
							this.plannedAirfields.Add (waypointField);

						// Only allow destination airfield radio services for the start,
						// end and alternate of the route.

						bool useDestination =
							(turningPoint == journey.Start ||
							turningPoint == journey.Legs[journey.Legs.Count - 1].Finish ||
							journey.HasAlternate && (turningPoint == journey.Alternate.Finish));

						// The start is passed a distance of -1, which lets its other designations
						// through and sorts its frequencies first. The zero track distance and
						// altitude pass the TWR, A/G and A/A checks whenever the elevation plus
						// the margin is at least zero.
						GetAirfieldFrequencies (waypointField, this.dataManager, this.plannedDefiniteFrequencies, usedRadioStations, this.usedRadioAids,
							turningPoint == journey.Start ? -1 : distanceSoFar,
							0, 0, useDestination);

						if (this.options.ShowIntegralAirfieldRadioAidFrequencies)
						{
							// Look for radio navs close to the airfield.
							foreach (RadioAid radioAid in dataManager.WaypointManager.RadioAidManager.FindWithin (waypointField.Position, 1.0))
								this.GetRadioAidFrequencies (radioAid, this.radioAidFrequencies, this.usedRadioAids, distanceSoFar, 0.0);
						}
					}
				}
			}

			if (this.options.ShowEnrouteAirfieldFrequencies)
			{
				// Check airports that we pass near too.
				foreach (PassedPositionedEntity entity in penetrationResults.SpotEntityResults)
				{
					Aerodrome airfield = entity.Entity as Aerodrome;

					// Aerodromes marked military only are left out.
					if (airfield != null && airfield.TrafficType != AirfieldPrimaryTrafficType.MilitaryOnly)
					{
						bool useDestination = false;
						float estimatedAltitude = penetrationResults.Parameters.GetAltitude (penetrationResults.Parameters, airfield.Position, entity.DistanceAlongRoute);

						GetAirfieldFrequencies (airfield, this.dataManager, this.plannedLikelyFrequencies, usedRadioStations, this.usedRadioAids,
							entity.DistanceAlongRoute, entity.DistanceFromTrack, estimatedAltitude, useDestination);
					}
				}
			}

			// Now do controlled airspace.
			if (this.options.ShowPenetratedAirspaceFrequencies)
			{
				foreach (PassedGeometryEntity<AirspaceEntity> result in this.penetrationResults.GeometryEntityResults)
				{
					// Only airspace the route enters, other than Awy services and with at least
					// one radio station, adds frequencies here.
					if (!(result.Penetrated))
						continue;

					if (result.Airspace.Type == AirspaceType.Awy)
						continue;

					if (result.Airspace.RadioStations.Count == 0)
						continue;

					foreach (RadioStation ats in result.Airspace.RadioStations)
					{
						// Convert the name to a more useful name.
						string stationName = result.Airspace.Identifier.Length > 0 ? result.Airspace.Identifier : result.Airspace.ToString();
						AddFrequencyIfNotAlreadyThere (this.plannedDefiniteFrequencies, result.Airspace, stationName, ats.Callsign, ats.Frequency.ToString ("000.000"), result.BeginsDistance, ColorUtility.Transparent);
					}
				}
			}

			// Add services.
			{
				// Awy airspace is handled separately: it is trimmed and filtered by
				// TrimRadioServices before its frequencies are added.
				List<PassedGeometryEntity<AirspaceEntity>> radarServices = new List<PassedGeometryEntity<AirspaceEntity>>();

				foreach (PassedGeometryEntity<AirspaceEntity> geometryWithInformation in this.penetrationResults.GeometryEntityResults)
				{
					if (geometryWithInformation.Airspace.Type == AirspaceType.Awy)
						radarServices.Add (geometryWithInformation);
				}

				radarServices = TrimRadioServices (radarServices);

				foreach (PassedGeometryEntity<AirspaceEntity> radarService in radarServices)
				{
					if (radarService.Airspace.RadioStations.Count > 0)
					{
						// Only the first radio station of each service is listed.
						AddFrequencyIfNotAlreadyThere (this.plannedDefiniteFrequencies, radarService.Airspace, radarService.Airspace.ToString(), radarService.Airspace.RadioStations[0].Callsign,
							radarService.Airspace.RadioStations[0].Frequency.ToString ("000.000"), radarService.BeginsDistance, ColorUtility.Transparent);
					}
					else if (radarService.Airspace.IsSquawk())
					{
						AddFrequencyIfNotAlreadyThere (this.plannedDefiniteFrequencies, radarService.Airspace, String.Empty,
							radarService.Airspace.Name + " (" + radarService.Airspace.Identifier + ")",
							radarService.Airspace.Notes, radarService.BeginsDistance, ColorUtility.Transparent);
					}
				}
			}

			// Now for RNAV frequency.
			{
				// Puts back the RNAV reference aids for every turning point after the start, at
				// the distance of that turning point, because the clear above removed those added
				// while building rows.
				if (this.columns.ShowRNav)
				{
					double rnavStartingDistance = 0.0;

					foreach (Turningpoint turningPoint in journey.GetWaypoints())
					{
						if (turningPoint != journey.Start)
						{
							rnavStartingDistance += turningPoint.RouteFinishingAt.Distance;

							RadioAid nearestRadioAid;
							double heading, distance;
							GetRNavRadioAid (turningPoint.Position, this.dataManager.WaypointManager, out nearestRadioAid, out heading, out distance);

							if (nearestRadioAid != null)
								AddRadioAid (nearestRadioAid, rnavStartingDistance);
						}
					} // foreach (Turningpoint turningPoint in journey.GetWaypoints())
				} // if (this.columns.ShowRNav)
			}

			// Enroute navs
			{
				if (this.options.ShowEnrouteRadioAidFrequencies)
				{
					// Enroute aids come from the penetration results, filtered by distance from
					// track in GetRadioAidFrequencies.
					foreach (PassedPositionedEntity entity in this.penetrationResults.SpotEntityResults)
					{
						RadioAid radioAid = entity.Entity as RadioAid;

						if (radioAid != null)
							this.GetRadioAidFrequencies (radioAid, this.radioAidFrequencies, this.usedRadioAids, entity.DistanceAlongRoute, entity.DistanceFromTrack);
					}
				}
			}

			// Finish up.

			this.plannedDefiniteFrequencies.Sort (AtsFrequencyComparer);
			this.plannedLikelyFrequencies.Sort (AtsFrequencyComparer);

			// The merged list holds both groups, sorted together by distance.
			this.allPlannedFrequencies.AddRange (this.plannedDefiniteFrequencies);
			this.allPlannedFrequencies.AddRange (this.plannedLikelyFrequencies);
			this.allPlannedFrequencies.Sort (AtsFrequencyComparer);

			this.radioAidFrequencies.Sort ((PlogFrequencyDetail s1, PlogFrequencyDetail s2) => { return s1.Distance.CompareTo (s2.Distance); });
		} 

		private static int AtsFrequencyComparer (PlogFrequencyDetail f1, PlogFrequencyDetail f2)
		{
			return f1.Distance.CompareTo (f2.Distance);
		}

		/// <summary>
		/// Removes entries the route never penetrates from the list passed in, so the caller's list
		/// is changed. It then groups the rest by SubType in order of first appearance, sorts each
		/// group and optionally drops redundant entries.
		/// </summary>
		private List<PassedGeometryEntity<AirspaceEntity>> TrimRadioServices (List<PassedGeometryEntity<AirspaceEntity>> passedServices)
		{
			// First trim ones never part of the route.
			List<PassedGeometryEntity<AirspaceEntity>> trimmedResults = new List<PassedGeometryEntity<AirspaceEntity>>();

			for (int i = passedServices.Count - 1; i >= 0; i--)
			{
				if (!passedServices[i].Penetrated)
					passedServices.RemoveAt (i);
			}

			List<string> serviceTypes = new List<string>();

			foreach (PassedGeometryEntity<AirspaceEntity> service in passedServices)
			{
				if (!serviceTypes.Contains (service.Airspace.SubType))
					serviceTypes.Add (service.Airspace.SubType);
			}

			foreach (string serviceType in serviceTypes)
			{
				List<PassedGeometryEntity<AirspaceEntity>> listByType = new List<PassedGeometryEntity<AirspaceEntity>>();

				foreach (PassedGeometryEntity<AirspaceEntity> service in passedServices)
				{
					if (service.Airspace.SubType == serviceType)
						listByType.Add (service);
				}

				// Sorts services closest to the station first, so in the redundancy pass the
				// closer service of an overlapping pair is kept.
				listByType.Sort (this.SortRadarService);

				if (this.options.EliminateRedundantRadioServices)
				{
					// Drops any later entry whose stretch of route lies within an earlier one.
					// With i spanning 10 to 40 and j spanning 15 to 30, j is removed. Counting j
					// down keeps the indices valid while removing.
					for (int i = 0; i < listByType.Count; i++)
					{
						for (int j = listByType.Count - 1; j >= i + 1; j--)
						{
							bool areWithin = (listByType[j].BeginsDistance >= listByType[i].BeginsDistance && listByType[j].EndsDistance <= listByType[i].EndsDistance);

							if (areWithin)
								listByType.RemoveAt (j);
						}
					}
				} // if (this.options.EliminateRedundantRadioServices)

				trimmedResults.AddRange (listByType);
			}

			return trimmedResults;
		}

		/// <summary>
		/// Orders by the station's distance from the midpoint of the stretch of route inside the
		/// service. Ties put the longer stretch first.
		/// </summary>
		private int SortRadarService (PassedGeometryEntity<AirspaceEntity> a1, PassedGeometryEntity<AirspaceEntity> a2)
		{
			double distance1 = CalculateDistanceToStation (a1.Airspace, this.journey.GetPosition (a1.BeginsDistance), this.journey.GetPosition (a1.EndsDistance));
			double distance2 = CalculateDistanceToStation (a2.Airspace, this.journey.GetPosition (a2.BeginsDistance), this.journey.GetPosition (a2.EndsDistance));

			int compare = distance1.CompareTo (distance2);

			if (compare != 0)
				return compare;

			distance1 = a1.EndsDistance - a1.BeginsDistance;
			distance2 = a2.EndsDistance - a2.BeginsDistance;

			return distance2.CompareTo (distance1);
		}

		/// <summary>
		/// Finds the great-circle midpoint between entry and exit by travelling half the distance
		/// along the initial heading, and returns the service position's distance from that point.
		/// </summary>
		public static double CalculateDistanceToStation (AirspaceEntity service, EarthPosition enterPosition, EarthPosition leavePosition)
		{
			double heading = GreatCircle.CalculateHeading (enterPosition, leavePosition);
			EarthPosition middlePoint = GreatCircle.CalculatePosition (enterPosition, heading, GreatCircle.CalculateDistance (enterPosition, leavePosition) / 2);

			double distanceToStation = GreatCircle.CalculateDistance (service.Position, middlePoint);

			return distanceToStation;
		}

		/// <summary>
		/// ILS and NDB aids are listed within 3 of the track, and all other types within 15. The
		/// comparison is inclusive, so an aid exactly at the limit is listed.
		/// </summary>
		private void GetRadioAidFrequencies (RadioAid radioAid, List<PlogFrequencyDetail> radioAidDetails, List<RadioAid> usedRadioAids,
			double distanceAlongRoute, double distanceFromTrack)
		{
			bool allowInRouteOnly = false;

			switch (radioAid.Type)
			{
				case RadioAidType.Ils:
				case RadioAidType.Ndb:
				case RadioAidType.IlsWithDme:
				case RadioAidType.NdbWithMarker:
					allowInRouteOnly = distanceFromTrack <= 3.0;
					break;

				default:
					allowInRouteOnly = distanceFromTrack <= 15.0;
					break;
			}

			if (allowInRouteOnly)
				AddRadioAid (radioAid, distanceAlongRoute, usedRadioAids, radioAidDetails);
		}

		/// <summary>
		/// Adds to this instance's shared aid lists, skipping aids already listed.
		/// </summary>
		public void AddRadioAid (RadioAid radioAid, double distanceAlongRoute)
		{
			AddRadioAid (radioAid, distanceAlongRoute, this.usedRadioAids, this.radioAidFrequencies);
		}

		/// <summary>
		/// The first sighting of an aid fixes its listed distance, and later calls for the same aid
		/// are ignored.
		/// </summary>
		public static void AddRadioAid (RadioAid radioAid, double distanceAlongRoute, List<RadioAid> usedRadioAids, List<PlogFrequencyDetail> radioAidDetails)
		{
			if (!usedRadioAids.Contains (radioAid))
			{
				usedRadioAids.Add (radioAid);

				string designation = radioAid.Identifier + " (" + radioAid.Location + ")";

				string formattedFrequency;

				switch (radioAid.Type)
				{
					case RadioAidType.Ils:
					case RadioAidType.IlsWithDme:
						// ILS frequencies show one decimal, so 110.3 shows as "110.3". Other aids
						// show three, so 113.65 becomes "113.650".
						formattedFrequency = radioAid.Frequency.ToString ("000.0");
						break;

					default:
						formattedFrequency = radioAid.Frequency.ToString ("000.000");
						break;
				}

				radioAidDetails.Add (new PlogFrequencyDetail() { Entity = radioAid, Distance = distanceAlongRoute, Designation = designation, Callsign = String.Empty, FormattedFrequency = formattedFrequency, Color = GetRadioAidColor (radioAid) });
			}
		}

		/// <summary>
		/// VOR and DME types are pale blue, NDB types pale green, ILS types pale red, and any other
		/// type transparent.
		/// </summary>
		private static Color GetRadioAidColor (RadioAid radioAid)
		{
			switch (radioAid.Type)
			{
				case RadioAidType.Vor:
				case RadioAidType.Dme:
				case RadioAidType.VorWithDme:
					return ColorUtility.InterpolateColors (ColorUtility.Blue, ColorUtility.White, 0.8f);

				case RadioAidType.Ndb:
				case RadioAidType.NdbWithMarker:
					return ColorUtility.InterpolateColors (ColorUtility.Green, ColorUtility.White, 0.8f);

				case RadioAidType.Ils:
				case RadioAidType.IlsWithDme:
					return ColorUtility.InterpolateColors (ColorUtility.Red, ColorUtility.White, 0.8f);	
			}

			return ColorUtility.Transparent;
		}

		/// <summary>
		/// Skips the entry when the target list already has the same callsign, compared ignoring
		/// case, and the exact same formatted frequency. Duplicates are checked only within the
		/// list passed in. Category comes from the aerodrome name, the service subtype for Awy
		/// airspace, or the airspace's ToString.
		/// </summary>
		public static void AddFrequencyIfNotAlreadyThere (List<PlogFrequencyDetail> airfieldDetails, Entity entity, string designation, string callsign, string formattedFrequency, double distanceAlongRoute, Color color)
		{
			if (DoesFrequencyExist (airfieldDetails, callsign, formattedFrequency))
				return;

			string entityName = string.Empty;

			if (entity is Aerodrome)
				entityName = ((Aerodrome) entity).NameWithIdentifierPrefix;

			if (entity is AirspaceEntity)
			{
				if (((AirspaceEntity) entity).Type == AirspaceType.Awy)
				{
					entityName = ((AirspaceEntity) entity).SubType;

					// Only the exact text FIS is expanded.
					if (entityName == "FIS")
						entityName = "Flight Information Service";
				}
				else
					entityName = entity.ToString();
			}

			// ATIS entries show ATIS as the callsign, whatever the station's callsign is.
			if (designation == "ATIS")
				callsign = "ATIS";

			airfieldDetails.Add (new PlogFrequencyDetail() { Entity = entity, Category = entityName, Designation = designation, Callsign = callsign, FormattedFrequency = formattedFrequency, Distance = distanceAlongRoute, Color = color });
		}

		/// <summary>
		/// Linear scan of the list. Frequencies are compared as formatted strings, so the same
		/// value in two different formats would not match.
		/// </summary>
		public static bool DoesFrequencyExist (IEnumerable<PlogFrequencyDetail> frequencies, string callsign, string formattedFrequency)
		{
			foreach (PlogFrequencyDetail frequency in frequencies)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare (frequency.Callsign, callsign) == 0)
				{
					if (frequency.FormattedFrequency == formattedFrequency)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Decides per station whether it is usable given the route's distance from the track and
		/// altitude, then adds each usable station once across all calls that share
		/// usedRadioStations.
		/// </summary>
		private static void GetAirfieldFrequencies (Aerodrome airfield, DataManager dataManager, List<PlogFrequencyDetail> airfieldDetails, List<RadioStation> usedRadioStations, List<RadioAid> usedRadioAids,
			double distanceAlongRoute, double distanceFromTrack, float altitude, bool isDestination)
		{
			foreach (RadioStation station in airfield.Frequencies)
			{
				bool available = false;

				switch (station.Designation)
				{
					// Tower is usable within 3 of the track and no higher than 5000 above the
					// aerodrome elevation. A/G allows 2000 and A/A allows 3000 above it.
					case "TWR":
						if (distanceFromTrack <= 3.0)
						{
							if (altitude <= airfield.GetElevation (dataManager.TerrainElevation) + 5000)
							{
								available = true;
							}
						}
						break;

					case "A/G":
						if (distanceFromTrack <= 3.0)
						{
							if (altitude <= airfield.GetElevation (dataManager.TerrainElevation) + 2000)
							{
								available = true;
							}
						}
						break;

					case "A/A":
						if (distanceFromTrack <= 3.0)
						{
							if (altitude <= airfield.GetElevation (dataManager.TerrainElevation) + 3000)
							{
								available = true;
							}
						}
						break;

					// These designations depend only on being within 10 of the track, whatever the
					// altitude.
					case "RAD":
					case "AFIS":
					case "ATIS":
					case "APP":
						available = distanceFromTrack <= 10.0;
						break;

					default:
						// Any other designation is used only for the start, finish or alternate,
						// or for the start's -1 distance.
						available = isDestination || distanceAlongRoute == -1;
						break;
				}

				if (available)
				{
					if (!usedRadioStations.Contains (station))
					{
						usedRadioStations.Add (station);

						// A non-empty qualifier is added in brackets, so the same callsign on two
						// stations with different qualifiers can both be listed.
						string callsignString = station.Callsign;

						if (station.Qualifier.Length > 0)
							callsignString = callsignString + " (" + station.Qualifier + ")";

						AddFrequencyIfNotAlreadyThere (airfieldDetails, airfield, station.Designation, callsignString, station.Frequency.ToString ("000.000"), distanceAlongRoute, ColorUtility.InterpolateColors (ColorUtility.Blue, ColorUtility.White, 0.8f));
					}
				}
			}
		}
	}
}
