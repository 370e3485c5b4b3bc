using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Holds information about the navigation information that is provided by the vertical navigation service
    /// </summary>
    class VerticalNavigationState
    {
        private FlightPhase phase;
        private VerticalPosition level;
        private bool finalDescent;

        /// <summary>
        /// Creates a vertical navigation state object with the specified phase, target level and final descent flag.
        /// </summary>
        public VerticalNavigationState(FlightPhase phase, VerticalPosition level, bool finalDescent)
        {
            // The object is immutable once made. The service compares phase and level to decide
            // whether to publish a new one.
            this.phase = phase;
            this.level = level;
            this.finalDescent = finalDescent;
        }

        /// <summary>
        /// The phase of flight.
        /// </summary>
        public FlightPhase Phase
        {
            get
            {
                return phase;
            }
        }

        /// <summary>
        /// The vertical position level which is the target of the climb, descent or level phases.
        /// </summary>
        public VerticalPosition Level
        {
            get
            {
                return level;
            }
        }

        /// <summary>
        /// True if the descent is the final descent to the end of the route.
        /// </summary>
        public bool FinalDescent
        {
            get
            {
                return finalDescent;
            }
        }
    }
}
