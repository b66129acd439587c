// Stand-in for the board driver (the low-level access library of the PHS boards and net boxes).
// It lists the boards of the simulated lab the way the driver would: plug-and-play boards,
// boards registered at the driver as non-plug-and-play, and boards behind connected net boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Host;

namespace torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess
{
    public enum ConnectionType
    {
        Invalid, Automation,
        BoardConnected, Local = BoardConnected, Offline = BoardConnected,
        NetConnected, Remote = NetConnected, NetClient = NetConnected, Online = NetConnected
    }

    public class ClibAccess
    {
        public enum ClibPlatformType { undefined, ds1006, ds1007, ds5201Lh1, ds630, ds5210Bh1, ds2301nonhps, ds2303Ecu, ds1104, ds1401 }
    }

    public interface IClibPlatformInfo
    {
        int PortAddress { get; }
        uint SerialNumber { get; }
        ClibAccess.ClibPlatformType BoardType { get; }
        uint ExpansionInterfaceIndex { get; }
        string BoardName { get; }
        int BoardIndex { get; }
    }

    public interface IClibPlatformInfoList
    {
        IClibPlatformInfo GetFirstPlatformInfo();
        IClibPlatformInfo GetNextPlatformInfo(IClibPlatformInfo current);
    }

    public interface IClibAccess
    {
        void ConnectToPlatform(IClibPlatformInfo platform);
        void RemoveFromDriver();
    }

    public interface IClibAccessManagement
    {
        IClibPlatformInfoList GetAvailablePlatforms();
        IClibAccess CreateClibAccess(string purpose);
        void RegisterNonPlugPlayPlatform(ClibAccess.ClibPlatformType type, uint netBoxIndex, int portAddress, out string boardName);
        int HostAppIndex { get; }
        void RefreshInterfaceConnection();
    }

    public class ClibAccessException : Exception
    {
        public ClibAccessException(int dspErrorCode) : base("Driver error " + dspErrorCode) { DspErrorCode = dspErrorCode; }

        public int DspErrorCode { get; }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Utils
{
    /// <summary>The driver's net box connections.</summary>
    public class ConnectionManager
    {
        public static ConnectionManager Instance { get; } = new ConnectionManager();

        public IEnumerable<string> GetConnections(IClibAccessManagement access) { return Driver(access).Connections.Keys.ToList(); }

        public bool Connect(IClibAccessManagement access, string netClient, int netBoxType, out uint netBoxIndex)
        {
            return Driver(access).Connect(netClient, netBoxType, out netBoxIndex);
        }

        public bool GetNetBoxIndex(IClibAccessManagement access, string netClient, out uint netBoxIndex)
        {
            return Driver(access).Connections.TryGetValue(netClient ?? string.Empty, out netBoxIndex);
        }

        public bool GetNetClient(IClibAccessManagement access, uint netBoxIndex, out string netClient)
        {
            netClient = Driver(access).NetClientOf(netBoxIndex);
            return netClient != null;
        }

        public void Disconnect(IClibAccessManagement access, uint netBoxIndex)
        {
            BoardDriver driver = Driver(access);
            string netClient = driver.NetClientOf(netBoxIndex);
            if (netClient != null)
            {
                driver.Connections.Remove(netClient);
            }
        }

        private static BoardDriver Driver(IClibAccessManagement access) { return ((ClibAccessManagement)access).Driver; }
    }
}

namespace torneTec.PlatformManagement.Host
{
    /// <summary>An entry of the driver's list.</summary>
    public class ClibPlatformInfo : IClibPlatformInfo
    {
        public int PortAddress { get; set; }
        public uint SerialNumber { get; set; }
        public ClibAccess.ClibPlatformType BoardType { get; set; }
        public uint ExpansionInterfaceIndex { get; set; }
        public string BoardName { get; set; }
        public int BoardIndex { get; set; }
        internal LabDriverEntry Registration { get; set; }
    }

    /// <summary>The board driver over the simulated lab.</summary>
    public class BoardDriver
    {
        private readonly Lab lab;
        private readonly Dictionary<LabBoard, string> plugAndPlayNames = new Dictionary<LabBoard, string>();
        private readonly List<LabDriverEntry> registrations;
        private uint nextNetBoxIndex = 1;

        public BoardDriver(Lab lab)
        {
            this.lab = lab;
            registrations = lab.Driver.ToList();
            foreach (LabBoard board in lab.Boards.Where(x => x.PlugAndPlay))
            {
                plugAndPlayNames[board] = board.BoardName ?? MakeBoardName(board.Type);
            }
        }

        /// <summary>Connected net boxes: address and index.</summary>
        public Dictionary<string, uint> Connections { get; } = new Dictionary<string, uint>();

        /// <summary>How often the interface connection was refreshed (the driver reset).</summary>
        public int Refreshes { get; internal set; }

        public IEnumerable<IClibPlatformInfo> List(ConnectionType type)
        {
            bool bus = type != ConnectionType.NetConnected;
            bool net = type != ConnectionType.BoardConnected;
            List<IClibPlatformInfo> list = new List<IClibPlatformInfo>();
            foreach (var pair in plugAndPlayNames.Where(x => Listed(x.Key.NetBox, bus, net)))
            {
                list.Add(Info(pair.Key.Type, pair.Key.Port, pair.Key.NetBox, pair.Value, pair.Key, null));
            }

            foreach (LabDriverEntry entry in registrations.Where(x => Listed(x.NetBox, bus, net)))
            {
                LabBoard board = lab.Boards.FirstOrDefault(x => !x.PlugAndPlay && x.NetBox == entry.NetBox
                    && x.Port == entry.Port && string.Equals(x.Type, entry.Type, StringComparison.OrdinalIgnoreCase));
                list.Add(Info(entry.Type, entry.Port, entry.NetBox, entry.BoardName, board, entry));
            }

            return list;
        }

