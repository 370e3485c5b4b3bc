/*
 * Keeps a list of ScheduledTimer objects and advances them one minute at a time while the aircraft
 * is flying. A one-minute IndependentTimer calls IncrementTimers, which bumps every counter. Each
 * flying-state change from the situation service resets all counters to zero and turns the minute
 * timer on or off to match IsFlying. Add, remove and clear set or clear each timer's
 * back-reference, so a timer can ask the service to raise TimersChanged, which fires after every
 * change so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.CFSupport;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Maintains a set of scheduled timers associated with an in-flight situation.
	/// </summary>
	internal class TimerService
	{
		private SituationService situationService;
		private List<ScheduledTimer> timers;
		private IndependentTimer incrementTimer;

		/// <summary>
		/// Creates a new timer service based on the given situation service.
		/// </summary>
		public TimerService(SituationService situationService)
		{
			this.situationService = situationService;

			situationService.IsFlyingChanged += OnIsFlyingChanged;

			timers = new List<ScheduledTimer>();
			// Each tick is one minute, matching the one-minute step of
			// ScheduledTimer.IncrementCounter; only OnIsFlyingChanged switches it on or off.
			incrementTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
			incrementTimer.Tick += OnIncrementTimerTick;
		}

		#region Options

		private void OnIncrementTimerTick(object sender, EventArgs e)
		{
			IncrementTimers();
		}

		public void ClearTimers()
		{
			foreach (ScheduledTimer t in timers)
			{
				// Detached timers no longer raise events on this service if they are reset later.
				t.timerService = null;
			}
			timers.Clear();
			OnTimersChanged(EventArgs.Empty);
		}

		public void RemoveTimer(ScheduledTimer timer)
		{
			timers.Remove(timer);
			timer.timerService = null;
			OnTimersChanged(EventArgs.Empty);
		}

		public void AddTimer(ScheduledTimer timer)
		{
			timers.Add(timer);
			// The reset runs before timerService is assigned, so a new timer raises no event of
			// its own here; the single OnTimersChanged below covers the add.
			timer.ResetCounter();
			timer.timerService = this;
			OnTimersChanged(EventArgs.Empty);
		}

		public IEnumerable<ScheduledTimer> Timers
		{
			get
			{
				return timers;
			}
		}

		protected virtual void OnTimersChanged(EventArgs e)
		{
			if (TimersChanged != null)
			{
				TimersChanged(this, e);
			}
		}

		public event EventHandler TimersChanged;

		#endregion
		#region Flying handling

		private void OnIsFlyingChanged(object sender, EventArgs e)
		{
			// Counters restart at zero on both take-off and landing.
			ResetTimers();

			incrementTimer.IsEnabled = situationService.IsFlying;
		}

		private void ResetTimers()
		{
			foreach (ScheduledTimer t in timers)
			{
				t.ResetCounter();
			}
			OnTimersChanged(EventArgs.Empty);
		}

		private void IncrementTimers()
		{
			foreach (ScheduledTimer t in timers)
			{
				t.IncrementCounter();
			}

			OnTimersChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Called by ScheduledTimer in order for user-interface updates to happen.
		/// </summary>
		internal void RaiseTimersChanged()
		{
			OnTimersChanged(EventArgs.Empty);
		}

		#endregion
	}
}
