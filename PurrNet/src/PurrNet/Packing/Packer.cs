using System;

namespace PurrNet.Packing
{
    public delegate void WriteFunc<in T>(BitPacker packer, T value);

    public delegate void ReadFunc<T>(BitPacker packer, ref T value);

    /// <summary>Writes value against oldValue and returns true when they differ.</summary>
    public delegate bool DeltaWriteFunc<in T>(BitPacker packer, T oldValue, T value);

    public delegate void DeltaReadFunc<T>(BitPacker packer, T oldValue, ref T value);

    /// <summary>Marks a class whose packers were generated.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GeneratedByILAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a static method that registers packers; <see cref="PackerRegistration"/> runs it once,
    /// lower priorities first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RegisterPackersAttribute : Attribute
    {
        public RegisterPackersAttribute(int priority = 0)
        {
            this.priority = priority;
        }

        public int priority { get; }
    }

    public static class Packer<T>
    {
        private static WriteFunc<T> _write;
        private static ReadFunc<T> _read;

        public static void RegisterWriter(WriteFunc<T> write) => _write = write;

        public static void RegisterReader(ReadFunc<T> read) => _read = read;

        public static void Write(BitPacker packer, T value)
        {
            PackerRegistration.EnsureRegistered();
            (_write ?? throw NotRegistered())(packer, value);
        }

        public static void Read(BitPacker packer, ref T value)
        {
            PackerRegistration.EnsureRegistered();
            (_read ?? throw NotRegistered())(packer, ref value);
        }

        private static Exception NotRegistered() => new InvalidOperationException($"No packer is registered for {typeof(T)}.");
    }

    public static class Packer
    {
        /// <summary>
        /// A copy of value: types given to <see cref="PurrCopy.Override{T}"/> are packed and read
        /// back, others are returned as they are.
        /// </summary>
        public static T Copy<T>(T value)
        {
            PackerRegistration.EnsureRegistered();
            if (!PurrCopy.IsOverridden<T>())
                return value;
            var packer = new BitPacker();
            Packer<T>.Write(packer, value);
            packer.ResetPosition();
            var copy = default(T);
            Packer<T>.Read(packer, ref copy);
            return copy;
        }
    }

    public static class DeltaPacker<T>
    {
        private static DeltaWriteFunc<T> _write;
        private static DeltaReadFunc<T> _read;

        public static void RegisterWriter(DeltaWriteFunc<T> write) => _write = write;

        public static void RegisterReader(DeltaReadFunc<T> read) => _read = read;

        /// <summary>
        /// With no delta writer registered: one changed bit, then the full value when it changed.
        /// </summary>
        public static bool WriteFunc(BitPacker packer, T oldValue, T value)
        {
            PackerRegistration.EnsureRegistered();
            if (_write != null)
                return _write(packer, oldValue, value);
            if (!packer.WriteBit(!PurrEquality.AreEqual(oldValue, value)))
                return false;
            Packer<T>.Write(packer, value);
            return true;
        }

        public static void ReadFunc(BitPacker packer, T oldValue, ref T value)
        {
            PackerRegistration.EnsureRegistered();
            if (_read != null)
                _read(packer, oldValue, ref value);
            else if (packer.ReadBit())
                Packer<T>.Read(packer, ref value);
            else
                value = oldValue;
        }
    }

    /// <summary>Keeps its own delta pair, registered beside DeltaPacker's with the same layout.</summary>
    public static class NativeDeltaPacker<T>
    {
        public static DeltaWriteFunc<T> writer { get; private set; }

        public static DeltaReadFunc<T> reader { get; private set; }

        public static void RegisterWriter(DeltaWriteFunc<T> write) => writer = write;

        public static void RegisterReader(DeltaReadFunc<T> read) => reader = read;
    }
}
