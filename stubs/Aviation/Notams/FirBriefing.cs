// Stand-in for the FIR briefing package of the outside Garvelix.Aviation library, written from its
// callers in src/ (NotamDownloadManager, NotamBriefing, ApproachInfoWindow): the NOTAMs of one FIR
// as briefed at one time, read from and written to the binary layout in the README ("NOTAM data
// format").
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>The NOTAMs of one flight information region, valid at ValidAt (UTC).</summary>
    public class FirBriefing
    {
        /// <summary>
        /// Holds the NOTAMs of one FIR with the UTC time they were briefed for; Deserialize and
        /// Serialize use one field order: the ticks of that time and a NOTAM count, then for each
        /// NOTAM its three strings, its three enum values as Int32, its limits, latitude before
        /// longitude, its radius, the count and identifiers of Item A, its validity ticks, the
        /// estimated-end flag and three closing texts.
        /// </summary>
        readonly IcaoEntity fir;
        readonly DateTime validAt;
        readonly List<Notam> notams;

        public FirBriefing(IcaoEntity fir, DateTime validAt, List<Notam> notams)
        {
            this.fir = fir;
            this.validAt = validAt;
            this.notams = notams;
        }

        public IcaoEntity Fir { get { return fir; } }
        public DateTime ValidAt { get { return validAt; } }
        public List<Notam> Notams { get { return notams; } }

        /// <summary>Reads a briefing body (README, "NOTAM data format"); its NOTAMs belong to fir.</summary>
        public static FirBriefing Deserialize(IcaoEntity fir, BinaryReader reader)
        {
            DateTime validAt = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            int count = reader.ReadInt32();
            if (count < 0) throw new InvalidDataException("Negative NOTAM count");
            List<Notam> notams = new List<Notam>();
            for (int i = 0; i < count; i++)
                notams.Add(ReadNotam(fir, reader));
            return new FirBriefing(fir, validAt, notams);
        }

        static Notam ReadNotam(IcaoEntity fir, BinaryReader reader)
        {
            string number = reader.ReadString();
            string code1 = reader.ReadString();
            string code2 = reader.ReadString();
            NotamTraffic2 traffic = (NotamTraffic2)reader.ReadInt32();
            NotamPurpose purpose = (NotamPurpose)reader.ReadInt32();
            NotamScope2 scope = (NotamScope2)reader.ReadInt32();
            int lower = reader.ReadInt32();
            int upper = reader.ReadInt32();
            double latitude = reader.ReadDouble();
            double longitude = reader.ReadDouble();
            int radius = reader.ReadInt32();
            int itemACount = reader.ReadInt32();
            if (itemACount < 0) throw new InvalidDataException("Negative Item A count");
            List<IcaoEntity> itemA = new List<IcaoEntity>(itemACount);
            for (int i = 0; i < itemACount; i++)
                itemA.Add(IcaoEntity.GetIcaoEntity(reader.ReadString()));
            DateTime validFrom = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            DateTime validTo = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            bool estimatedEnd = reader.ReadBoolean();
            string schedule = reader.ReadString();
            string itemE = reader.ReadString();
            string limits = reader.ReadString();
            return new Notam(fir, code1, code2, traffic, purpose, scope, lower, upper, new EarthPosition(longitude, latitude), radius,
                itemA, validFrom, validTo, estimatedEnd, number, schedule, itemE, limits);
        }

        /// <summary>Writes the briefing body that Deserialize reads.</summary>
        internal void Serialize(BinaryWriter writer)
        {
            writer.Write(validAt.Ticks);
            writer.Write(notams.Count);
            foreach (Notam n in notams)
            {
                writer.Write(n.Identifier);
                writer.Write(n.Code1);
                writer.Write(n.Code2);
                writer.Write((int)n.Traffic2);
                writer.Write((int)n.Purpose);
                writer.Write((int)n.Scope2);
                writer.Write(n.LowerLimit);
                writer.Write(n.UpperLimit);
                writer.Write(n.Position.LatitudeInDegrees);
                writer.Write(n.Position.LongitudeInDegrees);
                writer.Write(n.Radius);
                writer.Write(n.ItemA.Count);
                foreach (IcaoEntity location in n.ItemA)
                    writer.Write(location.Identifier);
                writer.Write(n.ValidFrom.Ticks);
                writer.Write(n.ValidTo.Ticks);
                writer.Write(n.EstimatedEnd);
                writer.Write(n.Schedule);
                writer.Write(n.ItemE);
                writer.Write(n.LimitsText);
            }
        }
    }
}
