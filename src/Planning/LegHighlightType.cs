/*
 * Leg highlight is UnlockHint or Statistics; UnlockHint is zero and the default.
 */
namespace Garvelix.PelroZo.Planning
{
	internal enum LegHighlightType
	{
		UnlockHint,
		Statistics
	}
}
