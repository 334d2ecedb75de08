/*
 * Registers the Write, Read, WriteDelta and ReadDelta methods of the partial
 * HitscanShooter.HitscanState serializer class with PurrNet's full and delta packers. After this,
 * HitscanState values passed to Packer, DeltaPacker or NativeDeltaPacker are encoded by those
 * methods.
 */
namespace PurrDiction.Examples.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByILAttribute]
    [global::UnityEngine.Scripting.PreserveAttribute]
    public static partial class PurrDiction_Examples_HitscanShooter_HitscanState_Serializer
    {
        [global::PurrNet.Packing.RegisterPackersAttribute(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            global::PurrNet.Packing.Packer<global::HitscanShooter.HitscanState>.RegisterWriter(new global::PurrNet.Packing.WriteFunc<global::HitscanShooter.HitscanState>(Write));
            // The single delta writer delegate is handed to both DeltaPacker and
            // NativeDeltaPacker, so both give the same output for HitscanState. The reader
            // delegate below is shared the same way.
            global::PurrNet.Packing.DeltaWriteFunc<global::HitscanShooter.HitscanState> writeDelegate = new global::PurrNet.Packing.DeltaWriteFunc<global::HitscanShooter.HitscanState>(WriteDelta);
            global::PurrNet.Packing.DeltaPacker<global::HitscanShooter.HitscanState>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::HitscanShooter.HitscanState>.RegisterWriter(writeDelegate);
            global::PurrNet.Packing.Packer<global::HitscanShooter.HitscanState>.RegisterReader(new global::PurrNet.Packing.ReadFunc<global::HitscanShooter.HitscanState>(Read));
            global::PurrNet.Packing.DeltaReadFunc<global::HitscanShooter.HitscanState> readDelegate = new global::PurrNet.Packing.DeltaReadFunc<global::HitscanShooter.HitscanState>(ReadDelta);
            global::PurrNet.Packing.DeltaPacker<global::HitscanShooter.HitscanState>.RegisterReader(readDelegate);
            global::PurrNet.Packing.NativeDeltaPacker<global::HitscanShooter.HitscanState>.RegisterReader(readDelegate);
            // PurrEquality.Override is applied to HitscanState only after every reader and writer
            // is registered.
            global::PurrNet.Packing.PurrEquality.Override<global::HitscanShooter.HitscanState>();
        }
    }
}
