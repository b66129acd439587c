/*
 * Tests the multiprocessor seeker on a rig built from a JSON lab of ds1006 boards. Each test
 * builds an MpRig, which creates the processor hardware set, ds1006 and multiprocessor seekers on
 * one host in that order. It then registers, seeks, activates or assigns systems written as JSON
 * by the Member, System and Assigned helpers. Results are read back through registered names,
 * stored register infos and the message log, which the rig reduces to message type names. Some
 * tests first register a lone board or core through the ds1006 seeker, then check how the
 * multiprocessor seeker takes it into a system.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class MultiProcessorSeekerTests
    {
        /// <summary>
        /// The string stops inside the 'recent' array; MpRig closes it with ' ] }' after any recent
        /// entries, and the topology test closes it empty. Serials 101, 102 and 103 are linked as
        /// the gigalink chain 11-12-13. 104 links to csn 99, which no board has. 105 has no
        /// gigalink, and 106 and 107 link only to each other. 201 and 202 are cores 0 and 1 of
        /// multicore system 5.
        /// </summary>
        private const string Boards = @"{ 'boards': [
            { 'type': 'ds1006', 'serial': 101, 'port': 768, 'csn': 11, 'gigalink': [ 12 ] },
            { 'type': 'ds1006', 'serial': 102, 'port': 784, 'csn': 12, 'gigalink': [ 11, 13 ] },
            { 'type': 'ds1006', 'serial': 103, 'port': 800, 'csn': 13, 'gigalink': [ 12 ] },
            { 'type': 'ds1006', 'serial': 104, 'port': 816, 'csn': 14, 'gigalink': [ 99 ] },
            { 'type': 'ds1006', 'serial': 105, 'port': 832, 'csn': 15 },
            { 'type': 'ds1006', 'serial': 106, 'port': 848, 'csn': 16, 'gigalink': [ 17 ] },
            { 'type': 'ds1006', 'serial': 107, 'port': 864, 'csn': 17, 'gigalink': [ 16 ] },
            { 'type': 'ds1006', 'serial': 201, 'port': 1024, 'cores': 2, 'core': 0, 'mcSystem': 5 },
            { 'type': 'ds1006', 'serial': 202, 'port': 1040, 'cores': 2, 'core': 1, 'mcSystem': 5 } ], 'recent': [ ";

        /// <summary>
        /// Seek and refresh calls below search only the board bus.
        /// </summary>
        private static readonly InterfaceConnectionType[] Bus = { InterfaceConnectionType.BoardConnected };

        /// <summary>
        /// A null serial or processor drops that key. So Member(768, null) is a bare board at port
        /// 768 with no 'configuration', while Member(784, "slave") adds { 'ProcessorName': 'slave'
        /// }.
        /// </summary>
        private static string Member(int port, string processor, string serial = null, string type = "ds1006DCI", string connection = "BoardConnected")
        {
            return "{ 'platformType': '" + type + "', 'connectionType': '" + connection + "', 'portAddress': " + port
                + (serial == null ? "" : ", 'serialNumber': '" + serial + "'") + (processor == null ? "" : ", 'configuration': { 'ProcessorName': '" + processor + "' }") + " }";
        }

        /// <summary>
        /// A null name leaves out 'name', so the seeker picks one. The config is pasted raw inside
        /// 'configuration', so it must be empty or JSON members such as "'EnableTopologyCheck': 1".
        /// </summary>
        private static string System(string name, string config, params string[] members)
        {
            return "{ 'platformType': 'MultiprocessorSystem', 'connectionType': 'BoardConnected'" + (name == null ? "" : ", 'name': '" + name + "'")
                + ", 'configuration': { " + config + " }, 'children': [ " + string.Join(", ", members) + " ] }";
        }

        /// <summary>
        /// The recent text is inserted between '[ ' and ' ] }', so it must be empty or a
        /// comma-separated list of JSON objects.
        /// </summary>
        private sealed class MpRig
        {
            public MpRig(string recent = "")
            {
                Rig = new Rig(Boards + recent + " ] }");
                Phs = Rig.Seeker<PhsPlatformSeeker>(PlatformType.ProcessorHardwareSet);
                Ds1006 = Rig.Seeker<DS1006Seeker>(PlatformType.ds1006DCI);
                Mp = Rig.Seeker<MultiProcessorSeeker>(PlatformType.MultiprocessorSystem);
            }

            public Rig Rig { get; }
            public PhsPlatformSeeker Phs { get; }
            public DS1006Seeker Ds1006 { get; }
            public MultiProcessorSeeker Mp { get; }

            /// <summary>
            /// Parses the system JSON and hands it to the multiprocessor seeker; the refusal tests
            /// expect null from it.
            /// </summary>
            public IEnumerable<IPlatformObject> Register(string system) { return Mp.RegisterPlatforms(Rig.Infos(system)); }

            /// <summary>
            /// Single throws unless exactly one registered info carries that name.
            /// </summary>
            public IPlatformRegisterInfo Info(string name) { return Rig.Host.PlatformRegisterInfoServer.RegisteredPlatforms.Single(x => x.Name == name); }
        }

        /// <summary>
        /// Lists the processor names in child order; the cast throws if a child's ProcessorName is
        /// not a string.
        /// </summary>
        private static IEnumerable<string> Processors(IPlatformRegisterInfo system)
        {
            return system.Children.Select(x => (string)x.Configuration["ProcessorName"]);
        }

        /// <summary>
        /// Board 768 is registered alone first, as DS1006_1, and the system takes that platform
        /// over rather than leaving a second register info. Core 1024 also pulls in 1040, the other
        /// core of system 5, with the default processor name CPU_0. Platforms and processor names
        /// both come out in port order 768, 784, 1024, 1040, not in the given order slave, master,
        /// core. With EnableTopologyCheck set, the built system has run its topology check once.
        /// </summary>
        [Fact]
        public void RegisterBuildsOneSystemOutOfNewAndRegisteredMembers()
        {
            var mp = new MpRig();
            mp.Ds1006.RegisterPlatforms(Rig.Infos(Member(768, null)));

            var system = (MultiprocessorPlatform)mp.Register(System("mp", "'EnableTopologyCheck': 1", Member(784, "slave"), Member(768, "master"), Member(1024, "core"))).Single();

            Assert.Equal(new[] { "mp" }, mp.Rig.Registered);
            Assert.Equal(new[] { "DS1006_1", "DS1006_2", "DS1006_8", "DS1006_9" }, system.Platforms.Select(x => x.PoName));
            Assert.Equal(new[] { "master", "slave", "core", "CPU_0" }, Processors(mp.Info("mp")));
            Assert.Single(mp.Rig.Host.PlatformRegisterInfoServer.RegisteredPlatforms);
            Assert.True(system.TopologyCheckEnabled);
            Assert.Equal(1, system.TopologyChecks);
        }

        /// <summary>
        /// Registering core 1024 alone also registers its sibling 1040 as DS1006_9, which is then
        /// destroyed. Registering both cores as a system must still give each core exactly once,
        /// named DS1006_8 and DS1006_9.
        /// </summary>
        [Fact]
        public void RegisterTakesACoreThatItRegistersBesideItsRegisteredSiblingOnce()
        {
            var mp = new MpRig();
            mp.Ds1006.RegisterPlatforms(Rig.Infos(Member(1024, null)));
            mp.Rig.Host.DestroyPlatform("DS1006_9", true);

            var system = (MultiprocessorPlatform)mp.Register(System("mp", "", Member(1024, "a"), Member(1040, "b"))).Single();

            Assert.Equal(new[] { "DS1006_8", "DS1006_9" }, system.Platforms.Select(x => x.PoName));
        }

        /// <summary>
        /// A requested free name is kept. If recent hardware holds an identical system, its name
        /// 'rig' wins with a warning. A name held by another recent entry falls back to the type
        /// name with a warning. With no name asked, the type name is used silently.
        /// </summary>
        [Theory]
        [InlineData("mp", "", "mp", null)]
        [InlineData("other", "IDENTICAL", "rig", "WarningIdenticalMpExistingInRecentHW")]
        [InlineData("taken", "{ 'name': 'taken', 'platformType': 'DS1104' }", "MultiprocessorSystem", "WarningMpNameInUseRegisterWithDefault")]
        [InlineData(null, "", "MultiprocessorSystem", null)]
        public void RegisterNamesTheSystem(string asked, string recent, string expected, string message)
        {
            string members = Member(768, "a") + ", " + Member(784, "b");
            // IDENTICAL becomes a recent system 'rig' of the same two members, carrying serials
            // 101 and 102, which the lab gives the boards at 768 and 784.
            recent = recent == "IDENTICAL" ? System("rig", "", Member(768, "a", "101"), Member(784, "b", "102")) : recent;
            var mp = new MpRig(recent);

            Assert.Equal(expected, mp.Register(System(asked, "", members)).Single().PoName);
            Assert.Equal(message, mp.Rig.Messages.FirstOrDefault());
        }

        /// <summary>
        /// Each members string is 'port:processor[:type]' entries split by ';', with '-' for no
        /// processor name. Every case must return null, log its message last and leave 'second'
        /// unregistered. For example, 'a' and 'A' count as duplicates, 1792 has no lab board, and
        /// 768/784 already belong to 'first'.
        /// </summary>
        [Theory]
        [InlineData("", "ErrorNoMpMembers")]
        [InlineData("816:a;832:b:DS1104", "ErrorDifferentTypes")]
        [InlineData("816:a;816:b", "ErrorDuplicatePortAddress")]
        [InlineData("832:b:DS1104", "ErrorNoSeekerFound")]
        [InlineData("816:a;832:-", "ErrorNoProcessorName")]
        [InlineData("816:a;832:A", "ErrorDuplicateProcessorNames")]
        [InlineData("816:a;832:1x", "ErrorInvalidProcessorNames")]
        [InlineData("816:a;1792:b", "FailedRegisterMpSystem")]
        [InlineData("768:a;784:b", "PlatformAlreadyRegisteredType")]
        [InlineData("816:a;800:b", "ErrorMpMemberUnavailable")]
        public void RegisterRefusesASystemThatCannotBeBuilt(string members, string message)
        {
            var mp = new MpRig();
            // 'first' holds ports 768 and 784, so the 768:a;784:b case collides with it.
            mp.Register(System("first", "", Member(768, "a"), Member(784, "b")));
            // Board 800 is registered on its own and then assigned to another experiment's
            // platform, which the 816:a;800:b case must report as unavailable.
            mp.Ds1006.RegisterPlatforms(Rig.Infos(Member(800, null)));
            var experiment = new PlatformObject(mp.Rig.Host, PlatformType.ds1006DCI, "elsewhere", new Dictionary<string, object> { ["FeatureManager"] = new FeatureManager() });
            experiment.SetAssignedPlatform(mp.Rig.Platform("DS1006_3"));
            // Clearing the log after setup keeps setup messages from satisfying the Last() check.
            torneTec.Common.MessageHandler.MessageWrapper.MessageWrapper.Log.Clear();
            // Split(':') gives x[1] as the processor and an optional x[2] as the type, so
            // '832:b:DS1104' becomes Member(832, "b", type: "DS1104"). The empty case yields no
            // members at all.
            var parts = members.Split(new[] { ';' }, global::System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(':'))
                .Select(x => Member(int.Parse(x[0]), x[1] == "-" ? null : x[1], type: x.Length > 2 ? x[2] : "ds1006DCI"));

            Assert.Null(mp.Register(System("second", "", parts.ToArray())));
            Assert.Equal(message, mp.Rig.Messages.Last());
            Assert.DoesNotContain("second", mp.Rig.Registered);
        }

        /// <summary>
        /// A NetConnected member only raises DifferntConnectionTypeError, and the system still
        /// registers.
        /// </summary>
        [Fact]
        public void RegisterWarnsOfMembersOfAnotherConnectionTypeAndGoesOn()
        {
            var mp = new MpRig();

            Assert.Single(mp.Register(System("mp", "", Member(768, "a", connection: "NetConnected"))));
            Assert.Equal(new[] { "DifferntConnectionTypeError" }, mp.Rig.Messages);
        }

        /// <summary>
        /// The recent 'rig' holds 768 (serial 101), 784 (serial 102) and an optional third member.
        /// With 1792, which has no board, nothing is restored and ErrorMpMemberUnavailable is
        /// logged. With core 1024, nothing is restored and no message is logged. With the topology
        /// check on and 816, whose gigalink points to csn 99, 'rig' is still restored but
        /// WarningTopologyCheck is logged.
        /// </summary>
        [Theory]
        [InlineData("", "", "rig", null)]
        [InlineData("", "1792", null, "ErrorMpMemberUnavailable")]
        [InlineData("", "1024", null, null)]
        [InlineData("'EnableTopologyCheck': '1'", "816", "rig", "WarningTopologyCheck")]
        public void SeekRestoresTheActiveRecentSystems(string config, string third, string expected, string message)
        {
            string members = Member(768, "a", "101") + ", " + Member(784, "b", "102") + (third == "" ? "" : ", " + Member(int.Parse(third), "c"));
            var mp = new MpRig(System("rig", config, members));

            mp.Mp.SeekPlatforms(Bus, true);

            Assert.Equal(expected, mp.Rig.Host.GetRegisteredPlatforms(x => x is MultiprocessorPlatform).SingleOrDefault()?.PoName);
            Assert.Equal(message, mp.Rig.Messages.FirstOrDefault());
        }

        /// <summary>
        /// The second request names port 1792, which has no lab board, so activation returns null
        /// instead of building a partial system.
        /// </summary>
        [Fact]
        public void ActivateBuildsTheSystemWhenEveryMemberIsThere()
        {
            var mp = new MpRig();

            var system = (MultiprocessorPlatform)mp.Mp.ActivatePlatform(Rig.Infos(System("mp", "", Member(768, "a", "101"), Member(784, "b", "102")))[0]);
            Assert.Equal(new[] { "DS1006_1", "DS1006_2" }, system.Platforms.Select(x => x.PoName));
            Assert.Null(mp.Mp.ActivatePlatform(Rig.Infos(System("mp2", "", Member(800, "a", "103"), Member(1792, "b", "999")))[0]));
        }

        /// <summary>
        /// Wraps Assigned members in a multiprocessor assignment of the given mode and applies it
        /// through Rig.Assign.
        /// </summary>
        private static IPlatformObject Assign(MpRig mp, string mode, params string[] members)
        {
            return mp.Rig.Assign(mp.Mp, "{ 'mode': '" + mode + "', 'connectionType': 'BoardConnected', 'children': [ " + string.Join(", ", members) + " ] }");
        }

        /// <summary>
        /// Unlike Member, the processor name sits at the top level as 'processorName', and a serial
        /// is always written.
        /// </summary>
        private static string Assigned(int port, string serial, string processor = null, string connection = "BoardConnected")
        {
            return "{ 'platformType': 'ds1006DCI', 'connectionType': '" + connection + "', 'portAddress': " + port + ", 'serialNumber': '" + serial + "'"
                + (processor == null ? "" : ", 'processorName': '" + processor + "'") + " }";
        }

        /// <summary>
        /// A registered 'mp' is assigned in either mode. Otherwise port mode registers a system:
        /// the recent 'rig' is reused even though it lists a third member at 800. Without 'rig', a
        /// new system gets the default name.
        /// </summary>
        [Theory]
        [InlineData("SerialNumberMode", "", "mp")]
        [InlineData("PortAddressMode", "", "mp")]
        [InlineData("PortAddressMode", "RECENT", "rig")]
        [InlineData("PortAddressMode", "NONE", "MultiprocessorSystem")]
        public void AssignmentAssignsARegisteredSystemOrRegistersOne(string mode, string setup, string expected)
        {
            var mp = new MpRig(setup == "RECENT" ? System("rig", "", Member(768, "a", "101"), Member(784, "b", "102"), Member(800, "c", "103")) : "");
            if (setup == "")
            {
                mp.Register(System("mp", "", Member(768, "a"), Member(784, "b")));
            }

            Assert.Equal(expected, Assign(mp, mode, Assigned(768, "101", "a"), Assigned(784, "102", "b")).PoName);
            // The PLATFORM_ASSIGNMENT transaction is expected exactly when the seeker had to
            // register a system, which happens in the RECENT and NONE setups.
            Assert.Equal(setup != "", mp.Rig.Features.Transactions.Contains("PLATFORM_ASSIGNMENT finished: " + expected));
        }

        /// <summary>
        /// One NetConnected member makes the assignment return null although 'mp' with the same
        /// ports is registered.
        /// </summary>
        [Fact]
        public void AssignmentWithMembersOfAnotherConnectionTypeAssignsNothing()
        {
            var mp = new MpRig();
            mp.Register(System("mp", "", Member(768, "a"), Member(784, "b")));

            Assert.Null(Assign(mp, "PortAddressMode", Assigned(768, "101"), Assigned(784, "102", connection: "NetConnected")));
        }

        /// <summary>
        /// One reset on the bus refreshes the host driver exactly once, after which
        /// CheckRefreshPlatformConnection reports true for the bus.
        /// </summary>
        [Fact]
        public void DriverResetGoesToTheProcessorHardwareSetSeeker()
        {
            var mp = new MpRig();

            mp.Mp.ResetDeviceDriver(InterfaceConnectionType.BoardConnected);

            Assert.Equal(1, mp.Rig.Host.Driver.Refreshes);
            Assert.True(mp.Mp.CheckRefreshPlatformConnection(Bus));
        }

        /// <summary>
        /// 101-103 pass as the closed chain 11-12-13. 101-102 fails because 102 also links to 13,
        /// outside the set. Adding 104 brings its link to csn 99. 105 has no link at all, and
        /// 106-107 form a second island.
        /// </summary>
        [Theory]
        [InlineData("101 102 103", true)]
        [InlineData("101 102", false)]
        [InlineData("101 102 103 104", false)]
        [InlineData("101 102 103 105", false)]
        [InlineData("101 102 103 106 107", false)]
        public void TopologyCheckNeedsAClosedConnectedGigalinkSet(string serials, bool expected)
        {
            // Each member is created from a SerialNumber creation entry alone and named after its
            // serial.
            var host = new Rig(Boards + " ] }").Host;
            var members = serials.Split(' ').Select(serial =>
            {
                var creation = new PlatformCreationInfo();
                creation.AddCreationInfo("SerialNumber", uint.Parse(serial));
                return host.CreateNamedPlatform(PlatformType.ds1006DCI, creation, serial);
            });

            // ToList runs the lazy Select once, so each platform is created a single time before
            // the check.
            Assert.Equal(expected, MPTopologyHelper.CheckMPTopology(members.ToList()));
        }
    }
}
