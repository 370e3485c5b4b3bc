using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Loaders;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class PlanningTests
    {
        private class Host : IDataManagerHost
        {
            public bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file) { return true; }
            public bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers) { return true; }
            public void EnqueueOperation(PelroZoAction operation, bool immediate) { operation(); }
            public bool RunOnUIThread(PelroZoAction operation) { operation(); return true; }
        }

        private static readonly EarthPosition Oxford = new EarthPosition(-1.32, 51.84);
        private static readonly EarthPosition Popham = new EarthPosition(-1.23, 51.19);
        private static readonly EarthPosition Goodwood = new EarthPosition(-0.76, 50.86);

        // Two journeys: Oxford - Popham - Goodwood at FL45 with a leg at 2500 ft and an alternate,
        // then Goodwood - Oxford; flown with an aircraft from the library.
        private static Trip MakeTrip(Aircraft aircraft)
        {
            Trip trip = new Trip(null);
            Journey first = trip.SelectedJourney;
            first.Level = VerticalPosition.FlightLevel(45);
            first.AddTurningpoint(Oxford);
            first.AddTurningpoint(Popham);
            first.AddTurningpoint(Goodwood);
            first.Legs[0].Level = VerticalPosition.Altitude(2500);
            first.Alternate = new RhumbLineLeg(new Turningpoint(Popham));
            Journey second = new Journey();
            trip.Journeys.Add(second);
            second.AddTurningpoint(Goodwood);
            second.AddTurningpoint(Oxford);
            trip.Aircraft = aircraft;
            return trip;
        }

        private static byte[] Save(Trip trip)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                FlightplanFile.Save(stream, null, trip);
                return stream.ToArray();
            }
        }

        // Saving a route and opening it again, as the route file commands do, gives back the same
        // journeys, legs, levels, alternate and the library's aircraft.
        [Fact]
        public void ASavedRouteOpensBackUnchanged()
        {
            Aircraft aircraft = new Aircraft("G-ABCD");
            List<Aircraft> library = new List<Aircraft> { new Aircraft("G-WXYZ"), aircraft };
            byte[] saved = Save(MakeTrip(aircraft));

            Trip opened = new Trip(null);
            opened.SelectedJourney.AddTurningpoint(Popham);
            FlightplanFile.Open(new MemoryStream(saved), opened, null, library, false);

            Assert.Equal(saved, Save(opened));
            Assert.Same(aircraft, opened.Aircraft);
            Assert.Equal(2, opened.Journeys.Count);
            Journey first = opened.Journeys[0];
            Assert.Equal(VerticalPosition.FlightLevel(45), first.Level);
            Assert.Equal(Oxford, first.Start.Position);
            Assert.Equal(Goodwood, first.LastLeg.Finish.Position);
            Assert.Equal(VerticalPosition.Altitude(2500), first.Legs[0].Level);
            Assert.Equal(VerticalPosition.FlightLevel(45), first.Legs[1].EffectiveLevel);
            Assert.Equal(Popham, first.Alternate.Finish.Position);
            Assert.Equal(Oxford, opened.Journeys[1].FinishPosition);
            Assert.Throws<FormatException>(() => FlightplanFile.Open(new MemoryStream(new byte[] { (byte)'<', (byte)'x', (byte)'/', (byte)'>' }), opened, null, library, false));
        }

        // Undo and redo step through the route as it was saved before and after an edit.
        [Fact]
        public void UndoAndRedoRestoreTheRouteBeforeAndAfterAnEdit()
        {
            DataManager dataManager = new DataManager(new Host(), new MessageLog(), ".", ".", ".");
            Aircraft aircraft = new Aircraft("G-ABCD");
            Trip trip = MakeTrip(aircraft);
            UndoManager undoManager = new UndoManager(trip, dataManager, new Aircraft[0]);
            undoManager.StartUndoStack();
            undoManager.ResetUndoStack();
            Assert.False(undoManager.CanUndo());

            trip.SelectedJourney.Legs[1].Level = VerticalPosition.FlightLevel(65);
            Assert.True(undoManager.Modified);
            undoManager.Undo();
            Assert.Equal(VerticalPosition.Invalid, trip.SelectedJourney.Legs[1].Level);
            Assert.Same(aircraft, trip.Aircraft);
            Assert.False(undoManager.CanUndo());
            undoManager.Redo();
            Assert.Equal(VerticalPosition.FlightLevel(65), trip.SelectedJourney.Legs[1].Level);
            Assert.Equal(Popham, trip.SelectedJourney.Alternate.Finish.Position);
        }

        // Routes sent in sync data land in the route folder and open as the route that was sent.
        [Fact]
        public void RoutesInSyncDataArriveInTheRouteFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelrozo-sync-" + Guid.NewGuid().ToString("N"));
            string sent = Directory.CreateDirectory(Path.Combine(folder, "sent")).FullName;
            string received = Directory.CreateDirectory(Path.Combine(folder, "received")).FullName;
            try
            {
                byte[] route = Save(MakeTrip(new Aircraft("G-ABCD")));
                File.WriteAllBytes(Path.Combine(sent, "away.flightplan"), route);
                MemoryStream pack = new MemoryStream();
                BinaryWriter packWriter = new BinaryWriter(pack);
                SyncUtilities.WriteFiles(packWriter, Directory.GetFiles(sent));
                MemoryStream sync = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(sync);
                writer.Write(0x7E19247A);
                writer.Write(1); // RoutePack
                writer.Write((int)pack.Length);
                writer.Write(pack.ToArray());
                sync.Position = 0;

                SyncUtilities.ReadSyncData(sync, new MessageLog(), new Host(), received, null, null, null, null, null);

                Trip opened = new Trip(null);
                using (Stream stream = File.OpenRead(Path.Combine(received, "away.flightplan")))
                    FlightplanFile.Open(stream, opened, null, new Aircraft[0], false);
                Assert.Equal(route, Save(opened));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
