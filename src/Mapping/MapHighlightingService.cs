/*
 * Links code that wants something highlighted on the map with the overlays that draw it. Each
 * RequestHighlight overload builds or takes a HighlightRequestedEventArgs and raises
 * HighlightRequested synchronously to the current subscribers.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System.Collections.Generic;
    using System;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.Aviation.Managers;
    using Garvelix.Aviation;

    internal class MapHighlightingService
    {
        public event EventHandler<HighlightRequestedEventArgs> HighlightRequested;

        public MapHighlightingService() { }

        public void RequestHighlight(object o)
        {
            this.OnHighlightRequested(new HighlightRequestedEventArgs(o));
        }

        public void RequestHighlight(object o, Geometry geometry)
        {
            this.OnHighlightRequested(new HighlightRequestedEventArgs(o, geometry));
        }

        public void RequestHighlight(object o, IEnumerable<Geometry> geometries)
        {
            this.OnHighlightRequested(new HighlightRequestedEventArgs(o, geometries));
        }

        /// <summary>
        /// Callers can set ZoomScale or ZoomAndScrollMap before raising; the other overloads leave
        /// both at their defaults.
        /// </summary>
        public void RequestHighlight(HighlightRequestedEventArgs e)
        {
            this.OnHighlightRequested(e);
        }

        protected virtual void OnHighlightRequested(HighlightRequestedEventArgs e)
        {
            // A request made while nothing is subscribed is dropped without error.
            if (this.HighlightRequested != null)
            {
                this.HighlightRequested(this, e);
            }
        }
    }
}
