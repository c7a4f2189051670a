/*
 * Converts between JSON text and objects with DataContractJsonSerializer, encoding the text as
 * UTF-8 in both directions.
 */
using System.IO;
using System.Text;

namespace TransferUI.Utilities.Bookmark
{
    public static class JsonSerializer
    {
        public static T Parse<T>(string jsonString)
        {
            using (MemoryStream mStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                return (T)ser.ReadObject(mStream);
            }
        }

        public static string Stringify(object jsonObject)
        {
            using (MemoryStream mStream = new MemoryStream())
            {
                // The serializer is built from the object's runtime type, not its declared type,
                // so a null argument throws at GetType.
                var dCSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(jsonObject.GetType());
                dCSerializer.WriteObject(mStream, jsonObject);
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
        }
    }

}
