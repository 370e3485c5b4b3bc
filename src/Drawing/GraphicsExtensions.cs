/*
 * Drawing and geometry helpers written as extension methods: a single-delimiter string split,
 * RectangleF inflation and hit tests, text measurement through the native DrawText call, and
 * float-coordinate wrappers that round values before calling the Graphics instance methods.
 * MeasureString is the only member that works with native handles. It borrows the Graphics HDC,
 * selects a font into it, and then restores and releases everything before it returns. The
 * remaining methods are pure value computations or thin forwards to Graphics.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	static class GraphicsExtensions
	{
        /// <summary>
        /// Win32 DrawText format flags: DT_CALCRECT computes the text rectangle without painting,
        /// and DT_WORDBREAK wraps lines at the rectangle width. MeasureString combines the two.
        /// </summary>
        const int DT_CALCRECT = 0x0400; // DT_CALCRECT	
        const int DT_WORDBREAK = 0x0010;	// DT_WORDBREAK
        const int DT_EDITCONTROL = 0x2000;	// DT_EDITCONTROL

        [DllImport("coredll.dll")]
        static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("coredll.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        [DllImport("coredll.dll")]
        static extern int DrawText(
                   IntPtr hdc,
                   string lpStr,
                   int nCount,
                   ref Rect lpRect,
                   int wFormat);

        /// <summary>
        /// Matches the Win32 RECT layout (left, top, right, bottom as 32-bit ints) so it can be
        /// passed by reference to DrawText, which makes the field order part of the marshalled
        /// layout.
        /// </summary>
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Copies edges rather than size, so Rectangle(0,0,100,50) becomes Left 0, Top 0, Right
            /// 100, Bottom 50.
            /// </summary>
            public Rect(Rectangle r)
            {
                this.Left = r.Left;
                this.Top = r.Top;
                this.Bottom = r.Bottom;
                this.Right = r.Right;
            }
        }

        #region -> GraphicsExtensions 2.0 Replicated Methods <-

        /// <summary>
        /// Splits on exactly one delimiter string. It scans with a rolling sum-of-characters hash
        /// as a cheap prefilter and confirms each candidate with Substring, so matches are found in
        /// one pass from left to right.
        /// </summary>
        public static string[] Split(this string s, string[] delimeters, StringSplitOptions options)
        {
            if (s == null)
            {
                throw new ArgumentNullException("stringToBeSplitted is null.");
            }
            if (delimeters == null)
            {
                throw new ArgumentNullException("delimeter is null.");
            }
            // Only a single delimiter is supported; an array of any other length, including an
            // empty one, throws.
            if (delimeters.Length != 1)
            {
                throw new InvalidOperationException();
            }

            string delimeter = delimeters[0];

            int hashDelimeter = 0;
            int hashSubString = 0;
            int lengthDelimeter = delimeter.Length;
            int length = s.Length;
            // Empty input, an empty delimiter, or input shorter than the delimiter cannot be split
            // and comes back as a one-element array holding s.
            if (lengthDelimeter == 0 || length == 0 || length < lengthDelimeter)
            {
                return new string[] { s };
            }

            var charDelimeter = delimeter.ToCharArray();
            var charString = s.ToCharArray();

            List<string> resultArray = new List<string>();
            int iIndex;



            // Seeds both hashes with the sum of the first lengthDelimeter characters, so
            // hashSubString describes the window that starts at index 0.
            for (iIndex = 0; iIndex < lengthDelimeter; iIndex++)
            {
                hashDelimeter += charDelimeter[iIndex];
                hashSubString += charString[iIndex];
            }
            int i = 0;
            // Each step tests the window that starts at iIndex, then slides it one character right
            // by adding the entering character and subtracting the leaving one. Tracing "a,b" with
            // ",": at 0 the sums differ and the hash slides to ','; at 1 the sums and the text
            // match, so "a" is added and i becomes 2.
            for (iIndex = i; iIndex < length - lengthDelimeter; iIndex++)
            {
                // iIndex >= i stops a match that overlaps the previous delimiter from being taken.
                // Equal sums alone are not enough, because different strings can share a sum, so
                // Substring confirms the match.
                if (iIndex >= i && hashDelimeter == hashSubString && s.Substring(iIndex, lengthDelimeter) == delimeter)
                {
                    resultArray.Add(s.Substring(i, iIndex - i));
                    i = iIndex + lengthDelimeter;
                }

                hashSubString += charString[iIndex + lengthDelimeter] - charString[iIndex];
            }
            // The last window is tested outside the loop because sliding past it would read beyond
            // the end. A match here means s ends with the delimiter, so the part before it and an
            // empty trailing element are added: "a," gives ["a", ""]. Otherwise the rest from i is
            // the final part: "a,b" gives ["a", "b"].
            if (length - lengthDelimeter >= i && hashDelimeter == hashSubString && s.Substring(length - lengthDelimeter, lengthDelimeter)
                                                  == delimeter)
            {
                resultArray.Add(s.Substring(i, length - lengthDelimeter - i));
                resultArray.Add("");
            }
            else
            {
                resultArray.Add(s.Substring(i, length - i));

            }

            return resultArray.ToArray();
        }

        /// <summary>
        /// Grows the rectangle by x on the left and right and by y on the top and bottom, and
        /// negative values shrink it. (10,10,20,20) with x 2 and y 3 gives (8,7,24,26). RectangleF
        /// is a struct passed by value, so the caller's variable is unchanged.
        /// </summary>
        public static RectangleF InflateRect(this RectangleF rect, float x, float y)
        {
            rect.X -= x;
            rect.Y -= y;
            rect.Width += x + x;
            rect.Height += y + y;
            return rect;
        }

        /// <summary>
        /// Measures text by having DrawText compute its bounding rectangle without painting, with
        /// lines wrapped at limits.Width. The result is the width and height of that computed
        /// rectangle.
        /// </summary>
        public static SizeF MeasureString(this Graphics graphics, string text, Font font, Size limits)
        {
            IntPtr hDC = graphics.GetHdc();
            IntPtr hFont = font.ToHfont();
            
            // The previously selected object is kept so it can be selected back before the font is
            // deleted, because a font still selected into a DC must not be deleted.
            IntPtr hOld = SelectObject(hDC, hFont);
            
            Rect rect = new Rect(new Rectangle(0, 0, limits.Width, limits.Height));
            int iFormat = DT_WORDBREAK | DT_CALCRECT;
            DrawText(hDC, text, text.Length, ref rect, iFormat);
            SizeF size = new SizeF(rect.Right - rect.Left, rect.Bottom - rect.Top);

            // Cleanup runs in reverse order of acquisition: the old object is restored, the font
            // handle created by ToHfont is deleted, and the HDC is released back to Graphics.
            SelectObject(hDC, hOld);
            DeleteObject(hFont);
            graphics.ReleaseHdc(hDC);

            return size;
        }

        /// <summary>
        /// Half-open test: points on the left and top edges are inside, and points on the right and
        /// bottom edges are outside. For bounds (0,0,10,10), (0,0) is inside and (10,5) is outside.
        /// </summary>
        public static bool Contains(this RectangleF bounds, PointF position)
        {
            return position.X >= bounds.X && position.X < bounds.Right && position.Y >= bounds.Y && position.Y < bounds.Bottom;
        }

        /// <summary>
        /// Uses strict comparisons, so rectangles that only share an edge do not intersect:
        /// (0,0,10,10) and (10,0,5,5) fail on 10 &lt; 10.
        /// </summary>
        public static bool IntersectsWith(this RectangleF r, RectangleF rect)
        {
            return rect.X < r.X + r.Width && r.X < rect.X + rect.Width && rect.Y < r.Y + r.Height && r.Y < rect.Y + rect.Height;
        }

        /// <summary>
        /// Applies the same half-open rule as the PointF overload, comparing integer coordinates
        /// against float edges.
        /// </summary>
        public static bool Contains(this RectangleF rect, Int32 x, Int32 y)
        {
            return x >= rect.X && x < rect.Right && y >= rect.Y && y < rect.Bottom;
        }

        /// <summary>
        /// It is incorrect to call this method while the Graphics is using the Hdc.
        /// </summary>
        public static void FillEllipse(this Graphics graphics, Brush brush, RectangleF bounds)
        {
            // Rounds the bounds with Round() and hands them to the Graphics instance method;
            // FillRectangle and DrawEllipse below do the same.
            graphics.FillEllipse(brush, bounds.Round());
        }

        /// <summary>
        /// It is incorrect to call this method while the Graphics is using the Hdc.
        /// </summary>
        public static void FillRectangle(this Graphics graphics, Brush brush, RectangleF bounds)
        {
            graphics.FillRectangle(brush, bounds.Round());
        }

        /// <summary>
        /// Each value goes through Math.Round, which rounds halves to even (2.5 gives 2, 3.5 gives
        /// 4). The values are passed in order as the x, y, width and height of the integer Graphics
        /// overload, so x2 and y2 act as a size, not a second corner.
        /// </summary>
        public static void DrawRectangle(this Graphics graphics, Pen pen, float x1, float y1, float x2, float y2)
        {
            graphics.DrawRectangle(pen, (int)Math.Round(x1), (int)Math.Round(y1), (int)Math.Round(x2), (int)Math.Round(y2));
        }

        /// <summary>
        /// Uses the same rounding and argument order as DrawRectangle, so x2 and y2 become width
        /// and height.
        /// </summary>
        public static void FillRectangle(this Graphics graphics, Brush brush, float x1, float y1, float x2, float y2)
        {
            graphics.FillRectangle(brush, (int)Math.Round(x1), (int)Math.Round(y1), (int)Math.Round(x2), (int)Math.Round(y2));
        }

        public static void DrawLine(this Graphics graphics, Pen pen, PointF start, PointF finish)
        {
            // Forwards to the float overload so that its NaN checks also apply to points.
            DrawLine(graphics, pen, start.X, start.Y, finish.X, finish.Y);
        }

        public static void FillPolygon(this Graphics graphics, Brush brush, PointF[] points)
        {
            // The input array is left untouched; each point is rounded into a new array of the
            // same length, and DrawPolygon and DrawLines repeat this pattern.
            Point[] roundPoints = new Point[points.Length];
            for (int i = 0; i < roundPoints.Length; i++)
            {
                roundPoints[i] = points[i].Round();
            }
            graphics.FillPolygon(brush, roundPoints);
        }

        public static void DrawPolygon(this Graphics graphics, Pen pen, PointF[] points)
        {
            Point[] roundPoints = new Point[points.Length];
            for (int i = 0; i < roundPoints.Length; i++)
            {
                roundPoints[i] = points[i].Round();
            }
            graphics.DrawPolygon(pen, roundPoints);
        }

        public static void DrawLines(this Graphics graphics, Pen pen, PointF[] points)
        {
            Point[] roundPoints = new Point[points.Length];
            for (int i = 0; i < roundPoints.Length; i++)
            {
                roundPoints[i] = points[i].Round();
            }
            graphics.DrawLines(pen, roundPoints);
        }

        public static void DrawLine(this Graphics graphics, Pen pen, float x1, float y1, float x2, float y2)
        {
            // NaN is rejected before rounding because Math.Round keeps NaN, and C# gives no
            // defined result when NaN is cast to int.
            if (Single.IsNaN(x1))
                throw new ArgumentException("x1 cannot be NaN");

            if (Single.IsNaN(y1))
                throw new ArgumentException("y1 cannot be NaN");

            if (Single.IsNaN(x2))
                throw new ArgumentException("x2 cannot be NaN");

            if (Single.IsNaN(y2))
                throw new ArgumentException("y2 cannot be NaN");

            graphics.DrawLine(pen, (int)Math.Round(x1), (int)Math.Round(y1), (int)Math.Round(x2), (int)Math.Round(y2));
        }

        public static void DrawEllipse(this Graphics graphics, Pen pen, RectangleF bounds)
        {
            graphics.DrawEllipse(pen, bounds.Round());
        }

        #endregion
	}
}
