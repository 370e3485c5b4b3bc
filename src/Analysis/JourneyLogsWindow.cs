using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// Lists the saved journey logs, oldest first. The selected log can be shown on or taken off
	/// the map, or merged with the log that follows it into a new log.
	/// </summary>
	internal class JourneyLogsWindow : ScaledUIControl
	{
		FlightLogsOverlay overlay;
		WaypointManager waypointManager;
		JourneyLogger journeyLogger;
		SimpleList list;
		SkdButtonBase showButton;
		SkdButtonBase mergeButton;
		List<FlightLog> logs = new List<FlightLog>();
		Dictionary<SimpleListItem, FlightLog> itemLogs = new Dictionary<SimpleListItem, FlightLog>();

		public JourneyLogsWindow(FlightLogsOverlay overlay, WaypointManager waypointManager, JourneyLogger journeyLogger)
		{
			this.overlay = overlay;
			this.waypointManager = waypointManager;
			this.journeyLogger = journeyLogger;
			this.Title = "Journey Logs";

			list = new SimpleList { Dock = DockStyle.Fill };
			list.SupportsSelection = true;
			Controls.Add(list);

			showButton = SkdColorButton.CreateGreen("Show/Hide");
			showButton.Activate += OnShowButtonActivate;
			mergeButton = SkdColorButton.CreateBlue("Merge");
			mergeButton.Activate += OnMergeButtonActivate;
			Buttons.AddRange(new SkdButtonBase[] { showButton, mergeButton });
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LoadLogs();
			// The wait cursor set by the start menu while the logs loaded is cleared here.
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Reads every log in the logs folder; logs that cannot be read, or hold fewer than two
		/// positions, are left out.
		/// </summary>
		void LoadLogs()
		{
			logs.Clear();
			foreach (string path in Directory.GetFiles(StorageServices.Instance.LogsPath, "*" + FlightLogUtilities.EXTENSION))
			{
				FlightLog log = FlightLogUtilities.LoadFlightLogShell(path, ApplicationEnvironment.Instance.DataManager);
				if (log != null)
					logs.Add(log);
			}
			logs.Sort(delegate(FlightLog a, FlightLog b) { return a.LogStartTime.CompareTo(b.LogStartTime); });
			FillList();
		}

		void FillList()
		{
			List<SimpleListItem> items = new List<SimpleListItem>();
			itemLogs.Clear();

			if (journeyLogger.IsLogging)
				items.Add(new TextListItem("A journey is being logged now.", FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Small), Color.Gray));
			if (logs.Count == 0)
				items.Add(new TextListItem("There are no journey logs."));

			foreach (FlightLog log in logs)
			{
				string text = FlightLogUtilities.GetDisplayFilename(log.Identifier) + "\r\n" +
					log.LogStartTime.ToString("dd MMM yyyy HH:mm") + (IsShown(log) ? "  (on map)" : string.Empty);
				TextListItem item = new TextListItem(text);
				itemLogs[item] = log;
				items.Add(item);
			}
			list.SetItems(items);
		}

		FlightLog SelectedLog
		{
			get
			{
				FlightLog log;
				if (list.SelectedItem != null && itemLogs.TryGetValue(list.SelectedItem, out log))
					return log;
				return null;
			}
		}

		/// <summary>
		/// The overlay holds its own copies of the logs, so they are matched by file name.
		/// </summary>
		FlightLog FindShown(FlightLog log)
		{
			foreach (FlightLog shown in overlay.FlightLogs)
			{
				if (string.Equals(shown.Identifier, log.Identifier, StringComparison.InvariantCultureIgnoreCase))
					return shown;
			}
			return null;
		}

		bool IsShown(FlightLog log)
		{
			return FindShown(log) != null;
		}

		void OnShowButtonActivate(object sender, EventArgs e)
		{
			FlightLog log = SelectedLog;
			if (log == null)
				return;

			FlightLog shown = FindShown(log);
			if (shown != null)
				overlay.RemoveFlightLog(shown);
			else if (FlightLog.AllowDisplayOnMap(log))
				overlay.AddFlightLog(log);

			int index = list.SelectedIndex;
			FillList();
			list.SelectedIndex = index;
		}

		/// <summary>
		/// Merges the selected log with the next one; the merged log is saved as a new file beside
		/// them.
		/// </summary>
		void OnMergeButtonActivate(object sender, EventArgs e)
		{
			FlightLog log = SelectedLog;
			if (log == null)
				return;

			int index = logs.IndexOf(log);
			if (index == logs.Count - 1)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("Select a log that has a later log to merge with.");
				return;
			}
			if (journeyLogger.IsLogging)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("Stop logging before merging logs.");
				return;
			}

			string nextPath = Path.Combine(StorageServices.Instance.LogsPath, logs[index + 1].Identifier);
			FlightLogUtilities.MergeFlightLogsShell(log, nextPath, ApplicationEnvironment.Instance.DataManager);
			LoadLogs();
		}
	}
}
