using System;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// A timer service class representing a scheduled time
	/// </summary>
	internal class ScheduledTimer
	{
		/// <summary>
		/// Minutes, never below 1 when set through Duration. The constructor stores the value as
		/// given, unclamped.
		/// </summary>
		private int duration;
		private int counter;
		private string text;
		private ScheduledTimerDisplayType displayType;
		internal TimerService timerService;

		/// <summary>
		/// Creates a new scheduled timer with the specified text, time duration in minutes and display type
		/// </summary>
		public ScheduledTimer(string text, int duration, ScheduledTimerDisplayType displayType)
		{
			this.text = text;
			this.duration = duration;
			this.displayType = displayType;
		}

		/// <summary>
		/// Resets the counter
		/// </summary>
		public void ResetCounter()
		{
			// Only STW timers that are attached to a service ask for a display update when they
			// reset.
			counter = 0;
			if (DisplayType == ScheduledTimerDisplayType.STW && timerService != null)
			{
				timerService.RaiseTimersChanged();
			}
		}

		/// <summary>
		/// Increments the timer by a single minute.
		/// </summary>
		public void IncrementCounter()
		{
			counter++;
		}

		/// <summary>
		/// True if the timer has passed the duration threshold.
		/// </summary>
		public bool Due()
		{
			// This stays true once reached, since the counter keeps counting past the duration
			// until a reset.
			return counter >= Duration;
		}

		/// <summary>
		/// Gets or sets the text associated with the timer.
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				// Null and empty text are rejected here, but the constructor does not check them,
				// so loaded or new timers may still hold either.
				if (value == null)
				{
					throw new ArgumentNullException();
				}
				if (value.Length == 0)
				{
					throw new ArgumentException();
				}

				text = value;
			}
		}

		/// <summary>
		/// Gets or sets the duration of the timer in minutes.
		/// </summary>
		public int Duration
		{
			get
			{
				return duration;
			}
			set
			{
				// must be >= 1
				value = Math.Max(value, 1);

				if (value != duration)
				{
					duration = value;
				}
			}
		}

		public ScheduledTimerDisplayType DisplayType
		{
			get
			{
				return displayType;
			}
			set
			{
				displayType = value;
			}
		}
	}
}
