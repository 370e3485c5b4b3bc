namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// An enumeration of airfield labelling types.
    /// </summary>
    public enum AirfieldLabellingType : byte
    {
        /// <summary>
        /// The airfield name is shown only.
        /// </summary>
        NameOnly,
        /// <summary>
        /// The airfield ICAO identifier and name are shown.
        /// </summary>
        IdentifierAndName,
        /// <summary>
        /// The airfield ICAO identifier is shown only.
        /// </summary>
        IdentifierOnly,
    }
}
