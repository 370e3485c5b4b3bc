/*
 * Draws lines, dotted lines, filled rectangles and polygons, textured polygons and rotated images
 * straight into bitmap pixel memory. Each call locks a bitmap, hands its pixel pointer and stride
 * to a native library, and unlocks it afterwards. The nested NativeSupportCore reads the processor
 * architecture once and forwards every call to the ARM or x86 build of that library, doing nothing
 * on other architectures. Brush-based entry points pick the solid or hatched routine from the
 * brush type. DrawDottedLine turns a dash style into dot and gap lengths, which DrawDottedLineCore
 * walks along the path, emitting one four-corner block per dot. RotateStretchBlt2 is the only
 * method that uses instance state, a set of step tables kept between calls.
 */
using System;
using Garvelix.PelroZo;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using Garvelix.CFSupport;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Calls native drawing routines (ARM or x86, depending on the processor) through PInvoke
    /// to draw directly onto locked bitmap data.
    /// </summary>
    internal class NativeSupport
    {
        /// <summary>
        /// Holds the PInvoke declarations and one dispatcher per native routine. Each dispatcher
        /// compares the cached architecture with ARM, then Intel, and calls the matching import, so
        /// both DLLs must export the same entry points with the same parameter layouts.
        /// </summary>
        private class NativeSupportCore
        {
            /// <summary>
            /// Read once by the static constructor and branched on by every dispatcher. Any value
            /// other than ARM or Intel makes the void dispatchers return without drawing and makes
            /// ExecuteCode return 0.
            /// </summary>
            private static SysInfo.ProcessorArchitecture processorArchitecture;

            #region ARM

            /// <summary>
            /// Pixel buffers cross as raw int pointers, and PointF arrays marshal as pointers to
            /// consecutive X,Y float pairs. The native side reads pointCount pairs from poly, so
            /// the count must not exceed the array length.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillPolygonTexture")]
            extern static unsafe private void FillPolygonTextureArm(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, int* sourceArray);

            /// <summary>
            /// This overload and the next share one entry point. Here the index slot is an IntPtr,
            /// so callers filling a single simple polygon pass IntPtr.Zero and 0 where the other
            /// overload passes an int array of start indices and its length.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillPolygonSolid")]
            extern static unsafe private void FillPolygonSolidArm(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 color);

            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillPolygonSolid")]
            extern static unsafe private void FillPolygonSolidArm(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 color);

            /// <summary>
            /// Same two-overload pattern as FillPolygonSolid, with a foreground and a background
            /// colour in place of one colour.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillPolygonHatched")]
            extern static unsafe private void FillPolygonHatchedArm(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 foregroundColor, Int32 backgroundColor);

            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillPolygonHatched")]
            extern static unsafe private void FillPolygonHatchedArm(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 foregroundColor, Int32 backgroundColor);

            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillRectangleSolid")]
            extern static unsafe private void FillRectangleSolidArm(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 color);

            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "FillRectangleHatched")]
            extern static unsafe private void FillRectangleHatchedArm(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 foregroundColor, Int32 backgroundColor);

            /// <summary>
            /// Unlike the drawing imports, Rotate takes no stride. The step tables carry row
            /// offsets already multiplied by the destination width in pixels, and bmpSize is the
            /// scaled side length the tables were built for.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "Rotate")]
            extern static unsafe private void RotateArm(int* destinationArray, int* sourceArray, UInt32 width, UInt32 height, Int32[] xStepW, Int32[] yStepW, Int32[] xStepH, Int32[] yStepH, Int32 bmpSize, Int32 scale);

            /// <summary>
            /// DrawLines and DrawPolygon share one signature, and the managed callers in this class
            /// always pass 0 for miter.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "DrawLines")]
            extern static unsafe private void DrawLinesArm(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color);

            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "DrawPolygon")]
            extern static unsafe private void DrawPolygonArm(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color);

            /// <summary>
            /// Takes only a pointer, and its Int32 result is returned unchanged through the
            /// dispatcher.
            /// </summary>
            [DllImport("Garvelix.NativeSupportARM.dll", EntryPoint = "ExecuteCode")]
            extern static Int32 ExecuteCodeArm(IntPtr method);

            #endregion

            #region x86

            /// <summary>
            /// Mirror of the ARM region: each declaration must keep the same parameter list as its
            /// ARM counterpart, because the dispatchers pass identical arguments to both.
            /// </summary>
            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillPolygonTexture")]
            extern static unsafe private void FillPolygonTexture86(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, int* sourceArray);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillPolygonSolid")]
            extern static unsafe private void FillPolygonSolid86(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 color);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillPolygonSolid")]
            extern static unsafe private void FillPolygonSolid86(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 color);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillPolygonHatched")]
            extern static unsafe private void FillPolygonHatched86(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 foregroundColor, Int32 backgroundColor);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillPolygonHatched")]
            extern static unsafe private void FillPolygonHatched86(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 foregroundColor, Int32 backgroundColor);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillRectangleSolid")]
            extern static unsafe private void FillRectangleSolid86(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 color);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "FillRectangleHatched")]
            extern static unsafe private void FillRectangleHatched86(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 foregroundColor, Int32 backgroundColor);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "Rotate")]
            extern static unsafe private void Rotate86(int* destinationArray, int* sourceArray, UInt32 width, UInt32 height, Int32[] xStepW, Int32[] yStepW, Int32[] xStepH, Int32[] yStepH, Int32 bmpSize, Int32 scale);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "DrawLines")]
            extern static unsafe private void DrawLines86(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "DrawPolygon")]
            extern static unsafe private void DrawPolygon86(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color);

            [DllImport("Garvelix.NativeSupport86.dll", EntryPoint = "ExecuteCode")]
            extern static Int32 ExecuteCode86(IntPtr method);

            #endregion

            /// <summary>
            /// Runs once before the first dispatcher call, so the architecture is fixed for the
            /// life of the process.
            /// </summary>
            static NativeSupportCore()
            {
                processorArchitecture = SysInfo.GetProcessorArchitecture();
            }

            /// <summary>
            /// Returns the native result on ARM or Intel and 0 on any other architecture, so a
            /// caller cannot tell a native 0 from an unsupported processor.
            /// </summary>
            public static int ExecuteCode(IntPtr method)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    return ExecuteCodeArm(method);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    return ExecuteCode86(method);
                }
                return 0;
            }

            /// <summary>
            /// This dispatcher and the ones below pass their arguments through unchanged; none of
            /// them validates pointers, counts or sizes.
            /// </summary>
            public static unsafe void DrawPolygon(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    DrawPolygonArm(destinationArray, stride, bitmapWidth, bitmapHeight, poly, pointCount, width, miter, color);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    DrawPolygon86(destinationArray, stride, bitmapWidth, bitmapHeight, poly, pointCount, width, miter, color);
                }
            }

            public static unsafe void DrawLines(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, PointF[] poly, Int32 pointCount, float width, Int32 miter, Int32 color)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    DrawLinesArm(destinationArray, stride, bitmapWidth, bitmapHeight, poly, pointCount, width, miter, color);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    DrawLines86(destinationArray, stride, bitmapWidth, bitmapHeight, poly, pointCount, width, miter, color);
                }
            }

            public static unsafe void FillPolygonTexture(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, int* sourceArray)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillPolygonTextureArm(destinationArray, stride, width, height, poly, pointCount, sourceArray);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillPolygonTexture86(destinationArray, stride, width, height, poly, pointCount, sourceArray);
                }
            }

            public static unsafe void FillPolygonSolid(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 color)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillPolygonSolidArm(destinationArray, stride, width, height, poly, pointCount, mustBeZero, mustBeZero2, color);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillPolygonSolid86(destinationArray, stride, width, height, poly, pointCount, mustBeZero, mustBeZero2, color);
                }
            }

            public static unsafe void FillPolygonSolid(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 color)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillPolygonSolidArm(destinationArray, stride, width, height, poly, pointCount, startIndices, startIndexCount, color);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillPolygonSolid86(destinationArray, stride, width, height, poly, pointCount, startIndices, startIndexCount, color);
                }
            }

            public static unsafe void FillPolygonHatched(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, IntPtr mustBeZero, Int32 mustBeZero2, Int32 foregroundColor, Int32 backgroundColor)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillPolygonHatchedArm(destinationArray, stride, width, height, poly, pointCount, mustBeZero, mustBeZero2, foregroundColor, backgroundColor);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillPolygonHatched86(destinationArray, stride, width, height, poly, pointCount, mustBeZero, mustBeZero2, foregroundColor, backgroundColor);
                }
            }

            public static unsafe void FillPolygonHatched(int* destinationArray, Int32 stride, UInt32 width, UInt32 height, PointF[] poly, Int32 pointCount, Int32[] startIndices, Int32 startIndexCount, Int32 foregroundColor, Int32 backgroundColor)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillPolygonHatchedArm(destinationArray, stride, width, height, poly, pointCount, startIndices, startIndexCount, foregroundColor, backgroundColor);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillPolygonHatched86(destinationArray, stride, width, height, poly, pointCount, startIndices, startIndexCount, foregroundColor, backgroundColor);
                }
            }

            public static unsafe void FillRectangleSolid(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 color)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillRectangleSolidArm(destinationArray, stride, bitmapWidth, bitmapHeight, x, y, width, height, color);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillRectangleSolid86(destinationArray, stride, bitmapWidth, bitmapHeight, x, y, width, height, color);
                }
            }

            public static unsafe void FillRectangleHatched(int* destinationArray, Int32 stride, UInt32 bitmapWidth, UInt32 bitmapHeight, Int32 x, Int32 y, Int32 width, Int32 height, Int32 foregroundColor, Int32 backgroundColor)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    FillRectangleHatchedArm(destinationArray, stride, bitmapWidth, bitmapHeight, x, y, width, height, foregroundColor, backgroundColor);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    FillRectangleHatched86(destinationArray, stride, bitmapWidth, bitmapHeight, x, y, width, height, foregroundColor, backgroundColor);
                }
            }

            public static unsafe void Rotate(int* destinationArray, int* sourceArray, UInt32 width, UInt32 height, Int32[] xStepW, Int32[] yStepW, Int32[] xStepH, Int32[] yStepH, Int32 bmpSize, Int32 scale)
            {
                if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_ARM)
                {
                    RotateArm(destinationArray, sourceArray, width, height, xStepW, yStepW, xStepH, yStepH, bmpSize, scale);
                }
                else if (processorArchitecture == SysInfo.ProcessorArchitecture.PROCESSOR_ARCHITECTURE_INTEL)
                {
                    Rotate86(destinationArray, sourceArray, width, height, xStepW, yStepW, xStepH, yStepH, bmpSize, scale);
                }
            }
        }

        private const float SQRT2 = 1.41421f;
        /// <summary>
        /// Degrees-to-radians factor, π/180; 90 degrees gives 1.5707963 radians. Used by
        /// RotateStretchBlt2.
        /// </summary>
        private const float DEGTORAD = 0.017453292f;

        /// <summary>
        /// Each pattern alternates dot and gap lengths in units of the line thickness, starting
        /// with a dot. With thickness 2, {3, 1} gives 6-unit dashes and 2-unit gaps.
        /// DrawDottedLineCore rejects patterns with an odd number of entries.
        /// </summary>
        private static float[] dottedLineDotLengths = new float[] { 1, 1 };
        private static float[] dashedLineDotLengths = new float[] { 3, 1 };
        /// <summary>
        /// Dash, gap, dot, gap: two dots per repetition of the pattern.
        /// </summary>
        private static float[] dashDotLineDotLengths = new float[] { 3, 1, 1, 1 };
        private static float[] dotSpaceDotLengths = new float[] { 1, 3 };
        private static float[] longDashLengths = new float[] { 8, 1 };

        /// <summary>
        /// Side length the four step tables were last sized for. It starts at 0, so the first
        /// RotateStretchBlt2 call with a non-zero size allocates them.
        /// </summary>
        private int targetBitmapSize = 0;
        /// <summary>
        /// Reused across RotateStretchBlt2 calls and replaced only when the scaled size changes, so
        /// two calls on the same instance write into the same arrays.
        /// </summary>
        private int[] xStepW;
        private int[] yStepW;
        private int[] xStepH;
        private int[] yStepH;

        /// <summary>
        /// An instance carries only the step-table cache used by RotateStretchBlt2; every other
        /// member is static.
        /// </summary>
        public NativeSupport()
        {

        }

        /// <summary>
        /// Maps the dash style to a dot/gap pattern and draws it. Any exception is swallowed,
        /// including the ArgumentException from an odd pattern or the errors from an empty point
        /// array or zero thickness, so a failing call draws nothing or only what was drawn before
        /// the failure.
        /// </summary>
        public static void DrawDottedLine(Bitmap bitmap, PointF[] points, float thickness, bool polygon, Color color, PelroZoDashStyle dashStyle)
        {
            try
            {
                switch (dashStyle)
                {
                    case PelroZoDashStyle.Dash:
                        DrawDottedLineCore(bitmap, points, dashedLineDotLengths, thickness, polygon, color);
                        break;
                    case PelroZoDashStyle.Dot:
                        DrawDottedLineCore(bitmap, points, dottedLineDotLengths, thickness, polygon, color);
                        break;
                    case PelroZoDashStyle.DashDot:
                        DrawDottedLineCore(bitmap, points, dashDotLineDotLengths, thickness, polygon, color);
                        break;
                    case PelroZoDashStyle.DotSpace:
                        DrawDottedLineCore(bitmap, points, dotSpaceDotLengths, thickness, polygon, color);
                        break;
                    // Both long-dash styles share the {8, 1} pattern.
                    case PelroZoDashStyle.LongDash1:
                    case PelroZoDashStyle.LongDash2:
                        DrawDottedLineCore(bitmap, points, longDashLengths, thickness, polygon, color);
                        break;
                    // CloseDots, RoundDots and any unlisted style fall back to the plain {1, 1}
                    // dot pattern.
                    case PelroZoDashStyle.CloseDots:
                    case PelroZoDashStyle.RoundDots:
                    default:
                        DrawDottedLineCore(bitmap, points, dottedLineDotLengths, thickness, polygon, color);
                        break;
                }
            }
            catch
            {    
            }
        }

        /// <summary>
        /// Fills an array of PointFs with the dots that make up the wanted dotted line and draws them.
        /// Each dot is stored as a block of four points: two corners at its start and two at its end.
        /// </summary>
        public static void DrawDottedLineCore(Bitmap bitmap, PointF[] points, float[] dotLengths, float thickness, bool polygon, Color color)
        {
            // The pattern must pair each dot with a gap. dotStart flips once per entry, so with an
            // odd length, dotIndex would wrap to 0 on a gap and dot lengths would be walked as
            // gaps on alternate passes.
            if (dotLengths.Length % 2 != 0)
            {
                throw new ArgumentException();
            }
            // Corners are offset by half the thickness to each side of the path, so each dot's
            // block is a quad as wide as the pen.
            float halfThickness = thickness / 2f;

            //prepare array with distances
            double[] distances = new double[points.Length];
            double total = 0;
            // distances[i] is the length from point i to point i+1, and the last entry is the
            // closing segment back to point 0. That closing length is computed and added to total
            // even when polygon is false. Example: (0,0), (3,4), (3,10) gives 5, 6 and sqrt(9 +
            // 100) ≈ 10.44.
            for (int i = 0; i < points.Length; i++)
            {
                if (i < points.Length - 1)
                {
                    distances[i] = Math.Sqrt(
                        Convert.ToDouble(Math.Pow(Convert.ToDouble(points[i + 1].Y - points[i].Y), 2) +
                        Convert.ToDouble(Math.Pow(Convert.ToDouble(points[i + 1].X - points[i].X), 2))));
                }
                else 
                {
                    distances[i] = Math.Sqrt(
                        Convert.ToDouble(Math.Pow(Convert.ToDouble(points[0].Y - points[i].Y), 2) +
                        Convert.ToDouble(Math.Pow(Convert.ToDouble(points[0].X - points[i].X), 2))));
                }
                total += distances[i];
            }

            //calculate steps (or total dot width)
            float ds = 0;
            // ds is the length of one full pattern repetition in path units: {3, 1} at thickness 2
            // gives (3 + 1) * 2 = 8.
            for (int i = 0; i < dotLengths.Length; i++)
            {
                ds += dotLengths[i];
            }
            ds *= thickness;

            //determine maximum amount of dots
            int maxDots = Convert.ToInt32(
                Math.Floor((total / ds) * dotLengths.Length / 2) + 1);

            // maxDots is total / ds repetitions times the dots per repetition (half the pattern
            // length), plus one. With total 100, ds 8 and {3, 1} that is floor(12.5) + 1 = 13
            // dots, so 52 points. A zero ds makes the quotient infinite or NaN, and
            // Convert.ToInt32 then throws OverflowException.
            PointF[] resultPoints = new PointF[maxDots * 4];

            int resultPointCounter = 0;

            bool laststep = false; //so we know when to exit the loop (once the last dot is filable)
            bool exit = false; //so we know when to exit the loop early
            bool dotStart = false; //whether the current position starts a dot (true) or ends it (false)

            int index = 0;//our current position in the array of distances of each point
            int dotIndex = 0; //our current index in the dot length proportion array

            // Index of the last segment the walk may use. For a polygon it includes the closing
            // segment (points.Length - 1); for an open line it stops at the segment ending on the
            // last point (points.Length - 2).
            int pointCount = polygon ? points.Length - 1 : points.Length - 2;

            double remaining;
            // The walk state starts on segment 0: (x1, y1) is the current position and (adx, ady)
            // the unit direction of the segment. For (0,0) to (3,4), distance 5 gives adx 0.6 and
            // ady 0.8. A repeated point gives a zero distance, and 0/0 makes adx and ady NaN.
            double remainingDistance = distances[index];
            PointF p1 = points[index];
            PointF p2 = points[(index < (points.Length - 1) ? (index + 1) : 0)];
            double x1 = p1.X;
            double y1 = p1.Y;
            double xd = p2.X - p1.X;
            double yd = p2.Y - p1.Y;           
            double theta = Math.Atan2(yd, xd);
            double adx = xd / distances[index];
            double ady = yd / distances[index];
          
            // sint and cost form the half-thickness offset perpendicular to the segment; adding
            // (sint, -cost) and subtracting it give the corners on either side. For direction
            // (0.6, 0.8) and thickness 2 they are 0.8 and 0.6, so the corners at (0,0) are (0.8,
            // -0.6) and (-0.8, 0.6).
            double sint = halfThickness * Math.Sin(theta);
            double cost = halfThickness * Math.Cos(theta);

            // Each outer pass writes one pair of corners and then walks one pattern entry. Dot
            // lengths are walked on passes where dotStart is true, gap lengths otherwise.
            while (!exit)
            {
                //at the start of a dot the first and fourth point of its block are stored,
                //at its end the second and third

                dotStart = !dotStart;

                if (dotStart)
                {
                    // The start pair goes to slots k and k+3 while the counter advances only to
                    // k+1. The end pair written next then lands in k+1 and k+2, so the four
                    // corners trace the quad's outline: start and end on one side, then end and
                    // start on the other.
                    resultPoints[resultPointCounter++] = new PointF((float)(x1 + sint), (float)(y1 - cost));
                    resultPoints[(resultPointCounter + 2)] = new PointF((float)(x1 - sint), (float)(y1 + cost));
                }
                else
                {
                    // After this pair the counter moves past slot k+3, so the next dot's block
                    // starts at k+4.
                    resultPoints[resultPointCounter++] = new PointF((float)(x1 + sint), (float)(y1 - cost));
                    resultPoints[resultPointCounter] = new PointF((float)(x1 - sint), (float)(y1 + cost));
                    resultPointCounter += 2;
                }

                // laststep is set only when the path ran out inside a dot. The end corners were
                // just written at the current position, which closes that dot's block, and the
                // loop leaves without starting another.
                if (laststep) //we were drawing the last gap, but the line has still not been filled!
                {
                    break;
                }

                //determine dot's end
                float curH = dotLengths[dotIndex] * thickness;

                //we do the following while we didnt use up all our dot length
                //with the current point's stored distance (because we could 
                //have a very large distance and a very small dot length).
                for (remaining = curH; remaining > 0; )
                {

                    //determine if the end of the dot is on the current vector
                    if (remainingDistance >= remaining)
                    {
                        //end of dot is still on current vector
                        x1 += adx * remaining;
                        y1 += ady * remaining;
                        // The current dot or gap ends on this segment. For example, 5 units left
                        // on the segment and 2 wanted moves the position 2 along the direction and
                        // leaves 3 for the next entry.
                        remainingDistance -= remaining;
                        remaining = 0;
                    }
                    else
                    {
                        //no, it is not; we are getting too far, we need to move 
                        //to the next point in the array!
                        if (index == pointCount)
                        {
                            //unless this is the last pair of points and this is a gap
                            //if this is a dot, it will ALWAYS fit into the space is there
                            //so we dont have to bother with situations where this isnt possible
                            if (dotStart)
                            {
                                // The path ran out inside a dot: the next outer pass still writes
                                // its end corners, then the loop stops.
                                laststep = true;
                                break;
                            }
                            else
                            {
                                // The path ran out inside a gap: the last block is already
                                // complete, so the walk stops without starting a new dot.
                                exit = true;
                                break;
                            }
                        }
                        else
                        {
                            //the line wasnt complete yet, so we can find the rest of it on the
                            //next vector.
                            remaining -= remainingDistance;

                            //increase the index counter so we can pop the points for the vectors
                            //we need new data because we finished the current vector's drawing process
                            x1 = p2.X;
                            y1 = p2.Y;
                            // The carry-over continues from the start of the next segment: 2 units
                            // left here and 6 wanted moves to p2 with 4 still to walk. index
                            // advances before the reads below, so they describe the new segment;
                            // on the closing segment p2 wraps to point 0.
                            index++;

                            //get new distance
                            remainingDistance = distances[index];

                            //get new points (p1 and p2!)
                            p1 = points[index];
                            p2 = points[(index < (points.Length - 1) ? (index + 1) : 0)];
                            xd = p2.X - p1.X;
                            yd = p2.Y - p1.Y;
                            adx = (float)(xd / distances[index]);
                            ady = (float)(yd / distances[index]);

                            //get new theta
                            theta = Math.Atan2(yd, xd);

                            //get new sint and cost
                            sint = (float)(halfThickness * Math.Sin(theta));
                            cost = (float)(halfThickness * Math.Cos(theta));
                        }
                    }

                }
                //move on to the next dot length
                dotIndex++;

                //we need to make sure that we do not exceed the array.
                if (dotIndex == dotLengths.Length)
                {
                    // Wrapping to 0 always lands on a dot entry because the pattern length is
                    // even, which matches dotStart becoming true on the next pass.
                    dotIndex = 0;
                }
            }


            // Fully opaque colours are drawn through GDI+ as one pen stroke per dot. Any
            // translucent colour goes instead to the native solid filler, with each quad as its
            // own sub-polygon.
            if (color.A == 255)
            {
                //draw dots(they were stored as a rectangle each)
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    using (Pen p = new Pen(color, thickness))
                    {
                        // Each stroke runs from the midpoint of the start corners (slots i and
                        // i+3) to the midpoint of the end corners (i+1 and i+2). These midpoints
                        // are the path positions themselves, and the pen width restores the
                        // thickness.
                        for (int i = 0; i < resultPoints.Length; i += 4)
                        {
                            PointF start = new PointF(
                                (resultPoints[i].X + resultPoints[i + 3].X) / 2,
                                (resultPoints[i].Y + resultPoints[i + 3].Y) / 2);
                            PointF end = new PointF((resultPoints[i + 1].X + resultPoints[i + 2].X) / 2,
                                (resultPoints[i + 1].Y + resultPoints[i + 2].Y) / 2);
                            GraphicsExtensions.DrawLine(g, p, start, end);
                        }
                    }
                }
            }
            else
            {
                //draw them in a colored polygon
                int[] startIndices = new int[maxDots];

                // startIndices marks every fourth point: for 13 dots it holds 0, 4, 8 and so on up
                // to 48, so the filler treats each block of four as a separate polygon.
                for (int i = 0, j = 0; i < maxDots; i++, j += 4)
                {
                    startIndices[i] = j;
                }

                FillPolygonSolid(bitmap, resultPoints, startIndices, color);
            }
        }


        /// <summary>
        /// Creates a short color from three bytes
        /// </summary>
        public static ushort CreateShortColor(int r, int g, int b)
        {
            // Packs 5 bits of red, 6 of green and 5 of blue into RGB565 by dropping low bits:
            // (255, 128, 64) gives 31<<11 | 32<<5 | 8 = 0xFC08. Inputs above 255 are not clipped,
            // so their extra bits spill into the neighbouring field or are cut off by the final
            // cast.
            return (ushort)((((ushort)r >> 3) << 11) | (((ushort)g >> 2) << 5) | ((ushort)b >> 3));
        }

        /// <summary>
        /// The display's pixel format, used for the bitmaps that are locked and written pixel by
        /// pixel: 16 bpp RGB565 on Windows CE. Elsewhere 32 bpp RGB, because Mono's libgdiplus
        /// can neither lock nor draw into 16 bpp bitmaps.
        /// </summary>
        public static readonly PixelFormat DisplayPixelFormat = Environment.OSVersion.Platform == PlatformID.WinCE
            ? PixelFormat.Format16bppRgb565 : PixelFormat.Format32bppRgb;

        /// <summary>
        /// Writes pixel (x, y) of bitmap data locked in DisplayPixelFormat.
        /// </summary>
        public static unsafe void WriteDisplayPixel(BitmapData data, int x, int y, int r, int g, int b)
        {
            // Stride is in bytes, so the row start is computed on a byte pointer before x is
            // applied in 2- or 4-byte pixel units. Nothing checks x and y against the locked area,
            // and the data must have been locked in DisplayPixelFormat.
            byte* row = (byte*)data.Scan0 + y * data.Stride;
            // The 32 bpp branch forces alpha to 0xFF and packs 8-bit channels, so (255, 128, 64)
            // becomes 0xFFFF8040.
            if (DisplayPixelFormat == PixelFormat.Format16bppRgb565)
                ((ushort*)row)[x] = CreateShortColor(r, g, b);
            else
                ((uint*)row)[x] = 0xFF000000u | (uint)((r << 16) | (g << 8) | b);
        }

        #region Line and Polygon drawing calls
        /// <summary>
        /// Draws a series of (unclosed) lines.
        /// </summary>
        /// <param name="bitmap">A bitmap</param>
        /// <param name="points">An array of points</param>
        /// <param name="color">The color for the line</param>
        /// <param name="thickness">The thickness of the line</param>
        public unsafe static void DrawLines(Bitmap bitmap, PointF[] points, Color color, float thickness)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            // The bitmap is locked in the display format (16 bpp RGB565 on the device), but the
            // pixels are passed as an int pointer together with the stride in bytes. The colour
            // goes over as 32-bit ARGB.
            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            // The native side reads points.Length points from the array and is given a miter of 0.
            NativeSupportCore.DrawLines((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height,
                points, points.Length, thickness, 0, color.ToArgb());
            // A locked bitmap cannot be locked again or drawn on through GDI+, so this unlock must
            // follow the native call.
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Draws a closed polygon
        /// </summary>
        public unsafe static void DrawPolygon(Bitmap bitmap, PointF[] points, Color color, float thickness)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            // Same lock, call and unlock as DrawLines. No closing point is added here; the native
            // DrawPolygon receives the same point list.
            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);

            NativeSupportCore.DrawPolygon((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height,
                points, points.Length, thickness, 0, color.ToArgb());

            bitmap.UnlockBits(bitmapData1);
        }
        #endregion Line and Polygon drawing calls

        /// <summary>
        /// Fills a polygon with the pixels of a source bitmap of the same size
        /// </summary>
        public unsafe static void FillPolygonTexture(Bitmap targetBitmap, PointF[] poly, Bitmap sourceBitmap)
        {
            int width = targetBitmap.Width;
            int height = targetBitmap.Height;

            // Only the destination stride is passed, so the source must share the destination's
            // layout. Equal size plus the same locked format gives that, and a size mismatch
            // throws before anything is locked.
            if (sourceBitmap.Width != width || sourceBitmap.Height != height)
            {
                throw new InvalidOperationException();
            }

            // Both bitmaps are locked in the same display format, so source and destination pixels
            // have the same size.
            BitmapData bitmapData1 = targetBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            BitmapData bitmapData2 = sourceBitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, DisplayPixelFormat);
            int* destinationArray = (int*)bitmapData1.Scan0;
            int* sourceArray = (int*)bitmapData2.Scan0;

            NativeSupportCore.FillPolygonTexture(destinationArray, bitmapData1.Stride, (UInt32)width, (UInt32)height, poly, poly.Length, sourceArray);

            // Unlocked in the reverse order of locking.
            sourceBitmap.UnlockBits(bitmapData2);
            targetBitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Fills a rectangle with a color
        /// </summary>
        public static void FillRectangle(Bitmap bitmap, Rectangle bounds, PelroZoBrush brush)
        {
            // Only the two known brush types draw anything; any other PelroZoBrush fails both
            // checks and the call does nothing.
            if (brush is PelroZoSolidBrush)
            {
                NativeSupport.FillRectangleSolid(bitmap, bounds, (brush as PelroZoSolidBrush).Color);
            }

            if (brush is PelroZoHatchBrush)
            {
                NativeSupport.FillRectangleHatched(bitmap, bounds, (brush as PelroZoHatchBrush).ForeColor, (brush as PelroZoHatchBrush).FillColor);
            }
        }

        /// <summary>
        /// Fills a rectangle with a color
        /// </summary>
        public static unsafe void FillRectangleSolid(Bitmap bitmap, Rectangle bounds, Color color)
        {
            // The whole bitmap is locked rather than just bounds, so the native filler receives
            // both the bitmap size and the rectangle.
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            NativeSupportCore.FillRectangleSolid((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height, bounds.X, bounds.Y, bounds.Width, bounds.Height, color.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Fills a rectangle with a hatchbrush like color
        /// </summary>
        public static unsafe void FillRectangleHatched(Bitmap bitmap, Rectangle bounds, Color foregroundColor, Color backgroundColor)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            NativeSupportCore.FillRectangleHatched((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height, bounds.X, bounds.Y, bounds.Width, bounds.Height, foregroundColor.ToArgb(), backgroundColor.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Fills a closed polygon
        /// </summary>
        public static void FillPolygon(Bitmap bitmap, PointF[] poly, PelroZoBrush brush)
        {
            // As in FillRectangle, a brush of any other type leaves the bitmap untouched.
            if (brush is PelroZoSolidBrush)
            {
                NativeSupport.FillPolygonSolid(bitmap, poly, (brush as PelroZoSolidBrush).Color);
            }

            if (brush is PelroZoHatchBrush)
            {
                NativeSupport.FillPolygonHatched(bitmap, poly, (brush as PelroZoHatchBrush).ForeColor, (brush as PelroZoHatchBrush).FillColor);
            }
        }

        /// <summary>
        /// Fills a polygon
        /// </summary>
        public static void FillPolygon(Bitmap bitmap, PointF[] poly, Int32[] startIndices, PelroZoBrush brush)
        {
            // startIndices lists where each sub-polygon begins inside poly, as in
            // DrawDottedLineCore, where every fourth point starts a new quad.
            if (brush is PelroZoSolidBrush)
            {
                NativeSupport.FillPolygonSolid(bitmap, poly, startIndices, (brush as PelroZoSolidBrush).Color);
            }

            if (brush is PelroZoHatchBrush)
            {
                // The target overload takes the foreground colour, then startIndices, then the
                // background colour, which is a different order from the simple-polygon overload.
                NativeSupport.FillPolygonHatched(bitmap, poly, (brush as PelroZoHatchBrush).ForeColor, startIndices, (brush as PelroZoHatchBrush).FillColor);
            }
        }

        /// <summary>
        /// Draws a simple polygon
        /// </summary>
        public static unsafe void FillPolygonSolid(Bitmap bitmap, PointF[] poly, Color color)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            // IntPtr.Zero and 0 select the single-polygon form of the shared native entry point,
            // with no start index list.
            NativeSupportCore.FillPolygonSolid((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height,
                poly, poly.Length, IntPtr.Zero, 0, color.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Draws a complex polygon.
        /// </summary>
        public static unsafe void FillPolygonSolid(Bitmap bitmap, PointF[] poly, Int32[] startIndices, Color color)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            // The count passed is startIndices.Length, so every entry in the array is taken as a
            // sub-polygon start.
            NativeSupportCore.FillPolygonSolid((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height, 
                poly, poly.Length, startIndices, startIndices.Length, color.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Draws a simple polygon with a hatchbrush-like color
        /// </summary>
        public static unsafe void FillPolygonHatched(Bitmap bitmap, PointF[] poly, Color foregroundColor, Color backgroundColor)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            // Simple-polygon form again: a null index pointer and zero count, with both colours
            // sent as 32-bit ARGB.
            NativeSupportCore.FillPolygonHatched((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height, poly, poly.Length, IntPtr.Zero, 0, foregroundColor.ToArgb(), backgroundColor.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Draws a complex polygon with a hatchbrush-like color.
        /// </summary>
        public static unsafe void FillPolygonHatched(Bitmap bitmap, PointF[] poly, Color foregroundColor, Int32[] startIndices, Color backgroundColor)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            BitmapData bitmapData1 = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, DisplayPixelFormat);
            // Each index in startIndices must point inside poly, since the native side receives
            // only the pointer, the point count and the index count.
            NativeSupportCore.FillPolygonHatched((int*)bitmapData1.Scan0, bitmapData1.Stride, (UInt32)width, (UInt32)height,
                poly, poly.Length, startIndices, startIndices.Length, foregroundColor.ToArgb(), backgroundColor.ToArgb());
            bitmap.UnlockBits(bitmapData1);
        }

        /// <summary>
        /// Builds four step tables for the angle and scale, then has the native Rotate copy the
        /// source into destination data already locked by the caller. The source's width is taken
        /// as its side length and a square of that size is locked, so the source must be at least
        /// that tall. The method always returns 0.
        /// </summary>
        public unsafe double RotateStretchBlt2(Bitmap sourceBitmap, BitmapData destinationBitmapData, Size destinationBitmapSize, Point destinationOrigin, Int32 angle, int scale)
        {
            int bitmapSize = sourceBitmap.Width;
            int targetBitmapSize = bitmapSize * scale;
            // Tables are reallocated only when the scaled side changes; a 10-pixel source at scale
            // 2 needs 20 entries each. Repeat calls at the same size overwrite the existing
            // arrays.
            if (targetBitmapSize != this.targetBitmapSize)
            {
                this.targetBitmapSize = targetBitmapSize;
                xStepW = new int[targetBitmapSize];
                yStepW = new int[targetBitmapSize];
                xStepH = new int[targetBitmapSize];
                yStepH = new int[targetBitmapSize];
            }

            // Row offsets below are multiplied by this width in pixels, not by the byte stride of
            // destinationBitmapData.
            UInt32 width = (UInt32)destinationBitmapSize.Width;
            UInt32 height = (UInt32)destinationBitmapSize.Height;

            // The angle is negated, converted to radians, and its sine and cosine are scaled to
            // the table span targetBitmapSize - 1. At angle 0 with 20 entries, sin is 0 and cos is
            // 19.
            double sin = (Math.Sin(-angle * DEGTORAD) * (targetBitmapSize - 1));
            double cos = (Math.Cos(-angle * DEGTORAD) * (targetBitmapSize - 1));

            // Trace at angle 0 with 20 entries: step = i / 20, so xStepW[19 - i] = (int)(9.5 -
            // 0.95 * i). That gives xStepW[19] = 9 and xStepW[0] = (int)(-8.55) = -8, and every
            // yStepW entry is originY * width. These tables fill backwards, and the sin term is
            // truncated before the origin is added.
            for (int i = 0; i < xStepW.Length; i++)
            {
                float step = (float)i / targetBitmapSize;
                xStepW[targetBitmapSize - 1 - i] = (int)(cos / 2 - cos * step);
                yStepW[targetBitmapSize - 1 - i] = ((int)(sin / 2 - sin * step) + destinationOrigin.Y) * (int)width;
            }

            // The H tables fill forwards. At angle 0, xStepH[i] = (int)(9.5 - 0.95 * i) * width, a
            // whole number of rows, and yStepH[i] is originX, since here the origin is added
            // before truncation. The loop bound is xStepW.Length, which equals all four table
            // lengths.
            for (int i = 0; i < xStepW.Length; i++)
            {
                float step = (float)i / targetBitmapSize;
                xStepH[i] = (int)(cos / 2 - cos * step) * (int)width;
                yStepH[i] = (int)(sin / 2 - sin * step + destinationOrigin.X);
            }

            // The source is locked as 32 bpp, while the other routines in this class lock the
            // display format (16 bpp RGB565 on the device). The destination data must already be
            // locked by the caller.
            BitmapData sourceBitmapData = sourceBitmap.LockBits(
                new Rectangle(0, 0, bitmapSize, bitmapSize), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);

            // The destination pointer comes from data the caller locked and must unlock; only the
            // source lock is taken and released here.
            int* sourceArray = (int*)sourceBitmapData.Scan0;
            int* destinationArray = (int*)destinationBitmapData.Scan0;

            NativeSupportCore.Rotate(destinationArray, sourceArray, width, height, xStepW, yStepW, xStepH, yStepH, targetBitmapSize, scale);

            sourceBitmap.UnlockBits(sourceBitmapData);
            return 0;
        }

        /// <summary>
        /// Static entry to NativeSupportCore.ExecuteCode; the pointer goes through unchanged and
        /// the dispatcher's result comes straight back.
        /// </summary>
        public static int ExecuteCode(IntPtr method)
        {
            return NativeSupportCore.ExecuteCode(method);
        }
    }
}
