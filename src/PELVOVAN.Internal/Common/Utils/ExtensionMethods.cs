/*
 * Extension helpers: a four-byte little-endian uint codec for streams, where a short read is
 * logged and then thrown as a SerializationException; assembly attribute lookups that include
 * inherited attributes; lazy batching of sequences; and a dictionary merge that never overwrites
 * existing entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Common.Utils
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Writes the least significant byte first, so 0x01020304 becomes the bytes 04 03 02 01.
        /// </summary>
        public static void WriteUint(this Stream target, uint value)
        {
            byte[] buffer = new byte[4];

            for (int c = 0; c < buffer.Length; c++)
            {
                buffer[c] = (byte)(0xFF & value);

                value >>= 8;
            }

            target.Write(buffer, 0, buffer.Length);
        }

        public static uint ReadUint(this Stream target)
        {
            byte[] buffer = new byte[4];

            // Only one Read call is made, so any result under four bytes is treated as a failure.
            int read = target.Read(buffer, 0, buffer.Length);

            if (read < buffer.Length)
            {
                string exErrorString = $"Invalid read to stream. Requested {buffer.Length} bytes but only read {read} with current position {target.Position} of {target.Length} bytes";

                PELVOVANContainer.CurrentLog.Error(exErrorString);

                throw new SerializationException(exErrorString);
            }

            uint value = 0;

            // Rebuilds the value from the last byte down, which is the inverse of WriteUint: bytes
            // 04 03 02 01 give 0x01020304.
            for (int c = (buffer.Length - 1); c >= 0; c--)
            {
                value = (value << 8) | buffer[c];
            }

            return value;
        }

        static public string GetConfiguration(this Assembly target)
        {
            AssemblyConfigurationAttribute attr = target.GetFirstCustomAttribute<AssemblyConfigurationAttribute>();

            if (attr != null)
            {
                return attr.Configuration;
            }

            // Returns null when the assembly has no configuration attribute.
            return null;
        }

        static public T[] GetCustomAttributes<T>(this Assembly target) where T : Attribute
        {
            List<T> t = new List<T>();

            object[] obj = target.GetCustomAttributes(typeof(T), true);

            foreach (var i in obj)
            {
                object o = i;

                if (o is T)
                {
                    t.Add(o as T);
                }
            }

            return t.ToArray();
        }

        static public T GetFirstCustomAttribute<T>(this Assembly target) where T : Attribute
        {
            object[] obj = target.GetCustomAttributes(typeof(T), true);

            if (obj.Length > 0)
            {
                return (T)obj[0];
            }

            // T is constrained to Attribute, so this is null when nothing matches.
            return default(T);
        }

        static public IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int maxItems)
        {
            int i = 0;
            IEnumerable<T> batch;

            // Each pass re-enumerates items from the start through Skip. With five items and
            // maxItems 2, the batches have sizes 2, 2 and 1. When maxItems is zero or negative,
            // Take yields nothing, so no batches are produced.
            while ((batch = items.Skip(i).Take(maxItems)).Any())
            {
                yield return batch;

                i += maxItems;
            }
        }

        static public void UnionWith<TKey, TValue>(this Dictionary<TKey, TValue> thisDict, Dictionary<TKey, TValue> otherDict)
        {
            foreach (KeyValuePair<TKey, TValue> otherKvp in otherDict)
            {
                // Keys already present keep their own values, and only missing keys are copied.
                if (!thisDict.ContainsKey(otherKvp.Key))
                {
                    thisDict.Add(otherKvp.Key, otherKvp.Value);
                }
            }
        }
    }
}
