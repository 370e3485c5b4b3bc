/*
 * Tests route planning in a started program. A trip is built from three fixed positions and
 * written to bytes with FlightplanFile.Save. Those bytes are the reference each test compares
 * against after saving, clearing, opening, undoing or receiving by sync. Each test holds its own
 * ProgramStart for its whole body, so the environment, its DocumentManagement and its undo manager
 * start fresh and are torn down by the using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class PlanningTests
    {
        /// <summary>
        /// Fixed positions shared by the tests; the round-trip checks compare opened positions to
        /// these with exact equality.
        /// </summary>
        private static readonly EarthPosition Oxford = new EarthPosition(-1.32, 51.84);
        private static readonly EarthPosition Popham = new EarthPosition(-1.23, 51.19);
        private static readonly EarthPosition Goodwood = new EarthPosition(-0.76, 50.86);

        // Oxford - Popham - Goodwood at FL45 with a leg at 2500 ft and an alternate.
        private static void PlanFirstJourney(Journey first)
        {
            first.Level = VerticalPosition.FlightLevel(45);
            first.AddTurningpoint(Oxford);
            first.AddTurningpoint(Popham);
            first.AddTurningpoint(Goodwood);
            // Three turningpoints give two legs, so Legs[0] is Oxford to Popham; its own level
            // overrides the journey's FL45.
            first.Legs[0].Level = VerticalPosition.Altitude(2500);
            // The tests read the alternate back through Alternate.Finish.Position, which must be
            // Popham.
            first.Alternate = new RhumbLineLeg(new Turningpoint(Popham));
        }

        // Two journeys: the first journey above, then Goodwood - Oxford; flown with an aircraft
        // from the library.
        private static Trip MakeTrip(Trip trip, Aircraft aircraft)
        {
            // The trip's selected journey becomes the first journey; the second is only added to
            // Journeys and stays unselected.
            PlanFirstJourney(trip.SelectedJourney);
            Journey second = new Journey();
            trip.Journeys.Add(second);
            second.AddTurningpoint(Goodwood);
            second.AddTurningpoint(Oxford);
            trip.Aircraft = aircraft;
            return trip;
        }

        /// <summary>
        /// Serialises the trip to an array so two trips can be compared byte for byte: equal arrays
        /// mean the written files would match.
        /// </summary>
        private static byte[] Save(Trip trip)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                FlightplanFile.Save(stream, null, trip);
                return stream.ToArray();
            }
        }

        // Route View's Save and Open (DocumentManagement as the program calls them): the trip is
        // saved under a typed name in the routes folder, a new route clears it without asking, and
        // opening the file chosen from the list gives back the same journeys, levels and alternate.
        [Fact]
        public void ASavedRouteOpensBackUnchanged()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                DocumentManagement documents = environment.DocumentManagement;
                Trip trip = environment.Trip;
                PlanFirstJourney(trip.SelectedJourney);
                // Taken before any dialog, as the reference the saved file and the reopened trip
                // must both match.
                byte[] before = Save(trip);

                // The name typed here becomes away.flightplan in RoutesPath, the file read back on
                // the next lines.
                RouteTests.Answer<FileOpenDialog>(dialog =>
                {
                    dialog.Controls.OfType<TextBox>().Single().Text = "away";
                    RouteTests.Press(dialog, "Save");
                });
                Assert.True(documents.SaveRoute(true));
                string file = Path.Combine(StorageServices.Instance.RoutesPath, "away.flightplan");
                Assert.Equal(before, File.ReadAllBytes(file));

                // No notice is queued before this call, so the test expects NewRoute to clear the
                // route without asking.
                Assert.True(documents.NewRoute());
                Assert.Empty(trip.SelectedJourney.Legs);

                RouteTests.Answer<FileOpenDialog>(dialog =>
                {
                    // Index 0 picks the first listed file, which the test expects to be the route
                    // it has just saved.
                    dialog.Controls.OfType<SimpleList>().Single().SelectedIndex = 0;
                    RouteTests.Press(dialog, "Open");
                });
                Assert.True(documents.OpenRoute());

                // Byte equality checks the whole trip at once; the asserts that follow show which
                // part differs if it fails.
                Assert.Equal(before, Save(trip));
                Assert.Equal(file, documents.Filename);
                Journey opened = trip.SelectedJourney;
                Assert.Equal(VerticalPosition.FlightLevel(45), opened.Level);
                Assert.Equal(Oxford, opened.Start.Position);
                Assert.Equal(Goodwood, opened.LastLeg.Finish.Position);
                Assert.Equal(VerticalPosition.Altitude(2500), opened.Legs[0].Level);
                Assert.Equal(Popham, opened.Alternate.Finish.Position);
                // A file that is not a route does not open.
                File.WriteAllText(file, "<x/>");
                Assert.False(documents.OpenRoute(file));
            }
        }

        // Route View's Clear asks first when the route has changed since it was made (the undo
        // manager FlightDisplay creates tells): Cancel keeps the route, No clears it.
        [Fact]
        public void ClearingAChangedRouteAsksFirst()
        {
            using (ProgramStart program = new ProgramStart())
            {
                ApplicationEnvironment environment = program.Environment;
                Journey journey = environment.Trip.SelectedJourney;
                journey.AddTurningpoint(Oxford);
                journey.AddTurningpoint(Popham);
                // Adding the turningpoints marks the route as modified, and that is what makes
                // Clear ask first.
                Assert.True(environment.DocumentManagement.UndoManager.Modified);
                int kept = 0;

                using (RouteEditorWindow window = new RouteEditorWindow(environment, environment.Trip, environment.DocumentManagement,
                    environment.DataManager, environment.InFlightServices, environment.TafMetarContainer, environment.NotamDownloadManager, environment.Options))
                {
                    DisplayWindowTests.ShowAndClose(window, list =>
                    {
                        // Each answer is queued before the Clear press that raises its notice.
                        RouteTests.AnswerNotice("Cancel");
                        RouteTests.Press(window, "Clear");
                        // Two turningpoints make one leg, so after Cancel the count is 1, as
                        // checked after the window closes.
                        kept = journey.Legs.Count;
                        RouteTests.AnswerNotice("No");
                        RouteTests.Press(window, "Clear");
                    });
                }

                Assert.Equal(1, kept);
                Assert.Empty(environment.Trip.SelectedJourney.Legs);
                // Clearing also resets the modified state.
                Assert.False(environment.DocumentManagement.UndoManager.Modified);
            }
        }

        // Undo and redo step through the route as it was saved before and after an edit.
        [Fact]
        public void UndoAndRedoRestoreTheRouteBeforeAndAfterAnEdit()
        {
            using (ProgramStart program = new ProgramStart())
            {
                Aircraft aircraft = new Aircraft("G-ABCD");
                Trip trip = MakeTrip(program.Environment.Trip, aircraft);
                UndoManager undoManager = program.Environment.DocumentManagement.UndoManager;
                // Resetting makes the freshly built trip the baseline, so one Undo returns to it
                // and leaves nothing more to undo.
                undoManager.ResetUndoStack();
                Assert.False(undoManager.CanUndo());

                // Legs[1] runs from Popham to Goodwood and has no level of its own, so Undo brings
                // it back to VerticalPosition.Invalid rather than the journey's FL45.
                trip.SelectedJourney.Legs[1].Level = VerticalPosition.FlightLevel(65);
                Assert.True(undoManager.Modified);
                undoManager.Undo();
                Assert.Equal(VerticalPosition.Invalid, trip.SelectedJourney.Legs[1].Level);
                // Undo must give back the same aircraft object, not an equal copy.
                Assert.Same(aircraft, trip.Aircraft);
                Assert.False(undoManager.CanUndo());
                undoManager.Redo();
                Assert.Equal(VerticalPosition.FlightLevel(65), trip.SelectedJourney.Legs[1].Level);
                Assert.Equal(Popham, trip.SelectedJourney.Alternate.Finish.Position);
            }
        }

        // Routes sent in sync data land in the route folder and open as the route that was sent.
        [Fact]
        public void RoutesInSyncDataArriveInTheRouteFolder()
        {
            using (ProgramStart program = new ProgramStart())
            {
                // The trip is built standalone, so the environment's own trip stays empty until
                // the received route is opened.
                byte[] route = Save(MakeTrip(new Trip(null), new Aircraft("G-ABCD")));
                string sent = Path.Combine(program.DataFolder, "away.flightplan");
                File.WriteAllBytes(sent, route);
                MemoryStream pack = new MemoryStream();
                BinaryWriter packWriter = new BinaryWriter(pack);
                // The file is packed and then deleted, so the route can reach RoutesPath only
                // through the sync read.
                SyncUtilities.WriteFiles(packWriter, new[] { sent });
                File.Delete(sent);
                MemoryStream sync = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(sync);
                // The stream is a 32-bit marker followed by one section: its type (1), its length
                // in bytes and the packed files.
                writer.Write(0x7E19247A);
                writer.Write(1); // RoutePack
                writer.Write((int)pack.Length);
                writer.Write(pack.ToArray());
                // The stream is rewound so ReadSyncData reads it from the marker.
                sync.Position = 0;

                SyncUtilities.ReadSyncData(sync, program.Environment.MessageLog, program.Environment, StorageServices.Instance.RoutesPath, null, null, null, null, null);

                Assert.True(program.Environment.DocumentManagement.OpenRoute(Path.Combine(StorageServices.Instance.RoutesPath, "away.flightplan")));
                // Byte equality with the route that was sent shows it arrived unchanged, including
                // the second journey and the aircraft.
                Assert.Equal(route, Save(program.Environment.Trip));
            }
        }
    }
}
