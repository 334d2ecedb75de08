/*
 * Packers for PlayerID and SceneID. Write and Read pass each struct's one ushort field to
 * Packer<ushort>. WriteDelta writes a flag bit and then the id's own delta, and ReadDelta reads
 * that bit back to decide between decoding the delta and keeping the old value. Each class's
 * [RegisterPackers(-1)] method is found and run by PackerRegistration, which hands these four
 * functions to Packer<T> and DeltaPacker<T>. The reader side must consume bits in exactly the
 * order the writer side produced them.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
namespace PurrNet.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static class PurrNet_PlayerID_Serializer //PlayerID
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, PlayerID value)
        {
            Packer<ushort>.Write(stream, value.id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref PlayerID value)
        {
            Packer<ushort>.Read(stream, ref value.id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, PlayerID oldValue, PlayerID value)
        {
            // Its own flag bit, so a PlayerID nested in another record costs one bit when unchanged.
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // The nested ushort delta reports whether the id differed, and its bits follow the
            // flag set just above.
            anyDifferent |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.id, value.id);
            // When the id is unchanged, the flag at p_init is reset and false is returned, so the
            // caller also sees "unchanged".
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, PlayerID oldValue, ref PlayerID value)
        {
            // This is the flag from WriteDelta: when set, the id's delta is decoded against
            // oldValue.id, and otherwise the whole old value is kept.
            if (stream.ReadBit())
            {
                DeltaPacker<ushort>.ReadFunc(stream, oldValue.id, ref value.id);
            }
            else value = oldValue;
        }
        /// <summary>
        /// PackerRegistration sorts ascending by priority, so -1 runs ahead of any registering
        /// method with a higher value.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Plain and delta packers are registered together, so Packer<PlayerID> and
            // DeltaPacker<PlayerID> both resolve to these functions.
            Packer<PlayerID>.RegisterWriter(Write);
            DeltaPacker<PlayerID>.RegisterWriter(WriteDelta);
            Packer<PlayerID>.RegisterReader(Read);
            DeltaPacker<PlayerID>.RegisterReader(ReadDelta);
        }
    }
    [GeneratedByIL]
    public static class PurrNet_SceneID_Serializer //SceneID
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, SceneID value)
        {
            Packer<ushort>.Write(stream, value.id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref SceneID value)
        {
            Packer<ushort>.Read(stream, ref value.id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, SceneID oldValue, SceneID value)
        {
            // Its own flag bit, as for PlayerID.
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            anyDifferent |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.id, value.id);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, SceneID oldValue, ref SceneID value)
        {
            // As with PlayerID, a clear flag means SceneID is unchanged and takes oldValue.
            if (stream.ReadBit())
            {
                DeltaPacker<ushort>.ReadFunc(stream, oldValue.id, ref value.id);
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<SceneID>.RegisterWriter(Write);
            DeltaPacker<SceneID>.RegisterWriter(WriteDelta);
            Packer<SceneID>.RegisterReader(Read);
            DeltaPacker<SceneID>.RegisterReader(ReadDelta);
        }
    }
}
