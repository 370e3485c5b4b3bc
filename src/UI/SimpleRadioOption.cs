/*
 * Holds one radio option's label and checked flag, plus layout fields its owning group writes:
 * desiredSize during Measure, and bounds and hitTestBounds during Draw. IsChecked can be set only
 * from within the assembly.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleRadioOption
    {
        private bool isChecked;
        private string text;

        internal Rectangle bounds;
        internal Rectangle hitTestBounds;
        internal Size desiredSize;

        public SimpleRadioOption(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            internal set
            {
                isChecked = value;
            }
        }
    }
}
