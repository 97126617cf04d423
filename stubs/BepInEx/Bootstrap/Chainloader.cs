// Stand-in for BepInEx's Chainloader (BepInEx.Bootstrap), the host part: plain replacement written for this mod's host; not BepInEx's code.
//
// Initialize(gameRoot) sets Paths (<gameRoot>/BepInEx with config/, cache/ and plugins/, created) and starts a fresh
// <gameRoot>/BepInEx/LogOutput.log. Start() looks at every *.dll under Paths.PluginPath; a DLL that declares a class
// carrying [BepInPlugin] (found from its metadata, without loading it) is loaded, and each such class that derives
// BaseUnityPlugin is created on its own new GameObject (DontDestroyOnLoad) via AddComponent, so Unity runs its Awake.
// Every Start loads the plug-in DLLs afresh into a new, non-collectible AssemblyLoadContext. Its Load override first
// hands back the default context's assembly when the default context can load that name (so UnityEngine,
// assembly_valheim, BepInEx, 0Harmony and ServerSync are shared with the host), and otherwise loads the DLL of that
// name found under the plugins folder. So one process (a test suite) can start the game several times and each
// start gets fresh plug-in statics; the plug-in's types differ from any copy the host itself references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");
        private static readonly List<BaseUnityPlugin> LoadedPlugins = new List<BaseUnityPlugin>();
        private static int _starts;

        public static IReadOnlyList<BaseUnityPlugin> Plugins => LoadedPlugins;

        public static void Initialize(string gameRootPath)
        {
            Paths.SetPaths(gameRootPath);
            File.WriteAllText(ManualLogSource.LogFilePath, "");
            LoadedPlugins.Clear();
        }

        public static IReadOnlyList<BaseUnityPlugin> Start()
        {
            if (Paths.PluginPath == null)
            {
                throw new InvalidOperationException("Chainloader.Initialize must run before Start");
            }
            LoadedPlugins.Clear();
            string[] files = Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            var context = new PluginLoadContext("BepInEx plugins #" + ++_starts, files);
            var guids = new HashSet<string>();
            foreach (string file in files.Where(DeclaresPlugin))
            {
                Type[] types;
                try
                {
                    types = context.LoadFromAssemblyPath(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    Log.LogWarning($"Some types of {Path.GetFileName(file)} could not be loaded: {e.LoaderExceptions.FirstOrDefault()?.Message}");
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception e)
                {
                    Log.LogError($"Could not load {file}: {e.Message}");
                    continue;
                }
                foreach (Type type in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                {
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null)
                    {
                        continue;
                    }
                    if (!guids.Add(metadata.GUID))
                    {
                        Log.LogWarning($"Skipping [{metadata.Name} {metadata.Version}]: a plugin with GUID {metadata.GUID} is already loaded");
                        continue;
                    }
                    Log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                    try
                    {
                        var host = new GameObject(metadata.GUID);
                        UnityEngine.Object.DontDestroyOnLoad(host);
                        LoadedPlugins.Add((BaseUnityPlugin)host.AddComponent(type));
                    }
                    catch (Exception e)
                    {
                        Log.LogError($"Error creating [{metadata.Name} {metadata.Version}]: {(e as TargetInvocationException)?.InnerException ?? e}");
                    }
                }
            }
            Log.LogMessage($"Chainloader startup complete: {LoadedPlugins.Count} plugin(s) loaded");
            return LoadedPlugins;
        }

        private static bool DeclaresPlugin(string path)
        {
            try
            {
                using FileStream stream = File.OpenRead(path);
                using var pe = new PEReader(stream);
                if (!pe.HasMetadata)
                {
                    return false;
                }
                MetadataReader reader = pe.GetMetadataReader();
                foreach (CustomAttributeHandle handle in reader.CustomAttributes)
                {
                    CustomAttribute attribute = reader.GetCustomAttribute(handle);
                    if (attribute.Parent.Kind != HandleKind.TypeDefinition || attribute.Constructor.Kind != HandleKind.MemberReference)
                    {
                        continue;
                    }
                    MemberReference constructor = reader.GetMemberReference((MemberReferenceHandle)attribute.Constructor);
                    if (constructor.Parent.Kind != HandleKind.TypeReference)
                    {
                        continue;
                    }
                    TypeReference attributeType = reader.GetTypeReference((TypeReferenceHandle)constructor.Parent);
                    if (reader.StringComparer.Equals(attributeType.Name, nameof(BepInPlugin))
                        && reader.StringComparer.Equals(attributeType.Namespace, "BepInEx"))
                    {
                        return true;
                    }
                }
            }
            catch (BadImageFormatException)
            {
            }
            return false;
        }

        private sealed class PluginLoadContext : AssemblyLoadContext
        {
            private readonly Dictionary<string, string> _files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public PluginLoadContext(string name, IEnumerable<string> files) : base(name, isCollectible: false)
            {
                foreach (string file in files)
                {
                    _files.TryAdd(Path.GetFileNameWithoutExtension(file), file);
                }
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                try
                {
                    return Default.LoadFromAssemblyName(assemblyName);
                }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                {
                }
                return _files.TryGetValue(assemblyName.Name ?? "", out string path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
