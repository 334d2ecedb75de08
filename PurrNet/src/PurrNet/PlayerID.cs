/*
 * Wraps a single ushort id; the generated serializer packs it as that ushort alone.
 */
namespace PurrNet
{
    public struct PlayerID
    {
        public ushort id;

        public PlayerID(ushort id)
        {
            this.id = id;
        }
    }
}
