// Stand-in for the waypoint entities of the outside Garvelix.Aviation library: the common base of
// every named point (aerodromes, radio aids, reporting points, towns, user waypoints) and the ICAO
// location indicators they carry.
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    [Flags]
    public enum WaypointFlags
    {
        None = 0
    }

    /// <summary>A named point on the earth: an identifier, a name and a position.</summary>
    public abstract partial class Waypoint : Entity
    {
        readonly string identifier;

        protected Waypoint(string identifier, string name, EarthPosition position)
            : base(name ?? string.Empty, new PositionGeometry(position))
        {
            this.identifier = identifier ?? string.Empty;
        }

        public string Identifier { get { return identifier; } }

        /// <summary>A readable name for lists and text: the identifier and name together.</summary>
        public string NameWithIdentifierPrefix
        {
            get
            {
                string name = Name;
                if (identifier.Length == 0 || identifier == name) return name.Length > 0 ? name : identifier;
                return name.Length > 0 ? identifier + " " + name : identifier;
            }
        }

        /// <summary>The kind shown in descriptions ("Aerodrome", "VOR"...).</summary>
        protected abstract string KindName { get; }

        /// <summary>Adds the kind's own fields to a description.</summary>
        internal virtual void Describe(EntityText text)
        {
        }

        internal EntityText CreateText()
        {
            EntityText text = new EntityText(KindName, Name, identifier);
            Describe(text);
            text.AddPosition(Position);
            return text;
        }

        public override string ToString(EntityInformationFormattingType format)
        {
            return CreateText().Format(format);
        }

        /// <summary>
        /// As ToString(format), with what the loaded data adds: a reporting point that belongs to
        /// an aerodrome is described with that aerodrome's name.
        /// </summary>
        public string ToString(EntityInformationFormattingType format, DataManager dataManager)
        {
            EntityText text = CreateText();
            VisualReportingPoint vrp = this as VisualReportingPoint;
            if (vrp != null && dataManager != null && IcaoEntity.IsValidIdentifier(vrp.AssociatedEntity))
            {
                Aerodrome aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(vrp.AssociatedEntity));
                if (aerodrome != null) text.Add("Aerodrome", aerodrome.NameWithIdentifierPrefix);
            }
            return text.Format(format);
        }

        public override string ToString()
        {
            return NameWithIdentifierPrefix;
        }
    }

    /// <summary>
    /// A four-letter ICAO location indicator (an aerodrome or a flight information region). One
    /// instance exists per identifier, so instances compare by reference.
    /// </summary>
    public sealed partial class IcaoEntity
    {
        static readonly Dictionary<string, IcaoEntity> entities = new Dictionary<string, IcaoEntity>(StringComparer.Ordinal);

        readonly string identifier;

        IcaoEntity(string identifier)
        {
            this.identifier = identifier;
        }

        public string Identifier { get { return identifier; } }

        /// <summary>True for four letters A-Z (either case).</summary>
        public static bool IsValidIdentifier(string identifier)
        {
            if (identifier == null || identifier.Length != 4) return false;
            foreach (char c in identifier)
            {
                char u = char.ToUpperInvariant(c);
                if (u < 'A' || u > 'Z') return false;
            }
            return true;
        }

        /// <summary>The one instance for an identifier (upper-cased), made on first request.</summary>
        public static IcaoEntity GetIcaoEntity(string identifier)
        {
            if (!IsValidIdentifier(identifier)) throw new ArgumentException("Not an ICAO location indicator: " + identifier, "identifier");
            string key = identifier.ToUpperInvariant();
            lock (entities)
            {
                IcaoEntity entity;
                if (!entities.TryGetValue(key, out entity))
                {
                    entity = new IcaoEntity(key);
                    entities.Add(key, entity);
                }
                return entity;
            }
        }

        /// <summary>The identifier packed in 3 bytes: the four letters as a base-26 number, high byte first.</summary>
        public byte[] ToBytes()
        {
            int code = 0;
            foreach (char c in identifier) code = code * 26 + (c - 'A');
            return new byte[] { (byte)(code >> 16), (byte)(code >> 8), (byte)code };
        }

        /// <summary>Reads an identifier written by ToBytes from 3 bytes at offset.</summary>
        public static IcaoEntity FromBytes(byte[] buffer, int offset)
        {
            int code = (buffer[offset] << 16) | (buffer[offset + 1] << 8) | buffer[offset + 2];
            if (code >= 26 * 26 * 26 * 26) throw new FormatException("Bad ICAO code bytes");
            char[] letters = new char[4];
            for (int i = 3; i >= 0; i--)
            {
                letters[i] = (char)('A' + code % 26);
                code /= 26;
            }
            return GetIcaoEntity(new string(letters));
        }

        public override string ToString()
        {
            return identifier;
        }
    }

    /// <summary>A country as the plate search knows it, by its ICAO nationality letters.</summary>
    public partial class IcaoCountry
    {
        readonly string code;

        public IcaoCountry(string code)
        {
            this.code = code ?? string.Empty;
        }

        public string Code { get { return code; } }

        public override string ToString()
        {
            return code;
        }
    }
}
