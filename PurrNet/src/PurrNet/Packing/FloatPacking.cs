/*
 * Compares raw bit patterns, not float equality. Two NaNs with the same bits count as unchanged,
 * while 0 to -0 counts as changed. An unchanged value costs one bit and a changed one costs 33.
 */
using System;

namespace PurrNet.Packing
{
    /// <summary>Floats packed against an old value: one changed bit, then the value's 32 bits.</summary>
    public static class FloatPacking
    {
        public static bool WriteSingle(BitPacker packer, float oldValue, float value)
        {
            var bits = BitConverter.SingleToUInt32Bits(value);
            if (!packer.WriteBit(BitConverter.SingleToUInt32Bits(oldValue) != bits))
                return false;
            packer.WriteBits(bits, 32);
            return true;
        }

        public static void ReadSingle(BitPacker packer, float oldValue, ref float value) =>
            value = packer.ReadBit() ? BitConverter.UInt32BitsToSingle((uint)packer.ReadBits(32)) : oldValue;
    }
}
