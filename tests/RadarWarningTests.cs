using System;
using System.Drawing;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    // The virtual radar (ApproachingFeaturesData) of the environment the program builds, flown by
    // its GPS simulator, and the warnings it gives.
    public class RadarWarningTests
    {
        // A 2800 ft mast on the track 6 nm ahead of the aircraft at 1700 ft: the bar warns of it
        // with the altitude that clears it, and the map's warning overlay draws the red arrow with
        // its tip on the mast.
        [Fact]
        public void ObstructionAheadWarnsOnTheBarAndTheMapDrawsItsArrow()
        {
            using (ProgramStart program = new ProgramStart())
            {
                NavigationServices services = program.Environment.InFlightServices;
                EarthPosition at = RhumbLine.CalculatePosition(WarningTests.Home, 90, 6);
                Obstruction mast = new Obstruction("Mast", at, ObstructionType.Mast, 2000, 2800, ObstructionLit.Lit, 1);
                program.Environment.DataManager.ObstructionManager.AddLooseItems(new[] { mast });
                program.Environment.Options.AircraftDisplayOptions.FollowEnabled = false;

                WarningTests.StartSimulator(program.Environment, 360, 90);

                Assert.True(program.Until(() => services.WarningService.Warning is ObstructionWarning, 10));
                ObstructionWarning warning = (ObstructionWarning)services.WarningService.Warning;
                Assert.Same(mast, warning.PassedEntity.Entity);
                Assert.Equal(3800, warning.RecommendedAltitude);
                string header, detail;
                PelroZoWarningColors colors;
                bool dismiss, information;
                WarningService.GetWarningParameters(warning, services.NavigationData, out header, out detail, out colors, out dismiss, out information);
                Assert.Equal("Obstruction Ahead", header);
                Assert.Contains("Mast", detail);

                MapControl map = program.Form.Map;
                map.Projection.CentrePoint = at;
                map.Projection.Scale = 500000;
                MapOverlay overlay = (MapOverlay)typeof(AviationMapController).GetField("warningsOverlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.MapController);
                Color edge = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);
                using (Bitmap bitmap = new Bitmap(map.ClientSize.Width, map.ClientSize.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    overlay.Draw(new DrawingContext(graphics, bitmap), map.Projection, null, false);
                    // The arrow's edge runs through its tip on the mast.
                    Point tip = Point.Round(map.Projection.WorldToLocalPlatform(at));
                    int near = 0;
                    for (int x = tip.X - 3; x <= tip.X + 3; x++)
                        for (int y = tip.Y - 3; y <= tip.Y + 3; y++)
                            if (bitmap.GetPixel(x, y).ToArgb() == edge.ToArgb())
                                near++;
                    Assert.True(near > 0);
                }
            }
        }
    }
}
