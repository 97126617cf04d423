/*
 * Resolves Valheim's own shaders at runtime and builds materials on them. Three static caches hold
 * results. GetPieceShader and GetValheimShader keep the first non-null shader they find, including
 * their final fallback. CreateCustomMaterial keeps the first prototype material it finds by
 * scanning. GetPieceShader falls back to GetValheimShader, and both CreateCustomMaterial and
 * FixPieceMaterials go through these getters, so a shader cached by the first successful call is
 * reused for the rest of the session. Every material made here is marked DontDestroyOnLoad so it
 * survives scene loads.
 */
using System;
using UnityEngine;

namespace TheHeadlessWanderer.Visuals
{
    /// <summary>
    /// Centralized material factory.
    /// 
    /// Shader Resolution Strategy:
    /// -------------------------
    /// Materials are built on real Valheim shader instances ("Custom/Creature" or "Custom/Piece")
    /// where possible.
    /// 
    /// We locate these live shader instances using Resources.FindObjectsOfTypeAll<Material>(),
    /// clone their property blocks, and configure our visuals/texture stacks.
    /// Standard fallback shaders ("Standard", "Sprites/Default", "Unlit/Texture") are only used
    /// if no Valheim material is present.
    /// </summary>
    public static class MaterialHelper
    {
        /// <summary>
        /// Prototype found by the scans in CreateCustomMaterial steps 3 and 4. Once set, later
        /// calls that get no usable template clone it instead of scanning again.
        /// </summary>
        private static Material _cachedBaseMaterial = null;
        /// <summary>
        /// Result of GetValheimShader. It stays null, and the whole search repeats on the next
        /// call, only while every lookup, including the Shader.Find chain, comes up empty.
        /// </summary>
        private static Shader _cachedShader = null;

        /// <summary>
        /// The Piece shader (Custom/Piece) if discoverable at runtime, otherwise falls back
        /// to GetValheimShader().
        /// </summary>
        private static Shader _cachedPieceShader = null;
        /// <summary>
        /// Looks for the exact name in order: Shader.Find, then loaded materials, then all loaded
        /// shader objects, taking the first match. If nothing matches, the result of
        /// GetValheimShader is cached here as well, so a Custom/Piece shader loaded later does not
        /// replace it unless that result was null.
        /// </summary>
        public static Shader GetPieceShader()
        {
            if (_cachedPieceShader != null) return _cachedPieceShader;

            // 1) Try Shader.Find, then search loaded materials and shaders for the exact "Custom/Piece" instance.
            _cachedPieceShader = Shader.Find("Custom/Piece");
            if (_cachedPieceShader != null) return _cachedPieceShader;
            try
            {
                // Materials are scanned before bare shaders. FindObjectsOfTypeAll also returns
                // loaded assets that are not placed in any scene.
                foreach (Material m in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (m != null && m.shader != null && m.shader.name == "Custom/Piece")
                    {
                        _cachedPieceShader = m.shader;
                        return _cachedPieceShader;
                    }
                }

                foreach (Shader s in Resources.FindObjectsOfTypeAll<Shader>())
                {
                    if (s != null && s.name == "Custom/Piece")
                    {
                        _cachedPieceShader = s;
                        return _cachedPieceShader;
                    }
                }
            }
            catch { }

            // 2) Fall back to the general Valheim shader getter.
            _cachedPieceShader = GetValheimShader();
            return _cachedPieceShader;
        }

