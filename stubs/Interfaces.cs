// Stand-in for the host platform management's interface definitions: the types through which
// the host and the seekers talk to each other.
using System;
using System.Collections.Generic;
using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformManagement.Automation
{
    public enum PlatformType
    {
        ProcessorHardwareSet, ds1006DCI, Mds = ds1006DCI, ds1007SCALEXIOLabBox, HPSADLH1xxx, ds630ECU, HPSADSH1xxx,
        DS1104, DS1401, PhsDug, PhsLight, ShPlatform, ScalexioProcessingUnit, SCALEXIO, ETKm, LAB, SCALEXIOtwelve,
        SimphonyPark, MultiprocessorSystem, VEOS, DS1007, DS1202, DS1403
    }

    public static class PlatformManagementPlatformTypes
    {
        public const string DS1007 = "DS1007";
        public const string DS1202 = "DS1202";
        public const string DS1403 = "DS1403";
        public const string DS1007CLUSTER = "DS1007Cluster";
        public const string DS1202CLUSTER = "DS1202Cluster";
        public const string DS1403CLUSTER = "DS1403Cluster";
        public const string SCALEXIOCLUSTER = "SCALEXIO";
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    public enum InterfaceConnectionType
    {
        NotDefined, All,
        BoardConnected, BUS = BoardConnected, Bus = BoardConnected, Local = BoardConnected, OffLine = BoardConnected,
        NetConnected, ENET = NetConnected, Net = NetConnected, OnLine = NetConnected,
        NetConnection, ConnectionTypeMarker, NetworkHardware
    }

    public enum AssignmentMode
    {
        Undefined, NoAssignment, AssignIdentical, AssignEqual, Static, UseEqualPlatform, UseImmediatelyAvailable,
        ByIpAddress, ByMacAddress, ByPlatformType, NotApplicable, Distributed, PortAddressMode, SerialNumberMode
    }

    public enum PlatformInformation { PortAddress, ConnectionType, IpAddress, SerialNumber, BoardName, CSN, GigalinkPartners, MCSystemNumber }

    public enum PlatformObjectType { PlatformSeeker, ConfigurationProvider }

    public enum ErrorStates { NO_ERROR }

    public enum WizardPurpose { Register }

    public interface IPlatformObject
    {
        string PoName { get; }
        PlatformType ProvidedPlatformType { get; }
    }

    public interface IPlatformInformation
    {
        object GetPlatformInformation(PlatformInformation information);
        bool HasPlatformInformation(PlatformInformation information);
    }

    /// <summary>The platform information of a platform object that is typed as IPlatformObject.</summary>
    public static class PlatformObjectInformation
    {
        public static object GetPlatformInformation(this IPlatformObject po, PlatformInformation information)
        {
            return (po as IPlatformInformation)?.GetPlatformInformation(information);
        }

        public static bool HasPlatformInformation(this IPlatformObject po, PlatformInformation information)
        {
            return (po as IPlatformInformation)?.HasPlatformInformation(information) == true;
        }
    }

    public interface IPlatformRegisterInfo
    {
        string Name { get; set; }
        string BoardName { get; set; }
        string PlatformType { get; set; }
        int PortAddress { get; set; }
        InterfaceConnectionType ConnectionType { get; set; }
        string IPAddress { get; set; }
        string MACAddress { get; set; }
        string SerialNumber { get; set; }
        string AliasName { get; set; }
        string DisplayName { get; set; }
        string DSNumber { get; set; }
        bool Active { get; set; }
        IDictionary<string, object> Configuration { get; set; }
        IEnumerable<IPlatformRegisterInfo> Children { get; }
        void AddChild(IPlatformRegisterInfo child);
    }

    public interface IPlatformRegister
    {
        IPlatformRegisterInfo RegisterInfo { get; }
        void Register(IPlatformRegisterInfo info);
    }

    public interface IPlatformCreationInfo { }

    public interface ITransactionState
    {
        bool StartTransaction(string type);
        void EndTransaction(string type, string outcome);
    }

    public interface IFeatureManager : ITransactionState
    {
        object GetFeature(object key);
    }

    public interface IPlatformObjectManager { }

    public interface IAssignmentManager
    {
        IAssignmentInfo CreateAssignmentInfoFromSource(PlatformType type, object stream);
    }

    public interface IPlatformObjectManager2 : IPlatformObjectManager
    {
        IEnumerable<IPlatformObject> GetRegisteredPlatforms(Func<IPlatformObject, bool> filter);
        IEnumerable<IPlatformObject> GetPlatformObjects(PlatformObjectType type, Func<IPlatformObject, bool> filter);
        void DestroyPlatform(string name, bool removeRegisterInfo);
        IAssignmentManager AssignmentManager { get; }
        IPlatformNameServer PlatformNameServer { get; }
        IPlatformRegisterInfoServer PlatformRegisterInfoServer { get; }
    }

    public interface IPlatformNameServer
    {
        string GetDefaultName(PlatformType type);
        string CreateTemporaryPlatformName(string baseName, Func<string, bool> isFree);
        bool IsPlatformNameInUse(string name);
    }

    public interface IRecentHardware
    {
        IEnumerable<IPlatformRegisterInfo> GetItems(IEnumerable<PlatformType> types, bool includeInactive = true);
        void AddItems(IEnumerable<IPlatformRegisterInfo> items);
        void UpdateItems(IEnumerable<IPlatformRegisterInfo> items);
    }

    public interface IPlatformRegisterInfoServer
    {
        IEnumerable<IPlatformRegisterInfo> RegisteredPlatforms { get; }
        IEqualityComparer<IPlatformRegisterInfo> Comparer { get; }
        IRecentHardware RecentHardware { get; }
        void AddRegisterInfo(IEnumerable<IPlatformRegisterInfo> infos, bool updateRecent = true);
        void RemoveRegisterInfo(IEnumerable<IPlatformRegisterInfo> infos, bool updateRecent);
        bool ContainsRegisterInfo(IPlatformRegisterInfo info);
    }

    public interface IPlatformSeeker : IPlatformObject { }

    public interface ISeekerEvents { }

    public class PlatformRegisteredEventArgs : EventArgs
    {
        public PlatformRegisteredEventArgs(IPlatformObject platform) { Platform = platform; }

        public IPlatformObject Platform { get; }
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Assignment
{
    using torneTec.InterfaceDefinitions.PlatformManagement;

    public interface IAssignmentInfo
    {
        AssignmentMode Mode { get; }
        string PlatformType { get; }
        string BoardName { get; }
        int PortAddress { get; }
        InterfaceConnectionType ConnectionType { get; }
        string NetClient { get; }
        string SerialNumber { get; }
        string AliasName { get; }
        string MACAddress { get; }
        string ProcessorName { get; }
        IEnumerable<IAssignmentInfo> Children { get; }
    }

    public interface IPlatformAssignment
    {
        IAssignmentInfo AssignmentInfo { get; }
    }

    public interface IPlatformAssignment2 : IPlatformAssignment
    {
        void SetAssignedPlatform(IPlatformObject platform);
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.Internal
{
    using torneTec.InterfaceDefinitions.PlatformManagement;

    public interface IPlatformObjectAccessInternal
    {
        IEnumerable<IClibPlatformInfo> GetAvailablePlatformsFromClib(ConnectionType type, bool refresh);
        IClibAccessManagement GetMasterClibAccessManagement(ConnectionType type);
        IEnumerable<IClibPlatformInfo> AvailableBusPlatforms { get; }
        IEnumerable<IClibPlatformInfo> AvailableNetPlatforms { get; }
        IPlatformObject CreateNamedPlatform(PlatformType type, IPlatformCreationInfo creationInfo, string name);
        void TransformPlatforms(IPlatformObject target, IPlatformObject platform);
    }

    public interface IPlatformScanInformation
    {
        string BoardName { get; set; }
        string MACAddress { get; set; }
        string IPAddress { get; set; }
        string SerialNumber { get; set; }
        string SystemName { get; set; }
        string DSNumber { get; set; }
        string InstallationPath { get; set; }
        string Version { get; set; }
        string AliasName { get; set; }
    }

    public interface IPlatformSeekerInternal
    {
        IPlatformObject ActivatePlatform(IPlatformRegisterInfo platformInfo);
    }

    public interface IProductSettingsProviderInternal { }

    public interface IPlatformManagementSettingsInternal { }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces
{
    public interface IMCInformation
    {
        long GetNumberOfAvailableCores();
        long GetCurrentCoreNumber();
        long GetTotalNumberOfCores();
        bool InstanceIsMCDevice();
    }

    public interface IPlatformTreeConsistencySupport
    {
        void AssureConsistency();
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces
{
    using torneTec.InterfaceDefinitions.PlatformManagement;

    public interface IMPPlatformList : IEnumerable<IPlatformObject>
    {
        void Insert(IPlatformObject platform);
    }

    public interface IMPConfiguration
    {
        IMPPlatformList Platforms { get; }
        bool TopologyCheckEnabled { get; set; }
        void CheckMpTopology();
    }
}

// Namespaces the seekers import without using anything from them.
namespace torneTec.PlatformManagement.Operations { internal class Placeholder { } }
namespace torneTec.PlatformManagement.Automation.DataAccess { internal class Placeholder { } }
namespace torneTec.PlatformManagement.Foundation.AsyncOperations { internal class Placeholder { } }
namespace torneTec.InterfaceDefinitions.PlatformManagement.Automation { internal class Placeholder { } }
namespace torneTec.InterfaceDefinitions.PlatformManagement.Automation19 { internal class Placeholder { } }
namespace torneTec.Common.CorePlatformManagement.Operations.Platform { internal class Placeholder { } }
