using System;
using System.Collections.Generic;
using System.Collections;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// This class contains the library of available aircraft for in-flight use.
	/// </summary>
	internal class AircraftLibrary : IEnumerable<Aircraft>
	{
		List<Aircraft> collection;

		public event EventHandler AircraftChanged;

		/// <summary>
		/// Initialises a new instance of the <see cref="AircraftLibrary"/> class.
		/// </summary>
		public AircraftLibrary()
		{
			collection = new List<Aircraft>();
		}

		#region IEnumerable<Aircraft> Members

		/// <summary>
		/// Gets the <see cref="Aircraft"/> at the specified index.
		/// </summary>
		/// <value>Returns the <see cref="Aircraft"/> at the specified index.</value>
		public Aircraft this[int index] 
		{
			get
			{
				return collection[index];
			}
		}

		/// <summary>
		/// Gets the number of aircraft types in the library.
		/// </summary>
		public int Count
		{
			get
			{
				return collection.Count;
			}
		}


		/// <summary>
		/// Adds the specified aircraft to the collection.
		/// </summary>
		/// <param name="aircraft">The aircraft to add.</param>
		public void Add(Aircraft aircraft)
		{
			// Every mutation raises AircraftChanged, so subscribers see each single add, remove or
			// clear.
			collection.Add(aircraft);
			OnAircraftChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Removes the specified aircraft from the collection.
		/// </summary>
		/// <param name="aircraft">The aircraft to remove.</param>
		public void Remove(Aircraft aircraft)
		{
			// The event is raised even when the aircraft was not present and nothing was removed.
			collection.Remove(aircraft);
			OnAircraftChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Removes the any aircraft that are currently in the collection.
		/// </summary>
		public void Clear()
		{
			// The event also fires when the library was already empty.
			collection.Clear();
			OnAircraftChanged(EventArgs.Empty);
		}

		protected virtual void OnAircraftChanged(EventArgs e)
		{
			// The delegate is tested before invoking because an event with no subscribers is null.
			if(AircraftChanged != null)
				AircraftChanged(this, e);
		}

		public IEnumerator<Aircraft> GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		#endregion

		#region Finding Items

		/// <summary>
		/// Gets the index of the specified aircraft, or -1 if the aircraft is not in this collection.
		/// </summary>
		/// <param name="aircraft">The aircraft</param>
		/// <returns>The index of the aircraft in that collection, or -1 if the aircraft is not in this collection.</returns>
		public int IndexOf(Aircraft aircraft)
		{
			return collection.IndexOf(aircraft);
		}

		#endregion

		#region Membership

		/// <summary>
		/// Determines whether this instance contains the specified aircraft.
		/// </summary>
		/// <param name="aircraft">The aircraft.</param>
		/// <returns>True if this collection contains the provided aircraft, false otherwise.</returns>
		public bool Contains(Aircraft aircraft)
		{
			return collection.Contains(aircraft);
		}

		#endregion

		#region Ranged Operations

		/// <summary>
		/// Adds all the aircraft in the query to this collection.
		/// </summary>
		/// <param name="aircraftList">The query returning the list of aircraft.</param>
		public void AddRange(List<Aircraft> aircraftList)
		{
			// Like Add, AddRange raises AircraftChanged, once for the whole batch of aircraft
			// added in bulk.
			collection.AddRange(aircraftList);
			OnAircraftChanged(EventArgs.Empty);
		}

		#endregion
	}
}
