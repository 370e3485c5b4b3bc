namespace Garvelix.MicrosoftGps
{
    /// <summary>
    /// Indictor of GPS hardware mode
    /// </summary>
    internal enum FixSelection
    {
        /// <summary>
        /// Invalid value
        /// </summary>
        Unknown,
        /// <summary>
        /// Receiver in automatic fix mode
        /// </summary>
        Auto,
        /// <summary>
        /// Receiver in manual fix mode
        /// </summary>
        Manual
    }
}
