// Stand-in for the host platform management's foundation: register and creation infos,
// transactions, assignment checks, processor names and the host's own messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
using torneTec.PlatformManagement.Host;

namespace torneTec.PlatformManagement.Foundation
{
    public class PlatformRegisterInfo : IPlatformRegisterInfo
    {
        private readonly List<IPlatformRegisterInfo> children = new List<IPlatformRegisterInfo>();

        public string Name { get; set; } = string.Empty;
        public string BoardName { get; set; }
        public string PlatformType { get; set; }
        public int PortAddress { get; set; }
        public InterfaceConnectionType ConnectionType { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public string SerialNumber { get; set; }
        public string AliasName { get; set; }
        public string DisplayName { get; set; }
        public string DSNumber { get; set; }
        public bool Active { get; set; }
        public IDictionary<string, object> Configuration { get; set; } = new Dictionary<string, object>();
        public IEnumerable<IPlatformRegisterInfo> Children { get { return children; } }

        public void AddChild(IPlatformRegisterInfo child) { children.Add(child); }

        public void RemoveAllChildren() { children.Clear(); }

        /// <summary>An independent copy, children included.</summary>
        public object Clone() { return Create(this); }

        public static PlatformRegisterInfo Create(IPlatformRegisterInfo source)
        {
            PlatformRegisterInfo copy = new PlatformRegisterInfo
            {
                Name = source.Name, BoardName = source.BoardName, PlatformType = source.PlatformType,
                PortAddress = source.PortAddress, ConnectionType = source.ConnectionType, IPAddress = source.IPAddress,
                MACAddress = source.MACAddress, SerialNumber = source.SerialNumber, AliasName = source.AliasName,
                DisplayName = source.DisplayName, DSNumber = source.DSNumber, Active = source.Active,
                Configuration = new Dictionary<string, object>(source.Configuration),
            };
            foreach (IPlatformRegisterInfo child in source.Children)
            {
                copy.AddChild(Create(child));
            }

            return copy;
        }

        public static PlatformRegisterInfo Create(IAssignmentInfo assignment)
        {
            PlatformRegisterInfo info = new PlatformRegisterInfo
            {
                PlatformType = assignment.PlatformType, BoardName = assignment.BoardName, PortAddress = assignment.PortAddress,
                ConnectionType = assignment.ConnectionType, IPAddress = assignment.NetClient, SerialNumber = assignment.SerialNumber,
                AliasName = assignment.AliasName, MACAddress = assignment.MACAddress,
            };
            if (!string.IsNullOrEmpty(assignment.ProcessorName))
            {
                info.Configuration["ProcessorName"] = assignment.ProcessorName;
            }

            foreach (IAssignmentInfo child in assignment.Children)
            {
                info.AddChild(Create(child));
            }

            return info;
        }
    }

    public class PlatformCreationInfo : IPlatformCreationInfo
    {
        public Dictionary<string, object> CreationInfo { get; } = new Dictionary<string, object>();

        public void AddCreationInfo(string key, object value) { CreationInfo[key] = value; }
    }

    public enum TransactionType { TransactionNormal, BuildProject, FeatureReadOnly, Exclude, PLATFORM_ASSIGNMENT, PlatformConnect }

    /// <summary>A transaction of the feature manager; it needs a transaction state to start.</summary>
    public class TransactionHelper : IDisposable
    {
        private readonly ITransactionState state;
        private readonly TransactionType type;
        private bool open;

        public TransactionHelper(ITransactionState state, TransactionType type)
        {
            this.state = state;
            this.type = type;
        }

        public bool RequestTransaction(IEnumerable<string> names) { return state != null; }

        public bool StartTransaction()
        {
            open = state != null && state.StartTransaction(type.ToString());
            return open;
        }

        public void FinishTransaction(IEnumerable<string> names, object arg = null) { End("finished: " + string.Join(", ", names)); }

        public void CancelTransaction() { End("cancelled"); }

        public void Dispose() { End("closed"); }

        private void End(string outcome)
        {
            if (open)
            {
                open = false;
                state.EndTransaction(type.ToString(), outcome);
            }
        }
    }

    public class TransactionHelperAdvanced : TransactionHelper
    {
        public TransactionHelperAdvanced(ITransactionState state, TransactionType type, MessageWrapper messageWrapper, bool showErrors)
            : base(state, type)
        {
        }
    }

    public static class AssignmentHelper
    {
        /// <summary>
        /// A platform can be assigned while the host holds it as a registered platform of its own
        /// and no experiment of another feature manager has it.
        /// </summary>
        public static bool IsAssignablePlatform(this IPlatformObject platform, IFeatureManager featureManager)
        {
            return platform is PlatformObject po && po.Host.IsRegisteredTopLevel(po) && (po.AssignedIn == null || po.AssignedIn == featureManager);
        }
    }

    public static class PlatformManagementConstants
    {
        public static readonly string s_PlatformManagement = "Platform Management";
        public static readonly string PlatformManagementSettingsProvider = "PlatformManagementSettingsProvider";

        public static string GetComponentName() { return "Platform Seekers"; }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects
{
    public static class ProcessorNameGenerator
    {
        private static readonly Regex ValidName = new Regex("^[A-Za-z][A-Za-z0-9_]*$");

        public static bool IsValidProcessorName(string name) { return name != null && ValidName.IsMatch(name); }

        public static string GetProcessorName(int start, Func<string, bool> isTaken)
        {
            int i = start;
            while (isTaken("CPU_" + i))
            {
                i++;
            }

            return "CPU_" + i;
        }
    }
}

namespace torneTec.PlatformManagement.PlatformObjects.Messages
{
    public class HostMessage : BaseMessage
    {
        protected HostMessage(int code, params object[] parameters) : base(Severity.Error)
        {
            ModuleName = "Platform Management";
            MainModuleNumber = 6;
            SubModuleNumber = 1800;
            MessageCode = code;
            DialogFormat = DialogFormat.OnlyErrorMessageBox;
            foreach (object p in parameters)
            {
                AddParameter(p);
            }
        }
    }

    public class ClibError : HostMessage { public ClibError(int dspErrorCode) : base(1, dspErrorCode) { } }

    public class IDS_REGISTER_FAILED : HostMessage { public IDS_REGISTER_FAILED(string platformType, string hexAddress) : base(2, platformType, hexAddress) { } }

    public class IDS_ALREADY_IN_USE : HostMessage { public IDS_ALREADY_IN_USE(string platformType, string hexAddress) : base(3, platformType, hexAddress) { } }

    public class PlatformAlreadyRegisteredType : HostMessage { public PlatformAlreadyRegisteredType(string platformType) : base(4, platformType) { } }

    public class PlatformAlreadyRegisteredSerialNumber : HostMessage { public PlatformAlreadyRegisteredSerialNumber(string platformType, string serialNumber) : base(5, platformType, serialNumber) { } }
}
