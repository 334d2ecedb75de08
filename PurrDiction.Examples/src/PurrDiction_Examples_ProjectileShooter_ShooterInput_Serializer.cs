/*
 * Packs ProjectileShooter.ShooterInput, whose only written field is shoot, to and from a PurrNet
 * BitPacker. Full writes send shoot through the bool packer. Delta writes put a change flag first
 * and add the bool delta only when shoot differs from the previous input. ReadDelta mirrors that
 * layout, and Register_Type_Generated_PurrNet makes Packer, DeltaPacker and NativeDeltaPacker use
 * these methods for ShooterInput.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByILAttribute]
    [global::UnityEngine.Scripting.PreserveAttribute]
    public static class PurrDiction_Examples_ProjectileShooter_ShooterInput_Serializer
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterInput value)
        {
            global::PurrNet.Packing.Packer<bool>.Write(stream, value.shoot);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::ProjectileShooter.ShooterInput value)
        {
            global::PurrNet.Packing.Packer<bool>.Read(stream, ref value.shoot);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterInput oldValue, global::ProjectileShooter.ShooterInput value)
        {
            // Claims one bit as a set change flag before any field data and remembers where it is,
            // in case it must be cleared.
            int flagPos = stream.AdvanceOneBitAndSet();
            bool shootChanged = global::PurrNet.Packing.DeltaPacker<bool>.WriteFunc(stream, oldValue.shoot, value.shoot);
            // Example: old shoot true and new shoot true reports no change and takes this branch.
            // Old false and new true keeps the flag and returns true.
            if (!shootChanged)
            {
                // Clears the reserved flag and repositions the stream, so an unchanged input
                // occupies only the zero flag. Returning false tells the caller nothing changed.
                stream.ResetFlagAtAndMovePosition(flagPos);
                return false;
            }
            return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterInput oldValue, ref global::ProjectileShooter.ShooterInput value)
        {
            // Reads the change flag first, in the same order WriteDelta wrote it. When the flag is
            // set, shoot is decoded relative to oldValue.shoot.
            if (stream.ReadBit())
            {
                global::PurrNet.Packing.DeltaPacker<bool>.ReadFunc(stream, oldValue.shoot, ref value.shoot);
            }
            else
            {
                // No field bits follow a zero flag, so the previous input is taken as a whole.
                value = oldValue;
            }
        }
        [global::PurrNet.Packing.RegisterPackersAttribute(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            global::PurrNet.Packing.Packer<global::ProjectileShooter.ShooterInput>.RegisterWriter(new global::PurrNet.Packing.WriteFunc<global::ProjectileShooter.ShooterInput>(Write));
            // The same delta writer delegate serves both DeltaPacker and NativeDeltaPacker, so
            // their ShooterInput encoding cannot drift apart.
            global::PurrNet.Packing.DeltaWriteFunc<global::ProjectileShooter.ShooterInput> writeDelegate = new global::PurrNet.Packing.DeltaWriteFunc<global::ProjectileShooter.ShooterInput>(WriteDelta);
            global::PurrNet.Packing.DeltaPacker<global::ProjectileShooter.ShooterInput>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::ProjectileShooter.ShooterInput>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.Packer<global::ProjectileShooter.ShooterInput>.RegisterReader(new global::PurrNet.Packing.ReadFunc<global::ProjectileShooter.ShooterInput>(Read));
            global::PurrNet.Packing.DeltaReadFunc<global::ProjectileShooter.ShooterInput> readDelegate = new global::PurrNet.Packing.DeltaReadFunc<global::ProjectileShooter.ShooterInput>(ReadDelta);
            global::PurrNet.Packing.DeltaPacker<global::ProjectileShooter.ShooterInput>.RegisterReader(readDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::ProjectileShooter.ShooterInput>.RegisterReader(readDelegate);
            global::PurrNet.Packing.PurrEquality.Override<global::ProjectileShooter.ShooterInput>();
        }
    }
}
