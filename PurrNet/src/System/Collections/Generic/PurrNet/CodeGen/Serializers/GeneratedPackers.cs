/*
 * Registers packers for a Dictionary of UnityEngine.Object to int and for a nullable Vector3, each
 * via a Register method tagged RegisterPackers(-1) that forwards to PackCollections.
 */
namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByIL]
    public static class System_Collections_Generic_Dictionary_2_UnityEngine_Object_System_Int32__Serializer
    {
        [global::PurrNet.Packing.RegisterPackers(-1)]
        internal static void Register() => global::PurrNet.Packing.PackCollections.RegisterDictionary<global::UnityEngine.Object, global::System.Int32>();
    }
}
namespace System.PurrNet.CodeGen.Serializers
{
    [global::PurrNet.Packing.GeneratedByIL]
    public static class System_Nullable_1_UnityEngine_Vector3__Serializer
    {
        /// <summary>
        /// Same pattern as the dictionary registration, passing Vector3 as the nullable's
        /// underlying type.
        /// </summary>
        [global::PurrNet.Packing.RegisterPackers(-1)]
        internal static void Register() => global::PurrNet.Packing.PackCollections.RegisterNullable<global::UnityEngine.Vector3>();
    }
}
