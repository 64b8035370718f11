/*
 * Lists of URLs and file paths to check, carried as a data contract; nothing here fills or reads
 * them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    [System.Runtime.Serialization.DataContract]
    public class TraceModel
    {
        [System.Runtime.Serialization.DataMember]
        public List<string> CheckUrls { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<string> CheckFiles { get; set; }
    }
}
