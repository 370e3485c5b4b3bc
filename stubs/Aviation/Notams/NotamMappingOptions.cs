// Stand-in for the NOTAM mapping options of the outside Garvelix.Aviation library, written from its
// callers in src/ (ApplicationEnvironment, PlanningServices, NavigationServices, the renderers):
// the time window a NOTAM must overlap to be shown, and the largest radius that is filled.
using System;

namespace Garvelix
{
    /// <summary>
    /// The NOTAM filter: NOTAMs valid at any time from MinDate to MaxDate (UTC) pass. Changes
    /// raise OptionsChanged (held back between BeginChanges and EndChanges).
    /// </summary>
    public partial class NotamMappingOptions : BufferedOptions
    {
        DateTime minDate;
        DateTime maxDate;
        bool datesSetManually;
        int maximumRadius = 50;

        /// <summary>The window starts as the next 24 hours.</summary>
        public NotamMappingOptions()
        {
            this.minDate = DateTime.UtcNow;
            this.maxDate = this.minDate.AddHours(24);
        }

        public DateTime MinDate { get { return minDate; } }
        public DateTime MaxDate { get { return maxDate; } }

        /// <summary>True when the user chose the window.</summary>
        public bool DatesSetManually { get { return datesSetManually; } }

        /// <summary>NOTAMs with a larger radius (nautical miles) are drawn unfilled and left out of profile views.</summary>
        public int MaximumRadius
        {
            get { return maximumRadius; }
            set
            {
                if (value != maximumRadius)
                {
                    maximumRadius = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>The window from now to hours ahead.</summary>
        public void SetGeneralDates(int hours, bool manual)
        {
            DateTime now = DateTime.UtcNow;
            SetSpecificDates(now, now.AddHours(hours), manual);
        }

        /// <summary>The window from start to end; end before start is swapped round.</summary>
        public void SetSpecificDates(DateTime start, DateTime end, bool manual)
        {
            if (end < start)
            {
                DateTime t = start;
                start = end;
                end = t;
            }
            if (start != minDate || end != maxDate || manual != datesSetManually)
            {
                minDate = start;
                maxDate = end;
                datesSetManually = manual;
                NotifyPropertyChanged();
            }
        }

        /// <summary>A plan with no takeoff time: the next 24 hours.</summary>
        public void SetUnspecifiedPlanningDates()
        {
            SetGeneralDates(24, false);
        }
    }
}
