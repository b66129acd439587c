// The example host: does the host platform management's part with the seekers on a simulated
// lab, runs the steps of a scenario and prints what comes back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml;
using torneTec.Common.Foundation.Core;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.Common.ProductApis.VeosSimulationAccess.MessageHandling;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement.Internal;
using torneTec.InterfaceDefinitions.PlatformManagement.MPPlatformInterfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Host;
using torneTec.PlatformManagement.MessageHandling;
using torneTec.PlatformManagement.PlatformSeekers;

/// <summary>
/// Runs a scenario against a simulated lab. It builds a host on the parsed lab and gives it one
/// seeker per hardware type, then runs each step in turn and prints what the step returned, the
/// records it added and the registered platforms.
/// </summary>
public static class Program
{
    /// <summary>
    /// args[0] must name the scenario JSON file, which needs "lab" and "steps" and may hold
    /// "productSettings" and "seekers". A missing required property, bad JSON or bad XML throws
    /// instead of returning 0.
    /// </summary>
    public static int Main(string[] args)
    {
        using (JsonDocument scenario = JsonDocument.Parse(File.ReadAllText(args[0])))
        {
            JsonElement root = scenario.RootElement;
            PlatformObjectManager host = new PlatformObjectManager(Lab.Parse(root.GetProperty("lab")));
            // Only a literal true picks ProductSettingsFeatureManager; an absent or false value
            // gives the plain FeatureManager. Configuration later shapes each seeker's setting by
            // whether this manager implements IProductSettingsProviderInternal.
            FeatureManager featureManager = Get(root, "productSettings")?.GetBoolean() == true ? new ProductSettingsFeatureManager() : new FeatureManager();
            List<BasePlatformSeeker> seekers = CreateSeekers(host, featureManager, Get(root, "seekers"));
            Console.WriteLine("Start:");
            // Zero offsets print every transaction and message recorded while the seekers were
            // created and activated. Driver resets are printed only if the count is no longer 0.
            PrintRecords(host, featureManager, 0, 0, 0);
            foreach (JsonElement step in root.GetProperty("steps").EnumerateArray())
            {
                // The counts are taken before the step so PrintRecords shows only what the step
                // added. For example, with 3 logged messages before a step that logs 2 more,
                // Skip(3) prints just those 2.
                int messages = MessageWrapper.Log.Count, transactions = featureManager.Transactions.Count, resets = host.Driver.Refreshes;
                Console.WriteLine();
                Console.WriteLine("Step: " + JsonSerializer.Serialize(step));
                Console.WriteLine("  returned: " + Describe(Run(host, seekers, step)));
                PrintRecords(host, featureManager, messages, transactions, resets);
                Console.WriteLine("  registered platforms:");
                foreach (IPlatformObject po in host.GetRegisteredPlatforms(null))
                {
                    Console.WriteLine("    " + Describe(po));
                }
            }
        }

        return 0;
    }

