/*
 * Declares a struct pairing a player, a network identity and a flag.
 */
namespace PurrNet.Modules
{
    public class HierarchyV2
    {
        public struct PlayerNid
        {
            public PlayerID player;
            public NetworkIdentity nid;
            public bool isSpawner;
        }
    }
}
