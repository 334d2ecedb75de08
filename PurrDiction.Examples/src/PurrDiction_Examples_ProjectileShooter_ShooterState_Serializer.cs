/*
 * Registers the Write, Read, WriteDelta and ReadDelta methods of the partial
 * ProjectileShooter.ShooterState serializer class as PurrNet's full and delta packers for
 * ShooterState. Any ShooterState serialized through Packer, DeltaPacker or NativeDeltaPacker then
 * uses those methods.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByILAttribute]
    [global::UnityEngine.Scripting.PreserveAttribute]
    public static partial class PurrDiction_Examples_ProjectileShooter_ShooterState_Serializer
    {
        [global::PurrNet.Packing.RegisterPackersAttribute(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            global::PurrNet.Packing.Packer<global::ProjectileShooter.ShooterState>.RegisterWriter(new global::PurrNet.Packing.WriteFunc<global::ProjectileShooter.ShooterState>(Write));
            // One writer delegate is registered with both delta registries, and the reader
            // delegate below is shared the same way. This keeps DeltaPacker and NativeDeltaPacker
            // consistent for ShooterState.
            global::PurrNet.Packing.DeltaWriteFunc<global::ProjectileShooter.ShooterState> writeDelegate = new global::PurrNet.Packing.DeltaWriteFunc<global::ProjectileShooter.ShooterState>(WriteDelta);
            global::PurrNet.Packing.DeltaPacker<global::ProjectileShooter.ShooterState>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::ProjectileShooter.ShooterState>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.Packer<global::ProjectileShooter.ShooterState>.RegisterReader(new global::PurrNet.Packing.ReadFunc<global::ProjectileShooter.ShooterState>(Read));
            global::PurrNet.Packing.DeltaReadFunc<global::ProjectileShooter.ShooterState> readDelegate = new global::PurrNet.Packing.DeltaReadFunc<global::ProjectileShooter.ShooterState>(ReadDelta);
            global::PurrNet.Packing.DeltaPacker<global::ProjectileShooter.ShooterState>.RegisterReader(readDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::ProjectileShooter.ShooterState>.RegisterReader(readDelegate);
            // PurrEquality.Override is applied to ShooterState after all its packers are in place.
            global::PurrNet.Packing.PurrEquality.Override<global::ProjectileShooter.ShooterState>();
        }
    }
}