    /// <summary>One seeker per hardware type, created, configured and activated as the host does.</summary>
    private static List<BasePlatformSeeker> CreateSeekers(PlatformObjectManager host, FeatureManager featureManager, JsonElement? settings)
    {
        // Each entry pairs a platform type with a factory that gets the type, the seeker name, the
        // host and the name again. The list order is the order in which seekers are created, added
        // to the host and activated.
        var types = new List<(PlatformType, Func<PlatformType, string, BasePlatformSeeker>)>
        {
            (PlatformType.ProcessorHardwareSet, (t, n) => new PhsPlatformSeeker(t, n, host, n)),
            (PlatformType.ds1006DCI, (t, n) => new DS1006Seeker(t, n, host, n)),
            (PlatformType.DS1104, (t, n) => new DS1104Seeker(t, n, host, n)),
            (PlatformType.DS1401, (t, n) => new DS1401Seeker(t, n, host, n)),
            (PlatformType.DS1007, (t, n) => new DS1007Seeker(t, n, host, n)),
            (PlatformType.DS1202, (t, n) => new DS1202Seeker(t, n, host, n)),
            (PlatformType.DS1403, (t, n) => new DS1403Seeker(t, n, host, n)),
            (PlatformType.ScalexioProcessingUnit, (t, n) => new ScalexioSeeker(t, n, host, n)),
            (PlatformType.VEOS, (t, n) => new VEOSSeeker(t, n, host, n)),
            (PlatformType.MultiprocessorSystem, (t, n) => new MultiProcessorSeeker(t, n, host, n)),
        };
        List<BasePlatformSeeker> seekers = new List<BasePlatformSeeker>();
        foreach (var (type, create) in types)
        {
            // The name comes from the enum member name, so PlatformType.DS1104 gives "DS1104
            // seeker".
            BasePlatformSeeker seeker = create(type, type + " seeker");
            host.AddSeeker(seeker);
            seeker.PlatformRegistered += (s, e) => Console.WriteLine($"  event PlatformRegistered: {e.Platform.PoName}");
            // The foreach variable is fresh on each pass, so each handler prints the name of its
            // own seeker.
            seeker.PlatformsRefreshing += (s, e) => Console.WriteLine($"  event PlatformsRefreshing: {seeker.PoName}");
            seeker.PlatformsRefreshed += (s, e) => Console.WriteLine($"  event PlatformsRefreshed: {seeker.PoName}");
            // Settings are keyed by the enum member name, such as "VEOS". A type with no entry
            // gets a null configuration, and both startup flags stay false.
            JsonElement? setting = settings.HasValue && settings.Value.TryGetProperty(type.ToString(), out JsonElement s) ? s : (JsonElement?)null;
            // Create receives the feature manager and the configuration before the startup flags
            // are set.
            seeker.Create(featureManager, Configuration(setting, featureManager is IProductSettingsProviderInternal));
            seeker.EnableStartupSeeking = setting.HasValue && Get(setting.Value, "startupSeeking")?.GetBoolean() == true;
            seeker.InitialFullScan = setting.HasValue && Get(setting.Value, "initialFullScan")?.GetBoolean() == true;
            seekers.Add(seeker);
        }

        // Activation runs in a second loop, so every seeker is already created and added to the
        // host before the first one becomes active.
        foreach (BasePlatformSeeker seeker in seekers)
        {
            seeker.PoActive = true;
            Console.WriteLine($"{seeker.PoName}: active {seeker.PoActive}" + (seeker.Configuration == null ? string.Empty : $", configuration '{seeker.Configuration}'"));
        }

        return seekers;
    }

    /// <summary>The seeker's configuration: an XML element, inside a dictionary when the product provides settings.</summary>
    private static object Configuration(JsonElement? setting, bool productSettings)
    {
        // The result is null when there is no setting, no "configuration" property or a JSON null
        // value, because GetString returns null for a Null element.
        string xml = setting.HasValue ? Get(setting.Value, "configuration")?.GetString() : null;
        if (xml == null)
        {
            return null;
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        // With product settings, the XML goes under the key "Configuration" next to
        // "CreationInfo". CreationInfo is null when the setting has no "creationInfo".
        return productSettings
            ? new Dictionary<string, object> { ["CreationInfo"] = Get(setting.Value, "creationInfo")?.GetString(), ["Configuration"] = doc.DocumentElement }
            : (object)doc.DocumentElement;
    }

    private static object Run(PlatformObjectManager host, List<BasePlatformSeeker> seekers, JsonElement step)
    {
        // The first switch handles the calls that need no seeker. Every other call needs a
        // "seeker" property naming a PlatformType.
        string call = step.GetProperty("call").GetString();
        switch (call)
        {
            case "unitOnline":
                Platform.BringOnline(step.GetProperty("ipAddress").GetString());
                return null;
            case "kernelMessage":
                MessageDispatcher.Dispatch(PlatformFamily.VEOS, step.GetProperty("message").Deserialize<VeosAccessMessage>(Lab.Json));
                return null;
        }

