/*
 * Holds a time as two 32-bit halves; sequential layout keeps the low half before the high half in
 * memory.
 */
using System.Runtime.InteropServices;

namespace Garvelix.MicrosoftGps
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct FileTime
    {
        private int dwLowDateTime;
        private int dwHighDateTime;

    }
}
