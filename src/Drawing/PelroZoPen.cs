/*
 * Describes a line style and turns it into System.Drawing pens. CreateSdp builds the main pen with
 * the matching dash style, and CreateSdpOutline builds a wider pen in the outline color.
 * ShouldDrawOutline tells whether an outline color was given. Thickness is 1 unless a constructor
 * takes it explicitly.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
    class PelroZoPen
    {
        public Color Color;
        public Color OutlineColor;
        public float Thickness;
        public PelroZoDashStyle DashStyle;
        public bool RoundEnds;
        public bool RoundJoins = true;

        private static object sync = new object();

        public PelroZoPen(Color color)
        {
            Color = color;
            Thickness = 1;
        }

        public PelroZoPen(Color color, float thickness)
        {
            Color = color;
            Thickness = thickness;
        }

        public PelroZoPen(Color color, float thickness, Color outlineColor)
        {
            Color = color;
            Thickness = thickness;
            OutlineColor = outlineColor;
        }

        public PelroZoPen(Color color, PelroZoDashStyle dashStyle)
        {
            Color = color;
            DashStyle = dashStyle;
            Thickness = 1;
        }

        /// <summary>
        /// True whenever OutlineColor differs from Color.Empty, its default unless the
        /// three-argument constructor set it.
        /// </summary>
        public bool ShouldDrawOutline
        {
            get
            {
                return OutlineColor != Color.Empty && Color.A >= 0;
            }
        }

        /// <summary>
        /// The outline pen is 2 wider than Thickness for solid lines and 1 wider for dashed ones,
        /// so a 3-thick solid line gets a 5-thick outline.
        /// </summary>
        public Pen CreateSdpOutline()
        {
            Pen pen;
            if (DashStyle == PelroZoDashStyle.Solid)
            {
                pen = new Pen(OutlineColor, Thickness + 2);
            } else
            {
                pen = new Pen(OutlineColor, Thickness + 1);
            }

            return pen;
        }

        public Pen CreateSdp()
        {
            return new Pen(Color, Thickness)
            {
                DashStyle = GetSdpDashStyle()
            };
        }

        /// <summary>
        /// Maps Solid to Solid and every other value to Dash.
        /// </summary>
        private System.Drawing.Drawing2D.DashStyle GetSdpDashStyle()
        {
            return DashStyle == PelroZoDashStyle.Solid ? System.Drawing.Drawing2D.DashStyle.Solid : System.Drawing.Drawing2D.DashStyle.Dash;
        }
    }
}
