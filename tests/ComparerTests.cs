/*
 * Tests three register-info comparers on hand-built infos. These are the single-platform comparer
 * for each assignment mode, the multiprocessor comparer on member lists, and the member comparer
 * by serial number or port address. Each case builds a fixed registered info and a second info
 * that differs in chosen fields, then checks Equals. Further checks confirm that a changed
 * connection type or type, and a null argument, give false.
 */
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

// The stand-in host keeps one message log and one lab for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformSeekers.Tests
{
    public class ComparerTests
    {
        /// <summary>
        /// Fields not passed keep their defaults, so SerialNumber, BoardName and IPAddress may be
        /// null in the cases below.
        /// </summary>
        private static PlatformRegisterInfo Board(InterfaceConnectionType connection, string serial, string boardName, int port, string ip = null)
        {
            return new PlatformRegisterInfo
            {
                PlatformType = "ds1006DCI", ConnectionType = connection, SerialNumber = serial,
                BoardName = boardName, PortAddress = port, IPAddress = ip,
            };
        }

        [Theory]
        [InlineData(AssignmentMode.AssignIdentical, InterfaceConnectionType.BoardConnected, "11", null, 0, null, true)]
        [InlineData(AssignmentMode.AssignIdentical, InterfaceConnectionType.BoardConnected, "12", "B1", 0x300, null, false)]
        [InlineData(AssignmentMode.AssignEqual, InterfaceConnectionType.BoardConnected, null, "B1", 0, null, true)]
        [InlineData(AssignmentMode.AssignEqual, InterfaceConnectionType.BoardConnected, null, "B2", 0x300, null, false)]
        [InlineData(AssignmentMode.AssignEqual, InterfaceConnectionType.BoardConnected, null, null, 0x300, null, true)]
        [InlineData(AssignmentMode.AssignEqual, InterfaceConnectionType.BoardConnected, null, null, 0x310, null, false)]
        [InlineData(AssignmentMode.Static, InterfaceConnectionType.BoardConnected, null, null, 0x300, null, true)]
        [InlineData(AssignmentMode.Static, InterfaceConnectionType.NetConnected, null, null, 0x300, "127.0.0.6", false)]
        [InlineData(AssignmentMode.Static, InterfaceConnectionType.NetConnected, null, null, 0x300, "127.0.0.5", true)]
        [InlineData(AssignmentMode.UseEqualPlatform, InterfaceConnectionType.NetConnected, null, "B9", 0x310, "127.0.0.5", true)]
        [InlineData(AssignmentMode.UseEqualPlatform, InterfaceConnectionType.BoardConnected, null, "B9", 0x300, null, false)]
        [InlineData(AssignmentMode.UseImmediatelyAvailable, InterfaceConnectionType.BoardConnected, null, null, 0x310, null, true)]
        [InlineData(AssignmentMode.NoAssignment, InterfaceConnectionType.BoardConnected, "11", "B1", 0x300, null, false)]
        public void PlatformRegisterInfoComparerMatchesTheBoardTheModeAsksFor(AssignmentMode mode, InterfaceConnectionType connection, string serial, string boardName, int port, string ip, bool expected)
        {
            var registered = Board(connection, "11", "B1", 0x300, connection == InterfaceConnectionType.NetConnected ? "127.0.0.5" : null);
            var comparer = new PlatformRegisterInfoComparer(mode);
            var asked = Board(connection, serial, boardName, port, ip);

            Assert.Equal(expected, comparer.Equals(registered, asked));
            // Moving the asked info to the other connection type must break the match in every
            // mode tested.
            asked.ConnectionType = connection == InterfaceConnectionType.NetConnected ? InterfaceConnectionType.BoardConnected : InterfaceConnectionType.NetConnected;
            Assert.False(comparer.Equals(registered, asked));
            Assert.False(comparer.Equals(registered, null));
            // Two nulls count as equal, and a single null as unequal.
            Assert.True(comparer.Equals(null, null));
        }

        /// <summary>
        /// Members take the system's connection type and have no board name.
        /// </summary>
        private static PlatformRegisterInfo System(InterfaceConnectionType connection, params (string serial, int port)[] members)
        {
            var system = new PlatformRegisterInfo { PlatformType = "MultiprocessorSystem", ConnectionType = connection };
            foreach (var member in members)
            {
                system.AddChild(Board(connection, member.serial, null, member.port));
            }

            return system;
        }

        [Fact]
        public void MpPlatformRegisterInfoComparerMatchesMembersOneToOneInAnyOrder()
        {
            var comparer = new MpPlatformRegisterInfoComparer();
            // The registered system has members (1, 0x300) and (2, 0x310). Reversed order still
            // matches. The other connection type, one member fewer, member 1 twice, or serial 3 in
            // place of 2 all fail, so each registered member needs its own distinct partner.
            var registered = System(InterfaceConnectionType.BoardConnected, ("1", 0x300), ("2", 0x310));

            Assert.True(comparer.Equals(registered, System(InterfaceConnectionType.BoardConnected, ("2", 0x310), ("1", 0x300))));
            Assert.False(comparer.Equals(registered, System(InterfaceConnectionType.NetConnected, ("1", 0x300), ("2", 0x310))));
            Assert.False(comparer.Equals(registered, System(InterfaceConnectionType.BoardConnected, ("1", 0x300))));
            Assert.False(comparer.Equals(registered, System(InterfaceConnectionType.BoardConnected, ("1", 0x300), ("1", 0x300))));
            Assert.False(comparer.Equals(registered, System(InterfaceConnectionType.BoardConnected, ("1", 0x300), ("3", 0x310))));
            Assert.False(comparer.Equals(null, registered));
        }

        [Theory]
        [InlineData(AssignmentMode.SerialNumberMode, "11", 0x310, true)]
        [InlineData(AssignmentMode.SerialNumberMode, "12", 0x300, false)]
        [InlineData(AssignmentMode.PortAddressMode, "", 0x300, true)]
        [InlineData(AssignmentMode.PortAddressMode, "11", 0x310, false)]
        public void MpMemberAssignmentRegisterInfoComparerMatchesBySerialOrPort(AssignmentMode mode, string serial, int port, bool expected)
        {
            // The registered board is BoardConnected and the other NetConnected, yet matches
            // occur, so this comparer does not require equal connection types. SerialNumberMode
            // matches serial 11 even at port 0x310 and rejects serial 12. PortAddressMode matches
            // port 0x300 with an empty serial and rejects 0x310 even with serial 11.
            var comparer = new MpMemberAssignmentRegisterInfoComparer(mode);
            var registered = Board(InterfaceConnectionType.BoardConnected, "11", "B1", 0x300);
            var other = Board(InterfaceConnectionType.NetConnected, serial, null, port);

            Assert.Equal(expected, comparer.Equals(registered, other));
            // Changing only the type to DS1104 ends the match, and so does a null.
            other.PlatformType = "DS1104";
            Assert.False(comparer.Equals(registered, other));
            Assert.False(comparer.Equals(registered, null));
        }
    }
}
