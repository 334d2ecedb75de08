using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PurrNet.Packing
{
    /// <summary>
    /// Runs the [RegisterPackers] methods: at the first use of a packer, those of every assembly
    /// loaded so far, lowest priority first; later, those of each assembly as it loads.
    /// </summary>
    internal static class PackerRegistration
    {
        private static readonly object Gate = new object();
        private static readonly HashSet<Assembly> Registered = new HashSet<Assembly>();
        private static volatile bool _done;
        private static bool _running;

        internal static void EnsureRegistered()
        {
            if (_done)
                return;
            lock (Gate)
            {
                // The registering methods use the packers themselves; they find _running set.
                if (_done || _running)
                    return;
                _running = true;
                AppDomain.CurrentDomain.AssemblyLoad += (_, args) => Register(new[] { args.LoadedAssembly });
                Register(AppDomain.CurrentDomain.GetAssemblies());
                _done = true;
            }
        }

        private static void Register(IEnumerable<Assembly> assemblies)
        {
            lock (Gate)
            {
                var own = typeof(RegisterPackersAttribute).Assembly;
                var methods = assemblies
                    .Where(a => Registered.Add(a) && (a == own || a.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name)))
                    .SelectMany(a => a.GetTypes())
                    .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Select(m => (method: m, attribute: m.GetCustomAttribute<RegisterPackersAttribute>()))
                    .Where(m => m.attribute != null)
                    .OrderBy(m => m.attribute.priority)
                    .ToList();
                foreach (var (method, _) in methods)
                    method.Invoke(null, null);
            }
        }
    }
}
