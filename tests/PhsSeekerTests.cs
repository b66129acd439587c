/*
 * Tests the ds1006 board seeker, the connection helper and the processor hardware set seeker on a
 * JSON lab of bus boards, a board behind a net box and a second box that answers with an error.
 * Each test builds a Rig from the lab plus a recent-hardware array and creates a seeker on its
 * host. It then seeks, registers, activates or applies an assignment and checks registered names,
 * recent hardware, driver state and the message log by message type name. Assignment tests seek
 * the bus first so the plug-and-play board is registered before matching.
 */
using System.Linq;
using System.Reflection;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class PhsSeekerTests
    {
        /// <summary>
        /// Seeking both types lets the board behind the net box be found along with the bus boards.
        /// </summary>
        private static readonly InterfaceConnectionType[] BusAndNet = { InterfaceConnectionType.BoardConnected, InterfaceConnectionType.NetConnected };

        /// <summary>
        /// Board 1001 at 768 is plug-and-play. 1002 at 784 and 1003 at 1296 set plugAndPlay false,
        /// and the seeks below never register them unless recent hardware names them. 2001 sits
        /// behind the first box. The second box carries error 7, which makes connecting to it fail.
        /// </summary>
        private const string Boards = @"{ 'boards': [
            { 'type': 'ds1006', 'serial': 1001, 'port': 768 },
            { 'type': 'ds1006', 'serial': 1002, 'port': 784, 'plugAndPlay': false },
            { 'type': 'ds1006', 'serial': 1003, 'port': 1296, 'plugAndPlay': false },
            { 'type': 'ds1006', 'serial': 2001, 'port': 800, 'netBox': '127.0.0.20' },
            { 'type': 'ds1104', 'serial': 4001, 'port': 0 } ],
          'netBoxes': [ { 'address': '127.0.0.20' }, { 'address': '127.0.0.30', 'error': 7 } ]";

        /// <summary>
        /// The recent argument is spliced in raw as the 'recent' value, so the default '[]' means
        /// no recent hardware.
        /// </summary>
        private static Rig Lab(string recent = "[]") { return new Rig(Boards + ", 'recent': " + recent + " }"); }

        /// <summary>
        /// Seeking registers 1001 under its recent name 'bench' and the net board 2001 as DS1006_2,
        /// firing PlatformRegistered once each. The non plug-and-play boards are left out. 2001 is
        /// added to recent hardware with its serial and box address. A second seek registers
        /// nothing more.
        /// </summary>
        [Fact]
        public void SeekFindsTheDriversBoardsOnTheBusAndBehindConnectedBoxes()
        {
            var rig = Lab("[ { 'name': 'bench', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768, 'serialNumber': '1001' } ]");
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            int events = 0;
            seeker.PlatformRegistered += (s, e) => events++;
            // The box is connected before seeking; the refresh test, which connects no box, finds
            // no net board.
            rig.Connect("127.0.0.20");

            Assert.True(seeker.SeekPlatforms(BusAndNet, true));
            Assert.Equal(new[] { "bench", "DS1006_2" }, rig.Registered);
            Assert.Equal(2, events);
            Assert.Contains(rig.Recent, x => x.Name == "DS1006_2" && x.SerialNumber == "2001" && x.IPAddress == "127.0.0.20");

            seeker.SeekPlatforms(BusAndNet, true);
            Assert.Equal(2, rig.Registered.Count);
        }

        /// <summary>
        /// An inactive recent entry for 1001 stops the seek from registering it. With the other bus
        /// boards not plug-and-play and no box connected, nothing is registered.
        /// </summary>
        [Fact]
        public void SeekLeavesOutABoardThatRecentHardwareHoldsAsInactive()
        {
            var rig = Lab("[ { 'name': 'off', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768, 'serialNumber': '1001', 'active': false } ]");
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI).SeekPlatforms(BusAndNet, true);

            Assert.Empty(rig.Registered);
        }

        /// <summary>
        /// A non plug-and-play board is registered by port and serial, and a net board by address
        /// and port without a prior Connect. The net board's serial 2001 is filled in from the lab.
        /// Board 784 then shows in the driver's AvailableBusPlatforms.
        /// </summary>
        [Fact]
        public void RegisterTakesListedBoardsAndRegistersOthersAtTheDriver()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);

            var platforms = seeker.RegisterPlatforms(Rig.Infos(
                "{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '1002' }",
                "{ 'platformType': 'ds1006DCI', 'connectionType': 'NetConnected', 'ipAddress': '127.0.0.20', 'portAddress': 800 }"));

            Assert.Equal(2, platforms.Count());
            var net = rig.Host.PlatformRegisterInfoServer.RegisteredPlatforms.Single(x => x.ConnectionType == InterfaceConnectionType.NetConnected);
            Assert.Equal(("2001", "127.0.0.20"), (net.SerialNumber, net.IPAddress));
            Assert.Contains(rig.Host.AvailableBusPlatforms, x => x.PortAddress == 784 && x.SerialNumber == 1002);
        }

        /// <summary>
        /// Serial 9 for the board at 784 returns null and logs none of the two messages. 768
        /// registers once, and the repeat logs IDS_ALREADY_IN_USE. The unreachable box entry fails
        /// with IDS_REGISTER_FAILED, while the valid 784/1002 entry in the same call still
        /// registers. The log's second parameter is the failed port in hex: 800 is 0x320.
        /// </summary>
        [Fact]
        public void RegisterRefusesWrongSerialsRegisteredBoardsAndUnreachableBoxes()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);

            Assert.Null(seeker.RegisterPlatforms(Rig.Infos("{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '9' }")));
            seeker.RegisterPlatforms(Rig.Infos("{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768 }"));
            seeker.RegisterPlatforms(Rig.Infos("{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768 }"));
            seeker.RegisterPlatforms(Rig.Infos("{ 'platformType': 'ds1006DCI', 'connectionType': 'NetConnected', 'ipAddress': '127.0.0.99', 'portAddress': 800 }",
                "{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '1002' }"));

            Assert.Equal(new[] { "DS1006_1", "DS1006_3" }, rig.Registered);
            Assert.Equal(new[] { "IDS_ALREADY_IN_USE", "IDS_REGISTER_FAILED" }, rig.Messages);
            Assert.Equal("0x320", torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper.Log.Last().Parameters[1].Value);
        }

        /// <summary>
        /// The recent entry lets the non plug-and-play 1002 register under its name 'bench'. The
        /// plug-and-play 1001 gets the generated name and comes first.
        /// </summary>
        [Fact]
        public void SeekRecentRegistersActiveRecentBoardsUnderTheirNames()
        {
            var rig = Lab("[ { 'name': 'bench', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '1002' } ]");
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI).SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Equal(new[] { "DS1006_1", "bench" }, rig.Registered);
        }

        /// <summary>
        /// With SeekAvailablePlatforms set to 0, the unnamed board at 1280 is not registered, and
        /// only the recent 1296 is restored as old_one. The driver still lists both bus boards.
        /// </summary>
        [Fact]
        public void SeekRecentOnlyRestoresAPlugAndPlayBoardByItsPort()
        {
            var rig = new Rig(@"{ 'boards': [ { 'type': 'ds1006', 'serial': 3101, 'port': 1280 }, { 'type': 'ds1006', 'serial': 3102, 'port': 1296 } ],
              'recent': [ { 'name': 'old_one', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 1296, 'serialNumber': '3102' } ] }");
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI, Rig.Configuration("<SeekAvailablePlatforms>0</SeekAvailablePlatforms>")).SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Equal(new[] { "old_one" }, rig.Registered);
            Assert.Equal(2, rig.Host.Driver.List(torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess.ConnectionType.BoardConnected).Count());
        }

        /// <summary>
        /// 3001 and 3002 are cores 0 and 1 of multicore system 7. 3101 is core 0 of system 8, whose
        /// core 1 has no board. The recent entry names the 3002 core 'core1' and marks it inactive.
        /// </summary>
        private const string MultiCore = @"{ 'boards': [
            { 'type': 'ds1006', 'serial': 3001, 'port': 768, 'cores': 2, 'core': 0, 'mcSystem': 7 },
            { 'type': 'ds1006', 'serial': 3002, 'port': 784, 'cores': 2, 'core': 1, 'mcSystem': 7 },
            { 'type': 'ds1006', 'serial': 3101, 'port': 1024, 'cores': 2, 'core': 0, 'mcSystem': 8 } ],
          'recent': [ { 'name': 'core1', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '3002', 'active': false } ] }";

        /// <summary>
        /// Registering 768 also brings in its sibling 784 under its recent name core1, even though
        /// that entry is inactive. 1024 registers as DS1006_3, but its missing sibling logs
        /// IDS_REGISTER_FAILED with parameter 0x410, which is 1040.
        /// </summary>
        [Fact]
        public void RegisteringOneCoreRegistersItsSiblingCores()
        {
            var rig = new Rig(MultiCore);
            var platforms = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI).RegisterPlatforms(Rig.Infos(
                "{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768 }",
                "{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 1024 }"));

            Assert.Equal(new[] { "DS1006_1", "core1", "DS1006_3" }, platforms.Select(x => x.PoName));
            Assert.Equal(new[] { "IDS_REGISTER_FAILED" }, rig.Messages);
            Assert.Equal("0x410", torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper.Log[0].Parameters[1].Value);
        }

        /// <summary>
        /// A plain seek still registers the inactive 'core1', as the missing core of the system
        /// whose core 0 it finds.
        /// </summary>
        [Fact]
        public void SeekingRecentFillsInTheMissingCores()
        {
            var rig = new Rig(MultiCore);
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI).SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Contains("core1", rig.Registered);
        }

        /// <summary>
        /// Activating 'a' twice returns the same object. 'b' activates although 1002 is not
        /// plug-and-play, and 'c' at 1280 has no board and gives null. 'd' carries no serial and
        /// still activates the board at 1296. The event count is 4 over these five calls, one of
        /// which returns null. Activation does not put 'a' into recent hardware.
        /// </summary>
        [Fact]
        public void ActivateCreatesTheBoardOnceAndFiresRegistered()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            int events = 0;
            seeker.PlatformRegistered += (s, e) => events++;
            var known = Rig.Infos("{ 'name': 'a', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 768, 'serialNumber': '1001' }")[0];
            var unknown = Rig.Infos("{ 'name': 'b', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '1002' }")[0];
            var absent = Rig.Infos("{ 'name': 'c', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 1280, 'serialNumber': '5' }")[0];

            var first = seeker.ActivatePlatform(known);
            Assert.Equal("a", first.PoName);
            Assert.Same(first, seeker.ActivatePlatform(known));
            Assert.Equal("b", seeker.ActivatePlatform(unknown).PoName);
            Assert.Null(seeker.ActivatePlatform(absent));
            Assert.Equal("d", seeker.ActivatePlatform(Rig.Infos("{ 'name': 'd', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 1296 }")[0]).PoName);
            Assert.Equal(4, events);
            Assert.DoesNotContain(rig.Recent, x => x.Name == "a");
        }

        /// <summary>
        /// AssignIdentical matches by serial, and AssignEqual by board name or by port, each
        /// reaching the seeked DS1006_1. Static at 784, a board the seek left out, yields a
        /// platform named DS1006_3.
        /// </summary>
        [Theory]
        [InlineData("{ 'mode': 'AssignIdentical', 'connectionType': 'BoardConnected', 'serialNumber': '1001' }", "DS1006_1")]
        [InlineData("{ 'mode': 'AssignEqual', 'connectionType': 'BoardConnected', 'boardName': 'DS1006_1' }", "DS1006_1")]
        [InlineData("{ 'mode': 'AssignEqual', 'connectionType': 'BoardConnected', 'portAddress': 768 }", "DS1006_1")]
        [InlineData("{ 'mode': 'Static', 'connectionType': 'BoardConnected', 'portAddress': 784 }", "DS1006_3")]
        public void AssignmentAssignsTheMatchingBoard(string assignment, string expected)
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            seeker.SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Equal(expected, rig.Assign(seeker, assignment).PoName);
        }

        /// <summary>
        /// With apply false, SeekAssignablePlatform returns the seeked DS1006_1 and null for Static
        /// at 784, and registers nothing, so DS1006_1 stays the only registered platform.
        /// </summary>
        [Fact]
        public void SeekAssignableFindsWithoutRegistering()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            seeker.SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Equal("DS1006_1", rig.Assign(seeker, "{ 'mode': 'AssignEqual', 'connectionType': 'BoardConnected', 'portAddress': 768 }", false).PoName);
            Assert.Null(rig.Assign(seeker, "{ 'mode': 'Static', 'connectionType': 'BoardConnected', 'portAddress': 784 }", false));
            Assert.Single(rig.Registered);
        }

        /// <summary>
        /// AssignIdentical without a serial, or AssignEqual with neither board name nor port,
        /// returns null and logs exactly one message.
        /// </summary>
        [Theory]
        [InlineData("{ 'mode': 'AssignIdentical', 'connectionType': 'BoardConnected', 'portAddress': 768 }", "ErrorSNNotSetForAssignmetModeUseIdenticalPlatform")]
        [InlineData("{ 'mode': 'AssignEqual', 'connectionType': 'BoardConnected' }", "ErrorBoardNameAndPortNotSetForAssignmetModeUseEqualPlatform")]
        public void AssignmentWithoutWhatTheModeNeedsAssignsNothing(string assignment, string message)
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            seeker.SeekPlatforms(new[] { InterfaceConnectionType.BoardConnected }, true);

            Assert.Null(rig.Assign(seeker, assignment));
            Assert.Equal(new[] { message }, rig.Messages);
        }

        /// <summary>
        /// The driver is refreshed once per connection type, two in all, and the following seek
        /// registers only the plug-and-play bus board, since no box was connected.
        /// </summary>
        [Fact]
        public void RefreshInterfaceConnectionResetsTheDriverPerTypeThenSeeks()
        {
            var rig = Lab();
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI).RefreshInterfaceConnection(true, BusAndNet);

            Assert.Equal(2, rig.Host.Driver.Refreshes);
            Assert.Equal(new[] { "DS1006_1" }, rig.Registered);
        }

        /// <summary>
        /// An empty address fails. Connecting the box yields an index that GetNetBoxIndex and
        /// GetNetClient map back and forth. Disconnecting by address and by index each leave no
        /// connection. The box with error 7 fails. Across all these calls only two messages are
        /// logged.
        /// </summary>
        [Fact]
        public void ConnectionHelperFollowsTheNetBoxConnections()
        {
            var rig = Lab();
            using (var helper = new ConnectionHelper(rig.Host, new torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper("test", 0, "test")))
            {
                Assert.False(helper.IsConnected);
                Assert.False(helper.TryConnect("", out uint _, "none"));
                Assert.True(helper.TryConnect("127.0.0.20", out uint index, "box"));
                Assert.True(helper.IsConnected);
                Assert.True(helper.GetNetBoxIndex("127.0.0.20", out uint found) && found == index);
                Assert.True(helper.GetNetClient(index, out string client) && client == "127.0.0.20");
                Assert.Equal(new[] { "127.0.0.20" }, helper.CurrentConnections);
                helper.Disconnect("127.0.0.20");
                Assert.False(helper.IsConnected);
                helper.TryConnect("127.0.0.20", out index, "box");
                helper.Disconnect(index);
                Assert.Empty(helper.CurrentConnections);
                Assert.False(helper.TryConnect("127.0.0.30", out uint _, "faulty"));
            }

            Assert.Equal(new[] { "InfoTryingToConnect", "ClibError" }, rig.Messages);
        }

        /// <summary>
        /// Reads the private ds230xDetection field by reflection. A PhsDug seeker has one after
        /// Create, a ProcessorHardwareSet seeker has none, and Dispose leaves the field null in
        /// both cases.
        /// </summary>
        [Theory]
        [InlineData(PlatformType.PhsDug, true)]
        [InlineData(PlatformType.ProcessorHardwareSet, false)]
        public void PhsDugAndPhsLightSeekersHaveADS230xDetectionUntilDisposed(PlatformType type, bool expected)
        {
            var field = typeof(PhsPlatformSeeker).GetField("ds230xDetection", BindingFlags.NonPublic | BindingFlags.Instance);
            var seeker = Lab().Seeker<PhsPlatformSeeker>(type);

            Assert.Equal(expected, field.GetValue(seeker) != null);
            seeker.Dispose();
            Assert.Null(field.GetValue(seeker));
        }
    }
}
