/*
 * Converts any serializable object to a byte array with BinaryFormatter and back again.
 * Serializing copies the memory stream's contents with ToArray before closing it. Deserializing
 * reads from the start of a stream over the given bytes and returns an object that the caller must
 * cast.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace CyviVia.ReportingServices
{
    public class SerializationHelper
    {
        public static Byte[] SerializeToBinary(Object o)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            binaryFormatter.Serialize(stream, o);
            byte[] b = stream.ToArray();
            stream.Close();
            return b;
        }

        public static Object DeserializeFromBinary(byte[] b)
        {
            MemoryStream stream = new MemoryStream(b);
            stream.Position = 0;
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            Object o = binaryFormatter.Deserialize(stream);
            stream.Close();
            return o;
        }
    }
}
