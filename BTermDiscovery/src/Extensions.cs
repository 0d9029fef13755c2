/*
 * Writes a collection as its count followed by each element, and reads it back into an array. Null
 * is written as count -1 and read back as null.
 */
using System;
using System.Collections.Generic;
using Latino;

namespace BTermDiscovery.Extensions
{
    /// <summary>
    /// BinarySerializer helpers for arrays and collections: the element count, then each element.
    /// </summary>
    public static class BinarySerializerExtensions
    {
        public static T[] ReadArray<T>(this BinarySerializer reader, Func<T> readElement)
        {
            int count = reader.ReadInt();
            // A negative count comes from a null collection, so null round-trips to null and an
            // empty collection to an empty array.
            if (count < 0)
                return null;
            var array = new T[count];
            for (int i = 0; i < count; i++)
                array[i] = readElement();
            return array;
        }

        /// <summary>
        /// Each element is written by writeElement, and the reader's readElement must consume
        /// exactly what it wrote, or every later value shifts.
        /// </summary>
        public static void WriteCollection<T>(this BinarySerializer writer, ICollection<T> collection, Action<T> writeElement)
        {
            writer.WriteInt(collection == null ? -1 : collection.Count);
            if (collection != null)
                foreach (var element in collection)
                    writeElement(element);
        }
    }
}
