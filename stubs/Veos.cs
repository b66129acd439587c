// Stand-in for VEOS kernel access: kernels of the simulated lab answer at their addresses, and a
// kernel's message reaches the adaptors registered with the message dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using torneTec.Common.ProductApis.VeosSimulationAccess.Exceptions;
using torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling;
using torneTec.PlatformManagement.Host;

namespace torneTec.Common.ProductApis.VeosSimulationAccess.Exceptions
{
    public class VeosAccessException : Exception
    {
        public VeosAccessException(string message) : base(message) { }
    }
}

namespace torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling
{
    public enum VeosAccessMessageDialogFormatType
    {
        NoDialog, OnlyClose, OnlyErrorMessageBox, OnlyHelp, OnlyInformationMessageBox, OnlyLinkToManual,
        OnlyLinkToProjectCatalog, OnlyQuestionMessageBox, OnlyWarningMessageBox
    }

    public enum VeosAccessMessageSeverityType { Debug, Error, Fatal, Information, Transaction, Warning, ImmediateSuccess }

    public interface IVeosAccessMessageParameter
    {
        object Value { get; }
    }

    public interface IVeosAccessMessage
    {
        int MainModuleNumber { get; }
        int SubModuleNumber { get; }
        int MessageCode { get; }
        string ModuleName { get; }
        IEnumerable<IVeosAccessMessageParameter> Parameters { get; }
        VeosAccessMessageDialogFormatType DialogFormat { get; }
        VeosAccessMessageSeverityType Severity { get; }
    }
}

namespace torneTec.Common.ProductApis.VeosSimulationAccess
{
    public interface IVeosEndPoint
    {
        IPAddress IpAddress { get; }
        Version Version { get; }
        string InstallationPath { get; }
        string HostName { get; }
    }

    public interface IVeosAccess
    {
        void Connect();
        bool IsConnected { get; }
        IVeosEndPoint EndPoint { get; }
    }

    public class VeosScanResult
    {
        public VeosScanResult(IEnumerable<IVeosEndPoint> endPoints) { EndPoints = endPoints; }

        public IEnumerable<IVeosEndPoint> EndPoints { get; }
    }

    public class VeosAccessFactory
    {
        public static VeosAccessFactory Instance { get; } = new VeosAccessFactory();

        public IVeosAccess CreateVeosAccess(IPAddress address) { return new KernelAccess(address); }

        public VeosScanResult ScanForVeosEndPoints()
        {
            return new VeosScanResult(Lab.Current.Kernels.Select(x => new KernelEndPoint(x)).ToList());
        }

        private sealed class KernelEndPoint : IVeosEndPoint
        {
            public KernelEndPoint(LabKernel kernel)
            {
                IpAddress = IPAddress.Parse(kernel.Address);
                Version = Version.Parse(kernel.Version ?? "0.0");
                InstallationPath = kernel.InstallationPath;
                HostName = kernel.HostName;
            }

            public IPAddress IpAddress { get; }
            public Version Version { get; }
            public string InstallationPath { get; }
            public string HostName { get; }
        }

        private sealed class KernelAccess : IVeosAccess
        {
            private readonly IPAddress address;

            public KernelAccess(IPAddress address) { this.address = address; }

            public bool IsConnected { get; private set; }

            public IVeosEndPoint EndPoint { get; private set; }

            public void Connect()
            {
                if (address == null || address.Equals(IPAddress.None))
                {
                    throw new VeosAccessException("No kernel address given.");
                }

                LabKernel kernel = Lab.Current.Kernels.FirstOrDefault(x => IPAddress.Parse(x.Address).Equals(address));
                if (kernel?.Error != null)
                {
                    throw new VeosAccessException(kernel.Error);
                }

                IsConnected = kernel != null;
                EndPoint = kernel == null ? null : new KernelEndPoint(kernel);
            }
        }
    }
}

namespace torneTec.PlatformManagement.MessageHandling
{
    public enum PlatformFamily { VEOS }

    public class VeosMessageAdaptor
    {
        private readonly Action<IVeosAccessMessage> callback;

        public VeosMessageAdaptor(Action<IVeosAccessMessage> callback) { this.callback = callback; }

        public void Deliver(IVeosAccessMessage message) { callback(message); }
    }

    public static class MessageDispatcher
    {
        private static readonly List<Tuple<PlatformFamily, VeosMessageAdaptor>> Adaptors = new List<Tuple<PlatformFamily, VeosMessageAdaptor>>();

        public static void AddMessageAdaptor(PlatformFamily family, VeosMessageAdaptor adaptor) { Adaptors.Add(Tuple.Create(family, adaptor)); }

        /// <summary>A kernel sends a message: every adaptor registered for the family gets it.</summary>
        public static void Dispatch(PlatformFamily family, IVeosAccessMessage message)
        {
            foreach (var adaptor in Adaptors.Where(x => x.Item1 == family).ToList())
            {
                adaptor.Item2.Deliver(message);
            }
        }

        /// <summary>Forgets the adaptors, as a new host start does.</summary>
        public static void Clear() { Adaptors.Clear(); }
    }
}

namespace torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling
{
    /// <summary>A message as a kernel sends it.</summary>
    public class VeosAccessMessage : IVeosAccessMessage
    {
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public string ModuleName { get; set; }
        public List<object> Values { get; set; } = new List<object>();
        public VeosAccessMessageDialogFormatType DialogFormat { get; set; }
        public VeosAccessMessageSeverityType Severity { get; set; }

        public IEnumerable<IVeosAccessMessageParameter> Parameters { get { return Values.Select(x => new Parameter(x)).ToList(); } }

        private sealed class Parameter : IVeosAccessMessageParameter
        {
            public Parameter(object value) { Value = value; }

            public object Value { get; }
        }
    }
}
