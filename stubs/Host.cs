// Stand-in for the host program's platform management: the platform object manager that holds
// the seekers and the registered platform objects, the name server, the register-info server
// with its recent hardware, the feature manager and the assignment manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using torneTec.Common.Foundation.Core;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.MessageHandling;

namespace torneTec.PlatformManagement.Host
{
    public class PlatformObjectManager : IPlatformObjectManager2, IPlatformObjectAccessInternal
    {
        private readonly List<IPlatformObject> seekers = new List<IPlatformObject>();
        private readonly List<PlatformObject> registered = new List<PlatformObject>();
        private readonly Dictionary<ConnectionType, ClibAccessManagement> masters = new Dictionary<ConnectionType, ClibAccessManagement>();

        /// <summary>Starts the host on a lab: the stand-ins answer from it, and what an earlier host recorded is gone.</summary>
        public PlatformObjectManager(Lab lab)
        {
            Lab.Current = lab;
            MessageWrapper.Log.Clear();
            Platform.Waiting.Clear();
            MessageDispatcher.Clear();
            Driver = new BoardDriver(lab);
            PlatformNameServer = new NameServer(this);
            PlatformRegisterInfoServer = new RegisterInfoServer(lab.Recent);
        }

        public BoardDriver Driver { get; }
        public IAssignmentManager AssignmentManager { get; } = new AssignmentManager();
        public IPlatformNameServer PlatformNameServer { get; }
        public IPlatformRegisterInfoServer PlatformRegisterInfoServer { get; }

        public void AddSeeker(IPlatformObject seeker) { seekers.Add(seeker); }

        public IEnumerable<IPlatformObject> GetRegisteredPlatforms(Func<IPlatformObject, bool> filter)
        {
            return registered.Where(x => filter == null || filter(x)).ToList<IPlatformObject>();
        }

        public IEnumerable<IPlatformObject> GetPlatformObjects(PlatformObjectType type, Func<IPlatformObject, bool> filter)
        {
            return seekers.Where(x => filter == null || filter(x)).ToList();
        }

        public void DestroyPlatform(string name, bool removeRegisterInfo)
        {
            PlatformObject platform = registered.FirstOrDefault(x => x.PoName == name);
            if (platform != null)
            {
                registered.Remove(platform);
                if (removeRegisterInfo && platform.RegisterInfo != null)
                {
                    PlatformRegisterInfoServer.RemoveRegisterInfo(new[] { platform.RegisterInfo }, false);
                }
            }
        }

        public IPlatformObject CreateNamedPlatform(PlatformType type, IPlatformCreationInfo creationInfo, string name)
        {
            PlatformObject platform = type == PlatformType.MultiprocessorSystem
                ? new MultiprocessorPlatform(this, name)
                : new PlatformObject(this, type, name, (creationInfo as PlatformCreationInfo)?.CreationInfo);
            registered.Add(platform);
            return platform;
        }

        public void TransformPlatforms(IPlatformObject target, IPlatformObject platform) { registered.Remove(platform as PlatformObject); }

        public IEnumerable<IClibPlatformInfo> GetAvailablePlatformsFromClib(ConnectionType type, bool refresh) { return Driver.List(type); }

        public IClibAccessManagement GetMasterClibAccessManagement(ConnectionType type)
        {
            if (!masters.TryGetValue(type, out ClibAccessManagement master))
            {
                master = masters[type] = new ClibAccessManagement(Driver, type, masters.Count + 1);
            }

            return master;
        }

        public IEnumerable<IClibPlatformInfo> AvailableBusPlatforms { get { return Driver.List(ConnectionType.BoardConnected); } }
        public IEnumerable<IClibPlatformInfo> AvailableNetPlatforms { get { return Driver.List(ConnectionType.NetConnected); } }

        internal bool IsRegisteredTopLevel(PlatformObject platform) { return registered.Contains(platform); }

        /// <summary>The registered platforms and the members of registered multiprocessor systems.</summary>
        internal IEnumerable<PlatformObject> AllPlatforms()
        {
            return registered.Concat(registered.OfType<MultiprocessorPlatform>().SelectMany(x => x.Platforms.Cast<PlatformObject>()));
        }
    }

    /// <summary>A platform object: what its creation info and its board in the lab say.</summary>
    public class PlatformObject : IPlatformObject, IPlatformInformation, IPlatformRegister, IMCInformation, IPlatformAssignment2
    {
        private readonly Dictionary<PlatformInformation, object> information = new Dictionary<PlatformInformation, object>();
        private readonly LabBoard board;

