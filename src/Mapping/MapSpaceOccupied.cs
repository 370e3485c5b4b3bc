/*
 * Records a map area that is already taken, as an integer rectangle with an optional polygon
 * outline; the rectangle-only constructors leave Polygon null.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System;
    using System.Drawing;
    using Garvelix.PelroZo.Drawing;

    internal struct MapSpaceOccupied
    {
        public Rectangle Rectangle;
        public Point[] Polygon;

        public MapSpaceOccupied(Point[] polygon, Rectangle rectangle)
        {
            this.Polygon = polygon;
            this.Rectangle = rectangle;
        }

        public MapSpaceOccupied(Rectangle rectangle)
        {
            this.Rectangle = rectangle;
            this.Polygon = null;
        }

        public MapSpaceOccupied(RectangleF rectangle)
        {
            // Any OverflowException from rounding is rethrown wrapped, with the rectangle's values
            // as the message, so the failing coordinates appear in the error.
            try
            {
                this.Rectangle = Rectangle.Round(rectangle);
            }
            catch (OverflowException exception)
            {
                throw new Exception(rectangle.ToString(), exception);
            }
            this.Polygon = null;
        }
    }
}
