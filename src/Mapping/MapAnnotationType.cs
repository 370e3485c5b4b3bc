/*
 * Kinds of map annotation; None is zero, so it is the value when none is set.
 */
namespace Garvelix.PelroZo.Mapping
{
    public enum MapAnnotationType
    {
        None,
        Weather,
        Fuel
    }
}
