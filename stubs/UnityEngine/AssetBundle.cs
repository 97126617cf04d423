// Stand-in for Unity's AssetBundle (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
// It reads the stand-in's own plain-text bundle format (UTF-8), not Unity's binary bundles:
//
//   # comment
//   bundle: headlesshorsemann
//   HorselessHeadlessHorsemann : Animator
//   HorselessHeadlessHorsemann/Armature/bip_pelvis/bip_spine/bip_head
//   HorselessHeadlessHorsemann/Body : SkinnedMeshRenderer
//   HorselessHeadlessHorsemann/Armature/bip_pelvis/Hacha : MeshFilter, MeshRenderer
//
// Empty lines and lines starting with '#' are ignored. The first other line must be "bundle: <name>", the bundle's
// name. Every further line is a '/'-separated object path whose first part names an asset (a root GameObject);
// missing objects along the path are created, and a path may be repeated to add more components. After an optional
// " : " comes a comma-separated list of component type names, looked up by simple name among the Component types of
// this assembly first, then of every loaded assembly. The assets are prefabs kept out of the scene: they never run
// Awake or Update; their roots report activeSelf true; Instantiate gives an ordinary scene object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public sealed partial class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly List<GameObject> assets = new List<GameObject>();

        AssetBundle()
        {
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                System.Console.Error.WriteLine($"Unable to open archive file: {path}");
                return null;
            }
            return LoadFromMemory(File.ReadAllBytes(path));
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var lines = Lines(binary);
            if (lines == null || lines.Count == 0 || !lines[0].StartsWith("bundle:", StringComparison.Ordinal))
            {
                System.Console.Error.WriteLine("Failed to read data for the AssetBundle: not a stand-in bundle (first line must be 'bundle: <name>').");
                return null;
            }
            string bundleName = lines[0].Substring("bundle:".Length).Trim();
            if (loaded.Any(b => b.name == bundleName))
            {
                System.Console.Error.WriteLine($"The AssetBundle '{bundleName}' can't be loaded because another AssetBundle with the same name is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { name = bundleName };
            foreach (var line in lines.Skip(1)) bundle.AddLine(line);
            loaded.Add(bundle);
            return bundle;
        }

        static List<string> Lines(byte[] binary)
        {
            if (binary == null || Array.IndexOf(binary, (byte)0) >= 0) return null;
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(binary);
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
            return text.Split('\n').Select(l => l.Trim().TrimStart('\uFEFF')).Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)).ToList();
        }

        void AddLine(string line)
        {
            int colon = line.IndexOf(':');
            string path = colon >= 0 ? line.Substring(0, colon) : line;
            var parts = path.Split('/').Select(p => p.Trim()).ToArray();
            var go = assets.FirstOrDefault(a => a.name == parts[0]);
            if (go is null)
            {
                go = new GameObject(parts[0]) { isAsset = true };
                assets.Add(go);
            }
            foreach (var part in parts.Skip(1))
            {
                var child = go.transform.Find(part)?.gameObject;
                if (child is null)
                {
                    child = new GameObject(part);
                    child.transform.SetParent(go.transform, false);
                }
                go = child;
            }
            if (colon < 0) return;
            foreach (var typeName in line.Substring(colon + 1).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
            {
                var type = FindComponentType(typeName);
                if (type == null) System.Console.Error.WriteLine($"AssetBundle '{name}': unknown component type '{typeName}' on '{path.Trim()}'.");
                else if (type != typeof(Transform)) go.AddComponent(type);
            }
        }

        static Type FindComponentType(string typeName)
        {
            bool Fits(Type t) => (t.Name == typeName || t.FullName == typeName) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract;
            var own = typeof(Object).Assembly.GetTypes().FirstOrDefault(Fits);
            if (own != null) return own;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var hit = types.FirstOrDefault(Fits);
                if (hit != null) return hit;
            }
            return null;
        }

        bool Matches(GameObject asset, string nameOrPath) =>
            string.Equals(asset.name, nameOrPath, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(asset.name, Path.GetFileNameWithoutExtension(nameOrPath ?? ""), StringComparison.OrdinalIgnoreCase);

        public T LoadAsset<T>(string name) where T : Object =>
            assets.FirstOrDefault(a => !a.destroyed && Matches(a, name)) as T;

        public T[] LoadAllAssets<T>() where T : Object => assets.Where(a => !a.destroyed).OfType<T>().ToArray();
    }
}
