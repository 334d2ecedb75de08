// A plain stand-in for the Unity engine, not the engine: only the members the three parts call,
// plus what a host program needs to play the engine's part (create objects, send them messages,
// destroy them). There are no scenes, frames or rendering here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        private static readonly Dictionary<int, Object> Live = new Dictionary<int, Object>();
        private static int _lastInstanceId;
        private readonly int _instanceId;

        public Object()
        {
            lock (Live)
            {
                _instanceId = ++_lastInstanceId;
                Live[_instanceId] = this;
            }
        }

        public string name { get; set; }

        public int GetInstanceID() => _instanceId;

        internal static Object FindLive(int instanceId)
        {
            lock (Live)
                return Live.TryGetValue(instanceId, out var found) ? found : null;
        }

        internal static List<Object> AllLive()
        {
            lock (Live)
                return Live.Values.ToList();
        }

        /// <summary>
        /// Destroying a GameObject calls OnDestroy on each of its components; a component alone
        /// gets its own OnDestroy. Either way the object is no longer found afterwards.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which overrides == so that a destroyed object compares equal to null,
            // this class keeps reference equality, so a destroyed object is still non-null here.
            if (obj == null)
                return;
            lock (Live)
            {
                if (!Live.Remove(obj._instanceId))
                    return;
            }

            // Unity defers destruction to the end of the frame and removes a destroyed component
            // from its GameObject; this stub runs OnDestroy at once and leaves the component in
            // Components.
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.Components)
                    Destroy(component);
            }
            else
            {
                GameObject.Invoke(obj, "OnDestroy");
            }
        }

        /// <summary>There are no scenes to load here, so every object already outlives them.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity calls Awake and OnEnable on a new ScriptableObject; this stub only runs the
        /// parameterless constructor.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component
        {
            // Unity calls Awake and OnEnable here and refuses a second component marked
            // DisallowMultipleComponent; this stub calls neither and adds any number of
            // components.
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => AllLive().OfType<GameObject>().FirstOrDefault(o => o.name == name);

        /// <summary>
        /// Calls the parameterless method of that name, of any visibility, on each component; this
        /// is how a host sends Start, Update or OnApplicationQuit.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // By default Unity logs an error when no component has a receiver for the message;
            // this stub skips such components silently.
            foreach (var component in Components.ToList())
                Invoke(component, methodName);
        }

        internal static void Invoke(Object target, string methodName)
        {
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(target, null);
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        private static void Write(object message, LogType type)
        {
            var text = message?.ToString();
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(text);
            Application.RaiseLog(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, LogType type) => logMessageReceived?.Invoke(condition, Environment.StackTrace, type);

        public static string persistentDataPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            Assembly.GetEntryAssembly()?.GetName().Name ?? "UnityEngine");

        /// <summary>The language of the current culture, or Unknown when the engine has no such member.</summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse<SystemLanguage>(CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "iv"
                ? null
                : new CultureInfo(CultureInfo.CurrentCulture.TwoLetterISOLanguageName).EnglishName, out var language)
                ? language
                : SystemLanguage.Unknown;

        /// <summary>No browser is here: the URL is logged instead of opened.</summary>
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
    }

    public static class Resources
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>
        /// Reads Resources/&lt;path&gt;.json under the program's folder into a new instance's public
        /// fields; null when there is no such file.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return File.Exists(file) ? (T)JsonSerializer.Deserialize(File.ReadAllText(file), typeof(T), Options) : null;
        }

        public static Object InstanceIDToObject(int instanceID) => Object.FindLive(instanceID);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;

        public static float Max(float a, float b) => a > b ? a : b;

        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public enum SystemLanguage
    {
        Arabic,
        Bulgarian,
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        Czech,
        Danish,
        Dutch,
        English,
        Finnish,
        French,
        German,
        Greek,
        Hindi,
        Hungarian,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Lithuanian,
        Norwegian,
        Polish,
        Portuguese,
        Romanian,
        Russian,
        Spanish,
        Swedish,
        Thai,
        Turkish,
        Ukrainian,
        Vietnamese,
        Unknown
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// Unity keeps the header text in a public field; this stub drops the argument, as
        /// MinAttribute and TooltipAttribute drop theirs.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
