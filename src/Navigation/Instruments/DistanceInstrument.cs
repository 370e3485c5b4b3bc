/*
 * Shows a distance from the current position. When a final approach runway is set, it is the
 * distance to that runway's threshold. Otherwise it is the distance to the finish of the current
 * course or to the end of the selected journey. Course, position, final approach and formatting
 * option changes all call CalculateFields, which sets the heading and reading texts together. A
 * click toggles the requested mode between next and end, but the threshold view takes precedence
 * while a final approach runway exists.
 */
using System;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;

namespace Garvelix.PelroZo.Navigation.Instruments {

    class DistanceInstrument
        : SimpleInstrumentBase {
           
        private const string DistanceNextText = "DST NXT";
        private const string DistanceEndText = "DST END";
        private const string DistanceThresholdText = "DST THR";

        private Trip trip;
        private CourseGuard courseGuard;
        private NavigationData navigationData;
        private ApproachServices extendedCentreline;
        private InstrumentOptions options;

        /// <summary>
        /// Chooses the heading and which distance is shown. It has no effect while a final approach
        /// runway is set.
        /// </summary>
        private DistanceInstrumentDisplayMode requestedDisplayMode;
       
        public DistanceInstrument(
            Trip trip,
            CourseGuard courseGuard,
            NavigationData navigationData,
            ApproachServices extendedCentreline,
            InstrumentOptions options )
            : base(options, DistanceEndText, "999") {

                this.trip = trip;
                this.courseGuard = courseGuard;
                this.navigationData = navigationData;
                this.extendedCentreline = extendedCentreline;
                this.options = options;


                courseGuard.CourseChanged += OnDependentItemChanged;
                navigationData.GetPositionMonitor(0.1).ValueChanged += OnDependentItemChanged;
                extendedCentreline.FinalApproachChanged += OnDependentItemChanged;

                // Subscribed so that formatting option changes rebuild the reading text.
                Garvelix.Aviation.FormattingOptions.Default.OptionsChanged += OnDependentItemChanged;

                CalculateFields();
        }

        public override void Dispose() {
            courseGuard.CourseChanged -= OnDependentItemChanged;
            navigationData.GetPositionMonitor(0.1).ValueChanged -= OnDependentItemChanged;
            extendedCentreline.FinalApproachChanged -= OnDependentItemChanged;

            Garvelix.Aviation.FormattingOptions.Default.OptionsChanged -= OnDependentItemChanged;

            base.Dispose();
        }

        private void OnRouteChanged(object sender, RouteChangeEventArgs e) {
            if (e.ChangeType == RouteChangeType.Replaced) {
                OnDependentItemChanged(sender, e);
            }
        }

        private void OnDependentItemChanged(object sender, EventArgs e) {
            CalculateFields();
        }

        private void CalculateFields() {
            if (navigationData.Position != EarthPosition.Unknown && courseGuard.Course != null) {

                if (extendedCentreline.FinalApproachRunway != null) {

                    HeadingText =  DistanceThresholdText;
                    // Distances are floored at 0.01 before formatting, so a zero or tiny distance
                    // still formats as that minimum.
                    double distance = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, extendedCentreline.FinalApproachRunway.ThresholdPosition), 0.01);
                    ReadingText = Garvelix.Aviation.FormattingOptions.Default.FormatDistance(distance, false);

                }
                else {

                    double distanceNext = Math.Max(GreatCircle.CalculateDistance(navigationData.Position, courseGuard.Course.Finish.Position), 0.01);
                    double distanceEnd = distanceNext;

                    // The end distance adds every later leg only when the course is one of the
                    // journey legs, is not the last leg and is not the alternate. Otherwise it
                    // equals the next distance. For example, with legs A, B and C, course B with
                    // 12 to go and leg C of 30, it is 42.
                    if (trip.SelectedJourney.Legs.Contains(courseGuard.Course) &&
                        trip.SelectedJourney.Legs.IndexOf(courseGuard.Course) < trip.SelectedJourney.Legs.Count - 1 &&
                        courseGuard.Course != trip.SelectedJourney.Alternate) {

                            for (int legIndex = trip.SelectedJourney.Legs.IndexOf(courseGuard.Course) + 1; legIndex < trip.SelectedJourney.Legs.Count; legIndex++) {
                                distanceEnd += trip.SelectedJourney.Legs[legIndex].Distance;
                            }
                        }

                    this.HeadingText = GetHeadingText(RequestedDisplayMode);
                    this.ReadingText = Garvelix.Aviation.FormattingOptions.Default.FormatDistance(RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceNext ? distanceNext : distanceEnd, false);
                }
            }
            else {
                // Without a position or a course the reading is blank, but the heading still
                // reflects the requested mode.
                this.HeadingText = GetHeadingText(RequestedDisplayMode);
                this.ReadingText = string.Empty;
            }
        }

        /// <summary>
        /// Throws NotSupportedException for any value other than the three named modes.
        /// </summary>
        private string GetHeadingText(DistanceInstrumentDisplayMode displayMode) {
            switch (displayMode) {
                case DistanceInstrumentDisplayMode.DistanceEnd:
                    return DistanceEndText;
                case DistanceInstrumentDisplayMode.DistanceNext:
                    return DistanceNextText;
                case DistanceInstrumentDisplayMode.DistanceThreshold:
                    return DistanceThresholdText;
                default:
                    throw new NotSupportedException();
            }
        }

        protected internal override void NotifyClick() {
            // From DistanceNext a click goes to DistanceEnd. From any other mode, threshold
            // included, it goes to DistanceNext.
            RequestedDisplayMode = (RequestedDisplayMode == DistanceInstrumentDisplayMode.DistanceNext) ?
                DistanceInstrumentDisplayMode.DistanceEnd :
                DistanceInstrumentDisplayMode.DistanceNext;
        }

        public DistanceInstrumentDisplayMode RequestedDisplayMode {
            get { return requestedDisplayMode; }
            set {
                // Recomputes only on a real change, so the texts follow the new mode at once.
                if (value != requestedDisplayMode) {
                    requestedDisplayMode = value;
                    CalculateFields();
                }
            }
        }
    }
}
