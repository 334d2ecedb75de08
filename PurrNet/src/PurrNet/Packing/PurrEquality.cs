using System.Collections.Generic;

namespace PurrNet.Packing
{
    /// <summary>
    /// How DeltaPacker's fallback tells an old value from a new one: by the type's own equality,
    /// or, for a type given to <see cref="Override{T}"/>, by the bits the two pack to.
    /// </summary>
    public static class PurrEquality
    {
        public static void Override<T>() => Overridden<T>.value = true;

        public static bool AreEqual<T>(T a, T b)
        {
            if (!Overridden<T>.value)
                return EqualityComparer<T>.Default.Equals(a, b);
            var packedA = new BitPacker();
            var packedB = new BitPacker();
            Packer<T>.Write(packedA, a);
            Packer<T>.Write(packedB, b);
            if (packedA.positionInBits != packedB.positionInBits)
                return false;
            var length = packedA.positionInBits;
            packedA.ResetPosition();
            packedB.ResetPosition();
            for (var i = 0; i < length; i++)
            {
                if (packedA.ReadBit() != packedB.ReadBit())
                    return false;
            }
            return true;
        }

        private static class Overridden<T>
        {
            public static bool value;
        }
    }

    /// <summary>Types given to <see cref="Override{T}"/> are copied by <see cref="Packer.Copy{T}"/> through their packers.</summary>
    public static class PurrCopy
    {
        public static void Override<T>() => Overridden<T>.value = true;

        internal static bool IsOverridden<T>() => Overridden<T>.value;

        private static class Overridden<T>
        {
            public static bool value;
        }
    }
}
