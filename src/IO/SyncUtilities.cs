/*
 * Reads and writes a framed binary sync stream: a magic number, then records that are each a type
 * code, a byte length and a payload. ReadSyncData walks the records and sends each known type to a
 * reader that decodes the payload and hands the resulting update to the host as an enqueued
 * operation. After each record it seeks past it by its declared length. Route records carry whole
 * files, which are written into the route folder. The timestamps of files written there are
 * remembered so that GetLastModifiedDate reports them. The writers produce the same framing by
 * building each payload in memory first, so its length is known before it is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using System.Xml;

namespace Garvelix.PelroZo.IO
{
	internal static class SyncUtilities
	{
		/// <summary>
		/// Keyed by full path with case-insensitive comparison; cleared at the start of each
		/// accepted sync stream and filled by ReadFiles after each successful write.
		/// </summary>
		static Dictionary<string, DateTime> fileModifiedDates = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
		/// <summary>
		/// Prefers the timestamp recorded from the last sync, a UTC DateTime, and otherwise falls
		/// back to the disk's last-write time, which File.GetLastWriteTime returns as local time.
		/// </summary>
		public static DateTime GetLastModifiedDate(string file)
		{
			if (fileModifiedDates.ContainsKey(file))
				return fileModifiedDates[file];
			return File.GetLastWriteTime(file);
		}

		/// <summary>
		/// The first Int32 of a sync stream must equal this value or ReadSyncData reads nothing.
		/// </summary>
		const int syncDataMagic = 0x7E19247A;
		/// <summary>
		/// Codes written as the Int32 type field of each record; ReadSyncData handles only some of
		/// them.
		/// </summary>
		enum SyncDataType
		{
			RoutePack = 1,
			Notam = 2,
			TafMetar = 3,
			UserWaypoints = 4,
			AircraftLibrary = 5,
			AtmosphericModel = 6,
			TafMetar2 = 7
		}

		public static void ReadSyncData(Stream syncDataStream, MessageLog messageLog, IDataManagerHost dataManagerHost, string routePath, NotamManager notamManager, TafMetarContainer tafMetarContainer, UserWaypointManager userWaypointManager, AircraftLibrary aircraftLibrary, AtmosphericModelManager atmosphericModelManager)
		{
			BinaryReader syncReader = new BinaryReader(syncDataStream, System.Text.Encoding.UTF8);
			// Returning here also leaves fileModifiedDates untouched, because the clear below runs
			// only for a stream with the right magic.
			if (syncReader.ReadInt32() != syncDataMagic)
				return;//invalid magic number, don't even bother reading file
			fileModifiedDates.Clear();
			while (syncDataStream.Position < syncDataStream.Length)
			{
				// Remembered so the next record can be found from the header rather than from how
				// far the type reader advanced.
				int startPosition = (int)syncDataStream.Position;
				SyncDataType dataType = (SyncDataType)syncReader.ReadInt32();
				int dataLength = syncReader.ReadInt32();
				switch (dataType)
				{
					case SyncDataType.RoutePack:
						ReadRouteSyncData(syncReader, dataLength, routePath);
						break;
					case SyncDataType.Notam:
						ReadNotamSyncData(syncReader, dataLength, messageLog, dataManagerHost, notamManager);
						break;
					case SyncDataType.TafMetar2:
						ReadWeatherSyncData(syncReader, dataLength, messageLog, dataManagerHost, tafMetarContainer);
						break;
					case SyncDataType.UserWaypoints:
						ReadUserWaypointSyncData(syncReader, dataLength, dataManagerHost, userWaypointManager);
						break;
					case SyncDataType.AircraftLibrary:
						ReadAircraftLibrarySyncData(syncReader, dataLength, dataManagerHost, aircraftLibrary);
						break;
					case SyncDataType.AtmosphericModel:
						ReadAtmosphericModelSyncData(syncReader, dataLength, dataManagerHost, atmosphericModelManager, messageLog);
						break;
				}
				// Skips the 8-byte header (type and length) plus the payload, e.g. a record
				// starting at 4 with length 100 puts the next one at 112; types with no case, such
				// as TafMetar, are passed over the same way.
				syncDataStream.Seek(startPosition + 8 + dataLength, SeekOrigin.Begin);
			}
		}

		private static void ReadAtmosphericModelSyncData(BinaryReader syncReader, int dataLength, IDataManagerHost host, AtmosphericModelManager atmosphericModelManager, MessageLog messageLog)
		{
			byte[] data = syncReader.ReadBytes(dataLength);
			// Only the raw bytes are read now; parsing happens later inside the enqueued
			// operation.
			host.EnqueueOperation(() => atmosphericModelManager.LoadForecastData(data, messageLog), false);
		}

		private static void WriteAtmosphericModelSyncData(BinaryWriter writer, byte[] data)
		{
			writer.Write((int)SyncDataType.AtmosphericModel);
			writer.Write(data.Length);
			writer.Write(data);
		}

		private static void ReadAircraftLibrarySyncData(BinaryReader syncReader, int dataLength, IDataManagerHost host, AircraftLibrary aircraftLibrary)
		{
			byte[] dataBytes = syncReader.ReadBytes(dataLength);
			using (MemoryStream ms = new MemoryStream(dataBytes))
			using (XmlReader xr = XmlReader.Create(ms, new XmlReaderSettings() { IgnoreWhitespace = true }))
			{
				// With no AircraftLibrary element nothing is enqueued, so the existing library is
				// kept.
				if (!xr.ReadToFollowing("AircraftLibrary"))
					return;
				var aircraftList = new List<Aircraft>();
				// Collects every Aircraft element until the closing AircraftLibrary tag,
				// deserializing each into a fresh Aircraft.
				while (xr.Read())
				{
					if (xr.NodeType == XmlNodeType.EndElement && xr.Name == "AircraftLibrary")
						break;
					if (xr.NodeType == XmlNodeType.Element && xr.Name == "Aircraft")
					{
						var aircraft = new Aircraft(string.Empty);
						AircraftSerializationServices.DeserializeAircraft(aircraft, xr);
						aircraftList.Add(aircraft);
                    }
                }
				// Parsing is finished before this point, so a malformed payload throws out of
				// ReadSyncData before the library is cleared; the replace then runs as one queued
				// step.
				host.EnqueueOperation(() =>
				{
					aircraftLibrary.Clear();
					aircraftLibrary.AddRange(aircraftList);
				}, false);
			}
		}
		/// <summary>
		/// Writes the type code, then serializes the library to an in-memory UTF-8 XML buffer so
		/// its length can precede it.
		/// </summary>
		private static void WriteAircraftLibrarySyncData(BinaryWriter syncWriter, AircraftLibrary aircraftLibrary)
		{
			syncWriter.Write((int)SyncDataType.AircraftLibrary);
			byte[] buffer;
			using (MemoryStream ms = new MemoryStream())
			{
				using (XmlWriter xw = XmlWriter.Create(ms, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
				{
					xw.WriteStartDocument();
					xw.WriteStartElement("AircraftLibrary");
					foreach (Aircraft aircraft in aircraftLibrary)
					{
						AircraftSerializationServices.SerializeAircraft(aircraft, xw, "Aircraft");
					}
					xw.WriteEndElement();
					xw.WriteEndDocument();
					xw.Flush();
				}
				buffer = ms.ToArray();
            }
			syncWriter.Write(buffer.Length);
			syncWriter.Write(buffer);
		}

        /// <summary>
        /// The GPX payload is parsed now; the queued operation then replaces every current user
        /// waypoint with the imported ones.
        /// </summary>
        private static void ReadUserWaypointSyncData(BinaryReader reader, int dataLength, IDataManagerHost dataManagerHost, UserWaypointManager userWaypointManager)
		{
			byte[] data = reader.ReadBytes(dataLength);
			List<UserWaypoint> waypoints;
			using (MemoryStream ms = new MemoryStream(data))
			{
				waypoints = new List<UserWaypoint>(UserWaypointManager.ImportFromGpx(ms));
			}
			dataManagerHost.EnqueueOperation(() =>
			{
				// Snapshot of the current waypoints so the removal works from a fixed array rather
				// than the live collection.
				var previousWaypoints = new List<UserWaypoint>(userWaypointManager);
				userWaypointManager.RemoveLooseItems(previousWaypoints.ToArray());
				userWaypointManager.AddLooseItems(waypoints.ToArray());
			}, false);
		}
		private static void WriteUserWaypointSyncData(BinaryWriter syncWriter, UserWaypointManager userWaypointManager)
		{
			syncWriter.Write((int)SyncDataType.UserWaypoints);
			byte[] data;
			using (MemoryStream ms = new MemoryStream())
			{
				UserWaypointManager.ExportToGpx((IEnumerable<UserWaypoint>)userWaypointManager, ms, "PelroZo Sync");
				data = ms.ToArray();
			}
			syncWriter.Write(data.Length);
			syncWriter.Write(data);
		}
		/// <summary>
		/// Deserializes the weather package immediately and merges it into the container rather
		/// than replacing its contents.
		/// </summary>
		private static void ReadWeatherSyncData(BinaryReader reader, int dataLength, MessageLog messageLog, IDataManagerHost dataManagerHost, TafMetarContainer tafMetarContainer)
		{
			byte[] data = reader.ReadBytes(dataLength);
			using (MemoryStream ms = new MemoryStream(data))
			{
				var weatherPackage = TafMetarPackage.Deserialize(ms);
				dataManagerHost.EnqueueOperation(() => tafMetarContainer.Merge(weatherPackage, messageLog), false);
			}
		}
		private static void ReadNotamSyncData(BinaryReader reader, int dataLength, MessageLog messageLog, IDataManagerHost dataManagerHost, NotamManager notamManager)
		{
			byte[] data = reader.ReadBytes(dataLength);
			using (MemoryStream ms = new MemoryStream(data))
			{
				// Passes a cutoff of 24 hours before the current UTC time to the deserializer;
				// loading the result is deferred to the host queue.
				var notamPackages = notamManager.Deserialize(ms, messageLog, DateTime.UtcNow.AddDays(-1));
				dataManagerHost.EnqueueOperation(() => notamManager.LoadSerializedState(notamPackages), false);
			}
		}
		private static void WriteNotamSyncData(BinaryWriter syncWriter, NotamManager notamManager)
		{
			syncWriter.Write((int)SyncDataType.Notam);
			byte[] buffer;
			using (MemoryStream ms = new MemoryStream())
			{
				notamManager.Serialize(ms, 1);
				buffer = ms.ToArray();
			}
			syncWriter.Write(buffer.Length);
			syncWriter.Write(buffer);
		}

		/// <summary>
		/// Route records never delete local files; they only add or overwrite.
		/// </summary>
		private static void ReadRouteSyncData(BinaryReader reader, int length, string routePath)
		{
			ReadFiles(reader, length, routePath, false);
		}
		/// <summary>
		/// Each entry is a length-prefixed name string, an Int64 UTC file time, an Int32 byte count
		/// and the bytes. Entries are read until length bytes past the starting position have been
		/// consumed, so the stream must be positioned at the first entry.
		/// </summary>
		public static void ReadFiles(BinaryReader reader, int length, string localPath, bool deleteAllExistingFilesInFolder)
		{
			if (deleteAllExistingFilesInFolder)
			{
				// Each deletion is attempted separately, and one that fails does not stop the
				// rest.
				foreach (var file in Directory.GetFiles(localPath))
				{
					try
					{
						File.Delete(file);
					}
					catch { }
				}
			}
			int startPosition = (int)reader.BaseStream.Position;
			while (reader.BaseStream.Position < startPosition + length)
			{
				string file = reader.ReadString();
				var timestamp = DateTime.FromFileTimeUtc(reader.ReadInt64());
				int fileLength = reader.ReadInt32();
				// Entries whose name is empty, "." or "..", or has any directory part, are skipped
				// by seeking past their data, so every write stays directly inside localPath.
				if (!IsPlainFileName(file))
				{
					reader.BaseStream.Seek(fileLength, SeekOrigin.Current);
					continue;
				}
				string fullFilename = Path.Combine(localPath, file);
				// A file is rewritten only when it is missing or its size or last-write time
				// differs from the entry.
				if (File.Exists(fullFilename) == false || (new FileInfo(fullFilename).Length != fileLength || new FileInfo(fullFilename).LastWriteTime != timestamp))
				{
					// The data is read only when it will be written; otherwise the seek below
					// skips it.
					byte[] data = reader.ReadBytes(fileLength);
					try
					{
						using (Stream staOut = new FileStream(fullFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
						{
							staOut.Write(data, 0, data.Length);
						}
						Win32.SetLastWriteTimeUtc(fullFilename, timestamp);
						// Recorded only after the write succeeded, so GetLastModifiedDate reports
						// the synced time for that path.
						fileModifiedDates[fullFilename] = timestamp;
					}
					catch (Exception)
					{
						//can't write file, not a big issue, just don't update it
					}
				}
				else
				{
					reader.BaseStream.Seek(fileLength, SeekOrigin.Current);
				}
			}
		}
		/// <summary>
		/// Accepts only bare names, e.g. "a.flightplan" passes, while "sub/a.flightplan" fails
		/// because GetFileName returns just "a.flightplan".
		/// </summary>
		private static bool IsPlainFileName(string file)
		{
			if (string.IsNullOrEmpty(file) || file == "." || file == "..")
				return false;
			return Path.GetFileName(file) == file;
		}
		/// <summary>
		/// Sends only the *.flightplan files found in the route folder.
		/// </summary>
		private static void WriteRouteSyncData(BinaryWriter syncWriter, string routePath)
		{
			syncWriter.Write((int)SyncDataType.RoutePack);
			byte[] buffer;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(ms, System.Text.Encoding.UTF8);
				WriteFiles(writer, Directory.GetFiles(routePath, "*.flightplan"));
				buffer = ms.ToArray();
			}
			syncWriter.Write(buffer.Length);
			syncWriter.Write(buffer);
		}


		/// <summary>
		/// Writes entries in the layout ReadFiles expects. A file that cannot be opened or read is
		/// skipped before any of its fields are written, so no partial entry appears.
		/// </summary>
		public static void WriteFiles(BinaryWriter writer, string[] files)
		{
			foreach (string file in files)
			{
				byte[] data;
				try
				{
					using (Stream sta = new FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					{
						data = new byte[sta.Length];
						sta.Read(data, 0, data.Length);
					}
				}
				catch
				{
					continue;
				}
				// Only the bare name is stored, so the reader places the file in its own target
				// folder.
				writer.Write(Path.GetFileName(file));
				// The local last-write time is converted to a UTC file time to match the
				// FromFileTimeUtc conversion on read.
				writer.Write(File.GetLastWriteTime(file).ToFileTimeUtc());
				writer.Write(data.Length);
				writer.Write(data);
			}
		}
	}
}
