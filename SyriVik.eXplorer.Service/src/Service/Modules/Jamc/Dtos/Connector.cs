/*
 * Holds what JamcService.RegisterJamc keeps from a registration: the key it was given, parsed to a
 * Guid, plus the API key, connector id and version returned by the connector.
 */
using System;

namespace SyriVik.eXplorer.Service.Modules.Jamc.Dtos
{
    /// <summary>
    /// An empty namespace keeps the data contract free of any namespace when serialized.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public class Connector
    {
        [System.Runtime.Serialization.DataMember]
        public String ApiKey { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Guid RegKey { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Int32 ConnectorId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Version { get; set; }
    }
}
