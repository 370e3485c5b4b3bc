/*
 * Records one flight: a text log of timed position lines, an in-memory list of positions, the
 * summed great-circle distance, and the start, takeoff, landing and stop times. Go opens the file
 * under a name built from the waypoint nearest the start. NotifyPosition appends to the file. Stop
 * closes it and renames it to add the waypoint nearest the last position. The positions list
 * begins with the start position and is what the breadcrumb overlay draws.
 */
using System;
using System.IO;
using System.Globalization;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using System.Text;
using System.Collections.Generic;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Analysis;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Records flight log data while PelroZo is running.
    /// </summary>
    public class LiveFlightLog
    {
        private DateTime			logStartTime;
        private DateTime            takeoffTime;
        private DateTime            landingTime;
        private DateTime			logStopTime;
        private double              distanceFlown;
        private EarthPosition       startPosition;
        private EarthPosition       lastPosition;
        private string				startWaypointName;
        private string              logFilename;
        private StreamWriter		logStreamWriter;
        private List<EarthPosition> positions;

        public LiveFlightLog(EarthPosition startPosition)
        {
            this.startPosition = startPosition;
            // 180 is only the starting capacity; the list grows as positions arrive.
            this.positions = new List<EarthPosition>(180);
            this.positions.Add(startPosition);
            this.lastPosition = startPosition;
        }

        internal void Go(WaypointManager waypointManager)
        {
            this.logStartTime = DateTime.UtcNow;
            this.startWaypointName = GetWaypointName(waypointManager, this.startPosition);
            if (this.startWaypointName == null)
            {
                this.startWaypointName = "Unknown";
            }
			// Until Stop the route end is written as Unknown, so start waypoint Alpha gives "Alpha
			// - Unknown" plus the minute stamp and ".flightlog".
			logFilename = this.startWaypointName + " - Unknown " + this.logStartTime.ToString("yyyyMMddHHmm") + ".flightlog";
			logFilename = FileSystem.GetValidFilename(logFilename);
			logFilename = Path.Combine(StorageServices.Instance.LogsPath, logFilename);
            this.logStreamWriter = new StreamWriter(this.logFilename, false, Encoding.UTF8);
            this.logStreamWriter.Write("#START=" + this.logStartTime.ToString("yyyyMMddHHmmss") + "\r\n");
        }

        internal void Stop(WaypointManager waypointManager)
        {
            if (this.logStreamWriter != null)
            {
                try
                {
                    this.logStreamWriter.Close();
                }
                catch
                {
                }
                this.logStreamWriter = null;
                string endWaypointName = GetWaypointName(waypointManager, this.lastPosition);
                string newFilename = null;
                if (endWaypointName != null)
                {
                    newFilename = this.startWaypointName + " - " + endWaypointName;
                }
                else
                {
                    newFilename = this.startWaypointName + " - Unknown";    
                }
                newFilename = newFilename + " " + this.logStartTime.ToString("yyyyMMddHHmm");
                // The rename is skipped when the new name matches the current one, as happens when
                // no end waypoint is found. Rename errors are ignored, leaving the file under its
                // first name.
                if (newFilename != null && newFilename != Path.GetFileNameWithoutExtension(this.logFilename))
                {
                    try
                    {
						System.Threading.Thread.Sleep(100);
						newFilename = FileSystem.GetValidFilename(newFilename);
						RenameFile(this.logFilename, Path.Combine(Path.GetDirectoryName(this.logFilename), newFilename + ".flightlog"));
					}
                    catch
                    {
                    }
                }
                this.logFilename = null;
            }
        }

		private void RenameFile(string oldfile, string newfile)
		{
			if (oldfile == newfile)
			{
				return;
			}
			if (!File.Exists(newfile))
			{
				File.Move(oldfile, newfile);
				return;
			}
			// When the target exists, " (1)", " (2)" and so on are added before the extension
			// until a free name is found. A taken "Alpha - Bravo ….flightlog" becomes "Alpha -
			// Bravo … (1).flightlog".
			int suffix = 1;
			while (true)
			{
				string validNewfile = Path.Combine(Path.GetDirectoryName(newfile), Path.GetFileNameWithoutExtension(newfile) + " (" + suffix + ")" + Path.GetExtension(newfile));
				if (!File.Exists(validNewfile))
				{
					File.Move(oldfile, validNewfile);
					break;
				}
				suffix++;
			}
		}

        public static string GetWaypointName(WaypointManager waypointManager, EarthPosition position)
        {
            // Returns null when no waypoint is found; callers put Unknown in its place.
            Waypoint waypoint = FlightLogUtilities.FindNearestWaypoint(waypointManager, position);
            if (waypoint == null)
            {
                return null;
            }
            return waypoint.Name;
        }
        
        internal void NotifyPosition(NavigationData navigationData)
        {
            // Unknown positions are skipped entirely: they add no distance, no line and no list
            // entry.
            if (navigationData.Position != EarthPosition.Unknown)
            {
                this.distanceFlown += GreatCircle.CalculateDistance(this.lastPosition, navigationData.Position);
                this.lastPosition = navigationData.Position;

                if (this.logStreamWriter != null)
                {
					try
					{
						TimeSpan time = DateTime.UtcNow - this.logStartTime;
						// Each line holds the milliseconds since the log started, the position as
						// plain text, then heading, speed, altitude and vertical speed to one
						// decimal in invariant culture, so NaN values appear as NaN.
						string value = ((int)time.TotalMilliseconds).ToString(CultureInfo.InvariantCulture) + "," + navigationData.Position.ToPlainString() + "," + navigationData.Heading.ToString("f1", CultureInfo.InvariantCulture) + "," + navigationData.Speed.ToString("f1", CultureInfo.InvariantCulture) + "," + navigationData.Altitude.ToString("f1", CultureInfo.InvariantCulture) + "," + navigationData.VerticalSpeed.ToString("f1", CultureInfo.InvariantCulture);
						this.logStreamWriter.Write(value + "\r\n");
						this.logStreamWriter.Flush();
					}
					catch (IOException)
					{
					}
                }
                // The position is added to the list even when writing the line failed.
                this.positions.Add(navigationData.Position);
            }
        }

        internal void NotifyLoggingStopped()
        {
            this.logStopTime = DateTime.UtcNow;
        }

        public EarthPosition StartPosition
        {
            get
            {
                return this.startPosition;
            }
        }

        public EarthPosition LastPosition
        {
            get
            {
                return this.lastPosition;
            }
        }

        public double DistanceFlown
        {
            get
            {
                return this.distanceFlown;
            }
        }

        public DateTime LogStartTime
        {
            get
            {
                return this.logStartTime;
            }
        }

        internal void NotifyTakeoff()
        {
            this.takeoffTime = DateTime.UtcNow;
        }

        public DateTime TakeoffTime
        {
            get
            {
                return this.takeoffTime;
            }
        }

        internal void NotifyLanding()
        {
            this.landingTime = DateTime.UtcNow;
        }

        public DateTime LandingTime
        {
            get
            {
                return this.landingTime;
            }
        }

        public DateTime LogStopTime
        {
            get
            {
                return this.logStopTime;
            }
        }

        public List<EarthPosition> Positions
        {
            get
            {
                return this.positions;
            }
        }
    }
}
