// Stand-in for WMI, which Mono lacks: answers the serial-port query from the device table that
// stubs/gauge writes, a line "DeviceID<TAB>Caption" a port, in $GAUGE_PORTS or /tmp/gauge-ports.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject : Dictionary<string, object>
    {
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public List<ManagementBaseObject> Get()
        {
            string path = Environment.GetEnvironmentVariable("GAUGE_PORTS") ?? "/tmp/gauge-ports";
            return (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(line => line.Split('\t'))
                .Select(fields => new ManagementBaseObject { { "DeviceID", fields[0] }, { "Caption", fields[1] } }).ToList();
        }
    }
}
