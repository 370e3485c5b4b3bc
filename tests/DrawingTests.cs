/*
 * Tests the touch and timer behaviour of the drawing and UI controls on real WinForms forms shown
 * during the test: tap tolerance scaled by the global DPI, tap selection in a SimpleList, menus
 * presented through MenuLooper, and IndependentTimer ticks. The global DPI is put back in a
 * finally block, and the timer test pumps pending window messages itself with Pump so that posted
 * ticks get delivered.
 */
using System;
using System.Collections.Generic;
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
            /// <summary>
            /// Set by the overrides below, and reset at the start of each Slide.
            /// </summary>
            public bool Tapped, Panned;

            public GestureProbe() { EnableGestures = true; }

            public override void TouchTap(PointF point) { Tapped = true; }
            public override void TouchPanStarted(PointF startPoint) { Panned = true; }

            /// <summary>
            /// One press at (10,10), a single move distance pixels to the right and a release
            /// there; the flags are cleared first so they report only this slide.
            /// </summary>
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
                    // A 20 pixel slide exceeds the 14 pixel tolerance, so it becomes a pan.
                    probe.Slide(20);
                    Assert.True(probe.Panned);
                    Assert.False(probe.Tapped);

                    ScaledRendering.SetDpi(192);
                    // At 192 dpi ScaleInt doubles values, 4 becoming 8, relative to 96 dpi.
                    Assert.Equal(8, ScaledRendering.ScaleInt(4));
                    // The same 20 pixels is now within the 28 pixel tolerance, so it counts as a
                    // tap.
                    probe.Slide(20);
                    Assert.True(probe.Tapped);
                    Assert.False(probe.Panned);
                }
                finally
                {
                    // Puts the global DPI back, since other tests share it.
                    ScaledRendering.SetDpi(originalDpi);
                }
            }
        }

        [Fact]
        public void TappingARowOfASelectingListSelectsIt()
        {
            using (Form form = new Form { ClientSize = new Size(200, 120) })
            using (SimpleList list = new SimpleList { Dock = DockStyle.Fill, SupportsSelection = true })
            {
                form.Controls.Add(list);
                form.Show();
                List<SimpleListItem> items = new List<SimpleListItem>();
                for (int i = 0; i < 20; i++)
                    items.Add(new TextListItem("Row " + i));
                list.SetItems(items);

                int changes = 0;
                list.SelectedIndexChanged += (s, e) => changes++;

                // BoundsFromItem gives the row's rectangle in list coordinates; the tap lands at
                // its centre.
                Rectangle row = list.BoundsFromItem(items[2]);
                list.TouchTap(new PointF(row.X + row.Width / 2, row.Y + row.Height / 2));
                // Each tap that selects a row raises SelectedIndexChanged once.
                Assert.Equal(1, changes);
                Assert.Same(items[2], list.SelectedItem);
                Assert.True(items[2].IsSelected);

                // A row far down is scrolled into view when made visible, and taps then find it.
                list.EnsureVisible(items[19]);
                row = list.BoundsFromItem(items[19]);
                // After EnsureVisible the last row ends inside the list's client area.
                Assert.True(row.Bottom <= list.ClientSize.Height);
                // Taps 5 pixels in from the row's left edge.
                list.TouchTap(new PointF(row.X + 5, row.Y + row.Height / 2));
                Assert.Equal(2, changes);
                Assert.Equal(19, list.SelectedIndex);

                // New rows clear the selection, which is reported too.
                list.SetItems(new List<SimpleListItem>());
                Assert.Equal(3, changes);
                Assert.Null(list.SelectedItem);
            }
        }

        [Fact]
        public void MenuOpensSubMenuAndActivatesTheTappedItem()
        {
            using (Form form = new Form { ClientSize = new Size(300, 300) })
            {
                form.Show();
                Garvelix.PelroZo.UI.MenuItem root = new Garvelix.PelroZo.UI.MenuItem();
                Garvelix.PelroZo.UI.MenuItem flight = new Garvelix.PelroZo.UI.MenuItem("Flight");
                Garvelix.PelroZo.UI.MenuItem timers = new Garvelix.PelroZo.UI.MenuItem("Timers");
                flight.SubItems.Add(timers);
                // The root holds Switch View, a separator and Flight, in that order.
                root.SubItems.Add(new Garvelix.PelroZo.UI.MenuItem("Switch View"));
                root.SubItems.Add(new MenuSeparator());
                root.SubItems.Add(flight);
                int activations = 0, popups = 0;
                timers.Activate += (s, e) => activations++;
                flight.BeforePopup += (s, e) => popups++;

                MenuLooper looper = new MenuLooper(form);
                // Opens the root's presenter at client point (10,10) of the form.
                looper.StartPresentation(root, form.PointToScreen(new Point(10, 10)));
                // The menu's presenter is the form's only child control at this point.
                MenuPresenter menu = (MenuPresenter)form.Controls[0];

                // Lifting the finger that opened the menu picks nothing.
                looper.Release(menu.PointToScreen(Centre(root.SubItems[0].Bounds)));
                // The root presenter is still the only control, so nothing was activated or
                // closed.
                Assert.Equal(1, form.Controls.Count);

                Point flightPoint = menu.PointToScreen(Centre(flight.Bounds));
                // Press and release at the same point form a tap on Flight.
                looper.Press(flightPoint);
                looper.Release(flightPoint);
                Assert.Equal(1, popups);
                // The sub-menu's presenter is added as the form's first control, in front of the
                // root presenter.
                Assert.Equal(2, form.Controls.Count);
                MenuPresenter subMenu = (MenuPresenter)form.Controls[0];
                Assert.Same(flight, subMenu.Item);

                Point timersPoint = subMenu.PointToScreen(Centre(timers.Bounds));
                looper.Press(timersPoint);
                looper.Release(timersPoint);
                Assert.Equal(1, activations);
                // Activating Timers closes both presenters.
                Assert.Equal(0, form.Controls.Count);
            }
        }

        /// <summary>
        /// Integer halves, so an odd width rounds the centre down.
        /// </summary>
        private static Point Centre(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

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
                // In 200 ms a 20 ms timer would have ticked about ten times if it ran before
                // Start.
                Assert.Equal(0, ticks);     // a new timer waits for Start

                timer.Start();
                // Waits at most five seconds for the first tick.
                DateTime limit = DateTime.Now.AddSeconds(5);
                while (ticks == 0 && DateTime.Now < limit)
                    Pump(10);
                Assert.True(ticks > 0);
                // Ticks arrive on the thread that created the timer, not on a worker thread.
                Assert.Equal(uiThread, tickThread);
                Assert.Same(timer, sender);

                timer.Stop();
                int stoppedAt = ticks;
                Pump(200);
                // No tick arrives during 200 ms of pumping after Stop.
                Assert.Equal(stoppedAt, ticks);
            }
        }

        /// <summary>
        /// Keeps processing window messages, in 5 ms steps, until the time has passed.
        /// </summary>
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
