/*
 * Builds and caches the two materials of the custom model, one for the body and one for the
 * pumpkin head, and assembles a plain, unskinned copy of the model. Each getter creates its
 * material on the first call through MaterialHelper.CreateCustomMaterial, fills in loaded textures
 * and fixed surface settings, and returns that same instance on every later call.
 * CreateHorsemanVisualInstance puts both materials on a MeshRenderer, body first, so they line up
 * with submeshes 0 and 1 of the loaded mesh, the same order the skinned path uses.
 */
using UnityEngine;

namespace TheHeadlessWanderer.Visuals
{
    public static class HorsemanVisuals
    {
        // --- Unity Shader Property IDs ---
        private static readonly int PropMainTex = Shader.PropertyToID("_MainTex");
        private static readonly int PropBumpMap = Shader.PropertyToID("_BumpMap");
        private static readonly int PropBumpScale = Shader.PropertyToID("_BumpScale");
        private static readonly int PropEmissionMap = Shader.PropertyToID("_EmissionMap");
        private static readonly int PropEmissiveTex = Shader.PropertyToID("_EmissiveTex");
        private static readonly int PropEmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int PropGlossiness = Shader.PropertyToID("_Glossiness");
        private static readonly int PropMetallic = Shader.PropertyToID("_Metallic");

        // --- Cached Materials ---
        private static Material _horsemanBodyMaterial = null;
        /// <summary>
        /// Created lazily by the getters below and then shared by every renderer that asks, so a
        /// change to one alters every instance.
        /// </summary>
        private static Material _horsemanHeadMaterial = null;

        // --- Public API ---

        /// <summary>
        /// Retrieves or instantiates the cached body material for the Headless Wanderer.
        /// </summary>
        public static Material GetHorsemanBodyMaterial(GameObject template = null)
        {
            // The template matters only on the first call; once the material is cached, later
            // templates are ignored.
            if (_horsemanBodyMaterial != null) return _horsemanBodyMaterial;

            _horsemanBodyMaterial = MaterialHelper.CreateCustomMaterial("mat_headless_horseman_body", template, true);

            // Load textures from TextureLoader
            Texture2D hatmanAlbedo = TextureLoader.LoadTexture("headless_hatman", false);
            Texture2D hatmanNormal = TextureLoader.LoadTexture("headless_hatman_normal", true);

            // A texture that fails to load is simply not assigned.
            if (hatmanAlbedo != null)
            {
                _horsemanBodyMaterial.SetTexture(PropMainTex, hatmanAlbedo);
            }

            if (hatmanNormal != null)
            {
                _horsemanBodyMaterial.SetTexture(PropBumpMap, hatmanNormal);
                _horsemanBodyMaterial.SetFloat(PropBumpScale, 1.0f);
                // The normal-map keyword is turned on only when a normal map was actually
                // assigned.
                _horsemanBodyMaterial.EnableKeyword("_NORMALMAP");
            }

            // Ensure color scale is neutral and emission is off
            if (_horsemanBodyMaterial.HasProperty("_Color"))
            {
                _horsemanBodyMaterial.SetColor("_Color", Color.white);
            }
            if (_horsemanBodyMaterial.HasProperty("_EmissionColor"))
            {
                _horsemanBodyMaterial.SetColor("_EmissionColor", Color.black);
            }
            if (_horsemanBodyMaterial.HasProperty("_EmissionMap"))
            {
                _horsemanBodyMaterial.SetTexture("_EmissionMap", null);
            }
            // Keywords are switched off without a property check, while named properties are
            // written only when the shader declares them.
            _horsemanBodyMaterial.DisableKeyword("_EMISSION");

            // Neutralize hue/saturation/value shifts and noise glow
            if (_horsemanBodyMaterial.HasProperty("_Hue")) _horsemanBodyMaterial.SetFloat("_Hue", 0f);
            if (_horsemanBodyMaterial.HasProperty("_Saturation")) _horsemanBodyMaterial.SetFloat("_Saturation", 0f);
            if (_horsemanBodyMaterial.HasProperty("_Value")) _horsemanBodyMaterial.SetFloat("_Value", 0f);
            if (_horsemanBodyMaterial.HasProperty("_Cutoff")) _horsemanBodyMaterial.SetFloat("_Cutoff", 0f);
            _horsemanBodyMaterial.DisableKeyword("NOISEGLOW");
            if (_horsemanBodyMaterial.HasProperty("_NoiseGlowEnabled")) _horsemanBodyMaterial.SetFloat("_NoiseGlowEnabled", 0f);

            // Force opaque mode and clear alpha blending flags
            if (_horsemanBodyMaterial.HasProperty("_Mode")) _horsemanBodyMaterial.SetFloat("_Mode", 0f);
            _horsemanBodyMaterial.DisableKeyword("_ALPHABLEND_ON");
            _horsemanBodyMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // 2000 is Unity's Geometry queue, used for opaque objects, matching the opaque
            // settings above.
            _horsemanBodyMaterial.renderQueue = 2000;

            // Dry fabric profile
            _horsemanBodyMaterial.SetFloat(PropGlossiness, 0.25f);
            _horsemanBodyMaterial.SetFloat(PropMetallic, 0.05f);

            UnityEngine.Object.DontDestroyOnLoad(_horsemanBodyMaterial);
            return _horsemanBodyMaterial;
        }

