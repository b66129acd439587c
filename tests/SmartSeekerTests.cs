/*
 * Exercises the DS1007, DS1202, SCALEXIO and DS1403 seekers against a simulated lab that a Rig
 * builds from a JSON-like text of units and recently used hardware. Each test builds that text
 * with string helpers and creates a seeker through the rig. It then registers, seeks at startup or
 * on demand, scans, activates or assigns, and checks the host's registered platforms, the recent
 * hardware list and the messages raised. Platform.BringOnline switches offline units on during a
 * test, so clusters that wait for their members can be observed. The helpers only concatenate
 * strings, so one member string can close a child and open the next.
 */
using System.Linq;
using torneTec.Common.Foundation.Core;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class SmartSeekerTests
    {
        /// <summary>
        /// Five DS1007 units are online; E and F are marked offline, and F has neither MAC nor host
        /// name. MLBX belongs to another family and serves the DS1202 scan. The text stops right
        /// after 'recent', and Lab closes the array and the object.
        /// </summary>
        private const string Units = @"{ 'units': [
            { 'ip': '127.0.1.1', 'mac': 'AA-01', 'boardName': 'BOARD_A', 'hostName': 'host-a', 'serial': '7001', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family' },
            { 'ip': '127.0.1.2', 'mac': 'AA-02', 'boardName': 'BOARD_B', 'hostName': 'host-b', 'serial': '7002', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family' },
            { 'ip': '127.0.1.3', 'mac': 'AA-03', 'boardName': 'BOARD_C', 'hostName': 'host-c', 'serial': '7003', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family' },
            { 'ip': '127.0.1.4', 'mac': 'AA-04', 'boardName': 'BOARD_D', 'hostName': 'host-d', 'serial': '7004', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family' },
            { 'ip': '127.0.1.5', 'mac': 'AA-05', 'boardName': 'BOARD_E', 'hostName': 'host-e', 'serial': '7005', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family', 'online': false },
            { 'ip': '127.0.1.6', 'boardName': 'BOARD_F', 'serial': '7006', 'dsNumber': 'DS1007', 'systemName': 's', 'family': 'DS1007Family', 'online': false },
            { 'ip': '127.0.2.1', 'mac': 'BB-01', 'boardName': 'MLBX', 'hostName': 'mlbx', 'serial': '1202001', 'dsNumber': 'DS1202', 'systemName': 'm', 'family': 'DsSimBoardMicro' } ],
          'recent': ";

        private static string Member(string identifier) { return "{ 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', " + identifier + " }"; }

        private static string Cluster(string name, params string[] members)
        {
            // The cluster gets no 'active' or 'configuration', unlike RecentCluster, and with no
            // members the children array is empty.
            return "{ 'name': '" + name + "', 'platformType': 'DS1007Cluster', 'connectionType': 'ConnectionTypeMarker', 'children': [ " + string.Join(", ", members) + " ] }";
        }

        /// <summary>A recent cluster as the seeker stores it: members, System_ entries and the members' own entries.</summary>
        private static string RecentCluster(string name, bool active, params (string name, string ip, string mac)[] members)
        {
            // A null MAC drops the macAddress property from the member entry.
            var children = members.Select(m => "{ 'name': '" + m.name + "', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '" + m.ip + "'" + (m.mac == null ? "" : ", 'macAddress': '" + m.mac + "'") + " }").ToList();
            var systems = members.Select((m, i) => "'System_" + i + "': '" + m.name + ";DS1007;" + m.ip + ";" + m.mac + ";;DS1007'");
            // The cluster is followed by the same member entries again at top level, so the result
            // is several comma-separated recent entries and can only be used inside the recent
            // array.
            return "{ 'name': '" + name + "', 'platformType': 'DS1007Cluster', 'connectionType': 'ConnectionTypeMarker', 'active': " + active.ToString().ToLower()
                + ", 'configuration': { " + string.Join(", ", systems) + " }, 'children': [ " + string.Join(", ", children) + " ] }, " + string.Join(", ", children);
        }

        /// <summary>
        /// The recent text is wrapped in brackets here, so callers pass bare comma-separated
        /// entries.
        /// </summary>
        private static Rig Lab(string recent = "") { return new Rig(Units + "[ " + recent + " ] }"); }

        private static System.Collections.Generic.IEnumerable<string> Members(Rig rig, string cluster)
        {
            // Single throws unless exactly one registered platform has this name, so a missing
            // cluster fails the test there.
            return rig.Host.PlatformRegisterInfoServer.RegisteredPlatforms.Single(x => x.Name == cluster).Children.Select(x => x.Name);
        }

        [Fact]
        public void RegisterFindsTheUnitsByEachIdentifierAndNamesTheMembers()
        {
            // The inactive recent entry 'kept' matches unit D by both IP and MAC.
            var rig = Lab("{ 'name': 'kept', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.4', 'macAddress': 'AA-04', 'active': false }");
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);

            // Each member names its unit differently: by IP, by board name, by alias matching the
            // host name and by MAC.
            var platforms = seeker.RegisterPlatforms(Rig.Infos(Cluster("rig", Member("'ipAddress': '127.0.1.1'"), Member("'boardName': 'BOARD_B'"),
                Member("'aliasName': 'host-c'"), Member("'macAddress': 'AA-04'"))));

            Assert.Equal(new[] { "rig" }, platforms.Select(x => x.PoName));
            // Units without a recent entry get the default name, numbered from the second one on,
            // while unit D takes the name of its recent entry.
            Assert.Equal(new[] { "DS1007 Processor Board", "DS1007 Processor Board_2", "DS1007 Processor Board_3", "kept" }, Members(rig, "rig"));
            // The configuration entry carries the serial 7003 from the unit, which RecentCluster
            // leaves empty.
            Assert.Equal("DS1007 Processor Board_3;DS1007;127.0.1.3;AA-03;7003;DS1007", rig.Host.PlatformRegisterInfoServer.RegisteredPlatforms.Single().Configuration["System_2"]);
            // The recent list records the IP that was resolved from the board name.
            Assert.Contains(rig.Recent, x => x.Name == "DS1007 Processor Board_2" && x.IPAddress == "127.0.1.2");
        }

        /// <summary>
        /// The cases are: a member sharing the cluster's name; a name taken by a DS1403 entry; a
        /// new pair that overlaps the active recent cluster in one unit; a pair equal to it; an
        /// unknown board; and an unknown IP. The last two fail without any message.
        /// </summary>
        [Theory]
        [InlineData("", "x", "'name': 'x', 'ipAddress': '127.0.1.1'", "ErrorAmbiguousNamesFound")]
        [InlineData("{ 'name': 'taken', 'platformType': 'DS1403', 'connectionType': 'NotDefined' }", "taken", "'ipAddress': '127.0.1.1'", "ErrorNameAlreadyInUse")]
        [InlineData("OLD", "new", "'ipAddress': '127.0.1.1' }, { 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.3'", "ErrorAlreadyRegisteredWithIpAdress")]
        [InlineData("OLD", "other", "'ipAddress': '127.0.1.1' }, { 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.2'", "ErrorEqualPlatformActiveButNotRegistered")]
        [InlineData("", "lost", "'boardName': 'NO_SUCH_BOARD'", null)]
        [InlineData("", "lost", "'ipAddress': '127.0.1.9'", null)]
        public void RegisterRefusesAClusterThatConflicts(string recent, string name, string member, string message)
        {
            recent = recent == "OLD" ? RecentCluster("old", true, ("a", "127.0.1.1", "AA-01"), ("b", "127.0.1.2", "AA-02")) : recent;
            var rig = Lab(recent);

            Assert.Null(rig.Seeker<DS1007Seeker>(PlatformType.DS1007).RegisterPlatforms(Rig.Infos(Cluster(name, Member(member)))));
            Assert.Empty(rig.Registered);
            // FirstOrDefault yields null when no message was raised, which is what the two null
            // cases expect.
            Assert.Equal(message, rig.Messages.FirstOrDefault());
        }

        [Fact]
        public void RegisterRefusesAnEqualClusterThatIsRegistered()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);
            seeker.RegisterPlatforms(Rig.Infos(Cluster("one", Member("'ipAddress': '127.0.1.1'"))));

            // The MAC AA-01 resolves to the same unit as the IP in cluster "one", so the clusters
            // are equal.
            Assert.Null(seeker.RegisterPlatforms(Rig.Infos(Cluster("two", Member("'macAddress': 'AA-01'")))));
            Assert.Equal(new[] { "one" }, rig.Registered);
            Assert.Equal(new[] { "ErrorEqualPlatformAlreadyRegistered" }, rig.Messages);
        }

        [Fact]
        public void StartupRestoresRecentClustersAndWaitsForOfflineUnits()
        {
            // Recent holds a cluster of two online units, two clusters whose only unit is offline
            // ("bare" also lacks a MAC), and one unit with no cluster.
            var rig = Lab(RecentCluster("rig", true, ("a", "127.0.1.1", "AA-01"), ("b", "127.0.1.2", "AA-02")) + ", "
                + RecentCluster("late", true, ("e", "127.0.1.5", "AA-05")) + ", "
                + RecentCluster("bare", true, ("f", "127.0.1.6", null)) + ", "
                + "{ 'name': 'lone', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.3', 'macAddress': 'AA-03' }");
            // The result is not kept; the startup seek alone does the registration.
            rig.Seeker<DS1007Seeker>(PlatformType.DS1007, startupSeeking: true);

            // The lone unit is registered inside a cluster named "ds1007"; the waiting clusters
            // are not registered yet.
            Assert.Equal(new[] { "rig", "ds1007" }, rig.Registered);
            Assert.Equal(new[] { "a", "b" }, Members(rig, "rig"));
            Assert.Equal(new[] { "lone" }, Members(rig, "ds1007"));
            // The two messages match the two clusters whose units are offline.
            Assert.Equal(new[] { "InfoSmartPlatformWillBeAutoRegisteredViaEvent", "InfoSmartPlatformWillBeAutoRegisteredViaEvent" }, rig.Messages);

            // Bringing the unit online registers its member without any further seeker call.
            Platform.BringOnline("127.0.1.5");
            Assert.Equal(new[] { "e" }, Members(rig, "late"));
            Platform.BringOnline("127.0.1.6");
            Assert.Equal(new[] { "f" }, Members(rig, "bare"));
        }

        [Fact]
        public void StartupWithALoneRecentUnitOfflineRestoresTheOthersAndASeekRegistersItOnceOnline()
        {
            // The lone_pb entry points at offline unit E, and two_pb at online unit A.
            var rig = Lab(Member("'name': 'lone_pb', 'ipAddress': '127.0.1.5', 'macAddress': 'AA-05'") + ", " + Member("'name': 'two_pb', 'ipAddress': '127.0.1.1', 'macAddress': 'AA-01'"));
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007, startupSeeking: true);

            Assert.True(seeker.PoActive);
            // Only the online unit is restored at startup, in cluster "ds1007".
            Assert.Equal(new[] { "two_pb" }, Members(rig, "ds1007"));
            Assert.Equal(new[] { "InfoSmartPlatformWillBeAutoRegisteredViaEvent" }, rig.Messages);

            Platform.BringOnline("127.0.1.5");
            // After E comes online, a manual seek registers it in a second default cluster,
            // "ds1007_2".
            Assert.True(seeker.SeekPlatforms(new[] { InterfaceConnectionType.NetConnection }, true));
            Assert.Equal(new[] { "lone_pb" }, Members(rig, "ds1007_2"));
        }

        [Fact]
        public void SeekRestoresMembersMissingFromARecentCluster()
        {
            // System_1 for b is inserted before System_0, and b has no entry of its own, so only
            // the configuration records that member.
            string recent = RecentCluster("rig", true, ("a", "127.0.1.1", "AA-01"))
                .Replace("'System_0'", "'System_1': 'b;DS1007;127.0.1.2;AA-02;;DS1007', 'System_0'");
            var rig = Lab(recent);
            rig.Seeker<DS1007Seeker>(PlatformType.DS1007).SeekPlatforms(new[] { InterfaceConnectionType.ConnectionTypeMarker }, true);

            // The seek restores b from the configuration alone.
            Assert.Equal(new[] { "a", "b" }, Members(rig, "rig"));
        }

        [Theory]
        [InlineData("'System_1': 'ghost;DS1007;127.0.1.2;AA-02;;DS1007'", "ErrorMissingProcessingUnitEntry")]
        [InlineData("'System_1': 'ghost;DS1007;127.0.1.2;AA-02;;DS9999'", "InfoUnsupportedPlatformVariants")]
        [InlineData("DUPLICATE", "ErrorDuplicatedRecentHardwareInformationsFound")]
        public void SeekLeavesOutBadlyConfiguredRecentClusters(string entry, string message)
        {
            string recent = RecentCluster("rig", true, ("a", "127.0.1.1", "AA-01"));
            // Besides the DUPLICATE case, a ghost DS1403 entry is placed before each entry of a,
            // both inside the cluster and at top level. DUPLICATE instead adds an inactive 'twin'
            // at a's IP.
            recent = entry == "DUPLICATE"
                ? recent + ", { 'name': 'twin', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.1', 'active': false }"
                : recent.Replace("'System_0'", entry + ", 'System_0'").Replace("{ 'name': 'a',", "{ 'name': 'ghost', 'platformType': 'DS1403' }, { 'name': 'a',");
            var rig = Lab(recent);
            rig.Seeker<DS1007Seeker>(PlatformType.DS1007).SeekPlatforms(new[] { InterfaceConnectionType.ConnectionTypeMarker }, true);

            Assert.DoesNotContain("rig", rig.Registered);
            Assert.Contains(message, rig.Messages);
        }

        [Fact]
        public void ScanListsTheOnlineUnitsOfTheSeekersFamily()
        {
            // Single holds only if the DS1202 seeker lists just the MLBX unit and ignores the
            // DS1007 family.
            var scan = Lab().Seeker<DS1202Seeker>(PlatformType.DS1202).ScanPlatforms().Single();

            // The unit's board name, MAC, IP, serial, system name and DS number appear in the scan
            // result's fields.
            Assert.Equal(("MLBX", "BB-01", "127.0.2.1", "1202001", "m", "DS1202"), (scan.BoardName, scan.MACAddress, scan.IPAddress, scan.SerialNumber, scan.SystemName, scan.DSNumber));
        }

        [Fact]
        public void ActivateRegistersAClusterOrAUnitInAClusterOfItsOwn()
        {
            var rig = Lab(RecentCluster("solo", false, ("c", "127.0.1.3", "AA-03")));
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);

            // The Split keeps only the cluster entry and drops the member entries that
            // RecentCluster appends.
            Assert.Equal("rig", seeker.ActivatePlatform(Rig.Infos(RecentCluster("rig", true, ("a", "127.0.1.1", "AA-01")).Split(", { 'name': 'a'")[0])[0]).PoName);
            // A unit outside any cluster is placed into a cluster named "DS1007".
            Assert.Equal("DS1007", seeker.ActivatePlatform(Rig.Infos("{ 'name': 'b', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.2' }")[0]).PoName);
            // Unit C is held by the inactive recent cluster "solo", so activating it yields that
            // cluster.
            Assert.Equal("solo", seeker.ActivatePlatform(Rig.Infos("{ 'name': 'c', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.3' }")[0]).PoName);
            Assert.Null(seeker.ActivatePlatform(Rig.Infos("{ 'name': 'e', 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.1.5' }")[0]));
            Assert.Equal(new[] { "b" }, Members(rig, "DS1007"));
            Assert.Equal(new[] { "InfoSmartPlatformWillBeAutoRegisteredViaEvent" }, rig.Messages);
        }

        private static string Assignment(string mode, params string[] members)
        {
            // Each member becomes a DS1007 child, so its strings must be complete property pairs.
            return "{ 'mode': '" + mode + "', 'connectionType': 'ConnectionTypeMarker', 'children': [ "
                + string.Join(", ", members.Select(m => "{ 'platformType': 'DS1007', 'connectionType': 'ConnectionTypeMarker', " + m + " }")) + " ] }";
        }

        [Fact]
        public void DistributedAssignmentRegistersTheClusterInAPlatformConnectTransaction()
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);

            string assignment = Assignment("Distributed", "'netClient': '127.0.1.1'", "'netClient': '127.0.1.2'");
            // Two net clients at online units are registered together as cluster "ds1007".
            Assert.Equal("ds1007", rig.Assign(seeker, assignment).PoName);
            Assert.Contains("PlatformConnect finished: ds1007", rig.Features.Transactions);
            // Assigning the same units again returns the existing cluster and registers nothing
            // new.
            Assert.Equal("ds1007", rig.Assign(seeker, assignment).PoName);
            Assert.Single(rig.Registered);
        }

        /// <summary>
        /// Under ByIpAddress, a board name still resolves to the registered unit but a MAC does
        /// not. Under ByMacAddress, the lowercase 'aa-01' matches AA-01 but an IP does not.
        /// </summary>
        [Theory]
        [InlineData("ByIpAddress", "'boardName': 'BOARD_A'", "rig")]
        [InlineData("ByIpAddress", "'macAddress': 'AA-01'", null)]
        [InlineData("ByMacAddress", "'macAddress': 'aa-01'", "rig")]
        [InlineData("ByMacAddress", "'ipAddress': '127.0.1.1'", null)]
        public void AssignmentByAddressNeedsTheModesIdentifierForEachMember(string mode, string member, string expected)
        {
            var rig = Lab();
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);
            seeker.RegisterPlatforms(Rig.Infos(Cluster("rig", Member("'ipAddress': '127.0.1.1'"))));

            // The null-conditional lets the failing cases compare null with null.
            Assert.Equal(expected, rig.Assign(seeker, Assignment(mode, member))?.PoName);
        }

        [Fact]
        public void AssignmentOfAUnitThatAnActiveRecentClusterHoldsFails()
        {
            var rig = Lab(RecentCluster("old", true, ("a", "127.0.1.1", "AA-01"), ("b", "127.0.1.2", "AA-02")));

            Assert.Null(rig.Assign(rig.Seeker<DS1007Seeker>(PlatformType.DS1007), Assignment("Distributed", "'netClient': '127.0.1.1'")));
            // The member error comes first, followed by the failure of the connect step.
            Assert.Equal(new[] { "ErrorProcessingUnitToAssingIsAlreadyRegisteredAsAMemberOfAnotherPlatform", "ErrorPlatformConnectedFailed" }, rig.Messages);
        }

        [Fact]
        public void RegisterInfoValidityAndDefaultNames()
        {
            // This description has no 'recent' key; the three Scalexio units differ only in DS
            // number.
            var rig = new Rig(@"{ 'units': [
                { 'ip': '127.0.3.1', 'mac': 'C1', 'dsNumber': 'DSx86_32', 'family': 'Scalexio' },
                { 'ip': '127.0.3.2', 'mac': 'C2', 'dsNumber': 'DS2511', 'family': 'Scalexio' },
                { 'ip': '127.0.3.3', 'mac': 'C3', 'dsNumber': 'DS6001', 'family': 'Scalexio' },
                { 'ip': '127.0.4.1', 'mac': 'D1', 'family': 'DsSimBoardMid' } ] }");
            var ds1007 = rig.Seeker<DS1007Seeker>(PlatformType.DS1007);
            var scalexio = rig.Seeker<ScalexioSeeker>(PlatformType.ScalexioProcessingUnit);
            var ds1403 = rig.Seeker<DS1403Seeker>(PlatformType.DS1403);

            Assert.True(ds1007.IsRegisterInfoValid(Rig.Infos(Cluster("c", Member("'aliasName': 'x'")))[0]));
            // A cluster without members is invalid.
            Assert.False(ds1007.IsRegisterInfoValid(Rig.Infos(Cluster("c"))[0]));
            // A member with only a name and no identifier is invalid.
            Assert.False(ds1007.IsRegisterInfoValid(Rig.Infos(Cluster("c", Member("'name': 'x'")))[0]));
            // The Scalexio seeker rejects a DS1007 cluster that the DS1007 seeker accepts.
            Assert.False(scalexio.IsRegisterInfoValid(Rig.Infos(Cluster("c", Member("'aliasName': 'x'")))[0]));
            Assert.Equal(("DS1007", InterfaceConnectionType.ConnectionTypeMarker), (ds1007.RegisterInfo.PlatformType, ds1007.RegisterInfo.ConnectionType));

            string pu = "{ 'platformType': 'ScalexioProcessingUnit', 'connectionType': 'ConnectionTypeMarker', 'ipAddress': '127.0.3.";
            scalexio.RegisterPlatforms(Rig.Infos("{ 'platformType': 'SCALEXIO', 'children': [ " + pu + "1' }, " + pu + "2' }, " + pu + "3' } ] }"));
            // Default member names follow the DS number: DSx86_32 gives "SCALEXIO Real-Time PC",
            // and the others keep their number. The unnamed cluster is named after the platform
            // type.
            Assert.Equal(new[] { "SCALEXIO Real-Time PC", "DS2511", "DS6001" }, Members(rig, "ScalexioProcessingUnit"));
            ds1403.RegisterPlatforms(Rig.Infos("{ 'platformType': 'DS1403Cluster', 'children': [ { 'platformType': 'DS1403', 'connectionType': 'ConnectionTypeMarker', 'macAddress': 'D1' } ] }"));
            // The member is found by MAC D1 and named "DS1403 Processor Board", and its cluster
            // gets the default name "DS1403".
            Assert.Equal(new[] { "DS1403 Processor Board" }, Members(rig, "DS1403"));
        }

        [Fact]
        public void RefreshInterfaceConnectionDropsTheWaitingClustersBeforeSeeking()
        {
            var rig = Lab(RecentCluster("late", true, ("e", "127.0.1.5", "AA-05")));
            var seeker = rig.Seeker<DS1007Seeker>(PlatformType.DS1007, startupSeeking: true);

            seeker.RefreshInterfaceConnection(false, new[] { InterfaceConnectionType.ConnectionTypeMarker });

            // The startup seek announced the waiting cluster once; the refresh drops it and seeks
            // again, which announces it a second time.
            Assert.Equal(2, rig.Messages.Count(x => x == "InfoSmartPlatformWillBeAutoRegisteredViaEvent"));
        }
    }
}
