/*
 * Declares a Unity component type that carries an immutable three-field key. The key holds a
 * string and two ints, set once by the constructor and exposed only through getter methods. This
 * is why its packers read the fields into locals and construct a new key instead of filling one in
 * place.
 */
using UnityEngine;

namespace PurrNet
{
    public class NetworkIdentity : MonoBehaviour
    {
        /// <summary>Names one generic method call on an identity; its fields are read through the getters.</summary>
        public readonly struct InstanceGenericKey
        {
            private readonly string methodName;
            private readonly int typesHash;
            private readonly int callerHash;

            public InstanceGenericKey(string methodName, int typesHash, int callerHash)
            {
                this.methodName = methodName;
                this.typesHash = typesHash;
                this.callerHash = callerHash;
            }

            public string Purrnet_Get__methodName() => methodName;

            public int Purrnet_Get__typesHash() => typesHash;

            public int Purrnet_Get__callerHash() => callerHash;
        }
    }
}
