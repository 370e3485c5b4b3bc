using System;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Holds the time at which forecast weather is inspected: either the current time, which moves
	/// on by itself, or a fixed time such as the takeoff time of the loaded route.
	/// </summary>
	internal class WeatherTimeService
	{
		/// <summary>
		/// True while the inspection time follows the current time.
		/// </summary>
		private bool followNow = true;

		/// <summary>
		/// The fixed inspection time (UTC), used while <see cref="followNow"/> is false.
		/// </summary>
		private DateTime inspectionTime;

		/// <summary>
		/// Occurs when the inspection time has been set, or set back to the current time.
		/// </summary>
		public event EventHandler TimeUpdated;

		/// <summary>
		/// Gets the UTC time to inspect forecasts at: the fixed time if one is set, else now.
		/// </summary>
		public DateTime EffectiveInspectionTime
		{
			get { return followNow ? DateTime.UtcNow : inspectionTime; }
		}

		/// <summary>
		/// Makes the inspection time follow the current time.
		/// </summary>
		public void SetNow()
		{
			followNow = true;
			OnTimeUpdated(EventArgs.Empty);
		}

		/// <summary>
		/// Fixes the inspection time.
		/// </summary>
		/// <param name="time">The time; a local time is converted, an unspecified one is taken as UTC.</param>
		public void SetInspectionTime(DateTime time)
		{
			// Forecast epochs are keyed in UTC and their lookups reject any other kind.
			if (time.Kind == DateTimeKind.Local)
				time = time.ToUniversalTime();
			else
				time = DateTime.SpecifyKind(time, DateTimeKind.Utc);

			followNow = false;
			inspectionTime = time;
			OnTimeUpdated(EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="TimeUpdated"/> event.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected virtual void OnTimeUpdated(EventArgs e)
		{
			if (TimeUpdated != null)
				TimeUpdated(this, e);
		}
	}
}
