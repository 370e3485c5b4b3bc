using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Drawing
{
    internal static class PolygonUtilities
    {
        //Const values to use when converting
        public const float DEGTORAD = 0.017453292f;
        public const float RADTODEG = 57.29578f;

        #region Polygon Line Manipulation

        /// <summary>
        /// Measures from the first point of the whole line; see the overload below.
        /// </summary>
        public static LinePoint GetPointOnLine(PointF[] line, float positionInPixels)
        {
            return GetPointOnLine(line, 0, line.Length - 1, positionInPixels);
        }

        /// <summary>
        /// Walks the segments from startPoint until the running length reaches positionInPixels,
        /// then steps back from that segment's end by the overshoot. Example: two segments of 10
        /// and a position of 15 reach 20 at the second segment, so the point lies 5 back from
        /// line[startPoint + 2]. A position past the end of the line returns a default LinePoint,
        /// with all fields zero.
        /// </summary>
        public static LinePoint GetPointOnLine(PointF[] line, int startPoint, int finishPoint, float positionInPixels)
        {
            float totalSoFar = 0f;
            for (int i = startPoint + 1; i < line.Length; i++)
            {
                int thisIndex = i;
                int lastIndex = thisIndex - 1;

                float lastToThis = CalculateDistance(line[lastIndex], line[thisIndex]);
                totalSoFar += lastToThis;

                if (totalSoFar >= positionInPixels)
                {
                    //found!
                    float thisToLast = GetAngleBetween(line[lastIndex], line[thisIndex]);
                    // Overshoot past the wanted position. It is at most the segment length, so the
                    // point stays on this segment.
                    float howFar = totalSoFar - positionInPixels;

                    LinePoint result = new LinePoint {
                        DistanceAlongLine = positionInPixels,
                        AngleAtPoint = thisToLast,
                        Location = GetCirclePoint(line[thisIndex], howFar, thisToLast - 180)
                    };
                    return result;
                }
            }
            return new LinePoint();
        }

        /// <summary>
        /// Lazily yields a point at initialMargin along the line and then one every pointSpacing
        /// after it, each with the direction of the segment it falls on. Nothing runs until the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<LinePoint> GetPointsOnLine(PointF[] line, float pointSpacing, float initialMargin)
        {
            MeasureLine(line);

            // LinePoint is a struct, so each yield hands out a copy and reusing this variable does
            // not change points already returned.
            LinePoint returnPoint = new LinePoint();
            
            // this isn't quite the distance to the point, it's the distance of the end
            // of the segment we're currently looking in prior to the point.
            float lastPointDistance = initialMargin - pointSpacing;
            // Example: a margin of 5 and a spacing of 20 start lastPointDistance at -15. A first
            // segment of 30 then gives howFar = 20 - (0 + 15) = 5, so points fall at 5 and 25.
            float cumulativeDistance = 0;

            bool rotate = false;
            for (int i = 1; i < line.Length; i++)
            {
                int thisIndex = rotate ? line.Length - 1 - i : i;
                int lastIndex = rotate ? thisIndex + 1 : thisIndex - 1;

                float segmentDistance = CalculateDistance(line[lastIndex], line[thisIndex]);
                cumulativeDistance += segmentDistance;

                if (cumulativeDistance - lastPointDistance >= pointSpacing)
                {
                    float angle = GetAngleBetween(line[lastIndex], line[thisIndex]);
                    // Distance from this segment's start to the next point, measured as one
                    // spacing past the last emitted point.
                    float howFar = pointSpacing - (cumulativeDistance - segmentDistance - lastPointDistance);
                    // One segment can hold several points when it is longer than the spacing.
                    while (howFar <= segmentDistance)
                    {
                        PointF location = GetCirclePoint(line[lastIndex], howFar, angle);

                        returnPoint.DistanceAlongLine = cumulativeDistance - segmentDistance + howFar;
                        returnPoint.AngleAtPoint = angle;
                        returnPoint.Location = location;
                        yield return returnPoint;

                        lastPointDistance = returnPoint.DistanceAlongLine;
                        howFar += pointSpacing;
                    }
                }
            }
        }

        #endregion

        #region Holy Polygons

        /// <summary>
        /// Each ring runs from its start index up to the next ring's start index; the last ring
        /// runs to the end of holyPolygon.Points. points is indexed with those same offsets, so it
        /// must be at least as long as holyPolygon.Points. A ring whose last point differs from its
        /// first gets the first point repeated at the end, so every returned ring is closed.
        /// </summary>
        public static PointF[][] SplitHolyPolygon(HolyPolygonGeometry holyPolygon, PointF[] points)
        {
            List<PointF[]> polygons = new List<PointF[]>(holyPolygon.StartIndices.Length);

            for (int i = 0; i < holyPolygon.StartIndices.Length; i++)
            {
                int start = holyPolygon.StartIndices[i];
                // Ring length is the gap to the next start index. A ring must hold at least one
                // point, or the closing test indexes before start.
                int count = i < holyPolygon.StartIndices.Length - 1 ?
                    holyPolygon.StartIndices[i + 1] - start :
                    holyPolygon.Points.Length - start;

                bool doClose = points[start] != points[start + count - 1];
                PointF[] polygon = new PointF[doClose ? count + 1 : count];
                Array.Copy(points, holyPolygon.StartIndices[i], polygon, 0, count);

                if (doClose)
                {
                    polygon[polygon.Length - 1] = polygon[0];
                }

                polygons.Add(polygon);
            }

            return polygons.ToArray();
        }

        #endregion

        #region Intersection Tests

        /// <summary>
        /// Sign of the cross product of p1→p2 with p1→p. The result is -1 for a positive cross
        /// product, 1 for a negative one and 0 when the three points are collinear.
        /// </summary>
        private static int Orientation(PointF p1, PointF p2, PointF p)
        {
            float con = (p2.X - p1.X) * (p.Y - p1.Y) - (p.X - p1.X) * (p2.Y - p1.Y);

            if (con > 0)
                return -1;
            if (con < 0)
                return 1;

            return 0;
        }

        //
        //	Implements the Separating Axis Test to determine whether 2 convex, planar quadrilaterals overlap
        //
        //	Note: For optimization reasons the quad's points are expected to be in clockwise/counterclockwise order
        //   	   so the algorithm cannot be used with polygons other than quadrilaterals!
        //

        // Because we're dealing with quadrilaterals, we know that 
        // they overlap only when there's no separating axis found.
        public static bool CheckRectRectIntersection(Point[] quad1Points, Point[] quad2Points)
        {
            // Perform edge test for all 4 edges of quadrilateral

            if (DoAxisSeparationTest(quad1Points[0], quad1Points[1], quad1Points[2], quad2Points))
                return false;	// Edge separation found

            // Each call passes an edge and then a vertex of the same quad that is not on that
            // edge, which marks the quad's own side. The points must go round the quad in order,
            // or that vertex can land on the wrong side.
            if (DoAxisSeparationTest(quad1Points[0], quad1Points[3], quad1Points[2], quad2Points))
                return false;	// Edge separation found

            if (DoAxisSeparationTest(quad1Points[3], quad1Points[2], quad1Points[0], quad2Points))
                return false;	// Edge separation found

            if (DoAxisSeparationTest(quad1Points[2], quad1Points[1], quad1Points[0], quad2Points))
                return false;	// Edge separation found

            // Perform the same test for 2nd quad

            if (DoAxisSeparationTest(quad2Points[0], quad2Points[1], quad2Points[2], quad1Points))
                return false;	// Edge separation found

            if (DoAxisSeparationTest(quad2Points[0], quad2Points[3], quad2Points[2], quad1Points))
                return false;	// Edge separation found

            if (DoAxisSeparationTest(quad2Points[3], quad2Points[2], quad2Points[0], quad1Points))
                return false;	// Edge separation found

            if (DoAxisSeparationTest(quad2Points[2], quad2Points[1], quad2Points[0], quad1Points))
                return false;	// Edge separation found

            return true;	// No separation found, quads overlap
        }

        // Performs a vertex to edge test
        // returns true if the edge separates the quads
        // returns false if it doesn't

        private static bool DoAxisSeparationTest(Point x1, Point x2, Point x3, Point[] otherQuadPoints)
        {
            // Calculate the edge normal
            Point edgeNormal = new Point(x2.X - x1.X, x2.Y - x1.Y);
            // The perpendicular is used unnormalised; only the sign of the dot products matters.
            edgeNormal = new Point(-edgeNormal.Y, edgeNormal.X); // Rotate normal by 90 degree
            // Calculate on which side of the edge the 3rd point of the quad lies
            var vertexX3isOutside = edgeNormal.X * (x3.X - x1.X) + edgeNormal.Y * (x3.Y - x1.Y) >= 0;

            // Perform a single test for each point of the other quad
            // if any point is on the same side of the edge as the 3rd point,
            // this edge doesn't separate the quads -> return false
            foreach (var point in otherQuadPoints)
            {
                // A point lying exactly on the edge line counts as outside (>= 0). So touching
                // quads only separate when the quad's own vertex is strictly inside.
                var isOutside = edgeNormal.X * (point.X - x1.X) + edgeNormal.Y * (point.Y - x1.Y) >= 0;
               
                if (isOutside == vertexX3isOutside)
                   return false; // No separation on this edge
            }
            return true; // Edge separation found
        }
        #endregion

        #region Bounds, Clipping and Measuring

        /// <summary>
        /// An empty sequence leaves the start values in place and gives a rectangle with no
        /// meaningful size.
        /// </summary>
        public static RectangleF GetPolygonBounds(IEnumerable<PointF> polygon)
        {
            float smallestX = float.MaxValue;
            float smallestY = float.MaxValue;
            float largestX = float.MinValue;
            float largestY = float.MinValue;
            foreach (PointF p in polygon)
            {
                smallestX = Math.Min(smallestX, p.X);
                smallestY = Math.Min(smallestY, p.Y);
                largestX = Math.Max(largestX, p.X);
                largestY = Math.Max(largestY, p.Y);
            }
            return new RectangleF(smallestX, smallestY, largestX-smallestX, largestY-smallestY);
        }

        /// <summary>
        /// Integer form of the bounds. An empty array likewise returns a rectangle built from the
        /// int limits.
        /// </summary>
        public static Rectangle GetPolygonBounds(Point[] polygon)
        {
            int smallestX = int.MaxValue;
            int smallestY = int.MaxValue;
            int largestX = int.MinValue;
            int largestY = int.MinValue;
            foreach (Point p in polygon)
            {
                smallestX = Math.Min(smallestX, p.X);
                smallestY = Math.Min(smallestY, p.Y);
                largestX = Math.Max(largestX, p.X);
                largestY = Math.Max(largestY, p.Y);
            }
            return new Rectangle(smallestX, smallestY, largestX - smallestX, largestY - smallestY);
        }

        /// <summary>
        /// Snip an open polygon
        /// </summary>
        public static PointF[] ClipPolyline(RectangleF bounds, PointF[] v)
        {
            // temporary list of points for after left & right passes
            PointF[] vtmp = new PointF[v.Length + 8];
            // results
            PointF[] vout = new PointF[v.Length + 8];

            // The passes alternate between vtmp and vout. Each pass reads the previous pass's
            // output, and the last pass writes to vout, so the order of the four calls matters.
            int size;

            // closed is false, so the wrap-around pair of last point to first point does not add
            // an entering intercept.
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref vtmp, out size, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, vtmp, size, ref vout, out size, false);

            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, vout, size, ref vtmp, out size, false);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, vtmp, size, ref vout, out size, false);

            PointF[] vresult = new PointF[size];
            Array.Copy(vout, vresult, size);
            return vresult;
        }

        /// <summary>
        /// Clips a closed polygon to bounds one edge at a time. The result can hold more points
        /// than the input, since each corner cut adds a vertex.
        /// </summary>
        public static PointF[] SutherlandHodgman(RectangleF bounds, PointF[] v)
        {
            // temporary list of points for after left & right passes
            PointF[] vtmp = new PointF[v.Length + 8];
            // results
            PointF[] vout = new PointF[v.Length + 8];

            int size;

            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Left, v, v.Length, ref vtmp, out size, true);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Right, vtmp, size, ref vout, out size, true);

            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Top, vout, size, ref vtmp, out size, true);
            SutherlandHodgmanOneAxis(bounds, RectangleEdge.Bottom, vtmp, size, ref vout, out size, true);

            PointF[] vresult = new PointF[size];
            Array.Copy(vout, vresult, size);
            return vresult;
        }

        /// <summary>
        /// The output array is passed by ref because AddPoint may replace it with a larger one. The
        /// caller must keep using the returned reference, not the array it passed in.
        /// </summary>
        private static void SutherlandHodgmanOneAxis(RectangleF bounds, RectangleEdge edge, PointF[] inputArray, int inputCount, ref PointF[] outputArray, out int outputCount, bool closed)
        {
            outputCount = 0;
            if (inputCount == 0) return;

            // Starting from the last point treats the input as a ring, so the first step tests the
            // wrap edge from the last point to the first.
            PointF p0 = inputArray[inputCount - 1];
            bool p0Inside = IsInside(bounds, edge, p0);

            for (int i = 0, j = inputCount; i < j; ++i)
            {
                PointF p1 = inputArray[i];
                bool p1Inside = IsInside(bounds, edge, p1);

                if (p1Inside)
                {
                    if (!p0Inside)
                    {
                        // For open polylines this skips the intercept on the joining edge that
                        // does not exist.
                        if (closed || i > 0)
                        {
                            // Intercept is only taken when exactly one point is inside, so the
                            // line crosses the boundary.
                            AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, p0, p1));
                        }
                    }
                    AddPoint(ref outputArray, ref outputCount, p1);
                }
                else if (p0Inside && (closed || i > 0))
                {
                    AddPoint(ref outputArray, ref outputCount, LineIntercept(bounds, edge, p0, p1));
                }

                p0 = p1;
                p0Inside = p1Inside;
            }
        }

        private static void AddPoint(ref PointF[] array, ref int pointCount, PointF point)
        {
            // Grows the array by 8 points whenever it is full. Callers size the buffers with 8
            // spare points to avoid most regrowth.
            if (pointCount == array.Length)
            {
                // expand array
                var newArray = new PointF[array.Length + 8];
                System.Array.Copy(array, 0, newArray, 0, array.Length);
                array = newArray;
            }
            array[pointCount++] = point;
        }

        private enum RectangleEdge
        {
            Left,
            Right,
            Top,
            Bottom
        };

        private static bool IsInside(RectangleF bounds, RectangleEdge edge, PointF p)
        {
            switch (edge)
            {
                case RectangleEdge.Left: 
                    // Left and Top are inclusive while Right and Bottom are exclusive. A point
                    // exactly on the Right or Bottom line counts as outside.
                    return p.X >= bounds.Left;
                case RectangleEdge.Right: 
                    return p.X < bounds.Right;
                case RectangleEdge.Top: 
                    return p.Y >= bounds.Top;
                case RectangleEdge.Bottom: 
                    return p.Y < bounds.Bottom;
                default:
                    throw new ArgumentException("edge");
            }
        }

        private static PointF LineIntercept(RectangleF bounds, RectangleEdge edge, PointF a, PointF b)
        {
            // this shouldn't happen
            if (a == b)
            {
                // Equal points have no direction, so the point itself is returned rather than
                // dividing by zero.
                return a;
            }

            switch (edge)
            {
                case RectangleEdge.Bottom:
                    // A segment parallel to the edge cannot cross it, so it throws. The callers
                    // only ask for a crossing between one inside point and one outside point.
                    if (b.Y == a.Y) throw new ArgumentException("no intercept found");
                    return new PointF(a.X + (b.X - a.X) * (bounds.Bottom - a.Y) / (b.Y - a.Y), bounds.Bottom);
                case RectangleEdge.Left:
                    if (b.X == a.X) throw new ArgumentException("no intercept found");
                    return new PointF(bounds.Left, a.Y + (b.Y - a.Y) * (bounds.Left - a.X) / (b.X - a.X));
                case RectangleEdge.Right:
                    if (b.X == a.X) throw new ArgumentException("no intercept found");
                    return new PointF(bounds.Right, a.Y + (b.Y - a.Y) * (bounds.Right - a.X) / (b.X - a.X));
                case RectangleEdge.Top:
                    if (b.Y == a.Y) throw new ArgumentException("no intercept found");
                    return new PointF(a.X + (b.X - a.X) * (bounds.Top - a.Y) / (b.Y - a.Y), bounds.Top);
                default:
                    throw new ArgumentException("no intercept found");
            }
        }

        /// <summary>
        /// Shoelace centroid. The polygon is closed implicitly from the last point to the first, so
        /// a repeated closing point only adds a zero term. Fewer than 3 points throws. A zero-area
        /// polygon divides by zero and gives NaN or infinity.
        /// </summary>
        public static PointF ComputeCentroid(PointF[] coordinates)
        {
            Int32 cSides = coordinates.Length;

            if (cSides < 3)
                throw new InvalidOperationException();

            Double dbArea = 0.0;
            Double dbCurrent;
            Double dbCenterX = 0.0;
            Double dbCenterY = 0.0;
            Int32 iNextPoint;

            for (int i = 0; i < cSides; i++)
            {
                if (i < cSides - 1)
                    iNextPoint = i + 1;
                else
                    iNextPoint = 0;

                dbCurrent = (coordinates[i].X * coordinates[iNextPoint].Y - coordinates[iNextPoint].X * coordinates[i].Y);
                dbArea += dbCurrent;
                dbCenterX += (coordinates[iNextPoint].X + coordinates[i].X) * dbCurrent;
                dbCenterY += (coordinates[iNextPoint].Y + coordinates[i].Y) * dbCurrent;
            }


            // dbArea holds twice the signed area, so dividing by 3 times it gives the centroid.
            // That is the same as dividing by 6 times the area.
            return new PointF((float)(dbCenterX / (dbArea * 3.0f)), (float)(dbCenterY / (dbArea * 3.0f)));
        }

        /// <summary>
        /// Shoelace area, returned as an absolute value so winding order does not matter. An empty
        /// list returns 0. Example: square (0,0),(10,0),(10,10),(0,10) gives 100.
        /// </summary>
        public static double AreaOfPolygon(IList<PointF> points)
        {
            //num vertices in polygon
            int n = points.Count;
            double area = 0.0f;
            for (int p = 0; p < n; p++)
            {
                int q = (p + 1) % n;
                area += points[p].X * points[q].Y;
                area -= points[p].Y * points[q].X;
            }
            area /= 2.0d;
            return (area < 0) ? -area : area;	// abs
        }

        /// <summary>
        /// the perpendicular dist to the "closest" line segment
        /// </summary>
        public static float DistanceToPolyline(PointF p, PointF[] line)
        {
            // A line with fewer than two points has no segments and returns Single.MaxValue.
            float minDistance = Single.MaxValue;

            for (int i = 1; i < line.Length; i++)
            {
                float dist = DistanceToLineSegment(p, line[i - 1], line[i]);
                minDistance = Math.Min(minDistance, dist);
            }

            return minDistance;
        }

        /// <summary>
        /// the perpendicular dist to the line segment
        /// </summary>
        public static float DistanceToLineSegment(PointF p, PointF v, PointF w)
        {
            return (float)Math.Sqrt(DistToSegmentSquared(p, v, w));
        }

        private static float DistToSegmentSquared(PointF p, PointF v, PointF w)
        {
            var l2 = Dist2(v, w);
            // A zero-length segment is just the point v.
            if (l2 == 0.0) return Dist2(p, v);
            // t is the projection of p onto v→w as a fraction of its length, clamped below to the
            // nearer endpoint.
            var t = ((p.X - v.X) * (w.X - v.X) + (p.Y - v.Y) * (w.Y - v.Y)) / l2;
            if (t < 0.0) return Dist2(p, v);
            if (t > 1.0) return Dist2(p, w);
            return Dist2(p, new PointF(v.X + t * (w.X - v.X), v.Y + t * (w.Y - v.Y)));
        }

        private static float Dist2(PointF v, PointF w)
        {
            return (float)Math.Pow(v.X - w.X, 2) + (float)Math.Pow(v.Y - w.Y, 2);
        }

        /// <summary>
        /// return the distance between two points
        /// </summary>
        public static float CalculateDistance(PointF p1, PointF p2)
        {
            return (float)(Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2)));
        }

        /// <summary>
        /// get the angle from start to finish, in degrees
        /// </summary>
        public static float GetAngleBetween(PointF startPoint, PointF finishPoint)
        {
            // Angle in degrees with 0 towards negative Y (up on screen) and 90 towards positive X,
            // within -180 to 180. Example: (0,0) to (10,0) gives 90.
            double degree = Math.Atan2(startPoint.X - finishPoint.X, startPoint.Y - finishPoint.Y) * -180.0 / Math.PI;
            return (float)degree;
        }

        /// <summary>
        /// Uses the same angle convention as GetAngleBetween. Example: centre (0,0), radius 10,
        /// radial 90 gives (10,0).
        /// </summary>
        public static PointF GetCirclePoint(PointF centrePoint, double radius, double radial)
        {
            return GetCirclePoint(centrePoint, radius, radius, radial);
        }

        public static PointF GetCirclePoint(PointF centrePoint, double radiusX, double radiusY, double radial)
        {
            radial *= Math.PI / 180.0;

            double outputY = centrePoint.Y - (System.Math.Cos(radial) * radiusY);
            double outputX = centrePoint.X + (System.Math.Sin(radial) * radiusX);

            return new PointF((float)outputX, (float)outputY);
        }

        /// <summary>
        /// True only if every point is inside. An empty points array returns true.
        /// </summary>
        public static bool PointsInPolygon(PointF[] polygon, PointF[] points)
        {
            foreach (PointF point in points)
            {
                if (!PointInPolygon(polygon, point)) return false;
            }
            return true;
        }

        /// <summary>
        /// determine if a point is in a polygon.
        /// Inspired by http://www.faqs.org/faqs/graphics/algorithms-faq/ "Subject 2.03: How do I check if a given point lies inside a polygon?"
        /// </summary>
        public static bool PointInPolygon(PointF[] points, PointF position)
        {
            // Even-odd crossing test along a ray in +X. Each crossed edge flips c.
            bool c = false;

            // j is one point behind i
            int jj = points.Length - 1;
            for (int ii = 0; ii < points.Length; ii++)
            {
                // The half-open Y test counts a vertex on the ray once and skips horizontal edges.
                // That keeps the division below from being zero.
                if ((points[ii].Y <= position.Y && position.Y < points[jj].Y) || (points[jj].Y <= position.Y && position.Y < points[ii].Y))
                {
                    if (position.X <
                        (points[jj].X - points[ii].X) * (position.Y - points[ii].Y)
                            / (points[jj].Y - points[ii].Y) + points[ii].X)
                     {
                         c = !c;
                     }
                }
                jj = ii;
            }
            return c;
        }

        /// <summary>
        /// True when the top-left corner is inside and no polygon edge reaches the rectangle.
        /// Together these put the whole rectangle inside.
        /// </summary>
        public static bool RectangleIsCompletelyInsidePolygon(Rectangle bounds, PointF[] polygon)
        {
            if (!PointInPolygon(polygon, new PointF(bounds.X, bounds.Y))) return false;
            CohenSutherlandFloat csf = new CohenSutherlandFloat(bounds);

            int jj = polygon.Length - 1;
            for (int ii = 0; ii < polygon.Length; jj = ii++)
            {
                PointF point1 = polygon[ii];
                PointF point2 = polygon[jj];
                // Edges wholly to one side of the rectangle are skipped without running the
                // clipper.
                if (point1.X < bounds.X && point2.X < bounds.X) continue;
                if (point1.X > bounds.Right && point2.X > bounds.Right) continue;
                if (point1.Y < bounds.Y && point2.Y < bounds.Y) continue;
                if (point1.Y > bounds.Bottom && point2.Y > bounds.Bottom) continue;
                // Clip changes point1 and point2, which are local copies here.
                if (csf.Clip(ref point1, ref point2)) return false;
            }
            return true;
        }

        public static float MeasureLine(PointF[] line)
        {
            return MeasureLine(line, 0, line.Length - 1);
        }

        /// <summary>
        /// finish is an inclusive index. start equal to finish gives 0.
        /// </summary>
        public static float MeasureLine(PointF[] line, int start, int finish)
        {
            float distance = 0;
            for (int i = start + 1; i <= finish; i++)
            {
                distance += CalculateDistance(line[i - 1], line[i]);
            }
            return distance;
        }

        public static bool DoLinesIntersect(PointF line1start, PointF line1finish, PointF line2start, PointF line2finish)
        {
            float A1 = line1start.X;
            float A2 = line1finish.X;
            float A3 = line2start.X;
            float A4 = line2finish.X;
            float B1 = line1start.Y;
            float B2 = line1finish.Y;
            float B3 = line2start.Y;
            float B4 = line2finish.Y;
            // d is zero for parallel or collinear segments, which are reported as not
            // intersecting.
            float d = (B4 - B3) * (A2 - A1) - (A4 - A3) * (B2 - B1);
            if (d == 0) return false;
            float uA = (A2 - A1) * (B1 - B3) - (B2 - B1) * (A1 - A3);
            float uAc = uA / d;
            if (uAc < 0 || uAc > 1) return false;
            float uB = (A4 - A3) * (B1 - B3) - (B4 - B3) * (A1 - A3);
            float uBc = uB / d;
            // Both parameters must lie within 0 to 1 inclusive, so segments that only touch at an
            // endpoint count as intersecting.
            if (uBc < 0 || uBc > 1) return false;    // No Intersection
            return true;
        }


        public static bool DoLinesIntersect(PointF line1start, PointF line1finish, PointF line2start, PointF line2finish, out PointF intersection)
        {
            intersection = PointF.Empty;
            float A1 = line1start.X;
            float A2 = line1finish.X;
            float A3 = line2start.X;
            float A4 = line2finish.X;
            float B1 = line1start.Y;
            float B2 = line1finish.Y;
            float B3 = line2start.Y;
            float B4 = line2finish.Y;
            float d = (B4 - B3) * (A2 - A1) - (A4 - A3) * (B2 - B1);
            if (d == 0) return false;
            float uA = (A2 - A1) * (B1 - B3) - (B2 - B1) * (A1 - A3);
            float uAc = uA / d;
            if (uAc < 0 || uAc > 1) return false;
            float uB = (A4 - A3) * (B1 - B3) - (B4 - B3) * (A1 - A3);
            float uBc = uB / d;
            if (uBc < 0 || uBc > 1) return false;    // No Intersection

            // now compute the intersection point
            float X = A1 + uBc * (A2 - A1);
            float Y = B1 + uBc * (B2 - B1);
            intersection = new PointF(X, Y);
            return true;
        }
        #endregion

        public struct LinePoint
        {
            public float DistanceAlongLine;
            public float AngleAtPoint;
            public PointF Location;
        }
    }

    // see http://www.codeproject.com/KB/GDI-plus/CSharpGraphicsRecipes.aspx#line_clipping
    //

    // Implementation of the Cohen-Sutherland clipping algorithm.  The idea
    // is to divide the plane into a 3x3 grid where the center rectangle
    // is the clip region.  The lines that define the region form the
    // boundaries of the clip region.
    //
    // Using this grid, the end points of the line segment are classified
    // according to their grid positions on the plane.  Each region is assigned
    // a numeric code.  If both endpoints are inside (0), the line is
    // trivially accepted.  If both endpoints are outside on the same side,
    // it is trivially rejected.  The remaining cases are handled by moving
    // an outside endpoint onto an edge of the clip region and testing again.
    internal class CohenSutherlandFloat
    {
        // classification
        private const int INSIDE = 0;
        /// <summary>
        /// Bit flags, so a corner region combines two of them. The names follow y-up, while on
        /// screen BOTTOM is the ymin side.
        /// </summary>
        private const int LEFT = 1;
        private const int RIGHT = 2;
        private const int BOTTOM = 4;
        private const int TOP = 8;

        // clip boundaries
        private float xmin;
        private float xmax;
        private float ymin;
        private float ymax;

        public CohenSutherlandFloat(Rectangle bounds)
        {
            // make these stick
            this.xmin = bounds.X;
            this.xmax = bounds.Right;
            this.ymin = bounds.Y;
            this.ymax = bounds.Bottom;
        }
        // Testing whether the points are on the same side (outside)
        // of any one of the four lines that make the edges of the
        // clip rectangle.
        private int ComputeOutCode(double x, double y)
        {
            int code = INSIDE;

            // xmax and ymax are inclusive here, unlike IsInside in PolygonUtilities.
            if (x < xmin)		// to the left of clip window
                code |= LEFT;
            else if (x > xmax)		// to the right of clip window
                code |= RIGHT;
            if (y < ymin)		// below the clip window
                code |= BOTTOM;
            else if (y > ymax)		// above the clip window
                code |= TOP;

            return code;
        }


        /// <summary>
        ///  to clip a line to the rectangle, call this function with
        ///  the points (p0, p1).  It performs the clipping on p0 and p1 and
        ///  returns true if any part of the line is in the region.
        /// </summary>
        public bool Clip(ref PointF p0, ref PointF p1)
        {
            // outcodes for P0, P1, and whatever point lies outside the clip rectangle
            int outcode0 = ComputeOutCode(p0.X, p0.Y);
            int outcode1 = ComputeOutCode(p1.X, p1.Y);
            bool accept = false;

            while (true)
            {
                // accept is trivial : both endpoints in rectangle
                if ((outcode0 | outcode1) == 0)
                {
                    accept = true;
                    break;
                }
                // reject is trivial : the line is outside the rectangle entirely
                else if ((outcode0 & outcode1) != 0)
                    break;

                // Failed both tests, so calculate the line segment to clip
                // from an outside point to an intersection with clip edge
                double x, y;

                // At least one endpoint is outside the clip rectangle; pick it.
                int outcodeOut = (outcode0 != 0) ? outcode0 : outcode1;

                // Now find the intersection point;
                // use formulas y = y0 + slope * (x - x0), x = x0 + (1 / slope) * (y - y0)
                if ((outcodeOut & TOP) != 0)
                {           // point is above the clip rectangle
                    // A set TOP or BOTTOM bit means one endpoint is past that line and the other
                    // is not, so p1.Y differs from p0.Y.
                    x = p0.X + (p1.X - p0.X) * (ymax - p0.Y) / (p1.Y - p0.Y);
                    y = ymax;
                }
                else if ((outcodeOut & BOTTOM) != 0)
                { // point is below the clip rectangle
                    x = p0.X + (p1.X - p0.X) * (ymin - p0.Y) / (p1.Y - p0.Y);
                    y = ymin;
                }
                else if ((outcodeOut & RIGHT) != 0)
                {  // point is to the right of clip rectangle
                    y = p0.Y + (p1.Y - p0.Y) * (xmax - p0.X) / (p1.X - p0.X);
                    x = xmax;
                }
                else if ((outcodeOut & LEFT) != 0)
                {   // point is to the left of clip rectangle
                    y = p0.Y + (p1.Y - p0.Y) * (xmin - p0.X) / (p1.X - p0.X);
                    x = xmin;
                }
                else break;

                // Now we move outside point to intersection point to clip
                // and get ready for next pass.
                if (outcodeOut == outcode0)
                {
                    p0.X = (float)x;
                    p0.Y = (float)y;
                    outcode0 = ComputeOutCode(p0.X, p0.Y);
                }
                else
                {
                    p1.X = (float)x;
                    p1.Y = (float)y;
                    outcode1 = ComputeOutCode(p1.X, p1.Y);
                }
            }
            return accept;
        }
    }
}
