/*
 * Drops messages below a fixed minimum level and sends the rest to Unity's console, each prefixed
 * with the logger prefix and a category in brackets.
 */
using UnityEngine;

namespace Fendezo.FirstLook.Logging
{
    /// <summary>
    /// The declaration order matters because the logger compares these values numerically: Debug
    /// &lt; Info &lt; Warning &lt; Error &lt; None.
    /// </summary>
    public enum FirstLookLogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        None
    }

    public sealed class FirstLookLogger
    {
        private readonly string _prefix;

        public FirstLookLogger(FirstLookLogLevel logLevel, string prefix = "FirstLook")
        {
            LogLevel = logLevel;
            _prefix = prefix;
        }

        public FirstLookLogLevel LogLevel { get; }

        public void Error(string category, string message)
        {
            // A message passes when the configured level is at or below its own level. For
            // example, Warning lets Warning and Error through, while None blocks all four methods.
            if (LogLevel > FirstLookLogLevel.Error)
                return;
            UnityEngine.Debug.LogError(Format(category, message));
        }

        public void Warning(string category, string message)
        {
            if (LogLevel > FirstLookLogLevel.Warning)
                return;
            UnityEngine.Debug.LogWarning(Format(category, message));
        }

        public void Info(string category, string message)
        {
            if (LogLevel > FirstLookLogLevel.Info)
                return;
            UnityEngine.Debug.Log(Format(category, message));
        }

        public void Debug(string category, string message)
        {
            if (LogLevel > FirstLookLogLevel.Debug)
                return;
            // The Unity class is written out in full because this method's own name, Debug, hides
            // UnityEngine.Debug inside the class. Debug messages share Debug.Log with Info.
            UnityEngine.Debug.Log(Format(category, message));
        }

        /// <summary>
        /// With prefix FirstLook, category Auth and message started, this gives [FirstLook:Auth]
        /// started.
        /// </summary>
        private string Format(string category, string message) => $"[{_prefix}:{category}] {message}";
    }
}
