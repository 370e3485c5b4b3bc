using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class MapRenderTests
    {
        static readonly EarthPosition Field = new EarthPosition(-1.0, 52.0);

        static Aerodrome Aerodrome()
        {
            return new Aerodrome("EGXX", null, "Testfield", Field, 300, AirfieldPrimaryTrafficType.Mixed, AirfieldOwnership.Civilian,
                AirfieldAvailability.Public, null, null, null, null, null, null, null, null, null, null, null);
        }

        static AirspaceEntity Danger()
        {
            return new AirspaceEntity("EGD999", "EGD999", AirspaceType.DangerArea, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(new[] { new EarthPosition(-0.9, 51.95), new EarthPosition(-0.9, 52.05), new EarthPosition(-0.8, 52.05), new EarthPosition(-0.8, 51.95) }),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
        }

        // The map as AviationMapController builds it: an asynchronous MapControl drawing the data
        // manager's entities through an AviationMapRenderer. The chart's bitmap once drawn.
        static Bitmap Render(DataManager data, MappingOptions options, EarthPosition centre, double scale, out MercatorProjection projection)
        {
            using (Form form = new Form { ClientSize = new Size(400, 300) })
            using (MapControl map = new MapControl(true) { Dock = DockStyle.Fill })
            {
                map.MapData = data.MapData;
                AviationMapRenderer renderer = new AviationMapRenderer(map.Renderer, data, new Host(), options, new NotamMappingOptions());
                form.Controls.Add(map);
                form.Show();
                map.Projection.Scale = scale;
                map.Projection.CentrePoint = centre;
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                while ((map.PrimaryMap == null || map.PrimaryMap.Job.Projection.Scale != map.Projection.Scale) && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                renderer.Dispose();
                projection = map.PrimaryMap.Job.Projection;
                return new Bitmap(map.PrimaryMap.Layer);
            }
        }

        // Pixels within the box that are (nearly) the colour.
        static int Count(Bitmap bitmap, Rectangle box, Color color)
        {
            int n = 0;
            box.Intersect(new Rectangle(Point.Empty, bitmap.Size));
            for (int x = box.Left; x < box.Right; x++)
                for (int y = box.Top; y < box.Bottom; y++)
                {
                    Color c = bitmap.GetPixel(x, y);
                    if (Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B) < 40)
                        n++;
                }
            return n;
        }

        [Theory]
        [InlineData(ChartStyle.PelroZo2)]
        [InlineData(ChartStyle.UKCaa)]
        public void ChartDrawsTheAerodromeLabelAndAirspaceOutlineInTheStylesColours(ChartStyle style)
        {
            DataManager data = new DataManager(new Host(), new MessageLog(), ".", ".", ".");
            Aerodrome field = Aerodrome();
            AirspaceEntity danger = Danger();
            data.WaypointManager.AerodromeManager.AddLooseItems(new[] { field });
            data.AirspaceManager.AddLooseItems(new[] { danger });
            Obstruction mast = new Obstruction("Mast", new EarthPosition(-1.05, 51.97), ObstructionType.Mast, 800, 1200, ObstructionLit.Lit, 1);
            data.MapData.AddSource(() => new Entity[] { mast });
            MappingOptions options = new MappingOptions();
            ChartRenderer saved = ChartRenderer.Current;
            try
            {
                options.ChartStyle4 = style;
                MercatorProjection projection;
                using (Bitmap chart = Render(data, options, Field, 250000, out projection))
                {
                    Color label = ChartRenderer.Current.CreateEntityLabel(field).ForeColor;
                    Color outline = ChartRenderer.Current.CreateAirspaceOutlinePen(danger, (float)projection.PixelsPerMile / 8).Color;
                    Point at = Point.Round(projection.WorldToLocal(Field));
                    Assert.InRange(Count(chart, new Rectangle(at.X + 4, at.Y - 15, 90, 35), label), 20, 400);
                    // The area's west side runs down the chart, in the style's outline colour.
                    Point west = Point.Round(projection.WorldToLocal(new EarthPosition(-0.9, 52.0)));
                    Assert.True(Count(chart, new Rectangle(west.X - 4, west.Y - 40, 8, 80), outline) >= 80);
                    Point foot = Point.Round(projection.WorldToLocal(mast.Position));
                    Assert.True(Count(chart, new Rectangle(foot.X - 10, foot.Y - 40, 20, 40), ChartRenderer.Current.ObstructionColor) >= 20);
                    // Away from them the chart is plain sea.
                    Assert.Equal(900, Count(chart, new Rectangle(at.X - 15, at.Y + 80, 30, 30), ChartRenderer.Current.SeaColor));
                }
            }
            finally
            {
                ChartRenderer.Current = saved;
            }
        }

        private class Host : IDataManagerHost
        {
            public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file) { return true; }
            public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers) { return true; }
            public void EnqueueOperation(PelroZoAction operation, bool immediate) { operation(); }
            public bool RunOnUIThread(PelroZoAction operation) { operation(); return true; }
        }
    }
}
