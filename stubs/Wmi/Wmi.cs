// Stand-in for WMI's System.Management, which Mono does not implement. It holds only the members that
// ElriVik.GetLogicalPathFromSharePath calls, and answers "Select * From Win32_Share Where Name = '...'"
// from this machine's share table in Samba's form ([name] sections with "path = ..."): the file that
// the environment variable ELRIVIK_SHARES names, or /etc/samba/smb.conf. The scope's server and the
// credentials are not used: every scope is this machine.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string name, string path)
        {
            _properties["Name"] = name;
            _properties["Path"] = path;
        }

        public object this[string propertyName]
        {
            get
            {
                return _properties[propertyName];
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex ShareQuery = new Regex(@"^\s*Select\s+\*\s+From\s+Win32_Share\s+Where\s+Name\s*=\s*'((?:[^'\\]|\\.)*)'\s*$", RegexOptions.IgnoreCase);

        private readonly SelectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            _query = query;
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match match = ShareQuery.Match(_query.QueryString);
            if (!match.Success)
            {
                throw new NotSupportedException(string.Format("Only Win32_Share by name is answered here: {0}", _query.QueryString));
            }
            string shareName = Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");
            string shareFile = Environment.GetEnvironmentVariable("ELRIVIK_SHARES");
            if (string.IsNullOrEmpty(shareFile))
            {
                shareFile = "/etc/samba/smb.conf";
            }
            List<ManagementObject> result = new List<ManagementObject>();
            string section = null;
            foreach (string rawLine in File.ReadAllLines(shareFile))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (section != null && equals > 0 && section.Equals(shareName, StringComparison.OrdinalIgnoreCase)
                    && line.Substring(0, equals).Trim().Equals("path", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(new ManagementObject(section, line.Substring(equals + 1).Trim()));
                }
            }
            return result;
        }
    }
}
