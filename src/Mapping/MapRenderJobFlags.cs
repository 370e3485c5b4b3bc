/*
 * Bit flags for render jobs, so members combine; for example RenderAhead | Printing gives 3, and
 * None is 0.
 */
using System;

namespace Garvelix.PelroZo.Mapping
{
	[Flags]
	internal enum MapRenderJobFlags
	{
		None				= 0,
		RenderAhead			= 1,
		Printing			= 2
	}
}
