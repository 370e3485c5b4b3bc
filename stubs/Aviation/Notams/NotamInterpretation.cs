// Stand-in for the NOTAM interpretation of the outside Garvelix.Aviation library, written from its
// caller in src/ (NotamBriefingDisplay): the plain-language heading of a NOTAM from its Q-code and
// Item A, and when it is in force.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garvelix.Aviation;

namespace Garvelix
{
    public static class NotamInterpretation
    {
        /// <summary>ICAO Q-code subjects (the two letters of Code1).</summary>
        static readonly Dictionary<string, string> subjects = new Dictionary<string, string>
        {
            { "FA", "Aerodrome" }, { "MR", "Runway" }, { "MX", "Taxiway" }, { "MN", "Apron" },
            { "LR", "Runway lights" }, { "LX", "Taxiway lights" }, { "IC", "ILS" }, { "NV", "VOR" },
            { "ND", "DME" }, { "NB", "NDB" }, { "CA", "Air/ground facility" }, { "ST", "Aerodrome control tower" },
            { "RD", "Danger area" }, { "RR", "Restricted area" }, { "RP", "Prohibited area" },
            { "RT", "Temporary restricted area" }, { "RM", "Military operating area" }, { "AC", "Control zone" },
            { "AE", "Control area" }, { "WP", "Parachute jumping exercise" }, { "WA", "Air display" },
            { "WE", "Exercises" }, { "WC", "Captive balloon or kite" }, { "WL", "Ascent of free balloon" },
            { "WM", "Missile, gun or rocket firing" }, { "WU", "Unmanned aircraft" }, { "WW", "Significant volcanic activity" },
            { "OB", "Obstacle" }, { "OL", "Obstacle lights" }
        };

        /// <summary>Subject groups by the first letter of Code1, for codes not in the list above.</summary>
        static readonly Dictionary<char, string> subjectGroups = new Dictionary<char, string>
        {
            { 'A', "Airspace organisation" }, { 'C', "Communications and surveillance" }, { 'F', "Facilities and services" },
            { 'G', "GNSS services" }, { 'I', "Instrument landing system" }, { 'L', "Lighting facilities" },
            { 'M', "Movement and landing area" }, { 'N', "Navigation facilities" }, { 'O', "Other information" },
            { 'P', "Air traffic procedures" }, { 'R', "Airspace restrictions" }, { 'S', "Air traffic services" },
            { 'W', "Navigation warning" }
        };

        /// <summary>ICAO Q-code conditions (Code2).</summary>
        static readonly Dictionary<string, string> conditions = new Dictionary<string, string>
        {
            { "LC", "closed" }, { "AS", "unserviceable" }, { "CA", "activated" }, { "CD", "deactivated" },
            { "CE", "erected" }, { "CH", "changed" }, { "CN", "cancelled" }, { "CS", "installed" },
            { "AH", "hours of service changed" }, { "AW", "withdrawn" }, { "LT", "limited" }, { "HW", "work in progress" },
            { "LW", "will take place" }, { "XX", string.Empty }
        };

        /// <summary>"EGLL: Runway closed", the locations of Item A before the decoded Q-code.</summary>
        public static string GetNotamSubject(Notam notam)
        {
            string subject;
            if (!subjects.TryGetValue(notam.Code1, out subject))
            {
                if (notam.Code1.Length == 0 || !subjectGroups.TryGetValue(notam.Code1[0], out subject))
                    subject = "NOTAM";
            }
            string condition;
            if (!conditions.TryGetValue(notam.Code2, out condition))
                condition = notam.Code2.ToLowerInvariant();
            string text = condition.Length > 0 ? subject + " " + condition : subject;

            if (notam.ItemA.Count > 0)
            {
                List<string> locations = new List<string>();
                foreach (IcaoEntity location in notam.ItemA) locations.Add(location.Identifier);
                text = string.Join(" ", locations.ToArray()) + ": " + text;
            }
            return text;
        }

        /// <summary>
        /// "12 Dec 10:00 - 14 Dec 18:00 UTC" (with "EST" after an estimated end, "PERM" for no
        /// end), then the schedule (Item D) when there is one.
        /// </summary>
        public static string GetNotamWhen(Notam notam)
        {
            StringBuilder text = new StringBuilder();
            text.Append(Format(notam.ValidFrom));
            text.Append(" - ");
            if (notam.ValidTo == DateTime.MaxValue)
                text.Append("PERM");
            else
            {
                text.Append(Format(notam.ValidTo)).Append(" UTC");
                if (notam.EstimatedEnd) text.Append(" EST");
            }
            if (notam.Schedule.Length > 0)
                text.Append(", ").Append(notam.Schedule);
            return text.ToString();
        }

        static string Format(DateTime time)
        {
            return time.ToString("dd MMM HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
