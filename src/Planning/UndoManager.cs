/*
 * Keeps an undo history of the trip as serialized flight-plan snapshots in a stack of byte arrays.
 * A journey change that alters the serialized bytes, while changes are not ignored, discards any
 * undone snapshots and pushes a new one. Undo and redo move a counter down from the top of the
 * stack and reload the trip from the snapshot it points to. Snapshots are taken only after
 * StartUndoStack and while the selected journey has legs; otherwise the frame is null.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Planning
{
    internal class UndoManager
    {
        #region Private Fields
        Trip trip;
        DataManager dataManager;
        IEnumerable<Aircraft> aircraftLibrary;
        Stack<byte[]> undoStack;
        /// <summary>
        /// How many frames have been undone from the top; 0 means the newest frame is current, and
        /// the current frame sits at this index from the top.
        /// </summary>
        int undoLevels;
        /// <summary>
        /// Starts true, so journey changes during setup are not recorded until StartUndoStack runs.
        /// </summary>
        bool ignoreChanges = true;
        bool started;
        bool modified;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an UndoManager object bound to the specified trip, for the management of undoable route actions.
        /// </summary>
        public UndoManager(Trip trip, DataManager dataManager, IEnumerable<Aircraft> aircraftLibrary)
        {
            this.trip = trip;
            this.dataManager = dataManager;
            this.aircraftLibrary = aircraftLibrary;
            undoStack = new Stack<byte[]>();
            ResetUndoStack();
            trip.AnyJourneyChanged += new EventHandler(OnAnyJourneyChanged);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Whether the document has been modified.
        /// </summary>
        public bool Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        private void OnAnyJourneyChanged(object sender, EventArgs e)
        {
            byte[] ignored;
            // Comparing bytes means a change event that leaves the saved flight plan identical
            // records no frame and does not set Modified.
            if (!IgnoreChanges && HasChangedSinceLastUndoFrame(out ignored))
            {
                Modified = true;
                RecordUndoFrame();
            }
        }

        /// <summary>
        /// Controls whether the document manager should pay attention to trip changes.
        /// </summary>
        public bool IgnoreChanges
        {
            get { return ignoreChanges; }
            set { ignoreChanges = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the undo stack, to be called *after* the route has been set up and ready for editing.
        /// </summary>
        public void StartUndoStack()
        {
            started = true;
            ignoreChanges = false;
        }

        /// <summary>
        /// Resets the undo stack, typically to be used after the entire route has been replaced (e.g. by a New or Open operation)
        /// </summary>
        public void ResetUndoStack()
        {
            undoStack.Clear();
            undoLevels = 0;
            RecordUndoFrame();
            modified = false;
            OnUndoChanged(EventArgs.Empty);
        }

        private void RecordUndoFrame()
        {
            // A new change after some undos drops every undone frame, so redo history is lost:
            // three frames with undoLevels 1 pops the newest, then pushes the new one, leaving
            // three.
            for (int i = 0; i < undoLevels; i++)
            {
                undoStack.Pop();
            }

            undoLevels = 0;

            byte[] frame = CreateUndoFrame();
            undoStack.Push(frame);

            OnUndoChanged(EventArgs.Empty);
        }

        private byte[] CreateUndoFrame()
        {
            byte[] returnValue;
            if (started)
            {
                if (trip.SelectedJourney.Legs.Count > 0)
                {
                    using (System.IO.MemoryStream flightplan = new System.IO.MemoryStream())
                    {
                        IO.FlightplanFile.Save(flightplan, dataManager, trip);
                        returnValue = flightplan.ToArray();
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            return returnValue;
        }

        private bool HasChangedSinceLastUndoFrame(out byte[] newFrame)
        {
            byte[] oldFrame = GetCurrentUndoFrame();
            newFrame = CreateUndoFrame();
            // Two null frames count as unchanged, and null against bytes counts as changed, as
            // when the last leg is removed.
            if (oldFrame == null && newFrame == null)
            {
                return false;
            }
            if (oldFrame == null || newFrame == null)
            {
                return true;
            }
            if (oldFrame.Length != newFrame.Length)
            {
                return true;
            }
            for (int i = 0; i < oldFrame.Length; i++)
            {
                if (oldFrame[i] != newFrame[i])
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual void OnUndoChanged(EventArgs e)
        {
            if (UndoChanged != null)
                UndoChanged(this, e);
        }

        /// <summary>
        /// Returns true if an undo action is possible.
        /// </summary>
        public bool CanUndo()
        {
            // The bottom frame is the base and is never undone past. Example: with three frames
            // and undoLevels 0, two undos are allowed; after them undoLevels is 2, equal to Count
            // - 1, and this returns false.
            return undoStack.Count > 1 && undoLevels < undoStack.Count - 1;
        }

        /// <summary>
        /// Restores the route to the previous undo frame.
        /// </summary>
        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }
            undoLevels++;
            GoToUndoFrame();
        }

        private byte[] GetCurrentUndoFrame()
        {
            // Stack.ToArray lists items from top to bottom, so index undoLevels counts back from
            // the newest frame.
            byte[][] frames = undoStack.ToArray();
            byte[] frame = frames[undoLevels];
            return frame;
        }

        public void ClearRouteAndSelection()
        {
            trip.Clear();
            dataManager.WaypointManager.ClearHints();
        }

        private void GoToUndoFrame()
        {
            byte[] frame = GetCurrentUndoFrame();

            // Ignoring changes while the trip is rebuilt keeps OnAnyJourneyChanged from recording
            // the reload as a new frame, which would wipe the redo history.
            IgnoreChanges = true;
            trip.BeginBulkChanges();

            // Taken before clearing so the same position can be reselected, clamped to the
            // restored count: index 3 with two restored journeys selects index 1.
            int journeyIndex = trip.Journeys.IndexOf(trip.SelectedJourney);

            ClearRouteAndSelection();

            // A null frame, such as the base frame, leaves the trip cleared.
            if (frame != null)
            {
                using (System.IO.MemoryStream flightplan = new System.IO.MemoryStream(frame))
                {
                    IO.FlightplanFile.Open(flightplan, trip, dataManager, aircraftLibrary, true);
                }
                if (trip.Journeys.Count > 0)
                {
                    trip.SelectedJourney = trip.Journeys[Math.Min(journeyIndex, trip.Journeys.Count - 1)];
                }
            }

            trip.EndBulkChanges();
            IgnoreChanges = false;

            // Any undo or redo marks the document modified, even when the restored frame is the
            // one ResetUndoStack recorded.
            Modified = true;

            OnUndoChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns true if a redo action is possible.
        /// </summary>
        public bool CanRedo()
        {
            return undoLevels > 0;
        }

        /// <summary>
        /// Restores the route to the next redo frame.
        /// </summary>
        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            undoLevels--;
            GoToUndoFrame();
        }
        #endregion

        #region Events
        public event EventHandler UndoChanged;
        #endregion
    }
}
