using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using MenuItem = Garvelix.PelroZo.UI.MenuItem;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class HostTests
    {
        // An item of the main window's start menu, by the texts of the items leading to it.
        internal static MenuItem StartMenuItem(ProgramStart program, params string[] texts)
        {
            MenuItem item = (MenuItem)typeof(FlightDisplay).GetField("startMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
            foreach (string text in texts)
                item = item.SubItems.Single(i => i.Text == text);
            return item;
        }

        // Row y of the old page is (255, y, 0), of the new page (0, y, 255).
        private static Bitmap Page(bool newPage, int size)
        {
            Bitmap bitmap = new Bitmap(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    bitmap.SetPixel(x, y, newPage ? Color.FromArgb(0, y, 255) : Color.FromArgb(255, y, 0));
            return bitmap;
        }

        [Fact]
        public void PageSlideScrollsTheOldPageUpAndBringsTheNewOneInBelow()
        {
            const int size = 200;
            using (Form window = new Form())
            using (Bitmap oldPage = Page(false, size))
            using (Bitmap newPage = Page(true, size))
            {
                window.FormBorderStyle = FormBorderStyle.None;
                window.StartPosition = FormStartPosition.Manual;
                window.Location = new Point(0, 0);
                window.ClientSize = new Size(size, size);
                window.Show();
                Application.DoEvents();

                BitmapAnimationTools.AnimateBitmaps(window, oldPage, newPage, true, 300);

                using (Bitmap screen = BitmapAnimationTools.TakeScreenshot(window))
                {
                    // The new page has come in by 'offset' rows: the screen shows the old page's
                    // rows from offset up, then the new page's rows from 0, each row in order.
                    int offset = 0;
                    while (offset < size && screen.GetPixel(size / 2, size - 1 - offset).B == 255)
                        offset++;
                    Assert.True(offset >= size / 2, "new page came in by " + offset + " rows");
                    for (int y = 0; y < size; y++)
                    {
                        Color expected = y < size - offset
                            ? oldPage.GetPixel(size / 2, y + offset)
                            : newPage.GetPixel(size / 2, y - (size - offset));
                        Assert.Equal(expected.ToArgb(), screen.GetPixel(size / 2, y).ToArgb());
                    }
                }
                window.Close();
            }
        }
    

        // Chart > Load/Unload Charts in the start menu opens the chart manager, whose label shows
        // the host's free and total memory (GlobalMemoryStatus, in whole megabytes, capped at the
        // 32-bit range as the device's call gives them).
        [Fact]
        public void ChartManagerShowsTheHostsMemory()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ulong totalKb = ulong.Parse(File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ').Where(w => w != "").ElementAt(1));
                uint total = (uint)Math.Min(totalKb * 1024, uint.MaxValue);

                string shown = null;
                using (Timer timer = new Timer())
                {
                    timer.Interval = 50;
                    timer.Tick += delegate
                    {
                        ChartManagerWindow window = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<ChartManagerWindow>()).SingleOrDefault();
                        if (window == null)
                            return;
                        shown = window.Controls.OfType<Label>().Single().Text;
                        window.Close();
                    };
                    timer.Start();
                    StartMenuItem(program, LanguageStrings.MenuChart, "Load/Unload Charts").PerformActivate();
                }

                Assert.Matches(@"^Memory Status: [0-9,.]+mb / " + (total / 1024 / 1024).ToString("n0") + "mb free$", shown);
            }
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XSelectInput(IntPtr display, IntPtr window, long mask);
        [DllImport("libX11.so.6")] static extern int XSync(IntPtr display, bool discard);
        [DllImport("libX11.so.6")] static extern int XPending(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XNextEvent(IntPtr display, long[] xevent);
        [DllImport("libX11.so.6")] static extern long XInternAtom(IntPtr display, string name, bool onlyIfExists);

        // System > Minimize Window asks the display's window manager to iconify the main window
        // (WM_CHANGE_STATE to IconicState, sent to the root window, where this test listens).
        [Fact]
        public void MinimizeWindowAsksTheDisplayToIconifyTheMainWindow()
        {
            using (ProgramStart program = new ProgramStart())
            {
                IntPtr display = XOpenDisplay(null);
                try
                {
                    XSelectInput(display, XDefaultRootWindow(display), 1L << 19); // SubstructureNotifyMask
                    XSync(display, false);

                    StartMenuItem(program, "System", "Minimize Window").PerformActivate();

                    XSync(display, false);
                    long[] xevent = new long[24];
                    bool asked = false;
                    while (XPending(display) > 0)
                    {
                        XNextEvent(display, xevent);
                        // ClientMessage: type, serial, send_event, display, window, message_type, format, data.
                        if ((int)xevent[0] == 33 && xevent[4] == (long)program.Form.Handle && xevent[5] == XInternAtom(display, "WM_CHANGE_STATE", false) && xevent[7] == 3)
                            asked = true;
                    }
                    Assert.True(asked);
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }
        }

        // The map over a coast: the sea half shows the sea colour; the land half shows the terrain
        // layer, drawn with GDI on the render thread (a pattern brush of the layer filled into the
        // land polygon). With no elevation tiles the layer is the placeholder: squares of the land
        // colour and of a shade 10 darker. Off Windows CE the environment loads no charts, so the
        // land is handed to its geography manager as a loaded chart's would be.
        [Fact]
        public void MapFillsLandWithTheTerrainLayer()
        {
            using (ProgramStart program = new ProgramStart())
            {
                EarthPosition[] south = { new EarthPosition(-20, 40), new EarthPosition(-20, 52), new EarthPosition(20, 52), new EarthPosition(20, 40) };
                EntityPackage<GeographyEntity> chart = new EntityPackage<GeographyEntity>(new GeographyEntity[] { new TerrainGeography(new PolygonGeometry(south)) });
                program.Environment.DataManager.GeographyManager.AddPackage(chart);
                MapControl map = program.Form.FlightDisplay.Map;
                map.Projection.CentrePoint = new EarthPosition(-1, 52);
                map.Projection.Scale = 500000;
                map.Invalidate();

                Color sea = ChartRenderer.Current.SeaColor;
                Func<Bitmap> screen = () => BitmapAnimationTools.TakeScreenshot(program.Form);
                Assert.True(program.Until(() => { using (Bitmap shot = screen()) return shot.GetPixel(shot.Width / 2, shot.Height / 4) == sea && shot.GetPixel(shot.Width / 2, shot.Height * 3 / 4) != sea; }, 20));
                using (Bitmap shot = screen())
                {
                    Color[] land = Enumerable.Range(shot.Width / 4, shot.Width * 3 / 4).Select(x => shot.GetPixel(x, shot.Height * 3 / 4)).Distinct().OrderBy(c => c.R).ToArray();
                    Assert.Equal(2, land.Length);
                    Assert.Equal(new[] { 10, 10, 10 }, new[] { land[1].R - land[0].R, land[1].G - land[0].G, land[1].B - land[0].B });
                }
                // The land regions are kept for all geography managers; the next test's map has none.
                program.Environment.DataManager.GeographyManager.RemovePackage(chart);
            }
        }
    }
}
