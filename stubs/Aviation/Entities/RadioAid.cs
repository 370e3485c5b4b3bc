// Stand-in for the radio navigation aid entities of the outside Garvelix.Aviation library: VORs,
// DMEs, NDBs, ILSs and TACANs, and the Morse identification of their identifiers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public enum RadioAidType
    {
        OtherRadioAid,
        Vor,
        VorWithDme,
        VorTacan,
        Dme,
        DmeHub,
        StandaloneTacan,
        Ndb,
        NdbWithMarker,
        LandBeacon,
        Ils,
        IlsWithDme
    }

    /// <summary>
    /// A radio navigation aid: identifier, location name, position, type, elevation (ft),
    /// magnetic declination (degrees east) it is aligned to, frequency (MHz for VHF aids, kHz for
    /// NDBs) and documented operational coverage (NM, NaN or 0 when not published).
    /// </summary>
    public partial class RadioAid : Waypoint
    {
        readonly RadioAidType type;
        readonly int elevation;
        readonly double magneticDeclination;
        readonly decimal frequency;
        readonly double documentedOperationalCoverage;

        public RadioAid(string identifier, string location, EarthPosition position, RadioAidType type, int elevation,
            double magneticDeclination, decimal frequency, double documentedOperationalCoverage)
            : base(identifier, location, position)
        {
            this.type = type;
            this.elevation = elevation;
            this.magneticDeclination = magneticDeclination;
            this.frequency = frequency;
            this.documentedOperationalCoverage = documentedOperationalCoverage;
        }

        public RadioAidType Type { get { return type; } }

        /// <summary>The place the aid is named after (its name).</summary>
        public string Location { get { return Name; } }

        public int Elevation { get { return elevation; } }
        public double MagneticDeclination { get { return magneticDeclination; } }
        public decimal Frequency { get { return frequency; } }
        public double DocumentedOperationalCoverage { get { return documentedOperationalCoverage; } }

        /// <summary>True for an aid with a VOR (VOR, VOR/DME, VORTAC).</summary>
        public bool IsVor
        {
            get { return type == RadioAidType.Vor || type == RadioAidType.VorWithDme || type == RadioAidType.VorTacan; }
        }

        /// <summary>True for an aid that gives a DME distance (DME, VOR/DME, VORTAC, TACAN, ILS/DME).</summary>
        public bool IsDme
        {
            get
            {
                return type == RadioAidType.Dme || type == RadioAidType.DmeHub || type == RadioAidType.VorWithDme
                    || type == RadioAidType.VorTacan || type == RadioAidType.StandaloneTacan || type == RadioAidType.IlsWithDme;
            }
        }

        protected override string KindName
        {
            get
            {
                switch (type)
                {
                    case RadioAidType.Vor: return "VOR";
                    case RadioAidType.VorWithDme: return "VOR/DME";
                    case RadioAidType.VorTacan: return "VORTAC";
                    case RadioAidType.Dme: return "DME";
                    case RadioAidType.DmeHub: return "DME hub";
                    case RadioAidType.StandaloneTacan: return "TACAN";
                    case RadioAidType.Ndb: return "NDB";
                    case RadioAidType.NdbWithMarker: return "NDB with marker";
                    case RadioAidType.LandBeacon: return "Locator";
                    case RadioAidType.Ils: return "ILS";
                    case RadioAidType.IlsWithDme: return "ILS/DME";
                    default: return "Radio aid";
                }
            }
        }

        internal override void Describe(EntityText text)
        {
            bool kilohertz = type == RadioAidType.Ndb || type == RadioAidType.NdbWithMarker || type == RadioAidType.LandBeacon;
            if (frequency != 0)
                text.Add("Frequency", kilohertz ? frequency.ToString("0.0", CultureInfo.InvariantCulture) + " kHz"
                    : frequency.ToString("000.000", CultureInfo.InvariantCulture) + " MHz");
            text.Add("Morse", MorseCode.GetMorseForRadioAidIdentifier(Identifier).Replace("&nbsp;", " "));
            if (documentedOperationalCoverage > 0) text.Add("Coverage", documentedOperationalCoverage, " NM");
            if (elevation != 0) text.Add("Elevation", elevation.ToString(CultureInfo.InvariantCulture) + " ft");
        }
    }

    /// <summary>International Morse code for radio aid identifiers.</summary>
    public static class MorseCode
    {
        static readonly Dictionary<char, string> codes = new Dictionary<char, string>
        {
            { 'A', ".-" }, { 'B', "-..." }, { 'C', "-.-." }, { 'D', "-.." }, { 'E', "." }, { 'F', "..-." },
            { 'G', "--." }, { 'H', "...." }, { 'I', ".." }, { 'J', ".---" }, { 'K', "-.-" }, { 'L', ".-.." },
            { 'M', "--" }, { 'N', "-." }, { 'O', "---" }, { 'P', ".--." }, { 'Q', "--.-" }, { 'R', ".-." },
            { 'S', "..." }, { 'T', "-" }, { 'U', "..-" }, { 'V', "...-" }, { 'W', ".--" }, { 'X', "-..-" },
            { 'Y', "-.--" }, { 'Z', "--.." },
            { '0', "-----" }, { '1', ".----" }, { '2', "..---" }, { '3', "...--" }, { '4', "....-" },
            { '5', "....." }, { '6', "-...." }, { '7', "--..." }, { '8', "---.." }, { '9', "----." }
        };

        /// <summary>
        /// The Morse letters of an identifier, separated by non-breaking spaces ("&amp;nbsp;") so
        /// HTML output keeps them together; characters without a code are skipped.
        /// </summary>
        public static string GetMorseForRadioAidIdentifier(string identifier)
        {
            StringBuilder result = new StringBuilder();
            if (identifier == null) return string.Empty;
            foreach (char c in identifier)
            {
                string code;
                if (!codes.TryGetValue(char.ToUpperInvariant(c), out code)) continue;
                if (result.Length > 0) result.Append("&nbsp;");
                result.Append(code);
            }
            return result.ToString();
        }
    }
}
