/*
 * Two rendering strategies; Synchronous is zero and therefore the default.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal enum MapRenderingStrategy
	{
		Synchronous,
		Asynchronous
	}
}
