/*
 * Exercises NOTAM handling inside a running program environment. It covers highlighting a NOTAM on
 * the map, building a narrow route brief, importing NOTAMs from sync data and downloading
 * briefings from a local server through the web proxy. Test NOTAMs come from MakeNotam as London
 * FIR NOTAMs, and airspace is loaded as loose items in the AirspaceManager. Each test opens its
 * own ProgramStart in a using block, so its environment and managers are disposed when the test
 * ends.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.NotamServer;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace Garvelix.PelroZo.Tests
{
    public class NotamTests
    {
        /// <summary>
        /// This is the London FIR entity used as issuer, affected FIR and briefing owner
        /// throughout.
        /// </summary>
        internal static readonly IcaoEntity London = IcaoEntity.GetIcaoEntity("EGTT");

        /// <summary>
        /// Fixes the issuer to London, the traffic to VFR and IFR, the purpose to operationally
        /// significant, and the two numbers that follow the scope to 0 and 50. The caller supplies
        /// the identifier, the two codes, the scope, the position, the radius, the validity window
        /// and the item E text. It is internal, so other test classes can build NOTAMs the same
        /// way.
        /// </summary>
        internal static Notam MakeNotam(string number, string code1, string code2, NotamScope2 scope, EarthPosition position, int radius,
            DateTime from, DateTime to, string itemE)
        {
            return new Notam(London, code1, code2, NotamTraffic2.VFR | NotamTraffic2.IFR, NotamPurpose.OperationallySignificant, scope,
                0, 50, position, radius, new List<IcaoEntity> { London }, from, to, false, number, string.Empty, itemE, string.Empty);
        }

        /// <summary>
        /// Builds a rectangular danger area from its south, west, north and east edges, reaching
        /// from the surface to flight level 50. The identifier is passed for both of the first two
        /// constructor arguments.
        /// </summary>
        private static AirspaceEntity Area(string identifier, double south, double west, double north, double east)
        {
            return new AirspaceEntity(identifier, identifier, AirspaceType.Danger, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                new PolygonGeometry(new[] { new EarthPosition(west, south), new EarthPosition(west, north), new EarthPosition(east, north), new EarthPosition(east, south) }),
                new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.FlightLevel(50)), null, string.Empty);
        }

        // The program's highlighting service, as the NOTAM briefing's Show on Map uses it.
        private static List<Geometry> Highlight(ApplicationEnvironment environment, Notam notam)
        {
            MapHighlightingService service = environment.HighlightingService;
            List<Geometry> highlighted = new List<Geometry>();
            // The handler checks that every request carries this NOTAM and collects its
            // geometries. It is removed straight afterwards, so only requests raised during
            // HighlightNotam end up in the returned list.
            EventHandler<HighlightRequestedEventArgs> seen = (s, e) => { Assert.Same(notam, e.HighlightObject); highlighted.AddRange(e.HighlightGeometries); };
            service.HighlightRequested += seen;
            MapHighlightingUtilities.HighlightNotam(service, notam, environment.DataManager);
            service.HighlightRequested -= seen;
            return highlighted;
        }

        // A NOTAM activating a danger area by name is highlighted as that loaded area; one with
        // coordinates in its text as the shape they draw; any other as its own circle.
        [Fact]
        public void HighlightingANotamShowsTheAirspaceItNamesOrTheShapeItsTextDraws()
        {
            using (ProgramStart program = new ProgramStart())
            {
                DataManager dataManager = program.Environment.DataManager;
                // The activation NOTAM's text names "EG D323A". EGD324 is loaded alongside it, so
                // the match has to pick the right area by name.
                AirspaceEntity danger = Area("EGD323A", 50.0, -1.0, 50.2, -0.8);
                dataManager.AirspaceManager.AddLooseItems(new[] { Area("EGD324", 51.0, -1.0, 51.2, -0.8), danger });

                DateTime now = DateTime.UtcNow;
                EarthPosition centre = new EarthPosition(-0.9, 50.1);
                Notam activation = MakeNotam("A0001/26", "RD", "CA", NotamScope2.Warning, centre, 10, now, now.AddHours(4), "EG D323A ACTIVE.");
                // The coordinates read as degrees and minutes. 5010N is 50 + 10/60 = 50.1666 and
                // 00050W is -(50/60) = -0.8333. The fourth point repeats the first, so the shape
                // is expected to come back with three points.
                Notam shape = MakeNotam("A0002/26", "WE", "LW", NotamScope2.Warning, centre, 10, now, now.AddHours(4),
                    "EXERCISE WI AREA 5000N00100W 5010N00100W 5010N00050W 5000N00100W.");
                // This text names no area and holds no coordinates, so the NOTAM is expected to be
                // drawn as a circle with its own radius of 5.
                Notam plain = MakeNotam("A0003/26", "MR", "LC", NotamScope2.Aerodrome, centre, 5, now, now.AddHours(4), "RWY 09/27 CLSD.");
                dataManager.NotamManager.Add(new FirBriefing(London, now, new List<Notam> { activation, shape, plain }));

                // The highlight is the loaded area's own Geometry instance, which Assert.Same
                // confirms.
                Assert.Same(danger.Geometry, Assert.Single(Highlight(program.Environment, activation)));

                PolygonGeometry area = Assert.IsType<PolygonGeometry>(Assert.Single(Highlight(program.Environment, shape)));
                Assert.Equal(3, area.Points.Length);
                Assert.Equal(50.1666, area.Points[1].LatitudeInDegrees, 3);
                Assert.Equal(-0.8333, area.Points[2].LongitudeInDegrees, 3);

                CircleGeometry circle = Assert.IsType<CircleGeometry>(Assert.Single(Highlight(program.Environment, plain)));
                Assert.Equal(5, circle.Radius);
            }
        }

        // The narrow route brief lists the NOTAMs within the route width of the track, and only
        // those of the FIRs the route crosses.
        [Fact]
        public void NarrowRouteBriefListsTheNotamsNearTheRouteInTheFirsItCrosses()
        {
            using (ProgramStart program = new ProgramStart())
            {
                DataManager dataManager = program.Environment.DataManager;
                // The London FIR polygon covers 3W to 1E and 49N to 53N, which contains the whole
                // route.
                AirspaceEntity fir = new AirspaceEntity("EGTT", "London", AirspaceType.FlightInformationRegion, string.Empty, AirspaceClassification.None, AirspaceActive.Yes,
                    new PolygonGeometry(new[] { new EarthPosition(-3, 49), new EarthPosition(-3, 53), new EarthPosition(1, 53), new EarthPosition(1, 49) }),
                    new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited), null, string.Empty);
                dataManager.AirspaceManager.AddLooseItems(new[] { fir });

                DateTime now = DateTime.UtcNow;
                // The route runs north along 1W from 50N to 51N; 0.1 degree of longitude is about 3.8 nm there.
                Notam near = MakeNotam("A0001/26", "WP", "LW", NotamScope2.Area, new EarthPosition(-0.9, 50.5), 1, now, now.AddHours(4), "PJE NEAR.");
                Notam far = MakeNotam("A0002/26", "WP", "LW", NotamScope2.Area, new EarthPosition(-0.5, 50.5), 1, now, now.AddHours(4), "PJE FAR.");
                // This NOTAM sits on the track itself but belongs to the LFFF FIR. No LFFF
                // airspace is loaded for the route to cross, so only the FIR rule can keep it out
                // of the brief.
                Notam foreign = new Notam(IcaoEntity.GetIcaoEntity("LFFF"), "WP", "LW", NotamTraffic2.VFR, NotamPurpose.OperationallySignificant, NotamScope2.Area,
                    0, 50, new EarthPosition(-1.0, 50.6), 1, new List<IcaoEntity> { IcaoEntity.GetIcaoEntity("LFFF") }, now, now.AddHours(4), false, "F0001/26", string.Empty, "PJE FOREIGN.", string.Empty);
                dataManager.NotamManager.Add(new FirBriefing(London, now, new List<Notam> { near, far }));
                dataManager.NotamManager.Add(new FirBriefing(IcaoEntity.GetIcaoEntity("LFFF"), now, new List<Notam> { foreign }));

                // The journey runs from 1W 50N along a single rhumb-line leg to 1W 51N.
                Journey journey = new Journey();
                journey.Start.Position = new EarthPosition(-1, 50);
                journey.Legs.Add(new RhumbLineLeg(new Turningpoint(new EarthPosition(-1, 51))));

                NotamNarrowRouteBriefParameters parameters = new NotamNarrowRouteBriefParameters();
                parameters.DataManager = dataManager;
                parameters.Journey = journey;
                parameters.PenetrationDataSupply = program.Environment.InFlightServices.ApproachingFeaturesData;
                parameters.NotamDownloadManager = program.Environment.NotamDownloadManager;
                parameters.RouteWidth = 5;
                parameters.RouteHeightHundredsOfFeet = 10;
                NotamBriefing brief = NarrowRouteBrief.PrepareNarrowRouteBrief(parameters);

                // Only near is expected, in a single category headed "Others". Far is excluded by
                // distance and foreign by FIR.
                NotamBriefingCategory category = Assert.Single(brief.Categories);
                Assert.Equal("Others", category.Heading);
                Assert.Same(near, Assert.Single(category.Notams));
            }
        }
        // A sync section of NOTAMs replaces what the manager holds; NOTAMs that ended over a day
        // ago are left out, and only those valid in the mapping options' window pass the filter.
        [Fact]
        public void SyncedNotamsReachTheManagerAndTheDateWindowKeepsThoseInIt()
        {
            DateTime now = DateTime.UtcNow;
            EarthPosition centre = new EarthPosition(-0.9, 50.1);
            Notam current = MakeNotam("A0001/26", "RD", "CA", NotamScope2.Warning, centre, 5, now.AddHours(-1), now.AddHours(3), "NOW.");
            Notam later = MakeNotam("A0002/26", "RD", "CA", NotamScope2.Warning, centre, 5, now.AddDays(5), now.AddDays(6), "LATER.");
            Notam expired = MakeNotam("A0003/26", "RD", "CA", NotamScope2.Warning, centre, 5, now.AddDays(-3), now.AddDays(-2), "OLD.");
            // A separate manager, outside the program, holds the three NOTAMs and serializes them
            // as the section to be synced.
            NotamManager sender = new NotamManager(null);
            sender.Add(new FirBriefing(London, now, new List<Notam> { current, later, expired }));
            MemoryStream section = new MemoryStream();
            sender.Serialize(section, 1);

            MemoryStream sync = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(sync, Encoding.UTF8);
            // Builds the sync stream by hand: a leading int, then the int 2, then the section's
            // length followed by its bytes, written with UTF-8.
            writer.Write(0x7E19247A);
            writer.Write(2);
            writer.Write((int)section.Length);
            writer.Write(section.ToArray());
            // The stream is rewound so ReadSyncData reads from its first byte.
            sync.Position = 0;

            using (ProgramStart program = new ProgramStart())
            {
                NotamManager manager = program.Environment.DataManager.NotamManager;
                manager.Add(new FirBriefing(IcaoEntity.GetIcaoEntity("LFFF"), now, new List<Notam> { later }));
                // The window runs from now to six hours on. Current (one hour ago to three hours
                // on) overlaps it, while later (five to six days on) does not.
                manager.MappingOptions.SetSpecificDates(now, now.AddHours(6), true);
                int changes = 0;
                manager.NotamsChanged += delegate { changes++; };

                SyncUtilities.ReadSyncData(sync, program.Environment.MessageLog, program.Environment, null, manager, null, null, null, null);
                // The test waits through program.Until, with a limit of 5, for the first change
                // event before checking the results.
                Assert.True(program.Until(() => changes > 0, 5));

                // Exactly one change event is raised. Two NOTAMs remain, current and later,
                // because expired ended two days ago, more than a day before now.
                Assert.Equal(1, changes);
                Assert.Equal(2, manager.GetTotalNotamCount());
                Assert.Null(manager.GetPackageForFir(IcaoEntity.GetIcaoEntity("LFFF")));
                Assert.Equal("A0001/26", Assert.Single(manager.FilteredNotams).Identifier);
            }
        }

        // Briefings come from the data server through the default web proxy: a FIR it has data
        // for replaces the stored package, one it does not support is marked so.
        [Fact]
        public void DownloadedBriefingReplacesTheFirPackageAndAnUnsupportedFirIsMarked()
        {
            DateTime now = DateTime.UtcNow;
            EarthPosition centre = new EarthPosition(-0.9, 50.1);
            Notam fresh = MakeNotam("A0009/26", "WP", "LW", NotamScope2.Warning, centre, 2, now, now.AddHours(2), "PJE.");
            // Stale sits in a London package dated three hours before now. The download must
            // replace that package.
            Notam stale = MakeNotam("A0001/26", "RD", "CA", NotamScope2.Warning, centre, 5, now, now.AddHours(2), "OLD BRIEFING.");
            IcaoEntity paris = IcaoEntity.GetIcaoEntity("LFFF");

            using (ProgramStart program = new ProgramStart())
            {
                DataManager dataManager = program.Environment.DataManager;
                dataManager.NotamManager.Add(new FirBriefing(London, now.AddHours(-3), new List<Notam> { stale }));
                // DefaultWebProxy is a process-wide static, so it is saved here and restored in
                // the finally block.
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // The local server holds only a London briefing with the fresh NOTAM, so it has no
                // data for LFFF.
                using (NotamDataServer server = new NotamDataServer(0, new[] { new FirBriefing(London, now, new List<Notam> { fresh }) }))
                {
                    // Pointing the default proxy at the server sends the download manager's web
                    // requests to it.
                    WebRequest.DefaultWebProxy = new WebProxy(server.ProxyAddress);
                    try
                    {
                        NotamDownloadManager downloads = program.Environment.NotamDownloadManager;
                        int unsupportedChanges = 0;
                        downloads.UnsupportedFirsChanged += delegate { unsupportedChanges++; };

                        // Both calls return true, including the one for LFFF, which the server
                        // cannot supply.
                        Assert.True(downloads.PerformSynchronousNotamBriefing(London));
                        Assert.True(downloads.PerformSynchronousNotamBriefing(paris));

                        // A single package remains, London's replaced one, and the Paris request
                        // adds none. Its ValidAt is the server briefing's time, not the stored one
                        // from three hours earlier.
                        FirBriefing package = Assert.Single(dataManager.NotamManager.GetPackages());
                        Assert.Equal(now, package.ValidAt);
                        Notam received = Assert.Single(package.Notams);
                        Assert.Equal("A0009/26", received.Identifier);
                        Assert.Equal("PJE.", received.ItemE);
                        Assert.False(downloads.IsNotamBriefingUnsupported(London));
                        Assert.True(downloads.IsNotamBriefingUnsupported(paris));
                        // The unsupported-FIR event fires once, for LFFF only.
                        Assert.Equal(1, unsupportedChanges);
                    }
                    finally
                    {
                        WebRequest.DefaultWebProxy = proxy;
                    }
                }
            }
        }
    }
}
