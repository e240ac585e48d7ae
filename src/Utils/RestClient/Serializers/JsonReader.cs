/*
 * Deserializes JSON into data-contract types with DataContractJsonSerializer, reading either from
 * a stream or from a string that is first encoded to UTF-8 bytes.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ZalviTor.Utils.RestClient.Serializers
{
    public static class JsonReader
    {
        public static TJson Read<TJson>(Stream stream)
        {
            var deserializer = new DataContractJsonSerializer(typeof(TJson));
            return (TJson)deserializer.ReadObject(stream);
        }

        public static TJson Read<TJson>(string jsonString)
        {
            // The temporary stream is disposed once the object has been read.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                return Read<TJson>(stream);
            }
        }
    }
}
