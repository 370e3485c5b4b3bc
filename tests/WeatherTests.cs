using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class WeatherTests
    {
        // Reports are dated from the present, since the cache drops stale ones.
        static readonly DateTime Observed = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day,
            DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, 0, DateTimeKind.Utc).AddMinutes(-20);
        static readonly DateTime TafStart = Observed.Date.AddHours(Observed.Hour);

        static string DateLine(DateTime time) { return time.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\n"; }
        static string Group(DateTime time, string format) { return time.ToString(format, CultureInfo.InvariantCulture); }

        static readonly string MetarCavok = "METAR EGLL " + Group(Observed, "ddHHmm") + "Z 24015G28KT 210V280 CAVOK 12/08 Q1013 TEMPO 4000 -SHRA";
        static readonly string MetarFog = "METAR EGCC " + Group(Observed, "ddHHmm") + "Z 27008KT 0600 R23R/0550V0800U FG VV002 03/03 Q1020 NOSIG";
        static readonly string TafText = "TAF EGLL " + Group(Observed, "ddHHmm") + "Z " + Group(TafStart, "ddHH") + "/" + Group(TafStart.AddHours(24), "ddHH") +
            " 24010KT 9999 SCT030\r\n BECMG " + Group(TafStart.AddHours(2), "ddHH") + "/" + Group(TafStart.AddHours(4), "ddHH") + " 27018G30KT\r\n" +
            " PROB30 TEMPO " + Group(TafStart.AddHours(8), "ddHH") + "/" + Group(TafStart.AddHours(12), "ddHH") + " 2000 +TSRA BKN012CB\r\n" +
            " FM" + Group(TafStart.AddHours(18), "ddHHmm") + " 30008KT CAVOK";

        // The sync package layout TafMetarPackage.Deserialize reads: signature, length, the null
        // lists, then date-lined METAR and TAF strings.
        static byte[] Package(string[] metars, string[] tafs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                writer.Write(226435133);
                writer.Write(0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((ushort)metars.Length);
                foreach (string m in metars) writer.Write(m);
                writer.Write((ushort)tafs.Length);
                foreach (string t in tafs) writer.Write(t);
                stream.Seek(4, SeekOrigin.Begin);
                writer.Write((int)stream.Length - 8);
                return stream.ToArray();
            }
        }

        static TafMetarContainer LoadSyncPackage()
        {
            byte[] bytes = Package(
                new[] { DateLine(Observed) + MetarCavok, DateLine(Observed) + "not a report", DateLine(Observed) + MetarFog },
                new[] { DateLine(Observed) + TafText });
            TafMetarContainer container = new TafMetarContainer();
            container.Merge(TafMetarPackage.Deserialize(new MemoryStream(bytes)), new MessageLog());
            return container;
        }

        [Fact]
        public void SyncPackageLoadsDecodedReportsIntoCache()
        {
            TafMetarContainer container = LoadSyncPackage();

            Assert.Equal(2, container.AllCachedMetars.Count());
            Metar cavok = container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGLL"));
            Assert.Equal(Observed, cavok.Observed);
            Assert.Equal(240, cavok.Wind.Direction);
            Assert.Equal(15, cavok.Wind.Speed);
            Assert.Equal(28, cavok.Wind.GustSpeed);
            Assert.Equal(CloudCoverageDescription.CAVOK, cavok.CloudCoverage);
            Assert.Equal(10000f, cavok.PrevailingVisibility.Value);
            Assert.Equal(1013f, cavok.Qnh);
            // The TEMPO trend's shower is not observed weather.
            Assert.Empty(cavok.Weather);

            Metar fog = container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGCC"));
            RunwayVisualRange rvr = fog.RunwayVisualRanges.Single();
            Assert.Equal("23R", rvr.RunwayIdentifier);
            Assert.Equal(550, rvr.ValueInMetres);
            Assert.Equal(800, rvr.UpperValueInMetres);
            Assert.Equal(RunwayVisualRangeTendency.Increasing, rvr.Tendency);
            Assert.Equal(WeatherType.Fog, fog.Weather.Single().Type);
            Assert.Equal(2, fog.VerticalVisibility.VisibilityHundredsOfFeet);

            Taf taf = container.GetCachedTaf(IcaoEntity.GetIcaoEntity("EGLL"));
            Assert.Equal(TafStart, taf.FromDate);
            Assert.Equal(TafStart.AddHours(24), taf.ToDate);
            Assert.Equal(new[] { TafPartType.Becoming, TafPartType.Temporary, TafPartType.From }, taf.Parts.Select(p => p.Type).ToArray());
            Assert.Equal(30, taf.Parts[1].Probability);
            Assert.Equal(TafStart.AddHours(12), taf.Parts[1].ToDate);
            Assert.Equal(CloudType.Cumulonimbus, taf.Parts[1].CloudLayers.Single().Type);
            Assert.Equal(DateTime.MaxValue, taf.Parts[2].ToDate);

            // The cache written back as a package reads the same reports again.
            TafMetarPackage saved = TafMetarPackage.Deserialize(new MemoryStream(container.SerializeToPackage().SerializeToBytes()));
            Assert.Equal(new[] { MetarFog, MetarCavok }, saved.Metar.Select(m => m.ToString()).OrderBy(s => s).ToArray());
            Assert.Equal(Observed, saved.Metar.Single(m => m.Entity.Identifier == "EGLL").Observed);
            Assert.Equal(TafText, saved.Taf.Single().ToString());
        }

        [Fact]
        public void BriefingListsDecodedLinesOfMetarAndTafParts()
        {
            TafMetarContainer container = LoadSyncPackage();
            IcaoEntity egll = IcaoEntity.GetIcaoEntity("EGLL");
            WaypointManager waypoints = new WaypointManager();
            List<SimpleListItem> items = new List<SimpleListItem>();

            WeatherBriefing.AddDecodedMetarItems(items, container.GetCachedMetar(egll), waypoints);
            WeatherBriefing.AddDecodedTafItems(items, container.GetCachedTaf(egll), waypoints);

            Assert.Equal(new[] {
                "MetarTafTitleItem", "AirItem", "VisibilityItem", "CloudItem",
                "MetarTafTitleItem", "AirItem", "VisibilityItem", "CloudItem",
                "HeaderItem", "AirItem",
                "HeaderItem", "VisibilityItem", "CloudItem", "WeatherItem",
                "HeaderItem", "AirItem", "VisibilityItem", "CloudItem" }, items.Select(i => i.GetType().Name).ToArray());
            FieldInfo text = typeof(WeatherBriefing.HeaderItem).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance);
            string[] headers = items.OfType<WeatherBriefing.HeaderItem>().Select(h => (string)text.GetValue(h)).ToArray();
            Assert.StartsWith("Becoming ", headers[0]);
            Assert.Contains(" - ", headers[0]);
            Assert.StartsWith("Occasional ", headers[1]);
            Assert.EndsWith(" (30% chance)", headers[1]);
            // An FM part lasts until replaced, so its heading has no end.
            Assert.DoesNotContain(" - ", headers[2]);
        }

        [Fact]
        public void RemoveStaleDropsOldReportsButKeepsNoReportMarkers()
        {
            TafMetarContainer container = LoadSyncPackage();
            TafMetarPackage none = new TafMetarPackage();
            none.NullMetar.Add(IcaoEntity.GetIcaoEntity("EGKK"));
            container.Merge(none, new MessageLog());
            // A report that went stale while cached, as the refresh timer would find it.
            DateTime old = Observed.AddHours(-13);
            Metar stale = Metar.Parse(DateLine(old) + "METAR EGPH " + Group(old, "ddHHmm") + "Z 18005KT 9999 FEW020 08/04 Q1002");
            var cache = (Dictionary<IcaoEntity, Metar>)typeof(TafMetarContainer).GetField("metarCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(container);
            cache[stale.Entity] = stale;
            int changes = 0;
            container.MetarCacheChanged += delegate { changes++; };

            typeof(TafMetarContainer).GetMethod("RemoveStale", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(container, null);

            Assert.Equal(1, changes);
            Assert.Equal(new[] { "EGCC", "EGLL" }, container.AllCachedMetars.Select(m => m.Entity.Identifier).OrderBy(s => s).ToArray());
            Assert.Equal("EGKK", container.SerializeToPackage().NullMetar.Single().Identifier);
            Assert.NotNull(container.GetCachedTaf(IcaoEntity.GetIcaoEntity("EGLL")));
        }

        [Fact]
        public void DecodedMetarsRateVfrConditions()
        {
            TafMetarContainer container = LoadSyncPackage();
            WeatherWarningOptions options = new WeatherWarningOptions();

            Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditions(container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGLL")), options));
            Assert.Equal(VfrConditionsType.Bad, WeatherWarningOptions.GetVfrConditions(container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGCC")), options));
            Metar closed = Metar.Parse(DateLine(Observed) + "METAR EGPH " + Group(Observed, "ddHHmm") + "Z 18005KT CAVOK 01/M03 Q1002 R/SNOCLO");
            Assert.Equal(VfrConditionsType.Bad, WeatherWarningOptions.GetVfrConditions(closed, options));
        }

        [Fact]
        public void SyncPackageShorterThanItsLengthIsRejected()
        {
            byte[] bytes = Package(new[] { DateLine(Observed) + MetarCavok }, new string[0]);
            Array.Resize(ref bytes, bytes.Length - 5);

            Assert.Throws<FormatException>(() => TafMetarPackage.Deserialize(new MemoryStream(bytes)));
        }

        // Grid bytes with one wind at all four corners of a 1-degree cell.
        static byte[] Grid(int direction, int speed)
        {
            byte[] data = new byte[4 * 4];
            for (int i = 0; i < 4; i++)
            {
                data[i * 4] = (byte)direction;
                data[i * 4 + 1] = (byte)(direction >> 8);
                data[i * 4 + 2] = (byte)speed;
            }
            return data;
        }

        static WindGrid UniformGrid(int direction, int speed)
        {
            return new WindGrid(0, 50, 1, 1, 1, 1, Grid(direction, speed));
        }

        [Fact]
        public void WindAloftBlendsBetweenLevelsAndFallsBackToNearerGrid()
        {
            EarthPosition position = new EarthPosition(0.5, 50.5);
            AtmosphericModel model = new AtmosphericModel(new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc), TimeSpan.FromHours(3));
            model.WindAltitude3000 = UniformGrid(270, 20);
            model.WindAltitude6000 = UniformGrid(270, 40);

            Velocity between = model.GetWind(position, new VerticalPosition(4500));
            Assert.Equal(270, between.Direction, 6);
            Assert.Equal(30, between.Speed, 6);

            // Without the 9000' grid, the lower half of the gap uses 6000' and the upper half has none.
            Assert.Equal(40, model.GetWind(position, new VerticalPosition(7000)).Speed, 6);
            Assert.True(model.GetWind(position, new VerticalPosition(8000)) == Velocity.Invalid);
        }

        // A wind forecast as AtmosphericModelManager.LoadForecastData reads it: identifier, region,
        // then epochs of 3000' wind grids over 0..1 E, 50..51 N.
        static byte[] Forecast(params object[] epochs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                writer.Write(7689292743L);
                writer.Write(0.0); writer.Write(51.0); writer.Write(1.0); writer.Write(50.0);
                for (int i = 0; i < epochs.Length; i += 2)
                {
                    writer.Write("StartEpoch");
                    writer.Write(((DateTime)epochs[i]).ToFileTimeUtc());
                    writer.Write(3);
                    writer.Write("WindData");
                    writer.Write("A");
                    writer.Write("3000");
                    writer.Write(1.0); writer.Write(1.0);
                    byte[] grid = (byte[])epochs[i + 1];
                    writer.Write((long)grid.Length);
                    writer.Write(grid);
                    writer.Write("EndEpoch");
                }
                writer.Write("EndData");
                return stream.ToArray();
            }
        }

        [Fact]
        public void ForecastWindBlendsBetweenEpochs()
        {
            DateTime epoch = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
            AtmosphericModelManager manager = new AtmosphericModelManager(new WeatherTimeService());
            manager.LoadForecastData(Forecast(epoch, Grid(270, 20), epoch.AddHours(3), Grid(360, 20)), new MessageLog());

            EarthPosition position = new EarthPosition(0.5, 50.5);
            Velocity wind = manager.GetWind(epoch.AddMinutes(90), position, VerticalPosition.Altitude(3000));
            // Half way from 270/20 to 360/20, blended as vectors.
            Assert.Equal(315, wind.Direction, 6);
            Assert.Equal(20 * Math.Sqrt(0.5), wind.Speed, 6);
            Assert.Equal(20, manager.GetWind(epoch, position, VerticalPosition.Altitude(3000)).Speed, 6);
            // Before the first epoch its wind stands for the whole three hours, and no further.
            Assert.Equal(270, manager.GetWind(epoch.AddMinutes(-90), position, VerticalPosition.Altitude(3000)).Direction, 6);
            Assert.True(manager.GetWind(epoch.AddMinutes(-190), position, VerticalPosition.Altitude(3000)) == Velocity.Invalid);
        }

        [Fact]
        public void CorruptForecastIsDroppedAndReported()
        {
            DateTime epoch = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
            AtmosphericModelManager manager = new AtmosphericModelManager(new WeatherTimeService());
            MessageLog log = new MessageLog();
            manager.LoadForecastData(Forecast(epoch, Grid(270, 20)), log);
            Assert.True(manager.IsEpochLoaded(epoch));

            // A grid one byte short of its cells.
            manager.LoadForecastData(Forecast(epoch, new byte[15]), log);

            Assert.False(manager.IsEpochLoaded(epoch));
            Assert.Equal(MessageSeverity.Warning, log.GetMessagesSynchronized().Single().Severity);
        }
    }
}
