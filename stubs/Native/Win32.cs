// Stand-in for Garvelix.Win32, the native services class of the maker's UINativeServices
// library (Windows CE system calls wrapped for the program). Where the desktop framework or the
// host OS does the same thing, it is done here; where the host has no such part, the answer is
// the one a device without that part gives.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace Garvelix
{
    public static class Win32
    {
        /// <summary>
        /// An image decoded with its alpha channel, as LoadEmbeddedAlphaImage gives it.
        /// </summary>
        public interface IImage
        {
        }

        private sealed class AlphaImage : IImage
        {
            internal readonly Bitmap Bitmap;

            internal AlphaImage(Bitmap bitmap)
            {
                this.Bitmap = bitmap;
            }
        }

        private const uint SRCCOPY = 0x00CC0020;

        private static bool systemWideClearType;

        /// <summary>
        /// Registers a COM server DLL with the system. The host can't load a Windows CE DLL, so
        /// nothing is registered, as on a device where the DLL does not load.
        /// </summary>
        public static void RegisterComDll(string path)
        {
        }

        /// <summary>
        /// The system-wide ClearType switch. The host's font smoothing is not the program's to
        /// change, so the switch is kept in memory: what was set is what is read back.
        /// </summary>
        public static bool SystemWideClearType
        {
            get { return systemWideClearType; }
            set { systemWideClearType = value; }
        }

        /// <summary>
        /// Where the soft input panel sits on the screen (the panel InputPanel raises).
        /// </summary>
        public static Rectangle GetSipBounds()
        {
            return InputPanel.Bounds;
        }

        public static void SetSipBounds(Rectangle bounds)
        {
            InputPanel.Bounds = bounds;
        }

        /// <summary>
        /// The OEM string that names the device; here the host machine's own name.
        /// </summary>
        public static string GetOEMInfo()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The host's display can't be turned by the program, so rotation is not offered.
        /// </summary>
        public static bool IsDisplayRotationSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Battery charge in percent, and whether it is charging; 255 when there is no battery.
        /// The desktop framework's power status is used where it is implemented, otherwise the
        /// host's power supply class (/sys/class/power_supply) is read.
        /// </summary>
        public static byte GetBatteryPercent(out bool charging)
        {
            charging = false;
            try
            {
                PowerStatus status = SystemInformation.PowerStatus;
                if ((status.BatteryChargeStatus & (BatteryChargeStatus.NoSystemBattery | BatteryChargeStatus.Unknown)) != 0)
                    return 255;
                charging = (status.BatteryChargeStatus & BatteryChargeStatus.Charging) != 0;
                return (byte)Math.Max(0, Math.Min(100, (int)Math.Round(status.BatteryLifePercent * 100)));
            }
            catch (NotImplementedException)
            {
            }

            const string supplies = "/sys/class/power_supply";
            if (!Directory.Exists(supplies))
                return 255;
            foreach (string supply in Directory.GetDirectories(supplies))
            {
                try
                {
                    if (ReadValue(supply, "type") != "Battery" || ReadValue(supply, "present") == "0")
                        continue;
                    int capacity = int.Parse(ReadValue(supply, "capacity"));
                    charging = ReadValue(supply, "status") == "Charging";
                    return (byte)Math.Max(0, Math.Min(100, capacity));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (FormatException)
                {
                }
            }
            return 255;
        }

        private static string ReadValue(string directory, string name)
        {
            string path = Path.Combine(directory, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        /// <summary>
        /// Copies a block of pixels from one device context to another (SRCCOPY, the only raster
        /// operation the program uses). The handles are those Graphics.GetHdc gives. Under Mono
        /// such a handle is the libgdiplus graphics, whose first pointer-sized field after the
        /// back-end tag is its cairo context; the copy is done by cairo between the two targets,
        /// through a scratch surface so a block may be moved within one target. On Windows the
        /// handles are real HDCs, handed to GDI.
        /// </summary>
        public static bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, uint rop)
        {
            if (rop != SRCCOPY || hdcDest == IntPtr.Zero || hdcSrc == IntPtr.Zero)
                return false;
            if (width <= 0 || height <= 0)
                return true;
            if (Type.GetType("Mono.Runtime") == null)
                return GdiBitBlt(hdcDest, x, y, width, height, hdcSrc, xSrc, ySrc, rop);

            IntPtr destination = Cairo.cairo_get_target(Marshal.ReadIntPtr(hdcDest, IntPtr.Size));
            IntPtr source = Cairo.cairo_get_target(Marshal.ReadIntPtr(hdcSrc, IntPtr.Size));
            if (destination == IntPtr.Zero || source == IntPtr.Zero)
                return false;
            Cairo.cairo_surface_flush(source);

            IntPtr scratch = Cairo.cairo_surface_create_similar(source, Cairo.CONTENT_COLOR_ALPHA, width, height);
            try
            {
                Paint(scratch, 0, 0, width, height, source, xSrc, ySrc);
                Paint(destination, x, y, width, height, scratch, 0, 0);
            }
            finally
            {
                Cairo.cairo_surface_destroy(scratch);
            }
            Cairo.cairo_surface_flush(destination);
            return true;
        }

        private static void Paint(IntPtr target, int x, int y, int width, int height, IntPtr source, int xSrc, int ySrc)
        {
            IntPtr cr = Cairo.cairo_create(target);
            try
            {
                Cairo.cairo_set_operator(cr, Cairo.OPERATOR_SOURCE);
                Cairo.cairo_set_source_surface(cr, source, x - xSrc, y - ySrc);
                Cairo.cairo_rectangle(cr, x, y, width, height);
                Cairo.cairo_fill(cr);
            }
            finally
            {
                Cairo.cairo_destroy(cr);
            }
        }

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern bool GdiBitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, uint rop);

        private static class Cairo
        {
            internal const int OPERATOR_SOURCE = 1;
            internal const int CONTENT_COLOR_ALPHA = 0x3000;

            [DllImport("libcairo.so.2")]
            internal static extern IntPtr cairo_get_target(IntPtr cr);
            [DllImport("libcairo.so.2")]
            internal static extern IntPtr cairo_create(IntPtr surface);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_destroy(IntPtr cr);
            [DllImport("libcairo.so.2")]
            internal static extern IntPtr cairo_surface_create_similar(IntPtr surface, int content, int width, int height);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_surface_destroy(IntPtr surface);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_surface_flush(IntPtr surface);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_set_operator(IntPtr cr, int op);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_set_source_surface(IntPtr cr, IntPtr surface, double x, double y);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_rectangle(IntPtr cr, double x, double y, double width, double height);
            [DllImport("libcairo.so.2")]
            internal static extern void cairo_fill(IntPtr cr);
        }

        /// <summary>
        /// Sets a file's last write time (UTC), as the desktop framework does.
        /// </summary>
        public static void SetLastWriteTimeUtc(string path, DateTime time)
        {
            File.SetLastWriteTimeUtc(path, time);
        }

        /// <summary>
        /// Decodes a PNG (or other image) embedded as a manifest resource of the calling assembly,
        /// keeping its alpha channel. Null when the assembly holds no such resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IImage LoadEmbeddedAlphaImage(string resourceName)
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
            if (stream == null)
                return null;
            using (stream)
            using (Image image = Image.FromStream(stream))
            {
                return new AlphaImage(new Bitmap(image));
            }
        }

        /// <summary>
        /// A font turned by angle degrees. Desktop fonts carry no angle, so
        /// the font is the unturned one, as on a device whose font engine cannot turn text.
        /// </summary>
        public static Font CreateRotatedFont(string name, float size, FontStyle style, float angle)
        {
            return new Font(name, size, style);
        }
    }
}
