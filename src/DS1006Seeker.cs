/*
 * Registers DS1006 boards and, for multi-core boards, the sibling cores that sit next to the board
 * at port addresses spaced 16 apart. RegisterPlatforms registers each requested board through the
 * base seeker. It then derives register infos for the board's other cores and hands them to
 * RegisterCores, which matches them against boards the Clib reports, registers the rest, reports
 * failures and creates the platform objects. SeekRecentPlatforms reuses RegisterCores to add cores
 * that are missing from multi-core systems already registered. Both paths use the same offset
 * rule, counted from the core number of the board they start from.
 */
using torneTec.Common.CorePlatformManagement.Operations;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Automation19;
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.PlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Automation.DataAccess;
using torneTec.PlatformManagement.Foundation;
using torneTec.PlatformManagement.Foundation.Utils;
using torneTec.PlatformManagement.PlatformObjects.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace torneTec.PlatformManagement.PlatformSeekers
{
    /// <summary>
    /// Implements a seeker for DS1006 devices.
    /// </summary>
    /// <seealso cref="torneTec.PlatformManagement.PlatformSeekers.PhsPlatformSeeker" />
    public sealed class DS1006Seeker : PhsPlatformSeeker
    {
        public DS1006Seeker(PlatformType platformType, string typeDescription, IPlatformObjectManager pom, string name)
        : base(platformType, typeDescription, pom, name)
        {

        }

        /// <summary>
        /// Registers the specified platforms.
        /// </summary>
        /// <param name="platformRegInfos">The platform reg infos.</param>
        public override IEnumerable<IPlatformObject> RegisterPlatforms(IEnumerable<IPlatformRegisterInfo> platformRegInfos)
        {
            // Stays null unless at least one platform is registered, so callers get null rather
            // than an empty list when nothing succeeds.
            List<IPlatformObject> returnValue = null;
            PerformanceTimerHelper timerHelper = new PerformanceTimerHelper();
            timerHelper.StartPerformanceTimer("RegisterPlatforms");
            // Pending list: an input is removed once it is registered directly or as a derived
            // core, so a board that is also another board's core is not registered twice.
            List<IPlatformRegisterInfo> platformsToRegister = new List<IPlatformRegisterInfo>(platformRegInfos);
            foreach (IPlatformRegisterInfo regInfo in platformRegInfos)
            {
                if (platformsToRegister.Contains(regInfo))
                {
                    // Each input goes through the base seeker on its own, so a failing input does
                    // not block the others and core derivation can use that input's port address.
                    IEnumerable<IPlatformObject> platforms = base.RegisterPlatforms(new[] { regInfo });
                    if (platforms == null || !platforms.Any())
                    {
                        // An input that yields no platform is skipped; the later inputs are still
                        // tried.
                        continue;
                    }

                    // Only the first returned platform is kept and used for core derivation.
                    IPlatformObject platform = platforms.First();
                    platformsToRegister.Remove(regInfo);
                    if (returnValue == null)
                    {
                        returnValue = new List<IPlatformObject>();
                    }
                    returnValue.Add(platform);

                    IMCInformation mcPlatform = platform as IMCInformation;
                    if (mcPlatform != null)
                    {
                        long numberOfCores = mcPlatform.GetNumberOfAvailableCores();
                        // Single-core boards need no siblings; for a multi-core board, each other
                        // core gets a register info derived below.
                        if (numberOfCores > 1)
                        {
                            SimpleRegisterInfoComparer comparer = new SimpleRegisterInfoComparer();
                            // A matching recent-hardware entry is used in place of a freshly built
                            // info, so a core seen before keeps its stored entry.
                            IEnumerable<IPlatformRegisterInfo> hardwareInfos = RegisterInfoServer.RecentHardware.GetItems(new[] { ProvidedPlatformType }, false);
                            List<IPlatformRegisterInfo> coreInfos = new List<IPlatformRegisterInfo>();
                            long basePortAddress = regInfo.PortAddress;
                            long currentCore = mcPlatform.GetCurrentCoreNumber();
                            for (long coreIndex = 0; coreIndex < numberOfCores; coreIndex++)
                            {
                                if (coreIndex != currentCore)
                                {
                                    // Each core occupies 16 address units, counted from the board
                                    // that was registered. Example: base 0x300, current core 1 and
                                    // three cores give 0x2F0 for core 0 and 0x310 for core 2.
                                    long portAddress = ((coreIndex - currentCore) * 16) + basePortAddress;

                                    PlatformRegisterInfo regInfo2Register = new PlatformRegisterInfo();
                                    regInfo2Register.PlatformType = regInfo.PlatformType;
                                    regInfo2Register.ConnectionType = regInfo.ConnectionType;
                                    regInfo2Register.IPAddress = regInfo.IPAddress;
                                    regInfo2Register.PortAddress = Convert.ToInt32(portAddress);
                                    // SimpleRegisterInfoComparer decides the match; the new info
                                    // carries only type, connection type, IP address and port
                                    // address.
                                    IPlatformRegisterInfo registeredInfo = hardwareInfos.FirstOrDefault(x => comparer.Equals(x, regInfo2Register));

                                    if (registeredInfo != null)
                                    {
                                        coreInfos.Add(registeredInfo);
                                    }
                                    else
                                    {
                                        coreInfos.Add(regInfo2Register);
                                    }
                                }
                            }
                            IEnumerable<IPlatformObject> cores = RegisterCores(coreInfos);
                            if (cores != null)
                            {
                                returnValue.AddRange(cores);
                            }

                            List<IPlatformRegisterInfo> finished = new List<IPlatformRegisterInfo>();
                            // Inputs equal to a derived core under RegisterInfoServer.Comparer
                            // leave the pending list, so the outer loop skips them rather than
                            // registering them again through the base seeker.
                            finished.AddRange(platformsToRegister.Where(x => coreInfos.Contains(x, RegisterInfoServer.Comparer)));
                            finished.ForEach(ri => platformsToRegister.Remove(ri));
                        }
                    }
                }
            }

            timerHelper.StopPerformanceTimer("RegisterPlatforms");
            return returnValue;
        }

        /// <summary>
        /// Registers the given core infos and returns the created platform objects, or null if none
        /// were created. The connection type and IP address of the first remaining info decide
        /// which Clib boards are searched for all of them.
        /// </summary>
        private IEnumerable<IPlatformObject> RegisterCores(IEnumerable<IPlatformRegisterInfo> coreInfos)
        {
            List<IPlatformObject> returnValue = null;
            List<IPlatformRegisterInfo> finalRegisterInfos = new List<IPlatformRegisterInfo>(coreInfos);

            foreach (IPlatformRegisterInfo coreInfo in coreInfos)
            {
                // Cores that IsAlreadyRegistered reports are dropped first; if none remain,
                // nothing is registered and the result is null.
                if (IsAlreadyRegistered(coreInfo))
                {
                    finalRegisterInfos.Remove(coreInfo);
                }
            }

            if (finalRegisterInfos.Any())
            {
                InterfaceConnectionType connectionType = finalRegisterInfos.First().ConnectionType;
                List <IClibPlatformInfo> availablePlatforms = new List<IClibPlatformInfo>();
                // A local connection lists every local board. Otherwise the network box at the
                // first info's IP address is connected and only boards on its expansion interface
                // are kept. If that connection fails, the list stays empty and every info goes to
                // RegisterPlatformsInternal below.
                if (connectionType == InterfaceConnectionType.Local)
                {
                    availablePlatforms.AddRange(GetAvailablePlatformsFromClib(ConnectionType.Local, true, (platformInfo) => true));
                }
                else
                {
                    using (ConnectionHelper connectionHelper = new ConnectionHelper(PlatformObjectManager, MessageWrapper))
                    {
                        if (connectionHelper.TryConnect(finalRegisterInfos.First().IPAddress, out uint netBoxIndex, finalRegisterInfos.FirstOrDefault()?.Name, ConnectionHelper.DS_NETWORK_BOX_TYPE_PXABX))
                        {
                            availablePlatforms.AddRange(GetAvailablePlatformsFromClib(ConnectionType.Remote, true, (platformInfo) => platformInfo.ExpansionInterfaceIndex == netBoxIndex));
                        }
                    }
                }
                IEnumerable<IPlatformRegisterInfo> hardwareInfos = RegisterInfoServer.RecentHardware.GetItems(new[] { ProvidedPlatformType }, false);

                Dictionary<IPlatformRegisterInfo, IPlatformRegisterInfo> registeredInfoMap = new Dictionary<IPlatformRegisterInfo, IPlatformRegisterInfo>();
                foreach (IPlatformRegisterInfo info in finalRegisterInfos)
                {
                    registeredInfoMap[info] = null;
                    // A Clib board matches on equal port address and the board type mapped from
                    // this seeker's platform type; a match yields a register info built from the
                    // board's own data.
                    IClibPlatformInfo platformInfo = availablePlatforms.FirstOrDefault(x => object.Equals(x.PortAddress, info.PortAddress) && x.BoardType == ClibPlatformTypeHelper.GetClibPlatformType(platformTypeMap, ProvidedPlatformType));
                    if (platformInfo != null)
                    {
                        IPlatformRegisterInfo ri = CreateRegisterInfo(platformInfo, info.IPAddress);
                        registeredInfoMap[info] = ri;
                    }
                }

                // Infos matched to a Clib board are used as built; the unmatched keys are
                // registered through RegisterPlatformsInternal and their results are joined to the
                // same list.
                List<IPlatformRegisterInfo> alreadyRegisteredInfos = new List<IPlatformRegisterInfo>(registeredInfoMap.Values.Where(x => x != null));
                List<IPlatformRegisterInfo> notRegisteredInfos = new List<IPlatformRegisterInfo>(registeredInfoMap.Keys.Where(x => registeredInfoMap[x] == null));
                IEnumerable<IPlatformRegisterInfo> registerResultInfos = RegisterPlatformsInternal(notRegisteredInfos);
                alreadyRegisteredInfos.AddRange(registerResultInfos);

                // A count mismatch means some cores failed; each requested port address absent
                // from the results gets an IDS_REGISTER_FAILED message with the address in hex.
                if (finalRegisterInfos.Count != alreadyRegisteredInfos.Count)
                {
                    // handle not successfully registered core infos
                    foreach (IPlatformRegisterInfo item in finalRegisterInfos)
                    {
                        if (alreadyRegisteredInfos.FirstOrDefault(x => x.PortAddress == item.PortAddress) == null)
                        {
                            string hexAddress = FormatHelper.GetHexString(item.PortAddress);
                            MessageWrapper.SubmitAndForget(new IDS_REGISTER_FAILED(item.PlatformType, hexAddress));
                        }
                    }
                }

                foreach (IPlatformRegisterInfo registeredInfo in alreadyRegisteredInfos)
                {
                    // The name is taken from recent hardware with the same serial number, so a
                    // core keeps a name it was given before.
                    IPlatformRegisterInfo hardwareInfo = hardwareInfos.FirstOrDefault(x => object.Equals(x.SerialNumber, registeredInfo.SerialNumber));
                    if (hardwareInfo != null)
                    {
                        registeredInfo.Name = hardwareInfo.Name;
                    }
                    IEnumerable<IPlatformObject> platforms = CreatePlatformObjects(new[] { registeredInfo });

                    if (returnValue == null)
                    {
                        returnValue = new List<IPlatformObject>();
                    }
                    returnValue.AddRange(platforms);
                }
            }
            if (returnValue != null)
            {
                // Listeners are notified once with all platforms created in this call.
                FirePlatformRegistered(returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Seeks for recent platforms.
        /// </summary>
        /// <param name="connectionTypes">The connection types for that platforms to be seeked.</param>
        protected override bool SeekRecentPlatforms(IEnumerable<InterfaceConnectionType> connectionTypes)
        {
            bool returnValue = base.SeekRecentPlatforms(connectionTypes);
            // Only registered Mds platforms that report themselves as multi-core devices are
            // considered; the cast assumes each such platform implements IMCInformation.
            IEnumerable<IPlatformObject> platforms = PlatformObjectManager.GetRegisteredPlatforms(z => z.ProvidedPlatformType == PlatformType.Mds && ((IMCInformation)z).InstanceIsMCDevice());
            List<IPlatformObject> platformsToCheck = new List<IPlatformObject>();
            foreach (IPlatformObject platform in platforms)
            {
                IMCInformation mcInformation = (IMCInformation)platform;
                long currentCoreNr = mcInformation.GetCurrentCoreNumber();
                long coreNumber = mcInformation.GetNumberOfAvailableCores();
                long maxCoreNumber = mcInformation.GetTotalNumberOfCores();
                // A system needs checking when the number of registered platforms with its
                // MCSystemNumber differs from its available core count.
                if (currentCoreNr < coreNumber)
                {
                    int mcSystemNumber = (int)platform.GetPlatformInformation(PlatformInformation.MCSystemNumber);
                    int existingCores = PlatformObjectManager.GetRegisteredPlatforms(x => x.HasPlatformInformation(PlatformInformation.MCSystemNumber) && (int)x.GetPlatformInformation(PlatformInformation.MCSystemNumber) == mcSystemNumber).Count();
                    if (existingCores != coreNumber)
                    {
                        platformsToCheck.Add(platform);
                    }
                }
            }

            // The comparer merges identical core infos produced from several registered cores of
            // the same system into one entry.
            HashSet<IPlatformRegisterInfo> coreInfos2Register = new HashSet<IPlatformRegisterInfo>(new SimpleRegisterInfoComparer());
            foreach (IPlatformObject platform in platformsToCheck)
            {
                IMCInformation mcInfo = platform as IMCInformation;
                if (mcInfo != null)
                {
                    long currentCore = mcInfo.GetCurrentCoreNumber();
                    long coreNumber = mcInfo.GetNumberOfAvailableCores();
                    long maxCoreNumber = mcInfo.GetTotalNumberOfCores();
                    // Unlike RegisterPlatforms, this loop also builds an info for the current
                    // core; RegisterCores filters out infos that IsAlreadyRegistered reports.
                    for (int i = 0; i < coreNumber; i++)
                    {
                        IPlatformRegisterInfo regInfo = PlatformRegisterInfo.Create((platform as IPlatformRegister).RegisterInfo);
                        // Identity fields copied from the source board are cleared, so the new
                        // info describes only a port address on the same connection, not the
                        // source board.
                        regInfo.BoardName = string.Empty;
                        regInfo.SerialNumber = string.Empty;
                        regInfo.Name = string.Empty;
                        regInfo.DisplayName = string.Empty;
                        // Same rule as in RegisterPlatforms: 16 address units per core, relative
                        // to the current core.
                        regInfo.PortAddress = regInfo.PortAddress + (i - ((int)currentCore)) * 16;
                        coreInfos2Register.Add(regInfo);
                    }
                }
            }

            // The created cores are not added to the result; the return value reflects only the
            // base seek.
            RegisterCores(coreInfos2Register);
            return returnValue;
        }
    }
}
