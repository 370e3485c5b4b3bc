namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Allows you to specify different chart styles for different authorities and
    /// air spaces.
    /// </summary>
    public enum ChartStyle
    {
        /// <summary>
        /// The standard PelroZo chart style.
        /// </summary>
        PelroZo,
        /// <summary>
        /// The UK CAA chart style.
        /// </summary>
        UKCaa,
        /// <summary>
        /// The french SIA aeronautical chart style.
        /// </summary>
        FrenchSia,
        /// <summary>
        /// The US sectional chart style.
        /// </summary>
        USSectional,
        /// <summary>
        /// The German DFS aeronauticl chart style.
        /// </summary>
        GermanDfs,
        /// <summary>
        /// High contrast mode.
        /// </summary>
        PelroZoHighContrast,
        /// <summary>
        /// The PelroZo 2.0 mode.
        /// </summary>
        PelroZo2,
        /// <summary>
        /// The Italian chart style.
        /// </summary>
        Italian,
        /// <summary>
        /// The PelroZo night mode style.
        /// </summary>
        PelroZoNight,
        /// <summary>
        /// The PelroZo 3 style.
        /// </summary>
        PelroZo3
    }
}
