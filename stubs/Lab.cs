// Stand-in for the hardware around the host: the simulated lab, read from one JSON document.
// The board driver, network platform discovery and VEOS kernel access stand-ins answer from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Foundation;

namespace torneTec.PlatformManagement.Host
{
    public class LabBoard
    {
        public string Type { get; set; }
        public uint Serial { get; set; }
        public int Port { get; set; }
        public int Index { get; set; }
        public bool PlugAndPlay { get; set; } = true;
        public string BoardName { get; set; }
        public string NetBox { get; set; }
        public int Cores { get; set; } = 1;
        public int Core { get; set; }
        public int? TotalCores { get; set; }
        public int McSystem { get; set; }
        public int Csn { get; set; }
        public List<int> Gigalink { get; set; }
    }

    public class LabNetBox
    {
        public string Address { get; set; }
        public int Type { get; set; } = 1;
        public int Error { get; set; }
    }

    public class LabDriverEntry
    {
        public string Type { get; set; }
        public int Port { get; set; }
        public string NetBox { get; set; }
        public string BoardName { get; set; }
    }

    public class LabUnit
    {
        public string Ip { get; set; }
        public string Mac { get; set; }
        public string BoardName { get; set; }
        public string HostName { get; set; }
        public string Serial { get; set; }
        public string DsNumber { get; set; }
        public string SystemName { get; set; }
        public string Family { get; set; }
        public bool Online { get; set; } = true;
    }

    public class LabKernel
    {
        public string Address { get; set; }
        public string HostName { get; set; }
        public string Version { get; set; }
        public string InstallationPath { get; set; }
        public string Error { get; set; }
    }

    /// <summary>The simulated hardware: what the board driver, the network and the VEOS kernels answer.</summary>
    public class Lab
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>The lab the stand-ins answer from.</summary>
        public static Lab Current { get; set; } = new Lab();

        public List<LabBoard> Boards { get; set; } = new List<LabBoard>();
        public List<LabNetBox> NetBoxes { get; set; } = new List<LabNetBox>();
        public List<LabDriverEntry> Driver { get; set; } = new List<LabDriverEntry>();
        public List<LabUnit> Units { get; set; } = new List<LabUnit>();
        public List<LabKernel> Kernels { get; set; } = new List<LabKernel>();

        [JsonIgnore]
        public List<PlatformRegisterInfo> Recent { get; } = new List<PlatformRegisterInfo>();

        public static Lab Parse(JsonElement element)
        {
            Lab lab = element.Deserialize<Lab>(Json);
            if (element.TryGetProperty("recent", out JsonElement recent))
            {
                lab.Recent.AddRange(recent.EnumerateArray().Select(ReadRegisterInfo));
            }

            return lab;
        }

        /// <summary>Reads a register info: its properties by name, configuration values and children.</summary>
        public static PlatformRegisterInfo ReadRegisterInfo(JsonElement element)
        {
            PlatformRegisterInfo info = new PlatformRegisterInfo { Active = true };
            foreach (JsonProperty p in element.EnumerateObject())
            {
                switch (p.Name.ToLowerInvariant())
                {
                    case "children":
                        foreach (JsonElement child in p.Value.EnumerateArray())
                        {
                            info.AddChild(ReadRegisterInfo(child));
                        }

                        break;
                    case "configuration":
                        foreach (JsonProperty c in p.Value.EnumerateObject())
                        {
                            info.Configuration[c.Name] = ReadValue(c.Value);
                        }

                        break;
                    default:
                        var property = typeof(PlatformRegisterInfo).GetProperties()
                            .First(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                        property.SetValue(info, p.Value.Deserialize(property.PropertyType, Json));
                        break;
                }
            }

            return info;
        }

        private static object ReadValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.Number: return value.GetInt32();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return value.GetString();
            }
        }

        internal LabNetBox FindNetBox(string address)
        {
            return NetBoxes.FirstOrDefault(x => x.Address == address);
        }

        internal LabBoard FindBoard(uint serial)
        {
            return serial == 0 ? null : Boards.FirstOrDefault(x => x.Serial == serial);
        }
    }
}
