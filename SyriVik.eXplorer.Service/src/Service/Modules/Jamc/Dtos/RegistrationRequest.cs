/*
 * Defines the JSON body that JamcService.RegisterJamc posts to the connector's isv settings
 * endpoint. With no Name on the DataMember attributes, each member is serialized under its
 * property name. RegisterJamc sets only RegistrationKey, IsvApiKey and, when a proxy host is
 * given, the proxy members. The contact members stay null in that call, and the two flags stay
 * false when no proxy or proxy user is given.
 */
namespace SyriVik.eXplorer.Service.Modules.Jamc.Dtos
{
    /// <summary>
    /// The registration state object
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class RegistrationRequest
    {
      /// <summary>
      /// FirstName, LastName, Email, Phone and Notes are not set by RegisterJamc.
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public string FirstName
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string LastName
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string Email
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string Phone
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string Notes
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string RegistrationKey
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string IsvApiKey
      { 
          get; 
          set;
      }

      /// <summary>
      /// Set to true only together with ProxyHost and ProxyPort.
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public bool UseProxy
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string ProxyHost
      { 
          get; 
          set;
      }

      /// <summary>
      /// The port is kept as a string and is passed through unparsed.
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public string ProxyPort
      { 
          get; 
          set;
      }

      /// <summary>
      /// Set to true only when a proxy user name accompanies the proxy host.
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      public bool UseProxyCredentials
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string ProxyUserName
      { 
          get; 
          set;
      }

      [System.Runtime.Serialization.DataMember]
      public string ProxyPassword
      { 
          get; 
          set;
      }
    }
}
