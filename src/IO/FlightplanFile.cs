using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Reads and writes the program's own route file (.flightplan): the trip's journeys, each with
	/// its start, legs and alternate, the levels, and the aircraft. The bytes written depend only on
	/// the trip, so two saves of the same trip are equal byte for byte (the undo history compares
	/// them). The README's "Flight plan file" section describes the format.
	/// </summary>
	internal static class FlightplanFile
	{
		const string RootElement = "Flightplan";
		const string FormatVersion = "1";

		/// <summary>
		/// Writes the trip to the stream, which is left open.
		/// </summary>
		public static void Save(Stream stream, DataManager dataManager, Trip trip)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			settings.Indent = true;
			settings.CloseOutput = false;
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement(RootElement);
				writer.WriteAttributeString("Version", FormatVersion);
				// The default aircraft is the one a trip has when none is chosen, so it is not
				// written.
				if (trip.Aircraft != Aircraft.Default)
					AircraftSerializationServices.SerializeAircraft(trip.Aircraft, writer, "Aircraft");
				foreach (Journey journey in trip.Journeys)
				{
					writer.WriteStartElement("Journey");
					WriteLevel(writer, journey.Level);
					if (journey.TakeoffTime != DateTime.MinValue)
						writer.WriteAttributeString("TakeoffTime", XmlConvert.ToString(journey.TakeoffTime, XmlDateTimeSerializationMode.RoundtripKind));
					if (journey.Start.Position != EarthPosition.Unknown)
					{
						writer.WriteStartElement("Start");
						WritePosition(writer, journey.Start.Position);
						writer.WriteEndElement();
					}
					foreach (RhumbLineLeg leg in journey.Legs)
						WriteLeg(writer, "Leg", leg);
					if (journey.HasAlternate)
						WriteLeg(writer, "Alternate", journey.Alternate);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Replaces the trip's journeys and aircraft with those read from the stream. The aircraft
		/// is taken from the library when it holds one of the same name; otherwise the file's own
		/// copy is used. An undo frame (<paramref name="undoFrame"/>) was written from this trip, so
		/// the trip's current aircraft is kept when the frame names it, whether or not the library
		/// holds it. Throws on a stream that is not a flight plan file.
		/// </summary>
		public static void Open(Stream stream, Trip trip, DataManager dataManager, IEnumerable<Aircraft> aircraftLibrary, bool undoFrame)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.CloseInput = false;
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				reader.MoveToContent();
				if (reader.NodeType != XmlNodeType.Element || reader.Name != RootElement)
					throw new FormatException("The file is not a flight plan.");

				trip.BeginBulkChanges();
				try
				{
					trip.Clear();
					Aircraft aircraft = null;
					int journeyCount = 0;
					bool empty = reader.IsEmptyElement;
					reader.Read();
					while (!empty && reader.NodeType != XmlNodeType.EndElement)
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "Aircraft")
						{
							aircraft = FindAircraft(reader, trip, aircraftLibrary, undoFrame);
							reader.Skip();
						}
						else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Journey")
						{
							// The first journey is the one the cleared trip keeps.
							Journey journey;
							if (journeyCount == 0)
							{
								journey = trip.Journeys[0];
							}
							else
							{
								journey = new Journey();
								trip.Journeys.Add(journey);
							}
							journeyCount++;
							ReadJourney(reader, journey);
						}
						else
						{
							reader.Skip();
						}
					}
					trip.Aircraft = aircraft;
				}
				finally
				{
					trip.EndBulkChanges();
				}
			}
		}

		static Aircraft FindAircraft(XmlReader reader, Trip trip, IEnumerable<Aircraft> aircraftLibrary, bool undoFrame)
		{
			string name = reader.GetAttribute("Name") ?? string.Empty;
			if (undoFrame && trip.Aircraft.ToString() == name)
				return trip.Aircraft;
			if (aircraftLibrary != null)
			{
				foreach (Aircraft candidate in aircraftLibrary)
				{
					if (candidate.ToString() == name)
						return candidate;
				}
			}
			Aircraft aircraft = new Aircraft(name);
			AircraftSerializationServices.DeserializeAircraft(aircraft, reader);
			return aircraft;
		}

		static void ReadJourney(XmlReader reader, Journey journey)
		{
			journey.BeginBulkChanges();
			try
			{
				journey.Level = ReadLevel(reader, journey.Level);
				string takeoff = reader.GetAttribute("TakeoffTime");
				if (takeoff != null)
					journey.TakeoffTime = XmlConvert.ToDateTime(takeoff, XmlDateTimeSerializationMode.RoundtripKind);
				if (reader.IsEmptyElement)
				{
					reader.Read();
					return;
				}
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "Start":
								journey.Start.Position = ReadPosition(reader);
								break;
							case "Leg":
								journey.Legs.Add(ReadLeg(reader));
								break;
							case "Alternate":
								journey.Alternate = ReadLeg(reader);
								break;
						}
					}
					reader.Skip();
				}
				reader.ReadEndElement();
			}
			finally
			{
				journey.EndBulkChanges();
			}
		}

		static void WriteLeg(XmlWriter writer, string elementName, RhumbLineLeg leg)
		{
			writer.WriteStartElement(elementName);
			WritePosition(writer, leg.Finish.Position);
			WriteLevel(writer, leg.Level);
			if (leg.OverrideWind != Velocity.Invalid)
			{
				writer.WriteAttributeString("WindDirection", Format(leg.OverrideWind.Direction));
				writer.WriteAttributeString("WindSpeed", Format(leg.OverrideWind.Speed));
			}
			if (leg.ExtraTimeAtStart != TimeSpan.Zero)
				writer.WriteAttributeString("ExtraTimeAtStart", XmlConvert.ToString(leg.ExtraTimeAtStart));
			writer.WriteEndElement();
		}

		static RhumbLineLeg ReadLeg(XmlReader reader)
		{
			RhumbLineLeg leg = new RhumbLineLeg(new Turningpoint(ReadPosition(reader)), ReadLevel(reader, VerticalPosition.Invalid));
			string windDirection = reader.GetAttribute("WindDirection");
			string windSpeed = reader.GetAttribute("WindSpeed");
			if (windDirection != null && windSpeed != null)
				leg.OverrideWind = new Velocity(Parse(windDirection), Parse(windSpeed));
			string extraTime = reader.GetAttribute("ExtraTimeAtStart");
			if (extraTime != null)
				leg.ExtraTimeAtStart = XmlConvert.ToTimeSpan(extraTime);
			return leg;
		}

		/// <summary>
		/// A level is written as its plain form ("FL65", "2500ft"); a leg without its own level has
		/// no Level attribute.
		/// </summary>
		static void WriteLevel(XmlWriter writer, VerticalPosition level)
		{
			if (level.Type != VerticalPositionType.Invalid)
				writer.WriteAttributeString("Level", level.ToPlainString());
		}

		static VerticalPosition ReadLevel(XmlReader reader, VerticalPosition fallback)
		{
			string text = reader.GetAttribute("Level");
			return text == null ? fallback : VerticalPosition.FromPlainString(text);
		}

		static void WritePosition(XmlWriter writer, EarthPosition position)
		{
			writer.WriteAttributeString("Latitude", Format(position.LatitudeInDegrees));
			writer.WriteAttributeString("Longitude", Format(position.LongitudeInDegrees));
		}

		static EarthPosition ReadPosition(XmlReader reader)
		{
			string latitude = reader.GetAttribute("Latitude");
			string longitude = reader.GetAttribute("Longitude");
			if (latitude == null || longitude == null)
				throw new FormatException("A point of the flight plan has no position.");
			return new EarthPosition(Parse(longitude), Parse(latitude));
		}

		static string Format(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		static double Parse(string text)
		{
			return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
