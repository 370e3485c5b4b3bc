// Stand-in for the aircraft performance and weight, balance and fuel model of the outside route
// library, written from the callers in src/ (Aircraft in namespace Garvelix, as every user sees
// it): climb, cruise and descent figures, glide, fuel units, loading points and the CG envelope,
// and the aircraft's XML form (one element, the figures as attributes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Garvelix.Aviation;

namespace Garvelix.Aviation
{
	/// <summary>How a cruise speed is given.</summary>
	public enum AirspeedType
	{
		TrueAirspeed,
		IndicatedAirspeed,
	}

	/// <summary>Cruise speed and fuel flow.</summary>
	public class CruiseProfile
	{
		// True airspeed grows about 2% per 1000 ft over indicated (standard atmosphere rule of thumb).
		const double TasGainPerFoot = 0.02 / 1000.0;

		internal CruiseProfile(AirspeedType airspeedType, double airspeed, double fuelFlow)
		{
			AirspeedType = airspeedType;
			Airspeed = airspeed;
			FuelFlow = fuelFlow;
		}

		public AirspeedType AirspeedType { get; private set; }

		/// <summary>The cruise speed in knots, of the AirspeedType.</summary>
		internal double Airspeed { get; private set; }

		/// <summary>Fuel used per hour, in the aircraft's fuel units.</summary>
		internal double FuelFlow { get; private set; }

		/// <summary>True airspeed (kt) at the altitude (ft).</summary>
		public double GetTrueAirspeed(double altitude)
		{
			if (AirspeedType == AirspeedType.TrueAirspeed)
				return Airspeed;
			return Airspeed * (1 + TasGainPerFoot * Math.Max(0, altitude));
		}

		/// <summary>Indicated airspeed (kt) at the altitude (ft).</summary>
		public double GetIndicatedAirspeed(double altitude)
		{
			if (AirspeedType == AirspeedType.IndicatedAirspeed)
				return Airspeed;
			return Airspeed / (1 + TasGainPerFoot * Math.Max(0, altitude));
		}
	}

	/// <summary>Climb rate and speed; the rate falls off linearly to nothing at the ceiling.</summary>
	public class ClimbProfile
	{
		internal ClimbProfile(double seaLevelFpm, double ceiling, double airspeed)
		{
			SeaLevelFpm = seaLevelFpm;
			Ceiling = ceiling;
			Airspeed = airspeed;
		}

		internal double SeaLevelFpm { get; private set; }
		internal double Ceiling { get; private set; }
		/// <summary>True airspeed in the climb (kt).</summary>
		internal double Airspeed { get; private set; }

		/// <summary>Rate of climb (ft/min) at the altitude (ft); 0 at or above the ceiling.</summary>
		public double GetClimbFpm(double altitude)
		{
			return SeaLevelFpm * Math.Max(0, 1 - Math.Max(0, altitude) / Ceiling);
		}
	}

	/// <summary>Descent rate and speed.</summary>
	public class DescentProfile
	{
		internal DescentProfile(double fpm, double airspeed)
		{
			Fpm = fpm;
			Airspeed = airspeed;
		}

		internal double Fpm { get; private set; }
		/// <summary>True airspeed in the descent (kt).</summary>
		internal double Airspeed { get; private set; }

		/// <summary>Vertical speed (ft/min, negative: downwards) in the descent.</summary>
		public double GetDescentFpm(double altitude)
		{
			return -Fpm;
		}
	}

	/// <summary>A place fuel (or load) is put in the aircraft.</summary>
	public class FuelLoadingPoint
	{
		internal FuelLoadingPoint(string name, double arm, double capacity)
		{
			Name = name;
			Arm = arm;
			Capacity = capacity;
		}

		internal string Name { get; private set; }
		/// <summary>Longitudinal arm (inches aft of datum).</summary>
		internal double Arm { get; private set; }
		/// <summary>Usable capacity in the aircraft's fuel units.</summary>
		internal double Capacity { get; private set; }

		public override string ToString() { return Name; }
	}

	/// <summary>Fuel needed for a journey.</summary>
	public class FuelResults
	{
		internal FuelResults(double taxiFuel, double tripFuel, double reserveFuel)
		{
			TaxiFuel = taxiFuel;
			TripFuel = tripFuel;
			ReserveFuel = reserveFuel;
		}

		public double TaxiFuel { get; private set; }
		internal double TripFuel { get; private set; }
		internal double ReserveFuel { get; private set; }

