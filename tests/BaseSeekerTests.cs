/*
 * Tests the shared seeking behaviour of platform seekers against a simulated lab that Rig builds
 * from a JSON description. The tests cover which seeks a configuration switches on, how activation
 * and refresh run the startup seeks, and which register infos a seeker builds or accepts. Each
 * test builds a fresh rig through Lab, creates one or more seekers in it and then checks
 * rig.Registered, rig.Messages and the transactions recorded in rig.Features. The multiprocessor
 * tests add a recent system, so the count of ErrorMpMemberUnavailable messages shows whether that
 * recent entry was sought.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class BaseSeekerTests
    {
        /// <summary>
        /// Only BoardConnected is sought here. CreateRegisterInfoReportsWhatThePlatformReports
        /// passes NetConnected instead, to reach the board behind the net box.
        /// </summary>
        private static readonly InterfaceConnectionType[] Bus = { InterfaceConnectionType.BoardConnected };

        /// <summary>
        /// The recent array is left open so that Lab can append further entries, each starting with
        /// a comma, before closing the array and the object. Board 1002 has the same port 784 and
        /// serial as the recent 'bench' entry, and it is marked plugAndPlay false.
        /// </summary>
        private const string Boards = @"{ 'boards': [
            { 'type': 'ds1006', 'serial': 1001, 'port': 768 },
            { 'type': 'ds1006', 'serial': 1002, 'port': 784, 'plugAndPlay': false },
            { 'type': 'ds1006', 'serial': 2001, 'port': 800, 'netBox': '127.0.0.20' } ],
          'netBoxes': [ { 'address': '127.0.0.20' } ],
          'recent': [ { 'name': 'bench', 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 784, 'serialNumber': '1002' } ";

        /// <summary>
        /// An empty recent string leaves the three boards and the single 'bench' entry. The
        /// features argument is handed to Rig as given, null included.
        /// </summary>
        private static Rig Lab(string recent = "", FeatureManager features = null) { return new Rig(Boards + recent + " ] }", features); }

        /// <summary>
        /// Row one turns the available seek off, so only the recent 'bench' is registered. Row two
        /// turns the recent seek off and sets a priority, which leaves only DS1006_1 from the
        /// available seek. Row three gives 2 for the available seek plus an unknown element, and
        /// both seeks still run, so a nonzero value counts as on and the extra element is
        /// tolerated.
        /// </summary>
        [Theory]
        [InlineData("<SeekAvailablePlatforms>0</SeekAvailablePlatforms>", "bench")]
        [InlineData("<SeekRecentPlatforms>0</SeekRecentPlatforms><SeekerPriority>3</SeekerPriority>", "DS1006_1")]
        [InlineData("<SeekAvailablePlatforms>2</SeekAvailablePlatforms><Unknown>x</Unknown>", "DS1006_1,bench")]
        public void ConfigurationSwitchesTheSeeksOnAndOff(string settings, string registered)
        {
            var rig = Lab();
            // SeekPlatforms must return true in every row, so none of these settings makes the
            // seek fail.
            Assert.True(rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI, Rig.Configuration(settings)).SeekPlatforms(Bus, true));

            Assert.Equal(registered.Split(','), rig.Registered);
        }

        /// <summary>
        /// With product settings, the CreationInfo entry becomes the seeker's Configuration, and
        /// the nested XML turns the available seek off, so only bench is registered. Without
        /// product settings, Configuration stays null and the nested XML has no effect, so the
        /// available board and bench are both registered.
        /// </summary>
        [Theory]
        [InlineData(true, "rack 3", "bench")]
        [InlineData(false, null, "DS1006_1,bench")]
        public void ADictionaryConfigurationNeedsAFeatureManagerWithProductSettings(bool productSettings, string configuration, string registered)
        {
            var rig = Lab(features: productSettings ? new ProductSettingsFeatureManager() : new FeatureManager());
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI, new Dictionary<string, object>
            {
                ["CreationInfo"] = "rack 3", ["Configuration"] = Rig.Configuration("<SeekAvailablePlatforms>0</SeekAvailablePlatforms>"),
            });

            seeker.SeekPlatforms(Bus, true);
            Assert.Equal(configuration, seeker.Configuration);
            Assert.Equal(registered.Split(','), rig.Registered);
        }

        /// <summary>A recent multiprocessor system of the connection type, whose member cannot be found.</summary>
        private static string RecentSystem(string connection, bool withMember = true)
        {
            // The connection argument sets the recent system's connection type. Its only member
            // sits at port 1792, where the lab has no board, and carries ProcessorName 'a'.
            return ", { 'name': 'mp', 'platformType': 'MultiprocessorSystem', 'connectionType': '" + connection + "', 'children': [ "
                + (withMember ? "{ 'platformType': 'ds1006DCI', 'connectionType': 'BoardConnected', 'portAddress': 1792, 'configuration': { 'ProcessorName': 'a' } }" : "") + " ] }";
        }

        private static MultiProcessorSeeker MpSeeker(Rig rig, bool startupSeeking, bool initialFullScan = false)
        {
            // A ds1006DCI seeker is created in the same rig ahead of the multiprocessor seeker,
            // whose member is of that type.
            rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            return rig.Seeker<MultiProcessorSeeker>(PlatformType.MultiprocessorSystem, startupSeeking: startupSeeking, initialFullScan: initialFullScan);
        }

        /// <summary>
        /// NotDefined is sought at startup only when startupSeeking is set. All also needs
        /// initialFullScan, as the 0 and 1 in the last two rows show. Whenever startup seeking
        /// runs, four transactions are recorded, whatever the other flags.
        /// </summary>
        [Theory]
        [InlineData("NotDefined", false, false, 0)]
        [InlineData("NotDefined", true, false, 1)]
        [InlineData("All", true, false, 0)]
        [InlineData("All", true, true, 1)]
        public void ActivationRunsTheStartupSeeksEachInItsOwnTransaction(string connection, bool startupSeeking, bool initialFullScan, int seen)
        {
            var rig = Lab(RecentSystem(connection));
            var seeker = MpSeeker(rig, startupSeeking, initialFullScan);

            Assert.True(seeker.PoActive);
            Assert.Equal(seen, rig.Messages.Count(x => x == "ErrorMpMemberUnavailable"));
            Assert.Equal(startupSeeking ? 4 : 0, rig.Features.Transactions.Count);
            // Setting PoActive to true on a seeker that is already active must not repeat the
            // startup seeks, so the transaction count stays the same.
            seeker.PoActive = true;
            Assert.Equal(startupSeeking ? 4 : 0, rig.Features.Transactions.Count);
        }

        [Fact]
        public void NetworkAndVeosSeekersSeekOnlyRecentHardwareAtStartup()
        {
            var rig = Lab();
            rig.Seeker<DS1007Seeker>(PlatformType.DS1007, startupSeeking: true);
            rig.Seeker<VEOSSeeker>(PlatformType.VEOS, startupSeeking: true);

            // Lab() holds no DS1007 or VEOS boards and no recent entries of those types, yet the
            // two seekers together are expected to record four transactions.
            Assert.Equal(4, rig.Features.Transactions.Count);
        }

        [Fact]
        public void ASeekThatThrowsLeavesTheSeekerInactiveAndAnInactiveSeekerDoesNotSeek()
        {
            var rig = Lab(RecentSystem("NotDefined", withMember: false));
            var seeker = MpSeeker(rig, true);

            // With no member in the recent system, activation leaves PoActive false. SeekPlatforms
            // on that inactive seeker then returns false.
            Assert.False(seeker.PoActive);
            Assert.False(seeker.SeekPlatforms(null, true));
        }

        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, true)]
        [InlineData(false, true, false)]
        public void SeekPlatformsSeeksTheStartupSetWithoutTypesAndFailsWhenASeekThrows(bool withMember, bool useTransaction, bool expected)
        {
            // startupSeeking is off, so any ErrorMpMemberUnavailable comes from this SeekPlatforms
            // call. A null type list still seeks the NotDefined recent system, with or without a
            // transaction, and returns true. A system with no member makes it return false with no
            // message.
            var rig = Lab(RecentSystem("NotDefined", withMember));
            var seeker = MpSeeker(rig, false);

            Assert.Equal(expected, seeker.SeekPlatforms(null, useTransaction));
            Assert.Equal(expected ? 1 : 0, rig.Messages.Count(x => x == "ErrorMpMemberUnavailable"));
        }

        [Fact]
        public void RefreshSeeksNotDefinedAndAllBetweenItsEvents()
        {
            var rig = Lab(RecentSystem("All"));
            var seeker = MpSeeker(rig, false);
            var events = new List<string>();
            // Each handler records how many messages exist when it runs. The expected "refreshing
            // 0" and "refreshed 1" show that the All recent system was sought between the two
            // events.
            seeker.PlatformsRefreshing += (s, e) => events.Add("refreshing " + rig.Messages.Count);
            seeker.PlatformsRefreshed += (s, e) => events.Add("refreshed " + rig.Messages.Count);

            seeker.RefreshPlatforms();
            // After deactivation, the second refresh raises neither event, so the list holds only
            // the first pair.
            seeker.PoActive = false;
            seeker.RefreshPlatforms();

            Assert.Equal(new[] { "refreshing 0", "refreshed 1" }, events);
        }

        [Fact]
        public void CreateRegisterInfoReportsWhatThePlatformReports()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
            // Connecting the net box and seeking NetConnected registers board 2001 as DS1006_2.
            // Its info carries port 800, the box address as IPAddress, the serial as text and the
            // platform name as BoardName.
            rig.Connect("127.0.0.20");
            seeker.SeekPlatforms(new[] { InterfaceConnectionType.NetConnected }, true);

            var info = seeker.CreateRegisterInfo(rig.Platform("DS1006_2"));

            Assert.Equal(("ds1006DCI", "DS1006_2", 800, InterfaceConnectionType.NetConnected, "127.0.0.20", "2001", "DS1006_2"),
                (info.PlatformType, info.Name, info.PortAddress, info.ConnectionType, info.IPAddress, info.SerialNumber, info.BoardName));
            // A PlatformObject built directly, with null as the last argument, gives port 0 and a
            // null serial, while type and name still come from the object.
            var bare = seeker.CreateRegisterInfo(new PlatformObject(rig.Host, PlatformType.DS1104, "bare", null));
            Assert.Equal(("DS1104", "bare", 0, null), (bare.PlatformType, bare.Name, bare.PortAddress, bare.SerialNumber));
        }

        [Fact]
        public void IsRegisterInfoValidAcceptsTheSeekersOwnTypeOnly()
        {
            // Validity is decided by platform type: ds1006DCI passes, while DS1104 and null fail.
            var seeker = Lab().Seeker<DS1006Seeker>(PlatformType.ds1006DCI);

            Assert.True(seeker.IsRegisterInfoValid(Rig.Infos("{ 'platformType': 'ds1006DCI' }")[0]));
            Assert.False(seeker.IsRegisterInfoValid(Rig.Infos("{ 'platformType': 'DS1104' }")[0]));
            Assert.False(seeker.IsRegisterInfoValid(null));
        }
    }
}
