/*
 * Declares the inputs for narrow-route and area NOTAM briefings, an ordering for NOTAMs, and an
 * event payload carrying one NOTAM. NotamComparer resolves the journey's departure, destination
 * and alternate to ICAO identifiers once, at construction. It then sorts NOTAMs first by a numeric
 * group key and then by their E item text. GetNarrowRouteGroupHeadingText turns the same key into
 * a heading, so NOTAMs that sort together share one heading.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamNarrowRouteBriefParameters
	{
        public DataManager DataManager;
		public NotamDownloadManager NotamDownloadManager;
		public IList<IcaoEntity> PenetratedFirs;
		public IPenetrationDataSupply PenetrationDataSupply;
		public Journey Journey;
		public IList<Notam> EnrouteAndWarningNotams;
		public double RouteWidth;
		public int RouteHeightHundredsOfFeet;
	}

	internal class NotamAreaBriefParameters
	{
        public DataManager DataManager;
		public NotamDownloadManager NotamDownloadManager;
		public Journey Journey;
		public EarthPosition CentrePosition;
		public double Radius;
	}

	internal class NotamComparer : IComparer<Notam>
	{
		private Journey journey;
		private AerodromeManager aerodromeManager;
		private string startIdentifier;
		private string finishIdentifier;
		private string alternateIdentifier;

		public NotamComparer (Journey journey, AerodromeManager aerodromeManager)
		{
			this.journey = journey;
			this.aerodromeManager = aerodromeManager;

			// Without legs the three identifiers stay null.
			if (journey.Legs.Count != 0)
			{
				startIdentifier = AirfieldFuzzyLookup (journey.Start.Position);
				finishIdentifier = AirfieldFuzzyLookup (journey.FinishPosition);
				if (journey.Alternate != null)
					alternateIdentifier = AirfieldFuzzyLookup (journey.Alternate.Finish.Position);
			}
		}

		private string AirfieldFuzzyLookup(EarthPosition position)
		{
			// Takes the nearest aerodrome within the 2.0 limit passed to FindNearest; no
			// aerodrome, or one without an ICAO entity, gives null and leaves that role unmatched.
			Aerodrome aerodrome = aerodromeManager.FindNearest(position, 2.0);
			if (aerodrome != null && aerodrome.IcaoEntity != null)
				return aerodrome.IcaoEntity.Identifier;
			return null;
		}

		public int Compare (Notam x, Notam y)
		{
			// Lower keys sort first: takeoff 0, warnings 3, enroute 4, landing 6, alternate 8,
			// other aerodromes 10, the rest 99; equal keys fall back to ItemE.
			int categoryCompare = GetPrimaryCategory (x).CompareTo (GetPrimaryCategory (y));
			if (categoryCompare != 0) return categoryCompare;

			return x.ItemE.CompareTo (y.ItemE);
		}

		/// <summary>
		/// Only NOTAMs naming exactly one aerodrome can match a journey airfield, checked as start,
		/// then finish, then alternate, so a round trip from one airfield files its NOTAMs under
		/// takeoff.
		/// </summary>
		public int GetPrimaryCategory (Notam notam)
		{
			if (notam.IsAerodrome && notam.ItemA.Count == 1)
			{
				if (notam.ItemA [0].Identifier == this.startIdentifier) return 0;
				if (notam.ItemA [0].Identifier == this.finishIdentifier) return 6;
				if (notam.ItemA [0].Identifier == this.alternateIdentifier) return 8;
			}
			if (notam.Scope2 == NotamScope2.Warning || notam.Scope2 == NotamScope2.Obstacle) return 3;
			if (notam.Scope2 == NotamScope2.RouteWarning || notam.Scope2 == NotamScope2.RouteWarning2) return 4;
			if (notam.IsAerodrome) return 10;
			return 99;
		}

		/// <summary>
		/// Expects the key GetPrimaryCategory gave for this NOTAM: keys 0, 6 and 8 read ItemA[0],
		/// and that method returns them only when ItemA has exactly one entry. Any other key, such
		/// as 99, gives "Others".
		/// </summary>
		public string GetNarrowRouteGroupHeadingText (Notam notam, int sortKey)
		{
			switch (sortKey)
			{
				case 0: return "Takeoff: " + GetAirfieldNameFromIdentifier (this.aerodromeManager, notam.ItemA [0]);
				case 6: return "Landing: " + GetAirfieldNameFromIdentifier (this.aerodromeManager, notam.ItemA [0]);
				case 8: return "Alternate: " + GetAirfieldNameFromIdentifier (this.aerodromeManager, notam.ItemA [0]);
				case 10: return "Misc Aerodromes";
				case 3: return "Warnings";
				case 4: return "Enroute";
				default: return "Others";
			}
		}

		/// <summary>
		/// Falls back to the raw identifier text when no aerodrome matches.
		/// </summary>
		private static string GetAirfieldNameFromIdentifier (AerodromeManager aerodromeManager, IcaoEntity identifier)
		{
			Aerodrome aerodrome = aerodromeManager.FindByIcao (identifier);
			if (aerodrome != null) return aerodrome.Name;
			return identifier.Identifier;
		}

	}

	internal class NotamEventArgs : EventArgs
	{
		private Notam notam;

		public NotamEventArgs (Notam notam)
		{
			this.notam = notam;
		}

		public Notam Notam
		{
			get { return notam; }
		}
	}
}
