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
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class DisplayWindowTests
    {
        // Opens the window as the start menu does, lets edit change its rows once it has loaded,
        // then closes it the way its Back button does.
        internal static void ShowAndClose(ScaledUIControl window, Action<SimpleList> edit)
        {
            window.Load += delegate
            {
                window.BeginInvoke(new MethodInvoker(delegate
                {
                    edit(window.Controls.OfType<SimpleList>().Single());
                    window.Close();
                }));
            };
            window.ShowDialog(null);
        }

        // Instruments window: what is ticked and chosen is written into the options on close, with
        // one change notice, so the display rebuilds its instruments once.
        [Fact]
        public void InstrumentWindowWritesItsChoicesOnCloseWithOneNotice()
        {
            InstrumentOptions options = new InstrumentOptions();
            ExtendedCentrelineOptions centrelines = new ExtendedCentrelineOptions();
            bool showDirectionIndicator = options.ShowDirectionIndicator;
            int notices = 0;
            options.OptionsChanged += delegate { notices++; };

            using (InstrumentOptionsWindow window = new InstrumentOptionsWindow(options, centrelines))
            {
                ShowAndClose(window, list =>
                {
                    list.Items.OfType<SimpleCheckBox>().First().IsChecked = !showDirectionIndicator;
                    SimpleRadioButtonGroup style = list.Items.OfType<SimpleRadioButtonGroup>().First();
                    style.SelectedOption = style.Options.Single(o => o.Text == "Course correction indicator");
                });
            }

            Assert.Equal(!showDirectionIndicator, options.ShowDirectionIndicator);
            Assert.Equal(DirectionIndicatorDisplayStyle.Cci, options.DirectionIndicatorDisplayStyle);
            Assert.Equal(1, notices);
        }

        // Messages window (opened from the status instrument): the log's messages, newest first.
        [Fact]
        public void MessagesWindowListsTheLogNewestFirst()
        {
            MessageLog log = new MessageLog();
            log.ShowMessage(new Message("GPS lost", MessageSeverity.Error));
            log.ShowMessage(new Message("NOTAMs updated", MessageSeverity.Information));
            FieldInfo text = typeof(TextListItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            List<string> shown = null;

            using (MessagesWindow window = new MessagesWindow(log))
            {
                ShowAndClose(window, list => shown = list.Items.Select(i => (string)text.GetValue(i)).ToList());
            }

            Assert.Equal(2, shown.Count);
            Assert.EndsWith("NOTAMs updated", shown[0]);
            Assert.EndsWith("GPS lost", shown[1]);
        }

        // Map features window: the feature set and the ticked features go into the mapping options.
        [Fact]
        public void MapFeaturesWindowWritesTheFeatureSetAndFeatures()
        {
            MappingOptions options = new MappingOptions();
            options.Features = ChartFeatures.Vfr;
            bool showAerodromes = options.Vfr.ShowAerodromes;

            using (MapFeaturesWindow window = new MapFeaturesWindow(options))
            {
                ShowAndClose(window, list =>
                {
                    // The first check box is Aerodromes, on the VFR set in use when it opened.
                    list.Items.OfType<SimpleCheckBox>().First().IsChecked = !showAerodromes;
                    SimpleRadioButtonGroup sets = list.Items.OfType<SimpleRadioButtonGroup>().First();
                    sets.SelectedOption = sets.Options[1];
                });
            }

            Assert.Equal(!showAerodromes, options.Vfr.ShowAerodromes);
            Assert.Equal(ChartFeatures.Ifr, options.Features);
        }
    }

    public class FlightDisplayTests
    {
        // The main display joins the map (as its own child, which the start menu relies on), the
        // undo manager of the route editor, Switch View and dismissable messages.
        [Fact]
        public void DisplayHostsTheMapSwitchesViewAndShowsMessages()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                FlightDisplay display = program.Form.FlightDisplay;
                Assert.Same(display, display.Map.Parent);
                Assert.NotNull(environment.DocumentManagement.UndoManager);
                Assert.Equal(FlightDisplayType.Maps, display.DisplayType);

                display.AnimateViewTransition();
                Assert.Equal(FlightDisplayType.Instruments, display.DisplayType);
                display.AnimateViewTransition();
                Assert.Equal(FlightDisplayType.Maps, display.DisplayType);

                display.ShowDismissableMessage("EGHH Info", "Bournemouth");
                Assert.Single(display.Controls.OfType<MessageControl>());
            }
        }

        // GPS setup window: port, baud rate, native driver and auto-start go into the last display
        // options on close.
        [Fact]
        public void GpsWindowWritesPortBaudRateAndSwitchesOnClose()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                LastDisplayOptions options = environment.Options.LastDisplayOptions;
                options.GpsPort = "COM1";
                options.GpsBaudRate = 4800;
                options.UseNativeGps = false;

                using (GpsOptionsWindow window = new GpsOptionsWindow(environment))
                {
                    DisplayWindowTests.ShowAndClose(window, list =>
                    {
                        SimpleRadioButtonGroup[] groups = list.Items.OfType<SimpleRadioButtonGroup>().ToArray();
                        groups[0].SelectedOption = groups[0].Options.Single(o => o.Text == "COM4");
                        groups[1].SelectedOption = groups[1].Options.Single(o => o.Text == "38400");
                        list.Items.OfType<SimpleCheckBox>().First().IsChecked = true;
                    });
                }

                Assert.Equal("COM4", options.GpsPort);
                Assert.Equal(38400, options.GpsBaudRate);
                Assert.True(options.UseNativeGps);
            }
        }

        // Warnings window: a cleared airspace class and a new warning time go into the navigation
        // options on close.
        [Fact]
        public void WarningWindowWritesWhichWarningsAndHowEarly()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                NavigationOptions options = environment.Options.NavigationOptions;
                options.WarnAboutDangerProhibitedRestricted = true;
                options.AirspaceWarningMinutes = 3;

                using (WarningOptionsWindow window = new WarningOptionsWindow(environment))
                {
                    DisplayWindowTests.ShowAndClose(window, list =>
                    {
                        list.Items.OfType<SimpleCheckBox>().First().IsChecked = false;
                        SimpleRadioButtonGroup minutes = list.Items.OfType<SimpleRadioButtonGroup>().First();
                        minutes.SelectedOption = minutes.Options.Single(o => o.Text == "5 min");
                    });
                }

                Assert.False(options.WarnAboutDangerProhibitedRestricted);
                Assert.Equal(5, options.AirspaceWarningMinutes);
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
                EntityMenuItem item = new EntityMenuItem(environment, null, position);

                item.SubItems.Single(i => i.Text == "Add to Route").PerformActivate();

                Assert.Equal(position, environment.Trip.SelectedJourney.Start.Position);
            }
        }
    }
}
