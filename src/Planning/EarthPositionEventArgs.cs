/*
 * Event arguments carrying one EarthPosition, set in the constructor and exposed read-only through
 * Position.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
    class EarthPositionEventArgs : EventArgs
    {
        EarthPosition position;

        public EarthPositionEventArgs(EarthPosition position)
        {
            this.position = position;
        }

        public EarthPosition Position { get { return position; } }
    }
}
