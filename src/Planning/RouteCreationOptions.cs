using System;

using Garvelix.PelroZo.Briefing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
    // Used by the new route workflow to persist options such as the last-created route type and coords
    public class RouteCreationOptions
    {
        /// <summary>
        /// Unknown until a route has been created, so there is no remembered departure point at
        /// first.
        /// </summary>
        EarthPosition lastFromPosition = EarthPosition.Unknown;
        /// <summary>
        /// Land-away is the default route type, with 25 as the default local radius.
        /// </summary>
        bool lastLandAway = true;
        double lastLocalFlightRadius = 25;

        public RouteCreationOptions() { }

        /// <summary>
        /// The position of the departure point of the most recently created route
        /// </summary>
        public EarthPosition LastFromPosition
        {
            get { return lastFromPosition; }
            set { lastFromPosition = value; }
        }

        /// <summary>
        /// Type of the most recently created route
        /// </summary>
        public bool LastLandAway
        {
            get { return lastLandAway; }
            set { lastLandAway = value; }
        }

        /// <summary>
        /// Radius that the most recently created route operates in
        /// </summary>
        public double LastLocalFlightRadius
        {
            get { return lastLocalFlightRadius; }
            set { lastLocalFlightRadius = value; }
        }
    }

}
