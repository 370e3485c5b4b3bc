/*
 * Exercises the program's windows and start menu the way a user would, by raising WinForms events
 * and reaching private members through reflection. Most tests build a ProgramStart, take the
 * display's private start menu, walk to an item with Item (which raises BeforePopup on each level
 * it opens) and activate it. Modal windows are handled by a WinForms Timer started before
 * activation: its ticks are delivered inside the modal message loop, where they close any message
 * boxes, edit the visible dialog once and press the dialog's closing button. The options and
 * simulator tests put back the option and the AllowSimulation flag they change in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;
using Message = Garvelix.Aviation.Message;
using MenuItem = Garvelix.PelroZo.UI.MenuItem;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class DisplayWindowTests
    {
        // Opens the window as the start menu does, lets edit change its rows once it has loaded,
        // then closes it the way its Back button does.
        internal static void ShowAndClose(ScaledUIControl window, Action<SimpleList> edit)
        {
            // ShowDialog blocks until the window closes, so the edit has to run from inside its
            // modal loop; BeginInvoke queues it to run after the Load handlers have returned
            // instead of during them.
            window.Load += delegate
            {
                window.BeginInvoke(new MethodInvoker(delegate
                {
                    // Single throws when the window holds no SimpleList or more than one, which
                    // fails the test.
                    edit(window.Controls.OfType<SimpleList>().Single());
                    window.Close();
                }));
            };
            // Returns only after the Close queued above has run, so anything the edit stored is
            // set by then.
            window.ShowDialog(null);
        }

        // Messages window (opened from the status instrument): the log's messages, newest first.
        [Fact]
        public void MessagesWindowListsTheLogNewestFirst()
        {
            MessageLog log = new MessageLog();
            // Two messages are logged with the error first, so newest-first puts NOTAMs updated at
            // index 0 and GPS lost at index 1.
            log.ShowMessage(new Message("GPS lost", MessageSeverity.Error));
            log.ShowMessage(new Message("NOTAMs updated", MessageSeverity.Information));
            // The row text is taken from TextListItem's non-public instance field named text, by
            // reflection.
            FieldInfo text = typeof(TextListItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            List<string> shown = null;

            using (MessagesWindow window = new MessagesWindow(log))
            {
                // shown stays null if the window never loads, and the Count below then throws.
                ShowAndClose(window, list => shown = list.Items.Select(i => (string)text.GetValue(i)).ToList());
            }

            Assert.Equal(2, shown.Count);
            // EndsWith lets a row carry text before the message, so only its end is checked.
            Assert.EndsWith("NOTAMs updated", shown[0]);
            Assert.EndsWith("GPS lost", shown[1]);
        }
    }

    public class FlightDisplayTests
    {
        // The display's start menu, as its start button hands it to the menu looper.
        static MenuItem StartMenu(ProgramStart program)
        {
            // Reads the non-public instance field startMenu from the form's FlightDisplay.
            return (MenuItem)typeof(FlightDisplay).GetField("startMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(program.Form.FlightDisplay);
        }

        // Walks the menus as the looper opens them (each gets its BeforePopup) to the named item.
        static MenuItem Item(MenuItem menu, params string[] path)
        {
            foreach (string text in path)
            {
                // BeforePopup is raised before SubItems is searched, since its handlers may add or
                // relabel items; the item finally returned does not get its own BeforePopup, which
                // is why the orientation test raises it itself.
                menu.OnBeforePopup(EventArgs.Empty);
                menu = menu.SubItems.Single(i => i.Text == text);
            }
            return menu;
        }

        // A press and release in the middle of a button.
        static void Press(Control button)
        {
            // One left click at the button's centre, wheel delta 0.
            MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, button.Width / 2, button.Height / 2, 0);
            // OnMouseDown and OnMouseUp are protected on Control, hence the reflection; down must
            // come before up for a press.
            foreach (string step in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { press });
        }

        // Taps the menu item; the window it opens gets edit, then is closed by its button of that
        // text. Returns the window that showed (a notice shown instead is closed, giving null).
        static ScaledUIControl OpenAndClose(MenuItem item, Action<ScaledUIControl> edit, string button)
        {
            ScaledUIControl shown = null;
            // A System.Windows.Forms.Timer ticks through the message loop, which keeps running
            // inside the modal window that PerformActivate opens, so the handler can act while
            // that call is still blocked.
            using (Timer timer = new Timer())
            {
                timer.Interval = 20;
                timer.Tick += delegate
                {
                    // ToArray copies the list first, because closing a form removes it from
                    // OpenForms while it is being enumerated.
                    foreach (Form notice in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        notice.Close();
                    ScaledUIDialog dialog = Application.OpenForms.OfType<ScaledUIDialog>().FirstOrDefault(f => f.Visible);
                    // Once a window has been handled, later ticks do nothing, so the edit and the
                    // button press each happen once even if more ticks arrive before the dialog
                    // has closed.
                    if (dialog == null || shown != null)
                        return;
                    // The dialog must hold exactly one ScaledUIControl, which is the window
                    // returned to the caller.
                    shown = dialog.Controls.OfType<ScaledUIControl>().Single();
                    if (edit != null)
                        edit(shown);
                    // Finds the closing button by its Text, for example Save or Back, and taps it.
                    Press(dialog.Controls.OfType<SkdButtonBase>().Single(b => b.Text == button));
                };
                timer.Start();
                // Returns once the window or notice it opened has closed; if nothing modal opens,
                // it returns at once and shown stays null.
                item.PerformActivate();
            }
            return shown;
        }

        static void ToggleFirstCheckBox(ScaledUIControl window)
        {
            // Flips the first SimpleCheckBox among the window's list rows.
            SimpleCheckBox box = window.Controls.OfType<SimpleList>().Single().Items.OfType<SimpleCheckBox>().First();
            box.IsChecked = !box.IsChecked;
        }

        static void ChangeRadioGroup(ScaledUIControl window, bool last)
        {
            IEnumerable<SimpleRadioButtonGroup> groups = window.Controls.OfType<SimpleList>().Single().Items.OfType<SimpleRadioButtonGroup>();
            SimpleRadioButtonGroup group = last ? groups.Last() : groups.First();
            // Picks the first option that is not the current one, so the selection always changes;
            // the group needs at least two options.
            group.SelectedOption = group.Options.First(o => o != group.SelectedOption);
        }

        // Reads one option named "Section.Property", after setting it when a value is given.
        static object Option(object options, string path, object value = null)
        {
            // For example "NavigationOptions.DirectToIncludeNoRunways" gives the section property
            // NavigationOptions and the property DirectToIncludeNoRunways on it.
            string[] names = path.Split('.');
            object section = options.GetType().GetProperty(names[0]).GetValue(options, null);
            PropertyInfo property = section.GetType().GetProperty(names[1]);
            // A null value means read only, so this helper cannot set a setting to null.
            if (value != null)
                property.SetValue(section, value, null);
            return property.GetValue(section, null);
        }

        // Switch View moves between the map and the instruments; its label names the other view.
        [Fact]
        public void SwitchViewMovesBetweenMapAndInstruments()
        {
            using (ProgramStart program = new ProgramStart())
            {
                FlightDisplay display = program.Form.FlightDisplay;
                MenuItem menu = StartMenu(program);
                // The display starts on the map.
                Assert.Equal(FlightDisplayType.Maps, display.DisplayType);

                Item(menu, "Instrument View").PerformActivate();
                Assert.Equal(FlightDisplayType.Instruments, display.DisplayType);

                // Item raises the root's BeforePopup again, so by then the label is expected to
                // read Chart View.
                Item(menu, "Chart View").PerformActivate();
                Assert.Equal(FlightDisplayType.Maps, display.DisplayType);
            }
        }

        // Each options window opened from the menu: one setting changed, the window closed by its
        // button, and the setting is in the options and in settings.ini read back.
        [Theory]
        [InlineData("Settings|Preferences", "chkDirectToIncludeUnknown", "Save", "NavigationOptions.DirectToIncludeNoRunways")]
        [InlineData("Settings|Warnings", "box", "Back", "NavigationOptions.WarnAboutDangerProhibitedRestricted")]
        [InlineData("Settings|Instruments", "box", "Back", "InstrumentOptions.ShowDirectionIndicator")]
        [InlineData("Settings|Change Units", "last choice", "Save", "FormattingOptions.PressureType")]
        [InlineData("Settings|GPS Setup", "choice", "Back", "LastDisplayOptions.GpsPort")]
        [InlineData("Chart|Map Features...", "choice", "Back", "MappingOptions.Features")]
        public void OptionsWindowSavesItsSettingOnClose(string menuPath, string edit, string button, string setting)
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                // The value before the window edits it, used for the comparison and restored at
                // the end.
                object before = Option(environment.Options, setting);
                try
                {
                    ScaledUIControl shown = OpenAndClose(Item(StartMenu(program), menuPath.Split('|')), window =>
                    {
                        // edit is either a shorthand (box, choice, last choice) or the name of a
                        // CheckBox, which Find searches for through all nested controls.
                        if (edit == "box")
                            ToggleFirstCheckBox(window);
                        else if (edit == "choice")
                            ChangeRadioGroup(window, false);
                        else if (edit == "last choice")
                            ChangeRadioGroup(window, true);
                        else
                        {
                            CheckBox box = (CheckBox)window.Controls.Find(edit, true).Single();
                            box.Checked = !box.Checked;
                        }
                    }, button);
                    Assert.NotNull(shown);

                    object after = Option(environment.Options, setting);
                    Assert.NotEqual(before, after);
                    // The in-memory value is reset before the file is read back, so the value
                    // checked next can only have come from the settings file.
                    Option(environment.Options, setting, before);
                    IniOptionsSerializer.DeserializeOptions(environment.Options, ProgramStart.SettingsFile, environment);
                    Assert.Equal(after, Option(environment.Options, setting));
                }
                finally
                {
                    // Restores the in-memory option even when an assertion above failed.
                    Option(environment.Options, setting, before);
                }
            }
        }

        // The other windows of the menu open and close by their Back button.
        [Theory]
        [InlineData("Flight|Timers", typeof(TimersWindow))]
        [InlineData("Flight|Notepad", typeof(NotepadWindow))]
        [InlineData("Flight|Journey Logs", typeof(Garvelix.PelroZo.Analysis.JourneyLogsWindow))]
        [InlineData("Chart|Load/Unload Charts", typeof(ChartManagerWindow))]
        [InlineData("Briefing|NOTAM", typeof(Garvelix.PelroZo.Briefing.NotamBriefingDisplay))]
        [InlineData("Briefing|TAF and METAR", typeof(Garvelix.PelroZo.Briefing.WeatherBriefing))]
        [InlineData("Briefing|Radio", typeof(Garvelix.PelroZo.Briefing.NearbyAts))]
        [InlineData("Route View", typeof(Garvelix.PelroZo.Planning.RouteEditorWindow))]
        public void MenuItemOpensItsWindow(string menuPath, Type window)
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The radio list needs a position and an altitude.
                program.Environment.InFlightServices.NavigationData.Position = EarthPosition.Parse("N504649.00 W0015032.00");
                // Example position and altitude for the radio list.
                program.Environment.InFlightServices.NavigationData.Altitude = 1500;
                // No edit; each window is closed by its Back button.
                ScaledUIControl shown = OpenAndClose(Item(StartMenu(program), menuPath.Split('|')), null, "Back");

                // IsType checks the exact type of the window that was shown.
                Assert.IsType(window, shown);
                // Checks that closing by Back left no ScaledUIDialog among the open forms.
                Assert.Empty(Application.OpenForms.OfType<ScaledUIDialog>());
            }
        }

        // With device.xml allowing simulation the Flight menu offers Simulator, which asks first
        // and on Yes flies the simulator; without it the menu has no such item.
        [Fact]
        public void SimulatorItemStartsTheSimulatorOnlyWhereAllowed()
        {
            bool allowed = Program.AllowSimulation;
            try
            {
                // Each ProgramStart is created after AllowSimulation has been set for its case.
                Program.AllowSimulation = false;
                using (ProgramStart program = new ProgramStart())
                    Assert.DoesNotContain(Item(StartMenu(program), "Flight").SubItems, i => i.Text == "Simulator");

                Program.AllowSimulation = true;
                UserInterfaceServices.Instance = new UserInterfaceServices();
                using (ProgramStart program = new ProgramStart())
                using (Timer answer = new Timer())
                {
                    answer.Interval = 20;
                    answer.Tick += delegate
                    {
                        // Answers the question that Simulator asks; Replace strips the mnemonic
                        // ampersand from a button's text before comparing with Yes.
                        foreach (Form question in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                            question.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick();
                    };
                    answer.Start();

                    // Blocks on the question until the timer presses Yes.
                    Item(StartMenu(program), "Flight", "Simulator").PerformActivate();

                    // On Yes the GPS provider has become a GpsSimulator.
                    Assert.IsType<GpsSimulator>(program.Environment.InFlightServices.GpsServices.GpsProvider);
                }
            }
            finally
            {
                // Puts the flag back for other tests.
                Program.AllowSimulation = allowed;
            }
        }

        // Orientation and Follow Position set the aircraft display options, and the menu ticks the
        // one in force.
        [Fact]
        public void OrientationAndFollowSetTheDisplayOptions()
        {
            using (ProgramStart program = new ProgramStart())
            {
                AircraftDisplayOptions options = program.Environment.Options.AircraftDisplayOptions;
                MenuItem menu = StartMenu(program);
                string[] orientations = { "North Up", "Track Up", "Course Up" };
                // Paired with orientations by index, so Track Up maps to FollowHeadingUp.
                MapFollowMode[] modes = { MapFollowMode.FollowNorthUp, MapFollowMode.FollowHeadingUp, MapFollowMode.FollowCourseUp };
                for (int i = 0; i < 3; i++)
                {
                    Item(menu, "Chart", "Orientation", orientations[i]).PerformActivate();
                    Assert.Equal(modes[i], options.MapFollowMode);
                    MenuItem orientation = Item(menu, "Chart", "Orientation");
                    // Item does not raise BeforePopup on the Orientation item it returns, so it is
                    // raised here before reading the ticks.
                    orientation.OnBeforePopup(EventArgs.Empty);
                    // Exactly one orientation must be ticked, and it must be the one just chosen.
                    Assert.Equal(orientations[i], orientation.SubItems.Single(s => s.Checked).Text);
                }

                bool follow = options.FollowEnabled;
                Item(menu, "Chart", "Follow Position").PerformActivate();
                Assert.Equal(!follow, options.FollowEnabled);
                // Item raises Chart's BeforePopup before finding Follow Position, and the tick
                // must match the new state.
                Assert.Equal(!follow, Item(menu, "Chart", "Follow Position").Checked);
            }
        }

        // An Inspect item of the map's menu shows the feature's details over the display until
        // the message is tapped.
        [Fact]
        public void InspectMessageShowsAndIsDismissed()
        {
            using (ProgramStart program = new ProgramStart())
            {
                FlightDisplay display = program.Form.FlightDisplay;
                Obstruction mast = new Obstruction("Rowridge", EarthPosition.Parse("N504649.00 W0015032.00"), ObstructionType.Building, 500, 900, ObstructionLit.Unknown, 1);

                // The item is built directly, without opening the map's menu.
                new InspectMenuItem(program.Environment, mast).PerformActivate();

                // Exactly one MessageControl must have been added to the display.
                MessageControl message = display.Controls.OfType<MessageControl>().Single();
                Assert.True(message.Width > 0 && message.Height > 0);
                // OnMouseUp is protected, so it is invoked by reflection; the point (5,5) is
                // inside the message.
                typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(message, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Assert.Empty(display.Controls.OfType<MessageControl>());
            }
        }

        // Map context menu: a bare map position is offered, and Add to Route puts it on the end of
        // the selected route.
        [Fact]
        public void PositionMenuAddsThePositionToTheRoute()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                EarthPosition position = EarthPosition.Parse("N504649.00 W0015032.00");
                // An item for a position with no entity.
                EntityMenuItem item = new EntityMenuItem(environment, null, position);

                item.SubItems.Single(i => i.Text == "Add to Route").PerformActivate();

                // The position is read back from the start of the trip's selected journey.
                Assert.Equal(position, environment.Trip.SelectedJourney.Start.Position);
            }
        }
    }
}
