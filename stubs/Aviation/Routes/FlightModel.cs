// Stand-in for the flight model of the outside route library, written from the callers in src/:
// per leg the wind triangle (track, heading, groundspeed, time, fuel) with the wind the data supply
// gives for the leg, and over the journey the vertical profile (climb from the start elevation at
// the aircraft's climb rate, cruise at the leg levels, descent at its descent rate to the finish
// elevation) as entries along the route.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>What the flight model needs from outside: wind, ground elevation and variation.</summary>
	public interface IFlightModelDataSupply
	{
		/// <summary>Magnetic when variation is to be applied to the courses, True otherwise.</summary>
		CourseType CourseType { get; }

		/// <summary>The wind (from, true; knots) at the time, position and altitude (ft) on the leg.</summary>
		Velocity GetWind(DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg);

		/// <summary>Ground elevation (ft) at the position.</summary>
		double GetAltitude(EarthPosition position);

		/// <summary>Magnetic variation (degrees, east positive).</summary>
		double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning);

		/// <summary>Called before a model is worked out.</summary>
		void BeginSession();

		/// <summary>Called after a model is worked out.</summary>
		void EndSession();
	}

	/// <summary>What a point of the vertical profile marks.</summary>
	public enum VerticalNavigationLabel
	{
		/// <summary>The start of the journey, at the ground.</summary>
		Start,
		/// <summary>Top of the first climb.</summary>
		TOC,
		/// <summary>Top of the final descent.</summary>
		TOD,
		/// <summary>A new level reached after a level change between legs.</summary>
		Interpolated,
		/// <summary>A turningpoint between legs.</summary>
		Turningpoint,
		/// <summary>The end of the journey, at the ground.</summary>
		Finish,
	}

	/// <summary>A point of the vertical profile.</summary>
	public class FlightModelPositionEntry
	{
		internal FlightModelPositionEntry(double distanceAlongRoute, double altitude, VerticalNavigationLabel label)
		{
			DistanceAlongRoute = distanceAlongRoute;
			Altitude = altitude;
			Label = label;
		}

		/// <summary>Distance (nm) from the journey start.</summary>
		public double DistanceAlongRoute { get; private set; }

		/// <summary>Altitude (ft).</summary>
		public double Altitude { get; private set; }

		public VerticalNavigationLabel Label { get; internal set; }

		public override string ToString()
		{
			return Label + " " + DistanceAlongRoute.ToString("0.0") + "nm " + Altitude.ToString("0") + "ft";
		}
	}

	/// <summary>A leg's wind triangle: tracks, heading, groundspeed, time and fuel.</summary>
	public abstract class LegModelBase
	{
		public double TrueTrack { get; protected set; }
		public double MagneticTrack { get; protected set; }
		/// <summary>The wind used (from, true).</summary>
		public Velocity Wind { get; protected set; }
		/// <summary>Heading to fly (magnetic); NaN when the wind is too strong to hold the track.</summary>
		public double MagneticHeading { get; protected set; }
		/// <summary>Groundspeed (kt); NaN when the wind is too strong to hold the track.</summary>
		public double GroundSpeed { get; protected set; }
		/// <summary>Time to fly the leg; zero when it cannot be flown.</summary>
		public TimeSpan Time { get; protected set; }
		/// <summary>Fuel used on the leg, in the aircraft's units.</summary>
		public double FuelBurn { get; protected set; }
	}

	/// <summary>The model of one rhumb line leg, with its part of the vertical profile.</summary>
	public class RhumbLineLegFlightModel : LegModelBase
	{
		RhumbLineLegFlightModel()
		{
			Entries = new FlightModelPositionEntry[0];
		}

		/// <summary>Profile points on the leg, in rising distance, both ends included.</summary>
		public FlightModelPositionEntry[] Entries { get; internal set; }

		/// <summary>True when no wind was supplied for the leg (calm assumed).</summary>
		internal bool WithoutWind { get; private set; }

		/// <summary>Works out the wind triangle for the leg started at the time (supply may be null: calm, no variation).</summary>
		internal static RhumbLineLegFlightModel Create(RhumbLineLeg leg, IFlightModelDataSupply supply, DateTime startTime)
		{
			RhumbLineLegFlightModel model = new RhumbLineLegFlightModel();
			double distance = leg.Distance;
			double track = leg.Track;
			if (double.IsNaN(track))
				track = 0;
			double altitude = leg.EffectiveLevel.GetAltitude(0);
			double tas = leg.EffectiveCruiseProfile.GetTrueAirspeed(altitude);
			EarthPosition middle = RhumbLine.CalculatePosition(leg.Start.Position, track, distance / 2);

			Velocity wind = supply != null ? supply.GetWind(startTime, middle, altitude, leg) : leg.OverrideWind;
			if (wind == Velocity.Invalid || double.IsNaN(wind.Direction) || double.IsNaN(wind.Speed))
			{
				wind = new Velocity(0, 0);
				model.WithoutWind = true;
			}

			double variation = 0;
			if (supply != null && supply.CourseType == CourseType.Magnetic)
			{
				MagneticDeclinationWarning warning;
				variation = supply.CalculateMagneticDeclination(startTime, (float)middle.LatitudeInDegrees, (float)middle.LongitudeInDegrees, (float)altitude, out warning);
				if (double.IsNaN(variation))
					variation = 0;
			}

			Velocity headingAndSpeed = Velocity.FindHeadingAndGroundspeed(wind, track, tas);
			model.TrueTrack = track;
			model.MagneticTrack = BearingUtilities.Normalize(track - variation);
			model.Wind = wind;
			if (headingAndSpeed == Velocity.Invalid)
			{
				model.MagneticHeading = double.NaN;
				model.GroundSpeed = double.NaN;
				model.Time = TimeSpan.Zero;
				model.FuelBurn = 0;
			}
			else
			{
				model.MagneticHeading = BearingUtilities.Normalize(headingAndSpeed.Direction - variation);
				model.GroundSpeed = headingAndSpeed.Speed;
				double hours = distance / headingAndSpeed.Speed;
				model.Time = TimeSpan.FromHours(hours);
				model.FuelBurn = hours * leg.EffectiveCruiseProfile.FuelFlow;
			}
			return model;
		}
	}

	/// <summary>
	/// The modelled flight of a journey's main legs: each leg's model, and the vertical profile
	/// as entries along the route (shared at the leg ends).
	/// </summary>
	public class FlightModel
	{
		FlightModel()
		{
		}

		/// <summary>One model per main leg, in the journey's leg order.</summary>
		public RhumbLineLegFlightModel[] RhumbLineVerticalNavigation { get; private set; }

		/// <summary>All profile points of the journey in rising distance.</summary>
		public FlightModelPositionEntry[] LinearEntries { get; private set; }

		/// <summary>True when no wind was to be had for some leg (calm was assumed there).</summary>
		public bool DataBroken { get; private set; }

		internal static FlightModel Create(Journey journey, IFlightModelDataSupply supply)
		{
			supply.BeginSession();
			try
			{
				return Build(journey, supply);
			}
			finally
			{
				supply.EndSession();
			}
		}

		static FlightModel Build(Journey journey, IFlightModelDataSupply supply)
		{
			IList<RhumbLineLeg> legs = journey.Legs;
			Aircraft aircraft = journey.Aircraft;
			int count = legs.Count;

			// The legs' wind triangles, each at the time the leg is reached.
			RhumbLineLegFlightModel[] legModels = new RhumbLineLegFlightModel[count];
			double[] legStart = new double[count + 1];
			DateTime time = journey.TakeoffTime != DateTime.MinValue ? journey.TakeoffTime : DateTime.UtcNow;
			for (int i = 0; i < count; i++)
			{
				time += legs[i].ExtraTimeAtStart;
				legModels[i] = RhumbLineLegFlightModel.Create(legs[i], supply, time);
				time += legModels[i].Time;
				legStart[i + 1] = legStart[i] + legs[i].Distance;
			}
			double total = legStart[count];

			// The model fails when a leg's level is beyond the aircraft's climb (at or above its ceiling).
			for (int i = 0; i < count; i++)
				if (aircraft.ClimbProfile.GetClimbFpm(legs[i].EffectiveLevel.GetAltitude(0)) <= 0)
					return null;

			double startElevation = GroundElevation(supply, journey.Start.Position);
			double finishElevation = GroundElevation(supply, journey.FinishPosition);

			// Climb and cruise: from the start elevation, each leg climbs (or steps down) to its
			// level from its start, carrying an unfinished climb on into the next leg.
			List<FlightModelPositionEntry> profile = new List<FlightModelPositionEntry>();
			profile.Add(new FlightModelPositionEntry(0, startElevation, VerticalNavigationLabel.Start));
			double altitude = startElevation;
			bool firstLevelOff = true;
			for (int i = 0; i < count; i++)
			{
				double target = legs[i].EffectiveLevel.GetAltitude(0);
				double length = legStart[i + 1] - legStart[i];
				double along = 0;
				if (target != altitude && length > 0)
				{
					bool climbing = target > altitude;
					double rate = climbing
						? aircraft.ClimbProfile.GetClimbFpm((altitude + target) / 2)
						: -aircraft.DescentProfile.GetDescentFpm((altitude + target) / 2);
					double airspeed = climbing ? aircraft.ClimbProfile.Airspeed : aircraft.DescentProfile.Airspeed;
					double speed = GroundSpeed(legModels[i].Wind, legModels[i].TrueTrack, airspeed);
					// Feet gained or lost per nautical mile over the ground.
					double gradient = rate > 0 ? rate * 60 / speed : 0;
					double needed = gradient > 0 ? Math.Abs(target - altitude) / gradient : double.PositiveInfinity;
					if (needed <= length)
					{
						along = needed;
						altitude = target;
						profile.Add(new FlightModelPositionEntry(legStart[i] + along, altitude,
							climbing && firstLevelOff ? VerticalNavigationLabel.TOC : VerticalNavigationLabel.Interpolated));
						firstLevelOff = false;
					}
					else if (gradient > 0)
					{
						altitude += (climbing ? 1 : -1) * gradient * length;
					}
				}
				if (along < length || length == 0)
					profile.Add(new FlightModelPositionEntry(legStart[i + 1], altitude, VerticalNavigationLabel.Turningpoint));
			}

			// The final descent: a line rising back from the finish elevation at the descent
			// gradient; the top of descent is where it meets the climb and cruise profile.
			RhumbLineLegFlightModel lastModel = legModels[count - 1];
			double descentSpeed = GroundSpeed(lastModel.Wind, lastModel.TrueTrack, aircraft.DescentProfile.Airspeed);
			double descentGradient = -aircraft.DescentProfile.GetDescentFpm(0) * 60 / descentSpeed;
			double todDistance = 0, todAltitude = startElevation;
			for (int k = profile.Count - 1; k > 0; k--)
			{
				FlightModelPositionEntry a = profile[k - 1], b = profile[k];
				double ha = finishElevation + (total - a.DistanceAlongRoute) * descentGradient - a.Altitude;
				double hb = finishElevation + (total - b.DistanceAlongRoute) * descentGradient - b.Altitude;
				if (ha >= 0)
				{
					// The last point already on or below the line is the top of descent itself.
					double f = hb >= 0 ? 1 : ha / (ha - hb);
					todDistance = a.DistanceAlongRoute + f * (b.DistanceAlongRoute - a.DistanceAlongRoute);
					todAltitude = a.Altitude + f * (b.Altitude - a.Altitude);
					break;
				}
			}

			List<FlightModelPositionEntry> entries = new List<FlightModelPositionEntry>();
			foreach (FlightModelPositionEntry entry in profile)
				if (entry.DistanceAlongRoute < todDistance)
					entries.Add(entry);
			FlightModelPositionEntry tod = new FlightModelPositionEntry(todDistance, todAltitude, VerticalNavigationLabel.TOD);
			entries.Add(tod);
			for (int i = 1; i < count; i++)
			{
				if (legStart[i] > todDistance)
					entries.Add(new FlightModelPositionEntry(legStart[i],
						finishElevation + (total - legStart[i]) * descentGradient, VerticalNavigationLabel.Turningpoint));
			}
			if (total > todDistance)
				entries.Add(new FlightModelPositionEntry(total, finishElevation, VerticalNavigationLabel.Finish));

			// Each leg gets the points from its start to its finish.
			for (int i = 0; i < count; i++)
			{
				List<FlightModelPositionEntry> legEntries = new List<FlightModelPositionEntry>();
				foreach (FlightModelPositionEntry entry in entries)
				{
					if (entry.DistanceAlongRoute >= legStart[i] - 1e-9 && entry.DistanceAlongRoute <= legStart[i + 1] + 1e-9)
						legEntries.Add(entry);
				}
				legModels[i].Entries = legEntries.ToArray();
			}

			FlightModel model = new FlightModel();
			model.RhumbLineVerticalNavigation = legModels;
			model.LinearEntries = entries.ToArray();
			foreach (RhumbLineLegFlightModel legModel in legModels)
				model.DataBroken |= legModel.WithoutWind;
			return model;
		}

		static double GroundElevation(IFlightModelDataSupply supply, EarthPosition position)
		{
			double elevation = supply.GetAltitude(position);
			return double.IsNaN(elevation) ? 0 : elevation;
		}

		/// <summary>Groundspeed along the track at the airspeed; the airspeed itself when the wind forbids.</summary>
		static double GroundSpeed(Velocity wind, double track, double airspeed)
		{
			Velocity v = Velocity.FindHeadingAndGroundspeed(wind, track, airspeed);
			return v == Velocity.Invalid ? airspeed : v.Speed;
		}
	}
}
