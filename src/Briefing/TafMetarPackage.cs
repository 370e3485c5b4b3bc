using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;

namespace Garvelix.PelroZo.Briefing
{
	
	/// <summary>
	/// Contains a serializable group of TAF and METAR.
	/// </summary>
	/// <remarks><para>While it would be possible to simply serialize class instances,
	/// this class does an independent serialization for two reasons: this one saves
	/// space by not repeating the type name for every instance saved (other gains are
	/// possible as well) and this one does not rely on the forecast implementation
	/// detail, i.e. only the <see cref="Metar"/> and <see cref="Taf"/> properties
	/// are saved and restored - internal fields are not.</para></remarks>
	public class TafMetarPackage
	{
		
		/// <summary>
		/// ICAO entities with null METAR.
		/// </summary>
		private List<IcaoEntity> nullMetar;
		
		/// <summary>
		/// ICAO identifiers with no TAF.
		/// </summary>
		private List<IcaoEntity> nullTaf;
		
		/// <summary>
		/// TAF contained in this instance.
		/// </summary>
		private List<Taf> taf;

		/// <summary>
		/// METAR contained in this instance.
		/// </summary>
		private List<Metar> metar;
		
		/// <summary>
		/// Creates a new instance of the <see cref="TafMetarPackage"/> class.
		/// </summary>
		public TafMetarPackage()
		{
			nullMetar = new List<IcaoEntity>();
			nullTaf = new List<IcaoEntity>();
			taf = new List<Taf>();
			metar = new List<Metar>();
		}
		
		
		/// <summary>
		/// Deserializes a package from a stream.
		/// </summary>
		/// <param name="stream">Stream to deserialize from.</param>
		/// <returns>The deserialized contents of the package.</returns>
		/// <exception cref="FormatException">Package format is somehow
		/// incorrect.</exception>
		public static TafMetarPackage Deserialize(Stream stream)
		{
			// Strings are length-prefixed UTF-8, matching the BinaryWriter in SerializeToBytes.
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			
			// Check the signature
			if(reader.ReadInt32() != 226435133)
			{
				throw new FormatException();
			}
			// The length counts the bytes after this 8-byte header. A stream shorter than that is
			// rejected before anything is read, which needs a seekable stream.
			int length = reader.ReadInt32();
			if(stream.Length < stream.Position + length)
			{
				throw new FormatException();
			}

			TafMetarPackage package = new TafMetarPackage();
			ushort count;
			byte[] buffer;
			
			// A single array of ICAO entity codes
			count = reader.ReadUInt16();
			// Each ICAO entity takes 3 bytes, so a count of 4 reads 12 bytes. A count of zero
			// reads nothing.
			buffer = reader.ReadBytes(count * 3);
			package.NullMetar.Capacity = (int)count;
			for(int i = 0; i < count; i++)
			{
				package.NullMetar.Add(IcaoEntity.FromBytes(buffer, i * 3));
			}
			
			// Then a second array of ICAO entity codes.
			count = reader.ReadUInt16();
			buffer = reader.ReadBytes(count * 3);
			package.NullTaf.Capacity = (int)count;
			for(int i = 0; i < count; i++)
			{
				package.NullTaf.Add(IcaoEntity.FromBytes(buffer, i * 3));
			}
			
			// Then common-format METAR strings.
			count = reader.ReadUInt16();
			package.Metar.Capacity = (int)count;
			for(int i = 0; i < count; i++)
			{
				// Each string holds a date line, a CRLF, then the report. Reports that fail to
				// parse come back null and are dropped silently.
				Metar metar = Aviation.Weather.Metar.Parse(reader.ReadString());
				if(metar != null)
				{
					package.Metar.Add(metar);
				}
			}

			// Then common-format forecast strings.
			count = reader.ReadUInt16();
			package.Taf.Capacity = (int)count;
			for(int i = 0; i < count; i++)
			{
				Taf fc = Aviation.Weather.Taf.Parse(reader.ReadString());
				if(fc != null)
				{
					package.Taf.Add(fc);
				}
			}

			return package;
		}

		/// <summary>
		/// Serializes this instance into a stream.
		/// </summary>
		/// <param name="stream">Stream to serialize into.</param>
		public void Serialize(Stream stream)
		{
			// The whole package is built in memory first, because the length field can only be
			// filled in after all the content is written.
			byte[] buffer = SerializeToBytes();
			stream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Serializes this instance into a byte array.
		/// </summary>
		public byte[] SerializeToBytes()
		{
			using(MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				
				// Write the signature
				writer.Write(226435133);
				// This is the length slot at offset 4. It is overwritten once the total size is
				// known.
				writer.Write(0); // placeholder for length
				
				// Write the null data
				writer.Write((UInt16)NullMetar.Count);
				for(int i = 0; i < NullMetar.Count; i++)
				{
					writer.Write(NullMetar[i].ToBytes());
				}
				
				writer.Write((UInt16)NullTaf.Count);
				for(int i = 0; i < NullTaf.Count; i++)
				{
					writer.Write(NullTaf[i].ToBytes());
				}
				
				writer.Write((UInt16)Metar.Count);
				for(int i = 0; i < Metar.Count; i++)
				{
					DateTime date = Metar[i].Observed;
					// The date format has no culture argument and relies on the current culture.
					// Deserialize expects this date line before the report text.
					string str = date.ToString("yyyy/MM/dd HH:mm") + "\r\n" + Metar[i].ToString();
					writer.Write(str);
				}

				writer.Write((UInt16)Taf.Count);
				for(int i = 0; i < Taf.Count; i++)
				{
					string str = Taf[i].ServerDate.ToString("yyyy/MM/dd HH:mm") + "\r\n" + Taf[i].ToString();
					writer.Write(str);
				}
				
				int length = (int)stream.Length;
				stream.Seek(4, SeekOrigin.Begin);
				// The header is 8 bytes, so a 100-byte stream records 92. The stream must be at
				// its end when this is written, because ToArray returns the whole buffer whatever
				// the position.
				writer.Write(length - 8);

				return stream.ToArray();
			}
		}
				
		/// <summary>
		/// Gets the list of ICAO entities with null METAR.
		/// </summary>
		public List<IcaoEntity> NullMetar
		{
			get { return nullMetar; }
		}
		
		/// <summary>
		/// Gets the list of ICAO identifiers with no TAF.
		/// </summary>
		public List<IcaoEntity> NullTaf
		{
			get { return nullTaf; }
		}
		
		/// <summary>
		/// Gets the list of TAF contained in this package.
		/// </summary>
		public List<Taf> Taf
		{
			get { return taf; }
		}
		
		/// <summary>
		/// Gets the METAR contained in this package.
		/// </summary>
		public List<Metar> Metar
		{
			get { return metar; }
		}
	}
}
