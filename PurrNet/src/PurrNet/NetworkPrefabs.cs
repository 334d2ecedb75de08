/*
 * Declares a four-field struct that its generated packer writes in field order.
 */
using UnityEngine;

namespace PurrNet
{
    public class NetworkPrefabs
    {
        public struct UserPrefabData
        {
            public string guid;
            public GameObject prefab;
            public bool pooled;
            public int warmupCount;
        }
    }
}
