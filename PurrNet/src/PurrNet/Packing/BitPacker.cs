using System;

namespace PurrNet.Packing
{
    /// <summary>
    /// A growing buffer of bits with one position, used for writing and then, after
    /// <see cref="ResetPosition"/>, for reading the same bits back.
    /// </summary>
    public sealed class BitPacker
    {
        private byte[] _buffer = new byte[16];

        public int positionInBits { get; private set; }

        public void ResetPosition() => positionInBits = 0;

        public bool WriteBit(bool value)
        {
            var index = positionInBits >> 3;
            if (index >= _buffer.Length)
                Array.Resize(ref _buffer, _buffer.Length * 2);
            var mask = (byte)(1 << (positionInBits & 7));
            if (value)
                _buffer[index] |= mask;
            else
                _buffer[index] &= (byte)~mask;
            positionInBits++;
            return value;
        }

        public bool ReadBit()
        {
            var value = (_buffer[positionInBits >> 3] & (1 << (positionInBits & 7))) != 0;
            positionInBits++;
            return value;
        }

        public void WriteBits(ulong value, int count)
        {
            for (var i = 0; i < count; i++)
                WriteBit(((value >> i) & 1) != 0);
        }

        public ulong ReadBits(int count)
        {
            ulong value = 0;
            for (var i = 0; i < count; i++)
            {
                if (ReadBit())
                    value |= 1UL << i;
            }
            return value;
        }

        /// <summary>Skips one bit without reading it.</summary>
        public void AdvanceBit() => positionInBits++;

        /// <summary>Writes a 1 and returns the position it was written at.</summary>
        public int AdvanceOneBitAndSet()
        {
            var position = positionInBits;
            WriteBit(true);
            return position;
        }

        /// <summary>
        /// Clears the flag written at <paramref name="flagPosition"/> and moves back to just after
        /// it, dropping whatever was written since.
        /// </summary>
        public void ResetFlagAtAndMovePosition(int flagPosition)
        {
            positionInBits = flagPosition;
            WriteBit(false);
        }
    }
}
