using System;
using System.IO;
using System.Linq;
using System.Text;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class WeatherTests
    {
        const string MetarCavok = "METAR EGLL 130950Z 24015G28KT 210V280 CAVOK 12/08 Q1013 TEMPO 4000 -SHRA";
        const string MetarFog = "METAR EGCC 130950Z 27008KT 0600 R23R/0550V0800U FG VV002 03/03 Q1020 NOSIG";
        const string TafText = "TAF EGLL 130500Z 1306/1412 24010KT 9999 SCT030\r\n BECMG 1312/1314 27018G30KT\r\n" +
            " PROB30 TEMPO 1320/1324 2000 +TSRA BKN012CB\r\n FM140300 30008KT CAVOK";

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

        [Fact]
        public void SyncPackageDecodesReportsAndSkipsUnreadableOne()
        {
            byte[] bytes = Package(
                new[] { "2026/12/13 09:50\r\n" + MetarCavok, "2026/12/13 09:50\r\nnot a report", "2026/12/13 09:50\r\n" + MetarFog },
                new[] { "2026/12/13 05:00\r\n" + TafText });

            TafMetarPackage package = TafMetarPackage.Deserialize(new MemoryStream(bytes));

            Assert.Equal(2, package.Metar.Count);
            Metar cavok = package.Metar[0];
            Assert.Equal("EGLL", cavok.Entity.Identifier);
            Assert.Equal(new DateTime(2026, 12, 13, 9, 50, 0, DateTimeKind.Utc), cavok.Observed);
            Assert.Equal(240, cavok.Wind.Direction);
            Assert.Equal(15, cavok.Wind.Speed);
            Assert.Equal(28, cavok.Wind.GustSpeed);
            Assert.Equal(CloudCoverageDescription.CAVOK, cavok.CloudCoverage);
            Assert.Equal(10000f, cavok.PrevailingVisibility.Value);
            Assert.Equal(1013f, cavok.Qnh);
            // The TEMPO trend's shower is not observed weather.
            Assert.Empty(cavok.Weather);

            Metar fog = package.Metar[1];
            RunwayVisualRange rvr = fog.RunwayVisualRanges.Single();
            Assert.Equal("23R", rvr.RunwayIdentifier);
            Assert.Equal(550, rvr.ValueInMetres);
            Assert.Equal(800, rvr.UpperValueInMetres);
            Assert.Equal(RunwayVisualRangeTendency.Increasing, rvr.Tendency);
            Assert.Equal(WeatherType.Fog, fog.Weather.Single().Type);
            Assert.Equal(2, fog.VerticalVisibility.VisibilityHundredsOfFeet);

            Taf taf = package.Taf.Single();
            Assert.Equal(new DateTime(2026, 12, 13, 6, 0, 0), taf.FromDate);
            Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0), taf.ToDate);
            Assert.Equal(new[] { TafPartType.Becoming, TafPartType.Temporary, TafPartType.From }, taf.Parts.Select(p => p.Type).ToArray());
            Assert.Equal(30, taf.Parts[1].Probability);
            Assert.Equal(new DateTime(2026, 12, 14, 0, 0, 0), taf.Parts[1].ToDate);
            Assert.Equal(DateTime.MaxValue, taf.Parts[2].ToDate);
            Assert.Equal(CloudType.Cumulonimbus, taf.Parts[1].CloudLayers.Single().Type);

            // Written back, the package reads the same reports again.
            TafMetarPackage again = TafMetarPackage.Deserialize(new MemoryStream(package.SerializeToBytes()));
            Assert.Equal(new[] { MetarCavok, MetarFog }, again.Metar.Select(m => m.ToString()));
            Assert.Equal(cavok.Observed, again.Metar[0].Observed);
            Assert.Equal(TafText, again.Taf.Single().ToString());
            Assert.Equal(taf.ServerDate, again.Taf.Single().ServerDate);
        }

        [Fact]
        public void SyncPackageShorterThanItsLengthIsRejected()
        {
            byte[] bytes = Package(new[] { "2026/12/13 09:50\r\n" + MetarCavok }, new string[0]);
            Array.Resize(ref bytes, bytes.Length - 5);

            Assert.Throws<FormatException>(() => TafMetarPackage.Deserialize(new MemoryStream(bytes)));
        }

        // One wind everywhere on a 1-degree grid over 0..1 E, 50..51 N.
        static WindGrid UniformGrid(int direction, int speed)
        {
            byte[] data = new byte[4 * 4];
            for (int i = 0; i < 4; i++)
            {
                data[i * 4] = (byte)direction;
                data[i * 4 + 1] = (byte)(direction >> 8);
                data[i * 4 + 2] = (byte)speed;
            }
            return new WindGrid(0, 50, 1, 1, 1, 1, data);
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
    }
}
