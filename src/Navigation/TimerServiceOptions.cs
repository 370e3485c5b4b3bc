/*
 * Saves and restores the timer service's list as plain key=value lines: a count line, then three
 * lines per timer (text, interval in minutes, display type as its integer value), with numbers in
 * invariant culture. Deserialize reads the same layout back in that fixed order, ignores the key
 * names, takes everything after the first '=', and adds each rebuilt timer to the service, which
 * resets its counter.
 */
using Garvelix.CFSupport;
using System;
using Garvelix.Aviation;
using System.IO;
using Garvelix.Aviation.Loaders;
using System.Globalization;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Saves options for a TimerService
	/// </summary>
	public class TimerServiceOptions : CustomSerializedOptions
	{
		internal override void Serialize(ApplicationEnvironment environment, StreamWriter writer)
		{
			// The count goes first because Deserialize reads exactly that many three-line groups.
			int timers = SerializationUtilities.GetEnumCount(environment.InFlightServices.TimerService.Timers);

			writer.WriteLine("count=" + timers.ToString(CultureInfo.InvariantCulture));

			foreach (ScheduledTimer timer in environment.InFlightServices.TimerService.Timers)
			{
				writer.WriteLine("text=" + timer.Text);
				writer.WriteLine("interval=" + timer.Duration.ToString(CultureInfo.InvariantCulture));
				writer.WriteLine("displaytype=" + ((int)timer.DisplayType).ToString(CultureInfo.InvariantCulture));
			}
		}

		internal override void Deserialize(ApplicationEnvironment environment, StreamReader reader)
		{
			string countLine = reader.ReadLine();
			// For example, "count=2" gives 2.
			int count = int.Parse(countLine.Substring(countLine.IndexOf('=') + 1), CultureInfo.InvariantCulture);

			for (int i = 0; i < count; i++)
			{
				string textLine = reader.ReadLine();
				string intervalLine = reader.ReadLine();
				string displayTypeLine = reader.ReadLine();
				// Only the first '=' splits, so "text=a=b" gives "a=b".
				string text = textLine.Substring(textLine.IndexOf('=') + 1);
				int interval = int.Parse(intervalLine.Substring(intervalLine.IndexOf('=') + 1), CultureInfo.InvariantCulture);
				ScheduledTimerDisplayType displayType = (ScheduledTimerDisplayType)int.Parse(displayTypeLine.Substring(displayTypeLine.IndexOf('=') + 1), CultureInfo.InvariantCulture);

				ScheduledTimer timer = new ScheduledTimer(text, interval, displayType);

				// AddTimer appends, so timers already in the service are kept alongside the loaded
				// ones.
				environment.InFlightServices.TimerService.AddTimer(timer);
			}
		}
	}
}
