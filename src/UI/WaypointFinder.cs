/*
 * Provides a search screen that turns typed text into a chosen waypoint position. Each text edit
 * or waypoint-set change restarts a 500 ms timer, so a search runs only once typing pauses. The
 * search first matches names through the waypoint manager (aerodromes only in airfield mode),
 * then, if nothing matched, a postcode lookup and then an OS grid reference parse, each adding its
 * point and up to ten aerodromes nearby. The OK button is enabled whenever the typed text parses
 * as a position or a list row is selected, and pressing it closes the form with DialogResult.OK.
 */
namespace Garvelix.PelroZo.UI
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using Garvelix.Aviation;
  using Garvelix.Aviation.Managers;
  using Garvelix.PelroZo.Drawing;
  using Garvelix.PelroZo.IO;
  using Garvelix.PelroZo.Mapping;
  using Garvelix.Mapping;

  class WaypointFinder : ScaledUIControl
  {
    WaypointManager waypointManager;
    PostCodeSearch postCodeSearch;
    /// <summary>
    /// When set, name matches that are not Aerodrome instances are left out of the results.
    /// </summary>
    bool airfieldMode;
    /// <summary>
    /// Starts empty so the first non-empty text counts as a change and starts a search.
    /// </summary>
    string searchText = String.Empty;
    Waypoint selectedWaypoint;

    // The underlying list and button instances
    // Note: all other controls are built into the form
    SimpleList list;
    SkdButtonBase okButton;

    IContainer components;
    TextBox txtSearch;
    Timer tmrSearch;
    Panel panel1;

    public WaypointFinder(WaypointManager waypointManager, PostCodeSearch postCodeSearch)
    {
      this.waypointManager = waypointManager;
      this.postCodeSearch = postCodeSearch;
      InitializeComponent();

      list = new SimpleList();
      list.Dock = DockStyle.Fill;
      list.SupportsSelection = true;
      list.SelectedIndexChanged += OnListSelectedIndexChanged;
      Controls.Add(list);
      // Fill docking is laid out after the top-docked search box and spacer only if the list is
      // frontmost, so it takes just the space left below them.
      list.BringToFront();

      waypointManager.WaypointsChanged += OnWaypointsChanged;

      okButton = SkdColorButton.CreateGreen("OK");
      // Stays disabled until UpdateOKButton finds a usable position.
      okButton.Enabled = false;
      okButton.Activate += OnOKButtonActivate;
      Buttons.AddRange(new SkdButtonBase[] { okButton });
    }

    internal protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      txtSearch.Font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Regular);
    }

    void OnListSelectedIndexChanged(object sender, EventArgs e)
    {
      if (list.SelectedItem != null)
        SelectedWaypoint = ((WaypointItem) list.SelectedItem).Waypoint;
      else
        SelectedWaypoint = null;
    }

    void OnOKButtonActivate(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }

    public Waypoint SelectedWaypoint
    {
      get { return selectedWaypoint; }
      set
      {
        // Refreshes the OK button only on an actual change of selection.
        if (value != selectedWaypoint)
        {
          selectedWaypoint = value;
          UpdateOKButton();
        }
      }
    }

    public void EnableAirfieldMode()
    {
      Title = "Find Airfield";
      airfieldMode = true;
    }

    void txtSearch_TextChanged(Object sender, EventArgs e)
    {
      SearchText = txtSearch.Text;
      // Typed text alone can supply a position without any change of selection, so the button is
      // rechecked here too.
      UpdateOKButton();
    }

    public string SearchText
    {
      get { return searchText; }
      set
      {
        if (value != searchText)
        {
          searchText = value;
          TriggerSearch();
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unhooking stops the manager from keeping this form alive and from starting searches
        // after disposal.
        waypointManager.WaypointsChanged -= OnWaypointsChanged;
        // The timer is created directly rather than through components, so it is disposed here.
        tmrSearch.Dispose();
      }

      if (disposing && (components != null))
        components.Dispose();

      base.Dispose(disposing);
    }

    void OnWaypointsChanged(object sender, EventArgs e)
    {
      TriggerSearch();
    }

    /// <summary>
    /// Turning the timer off and on restarts its 500 ms countdown, so each keystroke postpones the
    /// search until input pauses.
    /// </summary>
    void TriggerSearch()
    {
      tmrSearch.Enabled = false;
      tmrSearch.Enabled = true;
    }

    void tmrSearch_Tick(object sender, EventArgs e)
    {
      PerformSearch();
    }

    void PerformSearch()
    {
      // Stops the timer so one pause in typing gives exactly one search.
      tmrSearch.Enabled = false;

      List<SimpleListItem> pendingRows = new List<SimpleListItem>();

      // Empty text skips every search, so an empty row list is passed on.
      if (SearchText.Length >= 1)
      {
        foreach (Waypoint waypoint in waypointManager.Search(SearchText, true))
        {
          if (waypoint is Aerodrome || !airfieldMode)
            pendingRows.Add(new WaypointItem(this, waypoint));
        }

        // Handle postcode searches
        if (pendingRows.Count == 0 && postCodeSearch != null)
          PerformPostCodeSearch(pendingRows);

        // Handle grid reference searches
        if (pendingRows.Count == 0)
          PerformGridReferenceSearch(pendingRows);
      }

      list.SetItems(pendingRows);
    }

    void PerformGridReferenceSearch(List<SimpleListItem> pendingRows)
    {
      // A reference failing IsValid adds no rows, leaving the list empty.
      GridReference reference = OSGridReference.Parse(SearchText);
      if (GridReference.IsValid(reference))
      {
        EarthPosition position = OSGridReference.GridReferenceToPosition(reference);
        Waypoint waypoint = new UserWaypoint(SearchText, String.Empty, position);
        pendingRows.Add(new HeaderListItem("OS Grid Reference"));
        pendingRows.Add(new WaypointItem(this, waypoint));

        AddNearbyAirfields(pendingRows, position);
      }
    }

    void PerformPostCodeSearch(List<SimpleListItem> pendingItems)
    {
      string title;
      // EarthPosition.Unknown from the lookup means no postcode matched, so no rows are added.
      EarthPosition position = postCodeSearch.Search(SearchText.ToUpper(), out title);
      if (position != EarthPosition.Unknown)
      {
        Waypoint waypoint = new UserWaypoint(SearchText, string.Empty, position);
        pendingItems.Add(new WaypointItem(this, waypoint));

        AddNearbyAirfields(pendingItems, position);
      }
    }

    void AddNearbyAirfields(List<SimpleListItem> pendingItems, EarthPosition position)
    {
      pendingItems.Add(new HeaderListItem("Nearby Airfields"));
      // Copied into a list for indexing; the first ten returned within 25 units are shown, in the
      // order FindWithin gives them.
      List<Aerodrome> nearbyAirfields = new List<Aerodrome>(waypointManager.AerodromeManager.FindWithin(position, 25d));
      for (int i = 0; i < Math.Min(nearbyAirfields.Count, 10); i++)
        pendingItems.Add(new WaypointItem(this, nearbyAirfields[i]));
    }

    /// <summary>
    /// For a visual reporting point, uses the name of its associated aerodrome when that entity is
    /// a valid ICAO identifier the manager knows, otherwise the raw entity text; every other
    /// waypoint, and a point with no associated entity, is described by its formatted position.
    /// </summary>
    public string GetLocation(Waypoint waypoint)
    {
      string location = null;
      VisualReportingPoint vrp = waypoint as VisualReportingPoint;
      if (vrp != null && vrp.AssociatedEntity.Length > 0)
      {
        Aerodrome parent = IcaoEntity.IsValidIdentifier(vrp.AssociatedEntity) != false ?
          waypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(vrp.AssociatedEntity)) : null;
        if (parent != null)
          location = parent.Name;
        else
          location = vrp.AssociatedEntity;
      }

      if (location == null)
      {
        location = FormattingOptions.Default.FormatPosition(waypoint.Position);
      }

      return location;
    }

    /// <summary>
    /// Text that parses as a position wins over the selected row, so typed coordinates are used
    /// even while another row is selected; parse exceptions are swallowed so the selection can
    /// still be used.
    /// </summary>
    public EarthPosition SelectedWaypointPosition
    {
      get
      {
        try
        {
          EarthPosition position = EarthPosition.ParseForgiving(txtSearch.Text.ToUpper());
          if (position != EarthPosition.Unknown)
            return position;
        }
        catch { }

        if (SelectedWaypoint != null)
          return SelectedWaypoint.Position;

        return EarthPosition.Unknown;
      }
    }

    void UpdateOKButton()
    {
      okButton.Enabled = (SelectedWaypointPosition != EarthPosition.Unknown);
    }

    void txtSearch_GotFocus(object sender, EventArgs e)
    {
      // Shows the on-screen input panel only while the search box has focus.
      ScreenUtilities.SetInputPanel(true);
    }

    void txtSearch_LostFocus(object sender, EventArgs e)
    {
      ScreenUtilities.SetInputPanel(false);
    }

    /// <summary>
    /// The 4-pixel white panel sits just below the search box as a spacer, since both dock to the
    /// top in reverse order of adding.
    /// </summary>
    void InitializeComponent()
    {
      txtSearch = new TextBox();
      tmrSearch = new Timer();
      panel1 = new Panel();
      SuspendLayout();

      txtSearch.Dock = DockStyle.Top;
      txtSearch.Location = new Point(0, 0);
      txtSearch.Name = "txtSearch";
      txtSearch.Size = new Size(227, 21);
      txtSearch.TabIndex = 0;
      txtSearch.TextChanged += txtSearch_TextChanged;
      txtSearch.GotFocus += txtSearch_GotFocus;
      txtSearch.LostFocus += txtSearch_LostFocus;

      tmrSearch.Interval = 500;
      tmrSearch.Tick += tmrSearch_Tick;

      panel1.BackColor = Color.White;
      panel1.Dock = DockStyle.Top;
      panel1.Location = new Point(0, 21);
      panel1.Name = "panel1";
      panel1.Size = new Size(227, 4);

      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScroll = true;
      Controls.Add(panel1);
      Controls.Add(txtSearch);
      Name = "WaypointFinder";
      Size = new Size(227, 281);
      Title = "Find Waypoint";
      ResumeLayout(false);
    }

    /// <summary>
    /// List row for one waypoint: icon on the left, its label text in the middle and a location
    /// column on the right.
    /// </summary>
    class WaypointItem : SimpleListItem
    {
      WaypointFinder window;
      Waypoint waypoint;
      /// <summary>
      /// Filled on the first Draw and reused afterwards, so GetLocation runs once per row.
      /// </summary>
      string location;

      public WaypointItem(WaypointFinder window, Waypoint waypoint)
      {
        this.window = window;
        this.waypoint = waypoint;
      }

      public Waypoint Waypoint
      {
        get { return waypoint; }
      }

      Font CreateNameColumnFont()
      {
        FontStyle style = waypoint is Aerodrome ? FontStyle.Bold : FontStyle.Regular;
        return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, style);
      }

      Font CreateOtherColumnFont()
      {
        return FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, FontStyle.Regular);
      }

      public override Size Measure(Graphics graphics, int availableWidth)
      {
        using (Font nameColumnFont = CreateNameColumnFont())
        {
          Size nameSize = IndependentText.MeasureText(graphics, waypoint.Name, nameColumnFont, TextFormattingInformation.LeftCentreTextFormat);
          int height = nameSize.Height;
          height = (int) (height * 2.1);
          height = Math.Max(height, SkdColorButton.MinimumButtonSize.Height + ScaledRendering.ScaleInt(4));
          Size size = new Size(0, height);
          return size;
        }
      }

      public override void Draw(DrawingContext context, Rectangle bounds)
      {
        using (Font nameColumnFont = CreateNameColumnFont())
        using (Font otherColumnFont = CreateOtherColumnFont())
        {
          // A square icon 80% of the row height is centred vertically, and the text columns start
          // to its right.
          int iconSize = (int) (bounds.Height * 0.8);
          Rectangle iconRectangle = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - iconSize / 2, iconSize, iconSize);
          SpotEntityRendering.DrawWaypointIcon(context, waypoint, iconRectangle);

          bounds.X += iconSize;
          bounds.Width -= iconSize;

          if (location == null)
            location = window.GetLocation(waypoint);

          Size size = IndependentText.MeasureText(context.Graphics, location, otherColumnFont, TextFormattingInformation.LeftCentreTextFormat);
          // The location column is right-aligned and capped at half the width left after the icon;
          // the name gets the rest, minus a 2-pixel scaled gap.
          size.Width = Math.Min(size.Width, bounds.Width / 2);

          Rectangle locationRectangle = new Rectangle(bounds.Right - size.Width, bounds.Y, size.Width, bounds.Height);
          DrawForegroundText(context.Graphics, location, otherColumnFont, locationRectangle, TextFormattingInformation.LeftCentreTextFormat);
          bounds.Width -= size.Width + ScaledRendering.ScaleInt(2);

          PelroZoLabel label = ChartRenderer.Current.CreateEntityLabel(waypoint);
          Rectangle cursorBounds = bounds;

          // If light in color, use black for readability
          Color backColor = Color.Black;
          // A label colour with value 100 is kept, while one with value 200 gives black.
          if (ColorUtility.ColorToHsv(label.ForeColor).Value < 150)
            backColor = label.ForeColor;

          DrawForegroundText(context.Graphics, label.Text, nameColumnFont, cursorBounds, TextFormattingInformation.LeftCentreTextFormat, backColor);
        }
      }
    }
  }
}
