/*
 * Shows the instrument settings as one scrolling list and writes them back when the window closes.
 * OnLoad reads both options objects into check boxes and radio groups. The numeric groups are
 * built by WarningOptionsWindow.CreateChoices, which records each option's value in choiceValues.
 * OnClosing reads the controls back into the same two objects, but only once loaded is set,
 * because the controls exist only from then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Instrument settings: which instruments the instruments view shows, the style of the course
	/// indicator and track, the text size, and the extended centrelines of the approach tools. The
	/// choices are written into the two options objects when the window closes, each raising one
	/// change notice.
	/// </summary>
	internal class InstrumentOptionsWindow : ScaledUIControl
	{
		InstrumentOptions instrumentOptions;
		ExtendedCentrelineOptions centrelineOptions;
		SimpleList list;
		/// <summary>
		/// Set at the end of OnLoad; until then every control field is null.
		/// </summary>
		bool loaded;
		/// <summary>
		/// Maps each numeric radio option to its value, for all four numeric groups at once. The
		/// keys are the option objects, so the 5 in minutes ahead and the 5 in approach distance
		/// stay separate entries.
		/// </summary>
		Dictionary<SimpleRadioOption, double> choiceValues = new Dictionary<SimpleRadioOption, double>();

		SimpleCheckBox chkDirectionIndicator, chkGroundspeed, chkAltitude, chkTrack, chkDistanceNext, chkTimeNext, chkWind;
		SimpleCheckBox chkEnrouteFeatures, chkVerticalIls, chkExtendedCentrelines;
		SimpleRadioButtonGroup rdoDisplayStyle, rdoTrackDisplay, rdoEnrouteMinutes, rdoFontSize;
		SimpleRadioButtonGroup rdoApproachDistance, rdoGlideslope;

		public InstrumentOptionsWindow(InstrumentOptions instrumentOptions, ExtendedCentrelineOptions centrelineOptions)
		{
			this.instrumentOptions = instrumentOptions;
			this.centrelineOptions = centrelineOptions;
			this.Title = "Instruments";

			list = new SimpleList { Dock = DockStyle.Fill };
			Controls.Add(list);
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderListItem("Instruments"));
			items.Add(chkDirectionIndicator = new SimpleCheckBox("Direction indicator", instrumentOptions.ShowDirectionIndicator));
			items.Add(chkGroundspeed = new SimpleCheckBox("Groundspeed", instrumentOptions.ShowGroundspeed));
			items.Add(chkAltitude = new SimpleCheckBox("Altitude", instrumentOptions.ShowAltitude));
			items.Add(chkTrack = new SimpleCheckBox("Track", instrumentOptions.ShowTrack));
			items.Add(chkDistanceNext = new SimpleCheckBox("Distance to next", instrumentOptions.ShowDistanceNext));
			items.Add(chkTimeNext = new SimpleCheckBox("Time to next", instrumentOptions.ShowTimeNext));
			items.Add(chkWind = new SimpleCheckBox("Wind", instrumentOptions.ShowWind));

			items.Add(new HeaderListItem("Course indicator"));
			List<SimpleRadioOption> styles = new List<SimpleRadioOption>();
			// Option order follows DirectionIndicatorDisplayStyle: Wheel, Cci.
			styles.Add(new SimpleRadioOption("Wheel"));
			styles.Add(new SimpleRadioOption("Course correction indicator"));
			rdoDisplayStyle = new SimpleRadioButtonGroup(styles);
			// The enum's numeric value is used as the list index, so the option order must match
			// the enum's order.
			rdoDisplayStyle.SelectedOption = styles[(int)instrumentOptions.DirectionIndicatorDisplayStyle];
			items.Add(rdoDisplayStyle);

			items.Add(new HeaderListItem("Track"));
			List<SimpleRadioOption> tracks = new List<SimpleRadioOption>();
			// Option order follows TrackDisplayType: DegreesTrue, DegreesMagnetic.
			tracks.Add(new SimpleRadioOption("Degrees true"));
			tracks.Add(new SimpleRadioOption("Degrees magnetic"));
			rdoTrackDisplay = new SimpleRadioButtonGroup(tracks);
			rdoTrackDisplay.SelectedOption = tracks[(int)instrumentOptions.TrackDisplayType];
			items.Add(rdoTrackDisplay);

			items.Add(new HeaderListItem("Approaching features"));
			items.Add(chkEnrouteFeatures = new SimpleCheckBox("Show approaching features", instrumentOptions.ShowEnrouteFeatures));
			// A stored value outside 5, 10 and 15, such as 7, gets its own option between 5 and
			// 10, so closing the window keeps it.
			items.Add(rdoEnrouteMinutes = WarningOptionsWindow.CreateChoices(new double[] { 5, 10, 15 }, instrumentOptions.EnrouteFeaturesShowMinutesAhead, "{0} minutes ahead", choiceValues));

			items.Add(new HeaderListItem("Text size"));
			// Rounded to two places because the float multiplier is widened to double before
			// matching. 1.2f becomes about 1.2000000477, which would not equal 1.2 and would add a
			// second option; once rounded, it selects the x1.2 option.
			items.Add(rdoFontSize = WarningOptionsWindow.CreateChoices(new double[] { 0.8, 1, 1.2, 1.5 }, Math.Round(instrumentOptions.FontSizeMultiplier, 2), "x{0}", choiceValues));

			items.Add(new HeaderListItem("Approach"));
			// Extended centrelines come from the centreline options, while vertical guidance
			// beside it comes from the instrument options; OnClosing writes each back to its own
			// object.
			items.Add(chkExtendedCentrelines = new SimpleCheckBox("Extended centrelines", centrelineOptions.EnableExtendedCentrelines));
			items.Add(chkVerticalIls = new SimpleCheckBox("Vertical guidance", instrumentOptions.EnableVerticalIls));
			items.Add(new HeaderListItem("Approach tools distance"));
			items.Add(rdoApproachDistance = WarningOptionsWindow.CreateChoices(new double[] { 5, 10, 20, 40 }, centrelineOptions.ApproachToolsDistance, "{0} nm", choiceValues));
			items.Add(new HeaderListItem("Glideslope"));
			items.Add(rdoGlideslope = WarningOptionsWindow.CreateChoices(new double[] { 3, 3.5, 4, 5 }, centrelineOptions.Glideslope, "{0}\u00b0", choiceValues));

			list.SetItems(items);
			loaded = true;
		}

		protected internal override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!loaded)
				return;

			// The instrument settings are written first, then the centreline ones, each between
			// its own BeginChanges and EndChanges.
			instrumentOptions.BeginChanges();
			instrumentOptions.ShowDirectionIndicator = chkDirectionIndicator.IsChecked;
			instrumentOptions.ShowGroundspeed = chkGroundspeed.IsChecked;
			instrumentOptions.ShowAltitude = chkAltitude.IsChecked;
			instrumentOptions.ShowTrack = chkTrack.IsChecked;
			instrumentOptions.ShowDistanceNext = chkDistanceNext.IsChecked;
			instrumentOptions.ShowTimeNext = chkTimeNext.IsChecked;
			instrumentOptions.ShowWind = chkWind.IsChecked;
			// The selected option's position in its group is cast back to the enum, reversing the
			// indexing done in OnLoad.
			instrumentOptions.DirectionIndicatorDisplayStyle = (DirectionIndicatorDisplayStyle)rdoDisplayStyle.Options.IndexOf(rdoDisplayStyle.SelectedOption);
			instrumentOptions.TrackDisplayType = (TrackDisplayType)rdoTrackDisplay.Options.IndexOf(rdoTrackDisplay.SelectedOption);
			instrumentOptions.ShowEnrouteFeatures = chkEnrouteFeatures.IsChecked;
			// The dictionary gives the double behind the selected label. It is cast to int for the
			// minutes and to float for the text size.
			instrumentOptions.EnrouteFeaturesShowMinutesAhead = (int)choiceValues[rdoEnrouteMinutes.SelectedOption];
			instrumentOptions.FontSizeMultiplier = (float)choiceValues[rdoFontSize.SelectedOption];
			instrumentOptions.EnableVerticalIls = chkVerticalIls.IsChecked;
			instrumentOptions.EndChanges();

			centrelineOptions.BeginChanges();
			centrelineOptions.EnableExtendedCentrelines = chkExtendedCentrelines.IsChecked;
			centrelineOptions.ApproachToolsDistance = choiceValues[rdoApproachDistance.SelectedOption];
			centrelineOptions.Glideslope = choiceValues[rdoGlideslope.SelectedOption];
			centrelineOptions.EndChanges();
		}
	}
}