        /// <summary>
        /// Accepts either Custom/Creature or Custom/Piece, whichever is met first, so callers may
        /// get either one. Search order: loaded materials, loaded shaders, renderers of ObjectDB
        /// item prefabs, then a Shader.Find chain that ends with generic Unity shaders.
        /// </summary>
        public static Shader GetValheimShader()
        {
            if (_cachedShader != null) return _cachedShader;

            // Locate loaded Valheim Shader instances dynamically
            try
            {
                foreach (Material m in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (m != null && m.shader != null)
                    {
                        string n = m.shader.name;
                        if (n == "Custom/Creature" || n == "Custom/Piece")
                        {
                            _cachedShader = m.shader;
                            return _cachedShader;
                        }
                    }
                }

                foreach (Shader s in Resources.FindObjectsOfTypeAll<Shader>())
                {
                    if (s == null) continue;
                    string n = s.name;
                    if (n == "Custom/Creature" || n == "Custom/Piece")
                    {
                        _cachedShader = s;
                        return _cachedShader;
                    }
                }

                // When ObjectDB.instance or its item list is null, this step is skipped and the
                // Shader.Find chain below takes over.
                if (ObjectDB.instance != null && ObjectDB.instance.m_items != null)
                {
                    foreach (GameObject item in ObjectDB.instance.m_items)
                    {
                        if (item == null) continue;
                        Renderer[] rends = item.GetComponentsInChildren<Renderer>(true);
                        foreach (Renderer rend in rends)
                        {
                            if (rend.sharedMaterial != null && rend.sharedMaterial.shader != null)
                            {
                                // Looser than the checks above: any shader whose name starts with
                                // Custom/ on an item renderer is taken.
                                if (rend.sharedMaterial.shader.name.StartsWith("Custom/"))
                                {
                                    _cachedShader = rend.sharedMaterial.shader;
                                    return _cachedShader;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, and the fallback chain below still runs.
                Plugin.LogWarning("Exception searching for Valheim shader: " + ex.Message);
            }

            // Shader.Find returns null for a shader that is not available, so each ?? tries the
            // next name. If all five are null, _cachedShader stays null and the next call repeats
            // the whole search.
            _cachedShader = Shader.Find("Custom/Creature")
                         ?? Shader.Find("Custom/Piece")
                         ?? Shader.Find("Standard")
                         ?? Shader.Find("Sprites/Default")
                         ?? Shader.Find("UI/Default");
            return _cachedShader;
        }

        /// <summary>
        /// Creates a custom material, cloning Valheim's native shader instances if available.
        /// </summary>
        public static Material CreateCustomMaterial(string materialName, GameObject sourceTemplate = null, bool preferPieceShader = false)
        {
            // Each call returns a new material; only the prototype search is cached. Sources are
            // tried in strict order: Piece shader (when asked for), template renderer, cached
            // prototype, loaded Creature or Piece materials, any ObjectDB item material, and last
            // a bare material on GetValheimShader.
            Material source = null;

            // Step 0: If preferPieceShader is requested, build a clean material on Valheim's Piece shader.
            if (preferPieceShader)
            {
                // With preferPieceShader set, a resolved Piece shader short-circuits every other
                // step and sourceTemplate is ignored.
                Shader nativePieceShader = GetPieceShader();
                if (nativePieceShader != null)
                {
                    Material pieceMat = new Material(nativePieceShader);
                    pieceMat.name = materialName;
                    if (pieceMat.HasProperty("_Color")) pieceMat.SetColor("_Color", Color.white);

                    // Clean the base Piece shader of any native emissive properties
                    if (pieceMat.HasProperty("_EmissionColor")) pieceMat.SetColor("_EmissionColor", Color.black);
                    if (pieceMat.HasProperty("_EmissionMap")) pieceMat.SetTexture("_EmissionMap", null);
                    // Zeroing the colour and map and disabling _EMISSION leaves the material with
                    // no glow until a caller turns emission back on, as GetPumpkinMaterial does.
                    pieceMat.DisableKeyword("_EMISSION");

                    // Force fully opaque depth write state in case Valheim set it to transparent
                    if (pieceMat.HasProperty("_Mode")) pieceMat.SetFloat("_Mode", 0f); // Opaque
                    pieceMat.DisableKeyword("_ALPHABLEND_ON");
                    pieceMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 2000 is Unity's Geometry queue, the opaque pass. Setting it overrides any
                    // transparent queue the shader would default to.
                    pieceMat.renderQueue = 2000;

                    // The new material is not cached here; each call with preferPieceShader builds
                    // a separate one.
                    UnityEngine.Object.DontDestroyOnLoad(pieceMat);
                    return pieceMat;
                }
            }

            // Step 1: Prefer cloning the source template's renderer material
            if (sourceTemplate != null)
            {
                // Inactive children are included (true). The first renderer in hierarchy order
                // that has a material with a shader wins.
                Renderer[] rends = sourceTemplate.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer r in rends)
                {
                    if (r.sharedMaterial != null && r.sharedMaterial.shader != null)
                    {
                        // The template's material is not stored in _cachedBaseMaterial, so it
                        // affects only this call.
                        source = r.sharedMaterial;
                        break;
                    }
                }
            }

            // Step 2: If no source template material, use cached base prototype
            if (source == null && _cachedBaseMaterial != null)
            {
                source = _cachedBaseMaterial;
            }

            // Step 3: Locate any loaded Valheim material using Resources.FindObjectsOfTypeAll<Material>().
            if (source == null)
            {
                try
                {
                    // Unlike GetValheimShader, this step takes a whole material, so the clone also
                    // inherits its textures and property values.
                    Material[] mats = Resources.FindObjectsOfTypeAll<Material>();
                    foreach (Material m in mats)
                    {
                        if (m != null && m.shader != null)
                        {
                            if (m.shader.name == "Custom/Creature" || m.shader.name == "Custom/Piece")
                            {
                                source = m;
                                _cachedBaseMaterial = source;
                                break;
                            }
                        }
                    }
                }
                catch { }
            }

            // Step 4: Inspect prefab items dynamically if still missing
            if (source == null && ObjectDB.instance != null && ObjectDB.instance.m_items != null)
            {
                try
                {
                    foreach (GameObject item in ObjectDB.instance.m_items)
                    {
                        if (item == null) continue;
                        Renderer[] rends = item.GetComponentsInChildren<Renderer>(true);
                        foreach (Renderer r in rends)
                        {
                            if (r.sharedMaterial != null && r.sharedMaterial.shader != null)
                            {
                                // Any shader qualifies here, whether Custom/ or not, and the
                                // result is cached as the prototype for later calls.
                                source = r.sharedMaterial;
                                _cachedBaseMaterial = source;
                                break;
                            }
                        }
                        // Leaves the outer item loop as soon as the inner loop has found a
                        // material.
                        if (source != null) break;
                    }
                }
                catch { }
            }

            // Step 5: Safely instantiate clone
            Material clone;
            if (source != null)
            {
                // new Material(source) copies the shader and the property values, so the clone
                // starts with the source's textures and colours.
                clone = new Material(source);
            }
            else
            {
                // Reached only when no material was found in any step above.
                Shader sh = GetValheimShader();
                if (sh != null)
                {
                    clone = new Material(sh);
                }
                else
                {
                    // Last resort: copy whichever material Unity lists first, whatever its shader.
                    Material[] mats = Resources.FindObjectsOfTypeAll<Material>();
                    if (mats != null && mats.Length > 0 && mats[0] != null)
                    {
                        clone = new Material(mats[0]);
                    }
                    else
                    {
                        clone = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default") ?? Shader.Find("Unlit/Texture"));
                    }
                }
            }

            // The name is set after cloning so it replaces the name copied from the source.
            clone.name = materialName;
            UnityEngine.Object.DontDestroyOnLoad(clone);
            return clone;
        }

        /// <summary>
        /// Walks a model's renderers and replaces any material whose shader is missing, a
        /// "Universal Render Pipeline" shader or the InternalErrorShader with a material on
        /// Valheim's "Custom/Piece" shader, transferring each prototype's Albedo, Normal
        /// and Emission maps.
        /// </summary>
        public static void FixPieceMaterials(GameObject root)
        {
            // Editing the shared originals would change every renderer that uses them, so each
            // matching slot gets a new material instead. Two slots with the same source get two
            // separate copies.
            Shader pieceShader = GetPieceShader();
            if (pieceShader == null) return; // nothing to do; can't fix without a valid target

            // root must not be null. Inactive children are included.
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in renderers)
            {
                if (rend == null) continue;
                // sharedMaterials hands back an array copy, so changes to mats reach the renderer
                // only through the assignment at the end of the loop.
                Material[] mats = rend.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material mat = mats[i];
                    if (mat == null) continue;

                    // A material with no shader gets an empty name, which counts as broken and is
                    // replaced.
                    string shaderName = mat.shader != null ? mat.shader.name : "";
                    // Matching ignores case. For example, Universal Render Pipeline/Lit is
                    // replaced, while Custom/Creature or Standard is kept.
                    if (!string.IsNullOrEmpty(shaderName)
                        && shaderName.IndexOf("Universal Render Pipeline", StringComparison.OrdinalIgnoreCase) < 0
                        && shaderName.IndexOf("InternalErrorShader", StringComparison.OrdinalIgnoreCase) < 0) continue;

                    Texture albedo = null;
                    // _BaseMap is the URP albedo name. _MainTex is used when _BaseMap is absent or
                    // has no texture.
                    if (mat.HasProperty("_BaseMap")) albedo = mat.GetTexture("_BaseMap");
                    if (albedo == null && mat.HasProperty("_MainTex")) albedo = mat.GetTexture("_MainTex");

                    Texture normal = mat.HasProperty("_BumpMap") ? mat.GetTexture("_BumpMap") : null;
                    Texture emission = mat.HasProperty("_EmissionMap") ? mat.GetTexture("_EmissionMap") : null;
                    // The emission colour is carried over only when an emission map exists, in the
                    // branch below.
                    Color emissionColor = mat.HasProperty("_EmissionColor") ? mat.GetColor("_EmissionColor") : Color.black;

                    Material newMat = new Material(pieceShader);
                    newMat.name = mat.name + "_PieceShader";

                    if (albedo != null && newMat.HasProperty("_MainTex")) newMat.SetTexture("_MainTex", albedo);
                    if (normal != null && newMat.HasProperty("_BumpMap")) newMat.SetTexture("_BumpMap", normal);
                    if (emission != null && newMat.HasProperty("_EmissionMap"))
                    {
                        newMat.SetTexture("_EmissionMap", emission);
                        if (newMat.HasProperty("_EmissionColor")) newMat.SetColor("_EmissionColor", emissionColor);
                        newMat.EnableKeyword("_EMISSION");
                    }
                    // Same opaque queue as CreateCustomMaterial.
                    newMat.renderQueue = 2000;
                    UnityEngine.Object.DontDestroyOnLoad(newMat);

                    mats[i] = newMat;
                    changed = true;
                }
                // Renderers with no matching slot keep their original array untouched.
                if (changed) rend.sharedMaterials = mats;
            }
        }
    }
}
