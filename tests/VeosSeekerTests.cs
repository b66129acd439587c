/*
 * Exercises the VEOS seeker against a Rig whose lab lists simulation kernels by address, host
 * name, version and installation path, optionally with an error, plus recently used kernels. Tests
 * register kernels by address or alias, check refusals of unreachable, faulty or already known
 * kernels, and cover startup restore, scanning, activation and assignment. They compare the names
 * of the registered platforms, the creation and register information, and the exact message list.
 * The last test dispatches a VEOS access message and checks how its severity and dialog format
 * arrive in the log.
 */
using System.Linq;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.Common.ProductApis.VeosSimulationAccess;
using torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.MessageHandling;
using torneTec.PlatformManagement.PlatformSeekers;
using Xunit;

namespace PlatformSeekers.Tests
{
    public class VeosSeekerTests
    {
        /// <summary>
        /// Kernels .7 and .8 share the host name veos-host, .8 has no installation path and .9
        /// reports an error; the recent array is left open for Lab to fill and close.
        /// </summary>
        private const string Kernels = @"{ 'kernels': [
            { 'address': '127.0.0.1', 'hostName': 'veos-local', 'version': '5.2', 'installationPath': '/opt/veos' },
            { 'address': '127.0.0.7', 'hostName': 'veos-host', 'version': '5.1', 'installationPath': '/opt/veos51' },
            { 'address': '127.0.0.8', 'hostName': 'veos-host', 'version': '5.1' },
            { 'address': '127.0.0.9', 'hostName': 'veos-broken', 'error': 'kernel busy' } ], 'recent': [ ";

        private static Rig Lab(string recent = "") { return new Rig(Kernels + recent + " ] }"); }

        private static string Kernel(string address, string name = null, string alias = null)
        {
            // A null address omits ipAddress, so a kernel can be given by alias alone or by
            // nothing at all.
            return "{ 'platformType': 'VEOS', 'connectionType': 'NetConnection'" + (address == null ? "" : ", 'ipAddress': '" + address + "'")
                + (name == null ? "" : ", 'name': '" + name + "'") + (alias == null ? "" : ", 'aliasName': '" + alias + "'") + " }";
        }

        private static string Recent(string name, string address, string host, bool active)
        {
            // The host name goes into configuration under HostName, which the different-IP cases
            // compare.
            return "{ 'name': '" + name + "', 'platformType': 'VEOS', 'connectionType': 'NetConnection', 'ipAddress': '" + address
                + "', 'active': " + active.ToString().ToLower() + ", 'configuration': { 'HostName': '" + host + "' } }";
        }

        [Fact]
        public void RegisterConnectsToTheKernelByAddressOrAlias()
        {
            var rig = Lab(Recent("sim", "127.0.0.7", "veos-host", false));
            var seeker = rig.Seeker<VEOSSeeker>(PlatformType.VEOS);

            // The first kernel is given only by the alias localhost; the second matches the
            // inactive recent entry "sim".
            var platforms = seeker.RegisterPlatforms(Rig.Infos(Kernel(null, alias: "localhost"), Kernel("127.0.0.7"))).Cast<PlatformObject>().ToList();

            // An unknown kernel gets the default name "VEOS", and a kernel known from recent takes
            // that entry's name.
            Assert.Equal(new[] { "VEOS", "sim" }, platforms.Select(x => x.PoName));
            Assert.Equal("127.0.0.1", platforms[0].CreationInfo["NetClient"]);
            Assert.True(((IVeosAccess)platforms[0].CreationInfo["VeosAccess"]).IsConnected);
            var info = platforms[0].RegisterInfo;
            Assert.Equal(("127.0.0.1", "veos-local"), (info.IPAddress, info.Configuration["HostName"]));
            // Registering marks the recent entry active.
            Assert.True(rig.Recent.Single(x => x.Name == "sim").Active);
        }

        /// <summary>
        /// Expected messages are comma-separated and must match in order and count. "REGISTERED"
        /// registers kernel .7 first; "ACTIVE" and "INACTIVE" seed a recent entry for .7 instead.
        /// </summary>
        [Theory]
        [InlineData(null, "", "ErrorVeosNoIpAddressOrAliasName,ErrorNoVEOSIpAddress,ErrorVeosException")]
        [InlineData("127.0.0.5", "", "ErorVeosCouldNotConnectToKernel")]
        [InlineData("127.0.0.9", "", "ErrorNoVEOSIpAddress,ErrorVeosException")]
        [InlineData("127.0.0.7", "REGISTERED", "ErrorVeosAlreadyRegistered")]
        [InlineData("127.0.0.8", "REGISTERED", "ErrorVeosAlreadyRegisteredWithDifferentIp")]
        [InlineData("127.0.0.8", "ACTIVE", "ErrorVeosAlreadyRegisteredWithDifferentIpActivatedButNotRegistered")]
        [InlineData("127.0.0.8", "INACTIVE", "ErrorVeosAlreadyRegisteredWithDifferentIpDeactivated")]
        public void RegisterRefusesKernelsItCannotReachOrAlreadyKnows(string address, string known, string messages)
        {
            // In the ACTIVE and INACTIVE cases, the recent entry is at .7 with host veos-host, and
            // the cases register .8, which has the same host.
            var rig = Lab(known == "ACTIVE" || known == "INACTIVE" ? Recent("sim", "127.0.0.7", "veos-host", known == "ACTIVE") : "");
            var seeker = rig.Seeker<VEOSSeeker>(PlatformType.VEOS);
            if (known == "REGISTERED")
            {
                seeker.RegisterPlatforms(Rig.Infos(Kernel("127.0.0.7")));
            }

            int before = rig.Registered.Count;
            // This seeker reports a refusal as an empty result, not as null.
            Assert.Empty(seeker.RegisterPlatforms(Rig.Infos(Kernel(address))));
            Assert.Equal(before, rig.Registered.Count);
            // The preliminary registration in the REGISTERED case must raise no message, or this
            // comparison fails.
            Assert.Equal(messages.Split(','), rig.Messages);
        }

        [Fact]
        public void StartupRegistersTheActiveRecentKernels()
        {
            var rig = Lab(Recent("sim", "127.0.0.7", "veos-host", true) + ", " + Recent("off", "127.0.0.1", "veos-local", false));
            rig.Seeker<VEOSSeeker>(PlatformType.VEOS, startupSeeking: true);

            // Only the active recent entry is registered at startup; "off" is skipped.
            Assert.Equal(new[] { "sim" }, rig.Registered);
        }

        [Fact]
        public void ScanListsEveryKernel()
        {
            var scan = Lab().Seeker<VEOSSeeker>(PlatformType.VEOS).ScanPlatforms().First();

            // The kernel's host name is reported as the alias name.
            Assert.Equal(("127.0.0.1", "5.2", "/opt/veos", "veos-local"), (scan.IPAddress, scan.Version, scan.InstallationPath, scan.AliasName));
        }

        [Fact]
        public void ActivateCreatesTheKernelWithoutUpdatingRecentHardware()
        {
            var rig = Lab();
            var seeker = rig.Seeker<VEOSSeeker>(PlatformType.VEOS);
            var info = Rig.Infos(Kernel("127.0.0.7", "sim"))[0];

            var platform = seeker.ActivatePlatform(info);
            Assert.Equal("sim", platform.PoName);
            // Activating the same info again returns the very same platform object.
            Assert.Same(platform, seeker.ActivatePlatform(info));
            Assert.Empty(rig.Recent);
        }

        [Fact]
        public void AnActivatedKernelsNameIsNotGivenToTheNextAndAssignmentByAddressFindsEach()
        {
            var rig = Lab();
            var seeker = rig.Seeker<VEOSSeeker>(PlatformType.VEOS);
            seeker.ActivatePlatform(Rig.Infos(Kernel("127.0.0.1"))[0]);
            seeker.RegisterPlatforms(Rig.Infos(Kernel("127.0.0.7")));

            // The activated kernel holds "VEOS", so the registered one is numbered "VEOS_2".
            Assert.Equal(new[] { "VEOS", "VEOS_2" }, rig.Registered);
            var platform = (PlatformObject)rig.Assign(seeker, "{ 'mode': 'ByIpAddress', 'connectionType': 'NetConnection', 'netClient': '127.0.0.7' }");
            Assert.Equal("127.0.0.7", platform.RegisterInfo.IPAddress);
        }

        /// <summary>
        /// ByPlatformType assigns the registered "sim" even though the net client is another
        /// kernel. Undefined assigns "sim" when the net client is its address, and otherwise
        /// registers the kernel at the net client under the default name.
        /// </summary>
        [Theory]
        [InlineData("ByPlatformType", "127.0.0.1", "sim")]
        [InlineData("Undefined", "127.0.0.7", "sim")]
        [InlineData("Undefined", "127.0.0.1", "VEOS")]
        public void AssignmentAssignsTheMatchingKernelOrRegistersTheOneAtTheNetClient(string mode, string netClient, string expected)
        {
            var rig = Lab();
            var seeker = rig.Seeker<VEOSSeeker>(PlatformType.VEOS);
            seeker.RegisterPlatforms(Rig.Infos(Kernel("127.0.0.7", "sim")));
            Assert.Equal(expected, rig.Assign(seeker, "{ 'mode': '" + mode + "', 'connectionType': 'NetConnection', 'netClient': '" + netClient + "' }").PoName);
            Assert.Equal(expected, rig.Experiment.AssignedPlatform.PoName);
        }

        [Theory]
        [InlineData(VeosAccessMessageSeverityType.Fatal, VeosAccessMessageDialogFormatType.OnlyWarningMessageBox, Severity.Catastrophic, DialogFormat.WarningMessageBox)]
        [InlineData(VeosAccessMessageSeverityType.ImmediateSuccess, VeosAccessMessageDialogFormatType.OnlyHelp, Severity.Success, DialogFormat.OnlyHelp)]
        [InlineData(VeosAccessMessageSeverityType.Warning, VeosAccessMessageDialogFormatType.NoDialog, Severity.Warning, DialogFormat.NoDialog)]
        public void KernelMessagesReachTheHostsMessageHandler(VeosAccessMessageSeverityType severity, VeosAccessMessageDialogFormatType format, Severity expectedSeverity, DialogFormat expectedFormat)
        {
            // The seeker is created only for its effect and must exist before the dispatch.
            Lab().Seeker<VEOSSeeker>(PlatformType.VEOS);

            MessageDispatcher.Dispatch(PlatformFamily.VEOS, new VeosAccessMessage
            {
                ModuleName = "VEOS", MainModuleNumber = 12, SubModuleNumber = 3, MessageCode = 42, Severity = severity, DialogFormat = format,
                Values = { "model.osa", 7 },
            });

            // Single expects the log to hold just this message.
            BaseMessage message = MessageWrapper.Log.Single();
            Assert.Equal(("VEOS", 12, 3, 42), (message.ModuleName, message.MainModuleNumber, message.SubModuleNumber, message.MessageCode));
            // Fatal maps to Catastrophic and ImmediateSuccess to Success, while Warning keeps its
            // name; OnlyWarningMessageBox maps to WarningMessageBox.
            Assert.Equal((expectedSeverity, expectedFormat), (message.Severity, message.DialogFormat));
            // The values travel in order as the message parameters.
            Assert.Equal(new object[] { "model.osa", 7 }, message.Parameters.Select(x => x.Value));
        }
    }
}
