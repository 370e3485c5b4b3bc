using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>Represents an observation of an aircraft which is transmitting their position by some electronic means. </summary>
	internal class OtherAircraftSighting
	{
		string uniqueIdentifier;

		string displayIdentifier;

		/// <summary>Position of the aircraft. Can be unknown. </summary>
		EarthPosition position;

		/// <summary>Altitude of the aircraft. </summary>
		float altitude;

		/// <summary>Track of the aircraft, or distance to it if <see cref="position"/> is not known. </summary>
		float track;

		/// <summary>Ground speed of the aircraft it knows, otherwise not defined. </summary>
		float groundSpeed;

		float climbRate;

		AircraftSymbolType type;

		int timestamp;

		AircraftThreatType threatType;

		public OtherAircraftSighting(string uniqueIdentifier, AircraftSymbolType type, EarthPosition position, float altitude, float track, float groundSpeed, float climbRate, string displayIdentifier, AircraftThreatType threatType)
		{
			// NaN is rejected because the track field doubles as the distance for bearingless
			// sightings, and later comparisons on it would silently fail.
			if(float.IsNaN(track))
				throw new ArgumentException();

			this.uniqueIdentifier = uniqueIdentifier;
			this.type = type;
			this.position = position;
			this.altitude = altitude;
			this.track = track;
			this.groundSpeed = groundSpeed;
			this.climbRate = climbRate;
			this.displayIdentifier = displayIdentifier;
			this.threatType = threatType;
			// The sighting's age is measured from construction, so callers should build it as soon
			// as the report arrives.
			timestamp = Environment.TickCount;
		}

		/// <summary>
		/// Creates a sighting with no position, whose track slot carries the distance to the
		/// aircraft. The symbol type is always Aeroplane here.
		/// </summary>
		public static OtherAircraftSighting CreateBearingless(string uniqueIdentifier, float altitude, float distance, float groundSpeed, float climbRate, string displayIdentifier, AircraftThreatType threatType)
		{
			var result = new OtherAircraftSighting(uniqueIdentifier, AircraftSymbolType.Aeroplane, EarthPosition.Unknown, altitude, distance, groundSpeed, climbRate, displayIdentifier, threatType);
			return result;
		}

		public bool IsPositionKnown
		{
			get
			{
				// A sighting counts as bearingless exactly when its position equals
				// EarthPosition.Unknown, as CreateBearingless sets it.
				return this.position != EarthPosition.Unknown;
			}
		}

		public float Distance
		{
			get
			{
				// Distance is only defined for bearingless sightings; for positioned ones the
				// stored value is a track, so reading it as a distance throws.
				if(IsPositionKnown)
					throw new InvalidOperationException();

				return track;
			}
		}

		public string UniqueIdentifier
		{
			get
			{
				return this.uniqueIdentifier;
			}
		}

		public AircraftSymbolType Type
		{
			get
			{
				return this.type;
			}
		}

		public EarthPosition Position
		{
			get
			{
				return this.position;
			}
		}

		public float Altitude
		{
			get
			{
				return this.altitude;
			}
		}

		public float Track
		{
			get
			{
				return this.track;
			}
		}

		public float GroundSpeed
		{
			get
			{
				return this.groundSpeed;
			}
		}

		public float ClimbRate
		{
			get
			{
				return this.climbRate;
			}
		}

		public string DisplayIdentifier
		{
			get
			{
				return this.displayIdentifier;
			}
		}

		public AircraftThreatType ThreatType
		{
			get
			{
				return this.threatType;
			}
		}

		public TimeSpan Age
		{
			get
			{
				// The subtraction is done in int, so an age stays correct even after
				// Environment.TickCount wraps round, as long as the true age is under about 24.8
				// days.
				return TimeSpan.FromMilliseconds(Environment.TickCount - timestamp);
			}
		}
	}
}
