using System.IO;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.CFSupport;
using Garvelix.Mapping;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Options which can be saved to and restored from a stream by implementing this class.
	/// </summary>
	public abstract class CustomSerializedOptions
	{
		/// <summary>
		/// Called when the options are being saved.
		/// </summary>
		internal abstract void Serialize(ApplicationEnvironment environment, StreamWriter writer);

		/// <summary>
		/// Called when the options are being loaded to restore settings.
		/// </summary>
		internal abstract void Deserialize(ApplicationEnvironment environment, StreamReader reader);
	}
}
