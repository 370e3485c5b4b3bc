/*
 * Shows an approach summary for one aerodrome: a close-up map with zoom and static info buttons,
 * beside or above a scrolling list. The constructor wires up the map, the AirfieldMapController
 * and a copy of the aircraft overlay options. OnLoad registers the aerodrome's FIR for NOTAMs,
 * fills the list and lays out the controls. The list holds general data, runways, frequencies, the
 * nearest cached weather and applicable NOTAMs. Landscape windows put the list on the right;
 * portrait windows put it at the bottom. Each map resize repositions the buttons and refits the
 * projection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	class ApproachInfoWindow : ScaledUIControl
	{
		private Aerodrome airfield;
		private SkdButtonBase zoomInButton;
		private SkdButtonBase zoomOutButton;
		private SkdButtonBase staticInfoButton;
		private SimpleList list;
		private MapControl map;
		private AirfieldMapController mapController;
		private AircraftOverlay aircraftOverlay;
		private TafMetarContainer tafMetarContainer;
		private NotamDownloadManager notamDownloadManager;
		private DataManager dataManager;

		public ApproachInfoWindow(DataManager dataManager, Aerodrome airfield, GpsServices gpsServices, NavigationData navigationData, ApproachServices approachServices, AircraftDisplayOptions aircraftDisplayOptions, TafMetarContainer tafMetarContainer, NotamDownloadManager notamDownloadManager)
		{
			this.airfield = airfield;
			this.dataManager = dataManager;
			this.tafMetarContainer = tafMetarContainer;
			this.notamDownloadManager = notamDownloadManager;

			map = new MapControl(false);
			map.BackColor = ChartRenderer.Current.SeaColor;
			map.MapData = dataManager.MapData;
			map.Resize += OnMapResize;

			// The controller hooks the map's renderer, so Dispose releases it together with the
			// map.
			mapController = new AirfieldMapController(airfield, map.Renderer, dataManager, ChartRenderer.Current.SeaColor, PelroZoColorTable.ApproachInfoLandFillColor, PelroZoColorTable.ApproachInfoLandBorderColor);
			Controls.Add(map);

			// Copying the caller's options with trajectory display turned off leaves the shared
			// options object unchanged.
			AircraftDisplayOptions options = new AircraftDisplayOptions()
			{
				FillColor = aircraftDisplayOptions.FillColor,
				OutlineColor = aircraftDisplayOptions.OutlineColor,
				SolidFill = aircraftDisplayOptions.SolidFill,
				SymbolSizeInches = aircraftDisplayOptions.SymbolSizeInches,
				TrajectoryDisplay = TrajectoryDisplayType.None,
			};

			aircraftOverlay = new AircraftOverlay(gpsServices, navigationData, options, true, false);
			map.AddOverlay(aircraftOverlay);

			list = new SimpleList();
			list.Border = false;
			Controls.Add(list);

			string title = airfield.Name;

			// The title is the name, with the ICAO identifier in brackets after it when the
			// aerodrome has one.
			if (airfield.IcaoEntity != null)
				title += " (" + airfield.IcaoEntity.Identifier + ")";

			Title = title;

			zoomInButton = SkdColorButton.CreateOrange("+");
			zoomInButton.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Huge, FontStyle.Bold);
			zoomInButton.Activate += OnZoomButtonActivate;

			zoomOutButton = SkdColorButton.CreateOrange("-");
			zoomOutButton.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Huge, FontStyle.Bold);
			zoomOutButton.Activate += OnZoomButtonActivate;

			map.Controls.Add(zoomInButton);
			map.Controls.Add(zoomOutButton);

			staticInfoButton = SkdColorButton.CreateBlue("Static Info");
			staticInfoButton.Font = FontSizing.CreateButtonFont(FontSizing.NormalFontType.Medium, FontStyle.Bold);
			staticInfoButton.Activate += OnStaticInfoActivate;

			map.Controls.Add(staticInfoButton);
		}

		void OnStaticInfoActivate(object sender, EventArgs e)
		{
			using (StaticInfoWindow window = new StaticInfoWindow(dataManager, airfield))
			{
				window.ShowDialog(this);
			}
		}

		protected internal override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The FIR containing the aerodrome is added to the NOTAM download manager on a
			// temporary basis. PopulateList later looks up the package for that same FIR.
			IcaoEntity fir = dataManager.AirspaceManager.GetFirFromPoint(airfield.Position);

			if (fir != null)
				notamDownloadManager.AddFlightInformationRegionsTemporarily(new IcaoEntity[] { fir });

			PopulateList();
			LayoutControls();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			LayoutControls();
		}

		private void LayoutControls()
		{
			// Resizes can arrive before the map and list exist, so layout waits until both are
			// created.
			if (map == null || list == null)
				return;

			Rectangle clientRect = ClientRectangle;

			if (clientRect.Width > clientRect.Height)
			{
				int labelWidth;

				using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, FontStyle.Regular))
				using (Graphics g = CreateGraphics())
				{
					// The sample string is only measured, never shown, to size the list column for
					// a typical frequency row.
					labelWidth = IndependentText.MeasureText(g, "APP Yeovil Approach 123.456", font, TextFormattingInformation.LeftCentreTextFormat).Width;
				}

				labelWidth = (int)(labelWidth * 1.2);

				// Example: in an 800x480 client area, a measured width of 200 becomes 240. That is
				// below the 320 cap (40% of 800), so the list is 240 wide and the map 560.
				labelWidth = Math.Min(labelWidth, (int)(clientRect.Width * 0.4));

				map.Bounds = new Rectangle(clientRect.X, clientRect.Y, clientRect.Width - labelWidth, clientRect.Height);
				list.Bounds = new Rectangle(clientRect.Right - labelWidth, clientRect.Y, labelWidth, clientRect.Height);
			}

			else
			{
				// Example: in a 480x800 client area, the list takes the bottom 320 pixels and the
				// map the top 480.
				int infoHeight = (int)(clientRect.Height * 0.4);

				map.Bounds = new Rectangle(clientRect.X, clientRect.Y, clientRect.Width, clientRect.Height - infoHeight);
				list.Bounds = new Rectangle(clientRect.X, clientRect.Bottom - infoHeight, clientRect.Width, infoHeight);
			}
		}

		private void PopulateList()
		{
			List<SimpleListItem> items = new List<SimpleListItem>();

			items.Add(new HeaderListItem("General"));
			items.Add(new TextListItem("Elevation " + airfield.GetFriendlyElevation()));

			if (airfield.Circuits.Length > 0)
				items.Add(new TextListItem("Circuits " + airfield.Circuits));

			if (airfield.Runways.Count > 0)
			{
				items.Add(new HeaderListItem("Runways"));

				List<TableCell[]> runwayRows = new List<TableCell[]>();

				foreach (Runway runway in airfield.Runways)
				{
					// Each row holds the identifier, the surface type and the length converted to
					// a whole number with an "m" suffix, e.g. 799.6 shows as "800m".
					runwayRows.Add(new TableCell[]
					{
						new TableCell(runway.Identifier),
						new TableCell(runway.SurfaceType.ToString()),
						new TableCell(Convert.ToInt32(runway.Length).ToString(System.Globalization.CultureInfo.CurrentCulture) + "m"),
					});
				}

				GraphicsTable runwayTable = new GraphicsTable(runwayRows.ToArray(),
					2, 2, TableDividerType.None, Color.Black);

				runwayTable.BorderColor = Color.Transparent;
				items.Add(new TableListItem(runwayTable, FontSizing.NormalFontType.Medium));
			}

			if (airfield.Frequencies.Count > 0)
			{
				items.Add(new HeaderListItem("Frequencies"));

				List<TableCell[]> freqRows = new List<TableCell[]>();

				foreach (RadioStation station in airfield.Frequencies)
				{
					string callsign = station.Callsign;

					// A qualifier appears on a second line within the callsign cell.
					if (station.Qualifier.Length > 0)
						callsign += "\r\n" + station.Qualifier;

					// The format pads to three integer and three decimal digits, e.g. 123.45 shows
					// as "123.450".
					freqRows.Add(new TableCell[]
					{
						new TableCell(station.Designation),
						new TableCell(callsign),
						new TableCell(station.Frequency.ToString("000.000")),
					});
				}

				GraphicsTable freqTable = new GraphicsTable(freqRows.ToArray(),
					2, 2, TableDividerType.None, Color.Black);

				freqTable.BorderColor = Color.Transparent;
				items.Add(new TableListItem(freqTable, FontSizing.NormalFontType.Medium));
			}

			Metar metar;
			Taf taf;

			// The search looks at aerodromes within a radius of 25 of this one; a METAR or TAF is
			// added only when one is found.
			FindAppropriateWeatherBulletin(airfield.Position, 25, out taf, out metar);

			if (metar != null || taf != null)
			{
				if (metar != null)
					WeatherBriefing.AddDecodedMetarItems(items, metar, dataManager.WaypointManager);

				if (taf != null)
					WeatherBriefing.AddDecodedTafItems(items, taf, dataManager.WaypointManager);
			}

			List<Notam> notams = new List<Notam>();

			IcaoEntity fir = dataManager.AirspaceManager.GetFirFromPoint(airfield.Position);

			// NOTAMs need both an FIR and an ICAO entity for the aerodrome, plus a stored package
			// for that FIR. Each applicable NOTAM adds a header item and a text item.
			if (fir != null && airfield.IcaoEntity != null)
			{
				FirBriefing package = dataManager.NotamManager.GetPackageForFir(fir);

				if (package != null)
				{
					foreach (Notam notam in package.Notams)
					{
						if (notam.AppliesTo(airfield.IcaoEntity))
							notams.Add(notam);
					}
				}
			}

			if (notams.Count > 0)
			{
				items.Add(new HeaderListItem("NOTAM"));

				foreach (Notam notam in notams)
				{
					items.Add(new NotamBriefingDisplay.NotamHeaderItem(notam));
					items.Add(new NotamBriefingDisplay.NotamTextItem(notam));
				}
			}

			list.SetItems(items);
		}

		private void OnMapResize(object sender, EventArgs e)
		{
			// The map's Resize handler is attached before the buttons are created, so a resize
			// during construction stops here.
			if (zoomOutButton == null)
				return;

			Size buttonSize = SkdColorButton.MinimumButtonSize;

			// Zoom out sits at the bottom-left of the map and zoom in at the bottom-right, both at
			// the minimum button size.
			zoomOutButton.Bounds = new Rectangle(map.ClientRectangle.X,
				map.ClientRectangle.Bottom - buttonSize.Height, buttonSize.Width, buttonSize.Height);

			zoomInButton.Bounds = new Rectangle(map.ClientRectangle.Right-buttonSize.Width, map.ClientRectangle.Bottom - buttonSize.Height, buttonSize.Width, buttonSize.Height);

			if (staticInfoButton != null)
			{
				Size size;

				using (Graphics g = CreateGraphics())
				{
					size = SkdColorButton.GetButtonSize(g, staticInfoButton.Text, staticInfoButton.Font);
				}

				// Centred along the bottom edge, e.g. a map 400 wide and a button 100 wide give x
				// = 200 - 50 = 150.
				staticInfoButton.Bounds = new Rectangle(map.ClientRectangle.X+map.ClientRectangle.Width/2-size.Width/2,
					map.ClientRectangle.Bottom - size.Height, size.Width, size.Height);
			}

			// Each resize refits the projection to the aerodrome for the new size and copies only
			// the centre and scale to the map. Any zoom made with the buttons is lost.
			MercatorProjection projection = mapController.SuggestProjection(new SizeF(map.ClientRectangle.Width, map.ClientRectangle.Height));
			map.Projection.CentrePoint = projection.CentrePoint;
			map.Projection.PixelsPerMile = projection.PixelsPerMile;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The map is disposed first; the controller then detaches its handlers from the
				// map's renderer.
				map.Dispose();

				mapController.Dispose();
			}

			base.Dispose(disposing);
		}

		private void FindAppropriateWeatherBulletin(EarthPosition position, int radius, out Taf taf, out Metar metar)
		{
			taf = null;
			metar = null;

			List<Aerodrome> aerodromes = new List<Aerodrome>(dataManager.WaypointManager.AerodromeManager.FindWithin(position, radius));
			// Sorted by great-circle distance from the given position, nearest first.
			aerodromes.Sort(delegate(Aerodrome s1, Aerodrome s2) { return GreatCircle.CalculateDistance(s1.Position, position).CompareTo(GreatCircle.CalculateDistance(s2.Position, position)); });

			// METAR and TAF are chosen separately, each the first cached one in distance order, so
			// they can come from different aerodromes. Aerodromes without an ICAO entity are
			// skipped.
			foreach (Aerodrome airfield in aerodromes)
			{
				if (airfield.IcaoEntity != null)
				{
					Metar cachedMetar = tafMetarContainer.GetCachedMetar(airfield.IcaoEntity);

					if (cachedMetar != null && metar == null)
						metar = cachedMetar;

					Taf cachedTaf = tafMetarContainer.GetCachedTaf(airfield.IcaoEntity);

					if (cachedTaf != null && taf == null)
						taf = cachedTaf;
				}
			}
		}

		protected internal override bool TitleBarBorder { get { return false; } }

		private void OnZoomButtonActivate(object sender, EventArgs e)
		{
			// Zoom in divides Scale by 1.2 and zoom out multiplies it, e.g. 1.0 becomes about
			// 0.833 or 1.2. One press of each restores the scale.
			if (sender == zoomInButton)
				map.Projection.Scale /= 1.2;
			else
				map.Projection.Scale *= 1.2;
		}
	}
}
