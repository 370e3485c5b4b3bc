// Stand-in for the geometry types of Garvelix.Mapping (outside library): the shapes entities
// occupy on the earth, as positions in degrees.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix
{
    /// <summary>The shape of something on the earth.</summary>
    public abstract class Geometry
    {
        /// <summary>The positions that make up the shape.</summary>
        public abstract EarthPosition[] GetPoints();

        /// <summary>The bounding region of the shape.</summary>
        public virtual EarthClippingRegion ClippingRegion
        {
            get { return RegionOf(this.GetPoints()); }
        }

        /// <summary>One position standing for the shape: its first point.</summary>
        public virtual EarthPosition GetPosition()
        {
            EarthPosition[] points = this.GetPoints();
            return points != null && points.Length > 0 ? points[0] : EarthPosition.Unknown;
        }

        internal static EarthClippingRegion RegionOf(EarthPosition[] points)
        {
            if (points == null || points.Length == 0) return null;
            EarthClippingRegion region = new EarthClippingRegion(points[0]);
            for (int i = 1; i < points.Length; i++) region.AddRangePoint(points[i]);
            return region;
        }
    }
}

namespace Garvelix.Mapping
{
    /// <summary>Where a label for an area should go.</summary>
    public enum GeometryLabelHint
    {
        None,
    }

    /// <summary>A single position.</summary>
    public class PositionGeometry : Geometry
    {
        public PositionGeometry(EarthPosition position) { this.Position = position; }

        public EarthPosition Position { get; private set; }

        public override EarthPosition[] GetPoints() { return new EarthPosition[] { this.Position }; }

        public override EarthPosition GetPosition() { return this.Position; }
    }

    /// <summary>A shape made of a list of positions.</summary>
    public abstract class TwoDimensionalGeometry : Geometry
    {
        private EarthClippingRegion clippingRegion;

        protected TwoDimensionalGeometry(EarthPosition[] points, EarthClippingRegion clippingRegion)
        {
            this.Points = points;
            this.clippingRegion = clippingRegion;
        }

        public EarthPosition[] Points { get; protected set; }

        public override EarthPosition[] GetPoints() { return this.Points; }

        public override EarthClippingRegion ClippingRegion
        {
            get
            {
                if (this.clippingRegion == null) this.clippingRegion = RegionOf(this.GetPoints());
                return this.clippingRegion;
            }
        }
    }

    /// <summary>An open line through the points.</summary>
    public class PolylineGeometry : TwoDimensionalGeometry
    {
        public PolylineGeometry(EarthPosition[] points) : base(points, null) { }
    }

    /// <summary>A closed area with the points as its border.</summary>
    public class PolygonGeometry : TwoDimensionalGeometry
    {
        public PolygonGeometry(EarthPosition[] points) : this(points, null, GeometryLabelHint.None) { }

        public PolygonGeometry(EarthPosition[] points, EarthClippingRegion clippingRegion, GeometryLabelHint labelHint)
            : base(points, clippingRegion)
        {
            this.LabelHint = labelHint;
        }

        public GeometryLabelHint LabelHint { get; private set; }
    }

    /// <summary>
    /// An area of several rings in one point list (an outer border and holes); StartIndices gives
    /// where each ring starts.
    /// </summary>
    public class HolyPolygonGeometry : PolygonGeometry
    {
        public HolyPolygonGeometry(EarthPosition[] points, EarthPosition centre, int[] startIndices)
            : base(points)
        {
            this.Centre = centre;
            this.StartIndices = startIndices;
        }

        /// <summary>The position the area is labelled at.</summary>
        public EarthPosition Centre { get; private set; }

        public int[] StartIndices { get; private set; }

        public override EarthPosition GetPosition() { return this.Centre; }
    }

    /// <summary>A circle of Radius nautical miles about Centre.</summary>
    public class CircleGeometry : TwoDimensionalGeometry
    {
        /// <summary>Points on the border, one every this many degrees.</summary>
        const int StepDegrees = 5;

