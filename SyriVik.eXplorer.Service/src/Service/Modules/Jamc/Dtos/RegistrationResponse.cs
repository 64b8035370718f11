/*
 * Maps the connector's camel-case registration reply onto properties. RegisterJamc copies only the
 * API key, connector id and version into a Connector, so RegistrationKey and ConnectorGuid are
 * read but not kept.
 */
namespace SyriVik.eXplorer.Service.Modules.Jamc.Dtos
{
    /// <summary>
    /// The response from JAM Connector
    /// </summary>
    [System.Runtime.Serialization.DataContract]
      public class RegistrationResponse
      {
          [System.Runtime.Serialization.DataMember(Name = "registrationKey")]
          public string RegistrationKey { get; set; }

          [System.Runtime.Serialization.DataMember(Name = "version")]
          public string Version { get; set; }

          [System.Runtime.Serialization.DataMember(Name = "apiKey")]
          public string ApiKey { get; set; }

          [System.Runtime.Serialization.DataMember(Name = "connectorGuid")]
          public string ConnectorGuid { get; set; }

          /// <summary>
          /// Defaults to 0 when the reply omits it.
          /// </summary>
          [System.Runtime.Serialization.DataMember(Name = "connectorId")]
          public int ConnectorId { get; set; }
      }
}
