/*
 * Shows the ground speed from NavigationData under the heading GS, converted by
 * FormattingOptions.Default. It refreshes whenever the speed monitor or the formatting options
 * raise a change.
 */
using System;

using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Navigation.Instruments {

    class GroundSpeedInstrument
        : SimpleInstrumentBase {
             
        private const string GroundSpeedText = "GS";
        
        private NavigationData navigationData;
        private InstrumentOptions options;

        public GroundSpeedInstrument(NavigationData navigationData, InstrumentOptions options)
            : base(options, GroundSpeedText, "999") {

                this.navigationData = navigationData;
                this.options = options;

                // Both events lead to CalculateFields, which resets the heading and reading each
                // time.
                navigationData.GetSpeedMonitor(0.1f).ValueChanged += OnDependentItemChanged;
                Garvelix.Aviation.FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;

                CalculateFields();
        }

        public override void Dispose() {
            navigationData.GetSpeedMonitor(0.1f).ValueChanged -= OnDependentItemChanged;
            Garvelix.Aviation.FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;
            base.Dispose();
        }

        private void OnDependentItemChanged(object sender, EventArgs e) {
            CalculateFields();
        }

        private void CalculateFields() {
            this.HeadingText = GroundSpeedText;

            // A NaN speed leaves the reading blank.
            if (float.IsNaN(navigationData.Speed)) {
                this.ReadingText = string.Empty;
            }
            else {

                double speed = Garvelix.Aviation.FormattingOptions.Default.ConvertSpeed(navigationData.Speed);
                
                // Speeds up to 9.9 keep one decimal and faster ones show as whole numbers: 7.46
                // shows 7.5, 9.94 shows 9.9, 9.96 shows 10 and 123.6 shows 124.
                if (speed <= 9.9) {
                    ReadingText = speed.ToString("f1");
                }
                else {
                    ReadingText = speed.ToString("f0");
                }
            }
        }
    }
}
