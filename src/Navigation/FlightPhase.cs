namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// What the vertical navigation advises for the current leg: hold the level, climb to it or
	/// descend to it.
	/// </summary>
	internal enum FlightPhase
	{
		Level,
		Climb,
		Descent,
	}
}
