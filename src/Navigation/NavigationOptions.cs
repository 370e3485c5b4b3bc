/*
 * Holds navigation warning and alert settings on top of BufferedOptions. Numeric setters clamp
 * their input into fixed ranges, and only the two alert flags call NotifyPropertyChanged, and then
 * only on a real change.
 */
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Navigation
{
	public class NavigationOptions : BufferedOptions
	{
		public NavigationOptions()
		{
			// WarnAboutAtz, WarnAboutMatz, WarnAboutClassEAndF and
			// SuppressAirspaceWarningsWhenOnCourse are not set here and keep the bool default of
			// false.
			this.WarnAboutDangerProhibitedRestricted = true;
			this.WarnAboutClassA = true;
			this.WarnAboutClassBToD = true;
			this.WarnAboutSporting = true;
			this.WarnAboutTmz = false;
			this.WarnAboutRmz = false;
			this.WarnAboutTerrain = false;
			this.WarnAboutObstructions = true;
			this.WarnAboutFlyingOffCourse = true;
			this.DirectToIncludeNoRunways = false;
		}

		private double offCourseThreshold = 3;
		private double airspaceWarningMinutes = 3;
		private double obstructionWarningMinutes = 3;
		private int minimumDirectToRunwayLength = 600;
		private bool alertForTurning = true;
		private bool alertForClimbDescent = true;
		public bool AlertForTurning
		{
			get
			{
				return this.alertForTurning;
			}
			set
			{
				if (value != this.alertForTurning)
				{
					this.alertForTurning = value;
					this.NotifyPropertyChanged();
				}
			}
		}
		public bool AlertForClimbDescent
		{
			get
			{
				return this.alertForClimbDescent;
			}
			set
			{
				if (value != this.alertForClimbDescent)
				{
					this.alertForClimbDescent = value;
					this.NotifyPropertyChanged();
				}
			}
		}
		public int MinimumDirectToRunwayLength
		{
			get
			{
				return this.minimumDirectToRunwayLength;
			}
			set
			{
				// Clamped to 0 to 1000, so 1500 is stored as 1000; unlike the alert flags, this
				// raises no change notification.
				value = Math.Max(value, 0);
				value = Math.Min(value, 1000);
				if (value != this.minimumDirectToRunwayLength)
				{
					this.minimumDirectToRunwayLength = value;
				}
			}
		}
		
		public bool DirectToIncludeNoRunways { get; set; }
		public bool WarnAboutDangerProhibitedRestricted { get; set; }
		public bool WarnAboutAtz { get; set; }
		public bool WarnAboutMatz { get; set; }
		public bool WarnAboutTmz { get; set; }
		public bool WarnAboutRmz { get; set; }
		public bool WarnAboutSporting { get; set; }
		public bool WarnAboutClassA { get; set; }
		public bool WarnAboutClassBToD { get; set; }
		public bool WarnAboutClassEAndF { get; set; }
		public bool SuppressAirspaceWarningsWhenOnCourse { get; set; }
		public bool WarnAboutTerrain { get; set; }
		public bool WarnAboutObstructions { get; set; }
		public bool WarnAboutFlyingOffCourse { get; set; }
		public double AirspaceWarningMinutes
		{
			get
			{
				return this.airspaceWarningMinutes;
			}
			set
			{
				// Clamped to 1 to 10, so 0.5 becomes 1 and 12 becomes 10; the value is stored even
				// when unchanged, with no notification.
				value = Math.Max(value, 1);
				value = Math.Min(value, 10);
				this.airspaceWarningMinutes = value;
			}
		}
		public double ObstructionWarningMinutes
		{
			get
			{
				return this.obstructionWarningMinutes;
			}
			set
			{
				// Uses the same 1 to 10 clamp as the airspace warning time.
				value = Math.Max(value, 1);
				value = Math.Min(value, 10);
				this.obstructionWarningMinutes = value;
			}
		}
		public double OffCourseThreshold
		{
			get
			{
				return this.offCourseThreshold;
			}
			set
			{
				// Clamped to 1 to 5, which keeps OnCourseThreshold between 0.5 and 2.5.
				value = Math.Max(value, 1);
				value = Math.Min(value, 5);
				this.offCourseThreshold = value;
			}
		}
		public double OnCourseThreshold
		{
			get
			{
				// Derived rather than stored: the default of 3 gives 1.5, and any change to
				// OffCourseThreshold moves it too.
				return this.offCourseThreshold / 2;
			}
		}
	}
}
