/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, through in-memory
 * streams.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace SyriVik.eXplorer.Service
{
    public static class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            // The serializer is built for the runtime type rather than T, so a derived instance is
            // written with its own members. A null obj throws here.
            var serializer = new DataContractJsonSerializer(obj.GetType());
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                // The serializer writes UTF-8.
                var retVal = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                ms.Dispose();
                return retVal;
            }
        }

        public static T Deserialize<T>(string json)
        {
            // T needs a parameterless constructor. This instance only supplies the type and is
            // then replaced by the deserialized object.
            var obj = System.Activator.CreateInstance<T>();
            using (var ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(json)))
            {
                obj = (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(ms);
                ms.Close();
                ms.Dispose();
                return obj;
            }
        }
    }
}
