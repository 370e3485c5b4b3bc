/*
 * Carries one highlight request from the highlighting service to its subscribers: the object to
 * highlight, optionally the geometries to outline, a zoom scale and a flag for zooming and
 * scrolling the map. Only the two zoom settings can change after construction.
 */
namespace Garvelix.PelroZo.Mapping
{
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;
    using System;
    using System.Collections.Generic;

    internal class HighlightRequestedEventArgs : EventArgs
    {
        private object highlightObject;
        private IEnumerable<Geometry> highlightGeometries;
        /// <summary>
        /// NaN marks "no zoom scale given" until a caller assigns ZoomScale.
        /// </summary>
        private double zoomScale = double.NaN;
        private bool zoomAndScrollMap = true;

        /// <summary>
        /// HighlightGeometries stays null with this constructor, and the overlay ignores requests
        /// whose geometries are null.
        /// </summary>
        public HighlightRequestedEventArgs(object highlightObject)
        {
            this.highlightObject = highlightObject;
        }

        public HighlightRequestedEventArgs(object highlightObject, Geometry highlightGeometry)
        {
            this.highlightObject = highlightObject;
            // A single geometry is wrapped in a one-element list so consumers can always enumerate
            // it; a null geometry gives a list holding null, not a null sequence.
            this.highlightGeometries = new List<Geometry>(new Geometry[] { highlightGeometry });
        }

        public HighlightRequestedEventArgs(object highlightObject, IEnumerable<Geometry> highlightGeometries)
        {
            this.highlightObject = highlightObject;
            this.highlightGeometries = highlightGeometries;
        }

        public object HighlightObject
        {
            get { return highlightObject; }
        }

        public IEnumerable<Geometry> HighlightGeometries
        {
            get { return highlightGeometries; }
        }

        public double ZoomScale
        {
            get { return this.zoomScale; }
            set { this.zoomScale = value; }
        }

        public bool ZoomAndScrollMap
        {
            get { return this.zoomAndScrollMap; }
            set { this.zoomAndScrollMap = value; }
        }
    }
}
