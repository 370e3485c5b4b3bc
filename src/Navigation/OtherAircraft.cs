/*
 * Keeps the recent sightings of one tracked aircraft in a fixed ring of ten slots, rejecting any
 * sighting whose identifier differs from the first one, and holds a threat time that other code
 * sets.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>Represents an aircraft which we are interested in.</summary>
	internal class OtherAircraft
	{
		string uniqueIdentifier;

		OtherAircraftSighting[] sightings;

		int lastSightingIndex;

		TimeSpan threatTime = TimeSpan.MaxValue;

		public OtherAircraft(OtherAircraftSighting firstSighting)
		{
			uniqueIdentifier = firstSighting.UniqueIdentifier;

			sightings = new OtherAircraftSighting[10];

			sightings[0] = firstSighting;
			lastSightingIndex = 0;
		}

		public void ReportSighting(OtherAircraftSighting sighting)
		{
			if(sighting == null)
				throw new ArgumentNullException();

			if(sighting.UniqueIdentifier != uniqueIdentifier)
				throw new InvalidOperationException();

			// Advances the ring index, wrapping to 0 after slot 9, so the eleventh sighting
			// overwrites the first and LastSighting always reads the newest.
			lastSightingIndex++;
			if(lastSightingIndex == sightings.Length)
			{
				lastSightingIndex = 0;
			}
			sightings[lastSightingIndex] = sighting;
		}

		public OtherAircraftSighting LastSighting
		{
			get
			{
				return sightings[lastSightingIndex];
			}
		}

		public string UniqueIdentifier
		{
			get
			{
				return this.uniqueIdentifier;
			}
		}

		public TimeSpan ThreatTime
		{
			get
			{
				return this.threatTime;
			}
			set
			{
				threatTime = value;
			}
		}
	}
}
