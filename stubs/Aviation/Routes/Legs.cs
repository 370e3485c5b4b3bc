// Stand-in for the route legs of the outside Garvelix.Aviation library, written from the callers
// in src/: turningpoints, rhumb line legs (distance in nm and true track from RhumbLine in
// stubs/Mapping), leg levels, MSA and the course line a leg is flown on.
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>The kind of line a course is flown along, or the reference of its directions.</summary>
	public enum CourseType
	{
		RhumbLine,
		GreatCircle,
		True,
		Magnetic,
	}

	/// <summary>A point of a journey: its start, or the finish of one of its legs.</summary>
	public class Turningpoint
	{
		EarthPosition position;

		public Turningpoint(EarthPosition position)
		{
			this.position = position;
		}

		public EarthPosition Position
		{
			get { return position; }
			set
			{
				if (value != position)
				{
					position = value;
					if (Journey != null)
						Journey.OnChanged();
				}
			}
		}

		/// <summary>The journey holding this point, or null.</summary>
		public Journey Journey { get; internal set; }

		/// <summary>The leg (main or alternate) that finishes here; null for the journey start.</summary>
		public RhumbLineLeg RouteFinishingAt
		{
			get
			{
				if (Journey == null)
					return null;
				foreach (RhumbLineLeg leg in Journey.AllLegs)
					if (leg.Finish == this)
						return leg;
				return null;
			}
		}

		/// <summary>The leg (main or alternate) that starts here; null for the last point.</summary>
		public RhumbLineLeg RouteStartingFrom
		{
			get
			{
				if (Journey == null)
					return null;
				foreach (RhumbLineLeg leg in Journey.Legs)
					if (leg.Start == this)
						return leg;
				if (Journey.HasAlternate && Journey.Alternate.Start == this)
					return Journey.Alternate;
				return null;
			}
		}

		public override string ToString()
		{
			return position.ToString();
		}
	}

	/// <summary>
	/// A leg of a journey flown on a rhumb line (constant true track) to its finish. The start is
	/// the finish of the leg before it (the journey start for the first leg; the last main point
	/// for the alternate).
	/// </summary>
	public class RhumbLineLeg
	{
		Turningpoint finish;
		VerticalPosition level = VerticalPosition.Invalid;
		Velocity overrideWind = Velocity.Invalid;
		TimeSpan extraTimeAtStart;
		float msa = float.NaN;

		public RhumbLineLeg(Turningpoint finish)
		{
			this.finish = finish;
		}

		/// <summary>A leg to finish at the given level.</summary>
		public RhumbLineLeg(Turningpoint finish, VerticalPosition level)
			: this(finish)
		{
			this.level = level;
		}

		/// <summary>A leg to finish taking the level, wind and extra time of the template leg.</summary>
		public RhumbLineLeg(Turningpoint finish, RhumbLineLeg template)
			: this(finish)
		{
			if (template != null)
			{
				this.level = template.level;
				this.overrideWind = template.overrideWind;
				this.extraTimeAtStart = template.extraTimeAtStart;
			}
		}

		/// <summary>The journey holding this leg, or null.</summary>
		public Journey Journey { get; internal set; }

		public Turningpoint Start
		{
			get
			{
				if (Journey == null)
					return null;
				if (IsAlternate)
					return Journey.LastLeg != null ? Journey.LastLeg.Finish : Journey.Start;
				int index = Journey.Legs.IndexOf(this);
				return index <= 0 ? Journey.Start : Journey.Legs[index - 1].Finish;
			}
		}

		public Turningpoint Finish
		{
			get { return finish; }
			set
			{
				if (value != finish)
				{
					finish = value;
					if (Journey != null)
					{
						finish.Journey = Journey;
						Journey.OnChanged();
					}
				}
			}
		}

		/// <summary>True for the journey's alternate leg.</summary>
		public bool IsAlternate
		{
			get { return Journey != null && Journey.Alternate == this; }
		}

		public CourseType CourseType
		{
			get { return CourseType.RhumbLine; }
		}

		/// <summary>Rhumb line length in nautical miles.</summary>
		public double Distance
		{
			get { return RhumbLine.CalculateDistance(Start.Position, Finish.Position); }
		}

		/// <summary>Constant true track in degrees.</summary>
		public double Track
		{
			get { return RhumbLine.CalculateHeading(Start.Position, Finish.Position); }
		}

		/// <summary>The leg's own level; Invalid when the journey level applies.</summary>
		public VerticalPosition Level
		{
			get { return level; }
			set
			{
				if (value != level)
				{
					level = value;
					if (Journey != null)
						Journey.OnChanged();
				}
			}
		}

		/// <summary>The level the leg is flown at: its own, or else the journey's.</summary>
		public VerticalPosition EffectiveLevel
		{
			get
			{
				if (level.Type != VerticalPositionType.Invalid)
					return level;
				return Journey != null ? Journey.Level : VerticalPosition.SeaLevel;
			}
		}

		/// <summary>Sets the leg's own level.</summary>
		public void SetNewLevel(VerticalPosition newLevel)
		{
			Level = newLevel;
		}

		/// <summary>The cruise performance the leg is flown with (the aircraft's).</summary>
		public CruiseProfile EffectiveCruiseProfile
		{
			get { return Journey != null ? Journey.CruiseProfile : Aircraft.Default.CruiseProfile; }
		}

		/// <summary>The wind to use on this leg instead of the forecast; Invalid for none.</summary>
		public Velocity OverrideWind
		{
			get { return overrideWind; }
			set
			{
				if (value != overrideWind)
				{
					overrideWind = value;
					if (Journey != null)
						Journey.OnChanged();
				}
			}
		}

		/// <summary>Time spent at the start of the leg (e.g. a touch and go) before flying it.</summary>
		public TimeSpan ExtraTimeAtStart
		{
			get { return extraTimeAtStart; }
			set
			{
				if (value != extraTimeAtStart)
				{
					extraTimeAtStart = value;
					if (Journey != null)
						Journey.OnChanged();
				}
			}
		}

		/// <summary>Minimum safe altitude (feet) along the leg; NaN until calculated.</summary>
		public float Msa
		{
			get { return msa; }
			set { msa = value; }
		}

		/// <summary>The line from start to finish the leg is flown on.</summary>
		public CourseBase CreateCourse()
		{
			return new RhumbLine(Start.Position, Finish.Position);
		}

		public override string ToString()
		{
			return (Start != null ? Start.ToString() : "?") + " - " + (Finish != null ? Finish.ToString() : "?");
		}
	}
}
