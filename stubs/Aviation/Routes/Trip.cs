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
		/// <summary>
		/// The journey's route or what its model rests on changed: legs or points inserted,
		/// added, moved or removed, levels, times, the aircraft, the supplied data.
		/// </summary>
		Insertion,
		/// <summary>A journey was added to the trip.</summary>
		ItemAdded,
		/// <summary>A journey was removed from the trip.</summary>
		ItemRemoved,
		/// <summary>Another journey was selected.</summary>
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
		readonly List<RouteChangeType> pendingChanges = new List<RouteChangeType>();
		bool pendingSelectedChange;
		bool constructed;

		public Trip(IFlightModelDataSupply dataSupply)
		{
			this.dataSupply = dataSupply;
			journeys = new JourneyList(this);
			journeys.Add(new Journey());
			selectedJourney = journeys[0];
			constructed = true;
		}

		/// <summary>Raised when the selected journey changes (Insertion) or another one is selected (Replaced).</summary>
		public event EventHandler<RouteChangeEventArgs> SelectedJourneyChanged;

		/// <summary>Raised when any journey changes, or journeys are added or removed.</summary>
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
					RaiseChanged(RouteChangeType.Insertion, true);
				}
			}
		}

		/// <summary>Leaves only the first journey, emptied and selected.</summary>
		public void Clear()
		{
			BeginBulkChanges();
			try
			{
				while (journeys.Count > 1)
					journeys.RemoveAt(journeys.Count - 1);
				journeys[0].Clear();
			}
			finally
			{
				EndBulkChanges();
			}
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
			BeginBulkChanges();
			try
			{
				journeys.RemoveAt(index);
			}
			finally
			{
				EndBulkChanges();
			}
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
			if (--bulkDepth == 0 && pendingChanges.Count > 0)
			{
				// A batch that changed the selected route at all counts as an Insertion (so a
				// route loaded in one batch is taken up by everything watching for route edits);
				// otherwise one kind stands for itself, and several count as Replaced.
				RouteChangeType type = pendingChanges[0];
				if (pendingChanges.Contains(RouteChangeType.Insertion))
					type = RouteChangeType.Insertion;
				else if (pendingChanges.Exists(delegate(RouteChangeType t) { return t != pendingChanges[0]; }))
					type = RouteChangeType.Replaced;
				bool selected = pendingSelectedChange;
				pendingChanges.Clear();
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
			RaiseChanged(RouteChangeType.Insertion, true);
		}

		/// <summary>
		/// After the journeys changed: a selected journey no longer in the trip gives way to the
		/// one now at the index (or the last). With no journeys left, the old one stays selected
		/// until one is added.
		/// </summary>
		void KeepSelection(int index)
		{
			if (!constructed || journeys.Count == 0 || journeys.Contains(selectedJourney))
				return;
			selectedJourney = journeys[Math.Min(index, journeys.Count - 1)];
			RaiseChanged(RouteChangeType.Replaced, true);
		}

		internal void OnJourneyChanged(Journey journey)
		{
			RaiseChanged(RouteChangeType.Insertion, journey == selectedJourney);
		}

		void RaiseChanged(RouteChangeType type, bool selected)
		{
			if (bulkDepth > 0)
			{
				pendingChanges.Add(type);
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
				if (trip.constructed)
					trip.RaiseChanged(RouteChangeType.ItemAdded, false);
				trip.KeepSelection(index);
			}

			protected override void SetItem(int index, Journey item)
			{
				if (item == null)
					throw new ArgumentNullException("item");
				this[index].Trip = null;
				item.Trip = trip;
				base.SetItem(index, item);
				trip.RaiseChanged(RouteChangeType.ItemAdded, false);
				trip.KeepSelection(index);
			}

			protected override void RemoveItem(int index)
			{
				this[index].Trip = null;
				base.RemoveItem(index);
				trip.RaiseChanged(RouteChangeType.ItemRemoved, false);
				trip.KeepSelection(index);
			}

			protected override void ClearItems()
			{
				foreach (Journey journey in this)
					journey.Trip = null;
				base.ClearItems();
				trip.RaiseChanged(RouteChangeType.ItemRemoved, false);
			}
		}
	}
}
