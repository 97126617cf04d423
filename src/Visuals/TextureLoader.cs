/*
 * Loads PNG or JPEG images by base name, from embedded resources first and then a Resources folder
 * beside the plugin. They become mipmapped Texture2D objects, and LoadSprite wraps them as
 * centered Sprites. Both kinds are cached by case-insensitive name for the session. Without a
 * graphics device, both methods return null or the caller's fallback and leave the caches
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TheHeadlessWanderer.Visuals
{
    /// <summary>
    /// Embedded Texture & Sprite Loader with runtime caching.
    /// </summary>
    public static class TextureLoader
    {
        private static readonly Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Sprite> SpriteCache = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads and caches a Texture2D from embedded resources or the plugin's local Resources folder.
        /// </summary>
        /// <param name="textureName">Base file name without extension (e.g. "pumpkin_helmet_albedo").</param>
        /// <param name="linear">True if texture is non-sRGB linear color space (e.g. Normal maps).</param>
        public static Texture2D LoadTexture(string textureName, bool linear = false)
        {
            // No textures without a graphics device (headless)
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return null;
            }

            // A cached texture that Unity has destroyed compares equal to null and is loaded
            // again.
            if (TextureCache.TryGetValue(textureName, out Texture2D cachedTex) && cachedTex != null)
            {
                return cachedTex;
            }

            try
            {
                byte[] imageBytes = null;
                Assembly assembly = Assembly.GetExecutingAssembly();

                // Extensions are tried in this order, so name.png wins over name.jpg. Every
                // embedded name is tried before any file on disk.
                string[] extensions = new[] { ".png", ".jpg", ".jpeg" };
                foreach (string ext in extensions)
                {
                    string resourceName = "TheHeadlessWanderer.Resources." + textureName + ext;
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        if (stream != null)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                imageBytes = ms.ToArray();
                                // break leaves the extension loop; the using blocks still dispose
                                // both streams.
                                break;
                            }
                        }
                    }
                }

                if (imageBytes == null || imageBytes.Length == 0)
                {
                    string pluginDir = Path.GetDirectoryName(assembly.Location) ?? "";
                    foreach (string ext in extensions)
                    {
                        string localPath = Path.Combine(pluginDir, "Resources", textureName + ext);
                        if (File.Exists(localPath))
                        {
                            imageBytes = File.ReadAllBytes(localPath);
                            break;
                        }
                    }
                }

                if (imageBytes != null && imageBytes.Length > 0)
                {
                    // 2x2 is only a starting size, because LoadImage resizes the texture to the
                    // image. Mipmaps are on, and linear true skips sRGB conversion.
                    Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true, linear);

                    if (tex.LoadImage(imageBytes))
                    {
                        tex.name = textureName;
                        tex.wrapMode = TextureWrapMode.Repeat;
                        tex.filterMode = FilterMode.Bilinear;
                        UnityEngine.Object.DontDestroyOnLoad(tex);
                        TextureCache[textureName] = tex;
                        return tex;
                    }
                    else
                    {
                        // A texture that fails to decode is destroyed and nothing is cached, so
                        // the next call tries again.
                        UnityEngine.Object.Destroy(tex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the method then returns null.
                Plugin.LogWarning(string.Format("Failed to load texture '{0}': {1}", textureName, ex.Message));
            }

            return null;
        }

        /// <summary>
        /// Loads and caches a UI Sprite from embedded resources or the plugin's local Resources folder.
        /// </summary>
        public static Sprite LoadSprite(string iconName, Sprite fallback = null)
        {
            // No sprites without a graphics device (headless)
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return fallback;
            }

            if (SpriteCache.TryGetValue(iconName, out Sprite cached) && cached != null)
            {
                return cached;
            }

            // Sprites share the cached texture, which is loaded as sRGB.
            Texture2D tex = LoadTexture(iconName, false);
            if (tex != null)
            {
                // Uses the full texture rect, a pivot at the center and 100 pixels per world unit,
                // so a 256x256 icon spans 2.56 units.
                Sprite spr = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                spr.name = iconName;
                UnityEngine.Object.DontDestroyOnLoad(spr);
                SpriteCache[iconName] = spr;
                return spr;
            }

            // The fallback is returned but not cached, so a later call can still pick up the
            // image.
            return fallback;
        }
    }
}
