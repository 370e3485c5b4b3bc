/*
 * These tests drive the weather path end to end. They build METAR and TAF text dated from the
 * current UTC time, wrap it in a TafMetar package inside a sync-file section, and feed it through
 * SyncUtilities.ReadSyncData into a running program's TafMetarContainer. They then check the
 * decoded briefing list, the VFR ratings and the expiry sweep. The wind tests build WindGrid bytes
 * and forecast streams to check blending between altitude levels and forecast epochs, and check
 * that short or corrupt input is rejected. Tests that need the program start a ProgramStart, poll
 * with Until for work done on its queue, and reach private members through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class WeatherTests
    {
        // Reports are dated from the present, since the cache drops stale ones.
        internal static readonly DateTime Observed = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day,
            DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, 0, DateTimeKind.Utc).AddMinutes(-20);
        /// <summary>
        /// Observed cut down to its whole hour, so the TAF validity and change groups fall on the
        /// hour; for example, Observed at 14:37 gives a TafStart of 14:00 on the same day.
        /// </summary>
        static readonly DateTime TafStart = Observed.Date.AddHours(Observed.Hour);

        /// <summary>
        /// Prefixes each report, both in the package strings and before Metar.Parse. The invariant
        /// culture keeps the '/' date separator and the digits fixed whatever the machine's locale
        /// is.
        /// </summary>
        internal static string DateLine(DateTime time) { return time.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\r\n"; }
        /// <summary>
        /// Formats the time groups inside report text; for example, "ddHHmm" on the 14th at 09:05
        /// gives "140905".
        /// </summary>
        internal static string Group(DateTime time, string format) { return time.ToString(format, CultureInfo.InvariantCulture); }

        /// <summary>
        /// EGLL report: wind 240 at 15 gusting 28, varying 210 to 280, CAVOK, QNH 1013, plus a
        /// TEMPO trend that carries a shower, which must not appear as observed weather.
        /// </summary>
        static readonly string MetarCavok = "METAR EGLL " + Group(Observed, "ddHHmm") + "Z 24015G28KT 210V280 CAVOK 12/08 Q1013 TEMPO 4000 -SHRA";
        /// <summary>
        /// EGCC report: 600 m visibility, runway 23R range 550 to 800 m with a rising tendency, fog
        /// and a vertical visibility group; the VFR test expects it to rate Bad.
        /// </summary>
        static readonly string MetarFog = "METAR EGCC " + Group(Observed, "ddHHmm") + "Z 27008KT 0600 R23R/0550V0800U FG VV002 03/03 Q1020 NOSIG";
        /// <summary>
        /// 24-hour TAF from TafStart whose change groups are expected to parse, in order, as
        /// Becoming, Temporary (the PROB30 TEMPO) and From; the lines are joined by CRLF.
        /// </summary>
        static readonly string TafText = "TAF EGLL " + Group(Observed, "ddHHmm") + "Z " + Group(TafStart, "ddHH") + "/" + Group(TafStart.AddHours(24), "ddHH") +
            " 24010KT 9999 SCT030\r\n BECMG " + Group(TafStart.AddHours(2), "ddHH") + "/" + Group(TafStart.AddHours(4), "ddHH") + " 27018G30KT\r\n" +
            " PROB30 TEMPO " + Group(TafStart.AddHours(8), "ddHH") + "/" + Group(TafStart.AddHours(12), "ddHH") + " 2000 +TSRA BKN012CB\r\n" +
            " FM" + Group(TafStart.AddHours(18), "ddHHmm") + " 30008KT CAVOK";

        // The sync package layout TafMetarPackage.Deserialize reads: signature, length, the null
        // lists, then date-lined METAR and TAF strings.
        internal static byte[] Package(string[] metars, string[] tafs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                // Signature int that opens the package.
                writer.Write(226435133);
                // Placeholder for the length, which is overwritten once the full size is known.
                writer.Write(0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                // Each list is a ushort count followed by BinaryWriter's length-prefixed UTF-8
                // strings, so a count above 65535 would wrap.
                writer.Write((ushort)metars.Length);
                foreach (string m in metars) writer.Write(m);
                writer.Write((ushort)tafs.Length);
                foreach (string t in tafs) writer.Write(t);
                // Moves back to just past the signature and writes the size of everything after
                // the 8 header bytes; for a 100-byte stream this writes 92.
                stream.Seek(4, SeekOrigin.Begin);
                writer.Write((int)stream.Length - 8);
                return stream.ToArray();
            }
        }

        // syncdata.skds as SyncUtilities.ReadSyncData reads it: magic, then sections of type,
        // length and payload.
        internal static byte[] SyncData(int sectionType, byte[] payload)
        {
            // Writes a single section: magic int, section type, payload length as an int, then the
            // payload bytes.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0x7E19247A);
            writer.Write(sectionType);
            writer.Write(payload.Length);
            writer.Write(payload);
            return stream.ToArray();
        }

        // The program's path: the TafMetar2 section (7) of the sync file, merged into the program's
        // cache on the main window's queue.
        static TafMetarContainer LoadSyncPackage(ProgramStart program)
        {
            // The middle entry checks that one unreadable METAR is skipped while the reports on
            // either side of it still load.
            byte[] bytes = Package(
                new[] { DateLine(Observed) + MetarCavok, DateLine(Observed) + "not a report", DateLine(Observed) + MetarFog },
                new[] { DateLine(Observed) + TafText });
            TafMetarContainer container = program.Environment.TafMetarContainer;
            // The TafMetar container is the only target passed. Because the merge runs on the
            // window's queue, the result is not there when the call returns.
            SyncUtilities.ReadSyncData(new MemoryStream(SyncData(7, bytes)), program.Environment.MessageLog, program.Environment, null, null, container, null, null, null);
            // Polls until a METAR has been cached, with a limit of 5; if none arrives in time, the
            // test fails here.
            Assert.True(program.Until(() => container.AllCachedMetars.Any(), 5));
            return container;
        }

        /// <summary>
        /// Reads a private instance field by name. A renamed field makes GetField return null, so
        /// the failure shows up at run time as a NullReferenceException rather than at compile
        /// time.
        /// </summary>
        static object Field(object item, string name)
        {
            return item.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
        }

        [Fact]
        public void SyncedReportsShowDecodedInBriefingUntilStale()
        {
            using (ProgramStart program = new ProgramStart())
            {
                TafMetarContainer container = LoadSyncPackage(program);
                // The unreadable report is skipped.
                Assert.Equal(new[] { "EGCC", "EGLL" }, container.AllCachedMetars.Select(m => m.Entity.Identifier).OrderBy(s => s).ToArray());
                Taf taf = container.GetCachedTaf(IcaoEntity.GetIcaoEntity("EGLL"));
                // Only the change groups appear in Parts; the base forecast is not among them.
                Assert.Equal(new[] { TafPartType.Becoming, TafPartType.Temporary, TafPartType.From }, taf.Parts.Select(p => p.Type).ToArray());

                // Briefing > TAF and METAR, opened as the start menu does; the decoded tab is read and
                // drawn once loaded.
                List<SimpleListItem> items = null;
                // Same size as the rectangle passed to DrawToBitmap.
                Bitmap drawn = new Bitmap(320, 240);
                using (WeatherBriefing briefing = new WeatherBriefing(container, program.Environment.DataManager.WaypointManager, program.Environment))
                {
                    // Load fires before the dialog is shown. BeginInvoke defers the read until the
                    // message loop runs, and Close then ends ShowDialog so the test can continue.
                    briefing.Load += delegate
                    {
                        briefing.BeginInvoke(new MethodInvoker(delegate
                        {
                            // The decoded tab's private list control.
                            SimpleList decoded = (SimpleList)Field(briefing, "listDecoded");
                            items = decoded.Items.ToList();
                            decoded.DrawToBitmap(drawn, new Rectangle(0, 0, 320, 240));
                            briefing.Close();
                        }));
                    };
                    // Blocks until the deferred delegate closes the dialog; items is only set
                    // inside that delegate.
                    briefing.ShowDialog(program.Form);
                }

                // Title items are matched by type name because the type is not used directly; the
                // expected order is both METARs, then the TAF.
                string[] titles = items.Where(i => i.GetType().Name == "MetarTafTitleItem").Select(i => (string)Field(i, "title")).ToArray();
                Assert.Equal(new[] { "METAR for EGLL", "METAR for EGCC", "TAF for EGLL" }, titles);
                // EGLL's lines: wind 240/15 gusting 28, CAVOK visibility and cloud, QNH 1013.
                WindInformation wind = (WindInformation)Field(items[1], "wind");
                // items[0] is EGLL's title and items[1] its wind and pressure line, followed by
                // the visibility line and the cloud line.
                Assert.Equal(new[] { 240, 15, 28 }, new[] { wind.Direction, wind.Speed, wind.GustSpeed });
                Assert.Equal(1013f, (float)Field(items[1], "qnh"));
                // CAVOK visibility is shown as 10000 m.
                Assert.Equal(10000f, ((VisibilityInformation)Field(items[2], "prevailing")).Value);
                Assert.Equal(CloudCoverageDescription.CAVOK, (CloudCoverageDescription)Field(items[3], "cloudCoverage"));
                // The TEMPO trend's shower is not observed weather; EGCC's fog and runway range are.
                Assert.Equal("MetarTafTitleItem", items[4].GetType().Name);
                // items[6] and items[7] hold EGCC's visibility and weather lines.
                Assert.Equal(600f, ((VisibilityInformation)Field(items[6], "prevailing")).Value);
                RunwayVisualRange rvr = ((ICollection<RunwayVisualRange>)Field(items[6], "rvrs")).Single();
                // Assert.Equal on object arrays compares the boxed values with Equals, so the
                // metre values are cast to double to match 550.0 and 800.0; the trailing U maps to
                // Increasing.
                Assert.Equal(new object[] { "23R", 550.0, 800.0, RunwayVisualRangeTendency.Increasing },
                    new object[] { rvr.RunwayIdentifier, (double)rvr.ValueInMetres, (double)rvr.UpperValueInMetres, rvr.Tendency });
                Assert.Equal(WeatherType.Fog, ((ICollection<WeatherInformation>)Field(items[7], "weatherInformation")).Single().Type);
                // The lines were drawn: the pressure in green, the wind in blue.
                List<Color> colours = new List<Color>();
                // Collects all 320 × 240 = 76800 pixels.
                for (int x = 0; x < drawn.Width; x++)
                    for (int y = 0; y < drawn.Height; y++)
                        colours.Add(drawn.GetPixel(x, y));
                // Compares ARGB values because Color equality also compares the colour's name, so
                // a read-back pixel never equals Color.Green itself.
                Assert.Contains(colours, c => c.ToArgb() == Color.Green.ToArgb());
                Assert.Contains(colours, c => c.ToArgb() == Color.Blue.ToArgb());

                // A report that went stale while cached is dropped by the expiry timer's sweep, which
                // runs on a tick once five minutes have passed since the last one.
                DateTime old = Observed.AddHours(-13);
                // METAR 13 hours older than Observed, so the sweep treats it as stale.
                Metar stale = Metar.Parse(DateLine(old) + "METAR EGPH " + Group(old, "ddHHmm") + "Z 18005KT 9999 FEW020 08/04 Q1002");
                ((Dictionary<IcaoEntity, Metar>)Field(container, "metarCache"))[stale.Entity] = stale;
                // Sets the last refresh six minutes back so the five-minute gate lets the next
                // tick sweep.
                typeof(TafMetarContainer).GetField("lastRefreshTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(container, DateTime.UtcNow.AddMinutes(-6));
                object timer = Field(container, "refreshTimer");
                // Calls the timer's private tick handler directly, with a null sender.
                timer.GetType().GetMethod("OnTimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(timer, new object[] { null, EventArgs.Empty });
                // Only the stale EGPH report is gone; the fresh reports and EGLL's TAF stay.
                Assert.Equal(new[] { "EGCC", "EGLL" }, container.AllCachedMetars.Select(m => m.Entity.Identifier).OrderBy(s => s).ToArray());
                Assert.NotNull(container.GetCachedTaf(IcaoEntity.GetIcaoEntity("EGLL")));
            }
        }

        [Fact]
        public void DecodedMetarsRateVfrConditions()
        {
            using (ProgramStart program = new ProgramStart())
            {
                TafMetarContainer container = LoadSyncPackage(program);
                WeatherWarningOptions options = new WeatherWarningOptions();

                // CAVOK rates Good; EGCC's 600 m fog rates Bad.
                Assert.Equal(VfrConditionsType.Good, WeatherWarningOptions.GetVfrConditions(container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGLL")), options));
                Assert.Equal(VfrConditionsType.Bad, WeatherWarningOptions.GetVfrConditions(container.GetCachedMetar(IcaoEntity.GetIcaoEntity("EGCC")), options));
                // CAVOK, but the runway-state group reports the aerodrome closed by snow, and the
                // test expects Bad.
                Metar closed = Metar.Parse(DateLine(Observed) + "METAR EGPH " + Group(Observed, "ddHHmm") + "Z 18005KT CAVOK 01/M03 Q1002 R/SNOCLO");
                Assert.Equal(VfrConditionsType.Bad, WeatherWarningOptions.GetVfrConditions(closed, options));

                // A few clouds rate good at any height; light rain rates better than moderate rain.
                Func<string, VfrConditionsType> rate = groups => WeatherWarningOptions.GetVfrConditions(
                    Metar.Parse(DateLine(Observed) + "METAR EGPH " + Group(Observed, "ddHHmm") + "Z 18005KT 9999 " + groups + " 08/04 Q1002"), options);
                // Few clouds at 600 ft still rate Good.
                Assert.Equal(VfrConditionsType.Good, rate("FEW006"));
                Assert.Equal(VfrConditionsType.Good, rate("-RA FEW040"));
                Assert.Equal(VfrConditionsType.Marginal, rate("RA FEW040"));
            }
        }

        [Fact]
        public void SyncPackageShorterThanItsLengthIsRejected()
        {
            byte[] bytes = Package(new[] { DateLine(Observed) + MetarCavok }, new string[0]);
            // Cuts 5 bytes, so the stream is shorter than the length the package declares.
            Array.Resize(ref bytes, bytes.Length - 5);

            Assert.Throws<FormatException>(() => TafMetarPackage.Deserialize(new MemoryStream(bytes)));
        }

        // Grid bytes with one wind at all four corners of a 1-degree cell.
        static byte[] Grid(int direction, int speed)
        {
            // Four corners of four bytes each: the direction as a little-endian 16-bit value (270
            // gives 0x0E, 0x01), the speed as one byte, and a zero byte. Speeds above 255 would be
            // truncated.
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
            // Every corner holds the same wind, so the corner order does not matter to these
            // tests.
            return new WindGrid(0, 50, 1, 1, 1, 1, Grid(direction, speed));
        }

        [Fact]
        public void WindAloftBlendsBetweenLevelsAndFallsBackToNearerGrid()
        {
            // Point in the middle of the grid's cell.
            EarthPosition position = new EarthPosition(0.5, 50.5);
            AtmosphericModel model = new AtmosphericModel(new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc), TimeSpan.FromHours(3));
            model.WindAltitude3000 = UniformGrid(270, 20);
            model.WindAltitude6000 = UniformGrid(270, 40);

            // 4500 ft is half way from 3000 to 6000, so the speed is 20 + (40 − 20) × 0.5 = 30 and
            // the direction stays at 270.
            Velocity between = model.GetWind(position, new VerticalPosition(4500));
            Assert.Equal(270, between.Direction, 6);
            Assert.Equal(30, between.Speed, 6);

            // Without the 9000' grid, the lower half of the gap uses 6000' and the upper half has none.
            Assert.Equal(40, model.GetWind(position, new VerticalPosition(7000)).Speed, 6);
            // 8000 ft is past the 7500 ft midpoint of the 6000 to 9000 gap, so no grid covers it
            // and the result is Velocity.Invalid.
            Assert.True(model.GetWind(position, new VerticalPosition(8000)) == Velocity.Invalid);
        }

        // A wind forecast as AtmosphericModelManager.LoadForecastData reads it: identifier, region,
        // then epochs of one wind grid over 0..1 E, 50..51 N, given for 3000' and for FL100.
        static byte[] Forecast(params object[] epochs)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                // Forecast identifier, written as a long.
                writer.Write(7689292743L);
                // The region bounds, in the order the loader reads them.
                writer.Write(0.0); writer.Write(51.0); writer.Write(1.0); writer.Write(50.0);
                // Arguments come in pairs of epoch DateTime and grid bytes; an odd count would
                // index past the end.
                for (int i = 0; i < epochs.Length; i += 2)
                {
                    writer.Write("StartEpoch");
                    // The epoch is stored as a UTC file time.
                    writer.Write(((DateTime)epochs[i]).ToFileTimeUtc());
                    writer.Write(3);
                    byte[] grid = (byte[])epochs[i + 1];
                    // Each epoch writes the same grid twice: once as altitude 3000 and once as
                    // flight level 100.
                    foreach (string[] level in new[] { new[] { "A", "3000" }, new[] { "F", "100" } })
                    {
                        writer.Write("WindData");
                        writer.Write(level[0]);
                        writer.Write(level[1]);
                        writer.Write(1.0); writer.Write(1.0);
                        // The grid's byte count comes before the bytes; the corrupt-forecast test
                        // makes it one short of the cells.
                        writer.Write((long)grid.Length);
                        writer.Write(grid);
                    }
                    writer.Write("EndEpoch");
                }
                writer.Write("EndData");
                return stream.ToArray();
            }
        }

        [Fact]
        public void ForecastWindBlendsBetweenEpochs()
        {
            // The forecast epochs are 12:00 and 15:00.
            DateTime epoch = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
            using (ProgramStart program = new ProgramStart())
            {
                AtmosphericModelManager manager = program.Environment.AtmosphericModelManager;
                // The sync file's AtmosphericModel section (6), as the program reads it.
                byte[] sync = SyncData(6, Forecast(epoch, Grid(270, 20), epoch.AddHours(3), Grid(360, 20)));
                SyncUtilities.ReadSyncData(new MemoryStream(sync), program.Environment.MessageLog, program.Environment, null, null, null, null, null, manager);
                Assert.True(program.Until(() => manager.IsEpochLoaded(epoch), 5));

                EarthPosition position = new EarthPosition(0.5, 50.5);
                // 90 minutes is half way between the two epochs.
                Velocity wind = manager.GetWind(epoch.AddMinutes(90), position, VerticalPosition.Altitude(3000));
                // Half way from 270/20 to 360/20, blended as vectors.
                Assert.Equal(315, wind.Direction, 6);
                // The east and north vectors of length 20 average to a vector of length 20√0.5 ≈
                // 14.14 pointing 315.
                Assert.Equal(20 * Math.Sqrt(0.5), wind.Speed, 6);
                // At the epoch itself, the first grid's speed is used unchanged.
                Assert.Equal(20, manager.GetWind(epoch, position, VerticalPosition.Altitude(3000)).Speed, 6);
                // A flight level is looked up in the flight level grids.
                Assert.Equal(270, manager.GetWind(epoch, position, VerticalPosition.FlightLevel(100)).Direction, 6);
                // Before the first epoch its wind stands for the whole three hours, and no further.
                Assert.Equal(270, manager.GetWind(epoch.AddMinutes(-90), position, VerticalPosition.Altitude(3000)).Direction, 6);
                // 190 minutes before the first epoch is past its three-hour reach, so the result
                // is Velocity.Invalid.
                Assert.True(manager.GetWind(epoch.AddMinutes(-190), position, VerticalPosition.Altitude(3000)) == Velocity.Invalid);
            }
        }

        [Fact]
        public void CorruptForecastIsDroppedAndReported()
        {
            DateTime epoch = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
            // A standalone manager with no program, loaded directly through LoadForecastData.
            AtmosphericModelManager manager = new AtmosphericModelManager(new WeatherTimeService());
            MessageLog log = new MessageLog();
            manager.LoadForecastData(Forecast(epoch, Grid(270, 20)), log);
            Assert.True(manager.IsEpochLoaded(epoch));

            // A grid one byte short of its cells.
            manager.LoadForecastData(Forecast(epoch, new byte[15]), log);

            // The 15-byte grid is one byte short of the 16 the cell needs. Loading it removes the
            // epoch that loaded before rather than keeping it, and logs exactly one message, a
            // warning.
            Assert.False(manager.IsEpochLoaded(epoch));
            Assert.Equal(MessageSeverity.Warning, log.GetMessagesSynchronized().Single().Severity);
        }
    }
}
