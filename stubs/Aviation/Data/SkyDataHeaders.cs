// Stands in for the chart file headers of the outside Garvelix.Aviation library. The container
// format is this project's own (README, "Chart file format").
using System;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// The header of one chart file (.skydata): what it is, the dates it covers and where its
	/// packed files begin.
	/// </summary>
	public class SkyDataHeaders
	{
		string filename;
		int formatVersion;
		string name;
		DateTime validFrom;
		DateTime validTo;
		DateTime produced;
		long headerSize;

		internal SkyDataHeaders(string filename, int formatVersion, string name,
			DateTime validFrom, DateTime validTo, DateTime produced, long headerSize)
		{
			this.filename = filename;
			this.formatVersion = formatVersion;
			this.name = name;
			this.validFrom = validFrom;
			this.validTo = validTo;
			this.produced = produced;
			this.headerSize = headerSize;
		}

		/// <summary>The path the headers were read from.</summary>
		public string Filename { get { return filename; } }

		public int FormatVersion { get { return formatVersion; } }

		/// <summary>The chart's name, shared by every edition of the same chart.</summary>
		public string Name { get { return name; } }

		public DateTime ValidFrom { get { return validFrom; } }

		public DateTime ValidTo { get { return validTo; } }

		/// <summary>When this edition was made; the latest edition of a chart wins.</summary>
		public DateTime Produced { get { return produced; } }

		/// <summary>Bytes from the start of the file to the first packed file entry.</summary>
		public long HeaderSize { get { return headerSize; } }
	}
}
