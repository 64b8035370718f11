/*
 * One error entry of a BaseResponse, pairing a code with its description text.
 */
namespace SyriVik.eXplorer.Service.Modules.RemoteApiProxy.Dtos
{
    [System.Runtime.Serialization.DataContract]
    public class CodeDesc
    {
        [System.Runtime.Serialization.DataMember]
        public string Code { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Description { get; set; }
    }
}
