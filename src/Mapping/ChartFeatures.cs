namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// This defines chart features - use this to define which features of a
    /// chart style you want to display.
    /// </summary>
    public enum ChartFeatures
    {
        /// <summary>
        /// Features relating to visual flight rules.
        /// </summary>
        Vfr,
        /// <summary>
        /// Features relating to instrument flight rules.
        /// </summary>
        Ifr
    }
}