        /// <summary>Registers a board that the driver cannot find by itself; the driver names it.
        /// A plug-and-play board at that port answers with the name the driver lists for it.</summary>
        public string Register(ClibAccess.ClibPlatformType type, uint netBoxIndex, int port)
        {
            string netBox = null;
            if (netBoxIndex != 0 && (netBox = NetClientOf(netBoxIndex)) == null)
            {
                throw new ClibAccessException(2);
            }

            var plugAndPlay = plugAndPlayNames.FirstOrDefault(x => x.Key.NetBox == netBox && x.Key.Port == port
                && string.Equals(x.Key.Type, type.ToString(), StringComparison.OrdinalIgnoreCase));
            if (plugAndPlay.Value != null)
            {
                return plugAndPlay.Value;
            }

            LabDriverEntry entry = registrations.FirstOrDefault(x => x.NetBox == netBox && x.Port == port
                && string.Equals(x.Type, type.ToString(), StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                entry = new LabDriverEntry { Type = type.ToString(), Port = port, NetBox = netBox, BoardName = MakeBoardName(type.ToString()) };
                registrations.Add(entry);
            }

            return entry.BoardName;
        }

        public void Remove(ClibPlatformInfo info) { registrations.Remove(info.Registration); }

        public bool Connect(string netClient, int netBoxType, out uint netBoxIndex)
        {
            netBoxIndex = 0;
            LabNetBox box = lab.FindNetBox(netClient);
            if (box == null || box.Type != netBoxType)
            {
                return false;
            }

            if (box.Error != 0)
            {
                throw new ClibAccessException(box.Error);
            }

            if (!Connections.TryGetValue(netClient, out netBoxIndex))
            {
                netBoxIndex = nextNetBoxIndex++;
                Connections[netClient] = netBoxIndex;
            }

            return true;
        }

        public string NetClientOf(uint netBoxIndex) { return Connections.FirstOrDefault(x => x.Value == netBoxIndex).Key; }

        private bool Listed(string netBox, bool bus, bool net)
        {
            return netBox == null ? bus : net && Connections.ContainsKey(netBox);
        }

        private ClibPlatformInfo Info(string type, int port, string netBox, string name, LabBoard board, LabDriverEntry entry)
        {
            return new ClibPlatformInfo
            {
                BoardType = Enum.Parse<ClibAccess.ClibPlatformType>(type, true),
                PortAddress = port,
                SerialNumber = board?.Serial ?? 0,
                BoardIndex = board?.Index ?? 0,
                BoardName = name,
                ExpansionInterfaceIndex = netBox == null ? 0 : Connections[netBox],
                Registration = entry,
            };
        }

        private string MakeBoardName(string type)
        {
            var names = plugAndPlayNames.Values.Concat(registrations.Select(x => x.BoardName)).Concat(lab.Boards.Select(x => x.BoardName));
            int n = 1;
            while (names.Contains(type.ToUpperInvariant() + "_" + n, StringComparer.OrdinalIgnoreCase))
            {
                n++;
            }

            return type.ToUpperInvariant() + "_" + n;
        }
    }

    /// <summary>The driver's master access for one connection type.</summary>
    public class ClibAccessManagement : IClibAccessManagement, IClibPlatformInfoList
    {
        private readonly ConnectionType type;
        private List<IClibPlatformInfo> walked = new List<IClibPlatformInfo>();

        public ClibAccessManagement(BoardDriver driver, ConnectionType type, int hostAppIndex)
        {
            Driver = driver;
            this.type = type;
            HostAppIndex = hostAppIndex;
        }

        public BoardDriver Driver { get; }

        public int HostAppIndex { get; }

        public IClibPlatformInfoList GetAvailablePlatforms()
        {
            walked = Driver.List(type).ToList();
            return this;
        }

        public IClibPlatformInfo GetFirstPlatformInfo() { return walked.FirstOrDefault(); }

        public IClibPlatformInfo GetNextPlatformInfo(IClibPlatformInfo current)
        {
            return walked.SkipWhile(x => x != current).Skip(1).FirstOrDefault();
        }

        public IClibAccess CreateClibAccess(string purpose) { return new PlatformAccess(Driver); }

        public void RegisterNonPlugPlayPlatform(ClibAccess.ClibPlatformType type, uint netBoxIndex, int portAddress, out string boardName)
        {
            boardName = Driver.Register(type, netBoxIndex, portAddress);
        }

        public void RefreshInterfaceConnection() { Driver.Refreshes++; }

        private sealed class PlatformAccess : IClibAccess
        {
            private readonly BoardDriver driver;
            private ClibPlatformInfo platform;

            public PlatformAccess(BoardDriver driver) { this.driver = driver; }

            public void ConnectToPlatform(IClibPlatformInfo platform) { this.platform = (ClibPlatformInfo)platform; }

            public void RemoveFromDriver() { driver.Remove(platform); }
        }
    }
}
