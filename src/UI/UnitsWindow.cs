/*
 * Presents a unit-settings panel in which each radio group shows one display setting from
 * FormattingOptions.Default, and writes the user's choices back to those shared settings when Save
 * is activated. The constructor adds the scrolling list and the Save button. OnLoad then builds
 * headers, radio groups and a note, with each group pre-selected from the current settings. The
 * Save handler turns each group's selected position back into the matching enum value. It reads
 * the radio group fields that OnLoad creates, so it depends on OnLoad having run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using static Garvelix.PelroZo.Briefing.WeatherBriefing;
using Garvelix.PelroZo.Drawing;


namespace Garvelix.PelroZo.UI

{
internal partial class UnitsWindow: ScaledUIControl
{
#region Fields

ApplicationEnvironment environment;
SimpleList list;
SkdButtonBase okButton;
/// <summary>
/// Created in OnLoad and read back by OnOkButtonActivate. In each group, option position i stands
/// for the setting value i.
/// </summary>
SimpleRadioButtonGroup rdoDistancesSpeeds;
SimpleRadioButtonGroup rdoTimes;
SimpleRadioButtonGroup rdoPositions;
SimpleRadioButtonGroup rdoVisibility;
SimpleRadioButtonGroup rdoPressure;

#endregion

#region Constructor

/// <summary>

/// Creates a new instance of UnitsWindow

/// </summary>

public UnitsWindow(ApplicationEnvironment environment)

{
this.environment = environment;

// Sets DPI scaling, size and title before the list and button are added.
InitializeComponent();

list = new SimpleList { Dock = DockStyle.Fill };
base.Controls.Add(list);

okButton = SkdColorButton.CreateGreen("Save");
okButton.Activate += OnOkButtonActivate;
Buttons.AddRange(new SkdButtonBase[] { okButton });
}

#endregion

#region Private Methods

protected internal override void OnLoad(EventArgs e)

{
base .OnLoad(e);

List<SimpleListItem> items = new List<SimpleListItem>();

#region Distances and Speeds

items.Add(new HeaderItem("Distances and Speeds"));

List<SimpleRadioOption> distanceSpeed = new List<SimpleRadioOption>();
distanceSpeed.Add(new SimpleRadioOption("Nautical Miles and Knots"));
distanceSpeed.Add(new SimpleRadioOption("Statute Miles and Miles per Hour"));
distanceSpeed.Add(new SimpleRadioOption("Kilometres and Kilometres per Hour"));
rdoDistancesSpeeds = new SimpleRadioButtonGroup(distanceSpeed);
// The option order must match DistanceType's numeric values. For example, a stored DistanceType of
// 2 selects the third option, "Kilometres and Kilometres per Hour". A value outside 0 to 2 would
// index past the list.
rdoDistancesSpeeds.SelectedOption = rdoDistancesSpeeds.Options[(int) FormattingOptions.Default.DistanceType];
items.Add(rdoDistancesSpeeds);
#endregion
#region Dates and Times

items.Add(new HeaderItem("Dates and Times"));

List<SimpleRadioOption> times = new List<SimpleRadioOption>();
times.Add(new SimpleRadioOption("Universal Coordinated Time"));
times.Add(new SimpleRadioOption("Local Time"));
rdoTimes = new SimpleRadioButtonGroup(times);
// Local time is a boolean rather than an enum, so true maps to position 1 ("Local Time") and false
// maps to position 0.
rdoTimes.SelectedOption = rdoTimes.Options[FormattingOptions.Default.ShowLocalTime ? 1 : 0];
items.Add(rdoTimes);

items.Add(new TextListItem("When converting to local time, the timezone as configured on this device is used.", FontSizing.GetNormalFontSize(FontSizing.NormalFontType.Small), Color.Gray));

#endregion
#region Positions

items.Add(new HeaderItem("Positions"));

List<SimpleRadioOption> positions = new List<SimpleRadioOption>();
positions.Add(new SimpleRadioOption("Degrees, Minutes, Seconds (N514623 W0021220)"));
positions.Add(new SimpleRadioOption("Degrees, Minutes (N5146.38 W00212.33)"));
rdoPositions = new SimpleRadioButtonGroup(positions);
rdoPositions.SelectedOption = rdoPositions.Options[(int) FormattingOptions.Default.PositionType];
items.Add(rdoPositions);
#endregion
#region Visibility

items.Add(new HeaderItem("Visibility"));

List<SimpleRadioOption> visibilities = new List<SimpleRadioOption>();
visibilities.Add(new SimpleRadioOption("Metres"));
visibilities.Add(new SimpleRadioOption("Statute Miles"));
rdoVisibility = new SimpleRadioButtonGroup(visibilities);
rdoVisibility.SelectedOption = rdoVisibility.Options[(int) FormattingOptions.Default.VisibilityType];
items.Add(rdoVisibility);
#endregion
#region Pressure

items.Add(new HeaderItem("Pressure"));

List<SimpleRadioOption> pressures = new List<SimpleRadioOption>();
pressures.Add(new SimpleRadioOption("Hectopascals"));
pressures.Add(new SimpleRadioOption("Inches"));
rdoPressure = new SimpleRadioButtonGroup(pressures);
rdoPressure.SelectedOption = rdoPressure.Options[(int) FormattingOptions.Default.PressureType];
items.Add(rdoPressure);
#endregion
// The list shows items in the order they were added, so each header appears directly above its
// group.
list.SetItems(items);
}

void OnOkButtonActivate( object sender, EventArgs e)

{
// The option's position becomes the enum value. For example, choosing "Statute Miles and Miles per
// Hour" gives index 1, which becomes (DistanceType)1.
FormattingOptions.Default.DistanceType = ( DistanceType)rdoDistancesSpeeds.Options.IndexOf(rdoDistancesSpeeds.SelectedOption);
// Compares against the second option object by reference, which mirrors the 1/0 mapping used in
// OnLoad.
FormattingOptions.Default.ShowLocalTime = rdoTimes.SelectedOption == rdoTimes.Options[1];
FormattingOptions.Default.PositionType = ( PositionType)rdoPositions.Options.IndexOf(rdoPositions.SelectedOption);
FormattingOptions.Default.VisibilityType = ( VisibilityType)rdoVisibility.Options.IndexOf(rdoVisibility.SelectedOption);
FormattingOptions.Default.PressureType = ( PressureType)rdoPressure.Options.IndexOf(rdoPressure.SelectedOption);

// By this point every setting has already been written to FormattingOptions.Default. The OK result
// only reports to the code showing the window that the choices were accepted.
base .DialogResult = global::System.Windows.Forms.DialogResult.OK;
}

#endregion
}
}
