/*
 * Wraps a Graphics in a disposable object for use in a using block; RotatePageTransform also
 * records a rectangle and, once Transform is called, reports it through NewBounds.
 */
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    internal class UndoPageTransform : IDisposable
    {
        private Graphics graphics;

        public UndoPageTransform(Graphics graphics)
        {
            this.graphics = graphics;
        }

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion
    }

    internal class RotatePageTransform : UndoPageTransform
    {
        private Graphics graphics;
        private Rectangle bounds;
        private Rectangle newBounds;

        public RotatePageTransform(Graphics graphics, Rectangle bounds) : base(graphics)
        {
            this.graphics = graphics;
            this.bounds = bounds;
        }

        /// <summary>
        /// NewBounds stays an empty rectangle until this runs, and then equals the bounds given to
        /// the constructor.
        /// </summary>
        public void Transform()
        {
            newBounds = bounds;
        }

        public Rectangle NewBounds
        {
            get { return newBounds; }
        }
    }
}
