/*
 * Kinds of position fix; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Garvelix.MicrosoftGps
{
    internal enum FixType
    {
        Unknown,
        XyD,
        XyzD
    }
}