        public CircleGeometry(EarthPosition centre, double radius) : base(null, null)
        {
            this.Centre = centre;
            this.Radius = radius;
            EarthPosition[] points = new EarthPosition[360 / StepDegrees];
            for (int i = 0; i < points.Length; i++)
                points[i] = GreatCircle.CalculatePosition(centre, i * StepDegrees, radius);
            this.Points = points;
        }

        public EarthPosition Centre { get; private set; }

        public double Radius { get; private set; }

        public override EarthPosition GetPosition() { return this.Centre; }
    }

    /// <summary>Separate points, each shown as a marker of MarkerRadius nautical miles.</summary>
    public class MultiPointGeometry : TwoDimensionalGeometry
    {
        public MultiPointGeometry(EarthPosition[] points, double markerRadius) : base(points, null)
        {
            this.MarkerRadius = markerRadius;
        }

        public double MarkerRadius { get; private set; }

        public override EarthClippingRegion ClippingRegion
        {
            get
            {
                EarthClippingRegion region = RegionOf(this.Points);
                if (region != null) region.Inflate(this.MarkerRadius);
                return region;
            }
        }
    }

    /// <summary>One step of a ComplexGeometry border: a straight line to Point.</summary>
    public class ComplexGeometryStep
    {
        public ComplexGeometryStep(EarthPosition point) { this.Point = point; }

        public EarthPosition Point { get; private set; }

        internal virtual void AddPoints(List<EarthPosition> points) { points.Add(this.Point); }
    }

    /// <summary>
    /// An arc about Point (the centre) from From to To. StartCalculatedIndex and
    /// FinishCalculatedIndex give where the arc starts and ends in its geometry's points.
    /// </summary>
    public class ComplexGeometryArcStep : ComplexGeometryStep
    {
        const double StepDegrees = 5;

        public ComplexGeometryArcStep(EarthPosition centre, EarthPosition from, EarthPosition to, bool clockwise) : base(centre)
        {
            this.From = from;
            this.To = to;
            this.Clockwise = clockwise;
        }

        public EarthPosition From { get; private set; }
        public EarthPosition To { get; private set; }
        public bool Clockwise { get; private set; }
        public int StartCalculatedIndex { get; private set; }
        public int FinishCalculatedIndex { get; private set; }

        internal override void AddPoints(List<EarthPosition> points)
        {
            double startBearing = GreatCircle.CalculateHeading(this.Point, this.From);
            double finishBearing = GreatCircle.CalculateHeading(this.Point, this.To);
            double startRadius = GreatCircle.CalculateDistance(this.Point, this.From);
            double finishRadius = GreatCircle.CalculateDistance(this.Point, this.To);
            double sweep = BearingUtilities.Normalize(this.Clockwise ? finishBearing - startBearing : startBearing - finishBearing);
            // Coinciding start and finish bearings make a whole circle.
            if (sweep == 0) sweep = 360;
            int steps = Math.Max(1, (int)Math.Ceiling(sweep / StepDegrees));
            this.StartCalculatedIndex = points.Count;
            points.Add(this.From);
            for (int i = 1; i < steps; i++)
            {
                double f = (double)i / steps;
                double bearing = startBearing + (this.Clockwise ? sweep : -sweep) * f;
                points.Add(GreatCircle.CalculatePosition(this.Point, bearing, startRadius + (finishRadius - startRadius) * f));
            }
            this.FinishCalculatedIndex = points.Count;
            points.Add(this.To);
        }
    }

    /// <summary>A border made of straight steps and arcs.</summary>
    public class ComplexGeometry : TwoDimensionalGeometry
    {
        public ComplexGeometry(ComplexGeometryStep[] steps) : base(null, null)
        {
            this.Steps = steps;
            List<EarthPosition> points = new List<EarthPosition>();
            foreach (ComplexGeometryStep step in steps) step.AddPoints(points);
            this.Points = points.ToArray();
        }

        public ComplexGeometryStep[] Steps { get; private set; }
    }
}
