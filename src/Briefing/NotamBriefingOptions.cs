/*
 * Buffered user settings for how near a NOTAM must be to count: horizontally in nautical miles,
 * and vertically in hundreds of feet.
 */
using System;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
	public class NotamBriefingOptions : BufferedOptions
	{
		private double horizontalProximity = 5; // in nm
		private int verticalProximity = 10; // in hundreds of feet

		public NotamBriefingOptions()
		{
		}

		public double HorizontalProximity
		{
			get { return this.horizontalProximity; }
			set
			{
				// Clamped to 1–15, so setting 20 stores 15; a notification is raised only when the
				// stored value changes.
				value = Math.Max (value, 1.0);
				value = Math.Min (value, 15.0);
				if (value != this.horizontalProximity)
				{
					this.horizontalProximity = value;
					NotifyPropertyChanged ();
				}
			}
		}

		public int VerticalProximity
		{
			get { return this.verticalProximity; }
			set
			{
				// Clamped to 5–50 (500 to 5000 ft).
				value = Math.Max (value, 5);
				value = Math.Min (value, 50);

				if (value != this.verticalProximity)
				{
					this.verticalProximity = value;
					NotifyPropertyChanged ();
				}
			}
		}
	}
}
