/*
 * Declares only nested structs of plain numeric fields. The example writes and reads
 * ServerStatsPacket through Packer<T>.
 */
namespace PurrNet
{
    public class StatisticsManager
    {
        public struct ServerStatsPacket
        {
            public int avgFps;
            public int maxFps;
            public int minFpx;
        }

        public struct PingMessage
        {
            public uint sendTime;
            public float realSendTime;
        }

        public struct PacketMessage
        {
            public uint sequenceId;
        }
    }
}
