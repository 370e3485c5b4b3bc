// Stand-in for Microsoft.WindowsCE.Forms.ScreenOrientation (.NET Compact Framework): the
// rotation of the display from its natural position, in degrees.
namespace Microsoft.WindowsCE.Forms
{
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 90,
        Angle180 = 180,
        Angle270 = 270,
    }
}