        public PlatformObject(PlatformObjectManager host, PlatformType type, string name, IDictionary<string, object> creationInfo)
        {
            Host = host;
            ProvidedPlatformType = type;
            PoName = name;
            CreationInfo = creationInfo ?? new Dictionary<string, object>();
            Take("PortAddress", PlatformInformation.PortAddress);
            Take("SerialNumber", PlatformInformation.SerialNumber);
            Take("BoardName", PlatformInformation.BoardName);
            Take("ConnectionType", PlatformInformation.ConnectionType);
            Take("NetClient", PlatformInformation.IpAddress);
            if (CreationInfo.TryGetValue("DeviceHandle", out object handle) && handle is PlatformHandle device && device.Units.Any() && device.Units[0].BoardName != null)
            {
                information[PlatformInformation.BoardName] = device.Units[0].BoardName;
            }

            board = Lab.Current.FindBoard(information.TryGetValue(PlatformInformation.SerialNumber, out object serial) ? (uint)serial : 0);
            if (board != null)
            {
                information[PlatformInformation.CSN] = board.Csn;
                if (board.Gigalink != null)
                {
                    information[PlatformInformation.GigalinkPartners] = board.Gigalink.ToList();
                }

                if (InstanceIsMCDevice())
                {
                    information[PlatformInformation.MCSystemNumber] = board.McSystem;
                }
            }
        }

        public PlatformObjectManager Host { get; }
        public string PoName { get; }
        public PlatformType ProvidedPlatformType { get; }
        public IDictionary<string, object> CreationInfo { get; }
        public IPlatformRegisterInfo RegisterInfo { get; private set; }
        public IAssignmentInfo AssignmentInfo { get; set; }
        public IPlatformObject AssignedPlatform { get; private set; }

        public object GetPlatformInformation(PlatformInformation key) { return information.TryGetValue(key, out object value) ? value : null; }
        public bool HasPlatformInformation(PlatformInformation key) { return information.ContainsKey(key); }

        public void Register(IPlatformRegisterInfo info) { RegisterInfo = info; }

        /// <summary>The experiment's platform takes the platform; it belongs to the experiment's feature manager then.</summary>
        public void SetAssignedPlatform(IPlatformObject platform)
        {
            AssignedPlatform = platform;
            if (platform is PlatformObject assigned)
            {
                assigned.AssignedIn = CreationInfo.TryGetValue("FeatureManager", out object featureManager) ? featureManager as IFeatureManager : null;
            }
        }

        /// <summary>The feature manager of the experiment that the platform is assigned to, if any.</summary>
        internal IFeatureManager AssignedIn { get; private set; }

        public long GetNumberOfAvailableCores() { return board?.Cores ?? 1; }
        public long GetCurrentCoreNumber() { return board?.Core ?? 0; }
        public long GetTotalNumberOfCores() { return board?.TotalCores ?? GetNumberOfAvailableCores(); }
        public bool InstanceIsMCDevice() { return GetTotalNumberOfCores() > 1; }

        private void Take(string key, PlatformInformation target)
        {
            if (CreationInfo.TryGetValue(key, out object value) && value != null)
            {
                information[target] = value;
            }
        }
    }

    /// <summary>A multiprocessor system: a platform object that holds its members.</summary>
    public class MultiprocessorPlatform : PlatformObject, IMPConfiguration
    {
        public MultiprocessorPlatform(PlatformObjectManager host, string name)
            : base(host, PlatformType.MultiprocessorSystem, name, null)
        {
        }

        public IMPPlatformList Platforms { get; } = new MemberList();
        public bool TopologyCheckEnabled { get; set; }

        /// <summary>How often the system's topology check ran.</summary>
        public int TopologyChecks { get; private set; }

        public void CheckMpTopology() { TopologyChecks++; }

        private sealed class MemberList : List<IPlatformObject>, IMPPlatformList
        {
            public void Insert(IPlatformObject platform) { Add(platform); }
        }
    }

    public class NameServer : IPlatformNameServer
    {
        private readonly PlatformObjectManager host;

        public NameServer(PlatformObjectManager host) { this.host = host; }

        public string GetDefaultName(PlatformType type) { return type.ToString(); }

        public string CreateTemporaryPlatformName(string baseName, Func<string, bool> isFree)
        {
            string name = baseName;
            for (int i = 2; !isFree(name) || IsPlatformNameInUse(name); i++)
            {
                name = baseName + "_" + i;
            }

            return name;
        }

