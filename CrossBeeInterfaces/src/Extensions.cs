using System.IO;
using Latino;

namespace CrossBeeInterfaces.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies a serializable object by writing it to memory and reading it back.
        /// </summary>
        public static T DeepCopy<T>(this T obj)
        {
            var stream = new MemoryStream();
            new BinarySerializer(stream).WriteObject((ISerializable)obj);
            stream.Position = 0;
            return new BinarySerializer(stream).ReadObject<T>();
        }
    }
}
