/*
 * Delta serializers for several network message and state types. Every WriteDelta here reserves
 * one change flag, writes per-field deltas of value against oldValue, and clears that flag when no
 * field differed. The matching ReadDelta methods read the flag first and then either apply
 * per-field deltas or take the previous value. Struct-typed fields call their own type's
 * WriteDelta or ReadDelta, so flags nest inside one another. The RegisterPackers methods hand the
 * full and delta writers and readers to the generic Packer and DeltaPacker tables, and reads must
 * visit fields in exactly the order they were written.
 */
using System;
using System.Runtime.CompilerServices;
using PurrNet;
using PurrNet.Packing;
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_StatisticsManager_ServerStatsPacket_Serializer //ServerStatsPacket
    {
        /// <summary>
        /// AggressiveInlining asks the JIT to inline this small method into its callers, which
        /// suits delta writers that run for every field of every packet.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, StatisticsManager.ServerStatsPacket oldValue, StatisticsManager.ServerStatsPacket value)
        {
            // AdvanceOneBitAndSet reserves a set flag bit at the current stream position, and
            // p_init remembers where it is so it can be cleared later if nothing changed.
            int p_init = stream.AdvanceOneBitAndSet();
            // The fields are folded in with |= rather than a short-circuiting ||, so every field's
            // delta is written even after the first difference; skipping later fields would leave
            // the reader out of step with the stream.
            bool anyDifferent = false;
            // The field order here (avgFps, maxFps, minFpx) has to match ReadDelta exactly,
            // because the stream carries no field names or tags.
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.avgFps, value.avgFps);
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.maxFps, value.maxFps);
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.minFpx, value.minFpx);
            // When all three integers are equal to oldValue, the flag at p_init is cleared. The
            // reader then takes the oldValue branch, and the false result lets an enclosing
            // WriteDelta know this value is unchanged.
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, StatisticsManager.ServerStatsPacket oldValue, ref StatisticsManager.ServerStatsPacket value)
        {
            // A set flag means the per-field deltas follow in write order; a clear flag means none
            // were written for this value.
            if (stream.ReadBit())
            {
                // Each field reader takes the old field plus the delta from the stream and stores
                // the result straight into value through ref.
                DeltaPackInteger.ReadInt32(stream, oldValue.avgFps, ref value.avgFps);
                DeltaPackInteger.ReadInt32(stream, oldValue.maxFps, ref value.maxFps);
                DeltaPackInteger.ReadInt32(stream, oldValue.minFpx, ref value.minFpx);
            }
            else value = oldValue;
        }
        /// <summary>
        /// Registration binds four delegates to the type through the generic static Packer and
        /// DeltaPacker classes: the plain Write/Read pair and the delta pair.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Write and Read serialize the whole value without comparing it to a previous one, for
            // cases where no baseline is available.
            Packer<StatisticsManager.ServerStatsPacket>.RegisterWriter(Write);
            DeltaPacker<StatisticsManager.ServerStatsPacket>.RegisterWriter(WriteDelta);
            Packer<StatisticsManager.ServerStatsPacket>.RegisterReader(Read);
            DeltaPacker<StatisticsManager.ServerStatsPacket>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_StatisticsManager_PingMessage_Serializer //PingMessage
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, StatisticsManager.PingMessage oldValue, StatisticsManager.PingMessage value)
        {
            // Same flag pattern as above: set first, then cleared at p_init if neither field
            // changed.
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            anyDifferent |= DeltaPackInteger.WriteUInt32(stream, oldValue.sendTime, value.sendTime);
            // The float field goes through FloatPacking instead of the integer delta packer; the
            // order is sendTime, then realSendTime.
            anyDifferent |= FloatPacking.WriteSingle(stream, oldValue.realSendTime, value.realSendTime);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, StatisticsManager.PingMessage oldValue, ref StatisticsManager.PingMessage value)
        {
            // This mirrors WriteDelta: the flag is followed by sendTime, then realSendTime.
            if (stream.ReadBit())
            {
                DeltaPackInteger.ReadUInt32(stream, oldValue.sendTime, ref value.sendTime);
                FloatPacking.ReadSingle(stream, oldValue.realSendTime, ref value.realSendTime);
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<StatisticsManager.PingMessage>.RegisterWriter(Write);
            DeltaPacker<StatisticsManager.PingMessage>.RegisterWriter(WriteDelta);
            Packer<StatisticsManager.PingMessage>.RegisterReader(Read);
            DeltaPacker<StatisticsManager.PingMessage>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_StatisticsManager_PacketMessage_Serializer //PacketMessage
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, StatisticsManager.PacketMessage oldValue, StatisticsManager.PacketMessage value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // With a single field, anyDifferent is simply whether sequenceId changed. For example,
            // 41 to 41 clears the flag, and 41 to 42 keeps it and writes the delta.
            anyDifferent |= DeltaPackInteger.WriteUInt32(stream, oldValue.sequenceId, value.sequenceId);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, StatisticsManager.PacketMessage oldValue, ref StatisticsManager.PacketMessage value)
        {
            // A clear flag means sequenceId matched, so the whole struct is taken from oldValue.
            if (stream.ReadBit())
            {
                DeltaPackInteger.ReadUInt32(stream, oldValue.sequenceId, ref value.sequenceId);
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<StatisticsManager.PacketMessage>.RegisterWriter(Write);
            DeltaPacker<StatisticsManager.PacketMessage>.RegisterWriter(WriteDelta);
            Packer<StatisticsManager.PacketMessage>.RegisterReader(Read);
            DeltaPacker<StatisticsManager.PacketMessage>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_NetworkPrefabs_UserPrefabData_Serializer //UserPrefabData
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, NetworkPrefabs.UserPrefabData oldValue, NetworkPrefabs.UserPrefabData value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // The string and GameObject fields are encoded by whatever delta writer is registered
            // for those types in DeltaPacker, so this method does not control their format.
            anyDifferent |= DeltaPacker<string>.WriteFunc(stream, oldValue.guid, value.guid);
            anyDifferent |= DeltaPacker<UnityEngine.GameObject>.WriteFunc(stream, oldValue.prefab, value.prefab);
            // The bool and int fields use the integer delta packer. warmupCount is written after
            // pooled, and the reader must follow that same order.
            anyDifferent |= DeltaPackInteger.WriteBool(stream, oldValue.pooled, value.pooled);
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.warmupCount, value.warmupCount);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, NetworkPrefabs.UserPrefabData oldValue, ref NetworkPrefabs.UserPrefabData value)
        {
            if (stream.ReadBit())
            {
                // This reads in the same order as the writes: guid, prefab, pooled, warmupCount.
                DeltaPacker<string>.ReadFunc(stream, oldValue.guid, ref value.guid);
                DeltaPacker<UnityEngine.GameObject>.ReadFunc(stream, oldValue.prefab, ref value.prefab);
                DeltaPackInteger.ReadBool(stream, oldValue.pooled, ref value.pooled);
                DeltaPackInteger.ReadInt32(stream, oldValue.warmupCount, ref value.warmupCount);
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<NetworkPrefabs.UserPrefabData>.RegisterWriter(Write);
            DeltaPacker<NetworkPrefabs.UserPrefabData>.RegisterWriter(WriteDelta);
            Packer<NetworkPrefabs.UserPrefabData>.RegisterReader(Read);
            DeltaPacker<NetworkPrefabs.UserPrefabData>.RegisterReader(ReadDelta);
        }
    }
}
namespace System.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static class System_Nullable_1_System_Single__Serializer //Nullable<System.Single>
    {
        /// <summary>
        /// For float? this class defines no delta methods of its own and only calls
        /// PackCollections.RegisterNullable&lt;float&gt;() at registration.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() => PackCollections.RegisterNullable<float>();
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_Modules_ScenesModule_CleanupStage_Serializer //CleanupStage
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, Modules.ScenesModule.CleanupStage oldValue, Modules.ScenesModule.CleanupStage value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // The enum is cast to int and sent as an integer delta. For example, stages 2 and 2
            // compare equal, so the flag is cleared and nothing else is written for this value.
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, (int)oldValue, (int)value);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, Modules.ScenesModule.CleanupStage oldValue, ref Modules.ScenesModule.CleanupStage value)
        {
            if (stream.ReadBit())
            {
                // A ref parameter cannot bind an enum field as an int, so the decoded integer goes
                // into a temporary and is then cast back to the enum.
                int value_val = 0;
                DeltaPackInteger.ReadInt32(stream, (int)oldValue, ref value_val);
                value = (Modules.ScenesModule.CleanupStage)value_val;
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<Modules.ScenesModule.CleanupStage>.RegisterWriter(Write);
            DeltaPacker<Modules.ScenesModule.CleanupStage>.RegisterWriter(WriteDelta);
            Packer<Modules.ScenesModule.CleanupStage>.RegisterReader(Read);
            DeltaPacker<Modules.ScenesModule.CleanupStage>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_NetworkIdentity_InstanceGenericKey_Serializer //PurrNet.NetworkIdentity.InstanceGenericKey
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, NetworkIdentity.InstanceGenericKey oldValue, NetworkIdentity.InstanceGenericKey value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // The three fields are read through the Purrnet_Get__ accessor methods rather than
            // directly, in the order methodName, typesHash, callerHash.
            anyDifferent |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__methodName(), value.Purrnet_Get__methodName());
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.Purrnet_Get__typesHash(), value.Purrnet_Get__typesHash());
            anyDifferent |= DeltaPackInteger.WriteInt32(stream, oldValue.Purrnet_Get__callerHash(), value.Purrnet_Get__callerHash());
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<NetworkIdentity.InstanceGenericKey>.RegisterWriter(Write);
            DeltaPacker<NetworkIdentity.InstanceGenericKey>.RegisterWriter(WriteDelta);
            Packer<NetworkIdentity.InstanceGenericKey>.RegisterReader(Read);
            DeltaPacker<NetworkIdentity.InstanceGenericKey>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_Modules_HierarchyV2_PlayerNid_Serializer //PlayerNid
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, Modules.HierarchyV2.PlayerNid oldValue, Modules.HierarchyV2.PlayerNid value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // The nested PlayerID delta writes its own flag inside this one, and its bool result
            // joins anyDifferent, so an unchanged player adds a cleared inner flag and no data.
            anyDifferent |= global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.WriteDelta(stream, oldValue.player, value.player);
            // The NetworkIdentity reference is encoded by the delta writer registered for that
            // type.
            anyDifferent |= DeltaPacker<NetworkIdentity>.WriteFunc(stream, oldValue.nid, value.nid);
            // isSpawner comes last; PlayerNid's ReadDelta reads player, nid, isSpawner in that
            // same order.
            anyDifferent |= DeltaPackInteger.WriteBool(stream, oldValue.isSpawner, value.isSpawner);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, Modules.HierarchyV2.PlayerNid oldValue, ref Modules.HierarchyV2.PlayerNid value)
        {
            // When the outer flag is set, each nested reader still checks its own inner flag for
            // its field.
            if (stream.ReadBit())
            {
                global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.ReadDelta(stream, oldValue.player, ref value.player);
                DeltaPacker<NetworkIdentity>.ReadFunc(stream, oldValue.nid, ref value.nid);
                DeltaPackInteger.ReadBool(stream, oldValue.isSpawner, ref value.isSpawner);
            }
            else value = Packer.Copy(oldValue);
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<Modules.HierarchyV2.PlayerNid>.RegisterWriter(Write);
            DeltaPacker<Modules.HierarchyV2.PlayerNid>.RegisterWriter(WriteDelta);
            Packer<Modules.HierarchyV2.PlayerNid>.RegisterReader(Read);
            DeltaPacker<Modules.HierarchyV2.PlayerNid>.RegisterReader(ReadDelta);
            // PlayerNid is the only type in this set that registers with PurrCopy.Override in
            // addition to its four packers.
            PurrCopy.Override<Modules.HierarchyV2.PlayerNid>();
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_Modules_GlobalOwnershipModule_PlayerSceneID_Serializer //PlayerSceneID
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, Modules.GlobalOwnershipModule.PlayerSceneID oldValue, Modules.GlobalOwnershipModule.PlayerSceneID value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // Both fields are structs with their own generated serializers, so an unchanged
            // PlayerSceneID writes the outer flag and then clears it at p_init.
            anyDifferent |= global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.WriteDelta(stream, oldValue.player, value.player);
            anyDifferent |= global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.WriteDelta(stream, oldValue.scene, value.scene);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, Modules.GlobalOwnershipModule.PlayerSceneID oldValue, ref Modules.GlobalOwnershipModule.PlayerSceneID value)
        {
            if (stream.ReadBit())
            {
                // The player field is read before scene, matching the write order; each nested
                // reader consumes its own flag.
                global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_PlayerID_Serializer.ReadDelta(stream, oldValue.player, ref value.player);
                global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.ReadDelta(stream, oldValue.scene, ref value.scene);
            }
            else value = oldValue;
        }
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<Modules.GlobalOwnershipModule.PlayerSceneID>.RegisterWriter(Write);
            DeltaPacker<Modules.GlobalOwnershipModule.PlayerSceneID>.RegisterWriter(WriteDelta);
            Packer<Modules.GlobalOwnershipModule.PlayerSceneID>.RegisterReader(Read);
            DeltaPacker<Modules.GlobalOwnershipModule.PlayerSceneID>.RegisterReader(ReadDelta);
        }
    }
}
namespace PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    public static partial class PurrNet_Modules_GlobalOwnershipModule_PendingOwnershipChanges_Serializer //PendingOwnershipChanges
    {
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, Modules.GlobalOwnershipModule.PendingOwnershipChanges oldValue, Modules.GlobalOwnershipModule.PendingOwnershipChanges value)
        {
            int p_init = stream.AdvanceOneBitAndSet();
            bool anyDifferent = false;
            // Three fields of different kinds are combined here: a nested SceneID delta, a nested
            // OwnershipInfo delta, and a float.
            anyDifferent |= global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.WriteDelta(stream, oldValue.scene, value.scene);
            // OwnershipInfo's serializer is reached through a separate namespace path, but it
            // follows the same nested flag pattern as the others.
            anyDifferent |= global::PurrNet.Modules.PurrNet.CodeGen.Serializers.PurrNet_Modules_OwnershipInfo_Serializer.WriteDelta(stream, oldValue.change, value.change);
            // timeAdded is delta-packed as a float, so a changed time alone is enough to keep the
            // outer flag set.
            anyDifferent |= FloatPacking.WriteSingle(stream, oldValue.timeAdded, value.timeAdded);
            if (!anyDifferent) { stream.ResetFlagAtAndMovePosition(p_init); return false; } return true;
        }
        [global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, Modules.GlobalOwnershipModule.PendingOwnershipChanges oldValue, ref Modules.GlobalOwnershipModule.PendingOwnershipChanges value)
        {
            // The read order scene, change, timeAdded has to stay in step with WriteDelta above.
            if (stream.ReadBit())
            {
                // Each nested ReadDelta writes into its field of value through ref, so value ends
                // up fully decoded only after all three calls have run.
                global::PurrNet.PurrNet.CodeGen.Serializers.PurrNet_SceneID_Serializer.ReadDelta(stream, oldValue.scene, ref value.scene);
                global::PurrNet.Modules.PurrNet.CodeGen.Serializers.PurrNet_Modules_OwnershipInfo_Serializer.ReadDelta(stream, oldValue.change, ref value.change);
                FloatPacking.ReadSingle(stream, oldValue.timeAdded, ref value.timeAdded);
            }
            else value = oldValue;
        }
        /// <summary>
        /// This registration has the same shape as the others; PendingOwnershipChanges gets no
        /// PurrCopy override, so its unchanged path is a plain assignment.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<Modules.GlobalOwnershipModule.PendingOwnershipChanges>.RegisterWriter(Write);
            DeltaPacker<Modules.GlobalOwnershipModule.PendingOwnershipChanges>.RegisterWriter(WriteDelta);
            Packer<Modules.GlobalOwnershipModule.PendingOwnershipChanges>.RegisterReader(Read);
            DeltaPacker<Modules.GlobalOwnershipModule.PendingOwnershipChanges>.RegisterReader(ReadDelta);
        }
    }
}
