// Stands in for the outside aviation library (Garvelix.Aviation): the units in which
// visibilities and pressures are shown. The order is the order of the choices in UnitsWindow.
namespace Garvelix.Aviation
{
	/// <summary>
	/// Unit for showing visibilities.
	/// </summary>
	public enum VisibilityType
	{
		Metres,
		StatuteMiles
	}

	/// <summary>
	/// Unit for showing pressures.
	/// </summary>
	public enum PressureType
	{
		Hectopascals,
		Inches
	}
}
