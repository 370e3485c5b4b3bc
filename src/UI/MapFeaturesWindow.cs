/*
 * Builds the window's list when it loads. The list starts with a "Chart" heading and a two-option
 * radio group. It then walks the static Features table: entries without accessors become headings,
 * and the others become check boxes seeded from the feature set captured at load, each remembered
 * in checkBoxes. On closing, each check box's state is written back through its Set delegate, and
 * the radio group's position is cast back to ChartFeatures, all inside BeginChanges/EndChanges
 * brackets on both option objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Chooses the VFR or IFR feature set of the map and which features of the set in use are
	/// drawn. The choices are written into the mapping options when the window closes.
	/// </summary>
	internal class MapFeaturesWindow : ScaledUIControl
	{
		/// <summary>
		/// A feature the map can show, or, without accessors, a heading over the features after it.
		/// </summary>
		class Feature
		{
			/// <summary>
			/// The label shown for the check box, or the heading text when there are no accessors.
			/// </summary>
			public string Text;
			/// <summary>
			/// OnLoad tests only Get for null to decide between a heading and a check box, so a
			/// heading entry must leave both delegates unset.
			/// </summary>
			public Func<VfrMappingOptions, bool> Get;
			public Action<VfrMappingOptions, bool> Set;

			public Feature(string text)
			{
				Text = text;
			}

			public Feature(string text, Func<VfrMappingOptions, bool> get, Action<VfrMappingOptions, bool> set)
			{
				Text = text;
				Get = get;
				Set = set;
			}
		}

		/// <summary>
		/// Array order is display order: each accessor-less entry becomes a heading over the
		/// entries after it, up to the next heading.
		/// </summary>
		static readonly Feature[] Features = new Feature[]
		{
			new Feature("Airfields"),
			new Feature("Aerodromes", o => o.ShowAerodromes, (o, v) => o.ShowAerodromes = v),
			new Feature("Non-ICAO airfields", o => o.ShowNonIcaoAirfields, (o, v) => o.ShowNonIcaoAirfields = v),
			new Feature("Glider sites", o => o.ShowGliderAirfields, (o, v) => o.ShowGliderAirfields = v),
			new Feature("Private airfields", o => o.ShowPrivateAirfields, (o, v) => o.ShowPrivateAirfields = v),
			new Feature("Disused airfields", o => o.ShowDisusedAirfields, (o, v) => o.ShowDisusedAirfields = v),
			new Feature("Heliports", o => o.ShowHeliports, (o, v) => o.ShowHeliports = v),
			new Feature("Seaplane bases", o => o.ShowSeaplaneAirfields, (o, v) => o.ShowSeaplaneAirfields = v),
			new Feature("Microlight sites", o => o.ShowMicrolightAirfields, (o, v) => o.ShowMicrolightAirfields = v),
			new Feature("Airspace"),
			new Feature("Danger areas", o => o.ShowDanger, (o, v) => o.ShowDanger = v),
			new Feature("Prohibited and restricted areas", o => o.ShowProhibited, (o, v) => o.ShowProhibited = v),
			new Feature("CTR and CTA", o => o.ShowCtrCta, (o, v) => o.ShowCtrCta = v),
			new Feature("ATZ", o => o.ShowAtz, (o, v) => o.ShowAtz = v),
			new Feature("MATZ", o => o.ShowMatz, (o, v) => o.ShowMatz = v),
			new Feature("Airways", o => o.ShowAirwaysAirspace, (o, v) => o.ShowAirwaysAirspace = v),
			new Feature("FIR boundaries", o => o.ShowFir, (o, v) => o.ShowFir = v),
			new Feature("Sporting areas", o => o.ShowSporting, (o, v) => o.ShowSporting = v),
			new Feature("NOTAM", o => o.ShowNotam, (o, v) => o.ShowNotam = v),
			new Feature("Navigation"),
			new Feature("Radio aids", o => o.ShowRadioAids, (o, v) => o.ShowRadioAids = v),
			new Feature("VFR reporting points", o => o.ShowVisualReportingPoints, (o, v) => o.ShowVisualReportingPoints = v),
			new Feature("IFR reporting points", o => o.ShowInstrumentReportingPoints, (o, v) => o.ShowInstrumentReportingPoints = v),
			new Feature("User waypoints", o => o.ShowUserWaypoints, (o, v) => o.ShowUserWaypoints = v),
			new Feature("Town waypoints", o => o.ShowTownWaypoints, (o, v) => o.ShowTownWaypoints = v),
			new Feature("VFR routes", o => o.ShowVfrRoutes, (o, v) => o.ShowVfrRoutes = v),
			new Feature("Helicopter routes", o => o.ShowHelicopterRoutes, (o, v) => o.ShowHelicopterRoutes = v),
			new Feature("Obstructions", o => o.ShowObstructions, (o, v) => o.ShowObstructions = v),
			new Feature("Maximum elevation figures", o => o.ShowMef, (o, v) => o.ShowMef = v),
			new Feature("Points of interest", o => o.ShowPoi, (o, v) => o.ShowPoi = v),
			new Feature("Geography"),
			new Feature("Terrain", o => o.ShowTerrain, (o, v) => o.ShowTerrain = v),
			new Feature("Urban areas", o => o.ShowUrbanAreas, (o, v) => o.ShowUrbanAreas = v),
			new Feature("Trees", o => o.ShowTrees, (o, v) => o.ShowTrees = v),
			new Feature("Roads", o => o.ShowRoads, (o, v) => o.ShowRoads = v),
			new Feature("Road names", o => o.ShowRoadNames, (o, v) => o.ShowRoadNames = v),
			new Feature("Railways", o => o.ShowRailways, (o, v) => o.ShowRailways = v),
			new Feature("Rivers", o => o.ShowRivers, (o, v) => o.ShowRivers = v),
			new Feature("Place names", o => o.ShowGeographicalNames, (o, v) => o.ShowGeographicalNames = v),
			new Feature("Other", o => o.ShowOther, (o, v) => o.ShowOther = v),
		};

		/// <summary>
		/// The whole mapping options object; its Features value selects which set is in use.
		/// </summary>
		MappingOptions options;
		/// <summary>
		/// The set captured from options.CurrentMappingOptions at load; the check boxes read from
		/// it and write back to it.
		/// </summary>
		VfrMappingOptions shownOptions;
		SimpleList list;
		SimpleRadioButtonGroup rdoFeatures;
		/// <summary>
		/// Holds only features that have accessors, so OnClosing's write-back loop never meets a
		/// null Set.
		/// </summary>
		Dictionary<Feature, SimpleCheckBox> checkBoxes = new Dictionary<Feature, SimpleCheckBox>();
		/// <summary>
		/// Set at the end of OnLoad; without it, OnClosing would use shownOptions and rdoFeatures
		/// before they exist.
		/// </summary>
		bool loaded;

		public MapFeaturesWindow(MappingOptions options)
		{
			this.options = options;
			this.Title = "Map Features";

			list = new SimpleList { Dock = DockStyle.Fill };
			Controls.Add(list);
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The check boxes edit the feature set in use when the window opens.
			shownOptions = options.CurrentMappingOptions;
			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderListItem("Chart"));
			List<SimpleRadioOption> sets = new List<SimpleRadioOption>();
			// Option order follows ChartFeatures: Vfr, Ifr.
			sets.Add(new SimpleRadioOption("VFR features"));
			sets.Add(new SimpleRadioOption("IFR features"));
			rdoFeatures = new SimpleRadioButtonGroup(sets);
			// The enum's numeric value picks the option by position, and OnClosing's cast of the
			// option's position maps it back to the enum.
			rdoFeatures.SelectedOption = sets[(int)options.Features];
			items.Add(rdoFeatures);

			foreach (Feature feature in Features)
			{
				if (feature.Get == null)
				{
					items.Add(new HeaderListItem(feature.Text));
					continue;
				}

				// Each box starts from the current value in the captured set, read through the
				// feature's Get delegate.
				SimpleCheckBox checkBox = new SimpleCheckBox(feature.Text, feature.Get(shownOptions));
				checkBoxes[feature] = checkBox;
				items.Add(checkBox);
			}

			list.SetItems(items);
			loaded = true;
		}

		protected internal override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// A window closed before it loaded has no choices to save, so the options are left
			// untouched.
			if (!loaded)
				return;

			// The feature set's bracket opens inside the options' bracket and closes first, so the
			// two brackets nest.
			options.BeginChanges();
			shownOptions.BeginChanges();
			foreach (KeyValuePair<Feature, SimpleCheckBox> pair in checkBoxes)
				pair.Key.Set(shownOptions, pair.Value.IsChecked);
			// IndexOf gives the selected option's position, 0 or 1, which the cast turns back into
			// the matching ChartFeatures value.
			options.Features = (ChartFeatures)rdoFeatures.Options.IndexOf(rdoFeatures.SelectedOption);
			shownOptions.EndChanges();
			options.EndChanges();
		}
	}
}
