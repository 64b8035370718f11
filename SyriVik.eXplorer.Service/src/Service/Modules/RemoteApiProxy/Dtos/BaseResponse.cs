/*
 * Base shape of a remote API reply: a validity flag, a list of code and description errors, and a
 * string return value.
 */
using System.Collections.Generic;

namespace SyriVik.eXplorer.Service.Modules.RemoteApiProxy.Dtos
{
    [System.Runtime.Serialization.DataContract]
    public class BaseResponse
    {
        /// <summary>
        /// Errors is an empty list after construction; a data-contract deserializer does not run
        /// constructors, so it can be null when the payload omits it.
        /// </summary>
        public BaseResponse()
        {
            Errors = new List<CodeDesc>();
        }

        [System.Runtime.Serialization.DataMember]
        public bool IsValid { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<CodeDesc> Errors { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReturnValue { get; set; }
    }
}
