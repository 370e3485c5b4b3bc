namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Five public fix states, ordered None to Excellent with values 0 to 4.
	/// </summary>
	public enum GpsFixState
	{
		None,
		Poor,
		Moderate,
		Good,
		Excellent,
	}
}
