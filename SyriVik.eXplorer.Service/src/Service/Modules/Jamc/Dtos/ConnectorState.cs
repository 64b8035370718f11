/*
 * Carries the state that CheckApiState reads, serialized as lower-case status and version.
 */
namespace SyriVik.eXplorer.Service.Modules.Jamc.Dtos
{
    [System.Runtime.Serialization.DataContract]
    public class ConnectorState
    {
        /// <summary>
        /// CheckApiState also fills this with a local status enum name when the call fails.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "status")]
        public string Status { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
