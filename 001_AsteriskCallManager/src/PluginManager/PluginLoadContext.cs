using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AsteriskCallManager.PluginManager
{
    /// <summary>
    /// Loads a plug-in and its own dependencies from its folder. Assemblies the program already
    /// has (the plug-in API, WPF, Unity and the framework) come from the program's context, so a
    /// plug-in's IPlugin is the program's.
    /// </summary>
    class PluginLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver _resolver;

        public PluginLoadContext(string pluginPath)
        {
            _resolver = new AssemblyDependencyResolver(Path.GetFullPath(pluginPath));
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            foreach (var loaded in Default.Assemblies)
            {
                if (AssemblyName.ReferenceMatchesDefinition(assemblyName, loaded.GetName()))
                    return null;
            }

            var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
            return assemblyPath != null ? LoadFromAssemblyPath(assemblyPath) : null;
        }
    }
}
