// Stands in for the data manager host contract and the action delegate of the outside
// Garvelix.Aviation library, written from the callers in src/ (ApplicationEnvironment implements
// the host).
using Garvelix.Aviation.Loaders;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A piece of work handed to the host, to be run on its user interface thread.
	/// </summary>
	public delegate void PelroZoAction();

	/// <summary>
	/// The program that owns a <see cref="DataManager"/>: it decides which charts and packed files
	/// may be loaded, and runs work on its user interface thread.
	/// </summary>
	public interface IDataManagerHost
	{
		/// <summary>True if the packed file may be loaded in full by the data manager.</summary>
		bool CanLoadData(MessageLog messageLog, SkyDataPackedFile file);

		/// <summary>True if the chart with these headers may be loaded.</summary>
		bool CanLoadChart(MessageLog messageLog, SkyDataHeaders headers);

		/// <summary>Queues the operation for the user interface thread.</summary>
		void EnqueueOperation(PelroZoAction operation, bool immediate);

		/// <summary>Runs the operation on the user interface thread; false if it could not be queued.</summary>
		bool RunOnUIThread(PelroZoAction operation);
	}
}
