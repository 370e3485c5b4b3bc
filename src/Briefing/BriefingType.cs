/*
 * Two kinds of briefing; NarrowRouteBrief is zero, so an unset BriefingType value reads as a
 * narrow route brief.
 */
namespace Garvelix.PelroZo.Briefing
{
    public enum BriefingType
    {
        NarrowRouteBrief,
        AreaBrief
    }
}