		/// <summary>Taxi, trip (with alternate) and reserve fuel together.</summary>
		public double MinimumFuel
		{
			get { return TaxiFuel + TripFuel + ReserveFuel; }
		}
	}

	/// <summary>Weight and balance at takeoff.</summary>
	public class WeightBalanceResults
	{
		internal WeightBalanceResults(bool lonEnvelopeValid, bool latEnvelopeValid)
		{
			LonEnvelopeValid = lonEnvelopeValid;
			LatEnvelopeValid = latEnvelopeValid;
		}

		/// <summary>Weight within the maximum and the longitudinal CG within its limits.</summary>
		public bool LonEnvelopeValid { get; private set; }
		/// <summary>Lateral CG within its limits (the fuel is loaded symmetrically).</summary>
		public bool LatEnvelopeValid { get; private set; }
	}

	/// <summary>The planned fuel and load of a journey, and what it needs.</summary>
	public class WeightBalanceFuel
	{
		readonly Journey journey;
		readonly Dictionary<FuelLoadingPoint, double> loading = new Dictionary<FuelLoadingPoint, double>();

		internal WeightBalanceFuel(Journey journey)
		{
			this.journey = journey;
		}

		public event EventHandler FuelResultsChanged;
		public event EventHandler ResultsChanged;

		Aircraft Aircraft
		{
			get { return journey.Trip != null ? journey.Trip.Aircraft : Aircraft.Default; }
		}

		/// <summary>Fuel needed: taxi, the journey with its alternate at the cruise fuel flow, and reserve.</summary>
		public FuelResults FuelResults
		{
			get
			{
				Aircraft aircraft = Aircraft;
				double hours = journey.Legs.Count == 0 ? 0 : journey.TotalTimeWithAlternate.TotalHours;
				if (double.IsNaN(hours) || hours < 0)
					hours = 0;
				double flow = aircraft.CruiseProfile.FuelFlow;
				return new FuelResults(aircraft.TaxiFuel, hours * flow, aircraft.ReserveMinutes / 60.0 * flow);
			}
		}

		/// <summary>Weight and CG at takeoff against the aircraft's envelope.</summary>
		public WeightBalanceResults Results
		{
			get
			{
				Aircraft aircraft = Aircraft;
				double weight = aircraft.EmptyWeight + aircraft.CrewWeight;
				double moment = aircraft.EmptyWeight * aircraft.EmptyArm + aircraft.CrewWeight * aircraft.CrewArm;
				foreach (FuelLoadingPoint point in aircraft.FuelLoadingPoints)
				{
					double mass = GetLoadingPointValue(point) * aircraft.FuelDensity;
					weight += mass;
					moment += mass * point.Arm;
				}
				double cg = moment / weight;
				bool lon = weight <= aircraft.MaximumTakeoffWeight && cg >= aircraft.ForwardCgLimit && cg <= aircraft.AftCgLimit;
				return new WeightBalanceResults(lon, true);
			}
		}

		/// <summary>Total usable fuel capacity.</summary>
		public double GetMaximumUsableFuel()
		{
			double total = 0;
			foreach (FuelLoadingPoint point in Aircraft.FuelLoadingPoints)
				total += point.Capacity;
			return total;
		}

		/// <summary>Fuel planned in all the tanks.</summary>
		public double GetTotalPlannedFuel()
		{
			double total = 0;
			foreach (FuelLoadingPoint point in Aircraft.FuelLoadingPoints)
				total += GetLoadingPointValue(point);
			return total;
		}

		/// <summary>The aircraft's only fuel tank, or null if it has several (or none).</summary>
		public FuelLoadingPoint GetSingleFuelLoadingPoint()
		{
			IList<FuelLoadingPoint> points = Aircraft.FuelLoadingPoints;
			return points.Count == 1 ? points[0] : null;
		}

		/// <summary>Plans the amount in the tank (limited to 0..capacity).</summary>
		public void SetLoadingPointValue(FuelLoadingPoint point, double value)
		{
			value = Math.Max(0, Math.Min(point.Capacity, value));
			if (GetLoadingPointValue(point) == value)
				return;
			loading[point] = value;
			OnResultsChanged();
		}

		double GetLoadingPointValue(FuelLoadingPoint point)
		{
			double value;
			return loading.TryGetValue(point, out value) ? value : 0;
		}

