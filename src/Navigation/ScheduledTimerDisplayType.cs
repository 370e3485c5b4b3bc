/*
 * Public timer display kinds Warning, Alert and STW; Warning is the default.
 */
namespace Garvelix.PelroZo.Navigation
{
	public enum ScheduledTimerDisplayType
	{
		Warning,
		Alert,
		STW
	}
}
