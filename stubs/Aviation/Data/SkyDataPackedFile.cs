// Stands in for the packed file entries of the outside Garvelix.Aviation library's chart files
// (README, "Chart file format").
namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// How the bytes of a packed file are to be read.
	/// </summary>
	public enum PackedFileStreamType
	{
		/// <summary>The bytes as stored.</summary>
		Binary,
		/// <summary>The bytes are one Brotli stream, inflated on reading.</summary>
		Brotli,
	}

	/// <summary>
	/// One named file packed in a chart file: where its bytes lie in the chart stream.
	/// </summary>
	public class SkyDataPackedFile
	{
		string filename;
		long offset;
		int length;

		internal SkyDataPackedFile(string filename, long offset, int length)
		{
			this.filename = filename;
			this.offset = offset;
			this.length = length;
		}

		/// <summary>The packed file's name, whose ending tells what it holds.</summary>
		public string Filename { get { return filename; } }

		/// <summary>Position of the first byte of the file in the chart stream.</summary>
		internal long Offset { get { return offset; } }

		/// <summary>Number of bytes stored.</summary>
		internal int Length { get { return length; } }
	}
}
