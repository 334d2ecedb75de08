/*
 * Builds and registers packers for T? and Dictionary<TKey,TValue> on top of the packers for their
 * element types. Those element packers are looked up each time a value is packed, not at
 * registration. Each register call replaces any earlier packer for that type.
 */
using System.Collections.Generic;

namespace PurrNet.Packing
{
    public static class PackCollections
    {
        /// <summary>A has-value bit, then the value when there is one.</summary>
        public static void RegisterNullable<T>() where T : struct
        {
            Packer<T?>.RegisterWriter((packer, value) =>
            {
                // The has-value bit is both written and tested, so an empty T? costs one bit.
                if (packer.WriteBit(value.HasValue))
                    Packer<T>.Write(packer, value.Value);
            });
            Packer<T?>.RegisterReader((BitPacker packer, ref T? value) =>
            {
                if (!packer.ReadBit())
                {
                    value = null;
                    return;
                }
                // The value is read into a plain T local, since value.Value cannot be passed by
                // ref, and then wrapped.
                var read = default(T);
                Packer<T>.Read(packer, ref read);
                value = read;
            });
        }

        /// <summary>A not-null bit, the count, then each key and its value.</summary>
        public static void RegisterDictionary<TKey, TValue>()
        {
            Packer<Dictionary<TKey, TValue>>.RegisterWriter((packer, value) =>
            {
                if (!packer.WriteBit(value != null))
                    return;
                // The count is a 32-bit int. Pairs follow in the dictionary's enumeration order,
                // each key before its value.
                Packer<int>.Write(packer, value.Count);
                foreach (var pair in value)
                {
                    Packer<TKey>.Write(packer, pair.Key);
                    Packer<TValue>.Write(packer, pair.Value);
                }
            });
            Packer<Dictionary<TKey, TValue>>.RegisterReader((BitPacker packer, ref Dictionary<TKey, TValue> value) =>
            {
                if (!packer.ReadBit())
                {
                    value = null;
                    return;
                }
                var count = 0;
                Packer<int>.Read(packer, ref count);
                // Capacity comes from the count. An empty dictionary comes back empty, not null,
                // because only the first bit decides null.
                value = new Dictionary<TKey, TValue>(count);
                for (var i = 0; i < count; i++)
                {
                    var key = default(TKey);
                    var item = default(TValue);
                    Packer<TKey>.Read(packer, ref key);
                    Packer<TValue>.Read(packer, ref item);
                    // The indexer is used, not Add, so a key repeated in the stream keeps its last
                    // value.
                    value[key] = item;
                }
            });
        }
    }
}
