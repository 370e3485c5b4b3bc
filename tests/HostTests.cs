using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using MenuItem = Garvelix.PelroZo.UI.MenuItem;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class HostTests
    {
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
                MenuItem startMenu = (MenuItem)typeof(FlightDisplay).GetField("startMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
                MenuItem chartMenu = startMenu.SubItems.Single(i => i.Text == LanguageStrings.MenuChart);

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
                    chartMenu.SubItems.Single(i => i.Text == "Load/Unload Charts").PerformActivate();
                }

                Assert.Matches(@"^Memory Status: [0-9,.]+mb / " + (total / 1024 / 1024).ToString("n0") + "mb free$", shown);
            }
        }
    }
}
