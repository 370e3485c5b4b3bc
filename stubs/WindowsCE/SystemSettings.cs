// Stand-in for Microsoft.WindowsCE.Forms.SystemSettings (.NET Compact Framework). The host's
// display can't be turned by the program, so the orientation is kept in memory: the one that
// was set is the one read back, as on a device. The host's own display is at its natural
// position, Angle0, until something sets another.
namespace Microsoft.WindowsCE.Forms
{
    public static class SystemSettings
    {
        private static ScreenOrientation screenOrientation = ScreenOrientation.Angle0;

        public static ScreenOrientation ScreenOrientation
        {
            get { return screenOrientation; }
            set { screenOrientation = value; }
        }
    }
}
