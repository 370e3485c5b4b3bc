using System;

namespace Garvelix
{
    public partial class NotamMappingOptions
    {
        /// <summary>
        /// The user may choose the window unless the journey has legs and a takeoff time from today
        /// on, whose planned times then set it.
        /// </summary>
        public static bool ShouldAllowManualDates(Journey journey)
        {
            return journey == null || journey.Legs.Count == 0 || journey.TakeoffTime == DateTime.MinValue
                || journey.TakeoffTime < DateTime.UtcNow.Date;
        }
    }
}
