// Stand-in for the trip of the outside route library (namespace Garvelix, as every user sees it),
// written from the callers in src/: the journeys of a flight, the selected one, the aircraft, and
// the route change events (batched between BeginBulkChanges and EndBulkChanges).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Garvelix.Aviation;

namespace Garvelix.Aviation
{
	/// <summary>What a route change did.</summary>
	public enum RouteChangeType
	{
		/// <summary>A leg was added at the end of the journey.</summary>
		ItemAdded,
		/// <summary>A leg was inserted before the end of the journey.</summary>
		Insertion,
		/// <summary>A leg or point was removed.</summary>
		ItemRemoved,
		/// <summary>A point, leg or journey setting was changed.</summary>
		Modified,
		/// <summary>The route was replaced as a whole (cleared, reversed, another journey selected, new data).</summary>
		Replaced,
	}

	public class RouteChangeEventArgs : EventArgs
	{
		public RouteChangeEventArgs(RouteChangeType changeType)
		{
			ChangeType = changeType;
		}

		public RouteChangeType ChangeType { get; private set; }
	}
}

namespace Garvelix
{
	/// <summary>
	/// A flight: one or more journeys flown one after another with one aircraft. There is always at
	/// least one journey, and one of them is selected.
	/// </summary>
	public class Trip
	{
		readonly IFlightModelDataSupply dataSupply;
		readonly JourneyList journeys;
		Journey selectedJourney;
		Aircraft aircraft = Aircraft.Default;
		int bulkDepth;
		RouteChangeType? pendingChange;
		bool pendingSelectedChange;

		public Trip(IFlightModelDataSupply dataSupply)
		{
			this.dataSupply = dataSupply;
			journeys = new JourneyList(this);
			journeys.Add(new Journey());
			selectedJourney = journeys[0];
		}

		/// <summary>Raised when the selected journey changes, or another one is selected.</summary>
		public event EventHandler<RouteChangeEventArgs> SelectedJourneyChanged;

		/// <summary>Raised when any journey changes.</summary>
		public event EventHandler AnyJourneyChanged;

		public event EventHandler AircraftChanged;

		/// <summary>Where the flight model of each journey gets wind, elevation and variation.</summary>
		internal IFlightModelDataSupply DataSupply
		{
			get { return dataSupply; }
		}

		public IList<Journey> Journeys
		{
			get { return journeys; }
		}

		public Journey SelectedJourney
		{
			get { return selectedJourney; }
			set
			{
				if (value == null || !journeys.Contains(value))
					throw new ArgumentException("The journey is not part of this trip.");
				if (value != selectedJourney)
				{
					selectedJourney = value;
					RaiseChanged(RouteChangeType.Replaced, true);
				}
			}
		}

		/// <summary>The aircraft flying the trip; setting null restores the default one.</summary>
		public Aircraft Aircraft
		{
			get { return aircraft; }
			set
			{
				if (value == null)
					value = Aircraft.Default;
				if (value != aircraft)
				{
					aircraft = value;
					foreach (Journey journey in journeys)
						journey.InvalidateModel();
					if (AircraftChanged != null)
						AircraftChanged(this, EventArgs.Empty);
					RaiseChanged(RouteChangeType.Replaced, true);
				}
			}
		}

		/// <summary>Leaves one empty journey, selected.</summary>
		public void Clear()
		{
			BeginBulkChanges();
			journeys.Clear();
			journeys.Add(new Journey());
			selectedJourney = journeys[0];
			RaiseChanged(RouteChangeType.Replaced, true);
			EndBulkChanges();
		}

		/// <summary>Removes the journey; the last one left is cleared instead.</summary>
		public void RemoveJourney(Journey journey)
		{
			int index = journeys.IndexOf(journey);
			if (index == -1)
				return;
			if (journeys.Count == 1)
			{
				journey.Clear();
				return;
			}
			journeys.RemoveAt(index);
			bool wasSelected = journey == selectedJourney;
			if (wasSelected)
				selectedJourney = journeys[Math.Min(index, journeys.Count - 1)];
			RaiseChanged(RouteChangeType.ItemRemoved, wasSelected);
		}

		/// <summary>Holds back change events until the matching EndBulkChanges. Calls nest.</summary>
		public void BeginBulkChanges()
		{
			bulkDepth++;
		}

		/// <summary>Ends a BeginBulkChanges; the outermost one raises the changes held back.</summary>
		public void EndBulkChanges()
		{
			if (bulkDepth == 0)
				return;
			if (--bulkDepth == 0 && pendingChange.HasValue)
			{
				RouteChangeType type = pendingChange.Value;
				bool selected = pendingSelectedChange;
				pendingChange = null;
				pendingSelectedChange = false;
				RaiseChanged(type, selected);
			}
		}

		/// <summary>
		/// The wind, elevation or variation supplied has changed: every journey's flight model is
		/// worked out again.
		/// </summary>
		public void NotifyDataSupplyChanged()
		{
			foreach (Journey journey in journeys)
				journey.InvalidateModel();
			RaiseChanged(RouteChangeType.Replaced, true);
		}

		internal void OnJourneyChanged(Journey journey, RouteChangeType type)
		{
			RaiseChanged(type, journey == selectedJourney);
		}

		void RaiseChanged(RouteChangeType type, bool selected)
		{
			if (bulkDepth > 0)
			{
				// Different kinds of change held back together count as a replacement.
				pendingChange = pendingChange.HasValue && pendingChange.Value != type ? RouteChangeType.Replaced : type;
				pendingSelectedChange |= selected;
				return;
			}
			if (selected && SelectedJourneyChanged != null)
				SelectedJourneyChanged(this, new RouteChangeEventArgs(type));
			if (AnyJourneyChanged != null)
				AnyJourneyChanged(this, EventArgs.Empty);
		}

		/// <summary>The journeys, each told which trip holds it.</summary>
		sealed class JourneyList : Collection<Journey>
		{
			readonly Trip trip;

			public JourneyList(Trip trip)
			{
				this.trip = trip;
			}

			protected override void InsertItem(int index, Journey item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				item.Trip = trip;
				base.InsertItem(index, item);
			}

			protected override void SetItem(int index, Journey item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				this[index].Trip = null;
				item.Trip = trip;
				base.SetItem(index, item);
			}

			protected override void RemoveItem(int index)
			{
				this[index].Trip = null;
				base.RemoveItem(index);
			}

			protected override void ClearItems()
			{
				foreach (Journey journey in this)
					journey.Trip = null;
				base.ClearItems();
			}
		}
	}
}
