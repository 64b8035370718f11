/*
 * Registration details to upload for a customer: customer code, explorer data identifier, and the
 * connector's API key, id and version.
 */
namespace SyriVik.eXplorer.Service.Modules.RemoteApiProxy.Dtos
{
    [System.Runtime.Serialization.DataContract]
    public class UploadRegistrationRequest
    {
        [System.Runtime.Serialization.DataMember]
        public string CustomerCode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ExplorerDataIdentifier { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ApiKey { get; set; }

        /// <summary>
        /// Nullable, so the request can be sent without a connector id.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? ConnectorId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Version { get; set; }
    }
}
