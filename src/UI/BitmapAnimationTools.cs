/*
 * Animates a slide between two bitmaps on a control and captures a control's client area as a
 * bitmap. AnimateBitmaps paints the starting image, then each frame shifts what is already on
 * screen with MoveViewport and draws only the newly exposed strip of the incoming image.
 * MoveViewport and TakeScreenshot both drop from GDI+ to a raw device context for BitBlt, and
 * release it before the Graphics is used again.
 */
namespace Garvelix.PelroZo.UI
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  static class BitmapAnimationTools
  {
    /// <summary>
    /// Raster operation handed to BitBlt for a plain source-to-destination copy.
    /// </summary>
    const uint SRCCOPY = 0x00CC0020;

    /// <summary>
    /// Scrolls the pixels inside bounds by pixelsUp rows in place: positive moves content up,
    /// leaving a stale strip of that height at the bottom, negative moves it down, leaving a stale
    /// strip at the top, and zero does nothing.
    /// </summary>
    static void MoveViewport(Graphics graphics, Rectangle bounds, int pixelsUp)
    {
      IntPtr hdc = graphics.GetHdc();
      if (pixelsUp > 0)
        Win32.BitBlt(hdc, bounds.X, bounds.Y, bounds.Width, bounds.Height - pixelsUp, hdc, bounds.X, bounds.Y + pixelsUp, SRCCOPY);
      else if (pixelsUp < 0)
        Win32.BitBlt(hdc, bounds.X, bounds.Y - pixelsUp, bounds.Width, bounds.Height + pixelsUp, hdc, bounds.X, bounds.Y, SRCCOPY);
      // GDI+ calls on this Graphics fail while its HDC is held, so it must be released before the
      // caller draws the new strip.
      graphics.ReleaseHdc(hdc);
    }

    /// <summary>
    /// With down, bitmap2 rises from the bottom over bitmap1; otherwise bitmap1 slides in from the
    /// top over bitmap2. Offsets for both directions come from bitmap1.Height.
    /// </summary>
    public static void AnimateBitmaps(Control c, Bitmap bitmap1, Bitmap bitmap2, bool down, int time)
    {
      using (Graphics graphics = c.CreateGraphics())
      {
        graphics.DrawImage(down ? bitmap1 : bitmap2, 0, 0);
        int start = Environment.TickCount;
        int lastOffset = 0;
        // A time of zero or less skips the loop, leaving only the starting bitmap before the
        // invalidate.
        while (Environment.TickCount < start + time)
        {
          float progress = Math.Min((float) (Environment.TickCount - start) / time, 1f);
          // Sine easing makes the motion fast at first and slow at the end: with time 400, at 200
          // ms progress 0.5 becomes 0.707, so a 300-pixel bitmap is offset by 212 rows.
          progress = (float) Math.Sin(progress * Math.PI * 0.5);
          int offset = (int) Math.Round((double) (bitmap1.Height * progress));
          // Only the rows gained since the last frame are moved and drawn, so frames with no new
          // rows draw nothing.
          int delta = offset - lastOffset;
          if (delta != 0)
          {
            if (down)
            {
              MoveViewport(graphics, c.ClientRectangle, delta);
              graphics.DrawImage(bitmap2, new Rectangle(0, c.ClientRectangle.Height - delta, c.ClientRectangle.Width, delta),
                new Rectangle(0, lastOffset, bitmap2.Width, delta), GraphicsUnit.Pixel);
            }
            else
            {
              MoveViewport(graphics, c.ClientRectangle, -delta);
              graphics.DrawImage(bitmap1, new Rectangle(0, 0, c.ClientRectangle.Width, delta),
                new Rectangle(0, bitmap1.Height - offset, bitmap1.Width, delta), GraphicsUnit.Pixel);
            }
          }
          lastOffset = offset;
        }
      }
      // Queues a normal repaint so the control's own painting replaces whatever the final
      // animation frame left on screen.
      c.Invalidate();
    }

    /// <summary>
    /// The caller owns the returned bitmap, sized to the client area, and must dispose it.
    /// </summary>
    public static Bitmap TakeScreenshot(Control control)
    {
      Rectangle clientRectangle = control.ClientRectangle;
      Bitmap bitmap = new Bitmap(clientRectangle.Width, control.ClientRectangle.Height);
      using (Graphics source = control.CreateGraphics())
      using (Graphics destination = Graphics.FromImage(bitmap))
      {
        IntPtr sourceHdc = source.GetHdc();
        IntPtr destinationHdc = destination.GetHdc();
        Win32.BitBlt(destinationHdc, 0, 0, bitmap.Width, bitmap.Height, sourceHdc, 0, 0, SRCCOPY);
        source.ReleaseHdc(sourceHdc);
        destination.ReleaseHdc(destinationHdc);
      }
      return bitmap;
    }
  }
}
