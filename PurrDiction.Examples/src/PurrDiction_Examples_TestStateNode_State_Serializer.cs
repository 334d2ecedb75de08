/*
 * Serializes TestStateNode.State as carrying no field data. A full Write or Read touches no bits,
 * while a delta always takes exactly one bit. Register_Type_Generated_PurrNet hooks these methods
 * into the Packer, DeltaPacker and NativeDeltaPacker registries for State.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByILAttribute]
    [global::UnityEngine.Scripting.PreserveAttribute]
    public static class PurrDiction_Examples_TestStateNode_State_Serializer
    {
        /// <summary>
        /// Writes nothing, so a full State costs zero bits, and Read must likewise consume none.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::TestStateNode.State value)
        {
        }
        /// <summary>
        /// Reads no bits and leaves value exactly as it was passed in, matching the empty Write.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::TestStateNode.State value)
        {
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::TestStateNode.State oldValue, global::TestStateNode.State value)
        {
            // Always writes a single false bit, marking no change. The method returns whatever
            // WriteBit returns for that bit.
            return stream.WriteBit(false);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::TestStateNode.State oldValue, ref global::TestStateNode.State value)
        {
            // Skips the one bit WriteDelta wrote without inspecting it, keeping the stream aligned
            // for whatever follows. value is not assigned, so it keeps what the caller passed.
            stream.AdvanceBit();
        }
        [global::PurrNet.Packing.RegisterPackersAttribute(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            global::PurrNet.Packing.Packer<global::TestStateNode.State>.RegisterWriter(new global::PurrNet.Packing.WriteFunc<global::TestStateNode.State>(Write));
            // As for the other types, one delta writer instance is shared by DeltaPacker and
            // NativeDeltaPacker.
            global::PurrNet.Packing.DeltaWriteFunc<global::TestStateNode.State> writeDelegate = new global::PurrNet.Packing.DeltaWriteFunc<global::TestStateNode.State>(WriteDelta);
            global::PurrNet.Packing.DeltaPacker<global::TestStateNode.State>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::TestStateNode.State>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.Packer<global::TestStateNode.State>.RegisterReader(new global::PurrNet.Packing.ReadFunc<global::TestStateNode.State>(Read));
            global::PurrNet.Packing.DeltaReadFunc<global::TestStateNode.State> readDelegate = new global::PurrNet.Packing.DeltaReadFunc<global::TestStateNode.State>(ReadDelta);
            global::PurrNet.Packing.DeltaPacker<global::TestStateNode.State>.RegisterReader(readDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::TestStateNode.State>.RegisterReader(readDelegate);
            global::PurrNet.Packing.PurrEquality.Override<global::TestStateNode.State>();
        }
    }
}
