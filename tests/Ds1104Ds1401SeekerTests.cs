/*
 * Tests the bus-based DS1104 seeker and the net-based DS1401 seeker in labs described as JSON. The
 * tests cover seeking, registering by hand, activation, restoring recent units and assignment.
 * Most DS1401 tests share the Units lab, with two units behind one net box, and append their own
 * recent list. rig.Registered, rig.Recent, rig.Messages and the recorded transactions show the
 * outcome.
 */
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class Ds1104Ds1401SeekerTests
    {
        private static readonly InterfaceConnectionType[] Bus = { InterfaceConnectionType.BUS };
        private static readonly InterfaceConnectionType[] Net = { InterfaceConnectionType.Net };

        [Fact]
        public void Ds1104BusSeekRegistersNewBoardsAndKeepsUnidentifiedOnesOutOfRecent()
        {
            // The lab has board 4001 at port 0 and a driver entry at the same port named OLD.
            var rig = new Rig("{ 'boards': [ { 'type': 'ds1104', 'serial': 4001, 'port': 0 } ], 'driver': [ { 'type': 'ds1104', 'port': 0, 'boardName': 'OLD' } ] }");
            var seeker = rig.Seeker<DS1104Seeker>(PlatformType.DS1104);

            Assert.True(seeker.SeekPlatforms(Bus, true));
            seeker.SeekPlatforms(Bus, true);

            // After two seeks each name appears once. OLD is registered, but only DS1104_1 enters
            // the recent list.
            Assert.Equal(new[] { "DS1104_1", "OLD" }, rig.Registered);
            Assert.Equal(new[] { "DS1104_1" }, rig.Recent.Select(x => x.Name));
        }

        [Fact]
        public void Ds1104IsNotRegisterableByHand()
        {
            // With no boards at all, the seeker offers no register info, and RegisterPlatforms
            // gives null both for an empty list and for a well-formed DS1104 bus info.
            var seeker = new Rig("{}").Seeker<DS1104Seeker>(PlatformType.DS1104);

            Assert.False(seeker.IsRegisterable);
            Assert.Null(seeker.RegisterInfo);
            Assert.Null(seeker.RegisterPlatforms(new IPlatformRegisterInfo[0]));
            Assert.Null(seeker.RegisterPlatforms(Rig.Infos("{ 'platformType': 'DS1104', 'connectionType': 'BUS', 'portAddress': 0 }")));
        }

        /// <summary>
        /// Serial 4001 is assigned as DS1104_1 even without an earlier seek. No board has serial
        /// 4009, so the read-only transaction is cancelled. The expected strings pair the type name
        /// FeatureReadOnly with the outcome text that TransactionHelper passes to EndTransaction;
        /// for example, FinishTransaction with names [DS1104_1] passes "finished: DS1104_1".
        /// </summary>
        [Theory]
        [InlineData("4001", false, "DS1104_1", "FeatureReadOnly finished: DS1104_1")]
        [InlineData("4009", true, null, "FeatureReadOnly cancelled")]
        public void Ds1104AssignmentRescansTheBusInAReadOnlyTransaction(string serial, bool seekFirst, string assigned, string transaction)
        {
            var rig = new Rig("{ 'boards': [ { 'type': 'ds1104', 'serial': 4001, 'port': 0 } ] }");
            var seeker = rig.Seeker<DS1104Seeker>(PlatformType.DS1104);
            if (seekFirst)
            {
                seeker.SeekPlatforms(Bus, true);
            }

            var platform = rig.Assign(seeker, "{ 'mode': 'AssignIdentical', 'connectionType': 'BUS', 'serialNumber': '" + serial + "' }");

            Assert.Equal(assigned, platform?.PoName);
            Assert.Contains(transaction, rig.Features.Transactions);
        }

        private const string Units = @"{ 'boards': [
            { 'type': 'ds1401', 'serial': 5001, 'port': 0, 'boardName': 'MABX_A', 'netBox': '127.0.0.40' },
            { 'type': 'ds1401', 'serial': 5002, 'port': 0, 'boardName': 'MABX_B', 'netBox': '127.0.0.40' } ],
          'netBoxes': [ { 'address': '127.0.0.40', 'type': 2 } ], 'recent': ";

        private static string Recent(string name, string serial, string ip, bool active = true, string connection = "Net")
        {
            // bool.ToString gives True or False, so ToLower turns it into the JSON literal true or
            // false.
            return "{ 'name': '" + name + "', 'platformType': 'DS1401', 'connectionType': '" + connection + "', 'serialNumber': '" + serial + "', 'ipAddress': '" + ip + "', 'active': " + active.ToString().ToLower() + " }";
        }

        [Fact]
        public void Ds1401NetSeekReadsTheUnitsBehindAConnectedBox()
        {
            // The recent entry for serial 5002 is inactive. After the seek only MABX_A is
            // registered, and neither MABX_B nor the name off appears.
            var rig = new Rig(Units + "[ " + Recent("off", "5002", "127.0.0.40", false) + " ] }");
            var seeker = rig.Seeker<DS1401Seeker>(PlatformType.DS1401);
            rig.Connect("127.0.0.40", 2);

            seeker.SeekPlatforms(Net, true);

            Assert.Equal(new[] { "MABX_A" }, rig.Registered);
        }

        [Fact]
        public void Ds1401NetSeekWithoutConnectionTriesTheActiveRecentUnitsInTurn()
        {
            var rig = new Rig(Units + "[ " + Recent("gone", "6001", "127.0.0.41") + ", " + Recent("unitA", "5001", "127.0.0.40") + " ] }");
            rig.Seeker<DS1401Seeker>(PlatformType.DS1401).SeekPlatforms(Net, true);

            Assert.Equal(new[] { "unitA", "MABX_B" }, rig.Registered);
        }

        [Fact]
        public void Ds1401RegisterConnectsOnceAndNamesTheUnits()
        {
            // The inactive recent entry still gives serial 5002 the name unitB. The first
            // RegisterPlatforms call returns both units of the box from a single info. The second,
            // for the same address, returns null and leaves one
            // PlatformAlreadyRegisteredSerialNumber message per unit.
            var rig = new Rig(Units + "[ " + Recent("unitB", "5002", "127.0.0.40", false) + " ] }");
            var seeker = rig.Seeker<DS1401Seeker>(PlatformType.DS1401);
            var infos = Rig.Infos("{ 'platformType': 'DS1401', 'connectionType': 'Net', 'ipAddress': '127.0.0.40' }", "{ 'platformType': 'DS1401', 'connectionType': 'Net', 'ipAddress': '127.0.0.40' }");

            Assert.Equal(new[] { "MABX_A", "unitB" }, seeker.RegisterPlatforms(infos.Take(1)).Select(x => x.PoName));
            Assert.Null(seeker.RegisterPlatforms(infos.Skip(1)));
            Assert.Equal(new[] { "PlatformAlreadyRegisteredSerialNumber", "PlatformAlreadyRegisteredSerialNumber" }, rig.Messages);
        }

        [Fact]
        public void Ds1401RecentRestoreRegistersNetUnitsAndWarnsForBusUnits()
        {
            // busUnit uses the Bus connection and an empty address. With the available seek off,
            // restoring unitA still registers the box's other unit as MABX_B, and the bus entry
            // yields only WarningMABXINotSupported.
            var rig = new Rig(Units + "[ " + Recent("unitA", "5001", "127.0.0.40") + ", " + Recent("busUnit", "7001", "", true, "Bus") + " ] }");
            rig.Seeker<DS1401Seeker>(PlatformType.DS1401, Rig.Configuration("<SeekAvailablePlatforms>0</SeekAvailablePlatforms>")).SeekPlatforms(Net, true);

            Assert.Equal(new[] { "unitA", "MABX_B" }, rig.Registered);
            Assert.Equal(new[] { "WarningMABXINotSupported" }, rig.Messages);
        }

        [Fact]
        public void Ds1401ActivateNeedsSerialAndBoxIndexToMatch()
        {
            var rig = new Rig(Units + "[] }");
            var seeker = rig.Seeker<DS1401Seeker>(PlatformType.DS1401);
            rig.Connect("127.0.0.40", 2);

            // Both infos point at the connected box. Only serial 5002, which the box holds, yields
            // a platform, and it is named after the info; serial 5009 yields null.
            Assert.Equal("mine", seeker.ActivatePlatform(Rig.Infos("{ 'name': 'mine', 'platformType': 'DS1401', 'connectionType': 'Net', 'ipAddress': '127.0.0.40', 'serialNumber': '5002' }")[0]).PoName);
            Assert.Null(seeker.ActivatePlatform(Rig.Infos("{ 'name': 'other', 'platformType': 'DS1401', 'connectionType': 'Net', 'ipAddress': '127.0.0.40', 'serialNumber': '5009' }")[0]));
        }

        [Theory]
        [InlineData("{ 'mode': 'UseImmediatelyAvailable', 'connectionType': 'Net', 'netClient': '127.0.0.40' }", "MABX_A", null)]
        [InlineData("{ 'mode': 'UseEqualPlatform', 'connectionType': 'Net', 'netClient': '127.0.0.40' }", "MABX_A", null)]
        [InlineData("{ 'mode': 'UseEqualPlatform', 'connectionType': 'Net' }", null, "ErrorIpAddressNotSetForAssignmetModeUseEqualPlatform")]
        public void Ds1401AssignmentRegistersTheUnitAtTheNetClient(string assignment, string assigned, string message)
        {
            var rig = new Rig(Units + "[] }");
            var seeker = rig.Seeker<DS1401Seeker>(PlatformType.DS1401);

            Assert.Equal(assigned, rig.Assign(seeker, assignment)?.PoName);
            Assert.Equal(message, rig.Messages.FirstOrDefault(x => x.StartsWith("Error")));
        }
    }
}
