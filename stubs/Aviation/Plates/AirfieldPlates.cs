// Stand-in for the airfield plate catalogue of the outside Garvelix.Aviation library: the plates
// (charts and documents) published for an airfield, the result of a plate search for one
// airfield, and the container that keeps the results and merges new search answers into them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>Who publishes a plate (an AIP, a chart maker).</summary>
    public class DocumentPublisher
    {
        readonly string name;

        public DocumentPublisher(string name)
        {
            this.name = name ?? string.Empty;
        }

        public string Name { get { return name; } }
    }

    /// <summary>One published chart or document of an airfield.</summary>
    public class AirfieldPlate
    {
        readonly string name;
        readonly AirfieldDocumentType type;
        readonly DocumentPublisher publisher;
        readonly Guid productCode;
        readonly bool withdrawn;
        readonly DateTime expiresDate;

        /// <param name="productCode">Guid.Empty for a free plate; otherwise the product that must be licensed.</param>
        /// <param name="expiresDate">DateTime.MaxValue for a plate that never expires.</param>
        public AirfieldPlate(string name, AirfieldDocumentType type, DocumentPublisher publisher, Guid productCode, bool withdrawn, DateTime expiresDate)
        {
            this.name = name ?? string.Empty;
            this.type = type;
            this.publisher = publisher ?? new DocumentPublisher(null);
            this.productCode = productCode;
            this.withdrawn = withdrawn;
            this.expiresDate = expiresDate;
        }

        public string Name { get { return name; } }
        public AirfieldDocumentType Type { get { return type; } }
        public DocumentPublisher Publisher { get { return publisher; } }
        public Guid ProductCode { get { return productCode; } }
        public bool Withdrawn { get { return withdrawn; } }
        public DateTime ExpiresDate { get { return expiresDate; } }

        internal bool IsSameDocument(AirfieldPlate other)
        {
            return other.name == name && other.type == type && other.productCode == productCode && other.publisher.Name == publisher.Name;
        }
    }

    /// <summary>
    /// The plates found for one airfield, known by its ICAO identifier (empty when it has none) and
    /// its packed position, and the time the answer is valid from.
    /// </summary>
    public class AirfieldPlateResults
    {
        readonly string icao;
        readonly long position;
        DateTime validityTime;
        readonly List<AirfieldPlate> results = new List<AirfieldPlate>();

        public AirfieldPlateResults(string icao, long position, DateTime validityTime)
        {
            this.icao = icao ?? string.Empty;
            this.position = position;
            this.validityTime = validityTime;
        }

        public DateTime ValidityTime { get { return validityTime; } }
        public List<AirfieldPlate> Results { get { return results; } }

        internal string Icao { get { return icao; } }

        internal bool IsFor(Aerodrome airfield)
        {
            if (airfield.IcaoEntity != null && icao.Length > 0)
                return string.Equals(icao, airfield.IcaoEntity.Identifier, StringComparison.OrdinalIgnoreCase);
            return icao.Length == 0 && position == EarthPosition.ConvertToLong(airfield.Position);
        }

        internal bool IsSameAirfield(AirfieldPlateResults other)
        {
            if (icao.Length > 0 || other.icao.Length > 0)
                return string.Equals(icao, other.icao, StringComparison.OrdinalIgnoreCase);
            return position == other.position;
        }

        internal void SetValidityTime(DateTime time)
        {
            validityTime = time;
        }
    }

    /// <summary>
    /// Holds the plate search results of every airfield searched so far.
    /// </summary>
    public class AirfieldPlateContainer
    {
        readonly List<AirfieldPlateResults> airfieldResults = new List<AirfieldPlateResults>();

        /// <summary>The results held for the airfield, or null when it has not been searched.</summary>
        public AirfieldPlateResults FindPlates(Aerodrome airfield)
        {
            foreach (AirfieldPlateResults results in airfieldResults)
                if (results.IsFor(airfield))
                    return results;
            return null;
        }

        /// <summary>Every plate of every airfield held.</summary>
        public IEnumerable<AirfieldPlate> AllPlates
        {
            get
            {
                foreach (AirfieldPlateResults results in airfieldResults)
                    foreach (AirfieldPlate plate in results.Results)
                        yield return plate;
            }
        }

        /// <summary>
        /// Takes out and returns the plates of a product, before the product's fresh index is merged.
        /// </summary>
        protected List<AirfieldPlate> TrimProductResults(Guid productCode)
        {
            return Trim(delegate(AirfieldPlateResults results, AirfieldPlate plate) { return plate.ProductCode == productCode; });
        }

        /// <summary>
        /// Takes out and returns the free (AIP) plates of the airfields of a country, known by the
        /// nationality letters their ICAO identifiers start with.
        /// </summary>
        protected List<AirfieldPlate> TrimProductResults(IcaoCountry country)
        {
            return Trim(delegate(AirfieldPlateResults results, AirfieldPlate plate)
            {
                return plate.ProductCode == Guid.Empty && country.Code.Length > 0
                    && results.Icao.StartsWith(country.Code, StringComparison.OrdinalIgnoreCase);
            });
        }

        private delegate bool PlateMatch(AirfieldPlateResults results, AirfieldPlate plate);

        private List<AirfieldPlate> Trim(PlateMatch match)
        {
            List<AirfieldPlate> trimmed = new List<AirfieldPlate>();
            foreach (AirfieldPlateResults results in airfieldResults)
                for (int i = results.Results.Count - 1; i >= 0; i--)
                    if (match(results, results.Results[i]))
                    {
                        trimmed.Insert(0, results.Results[i]);
                        results.Results.RemoveAt(i);
                    }
            return trimmed;
        }

        /// <summary>
        /// Merges search answers in. An airfield not held yet is added with its answer. For an
        /// airfield held, each plate of the answer replaces the same document held (or a trimmed
        /// one) or is added, and the later validity time is kept. Trimmed plates the answers no
        /// longer list stay out.
        /// </summary>
        protected void MergeResults(List<AirfieldPlate> trimmedPlates, List<AirfieldPlateResults> newResults)
        {
            foreach (AirfieldPlateResults incoming in newResults)
            {
                AirfieldPlateResults held = null;
                foreach (AirfieldPlateResults results in airfieldResults)
                    if (results.IsSameAirfield(incoming))
                    {
                        held = results;
                        break;
                    }

                if (held == null)
                {
                    airfieldResults.Add(incoming);
                    continue;
                }

                foreach (AirfieldPlate plate in incoming.Results)
                {
                    int index = held.Results.FindIndex(delegate(AirfieldPlate p) { return p.IsSameDocument(plate); });
                    if (index >= 0)
                        held.Results[index] = plate;
                    else
                        held.Results.Add(plate);
                }
                if (incoming.ValidityTime > held.ValidityTime)
                    held.SetValidityTime(incoming.ValidityTime);
            }
        }

        /// <summary>
        /// Reads a plate search answer:
        /// &lt;AirfieldPlates&gt;&lt;Airfield ICAO="EGKA" Position="packed" ValidityTime="ISO 8601 UTC"&gt;
        /// &lt;Plate Name="" Type="AerodromeChart" Publisher="" ProductCode="guid" Withdrawn="false" Expires="ISO 8601 UTC"/&gt;
        /// ...&lt;/Airfield&gt;...&lt;/AirfieldPlates&gt;. ICAO, ProductCode, Withdrawn and Expires may
        /// be left out. Throws when the AirfieldPlates element is missing or a value does not parse.
        /// </summary>
        public static List<AirfieldPlateResults> Deserialize(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(stream, settings);
            if (!reader.ReadToFollowing("AirfieldPlates"))
                throw new ArgumentException("stream");

            List<AirfieldPlateResults> list = new List<AirfieldPlateResults>();
            if (reader.IsEmptyElement)
                return list;

            AirfieldPlateResults current = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlates")
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "Airfield")
                {
                    current = new AirfieldPlateResults(reader.GetAttribute("ICAO"),
                        long.Parse(reader.GetAttribute("Position"), CultureInfo.InvariantCulture),
                        ParseTime(reader.GetAttribute("ValidityTime")));
                    list.Add(current);
                }
                else if (reader.Name == "Plate" && current != null)
                {
                    string productCode = reader.GetAttribute("ProductCode");
                    string withdrawn = reader.GetAttribute("Withdrawn");
                    string expires = reader.GetAttribute("Expires");
                    current.Results.Add(new AirfieldPlate(reader.GetAttribute("Name"),
                        (AirfieldDocumentType)Enum.Parse(typeof(AirfieldDocumentType), reader.GetAttribute("Type"), true),
                        new DocumentPublisher(reader.GetAttribute("Publisher")),
                        string.IsNullOrEmpty(productCode) ? Guid.Empty : new Guid(productCode),
                        withdrawn != null && XmlConvert.ToBoolean(withdrawn),
                        string.IsNullOrEmpty(expires) ? DateTime.MaxValue : ParseTime(expires)));
                }
            }
            return list;
        }

        private static DateTime ParseTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
