/*
 * Keeps the FirstLook client alive for the game's lifetime by hosting it on one persistent
 * GameObject. EnsureCreated initializes the client first, then Update ticks it every frame.
 * Quitting ends an active session, and destruction resets the client so that a later EnsureCreated
 * can rebuild both.
 */
using System.Threading;
using UnityEngine;
using PurrNet;

using Fendezo.FirstLook.Identity;

namespace Fendezo.FirstLook
{
    internal sealed class FirstLookRuntimeDriver : MonoBehaviour
    {
        private static FirstLookRuntimeDriver _instance;

        public static void EnsureCreated(FirstLookSettings settings, IFirstLookIdentityStore identityStore = null)
        {
            // Repeat calls do nothing while a driver exists, so the client is initialized only
            // once.
            if (_instance != null)
                return;

            FirstLookClient.Initialize(settings, null, identityStore);

            var driver = new GameObject("FirstLookRuntimeDriver");
            UnityProxy.DontDestroyOnLoad(driver);
            _instance = driver.AddComponent<FirstLookRuntimeDriver>();
        }

        private void Update()
        {
            FirstLookClient.Instance?.Tick();
        }

        private void OnDestroy()
        {
            FirstLookClient.Reset();
            _instance = null;
        }

        private void OnApplicationQuit()
        {
            var client = FirstLookClient.Instance;
            if (client == null)
                return;

            if (!client.IsSessionActive)
                return;

            client.EndSessionAsync(CancellationToken.None);
        }
    }
}