		/// <summary>The name of a fuel as the pilot knows it, from the code in aerodrome data.</summary>
		public static string GetFriendlyFuelType(string type)
		{
			switch ((type ?? string.Empty).Trim().ToUpperInvariant().Replace(" ", "").Replace("-", ""))
			{
				case "100LL": case "AVGAS": case "AVGAS100LL": return "Avgas 100LL";
				case "UL91": return "Avgas UL91";
				case "JETA1": case "JETA": case "JET": return "Jet A-1";
				case "MOGAS": return "Mogas";
				default: return type;
			}
		}

		internal void OnJourneyChanged()
		{
			if (FuelResultsChanged != null)
				FuelResultsChanged(this, EventArgs.Empty);
		}

		void OnResultsChanged()
		{
			if (ResultsChanged != null)
				ResultsChanged(this, EventArgs.Empty);
			if (FuelResultsChanged != null)
				FuelResultsChanged(this, EventArgs.Empty);
		}
	}
}

namespace Garvelix.Aviation
{
	/// <summary>Writes an aircraft as one XML element with its figures as attributes, and reads it back.</summary>
	public static class AircraftSerializationServices
	{
		public static void SerializeAircraft(Aircraft aircraft, XmlWriter writer, string elementName)
		{
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString("Name", aircraft.Name ?? string.Empty);
			writer.WriteAttributeString("AirspeedType", aircraft.CruiseProfile.AirspeedType.ToString());
			Write(writer, "CruiseSpeed", aircraft.CruiseProfile.Airspeed);
			Write(writer, "FuelFlow", aircraft.CruiseProfile.FuelFlow);
			Write(writer, "ClimbRate", aircraft.ClimbProfile.SeaLevelFpm);
			Write(writer, "Ceiling", aircraft.ClimbProfile.Ceiling);
			Write(writer, "ClimbSpeed", aircraft.ClimbProfile.Airspeed);
			Write(writer, "DescentRate", aircraft.DescentProfile.Fpm);
			Write(writer, "DescentSpeed", aircraft.DescentProfile.Airspeed);
			Write(writer, "GlideAirspeed", aircraft.GlideAirspeed);
			Write(writer, "GlideRatio", aircraft.GlideRatio);
			Write(writer, "TaxiFuel", aircraft.TaxiFuel);
			Write(writer, "ReserveMinutes", aircraft.ReserveMinutes);
			Write(writer, "EmptyWeight", aircraft.EmptyWeight);
			Write(writer, "EmptyArm", aircraft.EmptyArm);
			Write(writer, "CrewWeight", aircraft.CrewWeight);
			Write(writer, "CrewArm", aircraft.CrewArm);
			Write(writer, "FuelDensity", aircraft.FuelDensity);
			Write(writer, "MaximumTakeoffWeight", aircraft.MaximumTakeoffWeight);
			Write(writer, "ForwardCgLimit", aircraft.ForwardCgLimit);
			Write(writer, "AftCgLimit", aircraft.AftCgLimit);
			Write(writer, "FuelArm", aircraft.FuelLoadingPoints[0].Arm);
			Write(writer, "FuelCapacity", aircraft.FuelLoadingPoints[0].Capacity);
			writer.WriteEndElement();
		}

