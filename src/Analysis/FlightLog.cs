namespace Garvelix.PelroZo.Analysis
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Text.RegularExpressions;
	using Garvelix.Aviation;
	using Garvelix.Aviation.Loaders;
	using Garvelix.Mapping;

	/// <summary>
	/// Represents a run of TurboGPS in flight.
	/// </summary>
	internal class FlightLog
	{
		private Color color;
		
		private string identifier;
		private DateTime logStartTime;
		
		private FlightLogSnapshot takeoffSnapshot;
		private FlightLogSnapshot landingSnapshot;
		private List<FlightLogSnapshot> snapshots;
		private int takeoffIndex;
		private int landingIndex;
		private double loggedDistance;
		private double flightDistance;
		private bool distanceCacheInvalid = true;
		private bool timingCacheInvalid = true;

		private float maximumAltitude = float.NaN;
		private float maximumSpeed = float.NaN;
		
		private string notes = string.Empty;

		private Waypoint from;
		private Waypoint to;
		private string fromDescription = "Unknown";
		private string toDescription = "Unknown";

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="snapshots">The snapshots in the log. Takes ownership of the list.</param>
		/// <param name="logStartTime">The time the log was started.</param>
		public FlightLog(List<FlightLogSnapshot> snapshots, DateTime logStartTime)
		{
            this.snapshots = snapshots;

			this.logStartTime = logStartTime;

			this.color = GetNextColor();
		}

		/// <summary>
		/// Examines the snapshots for missing sections in the log (e.g. due to loss of GPS lock). Treat this method
		/// as fairly accurate but with false positives possible.
		/// </summary>
		/// <param name="largestGap">Receives the duration of the largest gap in the log.</param>
		/// <returns>True if the log potentially has gaps in it.</returns>
		public bool HasGaps(out TimeSpan largestGap)
		{
			bool result = false;

			largestGap = TimeSpan.Zero;
			for (int i = 1; i < snapshots.Count; i++)
			{
				// Consecutive snapshots 20 s or more apart count as a gap. An irregular logging
				// rate can also trip this, which is why it is treated as only a hint.
				TimeSpan gap = TimeSpan.FromMilliseconds(snapshots[i].ElapsedTime - snapshots[i-1].ElapsedTime);
				if (gap > largestGap) largestGap = gap;
				if (gap.TotalSeconds >= 20) result = true;
			}

			return result;
		}

        private static int colorIndex = -1;

		/// <summary>
		/// Gets a new color for the flight log.
		/// </summary>
		/// <returns>The color.</returns>
		public static Color GetNextColor()
		{
            Color[] colors = new Color[] 
            {
                    Color.FromArgb(138, 168, 228),
                    Color.FromArgb(145, 186, 174), 
                    Color.FromArgb(246, 176, 120), 
                    Color.FromArgb(213, 164, 187), 
                    Color.FromArgb(180, 158, 222), 
                    Color.FromArgb(238, 149, 151), 
                    Color.FromArgb(183, 201, 151), 
                    Color.FromArgb(255, 216, 105) 
			};

			// The first log gets a random palette entry; every later one takes the next entry and
			// wraps back to the first after the eighth, so logs open together get different
			// colours.
			if (colorIndex == -1)
				colorIndex = new Random().Next(colors.Length);
			else
			{
				colorIndex++;
				if (colorIndex == colors.Length) colorIndex = 0;
			}

			return colors[colorIndex];
		}

		/// <summary>
		/// Gets a snapshot for a given time elapsed into the flight. Snapshots are interpolated from the
		/// actual elapsed time between snapshots.
		/// </summary>
		/// <param name="elapsed">The time elapsed since the start of the flight</param>
		/// <param name="snapshot1">Receives the previous snapshot.</param>
		/// <param name="snapshot2">Receives the last snapshot.</param>
		/// <param name="fraction">Receives a value that represents the fraction between the previous and last snapshots that the given
		/// elapsed time represents.</param>
		/// <returns>True of success, false if elapsed is before all known snapshots.</returns>
		public bool GetSnapshotFromElapsedTime(TimeSpan elapsed, out FlightLogSnapshot snapshot1, out FlightLogSnapshot snapshot2, out double fraction)
		{
			// Zero returns the first segment straight away. Later lookups assume at least two
			// snapshots, or Snapshots[1] and Snapshots[i-1] would be out of range.
			if (elapsed == TimeSpan.Zero)
			{
				snapshot1 = this.Snapshots[0];
				snapshot2 = this.Snapshots[1];
				fraction = 0.0f;
				return true;
			}

			this.EnsureDistanceCache();
			for (int i = 0; i < this.Snapshots.Count; i++)
			{
				if (TimeSpan.FromMilliseconds(this.Snapshots[i].ElapsedTime) <= elapsed)
				{
					// The first snapshot at or before the target whose successor is at or after it
					// is chosen. At an exact match with a snapshot, fraction is 0 with that
					// snapshot as snapshot1.
					if (i == (this.Snapshots.Count-1) || TimeSpan.FromMilliseconds(Snapshots[i+1].ElapsedTime) >= elapsed)
					{
						if (i == (this.Snapshots.Count -1))
						{
							// Past the last snapshot the last segment is returned with fraction 1,
							// which clamps the result to the final point.
							fraction = 1.0f;
							snapshot1 = this.Snapshots[i-1];
							snapshot2 = this.Snapshots[i];
						}
						else
						{
							snapshot1 = this.Snapshots[i];
							snapshot2 = this.Snapshots[i+1];

							TimeSpan difference = TimeSpan.FromMilliseconds(snapshot2.ElapsedTime) - TimeSpan.FromMilliseconds(snapshot1.ElapsedTime);
							// For example, snapshots at 4000 and 6000 ms with elapsed time 4500 ms
							// give fraction 0.25. Equal times in a pair would give a zero divisor.
							fraction = (elapsed.TotalMilliseconds - snapshot1.ElapsedTime) / difference.TotalMilliseconds;
						}

						return true;
					}
				}
			}

			snapshot1 = new FlightLogSnapshot();
			snapshot2 = new FlightLogSnapshot();
			fraction = double.NaN;
			return false;
		}

		/// <summary>
		/// Gets a snapshot for a given distance into the flight. Snapshots are interpolated from the
		/// nearest dead reckoned position at the given distance.
		/// </summary>
		/// <param name="distance">The distance into the flight.</param>
		/// <param name="snapshot1">Receives the previous snapshot.</param>
		/// <param name="snapshot2">Receives the last snapshot.</param>
		/// <param name="fraction">Receives a value that represents the fraction between the previous and last snapshots that the given
		/// elapsed time represents.</param>
		/// <returns>True of success, false if distance is before all known snapshots.</returns>
		public bool GetSnapshotFromDistance(double distance, out FlightLogSnapshot snapshot1, out FlightLogSnapshot snapshot2, out double fraction)
		{
			// Beyond zero, the distance lookup depends on CumulativeDistance, which
			// EnsureDistanceCache fills in below.
			if (distance == 0.0f)
			{
				snapshot1 = this.Snapshots[0];
				snapshot2 = this.Snapshots[1];
				fraction = 0.0f;
				return true;
			}

			this.EnsureDistanceCache();
			for (int i = 0; i < this.Snapshots.Count; i++)
			{
				if (this.Snapshots[i].CumulativeDistance <= distance)
				{
					if (i == (this.Snapshots.Count-1) || Snapshots[i+1].CumulativeDistance >= distance)
					{
						if (i == (this.Snapshots.Count -1))
						{
							fraction = 1.0f;
							snapshot1 = this.Snapshots[i-1];
							snapshot2 = this.Snapshots[i];
						}
						else
						{
							snapshot1 = this.Snapshots[i];
							snapshot2 = this.Snapshots[i+1];

							double difference = snapshot2.CumulativeDistance - snapshot1.CumulativeDistance;
							// Two snapshots at the same position give a zero difference, and the
							// fraction then comes out NaN or infinite.
							fraction = (distance - snapshot1.CumulativeDistance) / difference;
						}

						return true;
					}
				}
			}

			snapshot1 = new FlightLogSnapshot();
			snapshot2 = new FlightLogSnapshot();
			fraction = double.NaN;
			return false;
		}

		private void EnsureDistanceCache()
		{
			if (distanceCacheInvalid)
			{
				// Takeoff and landing indices must be known before the loop adds distance to the
				// flight total.
				EnsureTimingCache();

				this.loggedDistance = 0;
				this.flightDistance = 0;

				FlightLogSnapshot snapshot = this.snapshots[0];
				snapshot.CumulativeDistance = 0;
				// FlightLogSnapshot is written back to the list after each change, so it is a
				// value type; changing the local copy alone would be lost.
				this.snapshots[0] = snapshot;

				for (int i = 1; i < this.Snapshots.Count; i++)
				{
					double distance = GreatCircle.CalculateDistance(this.Snapshots[i - 1].Position, this.Snapshots[i].Position);

					// Must happen first so takeoff and landing snapshots don't overlap segment 0 to 1 where
					// first speed snapshot > 30kts
					if (i > this.takeoffIndex && i <= this.landingIndex)
						this.flightDistance += distance;

					this.loggedDistance += distance;

					snapshot = this.snapshots[i];
					snapshot.CumulativeDistance = this.loggedDistance;
					this.snapshots[i] = snapshot;
				}

				distanceCacheInvalid = false;
			}
		}

		/// <summary>
		/// Creates an intermediate snapshot (with a time, position and distance) based on a given fraction between two given snapshots.
		/// </summary>
		/// <param name="snapshot1">The first snapshot.</param>
		/// <param name="snapshot2">The second snapshot.</param>
		/// <param name="fraction">The fraction between the two snapshots.</param>
		/// <returns>The intermediate snapshot.</returns>
		public FlightLogSnapshot CreateIntermediateSnapshot(FlightLogSnapshot snapshot1, FlightLogSnapshot snapshot2, double fraction)
		{
			double cumulativeDistance = ((snapshot2.CumulativeDistance - snapshot1.CumulativeDistance) * fraction) + snapshot1.CumulativeDistance;
			TimeSpan elapsedTime = TimeSpan.FromMilliseconds(((snapshot2.ElapsedTime - snapshot1.ElapsedTime) * fraction) + snapshot1.ElapsedTime);

			double distanceBetween = GreatCircle.CalculateDistance(snapshot1.Position, snapshot2.Position);
			double bearing = GreatCircle.CalculateHeading(snapshot1.Position, snapshot2.Position);
			// The position follows the great circle between the two snapshots rather than
			// interpolating latitude and longitude linearly.
			EarthPosition position = GreatCircle.CalculatePosition(snapshot1.Position, bearing, distanceBetween * fraction);
            
			double altitude = ((snapshot2.Altitude - snapshot1.Altitude) * fraction) + snapshot1.Altitude;
			double gs = ((snapshot2.Speed - snapshot1.Speed) * fraction) + snapshot1.Speed;

			FlightLogSnapshot snapshot = new FlightLogSnapshot();
			snapshot.CumulativeDistance = cumulativeDistance;
			snapshot.ElapsedTime = (int)elapsedTime.TotalMilliseconds;
			snapshot.Position = position;
			snapshot.Altitude = (float)altitude;
			snapshot.Speed = (float)gs;

			return snapshot;
		}

		/// <summary>
		/// Returns the time into a flight at which the user has flown the given distance.
		/// </summary>
		/// <param name="distance">The distance.</param>
		/// <returns>The elapsed time or TimeSpan.Zero if not found.</returns>
		public TimeSpan GetElapsedSnapshot(double distance)
		{
			FlightLogSnapshot snapshot1, snapshot2;
			double fraction;

			if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
				return TimeSpan.FromMilliseconds(((snapshot2.ElapsedTime - snapshot1.ElapsedTime) * fraction) + snapshot1.ElapsedTime);

			return TimeSpan.Zero;
		}

		/// <summary>
		/// Returns the position at a given distance into a flight.
		/// </summary>
		/// <param name="distance">The distance.</param>
		/// <returns>The position or EarthPosition.Unknown if not found.</returns>
		public EarthPosition GetPositionSnapshot(double distance)
		{
			FlightLogSnapshot snapshot1, snapshot2;
			double fraction;

			if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
			{
				double distanceBetween = GreatCircle.CalculateDistance(snapshot1.Position, snapshot2.Position);
				double bearing = GreatCircle.CalculateHeading(snapshot1.Position, snapshot2.Position);
				return GreatCircle.CalculatePosition(snapshot1.Position, bearing, distanceBetween * fraction);
			}

			return EarthPosition.Unknown;
		}

		/// <summary>
		/// Gets the altitude at a given distance into the flight.
		/// </summary>
		/// <param name="distance">The distance.</param>
		/// <returns>The altitude or double.NaN if not found.</returns>
		public double GetAltitudeSnapshot(double distance)
		{
			FlightLogSnapshot snapshot1, snapshot2;
			double fraction;

			if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
				return ((snapshot2.Altitude - snapshot1.Altitude) * fraction) + snapshot1.Altitude;

			return double.NaN;
		}

		/// <summary>
		/// Gets the GS at a given distance into the flight.
		/// </summary>
		/// <param name="distance">The distance.</param>
		/// <returns>The GS or double.NaN if not found.</returns>
		public double GetSpeedSnapshot(double distance)
		{
			FlightLogSnapshot snapshot1, snapshot2;
			double fraction;

			if (GetSnapshotFromDistance(distance, out snapshot1, out snapshot2, out fraction))
				return ((snapshot2.Speed - snapshot1.Speed) * fraction) + snapshot1.Speed;

			return double.NaN;
		}

		/// <summary>
		/// Gets the flight log identifier, such as the file name the log was loaded from.
		/// </summary>
		internal string Identifier { get { return identifier; } set { identifier = value; } }

		/// <summary>
		/// Gets or sets the notes.
		/// </summary>
		public string Notes
		{
			get
			{
				return notes;
			}
			set
			{
				if (value == null) throw new ArgumentNullException();
				notes = value;
			}
		}

		/// <summary>
		/// Gets the time the flight log was started.
		/// </summary>
		public DateTime LogStartTime { get { return logStartTime; } }

		/// <summary>
		/// Gets the take off time.
		/// </summary>
		public FlightLogSnapshot TakeoffSnapshot
		{
			get
			{
				EnsureTimingCache();
				return this.takeoffSnapshot;
			}
		}

		/// <summary>
		/// Gets the time of the take off.
		/// </summary>
		public DateTime TakeoffTime
		{
			get
			{
				EnsureTimingCache();
				return this.LogStartTime + TimeSpan.FromMilliseconds(this.takeoffSnapshot.ElapsedTime);
			}
		}

		/// <summary>
		/// Gets the landing snapshot.
		/// </summary>
		public FlightLogSnapshot LandingSnapshot
		{
			get
			{
				EnsureTimingCache();
				return this.landingSnapshot;
			}
		}

		/// <summary>
		/// Gets the time of the landing.
		/// </summary>
		public DateTime LandingTime
		{
			get
			{
				EnsureTimingCache();
				return this.LogStartTime + TimeSpan.FromMilliseconds(this.landingSnapshot.ElapsedTime);
			}
		}

		private void EnsureTimingCache()
		{
			if (timingCacheInvalid)
			{
				// Takeoff is the first snapshot at 30 knots or more; if there is none, the first
				// snapshot is used. NaN speeds fail the comparison.
				this.takeoffSnapshot = this.Snapshots[0];
				takeoffIndex = 0;
				for (int i = 0; i < this.Snapshots.Count; i++)
				{
					FlightLogSnapshot snapshot = this.Snapshots[i];
                    if (snapshot.Speed >= 30f)
					{
						this.takeoffSnapshot = snapshot;
						takeoffIndex = i;
						break;
					}
				}

				this.landingSnapshot = this.Snapshots[this.Snapshots.Count-1];
				

				landingIndex = this.Snapshots.Count - 1;
				for (int i = this.Snapshots.Count-1; i >= 0; i--)
				{
					FlightLogSnapshot snapshot = this.Snapshots[i];
					if (!float.IsNaN(snapshot.Speed) && snapshot.Speed >= 30f)
					{
						if (i < this.Snapshots.Count - 1)
						{
							// Landing is the snapshot just after the last one at 30 knots or more.
							// If that last fast one is the final snapshot, or none reaches 30,
							// landing is the final snapshot.
							this.landingSnapshot = this.Snapshots[i+1];
							landingIndex = i + 1;
						}
						
						break;
					}
				}

				timingCacheInvalid = false;
			}
		}

		/// <summary>
		/// Gets the color associated with the flight log instance.
		/// </summary>
		public Color Color { get { return color; } }

		/// <summary>
		/// Gets the snapshots, ordered by time.
		/// </summary>
		public IList<FlightLogSnapshot> Snapshots { get { return this.snapshots; } }

		/// <summary>
		/// Gets the start position.
		/// </summary>
		public EarthPosition StartPosition { get { return Snapshots[0].Position; } }

		/// <summary>
		/// Gets the finish position.
		/// </summary>
		public EarthPosition FinishPosition { get { return Snapshots[Snapshots.Count-1].Position; } }

		/// <summary>
		/// Gets the logged 'from' location, if any.
		/// </summary>
		public Waypoint From { get { return this.from; } internal set { this.from = value; } }
		
		/// <summary>
		/// Gets the logged 'from' description.
		/// </summary>
		public string FromDescription { get { return this.fromDescription; } internal set { this.fromDescription = value; } }
		
		/// <summary>
		/// Gets the logged 'to' location, if any.
		/// </summary>
		public Waypoint To { get { return this.to; } internal set { this.to = value; } }
		
		/// <summary>
		/// Gets the logged 'to' description.
		/// </summary>
		public string ToDescription { get { return this.toDescription; } internal set { this.toDescription = value; } }

		/// <summary>
		/// Gets a bool indicating whether take off and landing times are different to the log start and stop times.
		/// </summary>
		public bool HasSeparateStartTakeoffTimes
		{
			get
			{
				return Math.Abs((this.TakeoffTime - this.LogStartTime).TotalSeconds) > 1;
			}
		}

		/// <summary>
		/// Gets a bool indicating whether take off and landing times are different to the log start and stop times.
		/// </summary>
		public bool HasSeparateStopLandingTimes
		{
			get
			{
				return Math.Abs((this.LandingTime - this.LogStopTime).TotalSeconds) > 1;
			}
		}

		/// <summary>
		/// Gets the time in the air.
		/// </summary>
		public TimeSpan FlightTime { get { return this.LandingTime - this.TakeoffTime; } }

		/// <summary>
		/// Gets the total logged time, from the log start time to the log stop time.
		/// </summary>
		public TimeSpan TotalLoggedTime { get { return TimeSpan.FromMilliseconds(Snapshots[Snapshots.Count-1].ElapsedTime); } }

		/// <summary>
		/// Gets the time the flight log was stopped.
		/// </summary>
		public DateTime LogStopTime { get { return this.LogStartTime + this.TotalLoggedTime; } }

		/// <summary>
		/// Gets a value indicating the cumulative distance travelled between all snapshots.
		/// </summary>
		public double LoggedDistance
		{
			get
			{
				EnsureDistanceCache();
				return loggedDistance;
			}
		}

		/// <summary>
		/// Gets a value indicating the cumulative distance travelled between all snapshots between the point at which the Speed is above 30kts for the first time
		/// and the point at which it is below 30kts for the last time.
		/// </summary>
		public double FlightDistance
		{
			get
			{
				EnsureDistanceCache();
				return flightDistance;
			}
		}

		/// <summary>
		/// Gets a value indicating the maximum altitude in the log.
		/// </summary>
		public float MaximumAltitude
		{
			get
			{
				// The maximum is computed once and then cached. It stays NaN, and is recomputed on
				// every read, when all values are NaN.
				if (float.IsNaN(this.maximumAltitude))
				{
					foreach (FlightLogSnapshot snapshot in this.Snapshots)
					{
						if (float.IsNaN(snapshot.Altitude)) continue;
						maximumAltitude = float.IsNaN(maximumAltitude) ? snapshot.Altitude : Math.Max(maximumAltitude, snapshot.Altitude);
					}
				}
				return maximumAltitude;
			}
		}

		/// <summary>
		/// Gets a value indicating the maximum speed in the log.
		/// </summary>
		public float MaximumSpeed
		{
			get
			{
				if (float.IsNaN(this.maximumSpeed))
				{
					foreach (FlightLogSnapshot snapshot in this.Snapshots)
					{
						if (float.IsNaN(snapshot.Speed)) continue;
						maximumSpeed = float.IsNaN(maximumSpeed) ? snapshot.Speed : Math.Max(maximumSpeed, snapshot.Speed);
					}
				}
				return maximumSpeed;
			}
		}

		/// <summary>
		/// Converts this flight log into a human-readable format.
		/// </summary>
		/// <returns>The human-readable format.</returns>
		public override string ToString()
		{
			return "Flight Log, " + this.FromDescription + " - " + this.ToDescription;
		}

		/// <summary>
		/// Serializes this profile to a file.
		/// </summary>
		/// <param name="file">File in which to store profile.</param>
		public void Serialize(string file)
		{
            using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                this.Serialize(stream);
            }
		}

		/// <summary>
		/// Serializes this profile to a stream.
		/// </summary>
		/// <param name="stream">Stream in which to store profile.</param>
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			// Leading marker that DeserializeUnknownFormat checks byte by byte to tell binary logs
			// from text ones; changing it stops existing binary files being recognised.
			writer.Write(552298658);
			// Format number; the reader skips it without checking it.
			writer.Write(1);
			
            writer.Write(this.Notes);
			writer.Write(this.LogStartTime.ToFileTimeUtc());
			writer.Write(this.Snapshots.Count);

			foreach (FlightLogSnapshot snapshot in this.Snapshots)
				writer.Write((int)snapshot.ElapsedTime);

			foreach (FlightLogSnapshot snapshot in this.Snapshots)
			{
				if (Single.IsNaN(snapshot.Heading))
				{
					writer.Write((byte)255);
				}
				else
				{
					// Headings are stored in two-degree steps to fit a byte, e.g. 271 is written
					// as 135 and read back as 270; 255 is reserved to mean NaN, which no real
					// heading can produce.
					int heading = Convert.ToInt32(snapshot.Heading % 360);
					writer.Write((byte)(heading/2));
				}
			}

			foreach (FlightLogSnapshot snapshot in this.Snapshots)
			{
				if (Single.IsNaN(snapshot.Speed))
					writer.Write((ushort)65535);
				else
					writer.Write(Convert.ToUInt16(snapshot.Speed));
			}

			// Each snapshot writes three floats in the order latitude, longitude, altitude, which
			// DeserializeFromBinary relies on when it steps through the flat array three at a
			// time.
			foreach (FlightLogSnapshot snapshot in this.Snapshots)
			{
				EarthPosition position = snapshot.Position;
				writer.Write(position.LatitudeInDegrees);
				writer.Write(position.LongitudeInDegrees);
				writer.Write(snapshot.Altitude);
			}
		}

		private static FlightLog DeserializeFromBinary(Stream stream, bool fast)
		{
			// The reader decodes the same length-prefixed UTF-8 string that BinaryWriter writes
			// for the notes.
			BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);

			int version = reader.ReadInt32();
			if (version != 552298658)
				return null;

			reader.ReadInt32();

			string notes = reader.ReadString();
			DateTime time = DateTime.FromFileTimeUtc(reader.ReadInt64());
			int count = reader.ReadInt32();

			// The sections come in the same order Serialize writes them: all times, then all
			// headings, then all speeds, then all positions. BlockCopy reinterprets the raw bytes
			// in the machine's native byte order.
			int[] elapsedTimes = new int[count];
			byte[] rawData = reader.ReadBytes(elapsedTimes.Length * 4);
			Buffer.BlockCopy(rawData, 0, elapsedTimes, 0, rawData.Length);

			byte[] headings = reader.ReadBytes(count);

			ushort[] speeds = new ushort[count];
			rawData = reader.ReadBytes(speeds.Length * 2);
			Buffer.BlockCopy(rawData, 0, speeds, 0, rawData.Length);

			float[] other = new float[count*3];
			rawData = reader.ReadBytes(other.Length * 4);
			Buffer.BlockCopy(rawData, 0, other, 0, rawData.Length);

			FlightLogSnapshot[] snapshots = new FlightLogSnapshot[count];
			int altitudeCountdown = 0;
			for (int i = 0; i < count; i++)
			{
				snapshots[i] = new FlightLogSnapshot 
				{ 
                    Position = new EarthPosition(other[altitudeCountdown+1], other[altitudeCountdown]),
					Altitude = other[altitudeCountdown+2], 
					ElapsedTime = elapsedTimes[i], 
					Heading = headings[i] == 255 ? float.NaN : headings[i] * 2, 
					Speed = speeds[i] == 65535 ? float.NaN : speeds[i]
				};

				altitudeCountdown += 3;
			}

			return new FlightLog(new List<FlightLogSnapshot>(snapshots), time) { Notes = notes };
		}

		/// <summary>
		/// Loads the token info (identifier and log start time) the flight log but not the flight details. Identifier is set to the file name.
		/// </summary>
		/// <param name="file">File from which to load the profile without the token information.</param>
		/// <returns>The profile or null if unreadable.</returns>
		public static FlightLog DeserializeOnlyTokenInformation(string file)
		{
			return DeserializeUnknownFormat(file, true);
		}

		/// <summary>
		/// Loads the flight log from a file. Identifier is set to the file name.
		/// </summary>
		/// <param name="file">File from which to load the profile.</param>
		/// <returns>The profile or null if unreadable.</returns>
		public static FlightLog Deserialize(string file)
		{
			return DeserializeUnknownFormat(file, false);
		}

		private static FlightLog DeserializeUnknownFormat(string file, bool fast)
		{
            using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                if (stream.Length < 4) return null;

                // Is it binary (yuck) or is it text?
                byte[] data = new byte[4];
                stream.Read(data, 0, data.Length);
                stream.Seek(0, SeekOrigin.Begin);

                // These four bytes are the little-endian encoding of the int that Serialize writes
                // first, so only files written by Serialize take the binary path; anything else is
                // parsed as text.
                if (data[0] == 162 && data[1] == 104 && data[2] == 235 && data[3] == 32)
                {
                    FlightLog result1 = DeserializeFromBinary(stream, fast);
                    // The binary path does no check on snapshot count, so binary logs with fewer
                    // than two snapshots are returned, unlike text logs.
                    result1.Identifier = Path.GetFileName(file);
                    return result1;
                }

                FlightLog result = DeserializeFromText(stream, fast, Path.GetFileName(file));

                // Text logs with fewer than two snapshots are rejected, because the lookup methods
                // read Snapshots[1] and Snapshots[i-1].
                if (result == null || result.Snapshots.Count < 2)
                    return null;

                // Automatically convert from old format to current
                if (!fast)
                {
                    // The read stream must be closed before Serialize reopens the same path with
                    // FileMode.Create; the text file is then rewritten in binary form.
                    stream.Close();
                    result.Serialize(file);
                }

                return result;
            }
		}

		private static FlightLog DeserializeFromText(Stream stream, bool fast, string filename)
		{
            string contents;

			// In fast mode only the first and last 200 bytes are read, enough to catch the #START
			// line and the final snapshot. Files under 500 bytes are read in full so the two
			// windows don't overlap.
			if (fast && stream.Length >= 500)
			{
				byte[] buffer = new byte[200];

				stream.Read(buffer, 0, buffer.Length);
				string start;
				if (buffer[0] == 239 && buffer[1] == 187 && buffer[2] == 191)
				{
					// Skip UTF8 Byte Order Mark bytes
					start = System.Text.Encoding.UTF8.GetString(buffer, 3, buffer.Length - 3);
				}
				else
					start = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
				// The first window is cut back to its last complete line and the second window is
				// cut forward past its first partial line, so only whole CSV rows remain.
				start = start.Substring(0, start.LastIndexOf("\r\n") + 2);

				stream.Seek(stream.Length - 200, SeekOrigin.Begin);
				stream.Read(buffer, 0, buffer.Length);
				string end = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
				end = end.Substring(end.IndexOf("\r\n") + 2);

				contents = start + end;
			}
			else
            {
                StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
                contents = reader.ReadToEnd();
            }

			IEnumerable<string[]> lines = Csv.ParseCsv(contents);

			FileStream fileStream = stream as FileStream;
			DateTime logTime = GetFlightLogDateFromFilename(fileStream != null ? fileStream.Name : filename);
			List<FlightLogSnapshot> snapshots = new List<FlightLogSnapshot>();
			foreach (string[] line in lines)
			{
				if (line.Length == 0)
					continue;

				if (line[0].StartsWith("#"))
				{
					// Option lines may contain commas, so the CSV fields are joined again before
					// the leading '#' is dropped.
					string option = string.Join(",", line).Substring(1);
					if (option.IndexOf('=') != -1)
					{
						string key = option.Substring(0, option.IndexOf('='));
						string value = option.Substring(option.IndexOf('=') + 1);
						if (key == "START")
						{
							// A #START line replaces the date taken from the file name; a later
							// one replaces an earlier one.
							logTime = DateTime.ParseExact(value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
							logTime = DateTime.SpecifyKind(logTime, DateTimeKind.Utc);
						}
					}
				}
				else
				{
					FlightLogSnapshot snapshot = new FlightLogSnapshot();
					snapshot.ElapsedTime = int.Parse(line[0], System.Globalization.CultureInfo.InvariantCulture);
					snapshot.Position = EarthPosition.Parse(line[1]);
					snapshot.Heading = (line[2] == "NaN") ? float.NaN : float.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
					snapshot.Speed = (line[3] == "NaN") ? float.NaN : float.Parse(line[3], System.Globalization.CultureInfo.InvariantCulture);
					snapshot.Altitude = (line[4] == "NaN") ? float.NaN : float.Parse(line[4], System.Globalization.CultureInfo.InvariantCulture);

					// A row with no usable position aborts the whole load, so there are never
					// snapshots without a position.
					if (snapshot.Position == EarthPosition.Unknown)
						throw new Exception();

					snapshots.Add(snapshot);
				}
			}

			return new FlightLog(snapshots, logTime) { Identifier = filename };
		}

		/// <summary>
		/// Gets the date of a flight log from its file name, or from the file's timestamps if the name holds no date.
		/// </summary>
		/// <param name="filename">The file name of the flight log.</param>
		/// <returns>The date of the flight log.</returns>
		public static DateTime GetFlightLogDateFromFilename(string filename)
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(filename);

			// Look for yyyyMMddhhmm (with word boundaries before and after)
			Match m = System.Text.RegularExpressions.Regex.Match(name, @"\b([0-9]{12})\b");
			if (m.Success)
			{
				// The match holds twelve digits read as yyyyMMddHHmm, e.g. 201406151230 gives
				// 12:30 on 15 June 2014, treated as UTC.
				DateTime logTime = DateTime.ParseExact(m.Value, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
				logTime = DateTime.SpecifyKind(logTime, DateTimeKind.Utc);
				return logTime;
			}

			// With no date in the name, the earlier of the creation and last-write times is used,
			// since copying a file can make its creation time the newer of the two.
			DateTime creationDate = System.IO.File.GetCreationTime(filename);
			DateTime lastWriteDate = System.IO.File.GetLastWriteTime(filename);
			return (creationDate < lastWriteDate) ? creationDate : lastWriteDate;
		}

		/// <summary>
		/// Determines whether or not a flight log profile should be displayed on the map based on the size of the flight log (times, distances etc.). Fairly arbitrary.
		/// </summary>
		/// <param name="flightLog">Flight log profile to test.</param>
		/// <returns>True if the flight log is significant.</returns>
		public static bool AllowDisplayOnMap(FlightLog flightLog)
		{
			return !(flightLog.Snapshots.Count < 3 || flightLog.FlightDistance < 1);
		}

		/// <summary>
		/// Merges two flight logs into one, assumes both logs are in the correct order (i.e. the sum of obvious start/stop details are correct).
		/// </summary>
		/// <param name="first">First flight log.</param>
		/// <param name="second">Second flight log.</param>
		/// <returns>The merged log.</returns>
		public static FlightLog Merge(FlightLog first, FlightLog second)
		{
			// The second log must start no earlier than the first one stops. Its times are moved
			// onto the first log's clock, e.g. a start 3600000 ms later adds 3600000 to each time.
			if (second.LogStartTime < first.LogStopTime)
				throw new InvalidOperationException();

			List<FlightLogSnapshot> snapshots = new List<FlightLogSnapshot>(first.Snapshots);
			int difference = (int)(second.LogStartTime - first.LogStartTime).TotalMilliseconds;
			foreach (FlightLogSnapshot snapshot in second.Snapshots)
			{
				snapshots.Add(new FlightLogSnapshot
				{
					ElapsedTime = snapshot.ElapsedTime + difference,
					Position = snapshot.Position,
					Altitude = snapshot.Altitude,
					Speed = snapshot.Speed,
					Heading = snapshot.Heading,
				});
			}

			return new FlightLog(snapshots, first.LogStartTime);
		}
	}
}
