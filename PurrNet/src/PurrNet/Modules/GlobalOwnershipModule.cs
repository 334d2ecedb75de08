/*
 * Declares two plain structs: one holds a player and a scene, the other a scene, an ownership
 * change and a float time.
 */
namespace PurrNet.Modules
{
    public class GlobalOwnershipModule
    {
        public struct PlayerSceneID
        {
            public PlayerID player;
            public SceneID scene;
        }

        public struct PendingOwnershipChanges
        {
            public SceneID scene;
            public OwnershipInfo change;
            public float timeAdded;
        }
    }
}
