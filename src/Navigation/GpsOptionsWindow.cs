/*
 * Builds a list of GPS settings from the last display options when the window loads, and writes
 * the chosen values back into those options when it closes. Ports COM1 to COM9 and a fixed set of
 * baud rates are offered as radio options, plus the saved value when it is not among them, so an
 * unusual setting survives being shown and closed. The loaded flag guards the closing step,
 * because the groups and check boxes only exist after OnLoad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// GPS setup: the serial port and baud rate, whether the native serial driver is used in place
	/// of the Microsoft GPS library, and whether the GPS starts with the program. The choices are
	/// written into the last display options when the window closes.
	/// </summary>
	internal class GpsOptionsWindow : ScaledUIControl
	{
		/// <summary>
		/// Rates always offered; OnLoad appends a saved rate that is not in this array as one extra
		/// option.
		/// </summary>
		static readonly int[] BaudRates = new int[] { 4800, 9600, 19200, 38400, 57600, 115200 };

		ApplicationEnvironment environment;
		SimpleList list;
		SimpleRadioButtonGroup rdoPort;
		SimpleRadioButtonGroup rdoBaudRate;
		SimpleCheckBox chkNativeGps;
		SimpleCheckBox chkAutoStart;
		/// <summary>
		/// Set at the end of OnLoad; until then the controls read in OnClosing are null, so closing
		/// early leaves the options untouched.
		/// </summary>
		bool loaded;

		public GpsOptionsWindow(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.Title = "GPS Setup";

			list = new SimpleList { Dock = DockStyle.Fill };
			Controls.Add(list);
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LastDisplayOptions options = environment.Options.LastDisplayOptions;
			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderListItem("Port"));
			List<SimpleRadioOption> ports = new List<SimpleRadioOption>();
			for (int i = 1; i <= 9; i++)
				ports.Add(new SimpleRadioOption("COM" + i));
			// A saved port outside COM1 to COM9 is offered too, so closing keeps it.
			if (FindOption(ports, options.GpsPort) == null && !string.IsNullOrEmpty(options.GpsPort))
				ports.Add(new SimpleRadioOption(options.GpsPort));
			rdoPort = new SimpleRadioButtonGroup(ports);
			rdoPort.SelectedOption = FindOption(ports, options.GpsPort);
			items.Add(rdoPort);

			items.Add(new HeaderListItem("Baud Rate"));
			List<SimpleRadioOption> rates = new List<SimpleRadioOption>();
			foreach (int rate in BaudRates)
				rates.Add(new SimpleRadioOption(rate.ToString()));
			// Example: a saved rate of 4000 is not in BaudRates, so "4000" becomes a seventh
			// option and is selected below.
			if (Array.IndexOf(BaudRates, options.GpsBaudRate) < 0)
				rates.Add(new SimpleRadioOption(options.GpsBaudRate.ToString()));
			rdoBaudRate = new SimpleRadioButtonGroup(rates);
			rdoBaudRate.SelectedOption = FindOption(rates, options.GpsBaudRate.ToString());
			items.Add(rdoBaudRate);

			items.Add(new HeaderListItem("Device"));
			chkNativeGps = new SimpleCheckBox("Use native GPS driver", options.UseNativeGps);
			items.Add(chkNativeGps);
			items.Add(new TextListItem("The native driver reads the port directly; otherwise the device's GPS service is used.",
				FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Small), Color.Gray));
			chkAutoStart = new SimpleCheckBox("Start GPS automatically", options.AutoStartGps);
			items.Add(chkAutoStart);

			list.SetItems(items);
			loaded = true;
		}

		protected internal override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!loaded)
				return;

			LastDisplayOptions options = environment.Options.LastDisplayOptions;
			// A group with no selection, such as an empty saved port that matches no option, keeps
			// the saved value.
			if (rdoPort.SelectedOption != null)
				options.GpsPort = rdoPort.SelectedOption.Text;
			if (rdoBaudRate.SelectedOption != null)
				options.GpsBaudRate = int.Parse(rdoBaudRate.SelectedOption.Text);
			options.UseNativeGps = chkNativeGps.IsChecked;
			options.AutoStartGps = chkAutoStart.IsChecked;
		}

		/// <summary>
		/// Returns the first option whose text matches ignoring case, or null when none does.
		/// </summary>
		static SimpleRadioOption FindOption(List<SimpleRadioOption> options, string text)
		{
			foreach (SimpleRadioOption option in options)
			{
				if (string.Equals(option.Text, text, StringComparison.InvariantCultureIgnoreCase))
					return option;
			}
			return null;
		}
	}
}
