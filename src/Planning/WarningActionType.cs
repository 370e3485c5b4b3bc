/*
 * Public warning actions None, CloserLook and Fix; None is the default.
 */
namespace Garvelix.PelroZo.Planning
{
	public enum WarningActionType
	{
		None,
		CloserLook,
		Fix
	}
}