        /// <summary>
        /// Retrieves or instantiates the cached pumpkin head material for the Headless Wanderer.
        /// </summary>
        public static Material GetHorsemanHeadMaterial(GameObject template = null)
        {
            // As with the body, the template is used only when the material is first created.
            if (_horsemanHeadMaterial != null) return _horsemanHeadMaterial;

            _horsemanHeadMaterial = MaterialHelper.CreateCustomMaterial("mat_headless_horseman_head", template, true);

            // Load textures from TextureLoader
            Texture2D pumpkinAlbedo = TextureLoader.LoadTexture("pumpkin_hat", false);
            Texture2D pumpkinNormal = TextureLoader.LoadTexture("pumpkin_hat_normal", true);
            Texture2D pumpkinGlow = TextureLoader.LoadTexture("pumkin_hat_glow", false);

            if (pumpkinAlbedo != null)
            {
                _horsemanHeadMaterial.SetTexture(PropMainTex, pumpkinAlbedo);
            }

            if (pumpkinNormal != null)
            {
                _horsemanHeadMaterial.SetTexture(PropBumpMap, pumpkinNormal);
                _horsemanHeadMaterial.SetFloat(PropBumpScale, 1.2f); // More prominent grooves
                _horsemanHeadMaterial.EnableKeyword("_NORMALMAP");
            }

            // Assign glowing pumpkin carving mask
            if (pumpkinGlow != null)
            {
                // The mask goes into both _EmissionMap and _EmissiveTex, so the shader gets it
                // through whichever of the two it reads; the color works out to (1.5, 0.675,
                // 0.075).
                _horsemanHeadMaterial.SetTexture(PropEmissionMap, pumpkinGlow);
                _horsemanHeadMaterial.SetTexture(PropEmissiveTex, pumpkinGlow);
                _horsemanHeadMaterial.SetColor(PropEmissionColor, new Color(1.0f, 0.45f, 0.05f) * 1.5f);
                _horsemanHeadMaterial.EnableKeyword("_EMISSION");
            }
            else if (pumpkinAlbedo != null)
            {
                // Without a mask the albedo itself glows, at a weaker (1.1, 0.495, 0.055); with
                // neither texture, emission is not set here at all.
                _horsemanHeadMaterial.SetTexture(PropEmissionMap, pumpkinAlbedo);
                _horsemanHeadMaterial.SetColor(PropEmissionColor, new Color(1.0f, 0.45f, 0.05f) * 1.1f);
                _horsemanHeadMaterial.EnableKeyword("_EMISSION");
            }

            // Reset color to neutral white
            if (_horsemanHeadMaterial.HasProperty("_Color")) _horsemanHeadMaterial.SetColor("_Color", Color.white);

            // Enforce opaque mode
            if (_horsemanHeadMaterial.HasProperty("_Mode")) _horsemanHeadMaterial.SetFloat("_Mode", 0f);
            // Unlike the body material, hue, saturation, value, cutoff and noise-glow settings are
            // not reset, so they stay as CreateCustomMaterial left them.
            _horsemanHeadMaterial.DisableKeyword("_ALPHABLEND_ON");
            _horsemanHeadMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _horsemanHeadMaterial.renderQueue = 2000;

            // Non-metallic pumpkin surface finish
            _horsemanHeadMaterial.SetFloat(PropGlossiness, 0.25f); // Reduced polished highlights
            _horsemanHeadMaterial.SetFloat(PropMetallic, 0.0f);    // Pumpkins are organic plant materials, never conductive metal

            UnityEngine.Object.DontDestroyOnLoad(_horsemanHeadMaterial);
            return _horsemanHeadMaterial;
        }

        /// <summary>
        /// Instantiates a procedural visual hierarchy for the Headless Wanderer,
        /// containing a direct-loaded OBJ mesh with dual materials and an optional glow light.
        /// </summary>
        public static GameObject CreateHorsemanVisualInstance(float uniformScale = 1.0f, bool withLight = true, GameObject template = null)
        {
            // Returns an unskinned object that follows no skeleton; nothing here parents or
            // positions the root.
            GameObject visRoot = new GameObject("Horseman_Visual");

            // Load OBJ mesh
            Mesh customMesh = MeshLoader.LoadObjMesh("headless_horseman", true) ?? MeshLoader.LoadObjMesh("headless_horeman", true);
            // If neither mesh name loads, the root has no renderer and holds only the light, or
            // nothing when withLight is false.
            if (customMesh != null)
            {
                MeshFilter filter = visRoot.AddComponent<MeshFilter>();
                filter.sharedMesh = customMesh;

                MeshRenderer renderer = visRoot.AddComponent<MeshRenderer>();
                // Index 0 is the body and index 1 the head, matching the submesh that
                // BuildSkinnedMesh binds to the head.
                renderer.sharedMaterials = new Material[] { GetHorsemanBodyMaterial(template), GetHorsemanHeadMaterial(template) };
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                renderer.receiveShadows = true;
            }

            // Add pumpkin point light
            if (withLight)
            {
                GameObject glowHolder = new GameObject("HorsemanPumpkinGlow");
                glowHolder.transform.SetParent(visRoot.transform, false);
                // This offset is in root space and scales with the root; e.g. uniformScale 0.5
                // puts the light about 1.225 units up.
                glowHolder.transform.localPosition = new Vector3(0f, 2.45f, 0.08f);

                Light light = glowHolder.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1.0f, 0.52f, 0.12f);
                light.range = 10f;
                light.intensity = 1.0f;
                light.shadows = LightShadows.None;

                // Add candle flicker
                glowHolder.AddComponent<CandleFlicker>();
            }

            // Scale is applied last to the root, so the mesh and the light offset both scale with
            // it.
            visRoot.transform.localScale = Vector3.one * uniformScale;
            return visRoot;
        }
    }
}
