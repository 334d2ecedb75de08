/*
 * Wraps a single ushort id; the generated serializer packs it as that ushort alone.
 */
namespace PurrNet
{
    public struct SceneID
    {
        public ushort id;

        public SceneID(ushort id)
        {
            this.id = id;
        }
    }
}
