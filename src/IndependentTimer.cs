using System;
using System.Windows.Forms;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// A timer that needs no form or control to belong to, for services as well as windows. Tick
	/// is raised on the thread that created the timer, the UI thread, through its message loop,
	/// so handlers may touch controls. A new timer is stopped until Start or IsEnabled is set.
	/// </summary>
	internal class IndependentTimer : IDisposable
	{
		private Timer timer;
		private TimeSpan interval;

		public event EventHandler Tick;

		public IndependentTimer(TimeSpan interval)
		{
			this.interval = interval;
			this.timer = new Timer();
			// The Windows timer counts whole milliseconds and needs at least one.
			this.timer.Interval = Math.Max(1, (int)interval.TotalMilliseconds);
			this.timer.Tick += OnTimerTick;
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			if (Tick != null)
				Tick(this, e);
		}

		/// <summary>
		/// Starts the countdown afresh, so Stop then Start waits a whole interval again.
		/// </summary>
		public void Start()
		{
			IsEnabled = true;
		}

		public void Stop()
		{
			IsEnabled = false;
		}

		public bool IsEnabled
		{
			get { return timer != null && timer.Enabled; }
			set
			{
				if (timer == null)
					throw new ObjectDisposedException(GetType().Name);
				timer.Enabled = value;
			}
		}

		public TimeSpan Interval
		{
			get { return interval; }
		}

		public void Dispose()
		{
			if (timer != null)
			{
				timer.Enabled = false;
				timer.Tick -= OnTimerTick;
				timer.Dispose();
				timer = null;
			}
		}
	}
}
