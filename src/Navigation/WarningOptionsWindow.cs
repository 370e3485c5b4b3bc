/*
 * Shows the warning settings as one scrolling list and writes them back on close. It also supplies
 * CreateChoices, which this window and the instrument options window use to build numeric radio
 * groups. OnLoad reads the navigation options and the in-flight warning thresholds into controls,
 * recording each numeric option's value in choiceValues. Once loaded is set, OnClosing reads the
 * controls back and writes the navigation options and then the thresholds, each between its own
 * BeginChanges and EndChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Warning settings: which airspace, terrain, obstruction and off-course warnings are given,
	/// how far ahead they come, the clearances used, and which of the turning and climb or descent
	/// alerts sound. The choices are written into the navigation options and the in-flight
	/// warning thresholds when the window closes.
	/// </summary>
	internal class WarningOptionsWindow : ScaledUIControl
	{
		ApplicationEnvironment environment;
		SimpleList list;
		bool loaded;
		/// <summary>
		/// One map serves all six numeric groups. It is keyed by option object, so equal values
		/// such as 1 min and 1 nm in different groups never collide.
		/// </summary>
		Dictionary<SimpleRadioOption, double> choiceValues = new Dictionary<SimpleRadioOption, double>();

		SimpleCheckBox chkDangerProhibitedRestricted, chkAtz, chkMatz, chkTmz, chkRmz, chkSporting;
		SimpleCheckBox chkClassA, chkClassBToD, chkClassEAndF, chkSuppressOnCourse;
		SimpleCheckBox chkTerrain, chkObstructions, chkOffCourse;
		SimpleCheckBox chkAlertTurning, chkAlertClimbDescent;
		SimpleRadioButtonGroup rdoAirspaceMinutes, rdoObstructionMinutes, rdoOffCourse;
		SimpleRadioButtonGroup rdoObstacleClearance, rdoTerrainClearance, rdoVerticalClearance;

		public WarningOptionsWindow(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.Title = "Warnings";

			list = new SimpleList { Dock = DockStyle.Fill };
			Controls.Add(list);
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Both options objects are fetched from the environment here and again in OnClosing,
			// rather than kept in fields.
			NavigationOptions options = environment.Options.NavigationOptions;
			WarningThresholdOptions thresholds = environment.Options.InFlightWarningThresholdOptions;
			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderListItem("Airspace"));
			items.Add(chkDangerProhibitedRestricted = new SimpleCheckBox("Danger, Prohibited, Restricted", options.WarnAboutDangerProhibitedRestricted));
			items.Add(chkClassA = new SimpleCheckBox("Class A", options.WarnAboutClassA));
			items.Add(chkClassBToD = new SimpleCheckBox("Class B to D", options.WarnAboutClassBToD));
			items.Add(chkClassEAndF = new SimpleCheckBox("Class E and F", options.WarnAboutClassEAndF));
			items.Add(chkAtz = new SimpleCheckBox("ATZ", options.WarnAboutAtz));
			items.Add(chkMatz = new SimpleCheckBox("MATZ", options.WarnAboutMatz));
			items.Add(chkTmz = new SimpleCheckBox("TMZ", options.WarnAboutTmz));
			items.Add(chkRmz = new SimpleCheckBox("RMZ", options.WarnAboutRmz));
			items.Add(chkSporting = new SimpleCheckBox("Sporting areas", options.WarnAboutSporting));
			items.Add(chkSuppressOnCourse = new SimpleCheckBox("No airspace warnings while on course", options.SuppressAirspaceWarningsWhenOnCourse));
			items.Add(new HeaderListItem("Airspace warning time"));
			// The warning service turns these minutes into a distance at the current speed: at a
			// speed of 120, 3 minutes gives 120 × 3 / 60 = 6 ahead.
			items.Add(rdoAirspaceMinutes = CreateChoices(new double[] { 1, 2, 3, 5, 10 }, options.AirspaceWarningMinutes, "{0} min", choiceValues));

			items.Add(new HeaderListItem("Obstructions and Terrain"));
			items.Add(chkObstructions = new SimpleCheckBox("Obstructions", options.WarnAboutObstructions));
			items.Add(chkTerrain = new SimpleCheckBox("Terrain", options.WarnAboutTerrain));
			items.Add(new HeaderListItem("Obstruction warning time"));
			// The warning service also uses the obstruction warning time to decide how far ahead
			// it checks terrain.
			items.Add(rdoObstructionMinutes = CreateChoices(new double[] { 1, 2, 3, 5, 10 }, options.ObstructionWarningMinutes, "{0} min", choiceValues));
			items.Add(new HeaderListItem("Obstacle clearance"));
			// Compared with an obstruction's distance from the track; obstructions farther off
			// than this give no warning.
			items.Add(rdoObstacleClearance = CreateChoices(new double[] { 0.5, 1, 2, 3 }, thresholds.HorizontalObstacleClearance, "{0} nm", choiceValues));
			items.Add(new HeaderListItem("Terrain clearance"));
			items.Add(rdoTerrainClearance = CreateChoices(new double[] { 1, 2, 5, 10 }, thresholds.HorizontalTerrainClearance, "{0} nm", choiceValues));
			// This group has no header of its own and sits under terrain clearance. The warning
			// service adds the vertical clearance to terrain heights and to obstruction tops
			// alike, so 1000 above a 600 ft obstruction asks for 1600.
			items.Add(rdoVerticalClearance = CreateChoices(new double[] { 500, 1000, 1500, 2000 }, thresholds.VerticalTerrainClearance, "{0} ft", choiceValues));

			items.Add(new HeaderListItem("Course"));
			items.Add(chkOffCourse = new SimpleCheckBox("Flying off course", options.WarnAboutFlyingOffCourse));
			items.Add(new HeaderListItem("Off course distance"));
			items.Add(rdoOffCourse = CreateChoices(new double[] { 1, 2, 3, 4, 5 }, options.OffCourseThreshold, "{0} nm", choiceValues));

			items.Add(new HeaderListItem("Sounds"));
			// Both sound options are plain booleans written back with the navigation options.
			items.Add(chkAlertTurning = new SimpleCheckBox("Sound before turning points", options.AlertForTurning));
			items.Add(chkAlertClimbDescent = new SimpleCheckBox("Sound at top of climb and descent", options.AlertForClimbDescent));

			list.SetItems(items);
			loaded = true;
		}

		protected internal override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// If the window closes before OnLoad has run, every control is null, so nothing is
			// written.
			if (!loaded)
				return;

			NavigationOptions options = environment.Options.NavigationOptions;
			WarningThresholdOptions thresholds = environment.Options.InFlightWarningThresholdOptions;

			options.BeginChanges();
			options.WarnAboutDangerProhibitedRestricted = chkDangerProhibitedRestricted.IsChecked;
			options.WarnAboutClassA = chkClassA.IsChecked;
			options.WarnAboutClassBToD = chkClassBToD.IsChecked;
			options.WarnAboutClassEAndF = chkClassEAndF.IsChecked;
			options.WarnAboutAtz = chkAtz.IsChecked;
			options.WarnAboutMatz = chkMatz.IsChecked;
			options.WarnAboutTmz = chkTmz.IsChecked;
			options.WarnAboutRmz = chkRmz.IsChecked;
			options.WarnAboutSporting = chkSporting.IsChecked;
			options.SuppressAirspaceWarningsWhenOnCourse = chkSuppressOnCourse.IsChecked;
			options.WarnAboutObstructions = chkObstructions.IsChecked;
			options.WarnAboutTerrain = chkTerrain.IsChecked;
			options.WarnAboutFlyingOffCourse = chkOffCourse.IsChecked;
			// Numeric settings come back from choiceValues by the selected option, so a value that
			// CreateChoices added for an unlisted setting is written back unchanged.
			options.AirspaceWarningMinutes = choiceValues[rdoAirspaceMinutes.SelectedOption];
			options.ObstructionWarningMinutes = choiceValues[rdoObstructionMinutes.SelectedOption];
			options.OffCourseThreshold = choiceValues[rdoOffCourse.SelectedOption];
			options.AlertForTurning = chkAlertTurning.IsChecked;
			options.AlertForClimbDescent = chkAlertClimbDescent.IsChecked;
			options.EndChanges();

			thresholds.BeginChanges();
			thresholds.HorizontalObstacleClearance = choiceValues[rdoObstacleClearance.SelectedOption];
			thresholds.HorizontalTerrainClearance = choiceValues[rdoTerrainClearance.SelectedOption];
			// The clearance is stored as an int; every listed value is a whole number.
			thresholds.VerticalTerrainClearance = (int)choiceValues[rdoVerticalClearance.SelectedOption];
			thresholds.EndChanges();
		}

		/// <summary>
		/// One option per value, the current value added in order when it is not among them, so
		/// that closing the window keeps it.
		/// </summary>
		internal static SimpleRadioButtonGroup CreateChoices(double[] values, double current, string format, Dictionary<SimpleRadioOption, double> choiceValues)
		{
			// A copy, so adding the current value never changes the caller's array.
			List<double> shown = new List<double>(values);
			// A current value outside the list is added and the list re-sorted: values 1, 2, 3, 5,
			// 10 with current 4 give 1, 2, 3, 4, 5, 10. Every array passed in is already
			// ascending, so the sort keeps their order.
			if (!shown.Contains(current))
			{
				shown.Add(current);
				shown.Sort();
			}

			List<SimpleRadioOption> options = new List<SimpleRadioOption>();
			SimpleRadioOption selected = null;
			foreach (double value in shown)
			{
				// Invariant culture keeps the decimal point, so 0.5 reads "0.5 nm" whatever the
				// device's locale.
				SimpleRadioOption option = new SimpleRadioOption(string.Format(CultureInfo.InvariantCulture, format, value));
				// Each option is a new object, so every call adds fresh keys and never overwrites
				// another group's entries.
				choiceValues[option] = value;
				options.Add(option);
				// This is an exact double comparison, which is why a float setting should be
				// rounded before it is passed in as current.
				if (value == current)
					selected = option;
			}

			SimpleRadioButtonGroup group = new SimpleRadioButtonGroup(options);
			group.SelectedOption = selected;
			return group;
		}
	}
}
