/*
 * Wraps fill settings in small classes that each build a System.Drawing Brush on demand through
 * CreateSdb. The solid variant makes its brush from its single color, while the hatch variant
 * stores a style and two colors but throws NotSupportedException when asked for a brush.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    abstract class PelroZoBrush
    {
        abstract public Brush CreateSdb();
    }

    class PelroZoHatchBrush : PelroZoBrush
    {
        public PelroZoHatchStyle HatchStyle;
        public Color ForeColor;
        public Color FillColor;

        public PelroZoHatchBrush(PelroZoHatchStyle hatchStyle, Color foreColor, Color fillColor)
        {
            HatchStyle = hatchStyle;
            ForeColor = foreColor;
            FillColor = fillColor;
        }

        public override Brush CreateSdb()
        {
            throw new NotSupportedException();
        }
    }

    class PelroZoSolidBrush : PelroZoBrush
    {
        public Color Color;
        public PelroZoSolidBrush(Color color)
        {
            Color = color;
        }

        public override Brush CreateSdb()
        {
            // Each call returns a new SolidBrush, which the caller owns and should dispose.
            return new SolidBrush(Color);
        }
    }
}
