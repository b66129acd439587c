using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Assignment;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.MessageHandling;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.PlatformManagement.Automation;
using torneTec.Common.ProductApis.VeosSimulationAccess;
using torneTec.Common.ProductApis.VeosSimulationAccess.Exceptions;
using torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling;
using torneTec.PlatformManagement.PlatformSeekers.Messages;
using System.Net;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Implementation of the device driver for VEOS
    /// </summary>
    public class VEOSSeeker : BasePlatformSeeker
    {
        /// <summary>
        /// Configuration key to persist the host name with in the configuration.
        /// </summary>
        private const string ConfKeyHostName = "HostName";

        /// <summary>
        /// initializes a new instance of the VEOSSeeker class
        /// </summary>
        public VEOSSeeker(PlatformType platformType, string typeDescription, 
            IPlatformObjectManager pom, string name)
            : base(platformType, typeDescription, pom, name)
        {
        }

        /// <summary>
        /// This method is called after all device drivers have been created. 
        /// Do any needed initialization here.
        /// </summary>
        /// <param name="featureManager">instance of IPlatformStartInfo</param>
        /// <param name="configuration">Configuration of hardware configuration</param>
        public override bool Create(object featureManager, object configuration)
        {
            // Wire up VEOS principal module with our event handler
            MessageDispatcher.AddMessageAdaptor(PlatformFamily.VEOS, new VeosMessageAdaptor(messageCallback));

            // The adaptor is registered before the base creation runs, so VEOS messages are
            // forwarded from the start.
            return base.Create(featureManager, configuration);
        }

        /// <summary>
        /// Handle incoming VEOS messages.
        /// </summary>
        /// <param name="obj">VEOS message.</param>
        private void messageCallback(IVeosAccessMessage obj)
        {
            // Messages are dropped silently when there is no message wrapper to submit them to.
            if (obj != null && MessageWrapper != null)
            {
                // Error is only the starting severity. The severity switch below always overwrites
                // it.
                torneTec.Common.MessageHandler.BaseMessage msg = new torneTec.Common.MessageHandler.BaseMessage(torneTec.Common.MessageHandler.Severity.Error);
                msg.MainModuleNumber = obj.MainModuleNumber;
                msg.SubModuleNumber = obj.SubModuleNumber;
                msg.MessageCode = obj.MessageCode;
                msg.ModuleName = obj.ModuleName;

                foreach (IVeosAccessMessageParameter param in obj.Parameters)
                {
                    msg.Parameters.Add(new torneTec.Common.MessageHandler.ParameterListItem(param.Value));
                }

                // Any dialog format not listed, including NoDialog, maps to no dialog.
                switch (obj.DialogFormat)
                {
                    case VeosAccessMessageDialogFormatType.OnlyClose:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyClose;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyErrorMessageBox:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyErrorMessageBox;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyHelp:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyHelp;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyInformationMessageBox:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyInformationMessageBox;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyLinkToManual:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyLinkToManual;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyLinkToProjectCatalog:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyLinkToProjectCatalog;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyQuestionMessageBox:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.OnlyQuestionMessageBox;
                        break;
                    case VeosAccessMessageDialogFormatType.OnlyWarningMessageBox:
                        // The warning dialog maps to WarningMessageBox, not to an "Only" variant.
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.WarningMessageBox;
                        break;
                    case VeosAccessMessageDialogFormatType.NoDialog:
                    default:
                        msg.DialogFormat = torneTec.Common.MessageHandler.DialogFormat.NoDialog;
                        break;
                }

                switch (obj.Severity)
                {
                    case VeosAccessMessageSeverityType.Debug:
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Debug;
                        break;
                    case VeosAccessMessageSeverityType.Error:
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Error;
                        break;
                    case VeosAccessMessageSeverityType.Fatal:
                        // Fatal is raised to Catastrophic in the tool's severity scale.
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Catastrophic;
                        break;
                    case VeosAccessMessageSeverityType.Information:
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Information;
                        break;
                    case VeosAccessMessageSeverityType.Transaction:
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Transaction;
                        break;
                    case VeosAccessMessageSeverityType.Warning:
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Warning;
                        break;
                    case VeosAccessMessageSeverityType.ImmediateSuccess:
                    default:
                        // ImmediateSuccess and any unknown severity are reported as Success.
                        msg.Severity = torneTec.Common.MessageHandler.Severity.Success;
                        break;
                }

                MessageWrapper.Submit(msg);
            }
        }


        /// <summary>
        /// Specifies the kind of HW driver. 
        /// This member is used by the platform manager
        /// to use a specific seeker protocol implementation
        /// </summary>
        public override int DriverType
        {
            get
            {
                // The platform manager uses this value to pick the seeker protocol.
                return (int)Driver.HIM;
            }
        }

        /// <summary>
        /// Gets information needed to register HW.
        /// </summary>
        public override IPlatformRegisterInfo RegisterInfo
        {
            get
            {
                // A new object is built on each get, so changes made to the result are not kept.
                return new PlatformRegisterInfo()
                    {
                        PlatformType = ProvidedPlatformType.ToString(),
                        ConnectionType = InterfaceConnectionType.NetConnection
                    };
            }
        }

        /// <summary>
        /// Activates the HW defined in the register info
        /// </summary>
        /// <param name="platformInfo">Platform information to activate</param>
        /// <returns>IPlatformObject instance if succeed, otherwise null</returns>
        protected override IPlatformObject ActivatePlatformInternal(IPlatformRegisterInfo platformInfo)
        {
            // Activation goes through the same detection and recent-hardware matching as
            // registration, but it does not raise the registered event.
            IEnumerable<IPlatformRegisterInfo> regInfos = RegisterPlatformsInternal(new IPlatformRegisterInfo[] { platformInfo });
            return CreatePlatformObjects(regInfos, false).FirstOrDefault();
        }

        /// <summary>
        /// Creates an instance of an IEqualityComparer to comparare register info objects.
        /// </summary>
        /// <param name="mode">Assignment mode</param>
        /// <returns>Instance of IEqualityComparer</returns>
        protected override IEqualityComparer<IPlatformRegisterInfo> CreateRegisterInfoComparer(AssignmentMode mode)
        {
            return new VEOSPlatformRegisterInfoComparer(mode);
        }

        /// <summary>
        /// Creates a platform register info object which is appropriate to be used for assignment mode
        /// </summary>
        /// <param name="assignment">Assignment information of the platform</param>
        /// <returns></returns>
        protected override IPlatformRegisterInfo CreateRegisterInfoForAssignment(IAssignmentInfo assignment)
        {
            // The address is taken from the assignment's NetClient so that the comparer can match
            // by address in modes other than ByPlatformType.
            PlatformRegisterInfo ret = new PlatformRegisterInfo();
            ret.PlatformType = ProvidedPlatformType.ToString();
            ret.ConnectionType = assignment.ConnectionType;

            ret.IPAddress = assignment.NetClient;

            return ret;
        }

        /// <summary>
        /// Gets an instance of IPlatformCreationInfo containing important information 
        /// needed to create a specific IPlatformObject
        /// </summary>
        /// <param name="regInfo">Register information object</param>
        /// <returns>IPlatformCreationInfo object containing configured values</returns>
        protected override IPlatformCreationInfo GetPlatformCreationInfo(IPlatformRegisterInfo regInfo)
        {
            PlatformCreationInfo pci = new PlatformCreationInfo();
            if (regInfo != null)
            {
                pci.AddCreationInfo("NetClient", regInfo.IPAddress);
                // The VeosAccess entry must have been stored by DetectPlatforms. The indexer
                // throws if the key is missing.
                pci.AddCreationInfo("VeosAccess", regInfo.Configuration["VeosAccess"]);

                // The live access object is removed from the configuration once it is handed over,
                // so it does not stay in the register info.
                regInfo.Configuration.Remove("VeosAccess");
            }

            return pci;
        }

        /// <summary>
        /// Registers or activates a collection of specific platforms.
        /// </summary>
        /// <param name="platformRegInfos">Collection of IPlatformRegisterInfo objects</param>
        /// <returns>Collection of IPlatformObject that are successfully registered and created</returns>
        public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            IEnumerable<IPlatformObject> platformObjs = null;

            // For empty input nothing is registered, no event fires, and the method returns null
            // rather than an empty collection.
            if (platformRegInfos.Any())
            {
                IEnumerable<IPlatformRegisterInfo> regInfos = RegisterPlatformsInternal(platformRegInfos);
                platformObjs = CreatePlatformObjects(regInfos, true);
            }

            if (platformObjs != null)
            {
                FirePlatformRegistered(platformObjs);
            }

            return platformObjs;
        }

        /// <summary>
        /// Performs the actual register process.
        /// </summary>
        /// <param name="platformRegInfos">Platform register informations.</param>
        /// <returns>Successfully registered platform register informations.</returns>
        protected override IEnumerable<IPlatformRegisterInfo> RegisterPlatformsInternal(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformRegisterInfo> regInfos = new List<IPlatformRegisterInfo>();

            IEnumerable<IPlatformRegisterInfo> detectedRegInfos = DetectPlatforms(platformRegInfos);
            // The recent entries are evaluated lazily, so the filter runs again for every detected
            // platform.
            IEnumerable<IPlatformRegisterInfo> recents = GetFromRecentBySeekerType(info => info.PlatformType == platformType.ToString());

            foreach (IPlatformRegisterInfo regInfo in detectedRegInfos)
            {
                // A recent entry that matches is reused in place of the new info, which keeps its
                // stored settings.
                IPlatformRegisterInfo matchingInfo = recents.FirstOrDefault(x => RegisterInfoServer.Comparer.Equals(x, regInfo));

                // When the matching recent entry is already registered, the platform is skipped
                // without any message.
                if (matchingInfo != null)
                {
                    // is already in registered state ?
                    if (!RegisterInfoServer.RegisteredPlatforms.Any(x => RegisterInfoServer.Comparer.Equals(x, matchingInfo)))
                    {
                        // set new configuration    
                        matchingInfo.Configuration = regInfo.Configuration;

                        // add marker for HW from recent hardware
                        matchingInfo.Configuration[FromRecentHW] = true;

                        // set active
                        matchingInfo.Active = true;

                        // The recent entry takes the new configuration, including VeosAccess and
                        // HostName, and is marked as recent hardware and active.
                        regInfos.Add(matchingInfo);
                    }
                }
                else
                {
                    // Platforms that have never been seen before are passed on unchanged.
                    regInfos.Add(regInfo);
                }
            }
            return regInfos;
        }

        /// <summary>
        /// Detect the VEOS kernels in the network
        /// </summary>
        /// <param name="platformRegInfos">Platform register informations</param>
        private IEnumerable<IPlatformRegisterInfo> DetectPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            List<IPlatformRegisterInfo> result = new List<IPlatformRegisterInfo>();

            foreach (IPlatformRegisterInfo info in platformRegInfos)
            {
                // IPAddress.None is the fallback when neither an address nor an alias name is
                // given. The connection is still attempted after the error is reported.
                IPAddress address = IPAddress.None;

                if (!String.IsNullOrEmpty(info.IPAddress))
                {
                    // Only the first resolved address is used. DNS failures are not
                    // VeosAccessException and are not caught here.
                    address = Dns.GetHostAddresses(info.IPAddress).FirstOrDefault();
                }
                else if (!string.IsNullOrEmpty(info.AliasName))
                {
                    address = Dns.GetHostAddresses(info.AliasName).FirstOrDefault();
                }
                else
                {
                    MessageWrapper.Submit(new ErrorVeosNoIpAddressOrAliasName());
                }

                try
                {
                    // Each entry gets its own access object, and a successful one is stored in the
                    // configuration.
                    IVeosAccess veosAccess = VeosAccessFactory.Instance.CreateVeosAccess(address);
                    veosAccess.Connect();

                    if (veosAccess.IsConnected)
                    {
                        string targetHost = veosAccess.EndPoint.HostName;

                        // check not registered already (may also be self which is still reported as active)
                        IPlatformRegisterInfo containingInfo = RegisterInfoServer.RecentHardware.GetItems(new PlatformType[] { platformType }, false).FirstOrDefault(x =>
                          {
                              // Host names are compared case-insensitively by upper-casing both
                              // sides.
                              return x.Configuration.ContainsKey(ConfKeyHostName) && x.Configuration[ConfKeyHostName].ToString().ToUpper() == targetHost.ToUpper();
                          });
                        // This also catches the platform itself, which is still reported as
                        // active.
                        if (RegisterInfoServer.ContainsRegisterInfo(containingInfo))
                        {
                            // Which duplicate message is sent depends on whether the stored IP
                            // equals the newly resolved one.
                            if (containingInfo.IPAddress.Equals(address.ToString()))
                            {
                                MessageWrapper.Submit(new ErrorVeosAlreadyRegistered());
                            }
                            else
                            {
                                MessageWrapper.Submit(new ErrorVeosAlreadyRegisteredWithDifferentIp(targetHost, containingInfo.IPAddress));
                            }
                        }
                        // hardware contained in recent hardware but not active?
                        else if (containingInfo != null && !containingInfo.IPAddress.Equals(address.ToString()))
                        {
                            if (containingInfo.Active)
                            {
                                MessageWrapper.Submit(new ErrorVeosAlreadyRegisteredWithDifferentIpActivatedButNotRegistered(targetHost, containingInfo.IPAddress));
                            }
                            else
                            {
                                MessageWrapper.Submit(new ErrorVeosAlreadyRegisteredWithDifferentIpDeactivated(targetHost, containingInfo.IPAddress));
                            }
                        }
                        else
                        {
                            // store kernel access in config
                            info.Configuration.Add("VeosAccess", veosAccess);
                            // The info is added to the result before its fields are filled in.
                            // Because it is the same reference, the result sees those updates.
                            result.Add(info);

                            // ensure ipaddress is set
                            info.IPAddress = address.ToString();

                            // An existing host name is kept, so a stored entry is never renamed.
                            if (!info.Configuration.ContainsKey(ConfKeyHostName))
                            {
                                info.Configuration.Add(ConfKeyHostName, targetHost);
                            }
                        }
                    }
                    else
                    {
                        MessageWrapper.Submit(new ErorVeosCouldNotConnectToKernel());
                    }
                }
                catch (VeosAccessException e)
                {
                    // On an access failure the given IP, which may be empty, is reported along
                    // with the exception text.
                    MessageWrapper.Submit(new ErrorNoVEOSIpAddress(info.IPAddress));
                    MessageWrapper.Submit(new ErrorVeosException(e.Message));
                }
            }

            return result;
        }

        /// <summary>
        /// Resets a specific device driver
        /// </summary>
        /// <param name="connectionType">Type of interface</param>
        public override void ResetDeviceDriver(InterfaceConnectionType connectionType)
        {
        }

        /// <summary>
        /// Checks for available platforms
        /// </summary>
        /// <param name="connectionTypes">List of interfaces to check</param>
        /// <returns>typically always true</returns>
        protected override bool SeekAvailablePlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            // No network scan is done here. ScanPlatforms provides the scanning.
            return true;
        }

        /// <summary>
        /// Checks for recent platforms
        /// </summary>
        /// <param name="connectionTypes">List of interfaces to check</param>
        /// <returns>true if any recent platform could be submitted (to be registered) independent from success of registration. Otherwise false</returns>
        protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            IEnumerable<IPlatformRegisterInfo> regInfos = GetFromRecentBySeekerType((info) =>
            {
                // Only active recent entries of this type that are not yet registered are tried
                // again.
                return info.Active && info.PlatformType == platformType.ToString() && !IsAlreadyRegistered(info);
            });

            // register recent platforms
            if (regInfos.Any())
            {
                RegisterPlatforms(regInfos);
            }

            // Returns true even when there was nothing to register.
            return true;
        }

        /// <summary>
        /// Validates a device driver independent assignment.
        /// </summary>
        /// <param name="mode">Assignment mode</param>
        /// <param name="regInfoToAssing">register info to be assigned.</param>
        /// <returns>true if succeed, otherwise false</returns>
        protected override bool ValidateAssignment(AssignmentMode mode, IPlatformRegisterInfo regInfoToAssing)
        {
            return true;
        }

        /// <summary>
        /// First activation scan hardware (only recent is supported)
        /// </summary>
        /// <returns>True if needed hardware could be found and be registered, otherwise false.</returns>
        protected override bool Activate()
        {
            // device driver already active ?
            if (ActiveInternal)
            {
                // Activation does nothing when the driver is already active.
                return true;
            }

            bool result = true;

            try
            {
                if (EnableStartupSeeking)
                {
                    // recent hardware ?
                    List<InterfaceConnectionType> connectionTypes = new List<InterfaceConnectionType>() { 
                        InterfaceConnectionType.NetConnection
                    };

                    // look for recent hardware 
                    if (SeekRecentPlatformsInternal)
                    {
                        // Only the network connection type is searched for recent hardware at
                        // startup.
                        result = SeekRecentPlatformsWithTransaction(connectionTypes);
                    }
                }
            }
            catch (Exception)
            {
                // catch exceptions as the MessageAdapter does not calls IDeviceDriver.Activate in try-catch mode 
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Scans platforms
        /// </summary>
        public override IEnumerable<IPlatformScanInformation> ScanPlatforms()
        {
            List<IPlatformScanInformation> ret = new List<IPlatformScanInformation>();

            // Every endpoint found by the scan is listed, whether or not it is already registered.
            foreach (IVeosEndPoint info in VeosAccessFactory.Instance.ScanForVeosEndPoints().EndPoints)
            {
                PlatformScanInformation item = new PlatformScanInformation();
                item.IPAddress = info.IpAddress.ToString();
                item.Version = info.Version.ToString();
                item.InstallationPath = info.InstallationPath;
                // The endpoint's host name is offered as the alias name, which DetectPlatforms can
                // resolve later.
                item.AliasName = info.HostName;

                ret.Add(item);
            }

            return ret;
        }
    }
}
