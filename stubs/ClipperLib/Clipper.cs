// Stand-in for the Clipper (version 6) polygon clipping library's classes: IntPoint, Clipper and
// ClipperOffset, handing the work on to the Clipper2 package. The enums these take (ClipType,
// PolyType, JoinType, EndType) are the program's own, in src/ClipperLib/ClipperLib.cs, so they are
// taken here as generic enum values and read by their integer value (declaration order).
using System;
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            this.X = x; this.Y = y;
        }

        public IntPoint(double x, double y)
        {
            this.X = (long)Math.Round(x); this.Y = (long)Math.Round(y);
        }

        public static bool operator ==(IntPoint a, IntPoint b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(IntPoint a, IntPoint b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is IntPoint && (IntPoint)obj == this; }
        public override int GetHashCode() { return this.X.GetHashCode() ^ (this.Y.GetHashCode() * 397); }
        public override string ToString() { return this.X + "," + this.Y; }
    }

    static class Convert2
    {
        internal static int Value<T>(T value) where T : struct, Enum
        {
            return System.Convert.ToInt32(value);
        }

        internal static Paths64 ToPaths(List<List<IntPoint>> paths)
        {
            Paths64 result = new Paths64(paths.Count);
            foreach (List<IntPoint> path in paths)
            {
                Path64 p = new Path64(path.Count);
                foreach (IntPoint ip in path) p.Add(new Point64(ip.X, ip.Y));
                result.Add(p);
            }
            return result;
        }

        internal static void FromPaths(Paths64 paths, List<List<IntPoint>> into)
        {
            foreach (Path64 path in paths)
            {
                List<IntPoint> p = new List<IntPoint>(path.Count);
                foreach (Point64 pt in path) p.Add(new IntPoint(pt.X, pt.Y));
                into.Add(p);
            }
        }
    }

    /// <summary>Boolean operations on polygons with integer coordinates.</summary>
    public class Clipper
    {
        private readonly Clipper64 clipper = new Clipper64();
        private bool hasOpenPaths;

        /// <summary>
        /// Adds subject or clip paths. polyType is a PolyType (ptSubject = 0, ptClip = 1). Open
        /// paths can only be subjects.
        /// </summary>
        public bool AddPaths<TPolyType>(List<List<IntPoint>> paths, TPolyType polyType, bool closed) where TPolyType : struct, Enum
        {
            bool clip = Convert2.Value(polyType) == 1;
            if (!closed && clip) throw new ArgumentException("Open paths can only be subjects.");
            Paths64 p = Convert2.ToPaths(paths);
            if (clip) this.clipper.AddClip(p);
            else if (closed) this.clipper.AddSubject(p);
            else { this.clipper.AddOpenSubject(p); this.hasOpenPaths = true; }
            return p.Count > 0;
        }

        /// <summary>
        /// Runs the operation (a ClipType: intersection, union, difference, xor) with the even-odd
        /// fill rule, replacing the contents of solution. Clipped open paths follow the closed ones.
        /// </summary>
        public bool Execute<TClipType>(TClipType clipType, List<List<IntPoint>> solution) where TClipType : struct, Enum
        {
            Clipper2Lib.ClipType type = (Clipper2Lib.ClipType)(Convert2.Value(clipType) + 1);
            Paths64 closedResult = new Paths64();
            Paths64 openResult = new Paths64();
            bool ok = this.hasOpenPaths
                ? this.clipper.Execute(type, FillRule.EvenOdd, closedResult, openResult)
                : this.clipper.Execute(type, FillRule.EvenOdd, closedResult);
            solution.Clear();
            if (!ok) return false;
            Convert2.FromPaths(closedResult, solution);
            Convert2.FromPaths(openResult, solution);
            return true;
        }
    }

    /// <summary>Grows or shrinks paths by a distance.</summary>
    public class ClipperOffset
    {
        /// <summary>As in Clipper 6: miter limit 2, arcs within a quarter unit.</summary>
        private readonly Clipper2Lib.ClipperOffset offset = new Clipper2Lib.ClipperOffset(2.0, 0.25, false, false);

        /// <summary>
        /// joinType is a JoinType (jtSquare, jtRound, jtMiter); endType an EndType
        /// (etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound).
        /// </summary>
        public void AddPaths<TJoinType, TEndType>(List<List<IntPoint>> paths, TJoinType joinType, TEndType endType)
            where TJoinType : struct, Enum where TEndType : struct, Enum
        {
            Clipper2Lib.JoinType join;
            switch (Convert2.Value(joinType))
            {
                case 0: join = Clipper2Lib.JoinType.Square; break;
                case 1: join = Clipper2Lib.JoinType.Round; break;
                default: join = Clipper2Lib.JoinType.Miter; break;
            }
            this.offset.AddPaths(Convert2.ToPaths(paths), join, (Clipper2Lib.EndType)Convert2.Value(endType));
        }

        /// <summary>Offsets the added paths by delta, replacing the contents of solution.</summary>
        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            Paths64 result = new Paths64();
            this.offset.Execute(delta, result);
            if (solution == null) solution = new List<List<IntPoint>>();
            solution.Clear();
            Convert2.FromPaths(result, solution);
        }
    }
}
