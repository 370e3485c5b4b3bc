// Stand-in for Microsoft.WindowsCE.Forms.InputPanel (.NET Compact Framework): the soft input
// panel (on-screen keyboard). There is one panel for the whole system, so its state is shared
// by every InputPanel object and kept in memory: a panel that is raised through one object is
// raised for all of them, and each live object hears EnabledChanged. The host has one input
// method, its keyboard. Win32.GetSipBounds/SetSipBounds read and move the same panel.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        private static readonly object sync = new object();
        private static readonly List<WeakReference> panels = new List<WeakReference>();
        private static readonly ReadOnlyCollection<InputMethod> inputMethods =
            new ReadOnlyCollection<InputMethod>(new InputMethod[] { new InputMethod("Keyboard") });
        private static InputMethod currentInputMethod = inputMethods[0];
        private static bool enabled;
        private static Rectangle? bounds;

        public event EventHandler EnabledChanged;

        public InputPanel()
        {
            lock (sync)
            {
                panels.RemoveAll(delegate(WeakReference r) { return !r.IsAlive; });
                panels.Add(new WeakReference(this));
            }
        }

        /// <summary>
        /// Whether the panel is raised. Every live InputPanel hears a change.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                    return;
                enabled = value;
                foreach (InputPanel panel in LivePanels())
                {
                    EventHandler handler = panel.EnabledChanged;
                    if (handler != null)
                        handler(panel, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The part of the working area the panel leaves uncovered: all of it while the panel is
        /// down, the part above the panel while it is up.
        /// </summary>
        public Rectangle VisibleDesktop
        {
            get
            {
                Rectangle desktop = Screen.PrimaryScreen.WorkingArea;
                if (enabled)
                {
                    Rectangle sip = Bounds;
                    desktop.Height = Math.Max(0, Math.Min(desktop.Bottom, sip.Top) - desktop.Top);
                }
                return desktop;
            }
        }

        public ReadOnlyCollection<InputMethod> InputMethods
        {
            get { return inputMethods; }
        }

        public InputMethod CurrentInputMethod
        {
            get { return currentInputMethod; }
            set { currentInputMethod = value; }
        }

        /// <summary>
        /// Where the panel sits on the screen. Until moved it spans the bottom of the working area
        /// with the height-to-width ratio of the usual 240 x 80 device panel.
        /// </summary>
        internal static Rectangle Bounds
        {
            get
            {
                if (bounds == null)
                {
                    Rectangle area = Screen.PrimaryScreen.WorkingArea;
                    int height = area.Width / 3;
                    bounds = new Rectangle(area.Left, area.Bottom - height, area.Width, height);
                }
                return bounds.Value;
            }
            set { bounds = value; }
        }

        protected override void Dispose(bool disposing)
        {
            lock (sync)
            {
                panels.RemoveAll(delegate(WeakReference r) { return !r.IsAlive || r.Target == this; });
            }
            base.Dispose(disposing);
        }

        private static List<InputPanel> LivePanels()
        {
            List<InputPanel> live = new List<InputPanel>();
            lock (sync)
            {
                foreach (WeakReference r in panels)
                {
                    InputPanel panel = r.Target as InputPanel;
                    if (panel != null)
                        live.Add(panel);
                }
            }
            return live;
        }
    }
}
