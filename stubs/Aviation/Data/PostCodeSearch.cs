// Stands in for the postcode search of the outside Garvelix library, written from its callers in
// src/. Postcodes come from a plain text file, postcodes.txt, in the data folder (README, "Chart
// file format"); with no file nothing is found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix
{
	/// <summary>
	/// Finds the position of a postcode.
	/// </summary>
	public class PostCodeSearch
	{
		string filename;
		Dictionary<string, KeyValuePair<string, EarthPosition>> postcodes;

		/// <summary>Searches the postcodes.txt file in the given data folder.</summary>
		public PostCodeSearch(string dataPath)
		{
			this.filename = Path.Combine(dataPath ?? string.Empty, "postcodes.txt");
		}

		/// <summary>
		/// The position of the postcode (spaces and case don't matter) and, in title, the postcode
		/// as written in the file; <see cref="EarthPosition.Unknown"/> and null if not found.
		/// </summary>
		public EarthPosition Search(string text, out string title)
		{
			title = null;
			if (postcodes == null)
				postcodes = Load(filename);

			KeyValuePair<string, EarthPosition> found;
			if (text != null && postcodes.TryGetValue(Normalize(text), out found))
			{
				title = found.Key;
				return found.Value;
			}
			return EarthPosition.Unknown;
		}

		static string Normalize(string postcode)
		{
			return postcode.Replace(" ", string.Empty).Trim().ToUpperInvariant();
		}

		/// <summary>
		/// Reads lines of "postcode,latitude,longitude" (degrees, north and east positive); lines
		/// that don't parse are skipped.
		/// </summary>
		static Dictionary<string, KeyValuePair<string, EarthPosition>> Load(string filename)
		{
			Dictionary<string, KeyValuePair<string, EarthPosition>> postcodes = new Dictionary<string, KeyValuePair<string, EarthPosition>>();
			if (!File.Exists(filename))
				return postcodes;

			foreach (string line in File.ReadAllLines(filename))
			{
				string[] parts = line.Split(',');
				double latitude, longitude;
				if (parts.Length == 3
					&& double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
					&& double.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)
					&& parts[0].Trim().Length > 0)
				{
					string postcode = parts[0].Trim();
					postcodes[Normalize(postcode)] = new KeyValuePair<string, EarthPosition>(postcode, new EarthPosition(longitude, latitude));
				}
			}
			return postcodes;
		}
	}
}
