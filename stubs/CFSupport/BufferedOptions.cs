// Stand-in for BufferedOptions of the maker's CFSupport library (Compact Framework support): the
// base of the program's option classes. A setter that changes a value calls
// NotifyPropertyChanged, which raises OptionsChanged; between BeginChanges and EndChanges the
// notices are buffered, and the outermost EndChanges raises one OptionsChanged if any came in.
// It adds no public properties, so the settings serializer sees only the options' own.
using System;

namespace Garvelix
{
    public abstract class BufferedOptions
    {
        private int changeDepth;
        private bool changed;

        public event EventHandler OptionsChanged;

        /// <summary>
        /// Holds back change notices until the matching EndChanges. Calls nest.
        /// </summary>
        public void BeginChanges()
        {
            if (this.changeDepth++ == 0)
                this.changed = false;
        }

        /// <summary>
        /// Ends a BeginChanges; the outermost one raises OptionsChanged once if anything changed.
        /// </summary>
        public void EndChanges()
        {
            if (this.changeDepth == 0)
                return;
            if (--this.changeDepth == 0 && this.changed)
            {
                this.changed = false;
                this.RaiseOptionsChanged();
            }
        }

        protected void NotifyPropertyChanged()
        {
            if (this.changeDepth > 0)
                this.changed = true;
            else
                this.RaiseOptionsChanged();
        }

        private void RaiseOptionsChanged()
        {
            EventHandler handler = this.OptionsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
