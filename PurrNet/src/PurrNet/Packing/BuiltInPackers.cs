/*
 * Registers packers for bool, int, uint, ushort, float, string, Vector3 and three engine reference
 * types at priority int.MinValue. No priority can be lower, so this runs ahead of registration
 * methods with higher priorities, such as the generated OwnershipInfo ones at -1. Fixed-size types
 * map straight to bit counts, while string, Vector3 and references are built on the int and float
 * packers.
 */
using System;
using System.Text;
using UnityEngine;

namespace PurrNet.Packing
{
    /// <summary>Packers for the plain types and engine references that the generated packers build on.</summary>
    internal static class BuiltInPackers
    {
        [RegisterPackers(int.MinValue)]
        internal static void Register()
        {
            Register((packer, value) => packer.WriteBit(value), (BitPacker packer, ref bool value) => value = packer.ReadBit());
            // The unchecked casts keep the two's-complement bits, so -1 goes out as 32 one bits
            // and comes back as -1.
            Register((packer, value) => packer.WriteBits(unchecked((uint)value), 32), (BitPacker packer, ref int value) => value = unchecked((int)packer.ReadBits(32)));
            Register((packer, value) => packer.WriteBits(value, 32), (BitPacker packer, ref uint value) => value = (uint)packer.ReadBits(32));
            Register((packer, value) => packer.WriteBits(value, 16), (BitPacker packer, ref ushort value) => value = (ushort)packer.ReadBits(16));
            // These are raw IEEE bits, so -0 and any NaN payload come back exactly.
            Register((packer, value) => packer.WriteBits(BitConverter.SingleToUInt32Bits(value), 32),
                (BitPacker packer, ref float value) => value = BitConverter.UInt32BitsToSingle((uint)packer.ReadBits(32)));
            Register<string>(WriteString, ReadString);
            Register<Vector3>(WriteVector3, ReadVector3);
            RegisterReference<UnityEngine.Object>();
            RegisterReference<GameObject>();
            RegisterReference<NetworkIdentity>();
        }

        private static void Register<T>(WriteFunc<T> write, ReadFunc<T> read)
        {
            Packer<T>.RegisterWriter(write);
            Packer<T>.RegisterReader(read);
        }

        /// <summary>A not-null bit, the UTF-8 length, then the bytes.</summary>
        private static void WriteString(BitPacker packer, string value)
        {
            // WriteBit returns the bit it wrote, so one call both marks and tests null. A null
            // string costs one bit and an empty string 33.
            if (!packer.WriteBit(value != null))
                return;
            var bytes = Encoding.UTF8.GetBytes(value);
            // The count is of UTF-8 bytes, not chars, so é sends a length of 2 followed by 16
            // bits.
            Packer<int>.Write(packer, bytes.Length);
            foreach (var b in bytes)
                packer.WriteBits(b, 8);
        }

        private static void ReadString(BitPacker packer, ref string value)
        {
            if (!packer.ReadBit())
            {
                value = null;
                return;
            }
            var length = 0;
            Packer<int>.Read(packer, ref length);
            var bytes = new byte[length];
            for (var i = 0; i < length; i++)
                bytes[i] = (byte)packer.ReadBits(8);
            value = Encoding.UTF8.GetString(bytes);
        }

        private static void WriteVector3(BitPacker packer, Vector3 value)
        {
            // A Vector3 is packed as x, y and z floats, 96 bits in order.
            Packer<float>.Write(packer, value.x);
            Packer<float>.Write(packer, value.y);
            Packer<float>.Write(packer, value.z);
        }

        private static void ReadVector3(BitPacker packer, ref Vector3 value)
        {
            Packer<float>.Read(packer, ref value.x);
            Packer<float>.Read(packer, ref value.y);
            Packer<float>.Read(packer, ref value.z);
        }

        /// <summary>
        /// No network layer is here to give objects network ids, so an engine object is packed as
        /// its instance id (0 for null) and read back as the live object with that id.
        /// </summary>
        private static void RegisterReference<T>() where T : UnityEngine.Object =>
            Register<T>((packer, value) => Packer<int>.Write(packer, value == null ? 0 : value.GetInstanceID()),
                (BitPacker packer, ref T value) =>
                {
                    var id = 0;
                    Packer<int>.Read(packer, ref id);
                    // The as T cast leaves null when no object has that id or when the object is
                    // of another type.
                    value = Resources.InstanceIDToObject(id) as T;
                });
    }
}