        string name = Get(step, "seeker")?.GetString();
        // Enum.TryParse fails on a null or unknown name, and the step then returns a text instead
        // of throwing, so the scenario goes on. The match is case-sensitive, and a numeric string
        // parses as the enum value with that number.
        BasePlatformSeeker seeker = Enum.TryParse(name, out PlatformType type) ? seekers.FirstOrDefault(x => x.ProvidedPlatformType == type) : null;
        if (seeker == null)
        {
            return $"the host has no seeker '{name}'";
        }

        // Both lists are null when their property is absent. resetDriver, activate and
        // checkRegisterInfo enumerate them, so those steps need the property.
        var types = Get(step, "connectionTypes")?.EnumerateArray().Select(x => Enum.Parse<InterfaceConnectionType>(x.GetString())).ToList();
        var infos = Get(step, "infos")?.EnumerateArray().Select(x => (IPlatformRegisterInfo)Lab.ReadRegisterInfo(x)).ToList();
        // The predicate reads "platform" again for each registered platform. The result is null
        // when the step names no platform or none matches.
        IPlatformObject platform = host.GetRegisteredPlatforms(x => x.PoName == Get(step, "platform")?.GetString()).FirstOrDefault();
        switch (call)
        {
            // useTransaction defaults to true when the step leaves it out.
            case "seek": return seeker.SeekPlatforms(types, Get(step, "useTransaction")?.GetBoolean() ?? true);
            case "refresh": seeker.RefreshPlatforms(); return null;
            case "checkRefresh": return seeker.CheckRefreshPlatformConnection(types);
            case "refreshInterfaceConnection": seeker.RefreshInterfaceConnection(Get(step, "resetDriver")?.GetBoolean() ?? false, types); return null;
            case "resetDriver": types.ForEach(seeker.ResetDeviceDriver); return null;
            case "register": return seeker.RegisterPlatforms(infos);
            case "activate": return infos.Select(seeker.ActivatePlatform).ToList();
            case "scan": return seeker.ScanPlatforms();
            case "createRegisterInfo": return seeker.CreateRegisterInfo(platform);
            case "checkRegisterInfo": return infos.Select(seeker.IsRegisterInfoValid).ToList();
            case "registerInfo": return seeker.RegisterInfo;
            case "assign":
            case "seekAssignable":
                string assignment = step.GetProperty("assignment").GetRawText();
                // The step's "platform" is required here. Its name and the parsed seeker type form
                // a new PlatformObject that carries the assignment parsed from the raw JSON text.
                // The seeker itself receives that same raw text.
                PlatformObject experimentPlatform = new PlatformObject(host, type, step.GetProperty("platform").GetString(), null);
                experimentPlatform.AssignmentInfo = AssignmentInfo.Parse(assignment, type);
                return call == "assign" ? seeker.ApplyPlatformAssignment(assignment, experimentPlatform) : seeker.SeekAssignablePlatform(assignment);
            case "connection": return Connection(host, seeker, step);
            default: return $"the host does not know the call '{call}'";
        }
    }

    /// <summary>The host's use of the connection helper on the net boxes.</summary>
    private static object Connection(PlatformObjectManager host, BasePlatformSeeker seeker, JsonElement step)
    {
        // A new helper is made for each connection step and disposed when the step returns.
        using (ConnectionHelper helper = new ConnectionHelper(host, new MessageWrapper("Example", 0, "Example")))
        {
            string address = Get(step, "address")?.GetString();
            switch (step.GetProperty("action").GetString())
            {
                // The out index is appended to the result, for example "True, index 2". boxType
                // defaults to 1 when absent.
                case "connect": return helper.TryConnect(address, out uint index, "example", Get(step, "boxType")?.GetInt32() ?? 1) + $", index {index}";
                case "index": return helper.GetNetBoxIndex(address, out uint boxIndex) + $", index {boxIndex}";
                case "client": return helper.GetNetClient(step.GetProperty("index").GetUInt32(), out string client) + $", {client}";
                case "disconnect": helper.Disconnect(address); return null;
                case "disconnectIndex": helper.Disconnect(step.GetProperty("index").GetUInt32()); return null;
                case "isConnected": return helper.IsConnected;
                // Any action not listed, including a missing one, returns the helper's current
                // connections joined by commas.
                default: return string.Join(", ", helper.CurrentConnections);
            }
        }
    }

