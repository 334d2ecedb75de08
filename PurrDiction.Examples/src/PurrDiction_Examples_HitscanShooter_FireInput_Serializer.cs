/*
 * Packs HitscanShooter.FireInput to and from a PurrNet BitPacker, either in full or as a delta
 * against a previous value; fire is the only field it writes. Write and Read pass fire straight
 * through the bool packer. WriteDelta and ReadDelta share one layout: a leading change flag, then
 * the bool delta only when that flag is set. Register_Type_Generated_PurrNet gives these four
 * methods to the Packer, DeltaPacker and NativeDeltaPacker registries, so FireInput values handled
 * by those generic packers go through them.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByILAttribute]
    [global::UnityEngine.Scripting.PreserveAttribute]
    public static class PurrDiction_Examples_HitscanShooter_FireInput_Serializer
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::HitscanShooter.FireInput value)
        {
            global::PurrNet.Packing.Packer<bool>.Write(stream, value.fire);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::HitscanShooter.FireInput value)
        {
            global::PurrNet.Packing.Packer<bool>.Read(stream, ref value.fire);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::HitscanShooter.FireInput oldValue, global::HitscanShooter.FireInput value)
        {
            // Reserves a change flag, already set, ahead of the field data, and keeps its position
            // so the flag can be undone if fire turns out unchanged.
            int flagPos = stream.AdvanceOneBitAndSet();
            bool fireChanged = global::PurrNet.Packing.DeltaPacker<bool>.WriteFunc(stream, oldValue.fire, value.fire);
            // Example: old fire false and new fire true counts as a change, so the set flag stays
            // and true is returned. Old and new both true comes here instead.
            if (!fireChanged)
            {
                // Clears the reserved flag and repositions the stream, so an unchanged input is
                // read back as a zero flag followed by no field bits.
                stream.ResetFlagAtAndMovePosition(flagPos);
                return false;
            }
            return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::HitscanShooter.FireInput oldValue, ref global::HitscanShooter.FireInput value)
        {
            // The flag has to be read first because WriteDelta writes it before the field; a set
            // flag means a bool delta against oldValue.fire follows.
            if (stream.ReadBit())
            {
                global::PurrNet.Packing.DeltaPacker<bool>.ReadFunc(stream, oldValue.fire, ref value.fire);
            }
            else
            {
                // A zero flag means nothing else was written, so the whole value is copied from
                // oldValue.
                value = oldValue;
            }
        }
        [global::PurrNet.Packing.RegisterPackersAttribute(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            global::PurrNet.Packing.Packer<global::HitscanShooter.FireInput>.RegisterWriter(new global::PurrNet.Packing.WriteFunc<global::HitscanShooter.FireInput>(Write));
            // One delegate instance goes to both delta registries, so DeltaPacker and
            // NativeDeltaPacker encode FireInput identically.
            global::PurrNet.Packing.DeltaWriteFunc<global::HitscanShooter.FireInput> writeDelegate = new global::PurrNet.Packing.DeltaWriteFunc<global::HitscanShooter.FireInput>(WriteDelta);
            global::PurrNet.Packing.DeltaPacker<global::HitscanShooter.FireInput>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::HitscanShooter.FireInput>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.Packer<global::HitscanShooter.FireInput>.RegisterReader(new global::PurrNet.Packing.ReadFunc<global::HitscanShooter.FireInput>(Read));
            global::PurrNet.Packing.DeltaReadFunc<global::HitscanShooter.FireInput> readDelegate = new global::PurrNet.Packing.DeltaReadFunc<global::HitscanShooter.FireInput>(ReadDelta);
            global::PurrNet.Packing.DeltaPacker<global::HitscanShooter.FireInput>.RegisterReader(readDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::HitscanShooter.FireInput>.RegisterReader(readDelegate);
            global::PurrNet.Packing.PurrEquality.Override<global::HitscanShooter.FireInput>();
        }
    }
}
