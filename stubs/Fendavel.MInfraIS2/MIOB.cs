/*
 * Stand-in for the maker's MIOB database and its info records, which no registry serves: one store
 * for the whole process, in memory. Every change raises the database's label; a footprint asked for
 * with an older label carries the stored records.
 */
namespace Fendavel.MInfraIS2
{
    using System;
    using System.Collections.Generic;

    public interface IManagMIOBDatabase
    {
        Footprint GetFootprintTable(int label);
    }

    public class DBCMIOBWorker : IManagMIOBDatabase
    {
        public delegate void RefCMIOBChanged<T>(ref T oCMIOB);

        static readonly object oLock = new object();
        static readonly Dictionary<Type, object> dRecords = new Dictionary<Type, object>();
        static int iLabel;

        public void ChangeCMIOB<T>(RefCMIOBChanged<T> oChange) where T : class, new()
        {
            lock (oLock)
            {
                object oRecord;
                T oCMIOB = dRecords.TryGetValue(typeof(T), out oRecord) ? (T)oRecord : new T();
                oChange(ref oCMIOB);
                dRecords[typeof(T)] = oCMIOB;
                iLabel++;
            }
        }

        public Footprint GetFootprintTable(int label)
        {
            lock (oLock)
            {
                return new Footprint { Label = iLabel, Table = label < iLabel ? new List<object>(dRecords.Values) : new List<object>() };
            }
        }
    }
}

namespace Fendavel.MInfraIS2.Info
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class Local_Mapped_Drive
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string ProviderName;
    }

    [DataContract]
    public class Local_Share
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string Path;
    }

    [DataContract]
    public class CMIOB_ComputerExtended
    {
        [DataMember]
        public List<Local_Mapped_Drive> MappedDrives;
        [DataMember]
        public List<Local_Share> Shares;
    }
}
