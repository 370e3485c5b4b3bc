using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.CFSupport;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Maintains details of the current phase of flight and vertical navigation level.
	/// </summary>
	internal class VerticalNavigationService
	{
		private Trip trip;
		private NavigationData navigationData ;
		private CourseGuard courseGuard;
		private SituationService situationService;
		private VerticalNavigationState state;
		private bool enabled = true;

		/// <summary>
		/// Creates a new vertical navigation service with the given trip.
		/// </summary>
		public VerticalNavigationService(Trip trip, NavigationData navigationData, CourseGuard courseGuard, SituationService situationService)
		{
			this.trip = trip;
			this.navigationData = navigationData;
			this.courseGuard = courseGuard;
			this.situationService = situationService;

			trip.SelectedJourneyChanged += OnDependentItemChanged;
			navigationData.GetPositionMonitor(0.25).ValueChanged += OnDependentItemChanged;
			courseGuard.CourseChanged += OnDependentItemChanged;
			situationService.IsFlyingChanged += OnDependentItemChanged;
		}

		/// <summary>
		/// Gets or sets whether analysis is carried out.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (value != enabled)
				{
					enabled = value;
					if (enabled)
					{
						Analyse();
					}
	
					else
					{
						State = null;
					}
				}
			}
		}

		/// <summary>
		/// Raised when the vertical navigation state changes.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// Raises the StateChanged event.
		/// </summary>
		protected virtual void OnStateChanged(EventArgs e)
		{
			if (StateChanged != null)
			{
				StateChanged(this, e);
			}
		}
		
		/// <summary>
		/// The current vertical navigation state.
		/// </summary>
		public VerticalNavigationState State
		{
			get
			{
				return state;
			}
			private set
			{
				if (value != state)
				{
					state = value;
					OnStateChanged(EventArgs.Empty);
				}
			}
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			if (!enabled)
			{
				return;
			}
			Analyse();
		}

		/// <summary>
		/// Gets an estimated distanced-along-route and (in the model's linear entries) start index.
		/// </summary>
		public bool GetVerticalNavigationPosition(EarthPosition position, float track, out double distanceAlongRoute, out int startIndex)
		{
			distanceAlongRoute = double.NaN;
			startIndex = 0;

			// quit if no trip
			if (trip.SelectedJourney.Legs.Count == 0 || trip.SelectedJourney.Model == null)
			{
				return false;
			}

			// quit if not on course
			if (courseGuard.Course == null)
			{
				return false;
			}

			// quit if position unusable or along track unusable
			if (position == EarthPosition.Unknown || float.IsNaN(track))
			{
				return false;
			}

			// quit if position vs course is such that we can't see an overlap
			float pc = LivePlogPreparation.GetRouteProgressPercentage(courseGuard.Course, position, 3);
			if (float.IsNaN(pc))
			{
				return false;
			}

			// quit if heading very different from course
			if (Math.Abs(BearingUtilities.GetDifference(courseGuard.Course.Track, track)) > 30)
			{
				return false;
			}

			// calculate the distance along the whole route that we estimate we are at
			double progressDistance = pc * courseGuard.Course.Distance;
			int courseLegIndex = trip.SelectedJourney.Legs.IndexOf(courseGuard.Course);
			if (courseLegIndex == -1)
			{
				return false;
			}
			distanceAlongRoute = progressDistance;
			for (int p = 0; p < courseLegIndex; p++)
			{
				distanceAlongRoute += trip.SelectedJourney.Legs[p].Distance;
			}

			FlightModel model = trip.SelectedJourney.Model;
			// The model legs are indexed to match the journey legs, so courseLegIndex picks the
			// same leg in both.
			RhumbLineLegFlightModel modelLeg = model.RhumbLineVerticalNavigation[courseLegIndex];
			FlightModelPositionEntry lastEntry = null;
			FlightModelPositionEntry nextEntry = null;
			// The entries must be in rising distance order. The last entry at or before the
			// position and the first one after it bracket the aircraft.
			for (int p = 0; p < modelLeg.Entries.Length; p++)
			{
				if (modelLeg.Entries[p].DistanceAlongRoute <= distanceAlongRoute)
				{
					lastEntry = modelLeg.Entries[p];
				}
				else
				{
					nextEntry = modelLeg.Entries[p];
					break;
				}
			}

			// A position before the first entry or past the last one of the leg gives no bracket.
			if (lastEntry == null || nextEntry == null)
			{
				return false;
			}

			startIndex = Array.IndexOf(model.LinearEntries, lastEntry);
			return startIndex != -1;
		}

		/// <summary>
		/// Gets the vertical navigation state of the given lastEntry
		/// </summary>
		public static VerticalNavigationState GetNavigationState(FlightModel model, FlightModelPositionEntry lastEntry)
		{
			int index = Array.IndexOf(model.LinearEntries, lastEntry);
			// lastEntry must not be the final linear entry, or index + 1 runs past the array. A
			// lastEntry not in the array gives index -1 and reads element 0.
			FlightModelPositionEntry nextEntry = model.LinearEntries[index + 1];

			if (lastEntry.Altitude == nextEntry.Altitude)
			{
				// level segment.
				return new VerticalNavigationState(FlightPhase.Level, new VerticalPosition((int)Math.Round(lastEntry.Altitude)), false);
			}
			else
			{
				// find when next level segment is
				FlightModelPositionEntry nextLevel = null;
				bool finalDescent = false;
				// The target is the first entry after the current segment that is labelled TOD or
				// Interpolated, or else the route's last entry. Reaching the last entry marks a
				// final descent.
				for (int a = index + 1; a < model.LinearEntries.Length; a++)
				{
					if (model.LinearEntries[a].Label == VerticalNavigationLabel.TOD ||
						model.LinearEntries[a].Label == VerticalNavigationLabel.Interpolated ||
						a == model.LinearEntries.Length-1)
					{
						if (a == model.LinearEntries.Length - 1)
						{
							finalDescent = true;
						}
						nextLevel = model.LinearEntries[a];
						break;
					}
				}
				if (nextLevel == null)
				{
					return null;
				}
				if (nextEntry.Altitude > lastEntry.Altitude)
				{
					// A climb is never flagged as final. Only descents to the end of the route
					// are.
					return new VerticalNavigationState(FlightPhase.Climb, new VerticalPosition((int)Math.Round(nextLevel.Altitude)), false);
				}
				else
				{
					return new VerticalNavigationState(FlightPhase.Descent, new VerticalPosition((int)Math.Round(nextLevel.Altitude)), finalDescent);
				}
			}
		}

		/// <summary>
		/// Carry out analysis to work out a new value for the Flightphase and vertical position.
		/// </summary>
		private void Analyse()
		{
			double distanceAlongRoute;
			int startIndex;
			VerticalNavigationState newState = null;
			if (situationService.IsFlying)
			{
				if (GetVerticalNavigationPosition(navigationData.Position, navigationData.Heading, out distanceAlongRoute, out startIndex))
				{
					FlightModel model = trip.SelectedJourney.Model;
					FlightModelPositionEntry lastEntry = model.LinearEntries[startIndex];

					newState = GetNavigationState(model, lastEntry);
				}
			}

			// Only a change of phase or level replaces the state. A finalDescent change alone
			// keeps the old object.
			if (state == null && newState == null)
			{
				return;
			}

			if (((state == null && newState != null) ||
				(state != null && newState == null) || 
				(state.Phase != newState.Phase || state.Level != newState.Level)))
			{
				State = newState;
			}
		}
	}
}
