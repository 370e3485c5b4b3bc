using System;
using Garvelix.PelroZo;

namespace Garvelix.PelroZo
{
    /// <summary>
    /// Values are implicit from zero; keep the order if these values are persisted or compared
    /// numerically.
    /// </summary>
    internal enum PelroZoHardwareType
    {
        MobileSD,
        MobileMD,
        GenericMobileDevice,
        PC
    }

    /// <summary>
    /// Offline is pinned at zero, so a default value means no online operations.
    /// </summary>
    public enum OfflineModeSetting
    {
        /// <summary>
        /// No online operations performed.
        /// </summary>
        Offline = 0,
        /// <summary>
        /// Online operations performed while PelroZo considers itself docked.
        /// </summary>
        OnlinePlanning,
        /// <summary>
        /// All online operations performed.
        /// </summary>
        OnlineEverywhere
    }

    /// <summary>
    /// Numbering starts at 1, so a zero value matches no license type.
    /// </summary>
    internal enum PelroZoLicenseType
    {
        Personal = 1,
        Device,
        Evaluation,
        Corporate
    }

    /// <summary>
    /// None is zero, so a default value means the program is not running.
    /// </summary>
    internal enum PelroZoSku
    {
        /// <summary>
        /// PelroZo is not running.
        /// </summary>
        None = 0,
        /// <summary>
        /// PelroZo is in Plan mode.
        /// </summary>
        Plan,
        /// <summary>
        /// PelroZo is running.
        /// </summary>
        Mobile,
        /// <summary>
        /// PelroZo SD is running.
        /// </summary>
        MobileSD,
        /// <summary>
        /// PelroZo MD is running.
        /// </summary>
        MobileMD
    }

    /// <summary>
    /// None is zero, so an unassigned key maps to no function.
    /// </summary>
    internal enum PelroZoKeyFunction
    {
        None = 0,
        ZoomIn,
        ZoomOut,
        PositionReport,
        Back,
        DirectTo
    }

    /// <summary>
    /// None is zero, so a default value plays no sound.
    /// </summary>
    internal enum PelroZoSound
    {
        None = 0,
        AirspaceExited,
        AirspaceEntered,
        DangerExited,
        DangerEntered,
        AlarmUrgent,
        AlarmNonUrgent,
        Information,
        Click
    }

    /// <summary>
    /// Unspecified is -1, so D0 through D4 keep the values 0 to 4.
    /// </summary>
    internal enum DevicePowerState
    {
        Unspecified = -1,
        D0,
        D1,
        D2,
        D3,
        D4
    }

    /// <summary>
    /// None is first, so the default value means no external source.
    /// </summary>
    public enum ExternalGpsSources
    {
        None,
        Flarm,
        XPlane,
        SkyView,
        Gdl90
    }

    /// <summary>
    /// This internal type shadows System.StringSplitOptions inside this namespace, so unqualified
    /// uses here resolve to it.
    /// </summary>
    internal enum StringSplitOptions
    {
        RemoveEmptyEntries,
    }
}
