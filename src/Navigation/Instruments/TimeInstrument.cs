/*
 * Shows one estimated time on a text instrument: time en route or clock time of arrival, either to
 * the finish of the active course leg or to the end of the selected journey, or time to the runway
 * threshold while a final-approach runway is set. Every subscribed event and a one-second timer
 * lead into CalculateFields, which picks the value for the current display mode and writes
 * HeadingText and ReadingText. Clicking cycles the four modes. GetEstimatedTimesOfArrival is
 * public and static, so it can compute per-leg cumulative estimates for any journey.
 */
using System;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
namespace Garvelix.PelroZo.Navigation.Instruments
{
	class TimeInstrument : SimpleInstrumentBase
	{
		private const string EteNextText = "ETE NXT";
		private const string EtaNextText = "ETA NXT";
		private const string EteEndText = "ETE END";
		private const string EtaEndText = "ETA END";
		private const string EteThresholdText = "ETE THR";
		private const string AtdText = "ATD";

		Trip trip;
		CourseGuard courseGuard;
		JourneyLogger journeyLogger;
		NavigationData navigationData;
		InstrumentOptions options;
		ApproachServices extendedCentreline;
		/// <summary>
		/// Enabled only while a time-en-route reading is under ten minutes, when the reading shows
		/// seconds; each tick recalculates the fields.
		/// </summary>
		IndependentTimer updateTimer;

		public TimeInstrument(
			Trip trip,
			CourseGuard courseGuard,
			JourneyLogger journeyLogger,
			NavigationData navigationData,
			ApproachServices extendedCentreline,
			InstrumentOptions options) : base(options, EtaNextText, "99:99")
		{
			this.trip = trip;
			this.courseGuard = courseGuard;
			this.journeyLogger = journeyLogger;
			this.navigationData = navigationData;
			this.extendedCentreline = extendedCentreline;
			this.options = options;

			courseGuard.CourseChanged += OnDependentItemChanged;
			// Dispose passes the same arguments, 0.1 and 2, so the handlers are detached from the
			// same monitors they were attached to here.
			navigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
			navigationData.GetSpeedMonitor(2f).ValueChanged += OnDependentItemChanged;
			extendedCentreline.FinalApproachChanged += OnDependentItemChanged;
			
			FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;
			journeyLogger.IsLoggingChanged += OnDependentItemChanged;

			updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
			updateTimer.Tick += OnDependentItemChanged;
			CalculateFields();
		}

		public override void Dispose()
		{
			courseGuard.CourseChanged -= OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.1).ValueChanged -= OnDependentItemChanged;
			navigationData.GetSpeedMonitor(2f).ValueChanged -= OnDependentItemChanged;
			extendedCentreline.FinalApproachChanged -= OnDependentItemChanged;
			FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
			journeyLogger.IsLoggingChanged -= OnDependentItemChanged;
			updateTimer.Dispose();
			base.Dispose();
		}

		private void ProduceTimeReading(TimeSpan span)
		{
			// Estimates of four hours or more show blank. Otherwise the span is added to the
			// current UTC time and the result is passed to the shared time formatter.
			if (span.TotalMinutes >= 240d)
			{
				ReadingText = string.Empty;
			}
			else {
				DateTime time = DateTime.UtcNow + span;
				ReadingText = FormattingOptions.Default.FormatTime(time, false);
			}
		}

