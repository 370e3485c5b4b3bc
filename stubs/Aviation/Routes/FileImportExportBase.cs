// Stand-in for the base of route file importers and exporters in the outside Garvelix.Aviation
// library, written from the callers in src/ (Planning/DocumentManagement.cs): a file format with
// a name and extensions that can read a journey from a stream and/or write one to it.
using System.IO;

namespace Garvelix.Aviation
{
	public abstract class FileImportExportBase
	{
		/// <summary>The format's name, e.g. for a file dialog filter.</summary>
		public abstract string Name { get; }

		/// <summary>File name extensions without the dot; the first is the usual one.</summary>
		public abstract string[] Extensions { get; }

		public abstract bool CanImport { get; }

		public abstract bool CanExport { get; }

		/// <summary>Reads the route into the journey; report gets any warnings (or is empty).</summary>
		public abstract void ImportFrom(string filename, Stream stream, Journey journey, DataManager dataManager, out string report);

		/// <summary>Writes the journey's route; producer names the program writing it.</summary>
		public abstract void ExportTo(string filename, Stream stream, Journey journey, DataManager dataManager, string producer);
	}
}
