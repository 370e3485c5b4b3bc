using System;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A NOTAM widened for the route hit test: its circle grows by the horizontal proximity and its
	/// limits by the vertical proximity, so a route passing near the NOTAM counts as passing
	/// through it. The NOTAM itself is kept as OriginalNotam.
	/// </summary>
	internal class HitTestNotam : AirspaceEntity
	{
		private Notam originalNotam;

		/// <param name="horizontalProximity">nautical miles added to the radius</param>
		/// <param name="verticalProximity">hundreds of feet added above and below the limits</param>
		public HitTestNotam(Notam notam, double horizontalProximity, int verticalProximity)
			: base(notam.Identifier, notam.Name, notam.Type, notam.SubType, notam.Classification, notam.Active,
				CreateGeometry(notam, horizontalProximity), CreateVerticalGeometry(notam.VerticalGeometry, verticalProximity),
				notam.RadioStations, notam.Notes)
		{
			this.originalNotam = notam;
		}

		public Notam OriginalNotam
		{
			get { return originalNotam; }
		}

		private static Geometry CreateGeometry(Notam notam, double horizontalProximity)
		{
			// A NOTAM with no position has nothing to widen; it keeps its own geometry.
			if (!EarthPosition.IsValid(notam.Position))
				return notam.Geometry;
			return new CircleGeometry(notam.Position, notam.Radius + horizontalProximity);
		}

		private static VerticalGeometry CreateVerticalGeometry(VerticalGeometry limits, int verticalProximity)
		{
			return new VerticalGeometry(Lower(limits.Bottom, verticalProximity), Raise(limits.Top, verticalProximity));
		}

		private static VerticalPosition Lower(VerticalPosition level, int hundredsOfFeet)
		{
			switch (level.Type)
			{
				case VerticalPositionType.FlightLevel:
					// Lowered to the surface, never below it.
					if (level.Value - hundredsOfFeet <= 0)
						return VerticalPosition.Surface;
					return VerticalPosition.FlightLevel(level.Value - hundredsOfFeet);
				case VerticalPositionType.Altitude:
					return VerticalPosition.Altitude(Math.Max(0, level.Value - hundredsOfFeet * 100));
				default:
					return level;
			}
		}

		private static VerticalPosition Raise(VerticalPosition level, int hundredsOfFeet)
		{
			switch (level.Type)
			{
				case VerticalPositionType.FlightLevel:
					return VerticalPosition.FlightLevel(level.Value + hundredsOfFeet);
				case VerticalPositionType.Altitude:
					return VerticalPosition.Altitude(level.Value + hundredsOfFeet * 100);
				case VerticalPositionType.Reference:
				case VerticalPositionType.ReferenceToGround:
					return new VerticalPosition(level.Type, level.Value + hundredsOfFeet * 100);
				default:
					return level;
			}
		}
	}
}
