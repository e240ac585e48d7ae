/*
 * Serializes an object to JSON text with DataContractJsonSerializer, choosing the contract from
 * the object's runtime type so that derived request types keep their extra members.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ZalviTor.Utils.RestClient.Serializers
{
    public static class JsonWriter
    {
        public static string WriteToString(object entity)
        {
            // ToArray copies the written bytes even though the using block in WriteToStream has
            // already closed the stream.
            var ms = WriteToStream(entity);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static MemoryStream WriteToStream(object entity)
        {
            // A null entity throws here, before any serializer is built.
            var dataContractJsonSerializer = new DataContractJsonSerializer(entity.GetType());
            using (var memoryStream = new MemoryStream())
            {
                dataContractJsonSerializer.WriteObject(memoryStream, entity);
                memoryStream.Position = 0;
                return memoryStream;
            }
        }
    }
}
