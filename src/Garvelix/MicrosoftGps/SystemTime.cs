/*
 * A date and time split into eight 16-bit fields, year first and millisecond last; with no layout
 * attribute, a C# struct keeps this declared order by default.
 */
namespace Garvelix.MicrosoftGps
{
    internal struct SystemTime
    {
        internal short year;
        internal short month;
        internal short dayOfWeek;
        internal short day;
        internal short hour;
        internal short minute;
        internal short second;
        internal short millisecond;
    }
}