        public bool IsPlatformNameInUse(string name)
        {
            return host.AllPlatforms().Any(x => string.Equals(x.PoName, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Matches register infos by type, connection type, identity and members.</summary>
    public class RegisterInfoComparer : IEqualityComparer<IPlatformRegisterInfo>
    {
        public bool Equals(IPlatformRegisterInfo x, IPlatformRegisterInfo y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return x.PlatformType == y.PlatformType && x.ConnectionType == y.ConnectionType && x.PortAddress == y.PortAddress
                && Same(x.SerialNumber, y.SerialNumber) && Same(x.IPAddress, y.IPAddress)
                && x.Children.Count() == y.Children.Count() && x.Children.All(a => y.Children.Any(b => Equals(a, b)));
        }

        public int GetHashCode(IPlatformRegisterInfo obj) { return obj.PlatformType?.GetHashCode() ?? 0; }

        private static bool Same(string a, string b) { return string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b) || a == b; }
    }

    public class RegisterInfoServer : IPlatformRegisterInfoServer
    {
        private readonly List<IPlatformRegisterInfo> registered = new List<IPlatformRegisterInfo>();
        private readonly RecentHardwareList recent;

        public RegisterInfoServer(IEnumerable<IPlatformRegisterInfo> recentHardware) { recent = new RecentHardwareList(Comparer, recentHardware); }

        public IEqualityComparer<IPlatformRegisterInfo> Comparer { get; } = new RegisterInfoComparer();
        public IEnumerable<IPlatformRegisterInfo> RegisteredPlatforms { get { return registered.ToList(); } }
        public IRecentHardware RecentHardware { get { return recent; } }

        public void AddRegisterInfo(IEnumerable<IPlatformRegisterInfo> infos, bool updateRecent = true)
        {
            foreach (IPlatformRegisterInfo info in infos.ToList())
            {
                registered.Add(info);
                if (updateRecent)
                {
                    info.Active = true;
                    recent.Put(info);
                }
            }
        }

        public void RemoveRegisterInfo(IEnumerable<IPlatformRegisterInfo> infos, bool updateRecent)
        {
            foreach (IPlatformRegisterInfo info in infos.ToList())
            {
                registered.RemoveAll(x => Comparer.Equals(x, info));
            }
        }

        public bool ContainsRegisterInfo(IPlatformRegisterInfo info) { return info != null && registered.Any(x => Comparer.Equals(x, info)); }
    }

    public class RecentHardwareList : IRecentHardware
    {
        private readonly IEqualityComparer<IPlatformRegisterInfo> comparer;
        private readonly List<IPlatformRegisterInfo> items;

        public RecentHardwareList(IEqualityComparer<IPlatformRegisterInfo> comparer, IEnumerable<IPlatformRegisterInfo> items)
        {
            this.comparer = comparer;
            this.items = items.ToList();
        }

        /// <summary>The items of the given types, active or not; null means all types.</summary>
        public IEnumerable<IPlatformRegisterInfo> GetItems(IEnumerable<PlatformType> types, bool includeInactive = true)
        {
            return items.Where(x => types == null || types.Any(t => t.ToString() == x.PlatformType)).ToList();
        }

        public void AddItems(IEnumerable<IPlatformRegisterInfo> newItems)
        {
            foreach (IPlatformRegisterInfo item in newItems.ToList())
            {
                Put(item);
            }
        }

        public void UpdateItems(IEnumerable<IPlatformRegisterInfo> changed) { AddItems(changed.Where(x => !items.Contains(x))); }

        /// <summary>Keeps the item in place of an item of the same type with its name or identity.</summary>
        internal void Put(IPlatformRegisterInfo item)
        {
            items.RemoveAll(x => x == item || (x.PlatformType == item.PlatformType
                && (string.Equals(x.Name, item.Name, StringComparison.OrdinalIgnoreCase) || comparer.Equals(x, item))));
            items.Add(item);
        }
    }

    public class FeatureManager : IFeatureManager
    {
        private readonly object settings = new PlatformManagementSettings();

        /// <summary>The transactions in the order they started and ended.</summary>
        public List<string> Transactions { get; } = new List<string>();

        public bool StartTransaction(string type)
        {
            Transactions.Add(type + " started");
            return true;
        }

        public void EndTransaction(string type, string outcome) { Transactions.Add(type + " " + outcome); }

        public object GetFeature(object key) { return Equals(key, PlatformManagementConstants.PlatformManagementSettingsProvider) ? settings : null; }

        private sealed class PlatformManagementSettings : IPlatformManagementSettingsInternal { }
    }

    /// <summary>A feature manager of a product that provides product settings.</summary>
    public class ProductSettingsFeatureManager : FeatureManager, IProductSettingsProviderInternal { }

    /// <summary>An experiment's assignment of a platform, as the assignment source describes it.</summary>
    public class AssignmentInfo : IAssignmentInfo
    {
        public AssignmentMode Mode { get; set; }
        public string PlatformType { get; set; }
        public string BoardName { get; set; }
        public int PortAddress { get; set; }
        public InterfaceConnectionType ConnectionType { get; set; }
        public string NetClient { get; set; }
        public string SerialNumber { get; set; }
        public string AliasName { get; set; }
        public string MACAddress { get; set; }
        public string ProcessorName { get; set; }
        public List<AssignmentInfo> Children { get; set; } = new List<AssignmentInfo>();

        IEnumerable<IAssignmentInfo> IAssignmentInfo.Children { get { return Children; } }

        public static AssignmentInfo Parse(string json, PlatformType type)
        {
            AssignmentInfo info = JsonSerializer.Deserialize<AssignmentInfo>(json, Lab.Json);
            info.PlatformType = info.PlatformType ?? type.ToString();
            return info;
        }
    }

    public class AssignmentManager : IAssignmentManager
    {
        /// <summary>Reads the assignment from its source: JSON text or a stream of it.</summary>
        public IAssignmentInfo CreateAssignmentInfoFromSource(PlatformType type, object stream)
        {
            string text = stream is Stream s ? new StreamReader(s).ReadToEnd() : stream.ToString();
            return AssignmentInfo.Parse(text, type);
        }
    }
}