		/// <summary>Reads the figures from the element the reader is on; missing ones keep their values.</summary>
		public static void DeserializeAircraft(Aircraft aircraft, XmlReader reader)
		{
			aircraft.Name = reader.GetAttribute("Name") ?? aircraft.Name;
			AirspeedType airspeedType = aircraft.CruiseProfile.AirspeedType;
			string type = reader.GetAttribute("AirspeedType");
			if (type != null)
				airspeedType = (AirspeedType)Enum.Parse(typeof(AirspeedType), type);
			aircraft.CruiseProfile = new CruiseProfile(airspeedType,
				Read(reader, "CruiseSpeed", aircraft.CruiseProfile.Airspeed), Read(reader, "FuelFlow", aircraft.CruiseProfile.FuelFlow));
			aircraft.ClimbProfile = new ClimbProfile(Read(reader, "ClimbRate", aircraft.ClimbProfile.SeaLevelFpm),
				Read(reader, "Ceiling", aircraft.ClimbProfile.Ceiling), Read(reader, "ClimbSpeed", aircraft.ClimbProfile.Airspeed));
			aircraft.DescentProfile = new DescentProfile(Read(reader, "DescentRate", aircraft.DescentProfile.Fpm),
				Read(reader, "DescentSpeed", aircraft.DescentProfile.Airspeed));
			aircraft.GlideAirspeed = Read(reader, "GlideAirspeed", aircraft.GlideAirspeed);
			aircraft.GlideRatio = Read(reader, "GlideRatio", aircraft.GlideRatio);
			aircraft.TaxiFuel = Read(reader, "TaxiFuel", aircraft.TaxiFuel);
			aircraft.ReserveMinutes = Read(reader, "ReserveMinutes", aircraft.ReserveMinutes);
			aircraft.EmptyWeight = Read(reader, "EmptyWeight", aircraft.EmptyWeight);
			aircraft.EmptyArm = Read(reader, "EmptyArm", aircraft.EmptyArm);
			aircraft.CrewWeight = Read(reader, "CrewWeight", aircraft.CrewWeight);
			aircraft.CrewArm = Read(reader, "CrewArm", aircraft.CrewArm);
			aircraft.FuelDensity = Read(reader, "FuelDensity", aircraft.FuelDensity);
			aircraft.MaximumTakeoffWeight = Read(reader, "MaximumTakeoffWeight", aircraft.MaximumTakeoffWeight);
			aircraft.ForwardCgLimit = Read(reader, "ForwardCgLimit", aircraft.ForwardCgLimit);
			aircraft.AftCgLimit = Read(reader, "AftCgLimit", aircraft.AftCgLimit);
			FuelLoadingPoint tank = aircraft.FuelLoadingPoints[0];
			aircraft.FuelLoadingPoints = new FuelLoadingPoint[] { new FuelLoadingPoint(tank.Name,
				Read(reader, "FuelArm", tank.Arm), Read(reader, "FuelCapacity", tank.Capacity)) };
		}

		static void Write(XmlWriter writer, string name, double value)
		{
			writer.WriteAttributeString(name, value.ToString("R", CultureInfo.InvariantCulture));
		}

		static double Read(XmlReader reader, string name, double fallback)
		{
			string text = reader.GetAttribute(name);
			return text == null ? fallback : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}

namespace Garvelix
{
	/// <summary>An aircraft type's performance, fuel and loading figures.</summary>
	public class Aircraft
	{
		/// <summary>
		/// A typical light single (100 kt TAS at 6 US gal/h, 700 ft/min climb at 75 kt, 500 ft/min
		/// descent at 100 kt, best glide 65 kt at 1:9), used when no aircraft is chosen.
		/// </summary>
		public static readonly Aircraft Default = new Aircraft("Default");

		public Aircraft(string name)
		{
			Name = name;
			CruiseProfile = new CruiseProfile(AirspeedType.TrueAirspeed, 100, 6);
			ClimbProfile = new ClimbProfile(700, 14000, 75);
			DescentProfile = new DescentProfile(500, 100);
			GlideAirspeed = 65;
			GlideRatio = 9;
			TaxiFuel = 1;
			ReserveMinutes = 45;
			EmptyWeight = 1400; EmptyArm = 39; CrewWeight = 340; CrewArm = 37;
			FuelDensity = 6; MaximumTakeoffWeight = 2300; ForwardCgLimit = 35; AftCgLimit = 47.3;
			FuelLoadingPoints = new FuelLoadingPoint[] { new FuelLoadingPoint("Fuel", 48, 40) };
		}

		internal string Name { get; set; }

		public CruiseProfile CruiseProfile { get; internal set; }
		public ClimbProfile ClimbProfile { get; internal set; }
		public DescentProfile DescentProfile { get; internal set; }

		/// <summary>Best glide speed, knots (indicated).</summary>
		public double GlideAirspeed { get; internal set; }
		/// <summary>Distance gained per height lost.</summary>
		public double GlideRatio { get; internal set; }

		internal double TaxiFuel { get; set; }
		internal double ReserveMinutes { get; set; }
		internal double EmptyWeight { get; set; }
		internal double EmptyArm { get; set; }
		internal double CrewWeight { get; set; }
		internal double CrewArm { get; set; }
		internal double FuelDensity { get; set; }
		internal double MaximumTakeoffWeight { get; set; }
		internal double ForwardCgLimit { get; set; }
		internal double AftCgLimit { get; set; }
		internal IList<FuelLoadingPoint> FuelLoadingPoints { get; set; }

		/// <summary>The fuel units: US gallons.</summary>
		public string GetFuelUnits()
		{
			return "USG";
		}

		/// <summary>A fuel quantity to one decimal, with the units if asked.</summary>
		public string FormatFuel(double fuel, bool showUnits)
		{
			string text = fuel.ToString("0.0", CultureInfo.CurrentCulture);
			return showUnits ? text + " " + GetFuelUnits() : text;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
