using System;
using System.IO;
using Garvelix.Mapping;
using Garvelix.Aviation;
using System.Globalization;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Accumulates raw NMEA text, splits it into CRLF-terminated sentences and folds RMC, GGA, GSA
	/// and GSV data into one shared position that is re-raised after each sentence. Subclasses
	/// supply the transport and feed text through AppendBuffer.
	/// </summary>
	internal abstract class NmeaSentenceParser : IGpsProviderRequiringGeoidCorrection
	{
		string buffer;
		NativeGpsPosition position;
		StreamWriter debugWriter;
		int missedDataSlots;
		/// <summary>
		/// Volatile because AppendBuffer sets it from the receive path while OneSecondTimer reads
		/// and clears it from the timer.
		/// </summary>
		volatile bool hasDataArrived;

		public abstract bool IsOpen
		{
			get;
		}
		public abstract void Close();
		public abstract void Open(string portName, int baud);

		EventHandler<PositionChangedEventArgs> positionChangedEvent;

		/// <summary>
		/// Raised when the GPS has a new position. 
		/// </summary>
		public event EventHandler<PositionChangedEventArgs> PositionChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { positionChangedEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { positionChangedEvent -= value; }
		}

		EventHandler connectionLostEvent;

		/// <summary>
		/// Raised when the connection to the GPS device is lost. 
		/// </summary>
		public event EventHandler ConnectionLost
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { connectionLostEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { connectionLostEvent -= value; }
		}

		EventHandler<CorrectAltitudeEventArgs> correctGpsAltitudeEvent;

		public event EventHandler<CorrectAltitudeEventArgs> CorrectGpsAltitude
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { correctGpsAltitudeEvent += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { correctGpsAltitudeEvent -= value; }
		}

		protected NmeaSentenceParser()
		{
		}

		public string NoLocationMessage
		{
			get
			{
				return "Seeking GPS Satellites";
			}
		}

		/// <summary>
		/// Expected to be called once per second. Each call with no data since the previous one
		/// counts as a missed slot.
		/// </summary>
		public virtual void OneSecondTimer()
		{
			if (hasDataArrived)
			{
				// Reset
				missedDataSlots = 0;
				hasDataArrived = false;
			}
			else
			{
				// Tick
				missedDataSlots++;
				// Equality rather than >= means ConnectionLost fires once per outage: the eleventh
				// and later silent seconds do not raise it again until data arrives and the count
				// resets.
				if (missedDataSlots == 10)
				// A device is considered lost after ten seconds of no data. 
				{
					OnConnectionLost(EventArgs.Empty);
				}
			}
		}

		public virtual void DispatchOtherData()
		{
		}

		protected virtual void OnCorrectGpsAltitude(CorrectAltitudeEventArgs e)
		{
			if (correctGpsAltitudeEvent != null)
				correctGpsAltitudeEvent(this, e);
		}

		// Do not use this for notifying the UI of a change of connection. In this class, OnConnectionClosed is
		// for internal use only. 
		protected virtual void OnConnectionEstablished()
		{
		}

		void OpenDebugWriter()
		{
		}

		// Do not use this for notifying the UI of a change of connection. In this class, OnConnectionClosed is
		// for internal use only. 
		protected virtual void OnConnectionClosed()
		{
			if (debugWriter != null)
			{
				debugWriter.Close();
				debugWriter = null;
			}
		}

		protected virtual void OnPositionChanged(PositionChangedEventArgs e)
		{
			if (positionChangedEvent != null)
				positionChangedEvent(this, e);
		}

		protected virtual void OnConnectionLost(EventArgs e)
		{
			if (connectionLostEvent != null)
				connectionLostEvent(this, e);
		}

		/// <summary>
		/// Appends data to to the buffer and parses that data to examine if there are any new NMEA
		/// sentences that need to be handled. 
		/// </summary>
		/// <param name="data">The data to be added to the buffer for processing. </param>
		protected void AppendBuffer(string data)
		{
			// Data may end mid-sentence, so the partial tail is kept in the buffer and completed
			// by a later call.
			buffer += data;
			hasDataArrived = true;
			ProcessBuffer();
		}

		protected void ResetBuffer()
		{
			buffer = String.Empty;
			// A fresh position discards validity flags and satellite arrays from the previous
			// connection.
			position = new NativeGpsPosition();
		}

		/// <summary>
		/// Examines the current buffer for completed sentences. The buffer will remain unchanged
		/// except to remove data if more than one sentence is examined. 
		/// </summary>
		void ProcessBuffer()
		{
			int nextSentenceStart = 0;
			while (true)
			{
				// Sentences end with CR LF. A lone LF does not terminate a sentence, so such data
				// stays in the buffer.
				int sentenceEnd = buffer.IndexOf("\r\n", nextSentenceStart);
				if (sentenceEnd == -1)
				{
					// No more data exists, clear out the data we've already handled. 
					buffer = buffer.Substring(nextSentenceStart);
					return;
				}

				// We have a sentence. 
				string sentence = buffer.Substring(nextSentenceStart, sentenceEnd - nextSentenceStart);
				// Skips the two-character CR LF terminator.
				nextSentenceStart = sentenceEnd + 2;
				try
				{
					ProcessSentence(sentence);
				}
				catch (Exception ex)
				{
					// A parse failure in any handler escapes to the caller with the offending
					// sentence in the message. The sentence is trimmed from the buffer first, so
					// the sentences after it are processed with the next data.
					buffer = buffer.Substring(nextSentenceStart);
					throw new Exception("Unexpected GPS data encountered: " + sentence, ex);
				}
			}
		}

		/// <summary>
		/// Attempts to process a sentence of NMEA data. If the sentence is invalid,
		/// then the sentence is ignored, otherwise the appropriate handler is called. 
		/// </summary>
		void ProcessSentence(string sentence)
		{
			if (debugWriter != null)
			{
				debugWriter.WriteLine(DateTime.UtcNow.ToString("yyMMddHHmmss") + " " + sentence);
				debugWriter.Flush();
			}

			string sentenceContent;
			if (IsValidSentence(sentence, out sentenceContent))
			{
				string[] words = sentenceContent.Split(',');
				// words[0] is the talker and sentence id without the '$', for example "GPRMC".
				switch (words[0])
				{
					case "GPHDT": break;// Heading
					case "GPRMC":
						ParseGPRMC(words);
						break;
					case "GPGGA":
						ParseGPGGA(words);
						break;
					case "GPGSA":
						ParseGPGSA(words);
						break;
					case "GPGSV":
						ParseGPGSV(words);
						break;
					default:
						ProcessUnknownSentence(words);
						break;
				}
			}
		}

		protected virtual void ProcessUnknownSentence(string[] words)
		{
			// purposefully do nothing. 
		}

		void ParseGPGSV(string[] words)
		{
			// GSV spreads the satellites over several sentences: field 1 is the total count of
			// sentences and field 2 is this sentence's 1-based number.
			int sentenceCount = Int32.Parse(words[1], CultureInfo.InvariantCulture);
			int sentenceNumber = Int32.Parse(words[2], CultureInfo.InvariantCulture);
			int satelliteCount = words[3].Length != 0 ? Int32.Parse(words[3], CultureInfo.InvariantCulture) : 0;
			if (sentenceNumber == 1) position.SatellitesInViewValid = false;
			// The array is reallocated only when the satellite count changes, so the entries from
			// earlier parts of the sequence survive between sentences.
			if (position.SatellitesInView == null || position.SatellitesInView.Length != satelliteCount)
				position.SatellitesInView = new NativeGpsSatellite[satelliteCount];

			// Each GSV sentence carries up to four satellites, so sentence 3 starts at index 8.
			int satelliteIndex = (sentenceNumber - 1) * 4;
			for (int i = 4; i < words.Length; i += 4)
			{
				// Requires the fields i to i+3 to exist. A truncated final group is skipped.
				if (words.Length >= i + 4)
				{
					int identifier = words[i].Length != 0 ? Int32.Parse(words[i], CultureInfo.InvariantCulture) : 0;
					int elevation = words[i + 1].Length != 0 ? Int32.Parse(words[i + 1], CultureInfo.InvariantCulture) : 0;
					int azimuth = words[i + 2].Length != 0 ? Int32.Parse(words[i + 2], CultureInfo.InvariantCulture) : 0;
					int signalNoiseRatio = words[i + 3].Length != 0 ? Int32.Parse(words[i + 3], CultureInfo.InvariantCulture) : 0;
					// The guard stops satellites beyond the declared count from overflowing the
					// array.
					if (satelliteIndex < position.SatellitesInView.Length)
						position.SatellitesInView[satelliteIndex++] = new NativeGpsSatellite { Identifier = identifier, Elevation = elevation, Azimuth = azimuth, SignalNoiseRatio = signalNoiseRatio };
				}
			}
			// The satellite list is only published as valid once the last sentence of the sequence
			// has arrived.
			if (sentenceNumber == sentenceCount)
			{
				position.SatellitesInViewValid = true;
				OnPositionChanged(new PositionChangedEventArgs(position));
			}
		}

		void ParseGPGGA(string[] words)
		{
			// Field 6 is the fix quality. Only 1 (GPS) and 2 (DGPS) are mapped; any other value,
			// including 0, is reported as Unknown.
			if (words[6].Length != 0)
			{
				int quality = Int32.Parse(words[6]);
				if (quality == 1)
					position.FixQuality = GpsFixQuality.Gps;
				else if (quality == 2)
					position.FixQuality = GpsFixQuality.DGps;
				else
					position.FixQuality = GpsFixQuality.Unknown;
			}
			else
				position.FixQuality = GpsFixQuality.Unknown;
			position.SatelliteCountValid = words[7].Length != 0;
			if (position.SatelliteCountValid)
				position.SatelliteCount = Int32.Parse(words[7], CultureInfo.InvariantCulture);
			if (words[8].Length != 0)
			{
				position.HorizontalDilutionOfPrecision = Single.Parse(words[8], CultureInfo.InvariantCulture);
				position.HorizontalDilutionOfPrecisionValid = true;
			}
			else position.HorizontalDilutionOfPrecisionValid = false;

			position.AltitudeValid = words[9].Length != 0;
			if (position.AltitudeValid)
			{
				position.AltitudeMetres = Single.Parse(words[9], CultureInfo.InvariantCulture);
				// Fields 11 and 12 give the geoid separation. When it is empty or zero,
				// subscribers are asked to correct the altitude themselves.
				if (words[11].Length == 0 || words[12].Length == 0 || Single.Parse(words[11], CultureInfo.InvariantCulture) == 0)
				{
					CorrectAltitudeEventArgs ae = new CorrectAltitudeEventArgs(position.Longitude, position.Latitude,
						position.AltitudeMetres);
					// Correction is only requested when RMC has already supplied a valid latitude
					// and longitude.
					if (position.LongitudeValid && position.LatitudeValid)
						OnCorrectGpsAltitude(ae);
					// If no handler changed the altitude, it is flagged as still needing
					// correction.
					if (ae.AltitudeMetres != position.AltitudeMetres)
					{
						position.AltitudeMetres = ae.AltitudeMetres;
						position.AltitudeNeedsCorrection = false;
					}
					else
						position.AltitudeNeedsCorrection = true;
					// Although the altitude isn't tagged as either metres MSL or metres WGS84 ellipsoid, it's most
					// likely MSL. 
				}
				else
					position.AltitudeNeedsCorrection = false;
			}
			else position.AltitudeNeedsCorrection = false;

			if (position.SatelliteCountValid && position.SatelliteCount >= 10)
			{
				if ((!position.LongitudeValid || !position.LatitudeValid) && debugWriter == null)
					OpenDebugWriter();
			}

			OnPositionChanged(new PositionChangedEventArgs(position));
		}

		void ParseGPGSA(string[] words)
		{
			// GSA needs at least 18 fields to reach the PDOP, HDOP and VDOP values at indexes 15
			// to 17.
			if (words.Length < 18) return;

			if (words[15].Length != 0)
			{
				position.PositionDilutionOfPrecision = Single.Parse(words[15], CultureInfo.InvariantCulture);
				position.PositionDilutionOfPrecisionValid = true;
			}
			else position.PositionDilutionOfPrecisionValid = false;

			if (words[16].Length != 0)
			{
				position.HorizontalDilutionOfPrecision = Single.Parse(words[16], CultureInfo.InvariantCulture);
				position.HorizontalDilutionOfPrecisionValid = true;
			}
			else position.HorizontalDilutionOfPrecisionValid = false;

			if (words[17].Length != 0)
			{
				position.VerticalDilutionOfPrecision = Single.Parse(words[17], CultureInfo.InvariantCulture);
				position.VerticalDilutionOfPrecisionValid = true;
			}
			else position.VerticalDilutionOfPrecisionValid = false;

			OnPositionChanged(new PositionChangedEventArgs(position));
		}

		void ParseGPRMC(string[] words)
		{
			// "A" in field 2 marks the data as valid. Any other status invalidates every
			// RMC-derived value below.
			if (words[2] == "A")
			{
				// Non-short-circuit '&' is used, so both lengths are always evaluated. Both are
				// plain Length checks.
				if (words[1].Length > 0 & words[9].Length > 0)
				{
					int hour = Int32.Parse(words[1].Substring(0, 2), CultureInfo.InvariantCulture);
					int minute = Int32.Parse(words[1].Substring(2, 2), CultureInfo.InvariantCulture);
					int second = Int32.Parse(words[1].Substring(4, 2), CultureInfo.InvariantCulture);
					// Fractional seconds after the dot at index 6 are read as milliseconds:
					// "123519.50" gives 500, "123519.125" gives 125.
					int millisecond = words[1].Length >= 8 ? Int32.Parse(words[1].Substring(7).PadRight(3, '0').Substring(0, 3), CultureInfo.InvariantCulture) : 0;
					int day = Int32.Parse(words[9].Substring(0, 2), CultureInfo.InvariantCulture);
					int month = Int32.Parse(words[9].Substring(2, 2), CultureInfo.InvariantCulture);
					// The two-digit year is assumed to fall in 2000 to 2099.
					int year = Int32.Parse(words[9].Substring(4, 2), CultureInfo.InvariantCulture) + 2000;
					position.DateTime = new DateTime(year, month, day, hour, minute, second, millisecond);
					position.DateTimeValid = true;
				}
				else
					position.DateTimeValid = false;

				if (words[3].Length > 0 & words[4].Length == 1 & words[5].Length > 0 & words[6].Length == 1)
				{
					int latDegrees = Int32.Parse(words[3].Substring(0, 2), CultureInfo.InvariantCulture);
					int latMinutes = Int32.Parse(words[3].Substring(2, 2), CultureInfo.InvariantCulture);
					double latSeconds = Double.Parse(words[3].Substring(4), CultureInfo.InvariantCulture);
					// Field 3 is in ddmm.mmmm format. Substring(4) keeps the leading '.', so ".5"
					// adds a fraction of a minute: 4807.5 gives 48 + 7.5/60 = 48.125.
					double latitude = latDegrees + (latMinutes + latSeconds) / 60;
					if (words[4] == "S") latitude = -latitude;

					// Longitude has three degree digits (dddmm.mmmm), so all the offsets shift by
					// one compared with latitude.
					int longDegrees = Int32.Parse(words[5].Substring(0, 3), CultureInfo.InvariantCulture);
					int longMinutes = Int32.Parse(words[5].Substring(3, 2), CultureInfo.InvariantCulture);
					double longSeconds = Double.Parse(words[5].Substring(5), CultureInfo.InvariantCulture);
					double longitude = longDegrees + (longMinutes + longSeconds) / 60;
					if (words[6] == "W") longitude = -longitude;

					position.Longitude = longitude;
					position.Latitude = latitude;
					position.LongitudeValid = true;
					position.LatitudeValid = true;
				}
				else
				{
					position.LongitudeValid = false;
					position.LatitudeValid = false;
				}
				if (words[8].Length > 0)
				{
					position.Track = Single.Parse(words[8], CultureInfo.InvariantCulture);
					position.TrackValid = true;
				}
				else if (position.LongitudeValid)
				{
					// With a fix but no course field, the last valid track is kept. Track falls
					// back to 0 only if no track was known before.
					if (!position.TrackValid)
					{
						position.Track = 0;
						position.TrackValid = true;
					}
				}
				else
					position.TrackValid = false;

				if (words[7].Length > 0)
				{
					position.Speed = Single.Parse(words[7], CultureInfo.InvariantCulture);
					position.SpeedValid = true;
				}
				else if (position.LongitudeValid)
				{
					position.Speed = 0;
					position.SpeedValid = true;
				}
				else
					position.SpeedValid = false;
			}
			else
			{
				position.DateTimeValid = false;
				position.LongitudeValid = false;
				position.LatitudeValid = false;
				position.TrackValid = false;
				position.SpeedValid = false;
			}

			OnPositionChanged(new PositionChangedEventArgs(position));
		}


		/// <summary>
		/// Determines whether a NMEA format sentence has been received. 
		/// </summary>
		/// <param name="sentence">A whole, single NMEA sentence. </param>
		/// <param name="content">The NMEA sentence with the starting dollar sign, checksum and
		/// new line character removed. </param>
		/// <returns>True if the sentence is considered a valid NMEA message, otherwise false. </returns>
		bool IsValidSentence(string sentence, out string content)
		{
			content = null;
			// A sentence must start with '$'. Anything else is silently ignored.
			if (sentence == null || sentence.Length == 0 || sentence[0] != '$')
				return false;

			// Enforce the maximum allowable size of a GPS sentence strictly. 
			if (sentence.Length > 82) return false;

			int checksumIndex = sentence.IndexOf('*');
			if (checksumIndex == -1) return false;

			string data = sentence.Substring(1, checksumIndex - 1);
			// The checksum text is compared to the uppercase two-digit hex form, so lowercase
			// checksums are rejected.
			string checksum = sentence.Substring(checksumIndex + 1);

			content = data;
			return Checksum(data, checksum);
		}

		// From the NMEA specification, the checksum is the exclusive or of the characters between the $ and *.
		public static int GenerateChecksum(string data)
		{
			int checksum = 0;
			for (int i = 0; i < data.Length; i++)
				checksum = checksum ^ Convert.ToByte(data[i]);
			return checksum;
		}

		bool Checksum(string data, string checksum)
		{
			return GenerateChecksum(data).ToString("X2") == checksum;
		}
	}
}
