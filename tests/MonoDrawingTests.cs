using System.Drawing;
using System.Drawing.Imaging;
using Garvelix.PelroZo.Drawing;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    // The device draws in 16 bpp RGB565, which Mono's libgdiplus can neither lock nor draw into.
    public class MonoDrawingTests
    {
        [Fact]
        public void TitleBarGradientRunsFromItsStartColourToItsEndColour()
        {
            Color start = Color.FromArgb(0, 64, 128), end = Color.FromArgb(200, 64, 28);
            using (Bitmap vertical = ColorUtility.CreateLinearGradientBitmap(101, false, start, end))
            using (Bitmap horizontal = ColorUtility.CreateLinearGradientBitmap(101, true, start, end))
            {
                Assert.Equal(new Size(1, 101), vertical.Size);
                Assert.Equal(start.ToArgb(), vertical.GetPixel(0, 0).ToArgb());
                // The last pixel stops one step short of the end colour: 100 / (101 / 200) = 198.
                Assert.Equal(Color.FromArgb(198, 64, 29).ToArgb(), vertical.GetPixel(0, 100).ToArgb());
                Assert.Equal(vertical.GetPixel(0, 50).ToArgb(), horizontal.GetPixel(50, 0).ToArgb());
            }
        }

        [Fact]
        public void FilledPolygonOnAMapLayerKeepsItsOutline()
        {
            // MapRenderer's layers are 32 bpp premultiplied; the fill locks them in the display
            // format before the native routine runs.
            using (Bitmap layer = new Bitmap(20, 20, PixelFormat.Format32bppPArgb))
            using (Graphics graphics = Graphics.FromImage(layer))
            {
                DrawingContext context = new DrawingContext(graphics, layer);
                PointF[] square = { new PointF(2, 2), new PointF(17, 2), new PointF(17, 17), new PointF(2, 17) };
                context.DrawPolygon(square, new PelroZoSolidBrush(Color.Blue), new PelroZoPen(Color.Red, 1));
                Assert.Equal(Color.Red.ToArgb(), layer.GetPixel(10, 2).ToArgb());
            }
        }
    }
}
