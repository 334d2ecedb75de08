using Fendezo.FirstLook.Identity;
using UnityEngine;

namespace Fendezo.FirstLook
{
    /// <summary>
    /// Entry point that sets up the runtime driver before the shared client is handed out.
    /// </summary>
    public static class FirstLookBootstrap
    {
        /// <summary>
        /// Ensures the FirstLook runtime driver exists for the given settings and returns
        /// <see cref="FirstLookClient.Instance"/>.
        /// </summary>
        /// <param name="settings">
        /// Fully configured shared runtime settings instance.
        /// </param>
        /// <param name="identityStore">
        /// Optional custom identity store implementation.
        /// </param>
        public static FirstLookClient InitializeWithSettings(
            FirstLookSettings settings,
            IFirstLookIdentityStore identityStore = null)
        {
            // Creates the driver for these settings; the client is read afterwards, so it reflects
            // whatever this call set up.
            FirstLookRuntimeDriver.EnsureCreated(settings, identityStore);
            // May be null if setup did not produce a client; callers must check.
            return FirstLookClient.Instance;
        }
    }
}
