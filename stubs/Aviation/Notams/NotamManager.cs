// Stand-in for the NOTAM manager of the outside Garvelix.Aviation library, written from its callers
// in src/ (briefings, sync, map rendering, planning): holds one briefing package per FIR, keeps the
// NOTAMs that pass the date window of its mapping options, and reads and writes its packages in
// the layout of the README ("NOTAM data format").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

namespace Garvelix
{
    public class NotamManager
    {
        /// <summary>The one sync layout version this manager writes and reads.</summary>
        const int SerializationVersion = 1;

        readonly object sync = new object();
        readonly AirspaceManager airspace;
        readonly NotamMappingOptions mappingOptions = new NotamMappingOptions();
        readonly List<FirBriefing> packages = new List<FirBriefing>();
        readonly Dictionary<Notam, NotamRepresentation> representations = new Dictionary<Notam, NotamRepresentation>();
        List<Notam> filteredNotams = new List<Notam>();

        /// <summary>Raised after the packages or the date window change what passes.</summary>
        public event EventHandler NotamsChanged;

        /// <summary>
        /// airspace is where whole-FIR NOTAMs find their FIR and named airspace is looked up (may
        /// be null); when it changes, representations are worked out afresh.
        /// </summary>
        public NotamManager(AirspaceManager airspace)
        {
            this.airspace = airspace;
            this.mappingOptions.OptionsChanged += delegate { Refilter(); };
            if (airspace != null)
                airspace.EntitiesChanged += delegate { lock (sync) representations.Clear(); };
        }

        public NotamMappingOptions MappingOptions { get { return mappingOptions; } }

        /// <summary>The NOTAMs of all packages that are valid within the date window.</summary>
        public IList<Notam> FilteredNotams
        {
            get { lock (sync) return filteredNotams; }
        }

        /// <summary>The filtered NOTAMs that have a position to be drawn at and pass the size filter.</summary>
        public IEnumerable<AirspaceEntity> MappedEntities
        {
            get
            {
                List<AirspaceEntity> mapped = new List<AirspaceEntity>();
                foreach (Notam n in FilteredNotams)
                {
                    if (Garvelix.Mapping.EarthPosition.IsValid(n.Position) && NotamPassesSizeMappingFilters(n))
                        mapped.Add(n);
                }
                return mapped;
            }
        }

        /// <summary>True when the NOTAM's radius is within the mapping options' maximum, or covers the whole FIR (999).</summary>
        public bool NotamPassesSizeMappingFilters(Notam notam)
        {
            return notam.Radius <= mappingOptions.MaximumRadius || notam.Radius >= 999;
        }

        /// <summary>A copy of the packages, so callers may remove while they enumerate it.</summary>
        public FirBriefing[] GetPackages()
        {
            lock (sync) return packages.ToArray();
        }

        /// <summary>The package of the FIR, or null.</summary>
        public FirBriefing GetPackageForFir(IcaoEntity fir)
        {
            lock (sync)
            {
                foreach (FirBriefing p in packages)
                    if (p.Fir == fir) return p;
            }
            return null;
        }

        /// <summary>The number of NOTAMs in all packages, filtered or not.</summary>
        public int GetTotalNotamCount()
        {
            int count = 0;
            lock (sync)
            {
                foreach (FirBriefing p in packages) count += p.Notams.Count;
            }
            return count;
        }

        /// <summary>Adds the package, replacing any earlier one of the same FIR.</summary>
        public void Add(FirBriefing briefing)
        {
            lock (sync)
            {
                packages.RemoveAll(p => p.Fir == briefing.Fir);
                packages.Add(briefing);
            }
            Refilter();
        }

        public void Remove(FirBriefing briefing)
        {
            bool removed;
            lock (sync) removed = packages.Remove(briefing);
            if (removed) Refilter();
        }

        /// <summary>Replaces every package with the ones read by Deserialize.</summary>
        public void LoadSerializedState(FirBriefing[] state)
        {
            lock (sync)
            {
                packages.Clear();
                foreach (FirBriefing p in state)
                {
                    packages.RemoveAll(q => q.Fir == p.Fir);
                    packages.Add(p);
                }
            }
            Refilter();
        }

        /// <summary>How the NOTAM is shown, worked out once (NotamRepresentation.Create) and kept.</summary>
        public NotamRepresentation GetOrCreateRepresentation(Notam notam)
        {
            lock (sync)
            {
                NotamRepresentation r;
                if (!representations.TryGetValue(notam, out r))
                {
                    r = NotamRepresentation.Create(notam, airspace);
                    representations[notam] = r;
                }
                return r;
            }
        }

        void Refilter()
        {
            List<Notam> passed = new List<Notam>();
            lock (sync)
            {
                Dictionary<Notam, bool> present = new Dictionary<Notam, bool>();
                foreach (FirBriefing p in packages)
                {
                    foreach (Notam n in p.Notams)
                    {
                        present[n] = true;
                        if (n.IsValidBetween(mappingOptions.MinDate, mappingOptions.MaxDate) && !passed.Contains(n))
                            passed.Add(n);
                    }
                }
                foreach (Notam n in new List<Notam>(representations.Keys))
                    if (!present.ContainsKey(n)) representations.Remove(n);
                filteredNotams = passed;
            }
            EventHandler handler = NotamsChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>Writes every package (README, "NOTAM data format"); only version 1 exists.</summary>
        public void Serialize(Stream stream, int version)
        {
            if (version != SerializationVersion) throw new NotSupportedException("NOTAM data version " + version);
            FirBriefing[] current = GetPackages();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(version);
                writer.Write(current.Length);
                foreach (FirBriefing p in current)
                {
                    writer.Write(p.Fir.Identifier);
                    p.Serialize(writer);
                }
            }
        }

        /// <summary>
        /// Reads packages written by Serialize, leaving out NOTAMs that ended before cutoff. Data
        /// of another version, or that can't be read, is reported to log and gives no packages.
        /// </summary>
        public FirBriefing[] Deserialize(Stream stream, MessageLog log, DateTime cutoff)
        {
            List<FirBriefing> result = new List<FirBriefing>();
            try
            {
                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    int version = reader.ReadInt32();
                    if (version != SerializationVersion)
                    {
                        log.ShowMessage(new Message("The NOTAM data is of an unknown version (" + version + ") and was not loaded.", MessageSeverity.Error));
                        return new FirBriefing[0];
                    }
                    int count = reader.ReadInt32();
                    if (count < 0) throw new InvalidDataException("Negative package count");
                    for (int i = 0; i < count; i++)
                    {
                        IcaoEntity fir = IcaoEntity.GetIcaoEntity(reader.ReadString());
                        FirBriefing read = FirBriefing.Deserialize(fir, reader);
                        List<Notam> kept = read.Notams.FindAll(n => n.ValidTo >= cutoff);
                        result.Add(new FirBriefing(fir, read.ValidAt, kept));
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ArgumentException || e is InvalidDataException)) throw;
                log.ShowMessage(new Message("The NOTAM data could not be read and was not loaded.", MessageSeverity.Error));
                return new FirBriefing[0];
            }
            return result.ToArray();
        }
    }
}
