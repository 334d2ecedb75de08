namespace PurrNet.Packing
{
    /// <summary>
    /// Integers packed against an old value: one changed bit, then the difference, zig-zagged and
    /// written seven bits at a time, so a small change takes few bits.
    /// </summary>
    public static class DeltaPackInteger
    {
        public static bool WriteInt32(BitPacker packer, int oldValue, int value)
        {
            if (!packer.WriteBit(oldValue != value))
                return false;
            var difference = unchecked(value - oldValue);
            WriteVariable(packer, (uint)((difference << 1) ^ (difference >> 31)));
            return true;
        }

        public static void ReadInt32(BitPacker packer, int oldValue, ref int value)
        {
            if (!packer.ReadBit())
            {
                value = oldValue;
                return;
            }
            var zigzag = ReadVariable(packer);
            value = unchecked(oldValue + ((int)(zigzag >> 1) ^ -(int)(zigzag & 1)));
        }

        public static bool WriteUInt32(BitPacker packer, uint oldValue, uint value) =>
            WriteInt32(packer, unchecked((int)oldValue), unchecked((int)value));

        public static void ReadUInt32(BitPacker packer, uint oldValue, ref uint value)
        {
            var signed = unchecked((int)value);
            ReadInt32(packer, unchecked((int)oldValue), ref signed);
            value = unchecked((uint)signed);
        }

        /// <summary>A bool's change says its new value, so the changed bit is all that is written.</summary>
        public static bool WriteBool(BitPacker packer, bool oldValue, bool value) => packer.WriteBit(oldValue != value);

        public static void ReadBool(BitPacker packer, bool oldValue, ref bool value) => value = packer.ReadBit() ? !oldValue : oldValue;

        private static void WriteVariable(BitPacker packer, uint value)
        {
            do
            {
                packer.WriteBits(value & 0x7F, 7);
                value >>= 7;
            }
            while (packer.WriteBit(value != 0));
        }

        private static uint ReadVariable(BitPacker packer)
        {
            uint value = 0;
            var shift = 0;
            do
            {
                value |= (uint)packer.ReadBits(7) << shift;
                shift += 7;
            }
            while (packer.ReadBit());
            return value;
        }
    }
}
