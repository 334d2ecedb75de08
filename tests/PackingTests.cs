/*
 * Tests the PurrNet bit packing layer through Packer<T>, DeltaPacker<T> and BitPacker. It covers
 * full and delta round trips of example and network types, the bit cost of integer deltas, flag
 * handling, equality and copy overrides, and the order and scope of [RegisterPackers] methods.
 * RoundTrip writes a full value and then its delta into one packer, rewinds, and reads both back
 * in the same order. AssertRoundTrip builds on it and also checks that an unchanged value costs
 * exactly one bit. Two registration hooks append to a shared static list so a test can see the
 * order they ran in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Loader;
using PurrNet;
using PurrNet.Modules;
using PurrNet.Packing;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PackingTests
    {
        /// <summary>
        /// Static, so it is shared by all tests; only RegisterLate and RegisterEarly add to it.
        /// </summary>
        private static readonly List<int> RegistrationOrder = new List<int>();

        /// <summary>
        /// Priority 7 is expected to run after -7, as RegistrationRunsOnceLowestPriorityFirst
        /// checks.
        /// </summary>
        [RegisterPackers(7)]
        internal static void RegisterLate() => RegistrationOrder.Add(7);

        [RegisterPackers(-7)]
        internal static void RegisterEarly() => RegistrationOrder.Add(-7);

        /// <summary>Writes value in full, then its delta against oldValue, and reads both back.</summary>
        private static (T full, T delta, int fullBits, int deltaBits) RoundTrip<T>(T oldValue, T value)
        {
            var packer = new BitPacker();
            Packer<T>.Write(packer, value);
            // Bits used by the full write alone; the delta cost is the position gained after it.
            var fullBits = packer.positionInBits;
            DeltaPacker<T>.WriteFunc(packer, oldValue, value);
            var deltaBits = packer.positionInBits - fullBits;
            // Reads must follow the write order, full value first, then the delta against the same
            // oldValue.
            packer.ResetPosition();
            T full = default, delta = default;
            Packer<T>.Read(packer, ref full);
            DeltaPacker<T>.ReadFunc(packer, oldValue, ref delta);
            return (full, delta, fullBits, deltaBits);
        }

        private static void AssertRoundTrip<T>(T oldValue, T value)
        {
            var (full, delta, _, _) = RoundTrip(oldValue, value);
            Assert.Equal(value, full);
            Assert.Equal(value, delta);
            // A value packed as a delta against itself must cost exactly one bit, the unchanged
            // flag.
            var (_, same, _, unchangedBits) = RoundTrip(value, value);
            Assert.Equal(value, same);
            Assert.Equal(1, unchangedBits);
        }

        [Fact]
        public void ExampleTypesRoundTripInFullAndAsDeltas()
        {
            AssertRoundTrip(new HitscanShooter.FireInput(), new HitscanShooter.FireInput { fire = true });
            AssertRoundTrip(new HitscanShooter.HitscanState { cooldown = 0.5f }, new HitscanShooter.HitscanState { cooldown = 0.25f });
            AssertRoundTrip(new ProjectileShooter.ShooterInput(), new ProjectileShooter.ShooterInput { shoot = true });
            AssertRoundTrip(new ProjectileShooter.ShooterState(), new ProjectileShooter.ShooterState { cooldown = 2f });
            // An empty State packs to zero bits in full, yet its delta still spends one flag bit.
            var (_, _, fullBits, deltaBits) = RoundTrip(new TestStateNode.State(), new TestStateNode.State());
            Assert.Equal(0, fullBits);
            Assert.Equal(1, deltaBits);
        }

        [Fact]
        public void NetworkRecordsRoundTripInFullAndAsDeltas()
        {
            var prefab = new GameObject("prefab");
            var nid = new GameObject("player").AddComponent<NetworkIdentity>();
            AssertRoundTrip(new StatisticsManager.ServerStatsPacket { avgFps = 60 }, new StatisticsManager.ServerStatsPacket { avgFps = 58, maxFps = 144, minFpx = -3 });
            AssertRoundTrip(new StatisticsManager.PingMessage(), new StatisticsManager.PingMessage { sendTime = 40000, realSendTime = 1.5f });
            AssertRoundTrip(new StatisticsManager.PacketMessage { sequenceId = 7 }, new StatisticsManager.PacketMessage { sequenceId = 8 });
            AssertRoundTrip(new NetworkPrefabs.UserPrefabData(), new NetworkPrefabs.UserPrefabData { guid = "a1", prefab = prefab, pooled = true, warmupCount = 4 });
            AssertRoundTrip(ScenesModule.CleanupStage.None, ScenesModule.CleanupStage.Done);
            AssertRoundTrip(new NetworkIdentity.InstanceGenericKey("Fire", 1, 2), new NetworkIdentity.InstanceGenericKey("Reload", 1, 3));
            AssertRoundTrip(new HierarchyV2.PlayerNid(), new HierarchyV2.PlayerNid { player = new PlayerID(3), nid = nid, isSpawner = true });
            AssertRoundTrip(new GlobalOwnershipModule.PlayerSceneID(), new GlobalOwnershipModule.PlayerSceneID { player = new PlayerID(1), scene = new SceneID(2) });
            AssertRoundTrip(new GlobalOwnershipModule.PendingOwnershipChanges(),
                new GlobalOwnershipModule.PendingOwnershipChanges { scene = new SceneID(4), change = new OwnershipInfo { owner = new PlayerID(5) }, timeAdded = 9.5f });
            // Nullable values go from null to a value in both the full and the delta form.
            AssertRoundTrip<float?>(null, 3f);
            AssertRoundTrip<Vector3?>(null, new Vector3(1, 2, 3));

            var counts = new Dictionary<UnityEngine.Object, int> { [prefab] = 2, [nid] = 5 };
            // The dictionary is checked only in full, with null as the old value for the delta
            // write.
            var (full, _, _, _) = RoundTrip(null, counts);
            Assert.Equal(counts, full);

            // Copying a struct that holds a component reference must give a value equal to the
            // original.
            var copy = Packer.Copy(new HierarchyV2.PlayerNid { player = new PlayerID(9), nid = nid });
            Assert.Equal(new HierarchyV2.PlayerNid { player = new PlayerID(9), nid = nid }, copy);
        }

        [Fact]
        public void NestedDeltasCarryTheirOwnFlag()
        {
            // Only player changes; scene stays 2, so its nested delta writes just a cleared flag.
            var before = new GlobalOwnershipModule.PlayerSceneID { player = new PlayerID(1), scene = new SceneID(2) };
            var after = new GlobalOwnershipModule.PlayerSceneID { player = new PlayerID(6), scene = new SceneID(2) };
            var (_, delta, _, deltaBits) = RoundTrip(before, after);
            Assert.Equal(after, delta);
            // Outer flag, PlayerID's flag, the ushort's changed bit and 16 bits, SceneID's cleared flag.
            Assert.Equal(1 + 1 + 1 + 16 + 1, deltaBits);
        }

        [Fact]
        public void FlagIsClearedAndPositionRewound()
        {
            var packer = new BitPacker();
            packer.WriteBit(true);
            // Reserves bit 1, sets it, and returns its position. The eight 1 bits follow at
            // positions 2 to 9.
            var flag = packer.AdvanceOneBitAndSet();
            packer.WriteBits(0xFF, 8);
            // Clears the reserved flag and moves back to just after it (position 2), so the next
            // write overwrites the eight bits.
            packer.ResetFlagAtAndMovePosition(flag);
            Assert.Equal(2, packer.positionInBits);
            packer.WriteBit(false);
            packer.ResetPosition();
            Assert.True(packer.ReadBit());
            Assert.False(packer.ReadBit());
            Assert.False(packer.ReadBit());
            // Three reads leave the position at 3; skipping one bit gives 4.
            packer.AdvanceBit();
            Assert.Equal(4, packer.positionInBits);
        }

        /// <summary>
        /// Each row counts the bits of one write. The signed and unsigned writes must cost the
        /// same, hence 2 * bits. Equal values cost only the flag. int.MinValue to int.MaxValue also
        /// costs 9, because the difference wraps to -1 in int arithmetic.
        /// </summary>
        [Theory]
        [InlineData(5, 5, 1)]
        [InlineData(5, 6, 9)]
        [InlineData(5, -50, 9)]
        [InlineData(0, 1000, 17)]
        [InlineData(int.MinValue, int.MaxValue, 9)]
        [InlineData(0, int.MinValue, 41)]
        public void IntegerDeltasCostBitsByTheSizeOfTheChange(int oldValue, int value, int bits)
        {
            var packer = new BitPacker();
            // WriteInt32 returns whether it wrote a change.
            Assert.Equal(oldValue != value, DeltaPackInteger.WriteInt32(packer, oldValue, value));
            // The uint casts keep the bit patterns, so the unsigned writes see the same wrapped
            // differences.
            DeltaPackInteger.WriteUInt32(packer, (uint)oldValue, (uint)value);
            Assert.Equal(2 * bits, packer.positionInBits);
            packer.ResetPosition();
            var read = 0;
            uint readUnsigned = 0;
            DeltaPackInteger.ReadInt32(packer, oldValue, ref read);
            DeltaPackInteger.ReadUInt32(packer, (uint)oldValue, ref readUnsigned);
            Assert.Equal(value, read);
            Assert.Equal((uint)value, readUnsigned);
        }

        [Fact]
        public void WithoutDeltaPackerAChangedBitPrecedesTheFullValue()
        {
            var packer = new BitPacker();
            // Without a dedicated delta packer for string, an equal string costs only the one
            // changed bit.
            Assert.False(DeltaPacker<string>.WriteFunc(packer, "same", "same"));
            Assert.Equal(1, packer.positionInBits);
            Assert.True(DeltaPacker<string>.WriteFunc(packer, "same", "new"));
            // The unchanged call's bit, then the changed bit, then the full packed string, 24 bits
            // of it for the three characters of "new".
            Assert.Equal(1 + 1 + 1 + 32 + 3 * 8, packer.positionInBits);
        }

        /// <summary>
        /// A reference type with no equality of its own, used to show what the overrides change.
        /// </summary>
        private sealed class Box
        {
            public int value;
        }

        [RegisterPackers]
        internal static void RegisterBox()
        {
            Packer<Box>.RegisterWriter((packer, box) => Packer<int>.Write(packer, box.value));
            Packer<Box>.RegisterReader((BitPacker packer, ref Box box) =>
            {
                // The reader allocates a new Box rather than filling the one passed by ref.
                box = new Box();
                Packer<int>.Read(packer, ref box.value);
            });
        }

        [Fact]
        public void OverridesCompareAndCopyByPackedBits()
        {
            Box a = new Box { value = 3 }, b = new Box { value = 3 };
            // Before the overrides, two Boxes holding 3 still count as changed, and Copy returns
            // the same instance.
            Assert.True(DeltaPacker<Box>.WriteFunc(new BitPacker(), a, b));
            Assert.Same(a, Packer.Copy(a));

            // After the overrides, equality and copying go through the packed bits: equal packed
            // values count as unchanged, and a copy is a new Box with the same value.
            PurrEquality.Override<Box>();
            PurrCopy.Override<Box>();
            Assert.False(DeltaPacker<Box>.WriteFunc(new BitPacker(), a, b));
            Assert.True(DeltaPacker<Box>.WriteFunc(new BitPacker(), a, new Box { value = 4 }));
            var copy = Packer.Copy(a);
            Assert.NotSame(a, copy);
            Assert.Equal(3, copy.value);
        }

        [Fact]
        public void RegistrationRunsOnceLowestPriorityFirst()
        {
            // Using Packer<int> and Packer<bool> triggers registration; the list must still hold
            // -7 then 7, each once.
            Packer<int>.Write(new BitPacker(), 1);
            Packer<bool>.Write(new BitPacker(), true);
            Assert.Equal(new[] { -7, 7 }, RegistrationOrder);
        }

        [Fact]
        public void AnAssemblyLoadedLaterRegistersItsOwnPackers()
        {
            Packer<int>.Write(new BitPacker(), 1);
            // A second copy of the example assembly in a new AssemblyLoadContext has distinct
            // types. A default FireInput from it packing into 1 bit shows that its packers were
            // registered on first use.
            var later = new AssemblyLoadContext("later").LoadFromAssemblyPath(typeof(HitscanShooter).Assembly.Location);
            var input = later.GetType("HitscanShooter+FireInput");
            var packer = new BitPacker();
            typeof(Packer<>).MakeGenericType(input).GetMethod("Write").Invoke(null, new[] { packer, Activator.CreateInstance(input) });
            Assert.Equal(1, packer.positionInBits);
        }
    }
}
