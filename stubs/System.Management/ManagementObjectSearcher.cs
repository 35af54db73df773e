// Stand-in for System.Management (WMI), which Mono does not implement. Where SantaKey is not built on
// Windows, this library is put beside SantaKey.exe in place of Mono's. It answers the queries that
// ConnectionForm.IsValidDevice makes ("SELECT ... FROM Win32_PnPEntity WHERE Caption LIKE '%...%'",
// or with =) from the machine's Plug and Play devices, read from the text file named by the
// environment variable WMI_PNP_DEVICES: a device a line, its Caption, a tab, its PNPDeviceID.
using System.Collections;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Query = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+Win32_PnPEntity(?:\s+WHERE\s+(\w+)\s*(LIKE|=)\s*'(.*)')?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var found = new List<ManagementBaseObject>();
            Match query = Query.Match(queryString);
            string? path = Environment.GetEnvironmentVariable("WMI_PNP_DEVICES");
            if (!query.Success || string.IsNullOrEmpty(path))
            {
                return new ManagementObjectCollection(found);
            }

            // LIKE takes % for any run of characters; WQL compares without case.
            string pattern = query.Groups[2].Value == "="
                ? Regex.Escape(query.Groups[3].Value)
                : string.Join(".*", query.Groups[3].Value.Split('%').Select(Regex.Escape));
            var where = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 2)
                {
                    continue;
                }
                var device = new ManagementBaseObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Caption"] = fields[0],
                    ["PNPDeviceID"] = fields[1],
                });
                if (!query.Groups[1].Success || where.IsMatch(device[query.Groups[1].Value]?.ToString() ?? string.Empty))
                {
                    found.Add(device);
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }
}
