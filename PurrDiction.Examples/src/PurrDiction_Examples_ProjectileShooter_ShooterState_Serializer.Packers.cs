/*
 * Serializes ProjectileShooter.ShooterState, a struct with one cooldown float, either whole or
 * relative to a previous state. The delta pair writes and reads one leading flag. Below that flag,
 * DeltaPacker<float> decides what the cooldown costs.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    public static partial class PurrDiction_Examples_ProjectileShooter_ShooterState_Serializer
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Write(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterState value)
        {
            global::PurrNet.Packing.Packer<float>.Write(stream, value.cooldown);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void Read(global::PurrNet.Packing.BitPacker stream, ref global::ProjectileShooter.ShooterState value)
        {
            global::PurrNet.Packing.Packer<float>.Read(stream, ref value.cooldown);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterState oldValue, global::ProjectileShooter.ShooterState value)
        {
            // The flag is written as 1 first. This lets the float's delta follow it without
            // knowing in advance whether anything changed.
            int flagPos = stream.AdvanceOneBitAndSet();
            bool cooldownChanged = global::PurrNet.Packing.DeltaPacker<float>.WriteFunc(stream, oldValue.cooldown, value.cooldown);
            if (!cooldownChanged)
            {
                // The flag is rewound to 0 and the position is left just after it, which discards
                // whatever the float's delta wrote. With the default DeltaPacker path, a cooldown
                // going from 0.5 to 0 instead stays, costing 1 + 1 + 32 bits.
                stream.ResetFlagAtAndMovePosition(flagPos);
                return false;
            }
            return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(global::PurrNet.Packing.BitPacker stream, global::ProjectileShooter.ShooterState oldValue, ref global::ProjectileShooter.ShooterState value)
        {
            if (stream.ReadBit())
            {
                global::PurrNet.Packing.DeltaPacker<float>.ReadFunc(stream, oldValue.cooldown, ref value.cooldown);
            }
            else
            {
                // A 0 flag means nothing followed, so the previous state is copied in whole.
                value = oldValue;
            }
        }
    }
}
