/*
 * Decides which plates the viewer lists and how each one is captioned, by combining per-type
 * visibility switches with license and withdrawal checks. Each setter calls the inherited
 * NotifyPropertyChanged only when its value actually changes. DocumentPassesFiltering reads the
 * switches through their properties, so it always sees their current values.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using System;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Encapsulates display options for plate viewer
    /// </summary>
    public class PlateFilteringOptions : BufferedOptions
    {
        /// <summary>
        /// Withdrawn, unpurchased, other, aerodrome, visual approach and textual documents start
        /// shown. The three instrument chart types start hidden because a bool field defaults to
        /// false.
        /// </summary>
        private bool showWithdrawnDocuments = true;
        private bool showUnpurchasedDocuments = true;
        private bool showInstrumentApproachCharts;
        private bool showInstrumentDepartureCharts;
        private bool showInstrumentArrivalCharts;
        private bool showOtherDocuments = true;
        private bool showAerodromeCharts = true;
        private bool showVisualApproachCharts = true;
        private bool showTextualInformation = true;

        public PlateFilteringOptions()
        {
        }

        /// <summary>
        /// text1 is the plate name, marked when the plate is withdrawn. text2 is the publisher name
        /// with at most one suffix: a product plate without a valid license gets the purchase
        /// notice, which takes precedence over expiry. Otherwise, an ExpiresDate earlier than now
        /// adds the expired notice; DateTime.MaxValue means no expiry. Free plates (Guid.Empty)
        /// never get the purchase notice.
        /// </summary>
        internal static void GetPlateText(AirfieldPlate plate, PelroZoLicenseContainer licenses, out string text1, out string text2)
        {
            text1 = plate.Name;
            if (plate.Withdrawn)
                text1 += " (Withdrawn)";
            
            text2 = plate.Publisher.Name;
            if (plate.ProductCode != Guid.Empty && licenses.FindValidLicense(plate.ProductCode) == null)
            {
                text2 += " (" + LanguageStrings.DataRequiresPurchase + ")";
            }
            else if (plate.ExpiresDate != DateTime.MaxValue && plate.ExpiresDate < DateTime.UtcNow)
            {
                text2 += " (" + LanguageStrings.DataExpired + ")";
            }
        }

        /// <summary>
        /// Checks run in order and the first failing one hides the plate: unpurchased product
        /// plates first, then withdrawn product plates, then the switch for the plate's type.
        /// </summary>
        internal bool DocumentPassesFiltering(AirfieldPlate plate, PelroZoLicenseContainer licenses)
        {
            if (!ShowUnpurchasedDocuments && plate.ProductCode != Guid.Empty && licenses.FindValidLicense(plate.ProductCode) == null)
                return false;

            // Withdrawn free plates skip this block and are filtered by type only. A withdrawn
            // product plate needs both ShowWithdrawnDocuments and a valid license, so without a
            // license it stays hidden even when ShowUnpurchasedDocuments is on.
            if (plate.Withdrawn && plate.ProductCode != Guid.Empty)
            {
                if (!ShowWithdrawnDocuments)
                    return false;

                if (licenses.FindValidLicense(plate.ProductCode) == null)
                    return false;
            }

            // Example: an unlicensed SID product plate that is not withdrawn, with
            // ShowUnpurchasedDocuments on, reaches this switch. It is shown only if
            // ShowInstrumentDepartureCharts is set, which it is not by default.
            switch (plate.Type)
            {
                case AirfieldDocumentType.AerodromeChart:
                    return ShowAerodromeCharts;
                case AirfieldDocumentType.Textual:
                    return ShowTextualInformation;
                case AirfieldDocumentType.ILSApproach:
                    return ShowInstrumentApproachCharts;
                case AirfieldDocumentType.VisualApproach:
                    return ShowVisualApproachCharts;
                case AirfieldDocumentType.SID:
                    return ShowInstrumentDepartureCharts;
                case AirfieldDocumentType.STAR:
                    return ShowInstrumentArrivalCharts;
                case AirfieldDocumentType.Other:
                    return ShowOtherDocuments;
                // Supplements and Importance documents are shown whatever the switches say.
                case AirfieldDocumentType.Supplement:
                case AirfieldDocumentType.Importance:
                    return true;
                // Mixed and any unlisted type follow the Other switch.
                default:
                    return ShowOtherDocuments;
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether withdrawn documents should be shown
        /// </summary>
        public bool ShowWithdrawnDocuments
        {
            get { return showWithdrawnDocuments; }
            // The equality check keeps change notifications to real changes; every setter below
            // follows the same pattern.
            set
            {
                if (value != showWithdrawnDocuments)
                {
                    showWithdrawnDocuments = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether unpurchased documents should be shown
        /// </summary>
        public bool ShowUnpurchasedDocuments
        {
            get { return showUnpurchasedDocuments; }
            // Turning this off hides unlicensed product plates before the withdrawal or type
            // checks in DocumentPassesFiltering are reached.
            set
            {
                if (value != showUnpurchasedDocuments)
                {
                    showUnpurchasedDocuments = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether instrument approach charts should be shown
        /// </summary>
        public bool ShowInstrumentApproachCharts
        {
            get { return showInstrumentApproachCharts; }
            set
            {
                if (value != showInstrumentApproachCharts)
                {
                    showInstrumentApproachCharts = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether instrument departure charts should be shown
        /// </summary>
        public bool ShowInstrumentDepartureCharts
        {
            get { return showInstrumentDepartureCharts; }
            set
            {
                if (value != showInstrumentDepartureCharts)
                {
                    showInstrumentDepartureCharts = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether instrument arrival charts should be shown
        /// </summary>
        public bool ShowInstrumentArrivalCharts
        {
            get { return showInstrumentArrivalCharts; }
            set
            {
                if (value != showInstrumentArrivalCharts)
                {
                    showInstrumentArrivalCharts = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether other documents should be shown
        /// </summary>
        public bool ShowOtherDocuments
        {
            get { return showOtherDocuments; }
            set
            {
                if (value != showOtherDocuments)
                {
                    showOtherDocuments = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether textual documents should be shown
        /// </summary>
        public bool ShowTextualInformation
        {
            get { return showTextualInformation; }
            set
            {
                if (value != showTextualInformation)
                {
                    showTextualInformation = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to determine whether visual approach charts should be shown
        /// </summary>
        public bool ShowVisualApproachCharts
        {
            get { return showVisualApproachCharts; }
            set
            {
                if (value != showVisualApproachCharts)
                {
                    showVisualApproachCharts = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Controls aerodrome charts; on by default.
        /// </summary>
        public bool ShowAerodromeCharts
        {
            get { return showAerodromeCharts; }
            set
            {
                if (value != showAerodromeCharts)
                {
                    showAerodromeCharts = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
