/*
 * Holds one label's text, colors, layer and font style as public fields. The constructor sets only
 * text, fore color, layer and font style, so the other colors start as Color.Empty and
 * AlternativeText starts as null.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    public class PelroZoLabel
    {
        public Color ForeColor;
        public Color ShadowColor;
        public Color BackColor;
        public Color BorderColor;
        public String Text;
        public String[] AlternativeText;
        public PelroZoFontStyle FontStyle;
        public int Layer;

        public PelroZoLabel(String text, Color color, int layer, PelroZoFontStyle fontStyle)
        {
            Text = text;
            ForeColor = color;
            Layer = layer;
            FontStyle = fontStyle;
        }
    }
}
