using System.Text;
using System.Runtime.Serialization.Json;

namespace MelsaNix.Source_Files
{
    public class JSONDoubleSerializable
    {
        /// <summary>
        /// Reads JSON text into an instance of the given runtime type; the caller casts the result.
        /// </summary>
        public static object ReadToObject(string json, Type t)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(t);
                return deserializer.ReadObject(stream);
            }
        }
    }

    public abstract class JsonSerializable<T>
    {

        /// <summary>
        /// The result comes back through the ref parameter; any earlier value is overwritten.
        /// </summary>
        public static void Serialize(T serializableObject, ref string jsonString)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // serialize the object into the memory stream
                DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(T));
                Serializer.WriteObject(stream, serializableObject);

                // read the serialized json back out of the memory stream as a string
                byte[] ByteArray = stream.ToArray();
                // The serializer writes UTF-8 by default, so decoding with UTF-8 gives back the
                // same text.
                jsonString = Encoding.UTF8.GetString(ByteArray, 0, ByteArray.Length);
            }
        }

        /// <summary>
        /// The JSON must match T's data contract, or ReadObject throws and the ref value is left
        /// unchanged.
        /// </summary>
        public static void Deserialize(ref T deserializableObject, string jsonString)
        {
            // create memory stream to convert the json into a memory object
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                // create the serlizer object 
                DataContractJsonSerializer Deserializer = new DataContractJsonSerializer(typeof(T));

                // convert the stream into an object
                deserializableObject = (T)Deserializer.ReadObject(stream);
            }
        }

        public static void FileDeserialize(ref T deserializableObject, string filePath)
        {
            // A missing file leaves the ref value as the caller passed it, so callers can preset a
            // default.
            if(File.Exists(filePath))
            {
                // FileShare.Read lets other readers open the file while it is being read.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // create the serlizer object 
                    DataContractJsonSerializer Deserializer = new DataContractJsonSerializer(typeof(T));

                    // convert the stream into an object
                    deserializableObject = (T)Deserializer.ReadObject(stream);
                }
            }
        }
    }
}