    /// <summary>
    /// The result is null only for a non-object element or a missing property. A property holding
    /// JSON null yields a Null element, on which GetBoolean throws while GetString returns null.
    /// </summary>
    private static JsonElement? Get(JsonElement element, string name)
    {
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out JsonElement value) ? value : (JsonElement?)null;
    }

    /// <summary>What came during a step: the feature manager's transactions, the driver's resets and the messages.</summary>
    private static void PrintRecords(PlatformObjectManager host, FeatureManager featureManager, int messages, int transactions, int resets)
    {
        // Skip(transactions) drops the entries that existed before the step.
        foreach (string transaction in featureManager.Transactions.Skip(transactions))
        {
            Console.WriteLine("  transaction " + transaction);
        }

        // The total reset count is printed, not the difference, and only when it changed during
        // the step.
        if (host.Driver.Refreshes != resets)
        {
            Console.WriteLine($"  driver resets: {host.Driver.Refreshes}");
        }

        foreach (BaseMessage message in MessageWrapper.Log.Skip(messages))
        {
            string parameters = string.Join(", ", message.Parameters.Select(x => x.Value));
            // The numbers print as main, sub and code, for example 6/1830/40, followed by the
            // parameter values in the order they were added.
            Console.WriteLine($"  message {message.GetType().Name} {message.Severity} {message.DialogFormat} {message.MainModuleNumber}/{message.SubModuleNumber}/{message.MessageCode} ({parameters})");
        }
    }

    private static string Member(IPlatformRegisterInfo member)
    {
        // The processor part is added only when the member's configuration has a "ProcessorName"
        // key.
        string processor = member.Configuration.TryGetValue("ProcessorName", out object name) ? $", processor {name}" : string.Empty;
        return $"{member.Name} (ip {member.IPAddress}, port 0x{member.PortAddress:X}, serial {member.SerialNumber}, board {member.BoardName}{processor})";
    }

    private static string Describe(object value)
    {
        // Case order matters: string and IPlatformObject are tested before IEnumerable, so a
        // string is not split into characters.
        switch (value)
        {
            case null: return "nothing";
            case string text: return text;
            case IPlatformObject po:
                IPlatformRegisterInfo info = (po as IPlatformRegister)?.RegisterInfo;
                // Members come from the register info's children when there is register info,
                // otherwise from a multiprocessor configuration's platforms. They are printed only
                // when at least one exists.
                IEnumerable<string> members = info != null ? info.Children.Select(Member) : (po as IMPConfiguration)?.Platforms.Select(x => x.PoName);
                return $"{po.PoName} [{po.ProvidedPlatformType}]" + (info == null ? string.Empty : " " + Describe(info))
                    + (members?.Any() == true ? " members: " + string.Join("; ", members) : string.Empty);
            case IPlatformRegisterInfo ri:
                string config = string.Join(", ", ri.Configuration.Select(x => $"{x.Key}={x.Value}"));
                // The MAC address and the configuration braces are printed only when they are
                // non-empty. The port is shown in hex, so 768 prints as 0x300.
                return $"{ri.Name} type {ri.PlatformType}, {ri.ConnectionType}, ip {ri.IPAddress}, port 0x{ri.PortAddress:X}, serial {ri.SerialNumber}, board {ri.BoardName}"
                    + (string.IsNullOrEmpty(ri.MACAddress) ? string.Empty : ", mac " + ri.MACAddress) + (config.Length == 0 ? string.Empty : $" {{{config}}}");
            case IPlatformScanInformation scan:
                return $"{scan.BoardName} ip {scan.IPAddress}, mac {scan.MACAddress}, serial {scan.SerialNumber}, system {scan.SystemName}, ds {scan.DSNumber}, alias {scan.AliasName}, version {scan.Version}, path {scan.InstallationPath}";
            // Each element is described recursively, so a list of platforms prints each one in
            // full, separated by " | ".
            case IEnumerable list: return "[" + string.Join(" | ", list.Cast<object>().Select(Describe)) + "]";
            default: return value.ToString();
        }
    }
}
