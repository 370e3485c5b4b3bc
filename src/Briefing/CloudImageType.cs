using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Values are implicit from zero, so inserting or reordering members changes the meaning of any
    /// stored value.
    /// </summary>
    public enum CloudImageType
    {
        /// <summary>
        /// A scattering of cumulous clouds will be present
        /// </summary>
        Cumulous,
        /// <summary>
        /// The area will be covered by clouds
        /// </summary>
        Overcast,
        /// <summary>
        /// Cumulus type clouds capable of producing thunder
        /// </summary>
        CumuloNimbus,
        /// <summary>
        /// Cumulus type clouds likely to produce thunder
        /// </summary>
        ToweringCumulous
    }
}
