/*
 * Collects map labels and the screen areas they must stay clear of, then places and draws all of
 * them in one greedy pass. Callers register obstacles and labels through the Add methods, and each
 * label gets one alignment strategy plus its insertion index. Draw sorts the labels by layer and
 * then by index, and tries each non-empty text line in turn. It sends each line to a placement
 * routine for its strategy type: beside a point, inside or around a circle, above, below or inside
 * a rectangle, or along a polygon edge or arc. Each successful placement adds its area to the
 * shared avoid list, so labels drawn earlier win space over later ones. Draw also creates and
 * disposes the text formats that the drawing helpers use, so those helpers only work while Draw is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Handles the rendering and placement of labels, preventing them from overlapping each other or certain GUI elements.
    /// </summary>
    class LabelContext
    {
        /// <summary>
        /// Occupied areas: the obstacles registered by callers and every label placed so far. Each
        /// entry has a bounding rectangle and may also have a rotated polygon. Nothing in this
        /// class ever removes an entry, so the list keeps growing as Draw places labels.
        /// </summary>
        List<MapSpaceOccupied> avoidRectangles;
        /// <summary>
        /// Labels in insertion order. Draw sorts this list in place before it places anything.
        /// </summary>
        List<MapLabel> labels;

        /// <summary>
        /// Number of circle labels registered at each exact centre point. Draw reads this count to
        /// choose whether the middle or the edge of the circle is tried first.
        /// </summary>
        Dictionary<Point, int> circles;

        /// <summary>
        /// Draw uses only the scaled set for measuring and drawing. In this code the unscaled set
        /// is only handed back through UnscaledFonts.
        /// </summary>
        MapFonts scaledFonts;
        MapFonts unscaledFonts;

        /// <summary>
        /// These formats are created at the start of Draw and disposed at its end. They differ only
        /// in horizontal alignment, and DrawLabel and the polygon-edge placement read them.
        /// </summary>
        TextFormattingInformation textFormatLeft;
        TextFormattingInformation textFormatRight;
        TextFormattingInformation textFormatCenter;

        public LabelContext( MapFonts scaledFonts, MapFonts unscaledFonts )
        {
            this.scaledFonts = scaledFonts;
            this.unscaledFonts = unscaledFonts;

            avoidRectangles = new List<MapSpaceOccupied>();
            labels = new List<MapLabel>();

            circles = new Dictionary<Point, int>();
        }

        /// <summary>
        /// Returns the font used for rendering the map and taking the current zoom level into account.
        /// </summary>
        public MapFonts Fonts
        {
            get { return scaledFonts; }
        }

        /// <summary>
        /// Returns the font used for rendering the map without zoom level considerations.
        /// This font is used as a spare font if the current zoom level produces a font that is unusable, for example if it is too small to read cleanly.
        /// </summary>
        public MapFonts UnscaledFonts
        {
            get { return unscaledFonts; }
        }

        /// <summary>
        /// Adds an obstacle with no polygon. TryOccupySpace(Rectangle) rejects a candidate as soon
        /// as its rectangle intersects such an entry, with no finer polygon test.
        /// </summary>
        public void AddAvoidRectangle( RectangleF bounds )
        {
            avoidRectangles.Add( new MapSpaceOccupied( bounds ) );
        }

        /// <summary>
        /// The hAlign given here must be Left or Right, otherwise DrawRectangleLabelUpOrDown throws
        /// NotSupportedException, which Draw catches and logs. For this strategy type,
        /// DrawLabelWithAlignment reads AlignmentCentre.X as the horizontal alignment and
        /// AlignmentCentre.Y as extra width on each side of the text.
        /// </summary>
        public void AddRectangleVRAirspaceLabel( Rectangle bounds, int labelPadding, int textPadding, TextHAlign hAlign, PelroZoLabel label )
        {
            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreateRectangleVRAirspace( bounds, labelPadding, textPadding, hAlign ) };
            // Storing the list position before the Add gives each label a unique insertion number.
            // CompareLabels uses it to break ties within a layer.
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// The label starts centred above the bounds. If it is blocked it moves further up, at most
        /// two text heights beyond its starting position.
        /// </summary>
        public void AddRectangleUpLabel( Rectangle bounds, PelroZoLabel label )
        {
            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreateRectangleUp( bounds ) };
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// The label starts centred below the bounds. If it is blocked it moves further down, at
        /// most two text heights beyond its starting position.
        /// </summary>
        public void AddRectangleDownLabel( Rectangle bounds, PelroZoLabel label )
        {
            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreateRectangleDown( bounds ) };
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// Unless doNotBlock is set, the point's own bounds become an obstacle at once, so no label
        /// placed later can cover the symbol. This label's own candidates all start at or outside
        /// the bounds' edges, so they do not collide with that obstacle.
        /// </summary>
        public void AddPointLabel( Rectangle pointBounds, PelroZoLabel label, bool doNotBlock )
        {
            if( !doNotBlock ) avoidRectangles.Add( new MapSpaceOccupied( pointBounds ) );
            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreatePoint( pointBounds ) };
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// The per-centre count is updated at Add time, and Draw only reads it afterwards. So every
        /// circle label sees the final count for its centre, however the labels are later sorted.
        /// </summary>
        public void AddCircleLabel( Point centre, int radius, int padding, PelroZoLabel label )
        {
            int index;
            // The first label at a centre stores 1. Each later label at the same centre raises the
            // stored count by one, so three concentric circles end at a count of 3.
            if( !circles.TryGetValue( centre, out index ) ) circles[centre] = 1;
            else circles[centre] = index + 1;

            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreateCircle( centre, radius, padding ) };
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// alignmentPolygon holds screen points. GetSuitablePolygonCurves matches originalGeometry
        /// against it only when both have the same number of points.
        /// </summary>
        public void AddPolygonEdgeLabel( PointF[] alignmentPolygon, Garvelix.Mapping.TwoDimensionalGeometry originalGeometry, int edgePadding, PelroZoLabel label )
        {
            MapLabel mapLabel = MapLabel.FromPelroZoLabel( label );
            mapLabel.Alignment = new MapLabelAlignmentStrategy[] { MapLabelAlignmentStrategy.CreatePolygonEdge( alignmentPolygon, originalGeometry, edgePadding ) };
            mapLabel.Index = labels.Count;
            labels.Add( mapLabel );
        }

        /// <summary>
        /// Lower layers sort first, and within a layer the earlier-added label comes first. Because
        /// placement is first come, first served, this order decides which labels win contested
        /// space.
        /// </summary>
        int CompareLabels( MapLabel label1, MapLabel label2 )
        {
            int cmp = label1.Layer.CompareTo( label2.Layer );
            if( cmp != 0 ) return cmp;
            return label1.Index.CompareTo( label2.Index );
        }

        public void Draw( DrawingContext context, PortableProjection projection )
        {
            textFormatLeft = TextFormattingInformation.CreateFormattingInformation( false, true, StringAlignment.Near, StringAlignment.Near, false );
            textFormatRight = TextFormattingInformation.CreateFormattingInformation( false, true, StringAlignment.Far, StringAlignment.Near, false );
            textFormatCenter = TextFormattingInformation.CreateFormattingInformation( false, true, StringAlignment.Center, StringAlignment.Near, false );

            // Sorting must happen before placement, because each label claims space that every
            // later label then has to avoid.
            labels.Sort( CompareLabels );
            Font font;

            foreach( MapLabel label in labels ) {
                font = scaledFonts.GetFont( label.Font );

                // Strategies are tried in order, and the first one that places any text line stops
                // the search. An exception is logged for that strategy only, so the next strategy
                // and the remaining labels still get their turn.
                foreach( MapLabelAlignmentStrategy strategy in label.Alignment ) {
                    try {
                        if( DrawLabelWithAlignment( context, projection, font, label, strategy ) ) break;
                    } catch( Exception e ) {
                        CrashReporter.LogException( e, "Rendering label " + label.Text );
                    }
                }
            }

            // Exceptions inside the loop are caught for each strategy, so under normal runs the
            // loop finishes and these disposals are reached.
            textFormatLeft.Dispose();
            textFormatRight.Dispose();
            textFormatCenter.Dispose();
        }

        /// <summary>
        /// The entries of label.Text act as alternatives: the first one that can be placed is drawn
        /// and the rest are ignored. Empty strings are skipped. The method returns false when no
        /// entry fits or when every entry is empty.
        /// </summary>
        bool DrawLabelWithAlignment( DrawingContext context, PortableProjection projection, Font font, MapLabel label, MapLabelAlignmentStrategy alignment )
        {

            Size textSize;
            int maxWidth;
            bool singleLine;
            bool retVal;

            foreach( string text in label.Text ) {
                if( text.Length == 0 ) continue;

                // The wrap width is unlimited except in two cases. A circle with a positive radius
                // wraps at its diameter. A VR airspace box wraps at its width minus the padding on
                // both sides minus the extra side width on both sides: width 200, padding 5 and
                // side width 4 give 200 - 10 - 8 = 182.
                maxWidth = int.MaxValue;
                if( alignment.Type == MapLabelAlignmentStrategyType.Circle && alignment.AlignmentRadius > 0 ) maxWidth = alignment.AlignmentRadius * 2;
                else if( alignment.Type == MapLabelAlignmentStrategyType.RectangleVRAirspace ) maxWidth = alignment.AlignmentBounds.Width - alignment.AlignmentPadding * 2 - alignment.AlignmentCentre.Y * 2;

                singleLine = false;
                if( alignment.Type == MapLabelAlignmentStrategyType.PolygonEdge )
                    textSize = IndependentText.MeasureText( context.Graphics, text, font, maxWidth, textFormatCenter );
                else
                    textSize = IndependentText.MeasureText( context.Graphics, text, font, maxWidth, textFormatCenter );

                // The extra side width is added back on both sides, so the placed rectangle, and
                // its background box, leave that margin around the text. For example, a 100-wide
                // text becomes 108 wide.
                if( alignment.Type == MapLabelAlignmentStrategyType.RectangleVRAirspace )
                    textSize.Width += alignment.AlignmentCentre.Y * 2;

                switch( alignment.Type ) {
                    case MapLabelAlignmentStrategyType.Point:
                        retVal = DrawLabelAroundRectangle( context, label, font, singleLine, text, textSize, alignment.AlignmentBounds );
                        break;
                    case MapLabelAlignmentStrategyType.PolygonEdge:
                        retVal = DrawLabelAroundPolygon( context, projection, label, font, text, textSize, alignment.AlignmentPolygon, alignment.AlignmentGeometry, alignment.AlignmentRadius );
                        break;
                    case MapLabelAlignmentStrategyType.Circle:
                        // When only one circle label uses this centre, the middle is tried first
                        // and the edge is the fallback. When several share the centre, the edge is
                        // tried first and the middle only afterwards.
                        if( circles[alignment.AlignmentCentre] == 1 ) {
                            retVal = DrawLabelInCircleMiddle( context, label, font, singleLine, text, textSize, alignment.AlignmentCentre, alignment.AlignmentRadius );
                            if( !retVal )
                                retVal = DrawLabelAroundCircleEdge( context, label, font, singleLine, text, textSize, alignment.AlignmentCentre, alignment.AlignmentRadius, alignment.AlignmentPadding );
                        } else {
                            retVal = DrawLabelAroundCircleEdge( context, label, font, singleLine, text, textSize, alignment.AlignmentCentre, alignment.AlignmentRadius, alignment.AlignmentPadding );
                            if( !retVal )
                                retVal = DrawLabelInCircleMiddle( context, label, font, singleLine, text, textSize, alignment.AlignmentCentre, alignment.AlignmentRadius );
                        }
                        break;
                    case MapLabelAlignmentStrategyType.RectangleDown:
                    case MapLabelAlignmentStrategyType.RectangleUp:
                    case MapLabelAlignmentStrategyType.RectangleVRAirspace:
                        // All three rectangle types use one routine. The alignment passed in is
                        // the cast of AlignmentCentre.X, and only the VR airspace branch inside
                        // the routine reads it.
                        retVal = DrawRectangleLabelUpOrDown( context, label, font, text, singleLine, textSize, alignment.AlignmentBounds, alignment.AlignmentPadding, ( TextHAlign ) alignment.AlignmentCentre.X, alignment.Type );
                        break;
                    default:
                        // An unknown strategy type throws here. Draw catches the exception, logs
                        // it and moves on.
                        throw new NotSupportedException();
                }
                // The first text alternative that places ends the search. A failed alternative
                // leaves nothing in the avoid list, so the next one starts clean.
                if( retVal ) return true;
            }

            return false;
        }

        /// <summary>
        /// Computes a starting rectangle, then slides it vertically off every obstacle until a full
        /// pass finds no overlap, giving up at a type-specific limit. On success it claims the
        /// rectangle, draws an optional background box and draws the text centred inside it.
        /// </summary>
        protected bool DrawRectangleLabelUpOrDown( DrawingContext context, MapLabel label, Font font, string text, bool singleLine, Size textSize, Rectangle alignBounds, int padding, TextHAlign hAlign, MapLabelAlignmentStrategyType type )
        {
            // VR airspace labels move down like RectangleDown, because they start at the top of
            // their bounds. RectangleDown starts just under the bounds, centred horizontally, and
            // RectangleUp starts with its bottom on the bounds' top edge.
            bool down = type == MapLabelAlignmentStrategyType.RectangleDown || type == MapLabelAlignmentStrategyType.RectangleVRAirspace;
            Rectangle rect;
            if( type == MapLabelAlignmentStrategyType.RectangleVRAirspace ) {
                // The padded bounds must hold the text. For example, bounds of 100 by 40 with
                // padding 5 leave 90 by 30.
                if( alignBounds.Width - padding*2 < textSize.Width || alignBounds.Height - padding*2 < textSize.Height )
                    return false;
                // Left puts the top-left corner at the padding inset. Right aligns the rectangle's
                // right edge to the padding inset. Any other alignment throws.
                if( hAlign == TextHAlign.Left )
                    rect = new Rectangle( alignBounds.X + padding, alignBounds.Top + padding, textSize.Width, textSize.Height );
                else if( hAlign == TextHAlign.Right )
                    rect = new Rectangle( alignBounds.Right-textSize.Width - padding, alignBounds.Top+padding, textSize.Width, textSize.Height );
                else
                    throw new NotSupportedException();
            } else if( type == MapLabelAlignmentStrategyType.RectangleDown )
                rect = new Rectangle( alignBounds.X + alignBounds.Width / 2 - textSize.Width / 2, alignBounds.Bottom, textSize.Width, textSize.Height );
            else
                rect = new Rectangle( alignBounds.X + alignBounds.Width / 2 - textSize.Width / 2, alignBounds.Y - textSize.Height, textSize.Width, textSize.Height );

            // The starting position is kept so the Up and RectangleDown limits can measure how far
            // the rectangle has moved.
            Rectangle originalRect = rect;

            bool intersects;
            // Whole passes repeat because moving past one obstacle can create an overlap with an
            // obstacle already checked in the same pass. Math.Max and Math.Min keep the rectangle
            // moving in one direction only, so it never moves back into a spot it has already
            // left.
            do {
                intersects = false;
                foreach( MapSpaceOccupied avoid in avoidRectangles ) {
                    if( rect.IntersectsWith( avoid.Rectangle ) ) {
                        intersects = true;
                        if( down ) {
                            rect.Y = Math.Max( rect.Y, avoid.Rectangle.Bottom );
                            // RectangleDown gives up once the top edge is more than two text
                            // heights below its start. With height 12 and a start at Y 100, it
                            // fails as soon as Y goes past 124. VR airspace gives up when the text
                            // would no longer end inside its bounds.
                            if( type == MapLabelAlignmentStrategyType.RectangleDown && rect.Y > originalRect.Y + rect.Height * 2 ) return false;
                            if( type == MapLabelAlignmentStrategyType.RectangleVRAirspace && rect.Y > alignBounds.Bottom - textSize.Height ) return false;
                        } else {
                            rect.Y = Math.Min( rect.Y, avoid.Rectangle.Y - rect.Height );
                            // Moving up sets the rectangle's bottom to the obstacle's top. It
                            // gives up once the rectangle is more than two text heights above its
                            // start.
                            if( rect.Y < originalRect.Y - rect.Height * 2 ) return false;
                        }
                    }
                }
            } while( intersects );

            // The final rectangle is claimed before drawing, so later labels avoid both the
            // background box and the text.
            avoidRectangles.Add( new MapSpaceOccupied( rect ) );


            // The box is drawn only when the back colour is not fully transparent. Its outline
            // uses the label's text colour.
            if( label.BackColor.A != 0 )
                context.DrawRectangle( rect, new PelroZoSolidBrush( label.BackColor ), new PelroZoPen( label.Color ) );
            // The text is always centred inside the rectangle. hAlign only chose where the
            // rectangle sits.
            DrawLabel( context, text, font, label.Color, TextHAlign.Center, rect, singleLine, textSize, label.ShadowColor );
            return true;
        }

        /// <summary>
        /// Looks for a circle label at the same centre whose radius lies in the band from radius -
        /// textHeight up to, but not including, radius. With radius 50 and height 12, radii 38 to
        /// 49 match. Every registered label counts here, whether it has been placed yet or not.
        /// </summary>
        bool FindCircularLabelWithCentreAndSlightlySmallerRadius( Point centre, int radius, int textHeight )
        {
            foreach( MapLabel label in labels ) {
                foreach( MapLabelAlignmentStrategy strategy in label.Alignment ) {
                    if( strategy.Type == MapLabelAlignmentStrategyType.Circle && strategy.AlignmentCentre == centre &&
                        strategy.AlignmentRadius < radius && strategy.AlignmentRadius >= radius - textHeight )
                        return true;
                }
            }
            return false;
        }

        bool DrawLabelAroundCircleEdge( DrawingContext context, MapLabel label, Font font, bool singleLine, string text, Size textSize, Point centre, int radius, int padding )
        {
            // Normally the text baseline curve is pulled inside the circle by the padding plus
            // half the text height. When a slightly smaller concentric circle exists, it is pushed
            // outside by the same amount instead. With radius 60, padding 3 and height 12, the
            // curve radius is 51 inside or 69 outside.
            if( FindCircularLabelWithCentreAndSlightlySmallerRadius( centre, radius, textSize.Height ) )
                radius += padding + textSize.Height / 2;
            else
                radius -= padding + textSize.Height / 2;

            // Assume half label should be on circle radius inside and half outside; padding goes outside only
            PolygonCurve curve = new PolygonCurve { Centre = centre, Radius = radius, StartAngle = 270, SweepAngle = 180, Length = (float) (radius * Math.PI) };

            // The half circle must be at least 1.5 times the text width. A radius of 51 gives a
            // length of about 160.2, so text up to about 106 wide passes. The half starting at 270
            // degrees is tried first, then the opposite half starting at 90 degrees.
            if( curve.Length >= textSize.Width * 1.5f ) {
                if( TryDrawLabelAlongCurve( context, label, text, font, textSize, curve ) ) return true;

                // Only the start angle changes, so the second try covers the other half of the
                // same ring.
                curve.StartAngle = 90;

                if( TryDrawLabelAlongCurve( context, label, text, font, textSize, curve ) ) return true;
            }

            return false;
        }

        /// <summary>
        /// The fit test compares the diameter with the text width and with the text height
        /// separately. The candidate rectangle is centred on the circle's centre.
        /// </summary>
        bool DrawLabelInCircleMiddle( DrawingContext context, MapLabel label, Font font, bool singleLine, string text, Size textSize, Point centre, int radius )
        {
            return radius * 2 >= textSize.Width && radius * 2 >= textSize.Height
                   && TryDrawLabel( context, text, font, label.Color, TextHAlign.Center, new Rectangle( centre.X - textSize.Width / 2, centre.Y - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor );
        }

        /// <summary>
        /// Approximates the curve with a polyline, then tries three windows of consecutive points
        /// sized to the text: the middle window first, then the start and the end. Any exception is
        /// logged and counts as a failure.
        /// </summary>
        bool TryDrawLabelAlongCurve( DrawingContext context, MapLabel label, string text, Font font, Size textSize, PolygonCurve curve )
        {
            try {
                // Break curve into lines
                int linePointWidth = ( int ) Math.Max( textSize.Height, curve.Radius / 5 );
                // Points are spaced at the larger of the text height and one fifth of the radius,
                // with at least 3 points. With radius 51 and height 12, the spacing is 12, and a
                // length of 160.2 needs 14 points.
                int linePointCount = Math.Max( ( int ) Math.Ceiling( Math.Abs( curve.Length ) / linePointWidth ), 3 );

                PointF[] line = new PointF[linePointCount];
                for( int i = 0; i < line.Length; i++ ) {
                    // Points are spread evenly from StartAngle to StartAngle + SweepAngle. With at
                    // least 3 points, the divisor is never zero.
                    float sweepFactor = ( ( float ) i ) / ( line.Length - 1 );
                    line[i] = PolygonUtilities.GetCirclePoint( curve.Centre, curve.Radius, curve.StartAngle + curve.SweepAngle * sweepFactor );
                }


                // Determine where on curve label should go:
                int sublineLength = Math.Min( ( int ) Math.Ceiling( ( float ) textSize.Width / linePointWidth ) + 1, line.Length );
                // The window holds enough points to cover the text width, plus one, and never more
                // than the full line. With width 100 and spacing 12 it holds 10 points. The same
                // array is overwritten for each attempt. With 14 points, the middle window starts
                // at index min(7 - 5, 4) = 2.
                PointF[] subline = new PointF[sublineLength];

                // Try to fit as much of the text in as possible by picking the middle out of its points?
                // NOTE: don't pass negative startIndex to subline method
                if( TryDrawLabelAlongCurveSubline( context, label, text, font, textSize.Height, line, subline, Math.Min( ( int ) ( line.Length / 2f - sublineLength / 2f ), line.Length - sublineLength ) ) ) return true;

                // Then check start and end
                if( TryDrawLabelAlongCurveSubline( context, label, text, font, textSize.Height, line, subline, 0 ) ) return true;
                // When the window is as long as the line, all three attempts start at index 0 and
                // test the same points.
                if( TryDrawLabelAlongCurveSubline( context, label, text, font, textSize.Height, line, subline, line.Length - subline.Length ) ) return true;

                return false;
            } catch( Exception ex ) {
                CrashReporter.LogException( ex, "Drawing Label \"" + text + "\"" );
                return false;
            }
        }

        /// <summary>
        /// Copies the window out of the line and builds one text-height band around each segment.
        /// The band is claimed only if no segment collides, so a failed try leaves nothing in the
        /// avoid list.
        /// </summary>
        bool TryDrawLabelAlongCurveSubline( DrawingContext context, MapLabel label, string text, Font font, int textHeight, PointF[] line, PointF[] subline, int startIndex )
        {
            Array.Copy( line, startIndex, subline, 0, subline.Length );

            // Get polygon sections
            Point[][] polygons = new Point[subline.Length - 1][];
            for( int i = 0; i < polygons.Length; i++ ) {
                float distance = PolygonUtilities.CalculateDistance( subline[i], subline[i + 1] );
                float angle = PolygonUtilities.GetAngleBetween( subline[i], subline[i + 1] );

                Point p = subline[i].Round();
                Point q = subline[i + 1].Round();
                // p1 is p shifted half the text height at right angles to the segment. The offset
                // from p1 back to p, added and subtracted at both ends, gives a quadrilateral
                // centred on the segment.
                Point p1 = PolygonUtilities.GetCirclePoint( p, textHeight / 2, angle - 90 ).Round();
                int xOffs = p.X - p1.X;
                int yOffs = p.Y - p1.Y;

                polygons[i] = new Point[] {
                    p1, 
                    new Point( q.X - xOffs, q.Y - yOffs ),
                    new Point( q.X + xOffs, q.Y + yOffs ),
                    new Point( p.X + xOffs, p.Y + yOffs )
                };
            }

            // Determine whether polygons don't collide with anything
            Rectangle[] bounds = new Rectangle[polygons.Length];
            // The first collision ends the attempt before anything is added. The bounds found for
            // each segment are kept for the occupancy entries below.
            for( int i = 0; i < polygons.Length; i++ )
                if( DoesRectPolygonIntersectWithAnything( polygons[i], out bounds[i] ) ) return false;

            // If he made it this far, none of the polygons collide with anything - we can draw
            for( int i = 0; i < polygons.Length; i++ )
                avoidRectangles.Add( new MapSpaceOccupied( polygons[i], bounds[i] ) );

            // Text is drawn along the window points in the label's colour. No separate shadow is
            // passed to this call.
            GeographyRendering.DrawTextAlongLine( context, text, font, subline, label.Color, false );
            return true;
        }

        /// <summary>
        /// Tries up to five rotated text rectangles beside one edge, each offset by edgePadding on
        /// the side at angle + 90. The order is: centred on the midpoint, starting near Point1,
        /// ending near Point2, and, for long edges, centred at one third and at two thirds of the
        /// way along. The first one that TryDrawLabel can claim is drawn.
        /// </summary>
        bool TryDrawLabelAgainstPolygonEdge( DrawingContext context, MapLabel label, string text, Font font, Size textSize, PolygonEdge edge, int edgePadding )
        {
            // Get angle of the label (calculate angle between the edge start and end)
            float angle = PolygonUtilities.GetAngleBetween( edge.Point1, edge.Point2 );

            // A vector of text-height length, at right angles to the edge, rounded up component by
            // component. Adding it to the near corners gives the far side of each rectangle.
            PointF radiusVector = PolygonUtilities.GetCirclePoint( PointF.Empty, textSize.Height, angle + 90 );
            Point radiusSubstituteVector = new Point( ( int ) Math.Ceiling( radiusVector.X ), ( int ) Math.Ceiling( radiusVector.Y ) );

            // First try alignment along the middle of the label, independent from its length (not something you'd find in an AIP)

            //     #####→#########
            Point edgePoint = PolygonUtilities.GetCirclePoint( edge.Point1, edge.Distance / 2, angle ).Round();
            // The midpoint of the edge is moved edgePadding away from the edge, toward the label
            // side.
            edgePoint = PolygonUtilities.GetCirclePoint( edgePoint, edgePadding, angle + 90 ).Round();

            // p and q lie half the text width either side of that point, along the edge direction.
            Point p = PolygonUtilities.GetCirclePoint( edgePoint, textSize.Width / 2, angle - 180 ).Round();
            Point q = PolygonUtilities.GetCirclePoint( edgePoint, textSize.Width / 2, angle ).Round();

            // The corners go p, q, q + v, p + v, so corners 0 and 2 are opposite each other.
            // TryDrawLabel averages those two corners to find the centre.
            Point[] rect = new Point[] { p, q, new Point( q.X + radiusSubstituteVector.X, q.Y + radiusSubstituteVector.Y ), new Point( p.X + radiusSubstituteVector.X, p.Y + radiusSubstituteVector.Y ) };
            if( TryDrawLabel( context, text, font, label.Color, label.ShadowColor, rect, textSize, angle, textFormatCenter ) ) return true;

            // The corner is moved diagonally by padding × 1.4. Since cos 45° × 1.4 ≈ 0.99, this is
            // about one padding along the edge and one padding away from it.
            Point edg = PolygonUtilities.GetCirclePoint( edge.Point1, edgePadding * 1.4f, angle + 45 ).Round();

            //        ^
            //     ####→#########
            edgePoint = PolygonUtilities.GetCirclePoint( edg, textSize.Width, angle ).Round();

            rect = new Point[] { edg, edgePoint, new Point( edgePoint.X + radiusSubstituteVector.X, edgePoint.Y + radiusSubstituteVector.Y ), new Point( edg.X + radiusSubstituteVector.X, edg.Y + radiusSubstituteVector.Y ) };
            if( TryDrawLabel( context, text, font, label.Color, label.ShadowColor, rect, textSize, angle, textFormatCenter ) ) return true;

            //     #####→##
            //           ↑
            edg = PolygonUtilities.GetCirclePoint( edge.Point2, edgePadding * 1.4f, angle + 135 ).Round();
            // At the Point2 end, the 135-degree offset moves back along the edge and outward, and
            // the text then extends a full text width back toward Point1.
            edgePoint = PolygonUtilities.GetCirclePoint( edg, textSize.Width, angle + 180 ).Round();

            // The corners start from the far end so that corners 0 and 2 still lie on a diagonal.
            rect = new Point[] { edgePoint, edg, new Point( edg.X + radiusSubstituteVector.X, edg.Y + radiusSubstituteVector.Y ), new Point( edgePoint.X + radiusSubstituteVector.X, edgePoint.Y + radiusSubstituteVector.Y ) };
            if( TryDrawLabel( context, text, font, label.Color, label.ShadowColor, rect, textSize, angle, textFormatCenter ) ) return true;


            // These extra tries apply only to edges longer than twice the text width. An edge of
            // 250 with text 100 wide gives centres at 82.5 and 165 along the edge.
            if( edge.Distance > textSize.Width * 2 ) {
                //     #####↑#########
                //         →
                edg = PolygonUtilities.GetCirclePoint( edge.Point1, edge.Distance * 0.33, angle ).Round();
                edg = PolygonUtilities.GetCirclePoint( edg, edgePadding, angle + 90 ).Round();

                p = PolygonUtilities.GetCirclePoint( edg, textSize.Width / 2, angle - 180 ).Round();
                q = PolygonUtilities.GetCirclePoint( edg, textSize.Width / 2, angle ).Round();
                rect = new Point[] { p, q, new Point( q.X + radiusSubstituteVector.X, q.Y + radiusSubstituteVector.Y ), new Point( p.X + radiusSubstituteVector.X, p.Y + radiusSubstituteVector.Y ) };
                if( TryDrawLabel( context, text, font, label.Color, label.ShadowColor, rect, textSize, angle, textFormatCenter ) ) return true;

                //         ↑
                //     #####→#########
                edg = PolygonUtilities.GetCirclePoint( edge.Point1, edge.Distance * 0.66, angle ).Round();
                edg = PolygonUtilities.GetCirclePoint( edg, edgePadding, angle + 90 ).Round();

                p = PolygonUtilities.GetCirclePoint( edg, textSize.Width / 2, angle - 180 ).Round();
                q = PolygonUtilities.GetCirclePoint( edg, textSize.Width / 2, angle ).Round();
                rect = new Point[] { p, q, new Point( q.X + radiusSubstituteVector.X, q.Y + radiusSubstituteVector.Y ), new Point( p.X + radiusSubstituteVector.X, p.Y + radiusSubstituteVector.Y ) };
                if( TryDrawLabel( context, text, font, label.Color, label.ShadowColor, rect, textSize, angle, textFormatCenter ) ) return true;
            }

            // No landscape for label. Fail.

            return false;
        }

        /// <summary>
        /// Straight edges long enough for the text plus padding on both sides are tried first, in
        /// polygon order. After that, arcs from the original geometry are tried as curves.
        /// </summary>
        bool DrawLabelAroundPolygon( DrawingContext context, PortableProjection projection, MapLabel label, Font font, string text, Size textSize, PointF[] polygon, Garvelix.Mapping.TwoDimensionalGeometry originalGeometry, int edgePadding )
        {
            int edgeCount;
            PolygonEdge[] edges = GetSuitablePolygonEdges( polygon, textSize.Width + edgePadding * 2, out edgeCount );
            for( int i = 0; i < edgeCount; i++ ) {
                if( TryDrawLabelAgainstPolygonEdge( context, label, text, font, textSize, edges[i], edgePadding ) ) return true;
            }

            // Curved text needs a little more room
            textSize.Width = ( int ) ( textSize.Width * 1.05 );
            // textSize is a copy, so widening it by 5% only affects the curve tries: 100 becomes
            // 105.
            foreach( PolygonCurve curve in GetSuitablePolygonCurves( projection, polygon, originalGeometry, textSize, edgePadding ) ) {
                if( TryDrawLabelAlongCurve( context, label, text, font, textSize, curve ) ) return true;
            }

            return false;
        }

        /// <summary>
        /// Claims the rotated polygon first. Only when that succeeds does it draw the text, centred
        /// on the midpoint of corners 0 and 2 and rotated by angle.
        /// </summary>
        bool TryDrawLabel( DrawingContext context, string text, Font font, Color color, Color shadowColor, Point[] polygon, Size textSize, float angle, TextFormattingInformation textFormat )
        {
            if( TryOccupySpace( polygon ) ) {
                PointF centre = new PointF( ( polygon[0].X + polygon[2].X ) / 2f, ( polygon[0].Y + polygon[2].Y ) / 2f );
                AirspaceRendering.LabelAirspaceCore( context, text, centre, textSize, angle, StringAlignment.Center, StringAlignment.Center, font, color, shadowColor, textFormat );
                return true;
            }
            return false;
        }

        /// <summary>
        /// A lazy sequence. It yields curves only when a projection is present, the geometry is a
        /// ComplexGeometry, and that geometry has as many points as the screen polygon, so that the
        /// arc step indices can index into the polygon. Each arc's centre is projected to screen,
        /// and its radius is the distance from that centre to the arc's start point.
        /// </summary>
        IEnumerable<PolygonCurve> GetSuitablePolygonCurves( PortableProjection projection, PointF[] polygon, Garvelix.Mapping.TwoDimensionalGeometry geometryAny, Size textSize, int edgePadding )
        {
            Garvelix.Mapping.ComplexGeometry geometry = geometryAny as Garvelix.Mapping.ComplexGeometry;
            if( projection != null && geometry != null && geometry.GetPoints().Length == polygon.Length ) {
                Garvelix.Mapping.ComplexGeometryStep[] steps = geometry.Steps;
                for( int i = 0; i < steps.Length; i++ ) {
                    Garvelix.Mapping.ComplexGeometryStep step = steps[i];
                    Garvelix.Mapping.ComplexGeometryArcStep arc = step as Garvelix.Mapping.ComplexGeometryArcStep;
                    if( arc != null ) {
                        // This is a curve
                        PointF centre = projection.WorldToLocalPlatform( arc.Point );
                        float radius = PolygonUtilities.CalculateDistance( centre, polygon[arc.StartCalculatedIndex] );

                        float sweepAngle = CalculateSweep( centre, polygon[arc.StartCalculatedIndex], polygon[arc.FinishCalculatedIndex], arc.Clockwise );
                        PolygonCurve curve = new PolygonCurve {
                            Centre = centre,
                            Radius = radius,
                            StartAngle = PolygonUtilities.GetAngleBetween( centre, polygon[arc.StartCalculatedIndex] ),
                            SweepAngle = sweepAngle
                        };

                        // A negative sweep pushes the curve outward and a positive sweep pulls it
                        // inward, each by the padding plus half the text height. That keeps the
                        // text band on one side of the arc.
                        if( sweepAngle < 0 )
                            curve.Radius += edgePadding + textSize.Height / 2;
                        else
                            curve.Radius -= edgePadding + textSize.Height / 2;

                        // The length uses the arc's own radius from before the shift. A radius of
                        // 80 with a sweep of 90 gives 80 × π / 2 ≈ 125.7, which must be at least
                        // the widened text width.
                        curve.Length = radius * ( float ) Math.Abs( sweepAngle ) * ( float ) Math.PI / 180.0f;

                        if( curve.Length >= textSize.Width )
                            yield return curve;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sweep in degrees: positive for clockwise, negative otherwise. With a start
        /// of 30 and a finish of 120, clockwise gives 90 and the other direction gives -(360 + 30 -
        /// 120) = -270. Equal angles give 360 clockwise and 0 otherwise.
        /// </summary>
        float CalculateSweep( PointF centre, PointF from, PointF to, bool clockwise )
        {
            float startAngle = PolygonUtilities.GetAngleBetween( centre, from );
            float finishAngle = PolygonUtilities.GetAngleBetween( centre, to );

            // finishAngle has to be bigger than startAngle because of Math.Atan2
            if( finishAngle < startAngle ) finishAngle += 360;
            // Equal angles are treated as a full turn in the clockwise case.
            if( finishAngle == startAngle ) finishAngle += 360;

            // retrieve correct angle
            float angle = clockwise ? ( float ) ( finishAngle - startAngle ) : -( float ) ( 360 + startAngle - finishAngle );

            return angle;
        }

        /// <summary>
        /// Returns an array as long as the polygon, of which only the first edgeCount entries are
        /// filled. They hold the edges, from previous vertex to current vertex, whose length
        /// truncated to an integer is at least textWidth.
        /// </summary>
        PolygonEdge[] GetSuitablePolygonEdges( PointF[] polygon, int textWidth, out int edgeCount )
        {
            edgeCount = 0;
            PolygonEdge[] edges = new PolygonEdge[polygon.Length];

            // j starts at the last vertex, so the closing edge from the last point back to the
            // first is checked first.
            for( int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++ ) {
                int distance = ( int ) PolygonUtilities.CalculateDistance( polygon[i], polygon[j] );
                if( distance >= textWidth )
                    edges[edgeCount++] = new PolygonEdge { Point1 = polygon[j].Round(), Point2 = polygon[i].Round(), Distance = distance };
            }
            return edges;
        }

        /// <summary>
        /// Eight fixed positions around the point's bounds, tried in order. The first five are on
        /// the right, 4 pixels out and left aligned: centred on the bottom edge, centred on the top
        /// edge, centred vertically, touching below right, and just above. The last three are on
        /// the left, 3 pixels out and right aligned: at the bottom, at the top, and below. The
        /// first free position wins.
        /// </summary>
        bool DrawLabelAroundRectangle( DrawingContext context, MapLabel label, Font font, bool singleLine, string text, Size textSize, Rectangle alignmentBounds )
        {
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Left, new Rectangle( alignmentBounds.Right + 4, alignmentBounds.Bottom - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Left, new Rectangle( alignmentBounds.Right + 4, alignmentBounds.Top - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Left, new Rectangle( alignmentBounds.Right + 4, alignmentBounds.Top + alignmentBounds.Height / 2 - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Left, new Rectangle( alignmentBounds.Right, alignmentBounds.Bottom, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Left, new Rectangle( alignmentBounds.Right + 4, alignmentBounds.Top - textSize.Height, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;

            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Right, new Rectangle( alignmentBounds.Left - textSize.Width - 3, alignmentBounds.Bottom - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Right, new Rectangle( alignmentBounds.Left - textSize.Width - 3, alignmentBounds.Top - textSize.Height / 2, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;
            if( TryDrawLabel( context, text, font, label.Color, TextHAlign.Right, new Rectangle( alignmentBounds.Left - textSize.Width - 3, alignmentBounds.Bottom, textSize.Width, textSize.Height ), singleLine, textSize, label.ShadowColor ) )
                return true;

            return false;
        }

        /// <summary>
        /// The rectangle variant: it claims the space first and draws only when the claim succeeds.
        /// </summary>
        bool TryDrawLabel( DrawingContext context, string text, Font font, Color color, TextHAlign hAlign, Rectangle bounds, bool singleLine, Size textSize, Color shadowColor )
        {
            bool success = TryOccupySpace( bounds );
            if( success ) DrawLabel( context, text, font, color, hAlign, bounds, singleLine, textSize, shadowColor );
            return success;
        }

        Point[] MakePolygon( Rectangle bounds )
        {
            return new Point[] {
                bounds.Location,
                new Point( bounds.Right, bounds.Y ),
                new Point( bounds.Right, bounds.Bottom ),
                new Point( bounds.X, bounds.Bottom)
            };
        }

        /// <summary>
        /// Each occupant's rectangle is tested first as a quick filter. Only occupants that overlap
        /// are tested exactly, using their stored polygon or, if they have none, a polygon built
        /// from their rectangle. bounds is set for the caller whatever the result.
        /// </summary>
        bool DoesRectPolygonIntersectWithAnything( Point[] polygon, out Rectangle bounds )
        {
            bounds = PolygonUtilities.GetPolygonBounds( polygon );

            foreach( MapSpaceOccupied occupied in avoidRectangles ) {
                if( occupied.Rectangle.IntersectsWith( bounds ) ) {
                    Point[] rect = occupied.Polygon ?? MakePolygon( occupied.Rectangle );
                    if( PolygonUtilities.CheckRectRectIntersection( polygon, rect ) ) return true;
                }
            }
            return false;
        }

        bool TryOccupySpace( Point[] polygon )
        {
            Rectangle bounds;
            if( !DoesRectPolygonIntersectWithAnything( polygon, out bounds ) ) {
                avoidRectangles.Add( new MapSpaceOccupied( polygon, bounds ) );
                return true;
            }
            return false;
        }

        /// <summary>
        /// An overlapping occupant with no polygon blocks the candidate at once. Polygon occupants
        /// are tested exactly against the rectangle, which is built at most once. On success the
        /// candidate is stored as a rectangle-only entry.
        /// </summary>
        bool TryOccupySpace( Rectangle bounds )
        {
            Point[] rect = null;

            foreach( MapSpaceOccupied occupied in avoidRectangles ) {
                if( occupied.Rectangle.IntersectsWith( bounds ) ) {
                    if( occupied.Polygon == null ) return false;
                    if( rect == null ) rect = MakePolygon( bounds );
                    if( PolygonUtilities.CheckRectRectIntersection( occupied.Polygon, rect ) ) return false;
                }
            }

            avoidRectangles.Add( new MapSpaceOccupied( bounds ) );
            return true;
        }

        /// <summary>
        /// Left and Right choose their matching format, and anything else uses the centred one.
        /// Text gets a glow when the shadow colour has a non-zero alpha, and is drawn plainly
        /// otherwise.
        /// </summary>
        void DrawLabel( DrawingContext context, string text, Font font, Color color, TextHAlign hAlign, Rectangle bounds, bool singleLine, Size textSize, Color shadowColor )
        {
            TextFormattingInformation format = textFormatCenter;
            if( hAlign == TextHAlign.Left ) format = textFormatLeft;
            else if( hAlign == TextHAlign.Right ) format = textFormatRight;

            if( shadowColor.A != 0 )
                Garvelix.PelroZo.Navigation.Instruments.InstrumentDrawingUtilities.DrawGlowingText( context.Graphics, text, font, bounds, format, color, shadowColor );
            else
                IndependentText.DrawText( context.Graphics, text, font, bounds, format, color );
        }
    }
}
