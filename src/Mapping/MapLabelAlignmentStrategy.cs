/*
 * Describes one way to place a map label relative to a feature. Each factory sets Type and only
 * the fields that strategy uses, leaving the rest at default values, so code that reads a strategy
 * must go by Type to know which fields hold data. Two of the factories store values in fields
 * whose names describe something else.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System.Drawing;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Drawing;

    internal struct MapLabelAlignmentStrategy
    {
        public MapLabelAlignmentStrategyType Type;
        public Rectangle AlignmentBounds;
        public PointF[] AlignmentPolygon;
        public TwoDimensionalGeometry AlignmentGeometry;
        public Point AlignmentCentre;
        public int AlignmentRadius;
        public int AlignmentPadding;

        /// <summary>
        /// A point strategy keeps only the bounds of the point.
        /// </summary>
        public static MapLabelAlignmentStrategy CreatePoint(Rectangle pointBounds)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.Point;
            result.AlignmentBounds = pointBounds;
            return result;
        }

        /// <summary>
        /// A circle strategy keeps its centre, radius and padding; the bounds and polygon stay
        /// empty.
        /// </summary>
        public static MapLabelAlignmentStrategy CreateCircle(Point centre, int radius, int padding)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.Circle;
            result.AlignmentCentre = centre;
            result.AlignmentRadius = radius;
            result.AlignmentPadding = padding;
            return result;
        }

        public static MapLabelAlignmentStrategy CreatePolygonEdge(PointF[] polygon, TwoDimensionalGeometry originalGeometry, int padding)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.PolygonEdge;
            result.AlignmentPolygon = polygon;
            result.AlignmentGeometry = originalGeometry;
            // Polygon-edge padding goes into AlignmentRadius, not AlignmentPadding, so code that
            // reads this strategy must take the padding from there.
            result.AlignmentRadius = padding;
            return result;
        }

        /// <summary>
        /// The Up and Down strategies differ only in Type; both store just the bounds.
        /// </summary>
        public static MapLabelAlignmentStrategy CreateRectangleUp(Rectangle bounds)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.RectangleUp;
            result.AlignmentBounds = bounds;
            return result;
        }

        public static MapLabelAlignmentStrategy CreateRectangleDown(Rectangle bounds)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.RectangleDown;
            result.AlignmentBounds = bounds;
            return result;
        }

        public static MapLabelAlignmentStrategy CreateRectangleVRAirspace(Rectangle bounds, int labelPadding, int textPadding, TextHAlign hAlign)
        {
            MapLabelAlignmentStrategy result = new MapLabelAlignmentStrategy();
            result.Type = MapLabelAlignmentStrategyType.RectangleVRAirspace;
            result.AlignmentBounds = bounds;
            result.AlignmentPadding = labelPadding;
            // AlignmentCentre is used as a pair here: X holds the horizontal text alignment cast
            // to int and Y holds the text padding, while the label padding goes into
            // AlignmentPadding.
            result.AlignmentCentre = new Point((int)hAlign, textPadding);
            return result;
        }
    }
}
