/*
 * Holds a label's drawing data as a plain value: alignment strategies, colours, font, layer, index
 * and an array of candidate texts. FromPelroZoLabel copies a label's style, puts its main text
 * first and the alternative texts after it. Alignment and Index are left at their defaults.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System.Drawing;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.PelroZo.Drawing;
    using System;
    using Garvelix.Mapping;

    internal struct MapLabel
    {
        public MapLabelAlignmentStrategy[] Alignment;
        public Color Color;
        public Color ShadowColor;
        public Color BackColor;
        public string[] Text;
        public PelroZoFontStyle Font;
        public int Layer;
        public int Index;

        public static MapLabel FromPelroZoLabel(PelroZoLabel label)
        {
            MapLabel mapLabel = new MapLabel()
            {
                Font = label.FontStyle,
                Color = label.ForeColor,
                ShadowColor = label.ShadowColor,
                Layer = label.Layer,
                BackColor = label.BackColor,
            };
            if (label.AlternativeText == null)
            {
                mapLabel.Text = new string[] { label.Text };
            }
            else
            {
                // With two alternatives the array has three elements: the main text at index 0 and
                // the alternatives at 1 and 2.
                mapLabel.Text = new string[label.AlternativeText.Length + 1];
                mapLabel.Text[0] = label.Text;
                Array.Copy(label.AlternativeText, 0, mapLabel.Text, 1, label.AlternativeText.Length);
            }
            return mapLabel;
        }
    }
}