		private void ProduceTimeSpanReading(TimeSpan span)
		{
			// There are three ranges: 13 hours or more is blank, 10 minutes or more shows
			// hours:minutes, and anything shorter shows minutes:seconds. For example, 1 h 25 m
			// gives "01:25" and 7 m 5 s gives "7:05".
			if (span.TotalHours >= 13d)
			{
				ReadingText = string.Empty;
			}
			else if (span.TotalMinutes >= 10d)
			{
				ReadingText = ((int)span.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" + span.Minutes.ToString("00", CultureInfo.InvariantCulture);
			}
			else {
				ReadingText = ((int)span.TotalMinutes).ToString("0", CultureInfo.InvariantCulture) + ":" + span.Seconds.ToString("00", CultureInfo.InvariantCulture);
			}
			// Below ten minutes the seconds must count down between position or speed updates, so
			// the timer runs only then. It is switched only when its state actually differs.
			bool enable = span.TotalMinutes < 10d;
			if (updateTimer.IsEnabled != enable)
			{
				updateTimer.IsEnabled = enable;
			}
		}

		private void OnRouteChanged(Object sender, RouteChangeEventArgs e)
		{
			if (e.ChangeType == RouteChangeType.ItemAdded)
			{
				CalculateFields();
			}
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			CalculateFields();
		}

		/// <summary>
		/// Returns one entry per journey leg, holding cumulative time and distance from the current
		/// position to that leg's finish; entries before the active leg stay null. Returns null
		/// when position, speed or the active course is unknown, or when the active course is not
		/// one of the journey's legs.
		/// </summary>
		public static FutureWaypointArrivalDetails[] GetEstimatedTimesOfArrival(
			Journey journey,
			NavigationData navigationData,
			CourseGuard courseGuard)
		{
			if (navigationData.Position == EarthPosition.Unknown ||
				float.IsNaN(navigationData.Speed)
				|| courseGuard.Course == null)
			{
				return null;
			}
			// Floors on speed and distance keep the division away from zero and still give a small
			// positive time when the aircraft is on the waypoint.
			double speed = Math.Max(navigationData.Speed, 0.0001d);
			FutureWaypointArrivalDetails[] eteArray = new FutureWaypointArrivalDetails[journey.Legs.Count];
			int start = journey.Legs.IndexOf(courseGuard.Course);
			if (start == -1)
			{
				return null;
			}
			double distance = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, courseGuard.Course.Finish.Position), 0.01d);
			TimeSpan ete = TimeSpan.FromHours(distance / speed);
			double factor = 1d;
			// Later legs are timed at their planned ground speed scaled by current speed over the
			// active leg's planned speed. For example, 100 against a planned 120 gives 0.833, so a
			// leg planned at 150 is timed at 125. A 0/0 ratio gives NaN and falls back to 1.
			factor = navigationData.Speed / journey.GetLegModel(courseGuard.Course).GroundSpeed;
			if (double.IsNaN(factor))
				factor = 1d;
			eteArray[start] = new FutureWaypointArrivalDetails();
			eteArray[start].Time = ete;
			eteArray[start].Distance = distance;
			for (int i = start + 1; i < journey.Legs.Count; i++)
			{
				// Each later leg adds its extra start time before its flying time, and distance
				// accumulates, so entry i holds totals up to that leg's finish.
				ete += journey.Legs[i].ExtraTimeAtStart;
				double d = journey.Legs[i].Distance;
				double s = journey.GetLegModel(journey.Legs[i]).GroundSpeed * factor;
				if (double.IsNaN(s))
					s = 0.0001d;
				try
				{
					ete += TimeSpan.FromHours(d / Math.Max(s, 0.0001d));
				}
				catch (ArgumentException)
				{
					throw new Exception("Debug: d: " + d + ", speed: " + s);
				}
				distance += d;
				eteArray[i] = new FutureWaypointArrivalDetails();
				eteArray[i].Time = ete;
				eteArray[i].Distance = distance;
			}
			return eteArray;
		}

		private void CalculateFields()
		{
			// Without a position, speed or active course, the heading still follows the mode but
			// the reading is cleared.
			if (navigationData.Position != EarthPosition.Unknown
				&& courseGuard.Course != null
				&& !float.IsNaN(navigationData.Speed))
			{

				double speed = Math.Max(navigationData.Speed, 0.0001d);	

				// A final-approach runway overrides the chosen mode; the reading is then the
				// direct distance to the threshold divided by current speed.
				if (extendedCentreline.FinalApproachRunway != null)
				{
					HeadingText = EteThresholdText;
					double distance = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, extendedCentreline.FinalApproachRunway.ThresholdPosition), 0.01d);
					TimeSpan ete = TimeSpan.FromHours(distance / speed);
					ProduceTimeSpanReading(ete);
				}
				else
				{
					TimeSpan ete;
					TimeSpan eta = TimeSpan.Zero;

					double distance = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, courseGuard.Course.Finish.Position), 0.01d);
					ete = TimeSpan.FromHours(distance / speed);

					// The whole-journey estimate is computed only for the two end modes, using its
					// last entry as the time to the final leg's finish. When no estimate is
					// available, eta stays zero.
					if (DisplayMode == EtaEteDisplayMode.EtaEnd || DisplayMode == EtaEteDisplayMode.EteEnd)
					{
						// We can assume that the SelectedJourney will be up-to-date
						FutureWaypointArrivalDetails[] eteDetails = GetEstimatedTimesOfArrival(
							trip.SelectedJourney,
							navigationData,
							courseGuard);
						if (eteDetails != null)
						{
							eta = eteDetails[eteDetails.Length - 1].Time;
						}
					}

					HeadingText = GetHeadingText(DisplayMode);
					switch (this.DisplayMode)
					{
						case EtaEteDisplayMode.EtaEnd:
							ProduceTimeReading(eta);
							break;
						case EtaEteDisplayMode.EtaNext:
							ProduceTimeReading(ete);
							break;
						case EtaEteDisplayMode.EteEnd:
							ProduceTimeSpanReading(eta);
							break;
						case EtaEteDisplayMode.EteNext:
							ProduceTimeSpanReading(ete);
							break;
						default:
							throw new NotSupportedException();
					}
				}
			}
			else {
				HeadingText = GetHeadingText(DisplayMode);
				this.ReadingText = string.Empty;
			}
		}

		private string GetHeadingText(EtaEteDisplayMode displayMode)
		{
			switch (displayMode)
			{
				case EtaEteDisplayMode.EtaEnd:
					return EtaEndText;
				case EtaEteDisplayMode.EtaNext:
					return EtaNextText;
				case EtaEteDisplayMode.EteEnd:
					return EteEndText;
				case EtaEteDisplayMode.EteNext:
					return EteNextText;
				default:
					throw new NotSupportedException();
			}
		}

		private EtaEteDisplayMode displayMode;
		public EtaEteDisplayMode DisplayMode
		{
			get
			{
				return displayMode;
			}
			set
			{
				// Recalculates only on a real change, so setting the current mode again does
				// nothing.
				if (value != displayMode)
				{
					displayMode = value;
					CalculateFields();
				}
			}
		}

		/// <summary>
		/// Each click advances EtaNext, EteNext, EtaEnd, EteEnd and then back to EtaNext; the
		/// DisplayMode setter recalculates immediately.
		/// </summary>
		protected internal override void NotifyClick()
		{
			switch (DisplayMode)
			{
				case EtaEteDisplayMode.EtaNext:
					DisplayMode = EtaEteDisplayMode.EteNext;
					break;
				case EtaEteDisplayMode.EteNext:
					DisplayMode = EtaEteDisplayMode.EtaEnd;
					break;
				case EtaEteDisplayMode.EtaEnd:
					DisplayMode = EtaEteDisplayMode.EteEnd;
					break;
				case EtaEteDisplayMode.EteEnd:
					DisplayMode = EtaEteDisplayMode.EtaNext;
					break;
			}
		}
	}

	/// <summary>
	/// Per-leg result of GetEstimatedTimesOfArrival: cumulative time from now and cumulative
	/// distance from the current position.
	/// </summary>
	class FutureWaypointArrivalDetails
	{
		public System.TimeSpan Time;
		public double Distance;
	}
}
