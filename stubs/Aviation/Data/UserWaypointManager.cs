// Stands in for the user waypoint manager of the outside Garvelix library, written from its
// callers in src/. User waypoints are kept in GPX 1.1, a public format, read and written with
// System.Xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix
{
	/// <summary>
	/// The waypoints the user made, imported from and exported to GPX files.
	/// </summary>
	public class UserWaypointManager : EntityManager<UserWaypoint>
	{
		const string GpxNamespace = "http://www.topografix.com/GPX/1/1";

		/// <summary>Set once the user's waypoint file has been read in full.</summary>
		bool successfullyLoaded;

		/// <summary>Marks that the user's waypoint file has been read in full.</summary>
		public void NotifySuccessfullyLoaded()
		{
			successfullyLoaded = true;
		}

		/// <summary>
		/// Reads the waypoints (wpt elements) of a GPX document: the name becomes the identifier,
		/// the description the name, and the symbol, when it is one of
		/// <see cref="UserWaypointSymbol"/>, the symbol. Elements of other namespaces (GPX 1.0
		/// too) are read alike; a waypoint without a valid lat and lon throws.
		/// </summary>
		public static IEnumerable<UserWaypoint> ImportFromGpx(Stream stream)
		{
			List<UserWaypoint> waypoints = new List<UserWaypoint>();
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(stream);
			if (document.DocumentElement == null || document.DocumentElement.LocalName != "gpx")
				throw new FormatException("Not a GPX document.");

			foreach (XmlNode node in document.DocumentElement.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null || element.LocalName != "wpt")
					continue;

				double latitude = double.Parse(element.GetAttribute("lat"), NumberStyles.Float, CultureInfo.InvariantCulture);
				double longitude = double.Parse(element.GetAttribute("lon"), NumberStyles.Float, CultureInfo.InvariantCulture);
				EarthPosition position = new EarthPosition(longitude, latitude);
				if (!EarthPosition.IsValid(position))
					throw new FormatException("Waypoint position out of range: " + latitude + ", " + longitude);

				string identifier = ChildText(element, "name");
				string name = ChildText(element, "desc");
				UserWaypointSymbol symbol = UserWaypointSymbol.BlueDot;
				string sym = ChildText(element, "sym");
				if (sym.Length > 0)
				{
					foreach (UserWaypointSymbol s in Enum.GetValues(typeof(UserWaypointSymbol)))
						if (StringComparer.InvariantCultureIgnoreCase.Compare(s.ToString(), sym) == 0)
							symbol = s;
				}
				waypoints.Add(new UserWaypoint(identifier, name, position, symbol));
			}
			return waypoints;
		}

		static string ChildText(XmlElement element, string localName)
		{
			foreach (XmlNode node in element.ChildNodes)
				if (node is XmlElement && node.LocalName == localName)
					return node.InnerText.Trim();
			return string.Empty;
		}

		/// <summary>Writes the waypoints as a GPX 1.1 document made by the named creator.</summary>
		public static void ExportToGpx(IEnumerable<UserWaypoint> waypoints, Stream stream, string creator)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("gpx", GpxNamespace);
				writer.WriteAttributeString("version", "1.1");
				writer.WriteAttributeString("creator", creator ?? string.Empty);
				foreach (UserWaypoint waypoint in waypoints)
				{
					writer.WriteStartElement("wpt", GpxNamespace);
					writer.WriteAttributeString("lat", waypoint.Position.LatitudeInDegrees.ToString("R", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("lon", waypoint.Position.LongitudeInDegrees.ToString("R", CultureInfo.InvariantCulture));
					writer.WriteElementString("name", GpxNamespace, waypoint.Identifier);
					if (!string.IsNullOrEmpty(waypoint.Name))
						writer.WriteElementString("desc", GpxNamespace, waypoint.Name);
					writer.WriteElementString("sym", GpxNamespace, waypoint.Symbol.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}
	}
}
