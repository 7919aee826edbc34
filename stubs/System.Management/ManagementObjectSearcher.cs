// Stand-in for WMI (System.Management), a Windows service that this machine lacks. It holds only
// what BelsaDex calls. Get() serves a query from text files: the instances of the class named
// after FROM are read from <Class>.txt, one instance's Name a line, in the folder that the
// environment variable WMI_STUB_PATH names, and kept where their Name matches the query's
// "where Name like '<pattern>'" as WQL's LIKE does.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string sQuery;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            sQuery = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(sQuery, @"\bFROM\s+(\w+)(?:\s+WHERE\s+Name\s+LIKE\s+'([^']*)')?", RegexOptions.IgnoreCase);
            string folder = Environment.GetEnvironmentVariable("WMI_STUB_PATH");
            if (!query.Success || folder == null)
            {
                throw new ManagementException("Invalid class");
            }

            string file = Path.Combine(folder, query.Groups[1].Value + ".txt");
            if (!File.Exists(file))
            {
                throw new ManagementException("Invalid class");
            }

            Regex like = new Regex(LikeToRegex(query.Groups[2].Success ? query.Groups[2].Value : "%"), RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return new ManagementObjectCollection(File.ReadAllLines(file)
                .Where(name => name.Length > 0 && like.IsMatch(name))
                .Select(name => new ManagementObject(name))
                .ToList());
        }

        // WQL's LIKE: % is any run of characters, _ is one character, the rest stands for itself.
        private static string LikeToRegex(string sPattern)
        {
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in sPattern)
            {
                regex.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }

            return regex.Append("$").ToString();
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly string sName;

        internal ManagementObject(string name)
        {
            sName = name;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!string.Equals(propertyName, "Name", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ManagementException("Not found");
                }

                return sName;
            }
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
