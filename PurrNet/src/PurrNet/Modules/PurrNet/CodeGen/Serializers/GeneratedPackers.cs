/*
 * Generated packers for OwnershipInfo, whose only field, owner, is delegated to the PlayerID
 * serializer in both full and delta form. Register_Type_Generated_PurrNet hooks all four methods
 * into Packer and DeltaPacker, so callers reach them by type. For OwnershipInfo this replaces
 * DeltaPacker's default path of one bit plus the full value.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
namespace PurrNet.Modules.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static class PurrNet_Modules_OwnershipInfo_Serializer //OwnershipInfo
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, OwnershipInfo value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Write(stream, value.owner);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref OwnershipInfo value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Read(stream, ref value.owner);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, OwnershipInfo oldValue, OwnershipInfo value)
        {
            // Its own flag bit, then the owner's nested delta with the owner's flag.
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            anyDifferent |= global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.WriteDelta(stream, oldValue.owner, value.owner);
            // If the owner's delta reports no change, the outer flag is rewritten as 0 and the
            // owner's bits are dropped. That leaves one bit in the stream.
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, OwnershipInfo oldValue, ref OwnershipInfo value)
        {
            if (stream.ReadBit())
            {
                // When the flag is set, the owner's delta reader consumes its own flag and bits
                // against oldValue.owner.
                global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.ReadDelta(stream, oldValue.owner, ref value.owner);
            }
            else value = oldValue;
        }
        /// <summary>
        /// Priority -1 runs after BuiltInPackers, which registers at int.MinValue.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<OwnershipInfo>.RegisterWriter(Write);
            DeltaPacker<OwnershipInfo>.RegisterWriter(WriteDelta);
            Packer<OwnershipInfo>.RegisterReader(Read);
            DeltaPacker<OwnershipInfo>.RegisterReader(ReadDelta);
        }
    }
}
