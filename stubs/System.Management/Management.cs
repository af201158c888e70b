/*
 * Stand-in for WMI (System.Management), which Mono cannot query. Holds only what the watchers call.
 * A query reads, afresh each time, the file named by its text plus ".txt" in the folder named by
 * WMI_STANDIN_DIR (default "wmi"): one instance a line, tab-separated Property=Value pairs.
 */
namespace System.Management
{
    using System.Collections.Generic;
    using System.IO;

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, string> m_dProperties = new Dictionary<string, string>();

        internal ManagementObject(string sLine)
        {
            foreach (string sPair in sLine.Split('\t'))
            {
                int iEqual = sPair.IndexOf('=');
                if (iEqual > 0)
                {
                    m_dProperties[sPair.Substring(0, iEqual)] = sPair.Substring(iEqual + 1);
                }
            }
        }

        public object this[string propertyName]
        {
            get
            {
                string sValue;
                return m_dProperties.TryGetValue(propertyName, out sValue) ? sValue : null;
            }
        }
    }

    public class ManagementObjectSearcher
    {
        readonly ObjectQuery m_oQuery;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_oQuery = query;
        }

        public List<ManagementObject> Get()
        {
            string sFolder = Environment.GetEnvironmentVariable("WMI_STANDIN_DIR") ?? "wmi";
            string sFile = Path.Combine(sFolder, m_oQuery.QueryString + ".txt");
            List<ManagementObject> lObjects = new List<ManagementObject>();
            if (File.Exists(sFile))
            {
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    if (sLine.Trim().Length > 0)
                    {
                        lObjects.Add(new ManagementObject(sLine));
                    }
                }
            }
            return lObjects;
        }
    }
}
