/*
 * Manages the route document held in the application environment's Trip. It creates, opens, saves,
 * imports and exports that route, and shows its state in the main form title. A static registry of
 * FileImportExportBase handlers is shared by every instance and filled through
 * AddImporterExporter. Any file whose extension is not the native .flightplan goes to that
 * registry, where a handler is chosen by extension. Unsaved work is tracked through the
 * UndoManager's Modified flag; new and open ask about it, clear the trip and raise RouteCleared,
 * and a successful open then raises RouteLoaded, both events resetting the undo stack.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.Drawing.Imaging;
using Garvelix.Mapping;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
    /// <summary>
    /// Util class providing plan import/export functionality.
    /// </summary>
    internal class DocumentManagement
    {
        /// <summary>
        /// Extension used for route (non-plan) files.
        /// </summary>
        public const string EXTENSION = ".flightplan";

        /// <summary>
        /// Document export/import identification.
        /// </summary>
        private static List<FileImportExportBase> exporters = new List<FileImportExportBase>();

        /// <summary>
        /// Image for the flight plan file type.
        /// </summary>
        private static Win32.IImage flightplanImage;

        /// <summary>
        /// Adds new importer-exporter.
        /// </summary>
        /// <param name="exporter">The new exporter.</param>
        public static void AddImporterExporter (FileImportExportBase exporter)
        {
            // Handlers are appended in call order with no duplicate check; FindExporter returns
            // the first one whose extensions match, so when two handlers claim the same extension
            // the earlier registration wins.
            exporters.Add (exporter);
        }
        /// <summary>
        /// The file name of the file from which the
        /// currently loaded route has been saved to/loaded
        /// from, or <see cref="String.Empty" /> if this
        /// route has never been saved or loaded
        /// from a file.
        /// </summary>
        private string filename = string.Empty;

        /// <summary>
        /// Supplies the Trip being edited, the data manager and the dialog owner; the constructor
        /// dereferences it at once, so it must not be null.
        /// </summary>
        private ApplicationEnvironment environment;
        /// <summary>
        /// Only assigned through MainForm, so the Closing subscription always follows the current
        /// form.
        /// </summary>
        private Form mainForm;
        /// <summary>
        /// May stay null; then Modified reads false, so no save prompt appears and the undo resets
        /// and flag clearing are skipped.
        /// </summary>
        private UndoManager undoManager;

        /// <summary>
        /// The AnyJourneyChanged subscription keeps the window title in step with journey edits,
        /// but the handler does nothing until MainForm is assigned.
        /// </summary>
        public DocumentManagement (ApplicationEnvironment environment)
        {
            this.environment = environment;
            this.environment.Trip.AnyJourneyChanged += new EventHandler (OnAnyJourneyChanged);
        }

        public Trip Trip
        {
            get { return this.environment.Trip; }
        }

        public UndoManager UndoManager
        {
            get { return this.undoManager; }
            set { this.undoManager = value; }
        }

        #region RouteManagement

        /// <summary>
        /// Unsaved changes are known only through the undo manager; without one the document always
        /// counts as unmodified.
        /// </summary>
        private bool Modified
        {
            get { return this.UndoManager != null && this.UndoManager.Modified; }
        }

        /// <summary>
        /// Asks the user whether they want to save their current work and 
        /// initializes a new route
        /// </summary>
        /// <returns>False if the user cancels or the save fails.</returns>
        public bool NewRoute ()
        {
            // Cancel aborts, No discards the changes, and Yes saves through SaveRoute(false),
            // which shows a dialog only if no file name is stored; a cancelled or failed save
            // aborts so the work is not cleared.
            if (this.Modified)
            {
                /// Ask whether to save changes...
                DialogResult res =
                    MessageBox.Show ("Your route has changed. Do you want to save your changes?",
                        ApplicationEnvironment.ProductName,
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);

                if (res == DialogResult.Cancel)
                    return false;

                if (res == DialogResult.Yes)
                {
                    if (!SaveRoute (false))
                        return false;
                }
            }


            /// Clear the route and title...
            ClearRouteAndSelection (true);

            /// Done...
            return true;
        }


        #endregion

        #region Route events

        /// <summary>
        /// The undo stack is reset before handlers run, so they see a document with no history and
        /// the load itself cannot be undone back to the previous route.
        /// </summary>
        protected virtual void OnRouteLoaded (EventArgs e)
        {
            if (this.UndoManager != null)
                this.UndoManager.ResetUndoStack ();

            if (RouteLoaded != null)
                RouteLoaded (this, e);
        }

        /// <summary>
        /// Reached from ClearRouteAndSelection, which OpenRoute also calls before reading, so an
        /// open raises RouteCleared first and RouteLoaded only if loading succeeds.
        /// </summary>
        protected virtual void OnRouteCleared (EventArgs e)
        {
            if (this.UndoManager != null)
                this.UndoManager.ResetUndoStack ();

            if (RouteCleared != null)
                RouteCleared (this, e);
        }

        public event EventHandler RouteCleared;
        public event EventHandler RouteLoaded;
        #endregion

        #region Misc properties

        /// <summary>
        /// Gets or sets the file name of the file from which the
        /// currently loaded route has been saved to/loaded
        /// from.
        /// </summary>
        /// <returns>Returns the file name of the file from which the
        /// currently loaded route has been saved to/loaded
        /// from, or <see cref="String.Empty" /> if this
        /// route has never been saved or loaded
        /// from a file.</returns>
        /// <exception cref="ArgumentNullException">Thrown if value
        /// is null.</exception>
        public string Filename
        {
            get { return this.filename; }
            set
            {
                // Rejecting null lets SetFormText and SaveRoute read filename.Length directly; the
                // empty string is what stands for "no file".
                if (value == null)
                    throw new ArgumentNullException ("value");
                this.filename = value;
            }
        }

        /// <summary>
        /// Gets or sets the main form.
        /// </summary>
        /// <remarks>The main form name
        /// is reflected in the main form title.</remarks>
        public Form MainForm
        {
            get { return this.mainForm; }
            set
            {
                // Returning early on the same form avoids attaching the Closing handler a second
                // time.
                if (value == this.mainForm)
                    return;

                // The old form is detached so it no longer calls back into this instance.
                if (this.mainForm != null)
                    this.mainForm.Closing -= new System.ComponentModel.CancelEventHandler(
                        this.OnMainFormClosing);

                this.mainForm = value;
                if (this.mainForm != null)
                {
                    this.mainForm.Closing += new System.ComponentModel.CancelEventHandler(
                        this.OnMainFormClosing);
                    // The title is refreshed as soon as a form is attached rather than waiting for
                    // the next journey change.
                    this.SetFormText ();
                }
            }
        }

        private void OnMainFormClosing (object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void OnAnyJourneyChanged (object sender, EventArgs e)
        {
            // The check is required because SetFormText writes MainForm.Text without testing for
            // null.
            if (this.MainForm != null)
                this.SetFormText ();
        }
        /// <summary>
        /// Sets main form text
        /// </summary>
        private void SetFormText ()
        {
            // Example: with product name P, a selected journey with legs whose text is "J", and
            // filename "routes\trip1.flightplan", the title becomes "P: J (trip1)"; with no legs
            // it is just "P", even when a file name is stored.
            string formText = ApplicationEnvironment.ProductName;
            if (
                    this.environment.Trip.SelectedJourney.Legs.Count != 0
                )
            {
                // The journey's text is produced with the waypoint manager passed in, so it
                // depends on the current waypoint data.
                formText += ": " + this.environment.Trip.SelectedJourney.ToString (this.environment.DataManager.WaypointManager);
                if (this.filename.Length > 0)
                {
                    formText += " (" + 
                        Path.GetFileNameWithoutExtension (this.filename) + ")";
                }
            }
            this.MainForm.Text = formText;
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Clears the filename field, effectively
        /// forcing a save route as... next time a user
        /// tries to save the route.
        /// </summary>
        public void ClearFilename ()
        {
            // Only the stored name changes; the title is not refreshed and the route is left
            // untouched.
            this.filename = string.Empty;
        }

        /// <summary>
        /// Clears the route and selection sets pointer.
        /// </summary>
        /// <param name="resetFilename">Resets filename (if true).</param>
        public void ClearRouteAndSelection (bool resetFilename)
        {
            // The trip and the waypoint hints are cleared and the name reset before the event is
            // raised, so handlers see a fully reset state.
            this.environment.Trip.Clear ();
            this.environment.DataManager.WaypointManager.ClearHints ();

            if (resetFilename)
                this.filename = string.Empty;

            this.OnRouteCleared (EventArgs.Empty);
        }
        #endregion

        #region Open/Save functionality
        /// <summary>
        /// Gets flight plan image.
        /// </summary>
        private Win32.IImage FlightplanImage
        {
            get
            {
                // Loaded on first use into a static field, so the image is loaded once and reused
                // by every later open and save dialog in any instance.
                if (flightplanImage == null)
                    flightplanImage = Win32.LoadEmbeddedAlphaImage ("Garvelix.PelroZo.Resources.flightplan.png");

                return flightplanImage;
            }
        }
        /// <summary>
        /// Asks the user for a file to open that contains a saved plan, then loads it.
        /// The user is asked whether to save any changes to the current plan first.
        /// </summary>
        /// <returns>False if the user cancels the open operation or if there is an
        /// error reading the file</returns>
        public bool OpenRoute ()
        {
            // This dialog differs from the one in SaveRoute only in its third argument, false here
            // and true there.
            using (FileOpenDialog odlg = new FileOpenDialog
                (StorageServices.Instance.RoutesPath, EXTENSION, false, "Route", FlightplanImage))
            {
                DialogResult res = odlg.ShowDialog (this.environment.Interface);

                // Any result other than OK, Cancel included, returns false and leaves the current
                // route as it is.
                if (res != DialogResult.OK)
                    return false;

                // The two-argument overload catches its own load errors, so exceptions reaching
                // this catch come mainly from opening the FileStream.
                try
                {
                    using (Stream s = new FileStream (odlg.SelectedFile, FileMode.Open, FileAccess.Read))
                        return OpenRoute (odlg.SelectedFile, s);
                }
                catch (Exception exc)
                {
                    MessageBox.Show (exc.Message,
                        ApplicationEnvironment.ProductName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);

                    return false;
                }
            }
        }

        /// <summary>
        /// Gets export/import dialog filter.
        /// </summary>
        /// <param name="saving">Saving (vs opening)</param>
        /// <returns>Returns export/import dialog filter.</returns>
        private string GetDialogFilter (bool saving)
        {
            // Builds a Windows Forms filter of alternating description|pattern pairs. Example:
            // opening with one handler named "Xyz" that can import the extension "xyz" gives
            // "Supported Types|*.flightplan;*.xyz|P Files (*.flightplan)|*.flightplan|Xyz Files
            // (*.xyz)|*.xyz"; when saving, the combined first entry is left out.
            string supportedTypes = string.Empty;

            if (!saving)
            {
                List<string> extensions = new List<string> ();
                // The leading dot is dropped because ConcatenateExtensions adds "*." itself.
                extensions.Add (DocumentManagement.EXTENSION.Substring (1));
                foreach (FileImportExportBase fileImportExport in exporters)
                {
                    if ((saving && fileImportExport.CanExport) || (!saving && fileImportExport.CanImport))
                        extensions.AddRange (fileImportExport.Extensions);
                }
                supportedTypes = "Supported Types|" + ConcatenateExtensions (extensions);
            }

            // The separator is added only after the combined entry, so a saving filter does not
            // begin with "|".
            if (supportedTypes.Length > 0)
                supportedTypes += "|";

            string result = supportedTypes + ApplicationEnvironment.ProductName + " Files (*.flightplan)|*.flightplan";
            foreach (FileImportExportBase fileImportExport in exporters)
            {
                // A handler's description names only its first extension, while its pattern lists
                // all of them.
                if ((saving && fileImportExport.CanExport) || (!saving && fileImportExport.CanImport))
                    result += "|" + fileImportExport.Name + " Files (*." + fileImportExport.Extensions[0] + ")" +
                        "|" + ConcatenateExtensions (fileImportExport.Extensions);
            }

            return result;
        }

        private string ConcatenateExtensions (IEnumerable<string> extensions)
        {
            // Example: {"a", "b"} gives "*.a;*.b"; an empty sequence gives an empty string.
            string result = string.Empty;
            foreach (string extension in extensions)
            {
                if (result.Length > 0)
                    result += ";";

                result += "*." + extension;
            }

            return result;

        }

        public bool OpenRoute (string filename)
        {
            // Unlike the dialog overload, exceptions from opening the file propagate to the
            // caller; the stream is disposed once loading finishes.
            using (Stream s = new FileStream (filename, FileMode.Open, FileAccess.Read))
                return OpenRoute (filename, s);
        }

        /// <summary>
        /// The current route is cleared before the new file is read, so a failed load leaves an
        /// empty route and an empty file name.
        /// </summary>
        public bool OpenRoute (string filename, Stream stream)
        {
            if (this.Modified)
            {
                /// Ask whether to save changes...
                DialogResult res = MessageBox.Show (
                    "Your route has changed. Do you want to save your changes?",
                    ApplicationEnvironment.ProductName, 
                    MessageBoxButtons.YesNoCancel, 
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);

                if (res == DialogResult.Cancel)
                    return false;

                if (res == DialogResult.Yes)
                {
                    if (!SaveRoute (false))
                        return false;
                }
            }

            /// Clear the route...
            ClearRouteAndSelection (true);

            /// Batch start..
            environment.Trip.BeginBulkChanges ();
            // The finally block ends the bulk changes on every path, including the early false
            // returns and the catch.
            try
            {
                try
                {
                    // The native reader is chosen by a case-insensitive extension match, so
                    // "Trip.FLIGHTPLAN" counts as native; any other extension goes to the
                    // registered handlers.
                    if (StringComparer.InvariantCultureIgnoreCase.Compare (Path.GetExtension (filename), DocumentManagement.EXTENSION) == 0)
                    {
                        /// Open the route...
                        bool result = OpenRouteNative (filename, stream);
                        // A false result returns before the file name, title and RouteLoaded are
                        // updated.
                        if (!result)
                            return false;
                    }
                    else
                    {
                        bool result = OpenRouteImporter (filename, stream);
                        if (!result)
                            return false;
                    }
                }
                catch
                {
                    // If loading throws, the selected journey's legs are cleared to drop partly
                    // loaded data, and false is returned with no message shown here.
                    environment.Trip.SelectedJourney.Legs.Clear ();
                    return false;
                }
            }
            finally
            {
                /// Batch end..
                environment.Trip.EndBulkChanges ();
            }
            // The name is stored only after success; for an imported file it keeps the foreign
            // extension, so a later SaveRoute(false) writes back through that handler's export.
            this.filename = filename;
            SetFormText ();
            // RouteLoaded is raised after the bulk changes have ended, and its undo reset makes
            // the loaded route the starting point.
            NotifyRouteImported ();
            return true;
        }

        private bool OpenRouteNative (string filename, Stream stream)
        {
                try
                {
                    // Any exception from the native reader becomes a false result, with no message
                    // shown in this class.
                    FlightplanFile.Open (stream, this.environment.Trip, environment.DataManager,environment.AircraftLibrary, false);
                }
                catch
                {
                    return false;
                }
            

            /// Done...
            return true;
        }

        private bool OpenRouteImporter (string filename, Stream stream)
        {
            // An unknown extension, or a handler that cannot import, ends with a warning and false
            // before the stream is read.
            FileImportExportBase fileImportExport = FindExporter (filename);
            if (fileImportExport == null ||
                !fileImportExport.CanImport)
            {
                MessageBox.Show (ApplicationEnvironment.ProductName +
                    " does not support files of the selected type.",
                    ApplicationEnvironment.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return false;
            }

			    try
			    {
                    string report;
				    // Only the selected journey receives the imported data; a non-empty report is
				    // shown as a warning, but the import still counts as a success.
				    fileImportExport.ImportFrom (filename, stream, environment.Trip.SelectedJourney, 
					    environment.DataManager, out report);
				    if (report != null && report.Length != 0)
					    UserInterfaceServices.Instance.ShowWarningMessage (report);
			    }
			    catch (Exception exc)
			    {
				    // The exception's message is shown and false returned, which keeps OpenRoute
				    // from storing the name or raising RouteLoaded.
				    MessageBox.Show (exc.Message,
					    ApplicationEnvironment.ProductName,
					    MessageBoxButtons.OK, MessageBoxIcon.Warning,
					    MessageBoxDefaultButton.Button1);
					
				    return false;
			    }

            /// Done...
            return true;
        }


        /// <summary>
        /// Mirrors OpenRouteImporter for export, but exceptions from ExportTo are not caught here
        /// and reach SaveRoute's catch.
        /// </summary>
        private bool SaveRouteImporter (string filename, Stream stream)
        {
            FileImportExportBase fileImportExport = FindExporter (filename);
            if (fileImportExport == null ||
                !fileImportExport.CanExport)
            {
                MessageBox.Show (ApplicationEnvironment.ProductName +
                    " does not support files of the selected type.",
                    ApplicationEnvironment.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                return false;
            }

            /// Get producer string..
            string producer =
                ApplicationEnvironment.ProductName + " v" +
                typeof (DocumentManagement).Assembly.GetName ().Version.ToString ();

            /// Export the file..
            fileImportExport.ExportTo (filename, stream, environment.Trip.SelectedJourney,
                environment.DataManager, producer);
            return true;
        }

        /// <summary>
        /// Finds exporter with specified extension.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <returns>Returns exporter matching the specified
        /// filename.</returns>
        private FileImportExportBase FindExporter (string filename)
        {
            /// Get extension..
            string extension = Path.GetExtension (filename);
            // Path.GetExtension returns the dot, as in ".xyz", while handler extensions are
            // compared without it.
            if (extension.StartsWith ("."))
                extension = extension.Substring (1);

            /// Try to find exporter with suitable extension..
            foreach (FileImportExportBase fileImportExport in exporters)
            {
                foreach (string supportedExtension in fileImportExport.Extensions)
                {
                    // The comparison ignores case, and the scan stops at the first handler in
                    // registration order that lists the extension.
                    if (StringComparer.InvariantCultureIgnoreCase.Compare (supportedExtension, extension) == 0)
                        return fileImportExport;
                }
            }

            /// Can't find it...
            return null;
        }

        internal void NotifyRouteImported ()
        {
            // Lets code outside this class raise RouteLoaded, with its undo reset, after it has
            // put a route into the trip.
            this.OnRouteLoaded (EventArgs.Empty);
        }

        public bool SaveRoute (bool showSaveDialog)
        {
            // Records that the name came from this call's dialog, so any failure below resets
            // filename to empty.
            bool saveAsNew = false;


            // Passing true forces a Save As; with no stored name the dialog appears either way.
            if (showSaveDialog || this.filename.Length == 0)
            {
                using (FileOpenDialog odlg = new FileOpenDialog
                    (StorageServices.Instance.RoutesPath, EXTENSION, true, "Route", FlightplanImage))
                {
                    // The current file is preselected so a Save As starts from it.
                    if (this.filename.Length != 0)
                        odlg.SelectedFile = filename;

                    DialogResult res = odlg.ShowDialog (environment.Interface);

                    if (res != DialogResult.OK)
                        return false;

                    this.filename = odlg.SelectedFile;
                    saveAsNew = true;
                }
            }

            try
            {
                using (FileStream stream = new FileStream (this.filename, FileMode.Create, FileAccess.Write))
                {
                    // The same case-insensitive extension test as OpenRoute decides between the
                    // native writer and a registered handler.
                    if (StringComparer.InvariantCultureIgnoreCase.Compare (Path.GetExtension (filename), DocumentManagement.EXTENSION) == 0)
                    {
                        /// Save to flightplan...
                        FlightplanFile.Save (stream, environment.DataManager, environment.Trip);
                    }
                    else
                    {
                        // An unsupported export type stops here and leaves the modified flag set.
                        // FileMode.Create has already truncated the file.
                        if (!SaveRouteImporter (filename, stream))
                        {
                            if (saveAsNew)
                                this.filename = string.Empty;
                            return false;
                        }
                    }
                }

                // The flag is cleared only after the using block has closed the stream, so an
                // exception while closing goes to the catch and leaves the route marked as
                // modified.
                if (this.UndoManager != null)
                    this.UndoManager.Modified = false;

                // Refreshes the title so a newly chosen file name appears in it.
                SetFormText ();

                return true;
            }
            catch (Exception exc)
            {
                // This catch covers exceptions from creating the stream, the native save and a
                // handler's export alike.
                if (saveAsNew)
                    this.filename = string.Empty;

                MessageBox.Show (exc.Message,
                    ApplicationEnvironment.ProductName,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);

                return false;
            }
        }


        #endregion

        #region Utilities
        /// <summary>
        /// Invariant culture keeps numbers in a form that does not depend on the device's regional
        /// settings, so text written on one device parses on another.
        /// </summary>
        private static string ConvertIntToString (int value)
        {
            return value.ToString (CultureInfo.InvariantCulture);
        }

        private static int ConvertStringToInt (string value)
        {
            // Throws FormatException on malformed text and OverflowException outside the Int32
            // range, for example "2147483648".
            return int.Parse (value, CultureInfo.InvariantCulture);
        }

        private static string ConvertLongToString (long value)
        {
            return value.ToString (CultureInfo.InvariantCulture);
        }

        private static long ConvertStringToLong (string value)
        {
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign but rejects
            // decimals and group separators.
            return long.Parse (value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
        private static string ConvertDoubleToString (double value)
        {
            return value.ToString (CultureInfo.InvariantCulture);
        }

        private static double ConvertStringToDouble (string value)
        {
            // The exact text "NaN" maps to double.NaN; any other text goes to double.Parse, which
            // throws on malformed input.
            if (value == "NaN")
                return double.NaN;
            else
                return double.Parse (value, CultureInfo.InvariantCulture);
        }

        private void WriteWaypointNameHint (XmlTextWriter writer, EarthPosition earthPosition)
        {
            // The position is written only if it resolves to a known waypoint; otherwise nothing
            // is written.
            Waypoint waypoint = this.environment.DataManager.WaypointManager.ResolveWaypoint (earthPosition);
            if (waypoint != null)
            {
                // Writes one empty Hint element whose attributes pair the position's plain-string
                // form with the waypoint name.
                writer.WriteStartElement ("Hint");
                writer.WriteAttributeString ("Location", earthPosition.ToPlainString ());
                writer.WriteAttributeString ("Name", waypoint.Name);
                writer.WriteEndElement ();
            }
        }
        #endregion
    }
}
