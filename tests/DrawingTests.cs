using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class DrawingTests
    {
        // A gesture control that reports what a press, slide and release turned into.
        private class GestureProbe : GestureAwareControl
        {
            public bool Tapped, Panned;

            public GestureProbe() { EnableGestures = true; }

            public override void TouchTap(PointF point) { Tapped = true; }
            public override void TouchPanStarted(PointF startPoint) { Panned = true; }

            public void Slide(int distance)
            {
                Tapped = Panned = false;
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 10 + distance, 10, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 10 + distance, 10, 0));
            }
        }

        [Fact]
        public void DeviceDpiScalesTheTapToleranceOfTouchControls()
        {
            int originalDpi = ScaledRendering.DotsPerInch;
            using (Form form = new Form())
            using (GestureProbe probe = new GestureProbe { Dock = DockStyle.Fill })
            {
                form.Controls.Add(probe);
                form.Show();
                try
                {
                    // A finger may wander 0.15 inch and still tap: 14 pixels at 96 dpi, 28 at
                    // 192 dpi (device.xml's Dpi).
                    ScaledRendering.SetDpi(96);
                    probe.Slide(20);
                    Assert.True(probe.Panned);
                    Assert.False(probe.Tapped);

                    ScaledRendering.SetDpi(192);
                    Assert.Equal(8, ScaledRendering.ScaleInt(4));
                    probe.Slide(20);
                    Assert.True(probe.Tapped);
                    Assert.False(probe.Panned);
                }
                finally
                {
                    ScaledRendering.SetDpi(originalDpi);
                }
            }
        }

        [Fact]
        public void IndependentTimerTicksOnTheThreadThatCreatedIt()
        {
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            int ticks = 0, tickThread = -1;
            object sender = null;

            using (IndependentTimer timer = new IndependentTimer(TimeSpan.FromMilliseconds(20)))
            {
                timer.Tick += (s, e) => { ticks++; tickThread = Thread.CurrentThread.ManagedThreadId; sender = s; };
                Pump(200);
                Assert.Equal(0, ticks);     // a new timer waits for Start

                timer.Start();
                DateTime limit = DateTime.Now.AddSeconds(5);
                while (ticks == 0 && DateTime.Now < limit)
                    Pump(10);
                Assert.True(ticks > 0);
                Assert.Equal(uiThread, tickThread);
                Assert.Same(timer, sender);

                timer.Stop();
                int stoppedAt = ticks;
                Pump(200);
                Assert.Equal(stoppedAt, ticks);
            }
        }

        private static void Pump(int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}
