// Part of the stand-in for the outside Garvelix.Aviation library: builds the text that the entity
// types give for ToString(EntityInformationFormattingType) (the map's Inspect menu, warnings,
// briefings) from each entity's own fields.
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Collects a heading, a kind and "Label: value" lines for one entity and renders them in the
    /// form the caller asks for. Lines with an empty value are left out.
    /// </summary>
    internal sealed class EntityText
    {
        readonly string kind;
        readonly string name;
        readonly string identifier;
        readonly List<string> lines = new List<string>();

        public EntityText(string kind, string name, string identifier)
        {
            this.kind = kind ?? string.Empty;
            this.name = name ?? string.Empty;
            this.identifier = identifier ?? string.Empty;
        }

        public EntityText Add(string label, string value)
        {
            if (!string.IsNullOrEmpty(value)) lines.Add(label + ": " + value);
            return this;
        }

        public EntityText Add(string label, double value, string unit)
        {
            if (!double.IsNaN(value)) Add(label, value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + unit);
            return this;
        }

        public EntityText AddPosition(EarthPosition position)
        {
            if (position != EarthPosition.Unknown) Add("Position", position.ToPlainString());
            return this;
        }

        /// <summary>"Name (ID)", or whichever of the two there is, or the kind when neither.</summary>
        public string Title
        {
            get
            {
                if (name.Length > 0 && identifier.Length > 0 && name != identifier) return name + " (" + identifier + ")";
                if (name.Length > 0) return name;
                if (identifier.Length > 0) return identifier;
                return kind;
            }
        }

        /// <summary>
        /// Name, NameOnly and Brief give the name (the identifier when there is no name), Type the
        /// kind, Short the title, Full the title and kind on one line (warnings join several with
        /// commas). Multiline, Plain and Extended give the title, then the kind and each detail on
        /// lines of their own; HTML the same with the details joined by &lt;br&gt;. In every
        /// multi-line form the first line is the heading and ends with "\r\n".
        /// </summary>
        public string Format(EntityInformationFormattingType format)
        {
            switch (format)
            {
                case EntityInformationFormattingType.Name:
                case EntityInformationFormattingType.NameOnly:
                case EntityInformationFormattingType.Brief:
                    return name.Length > 0 ? name : Title;
                case EntityInformationFormattingType.Type:
                    return kind;
                case EntityInformationFormattingType.Short:
                    return Title;
                case EntityInformationFormattingType.Full:
                    return kind.Length > 0 && kind != Title ? Title + " (" + kind + ")" : Title;
                case EntityInformationFormattingType.HTML:
                    {
                        List<string> body = new List<string>();
                        if (kind.Length > 0) body.Add(Escape(kind));
                        foreach (string line in lines) body.Add(Escape(line));
                        return Escape(Title) + "\r\n" + string.Join("<br>", body.ToArray());
                    }
                default:
                    {
                        StringBuilder text = new StringBuilder(Title);
                        if (kind.Length > 0) text.Append("\r\n").Append(kind);
                        foreach (string line in lines) text.Append("\r\n").Append(line);
                        return text.ToString();
                    }
            }
        }

        static string Escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>Splits "CamelCase" enum names into words for display.</summary>
        public static string Words(object value)
        {
            string s = value.ToString();
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '_') { result.Append(' '); continue; }
                if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) result.Append(' ');
                result.Append(s[i]);
            }
            return result.ToString();
        }
    }
}
