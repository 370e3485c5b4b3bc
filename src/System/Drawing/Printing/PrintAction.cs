/*
 * Declares two print actions with explicit values 0 and -1.
 */
namespace System.Drawing.Printing
{
	internal enum PrintAction
	{
		PrintToPreview = 0,
		PrintToScreen = -1
	}
}
