/*
 * Builds the application's top-level menu tree once, in the constructor, and wires each item's
 * Activate event to a handler in this class. Every handler works through the shared
 * ApplicationEnvironment. Most handlers open a modal window owned by environment.Interface inside
 * a using block. The settings handlers call SaveSettings after that window closes, and the toggle
 * handlers flip option flags directly. The BeforePopup handlers recompute menu text, enabled state
 * and check marks from the environment each time a menu opens, which is why the items they touch
 * are kept as fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;
using MenuItem = Garvelix.PelroZo.UI.MenuItem;

namespace Garvelix.PelroZo.Navigation
{
    // Main menu.
    internal class StartMenu : MenuItem
    {
        /// <summary>
        /// Shared state for every handler. It supplies the main form, options, trip, data managers
        /// and in-flight services.
        /// </summary>
        private ApplicationEnvironment environment;

        // Chart menu
        private MenuItem menuChart;

        /// <summary>
        /// These three items are kept as fields because OnChartBeforePopup and
        /// OnChartOrientationBeforePopup change their enabled state, check marks or children after
        /// construction.
        /// </summary>
        private MenuItem menuChartShowEntireRoute;
        private MenuItem menuChartFollowPosition;
        private MenuItem menuChartOrientation;

        // Briefing
        private MenuItem menuBriefing;

        // Flight
        private MenuItem menuLogging;

        /// <summary>
        /// Its text is switched between "Show Breadcrumbs" and "Hide Breadcrumbs" by
        /// OnFlightBeforePopup.
        /// </summary>
        private MenuItem menuFlightBreadcrumbs;

        /// <summary>
        /// menuSwitchView is relabelled by OnBeforePopup. menuRouteView's text is copied into the
        /// route editor's title.
        /// </summary>
        private MenuItem menuSwitchView;
        private MenuItem menuRouteView;

        /// <summary>
        /// Platform ShowWindow entry point from coredll.dll. Only OnSystemMinimizeWindow calls it,
        /// to minimise the main form.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Holds the nCmdShow value that OnSystemMinimizeWindow casts to int and passes to
        /// ShowWindow.
        /// </summary>
        static class NativeMethods { internal enum ShowWindowFlags { Minimize = 6 } }

        /// <summary>
        /// The order of Add calls is the order users see, and OnChartOrientationBeforePopup depends
        /// on it. Each Activate handler is attached by indexing SubItems[Count - 1], so it must run
        /// right after its item's Add, before anything else is appended to that menu.
        /// </summary>
        public StartMenu(ApplicationEnvironment environment)
        {
            this.environment = environment;
            menuSwitchView = new MenuItem("Switch View");
            menuSwitchView.Activate += OnSwitchView;
            this.SubItems.Add(menuSwitchView);

            menuRouteView = new MenuItem("Route View");
            this.SubItems.Add(menuRouteView);
            menuRouteView.Activate += OnRouteView;

            this.SubItems.Add(new MenuSeparator());

            MenuItem menuFlight = new MenuItem("Flight");
            menuFlight.SubItems.Add(new MenuItem("Direct To..."));
            // Indexing Count - 1 picks the item just added. Here that is "Direct To...", which has
            // no field of its own.
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightDirectTo;

            // The literal text is only a placeholder. OnFlightBeforePopup replaces it with the
            // start or stop string before the Flight menu is shown.
            menuLogging = new MenuItem("logging");
            menuFlight.SubItems.Add(menuLogging);
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightLogging;

            menuFlightBreadcrumbs = new MenuItem("Show Breadcrumbs");
            menuFlight.SubItems.Add(menuFlightBreadcrumbs);
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightShowBreadcrumbs;

            menuFlight.SubItems.Add(new MenuItem("Journey Logs"));
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightJourneyLogs;

            menuFlight.SubItems.Add(new MenuItem("Timers"));
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightTimers;

            menuFlight.SubItems.Add(new MenuItem("Notepad"));
            menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightNotepad;

            // The simulator is offered only where device.xml allows simulation.
            if (Program.AllowSimulation)
            {
                menuFlight.SubItems.Add(new MenuItem("Simulator"));
                menuFlight.SubItems[menuFlight.SubItems.Count - 1].Activate += OnFlightSimulator;
            }

            // The Flight menu's popup refresh sets the logging label, its enabled state and the
            // breadcrumbs label.
            menuFlight.BeforePopup += OnFlightBeforePopup;
            this.SubItems.Add(menuFlight);

            // The orientation submenu is built below. Its three children are added in North Up,
            // Track Up, Course Up order, and OnChartOrientationBeforePopup reads them as indexes
            // 0, 1 and 2.
            menuChart = new MenuItem(LanguageStrings.MenuChart);

            menuChartShowEntireRoute = new MenuItem("Show Entire Route");
            menuChart.SubItems.Add(menuChartShowEntireRoute);
            menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += OnChartShowEntireRoute;

            menuChart.SubItems.Add(new MenuItem("Go To Waypoint..."));
            menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += OnChartFindWaypoint;

            menuChart.SubItems.Add(new MenuSeparator());

            menuChartOrientation = new MenuItem(LanguageStrings.MenuOrientation);
            menuChartOrientation.BeforePopup += OnChartOrientationBeforePopup;
            menuChart.SubItems.Add(menuChartOrientation);

            menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonNorthUp));
            menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += OnChartOrientationNorthUp;

            // "Track Up" maps to MapFollowMode.FollowHeadingUp, not to a track-named mode; see
            // OnChartOrientationTrackUp.
            menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonTrackUp));
            menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += OnChartOrientationTrackUp;

            menuChartOrientation.SubItems.Add(new MenuItem(LanguageStrings.ButtonCourseUp));
            menuChartOrientation.SubItems[menuChartOrientation.SubItems.Count - 1].Activate += OnChartOrientationCourseUp;

            menuChartFollowPosition = new MenuItem(LanguageStrings.MenuFollowPosition);
            menuChart.SubItems.Add(menuChartFollowPosition);
            menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += OnChartFollowPosition;

            menuChart.SubItems.Add(new MenuSeparator());
            menuChart.SubItems.Add(new MenuItem("Load/Unload Charts"));
            menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += OnChartChartManager;

            menuChart.SubItems.Add(new MenuSeparator());
            menuChart.SubItems.Add(new MenuItem("Map Features..."));
            menuChart.SubItems[menuChart.SubItems.Count - 1].Activate += OnChartMapFeatures;

            
            this.SubItems.Add(menuChart);
            menuChart.BeforePopup += OnChartBeforePopup;

            menuBriefing = new MenuItem("Briefing");

            menuBriefing.SubItems.Add(new MenuItem("NOTAM"));
            menuBriefing.SubItems[menuBriefing.SubItems.Count - 1].Activate += OnBriefingNotam;

            menuBriefing.SubItems.Add(new MenuItem("TAF and METAR"));
            menuBriefing.SubItems[menuBriefing.SubItems.Count - 1].Activate += OnBriefingWeather;

            menuBriefing.SubItems.Add(new MenuItem("Radio"));
            menuBriefing.SubItems[menuBriefing.SubItems.Count - 1].Activate += OnBriefingNearbyAts;

            this.SubItems.Add(menuBriefing);
            menuBriefing.BeforePopup += OnBriefingBeforePopup;

            MenuItem menuSettings = new MenuItem(LanguageStrings.MenuSettings);
            menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuPreferences));
            menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsPreferences;

            menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuWarnings));
            menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsWarningOptions;

            menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuInstruments));
            menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsInstruments;
            
            menuSettings.SubItems.Add(new MenuItem(LanguageStrings.MenuOptionsChangeUnits));
            menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsChangeUnits;

            menuSettings.SubItems.Add(new MenuItem("GPS Setup"));
            menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsGpsSetup;

            // Checked once, while the menu is built. If rotation support is not reported at that
            // point, "Rotate Screen" never appears.
            if (Win32.IsDisplayRotationSupported)
            {
                menuSettings.SubItems.Add(new MenuItem("Rotate Screen"));
                menuSettings.SubItems[menuSettings.SubItems.Count - 1].Activate += OnSettingsRotateDisplay;
            }

            this.SubItems.Add(new MenuSeparator());
            this.SubItems.Add(menuSettings);

            MenuItem menuSystem = new MenuItem("System");
            menuSystem.SubItems.Add(new MenuItem("Minimize Window"));
            menuSystem.SubItems[menuSystem.SubItems.Count - 1].Activate += OnSystemMinimizeWindow;

            menuSystem.SubItems.Add(new MenuItem("Toggle Keyboard"));
            menuSystem.SubItems[menuSystem.SubItems.Count - 1].Activate += OnSystemToggleKeyboard;

            menuSystem.SubItems.Add(new MenuSeparator());
            menuSystem.SubItems.Add(new MenuItem(Properties.LanguageStrings.ButtonExit));
            menuSystem.SubItems[menuSystem.SubItems.Count - 1].Activate += OnSystemExit;

            this.SubItems.Add(menuSystem);
        }

        private void OnTest(object sender, EventArgs e)
        {
        }


        // -------------------------------------------
        // Menu events
        // -------------------------------------------

        protected internal override void OnBeforePopup(EventArgs e)
        {
            base.OnBeforePopup(e);

            // Needs the map's parent to be a FlightDisplay; any other parent makes this cast throw
            // InvalidCastException. The label names the view the user would switch to, not the
            // current one.
            FlightDisplay display = (FlightDisplay)environment.Interface.Map.Parent;
            // Only the FlightDisplayType.Maps state is tested here, so any other display type is
            // offered Chart View.
            menuSwitchView.Text = (display.DisplayType == FlightDisplayType.Maps) ? "Instrument View" : "Chart View";
        }

        private void OnSwitchView(object sender, EventArgs e)
        {
            // The same cast as in OnBeforePopup. AnimateViewTransition performs the switch between
            // the two views.
            FlightDisplay display = (FlightDisplay)environment.Interface.Map.Parent;
            display.AnimateViewTransition();
        }

        private void OnRouteView(object sender, EventArgs e)
        {
            // The editor receives the trip, documents, data, services, weather, NOTAM and options
            // objects from the environment. It is disposed by the using block once the modal
            // dialog returns.
            using (RouteEditorWindow route = new RouteEditorWindow(environment, environment.Trip, environment.DocumentManagement,
                environment.DataManager, environment.InFlightServices, environment.TafMetarContainer, environment.NotamDownloadManager, environment.Options))
            {
                route.Title = menuRouteView.Text;
                route.ShowDialog(environment.Interface);
            }
       }

        private void OnFlightDirectTo(object sender, EventArgs e)
        {
            // Direct To needs a known position. Without one a warning is shown and no window
            // opens.
            if (environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown)
            {
                environment.Interface.ShowWarningMessage(LanguageStrings.NoticePositionRequired);
                return;
            }

            DirectToWindow.ShowShell(environment);
        }

        private void OnFlightLogging(object sender, EventArgs e)
        {
            // Start wins when both are possible. If the logger allows neither, the click does
            // nothing, and OnFlightBeforePopup disables the item in that state.
            JourneyLogger logger = environment.InFlightServices.JourneyLogger;

            if (logger.CanStartLoggingManually)
                logger.StartLogging();
            else if (logger.CanStopLoggingManually)
                logger.StopLogging();
        }

        private void OnFlightNotepad(object sender, EventArgs e)
        {
            using (NotepadWindow window = new NotepadWindow())
            {
                window.ShowDialog(environment.Interface);
            }
        }

        private void OnFlightSimulator(object sender, EventArgs e)
        {
            // Hands the trip, data, atmospheric model and in-flight services to the planning code
            // that starts the simulator. The item only exists when Program.AllowSimulation is
            // true.
            PlanningShellFunctions.LaunchSimulator(environment.Trip, environment.DataManager, environment.AtmosphericModelManager, environment.InFlightServices);
        }

        private void OnFlightTimers(object sender, EventArgs e)
        {
            using (TimersWindow window = new TimersWindow(environment.InFlightServices.TimerService))
            {
                window.ShowDialog(environment.Interface);
            }
        }

        private void OnFlightJourneyLogs(object sender, EventArgs e)
        {
            // The wait cursor is set before the window is constructed, so it shows while
            // construction runs.
            Cursor.Current = Cursors.WaitCursor;

            using (JourneyLogsWindow window = new JourneyLogsWindow(environment.FlightLogsOverlay, environment.DataManager.WaypointManager, 
                environment.InFlightServices.JourneyLogger))
            {
                window.ShowDialog(environment.Interface);
            }
        }

        private void OnFlightBeforePopup(object sender, EventArgs e)
        {
            // Example: CanStart true and CanStop false gives the start-logging label, enabled.
            // CanStop true shows the stop label. Both false shows the start label, disabled.
            JourneyLogger logger = environment.InFlightServices.JourneyLogger;

            if (logger.CanStopLoggingManually)
                menuLogging.Text = LanguageStrings.ButtonStopLogging;
            else
                menuLogging.Text = LanguageStrings.ButtonStartLogging;

            menuLogging.Enabled = (logger.CanStartLoggingManually || logger.CanStopLoggingManually);
            // The label describes the action a click performs. It reads "Hide" when breadcrumbs
            // are already shown.
            menuFlightBreadcrumbs.Text = environment.Options.BreadcrumbOptions.ShowBreadcrumbs ? "Hide Breadcrumbs" : "Show Breadcrumbs";
        }

        private void OnFlightShowBreadcrumbs(object sender, EventArgs e)
        {
            // Only flips the option. The menu label is recomputed the next time the Flight menu
            // opens.
            environment.Options.BreadcrumbOptions.ShowBreadcrumbs = !environment.Options.BreadcrumbOptions.ShowBreadcrumbs;
        }

        private void OnBriefingBeforePopup(object sender, EventArgs e)
        {
        }

        private void OnBriefingNotam(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            using (NotamBriefingDisplay display = new NotamBriefingDisplay(environment))
            {
                display.ShowDialog(environment.Interface);
            }
        }

        private void OnBriefingWeather(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            // The weather briefing receives the TAF/METAR container, the waypoint manager and the
            // whole environment.
            using (WeatherBriefing briefing = new WeatherBriefing(environment.TafMetarContainer, environment.DataManager.WaypointManager, environment))
            {
                briefing.ShowDialog(environment.Interface);
            }
        }

        private void OnBriefingNearbyAts(object sender, EventArgs e)
        {
            // Nearby radio needs both a known position and a real altitude. A NaN altitude blocks
            // it just as an unknown position does.
            if (environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown ||
                (float.IsNaN(environment.InFlightServices.NavigationData.Altitude)))
            {
                environment.Interface.ShowWarningMessage(LanguageStrings.NoticePositionRequired);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // Uses the trip's SelectedJourney as it is at the moment of the click.
            using (NearbyAts ats = new NearbyAts(environment.DataManager, environment.InFlightServices, environment.Trip.SelectedJourney))
            {
                ats.ShowDialog(environment.Interface);
            }
        }

        private void OnSettingsRotateDisplay(object sender, EventArgs e)
        {
            // Passes the last display options and the main form to the rotator. The meaning of the
            // final true argument is not shown here.
            ScreenRotator.RotateScreenShell(environment.Options.LastDisplayOptions, environment.Interface, true);
        }

        private void OnSystemExit(object sender, EventArgs e)
        {
            // Closes the main form. Any shutdown work follows from that form's close handling.
            environment.Interface.Close();
        }

        private void OnSystemToggleKeyboard(object sender, EventArgs e)
        {
            ScreenUtilities.ToggleInputPanel();
        }

        private void OnSystemMinimizeWindow(object sender, EventArgs e)
        {
            // The return value of ShowWindow is ignored.
            ShowWindow(environment.Interface.Handle, (int)NativeMethods.ShowWindowFlags.Minimize);
        }

        private void OnSettingsInstruments(object sender, EventArgs e)
        {
            // The instrument window edits the instrument and extended-centreline option objects it
            // is given.
            using (InstrumentOptionsWindow window = new InstrumentOptionsWindow(environment.Options.InstrumentOptions, environment.Options.ExtendedCentrelineOptions))
            {
                window.ShowDialog(environment.Interface);
            }

            // Settings are saved after the dialog closes, whatever its result. The same pattern
            // follows the GPS, units, warnings, preferences and map-features windows.
            environment.SaveSettings();
        }

        private void OnSettingsGpsSetup(object sender, EventArgs e)
        {
            using (GpsOptionsWindow window = new GpsOptionsWindow(environment))
            {
                window.ShowDialog(environment.Interface);
            }

            environment.SaveSettings();
        }

        private void OnSettingsChangeUnits(object sender, EventArgs e)
        {
            using (UnitsWindow window = new UnitsWindow(environment))
            {
                window.ShowDialog(environment.Interface);
            }

            environment.SaveSettings();
        }

        private void OnSettingsWarningOptions(object sender, EventArgs e)
        {
            using (WarningOptionsWindow window = new WarningOptionsWindow(environment))
            {
                window.ShowDialog(environment.Interface);
            }

            environment.SaveSettings();
        }

        private void OnSettingsPreferences(object sender, EventArgs e)
        {
            using (OptionsWindow window = new OptionsWindow(environment))
            {
                window.ShowDialog(environment.Interface);
            }

            environment.SaveSettings();
        }

        private void OnChartOrientationBeforePopup(object sender, EventArgs e)
        {
            // Indexes 0 to 2 depend on the Add order in the constructor. Exactly one item is
            // checked when the mode is one of the three listed here; none is checked for any other
            // mode.
            menuChartOrientation.SubItems[0].Checked = (environment.Options.AircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowNorthUp);
            menuChartOrientation.SubItems[1].Checked = (environment.Options.AircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowHeadingUp);
            menuChartOrientation.SubItems[2].Checked = (environment.Options.AircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowCourseUp);
        }

        private void OnChartOrientationNorthUp(object sender, EventArgs e)
        {
            environment.Options.AircraftDisplayOptions.MapFollowMode = MapFollowMode.FollowNorthUp;
        }

        private void OnChartOrientationTrackUp(object sender, EventArgs e)
        {
            // Labelled "Track Up" in the menu but sets FollowHeadingUp.
            environment.Options.AircraftDisplayOptions.MapFollowMode = MapFollowMode.FollowHeadingUp;
        }

        private void OnChartOrientationCourseUp(object sender, EventArgs e)
        {
            environment.Options.AircraftDisplayOptions.MapFollowMode = MapFollowMode.FollowCourseUp;
        }

        private void OnChartMapFeatures(object sender, EventArgs e)
        {
            using (MapFeaturesWindow window = new MapFeaturesWindow(environment.Options.MappingOptions))
            {
                window.ShowDialog(environment.Interface);
            }

            environment.SaveSettings();
        }

        private void OnChartChartManager(object sender, EventArgs e)
        {
            // No SaveSettings call follows this window, unlike the option windows.
            using (ChartManagerWindow window = new ChartManagerWindow(environment.DataManager, environment.ChartManager))
            {
                window.ShowDialog(environment.Interface);
            }
        }

        private void OnChartBeforePopup(object sender, EventArgs e)
        {
            // Enabled only when the selected journey has at least one leg. With zero legs "Show
            // Entire Route" is greyed out.
            menuChartShowEntireRoute.Enabled = (environment.Trip.SelectedJourney.Legs.Count == 0) ? false : true;
            // The check mark mirrors FollowEnabled, which OnChartFollowPosition toggles.
            menuChartFollowPosition.Checked = environment.Options.AircraftDisplayOptions.FollowEnabled;
        }

        private void OnChartFollowPosition(object sender, EventArgs e)
        {
            environment.Options.AircraftDisplayOptions.FollowEnabled = !environment.Options.AircraftDisplayOptions.FollowEnabled;
        }

        private void OnChartFindWaypoint(object sender, EventArgs e)
        {
            using (WaypointFinder finder = new WaypointFinder(environment.DataManager.WaypointManager, environment.PostCodeSearch))
            {
                // Any result other than OK, such as a cancelled dialog, returns without
                // highlighting.
                if (finder.ShowDialog(environment.Interface) != DialogResult.OK)
                    return;

                // This runs inside the using block, so the selected position is read before the
                // finder is disposed. The highlight uses that position both as its location and as
                // a point geometry.
                environment.HighlightingService.RequestHighlight(finder.SelectedWaypointPosition, new PositionGeometry(finder.SelectedWaypointPosition));
            }
        }

        private void OnChartShowEntireRoute(object sender, EventArgs e)
        {
            // The follower is suspended first, and then the map zooms to the route. FollowEnabled
            // in the options is left unchanged, so the Follow Position check mark stays as it was.
            environment.Interface.MapController.MapFollower.SuspendFollowing();
            environment.Interface.MapController.ZoomToRoute();
        }
    }
}
