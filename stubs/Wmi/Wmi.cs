// Stand-in for WMI (System.Management), which Mono does not implement: only the members that
// RZ.LicenseLib.MachineInfo calls, answered from this machine. Win32_LogicalDisk's
// VolumeSerialNumber comes from the machine id (/etc/machine-id), Win32_Processor's ProcessorId
// from /proc/cpuinfo, Win32_NetworkAdapterConfiguration from the network interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    /// <summary>
    /// Every Get or GetInstances call reads its Linux source afresh, with nothing cached. Unlike
    /// WMI, an instance carries only the properties set here, so reading any other property, such
    /// as an adapter's Description, throws ManagementException. Get looks only at the class name
    /// before the first '.' of the path and ignores the key after it.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class PropertyData
    {
        public PropertyData(object value) { Value = value; }
        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal void Set(string name, object value) { values[name] = value; }
        public PropertyData this[string name]
        {
            get
            {
                if (!values.TryGetValue(name, out object value))
                    throw new ManagementException("Not found: " + name);
                return new PropertyData(value);
            }
        }
    }

    public class ManagementObject : IDisposable
    {
        readonly string path;

        internal ManagementObject() { }

        /// <summary>A WMI object path such as win32_logicaldisk.deviceid="C:".</summary>
        public ManagementObject(string path) { this.path = path; }

        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string name] => Properties[name].Value;

        /// <summary>Loads the object's properties; only Win32_LogicalDisk is known.</summary>
        public void Get()
        {
            string cls = path.Split('.')[0];
            if (!cls.Equals("win32_logicaldisk", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid class: " + cls);
            // Every drive letter is the root file system here; Windows gives 8 hex digits.
            string id = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }.Where(File.Exists)
                .Select(f => File.ReadAllText(f).Trim()).FirstOrDefault(s => s.Length >= 8)
                ?? throw new ManagementException("No machine id");
            Properties.Set("VolumeSerialNumber", id.Substring(0, 8).ToUpperInvariant());
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public IEnumerator<ManagementObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ManagementClass
    {
        readonly string name;
        public ManagementClass(string name) { this.name = name; }

        /// <summary>Win32_Processor: one per physical CPU; Win32_NetworkAdapterConfiguration: one per interface.</summary>
        public ManagementObjectCollection GetInstances()
        {
            var list = new List<ManagementObject>();
            if (name.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                // /proc/cpuinfo holds one block per logical processor; keep one per "physical id".
                var seen = new HashSet<string>();
                foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var f = block.Split('\n').Where(l => l.Contains(':')).GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                        .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                    if (!f.ContainsKey("processor") || !seen.Add(f.TryGetValue("physical id", out string socket) ? socket : ""))
                        continue;
                    var o = new ManagementObject();
                    o.Properties.Set("ProcessorId", ProcessorId(f));
                    list.Add(o);
                }
            }
            else if (name.Equals("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase))
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().OrderBy(n => n.Name))
                {
                    byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                    var o = new ManagementObject();
                    // IPEnabled here means up, not loopback and with a nonzero MAC address, while
                    // in WMI the property tells whether TCP/IP is bound and enabled on the
                    // adapter, so the two can differ for the same interface.
                    o.Properties.Set("IPEnabled", nic.OperationalStatus == OperationalStatus.Up
                        && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Any(b => b != 0));
                    o.Properties.Set("MacAddress", mac.Length == 0 ? null : string.Join(":", mac.Select(b => b.ToString("X2"))));
                    list.Add(o);
                }
            }
            else
                throw new ManagementException("Invalid class: " + name);
            return new ManagementObjectCollection(list);
        }

        // x86: feature flags (CPUID 1 EDX) then signature (CPUID 1 EAX) in hex, as Windows shows
        // it; other processors: implementer, variant, part and revision.
        static string ProcessorId(Dictionary<string, string> f)
        {
            if (!f.ContainsKey("cpu family"))
                return string.Concat(new[] { "CPU implementer", "CPU variant", "CPU part", "CPU revision" }
                    .Select(k => f.TryGetValue(k, out string v) ? v.Replace("0x", "").ToUpperInvariant() : ""));
            string[] edxBits = { "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", "", "sep", "mtrr", "pge", "mca", "cmov",
                "pat", "pse36", "pn", "clflush", "", "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe" };
            var flags = new HashSet<string>((f.TryGetValue("flags", out string fl) ? fl : "").Split(' '));
            uint edx = 0;
            for (int i = 0; i < 32; i++)
                if (edxBits[i] != "" && flags.Contains(edxBits[i]))
                    edx |= 1u << i;
            uint family = uint.Parse(f["cpu family"]), model = uint.Parse(f["model"]), stepping = uint.Parse(f["stepping"]);
            uint eax = (stepping & 0xF) | ((model & 0xF) << 4) | ((model >> 4) << 16)
                | ((family > 15 ? 15 : family) << 8) | ((family > 15 ? family - 15 : 0) << 20);
            return edx.ToString("X8") + eax.ToString("X8");
        }
    }
}
