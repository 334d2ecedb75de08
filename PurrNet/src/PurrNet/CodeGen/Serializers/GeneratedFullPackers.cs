/*
 * Full-value packers for engine-side structs and one enum. Each Write pushes every field through
 * its type's Packer or nested serializer, and the matching Read pulls the fields back in the same
 * order. Nothing is tagged or length-prefixed per field, so a reader finds a field only by its
 * position in the bit stream, and reordering one side alone shifts every later field.
 * InstanceGenericKey is the exception: its fields are private and read-only, so it is written
 * through getters and rebuilt with its constructor. It alone also has a delta reader here.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
namespace PurrNet.CodeGen.Serializers
{
    public static partial class PurrNet_StatisticsManager_ServerStatsPacket_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, StatisticsManager.ServerStatsPacket value)
        {
            // These are three ints at 32 bits each with the built-in int packer, so this packet is
            // 96 bits whatever the values.
            Packer<int>.Write(stream, value.avgFps);
            Packer<int>.Write(stream, value.maxFps);
            Packer<int>.Write(stream, value.minFpx);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref StatisticsManager.ServerStatsPacket value)
        {
            Packer<int>.Read(stream, ref value.avgFps);
            Packer<int>.Read(stream, ref value.maxFps);
            Packer<int>.Read(stream, ref value.minFpx);
        }
    }
    public static partial class PurrNet_StatisticsManager_PingMessage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, StatisticsManager.PingMessage value)
        {
            // sendTime is sent as 32 uint bits and realSendTime as the float's raw 32 bits, 64
            // bits together.
            Packer<uint>.Write(stream, value.sendTime);
            Packer<float>.Write(stream, value.realSendTime);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref StatisticsManager.PingMessage value)
        {
            Packer<uint>.Read(stream, ref value.sendTime);
            Packer<float>.Read(stream, ref value.realSendTime);
        }
    }
    public static partial class PurrNet_StatisticsManager_PacketMessage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, StatisticsManager.PacketMessage value)
        {
            // The whole message is one 32-bit uint.
            Packer<uint>.Write(stream, value.sequenceId);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref StatisticsManager.PacketMessage value)
        {
            Packer<uint>.Read(stream, ref value.sequenceId);
        }
    }
    public static partial class PurrNet_NetworkPrefabs_UserPrefabData_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, NetworkPrefabs.UserPrefabData value)
        {
            // A null guid costs one bit. Otherwise the cost is a bit, a 32-bit UTF-8 byte count
            // and eight bits per byte.
            Packer<string>.Write(stream, value.guid);
            // The prefab travels as its instance id. The built-in reader turns that back into a
            // live object only where an object with that id exists.
            Packer<UnityEngine.GameObject>.Write(stream, value.prefab);
            // A bool costs a single bit.
            Packer<bool>.Write(stream, value.pooled);
            Packer<int>.Write(stream, value.warmupCount);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref NetworkPrefabs.UserPrefabData value)
        {
            Packer<string>.Read(stream, ref value.guid);
            Packer<UnityEngine.GameObject>.Read(stream, ref value.prefab);
            Packer<bool>.Read(stream, ref value.pooled);
            Packer<int>.Read(stream, ref value.warmupCount);
        }
    }
    public static partial class PurrNet_Modules_ScenesModule_CleanupStage_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, Modules.ScenesModule.CleanupStage value)
        {
            // The enum goes out as its underlying int, 32 bits: None is 0, Unloading 1 and Done 2.
            Packer<int>.Write(stream, (int)value);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref Modules.ScenesModule.CleanupStage value)
        {
            // The read goes through an int local so the int reader can fill it. The cast keeps any
            // int, so a stream holding 5 yields an enum value with no name.
            int value_val = 0;
            Packer<int>.Read(stream, ref value_val);
            value = (Modules.ScenesModule.CleanupStage)value_val;
        }
    }
    public static partial class PurrNet_NetworkIdentity_InstanceGenericKey_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, NetworkIdentity.InstanceGenericKey value)
        {
            // Getters are used because the key's fields are private.
            Packer<string>.Write(stream, value.Purrnet_Get__methodName());
            Packer<int>.Write(stream, value.Purrnet_Get__typesHash());
            Packer<int>.Write(stream, value.Purrnet_Get__callerHash());
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref NetworkIdentity.InstanceGenericKey value)
        {
            // The locals start as null and 0 and are filled in Write's order. The key is then
            // built once, since its read-only fields cannot be passed by ref.
            string methodName = null;
            int typesHash = 0, callerHash = 0;
            Packer<string>.Read(stream, ref methodName);
            Packer<int>.Read(stream, ref typesHash);
            Packer<int>.Read(stream, ref callerHash);
            value = new NetworkIdentity.InstanceGenericKey(methodName, typesHash, callerHash);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, NetworkIdentity.InstanceGenericKey oldValue, ref NetworkIdentity.InstanceGenericKey value)
        {
            // A clear outer flag means the whole key is unchanged. When it is set, each field has
            // its own changed bit. For example, typesHash going from 10 to 7 stores zig-zag 5 in
            // one seven-bit group, costing 1 + 7 + 1 bits, and reads back as 10 + (-3).
            if (stream.ReadBit())
            {
                // The key's fields are read-only, so they are read into locals in WriteDelta's
                // order and the key is built from them.
                string methodName = null;
                int typesHash = 0, callerHash = 0;
                DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__methodName(), ref methodName);
                DeltaPackInteger.ReadInt32(stream, oldValue.Purrnet_Get__typesHash(), ref typesHash);
                DeltaPackInteger.ReadInt32(stream, oldValue.Purrnet_Get__callerHash(), ref callerHash);
                value = new NetworkIdentity.InstanceGenericKey(methodName, typesHash, callerHash);
            }
            else value = oldValue;
        }
    }
    public static partial class PurrNet_Modules_HierarchyV2_PlayerNid_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, Modules.HierarchyV2.PlayerNid value)
        {
            // The player goes through its own generated serializer, not Packer<PlayerID>, so its
            // layout is whatever that class writes.
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Write(stream, value.player);
            // The identity is packed by the built-in reference packer as its instance id, or 0
            // when it is null.
            Packer<NetworkIdentity>.Write(stream, value.nid);
            Packer<bool>.Write(stream, value.isSpawner);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref Modules.HierarchyV2.PlayerNid value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Read(stream, ref value.player);
            Packer<NetworkIdentity>.Read(stream, ref value.nid);
            Packer<bool>.Read(stream, ref value.isSpawner);
        }
    }
    public static partial class PurrNet_Modules_GlobalOwnershipModule_PlayerSceneID_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, Modules.GlobalOwnershipModule.PlayerSceneID value)
        {
            // The player comes before the scene, each written by its generated serializer, and
            // Read keeps the same order.
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Write(stream, value.player);
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.Write(stream, value.scene);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref Modules.GlobalOwnershipModule.PlayerSceneID value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.Read(stream, ref value.player);
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.Read(stream, ref value.scene);
        }
    }
    public static partial class PurrNet_Modules_GlobalOwnershipModule_PendingOwnershipChanges_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, Modules.GlobalOwnershipModule.PendingOwnershipChanges value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.Write(stream, value.scene);
            // The change is written by the OwnershipInfo serializer, which in turn writes only its
            // owner through the PlayerID serializer.
            global::PurrNet.Modules.PurrNet.CodeGen.Serializers.PurrNet_Modules_OwnershipInfo_Serializer.Write(stream, value.change);
            // timeAdded is sent as the float's raw 32 bits.
            Packer<float>.Write(stream, value.timeAdded);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref Modules.GlobalOwnershipModule.PendingOwnershipChanges value)
        {
            global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.Read(stream, ref value.scene);
            global::PurrNet.Modules.PurrNet.CodeGen.Serializers.PurrNet_Modules_OwnershipInfo_Serializer.Read(stream, ref value.change);
            Packer<float>.Read(stream, ref value.timeAdded);
        }
    }
}
