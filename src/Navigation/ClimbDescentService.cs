/*
 * Works out the vertical rate needed to reach a ClimbDescentTarget: the altitude still to change
 * divided by the estimated minutes to the target position. A one-second timer and selected-journey
 * changes trigger recalculation, and TargetFpmChanged fires only when the value actually changes.
 * The target clears itself once altitude is within 10 of its level.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal class ClimbDescentService
	{
		private NavigationData navigationData;
		private Trip trip;
		private CourseGuard courseGuard;
		private IndependentTimer updateTimer;
		private ClimbDescentTarget target;
		private Single targetFpm;

		public ClimbDescentService(NavigationData navigationData, Trip trip, CourseGuard courseGuard)
		{
			this.navigationData = navigationData;
			this.trip = trip;
			this.courseGuard = courseGuard;

			trip.SelectedJourneyChanged += OnDependentItemChanged;
		}

		public event EventHandler TargetFpmChanged;
		protected virtual void OnTargetFpmChanged(EventArgs e)
		{
			if (TargetFpmChanged != null)
				TargetFpmChanged(this, e);
		}

		public ClimbDescentTarget Target
		{
			get { return target; }
			// The timer is created on the first non-null target and reused after that; a null
			// target stops it, and either way the rate is recomputed at once.
			set
			{
				if (value != target)
				{
					target = value;
					if (target != null)
					{
						if (updateTimer == null)
						{
							updateTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000));
							updateTimer.Tick += delegate { UpdateCalculation(); };
						}
						updateTimer.Start();
					}
					else
						updateTimer.Stop();

					UpdateCalculation();
				}
			}
		}

		public Single TargetFpm
		{
			get { return targetFpm; }
			private set
			{
				if (value != targetFpm)
				{
					targetFpm = value;
					OnTargetFpmChanged(EventArgs.Empty);
				}
			}
		}

		private void OnDependentItemChanged(Object sender, EventArgs e)
		{
			UpdateCalculation();
		}

		private void UpdateCalculation()
		{
			// NaN stands for "no rate": no target, unknown position or altitude, or speed below
			// 10.
			if (this.Target == null
				|| navigationData.Position == EarthPosition.Unknown
				|| Single.IsNaN(navigationData.Altitude)
				|| Single.IsNaN(navigationData.Speed)
				|| navigationData.Speed < 10)
				this.TargetFpm = Single.NaN;
			else
			{
				VerticalPosition targetLevel = this.Target.Level;
				// Clearing the target here goes back through the setter, which stops the timer and
				// sets TargetFpm to NaN.
				if (Math.Abs(targetLevel.GetAltitude(0)- this.navigationData.Altitude) <= 10)
				{
					this.Target = null;
					return;
				}
				
				TimeSpan estimatedTime = this.GetTimeToPosition(target.Position);
				Single altitudeChange = target.Level.GetAltitude(0)- navigationData.Altitude;
				// e.g. target 5000, altitude 3000, 4 minutes to go → 500; descents give negative
				// values.
				this.TargetFpm = altitudeChange / (Single)estimatedTime.TotalMinutes;
			}
		}

		/// <summary>
		/// Uses the instrument ETA for the leg ending at the position when a course exists and one
		/// is available. Otherwise it uses distance over speed in hours, e.g. 60 at 120 → 0.5 h.
		/// Both are floored to avoid a zero divisor.
		/// </summary>
		private TimeSpan GetTimeToPosition(EarthPosition position)
		{
			if (this.courseGuard.Course != null)
			{
				Int32 i = GetIndexOfLegFinishingAt(position);
                Instruments.FutureWaypointArrivalDetails[] ewdArray = Instruments.TimeInstrument.GetEstimatedTimesOfArrival(this.trip.SelectedJourney, this.navigationData, this.courseGuard);
				if (ewdArray != null && i != -1 && ewdArray[i] != null)
					return ewdArray[i].Time;
			}

			Single speed = Math.Max(navigationData.Speed, 0.0001f);
			Double length = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, position), 0.01);
			return TimeSpan.FromHours(length / speed);
		}

		/// <summary>
		/// Returns the first leg whose finish exactly equals the position, or -1 when none does.
		/// </summary>
		private Int32 GetIndexOfLegFinishingAt(EarthPosition position)
		{
			Journey journey = this.trip.SelectedJourney;
			for (Int32 i = 0; i < journey.Legs.Count; ++i)
				if (journey.Legs[i].Finish.Position == position)
					return i;
			return -1;
		}
	}

	/// <summary>
	/// Holds a target position and level, both fixed at construction.
	/// </summary>
	public class ClimbDescentTarget
	{
		private EarthPosition position;
		private VerticalPosition level;

		public ClimbDescentTarget(EarthPosition position, VerticalPosition level)
		{
			this.position = position;
			this.level = level;
		}

		public EarthPosition Position
		{
			get { return position; }
		}

		public VerticalPosition Level
		{
			get { return level; }
		}
	}
}
