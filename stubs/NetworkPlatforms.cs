// Stand-in for network platform discovery: finds the lab's network units (processing units of
// DS1007, DS1202, DS1403 and SCALEXIO systems) by search pattern and raises the connected event
// when a unit comes on line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.PlatformManagement.Host;

namespace torneTec.Common.Foundation.Core
{
    public class Platform
    {
        public enum ProductFamily { DS1007Family, DsSimBoardMicro, DsSimBoardMid, Scalexio }

        public enum SearchPattern { IpAddress, HostName, BoardName, MAC }

        public class NewPlatformEventArgs : EventArgs
        {
            public NewPlatformEventArgs(IDisposable handle) { PlatformHandle = handle; }

            public IDisposable PlatformHandle { get; }
        }

        public class Result
        {
            public Result(bool succeeded) { Succeeded = succeeded; }

            public bool Succeeded { get; }
        }

        internal static readonly List<Tuple<PlatformHandle, Action<NewPlatformEventArgs>>> Waiting = new List<Tuple<PlatformHandle, Action<NewPlatformEventArgs>>>();

        public static IDisposable CreatePlatformHandle(IEnumerable<Pair<string, SearchPattern>> patterns, ProductFamily family)
        {
            return new PlatformHandle(patterns.ToList(), family);
        }

        /// <summary>Succeeds when every pattern of the handle finds an on-line unit.</summary>
        public static Result ScanForPlatform(IDisposable handle, bool wait = true)
        {
            return new Result(((PlatformHandle)handle).Scan());
        }

        public static Result ScanForPlatforms(TimeSpan timeout, ProductFamily family, out IEnumerable<IDisposable> handles)
        {
            handles = Lab.Current.Units.Where(x => x.Online && x.Family == family.ToString())
                .Select(x => CreatePlatformHandle(new[] { new Pair<string, SearchPattern>(x.Ip, SearchPattern.IpAddress) }, family))
                .ToList();
            return new Result(true);
        }

        public static Result GetPlatformInformation(IDisposable handle, out IEnumerable<IFunction<string, object>> infos)
        {
            PlatformHandle platformHandle = (PlatformHandle)handle;
            bool found = platformHandle.Scan();
            infos = platformHandle.Units.Select(x => (IFunction<string, object>)new UnitInformation(x)).ToList();
            return new Result(found);
        }

        public static void RegisterOnPlatformConnected(IDisposable handle, Action<NewPlatformEventArgs> callback)
        {
            Waiting.Add(Tuple.Create((PlatformHandle)handle, callback));
        }

        public static void UnregisterOnPlatformConnected(IDisposable handle, Action<NewPlatformEventArgs> callback)
        {
            Waiting.RemoveAll(x => x.Item1 == handle && x.Item2 == callback);
        }

        /// <summary>A unit of the lab comes on line; the handles waiting for it are told.</summary>
        public static void BringOnline(string ipAddress)
        {
            foreach (LabUnit unit in Lab.Current.Units.Where(x => x.Ip == ipAddress))
            {
                unit.Online = true;
            }

            foreach (var waiting in Waiting.ToList().Where(x => x.Item1.Scan()))
            {
                waiting.Item2(new NewPlatformEventArgs(waiting.Item1));
            }
        }

        private sealed class UnitInformation : IFunction<string, object>
        {
            private readonly Dictionary<string, object> values;

            public UnitInformation(LabUnit unit)
            {
                values = new Dictionary<string, object>
                {
                    ["Name"] = unit.HostName, ["SerialNumber"] = unit.Serial, ["IPAddress"] = IPAddress.Parse(unit.Ip),
                    ["HostName"] = unit.HostName, ["MacAddress"] = unit.Mac, ["BoardName"] = unit.BoardName,
                    ["SystemName"] = unit.SystemName, ["DSNumber"] = unit.DsNumber, ["IpAddress"] = unit.Ip, ["MAC"] = unit.Mac,
                };
            }

            public object Apply(string key) { return values.TryGetValue(key, out object value) ? value : null; }
        }
    }
}

namespace torneTec.PlatformManagement.Host
{
    using torneTec.Common.Foundation.Core;

    /// <summary>A handle on the network units that a set of search patterns names.</summary>
    public sealed class PlatformHandle : IDisposable
    {
        private readonly List<Pair<string, Platform.SearchPattern>> patterns;
        private readonly Platform.ProductFamily family;

        public PlatformHandle(List<Pair<string, Platform.SearchPattern>> patterns, Platform.ProductFamily family)
        {
            this.patterns = patterns;
            this.family = family;
        }

        /// <summary>The on-line units found by the last scan.</summary>
        public List<LabUnit> Units { get; } = new List<LabUnit>();

        public bool Scan()
        {
            Units.Clear();
            foreach (var pattern in patterns)
            {
                LabUnit unit = Lab.Current.Units.FirstOrDefault(x => x.Online && x.Family == family.ToString() && Matches(x, pattern));
                if (unit == null)
                {
                    return false;
                }

                Units.Add(unit);
            }

            return Units.Any();
        }

        public void Dispose() { }

        private static bool Matches(LabUnit unit, Pair<string, Platform.SearchPattern> pattern)
        {
            string value;
            switch (pattern.Second)
            {
                case Platform.SearchPattern.IpAddress: value = unit.Ip; break;
                case Platform.SearchPattern.HostName: value = unit.HostName; break;
                case Platform.SearchPattern.BoardName: value = unit.BoardName; break;
                default: value = unit.Mac; break;
            }

            return string.Equals(value, pattern.First, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace torneTec.Common.CorePlatformManagement.Operations
{
    using torneTec.PlatformManagement.Host;

    /// <summary>Keeps the network platforms that the host synchronizes, by name.</summary>
    public class SmartSynchronizer
    {
        private readonly Dictionary<string, IDisposable> platforms = new Dictionary<string, IDisposable>();

        public static SmartSynchronizer Instance { get; } = new SmartSynchronizer();

        public object Access { get { return this; } }

        public object Synchronizer { get { return platforms; } }

        public object AddPlatformToSynchronizer(string name, IDisposable deviceHandle, bool wakeOnLan, bool connect)
        {
            if (!(deviceHandle is PlatformHandle handle) || !handle.Scan())
            {
                return null;
            }

            platforms[name] = handle;
            return handle;
        }
    }
}
