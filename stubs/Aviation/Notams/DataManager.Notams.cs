// Stand-in part of the outside Garvelix.Aviation data manager: its NOTAM manager, whose whole-FIR
// NOTAMs find their FIR among the data manager's airspace.
namespace Garvelix.Aviation
{
	public partial class DataManager
	{
		NotamManager notamManager;

		public NotamManager NotamManager
		{
			get
			{
				lock (this)
				{
					if (notamManager == null)
						notamManager = new NotamManager(AirspaceManager);
					return notamManager;
				}
			}
		}
	}
}
