/*
 * Three-level rating of flight conditions; Good is zero, so it is the default value of an unset
 * field.
 */
namespace Garvelix.PelroZo.Briefing
{
    public enum VfrConditionsType
    {
        Good,
        Marginal,
        Bad
    }
}
