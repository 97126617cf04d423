/*
 * Builds the pumpkin helmet's look. It makes a cached opaque, glowing material on the Piece
 * shader, and a runtime object with the pumpkin mesh, an optional flickering point light and a
 * uniform scale. Textures and meshes come by name from TextureLoader and MeshLoader. The light's
 * on/off switch and range are read from ModConfig on each call. CandleFlicker varies the light's
 * brightness every frame around the value set when it was created.
 */
using UnityEngine;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Visuals
{
    public static class PumpkinVisuals
    {
        /// <summary>
        /// Built once. Later calls return this material whatever template they pass.
        /// </summary>
        private static Material _pumpkinMaterial = null;

        public static Material GetPumpkinMaterial(GameObject template = null)
        {
            // A material destroyed by Unity compares equal to null, so it is rebuilt.
            if (_pumpkinMaterial != null) return _pumpkinMaterial;

            // preferPieceShader is true, so template matters only if no Piece shader can be
            // resolved.
            _pumpkinMaterial = MaterialHelper.CreateCustomMaterial("mat_horsemann_pumpkin", template, true);

            Texture2D mainTex = TextureLoader.LoadTexture("pumpkin_helmet", false);
            // The normal map loads as linear data; the colour and glow maps load as sRGB.
            Texture2D normalTex = TextureLoader.LoadTexture("pumpkin_helmet_normal", true);
            Texture2D glowTex = TextureLoader.LoadTexture("pumpkin_helmet_glow", false);

            // Each texture is optional. A missing one leaves the property as CreateCustomMaterial
            // set it.
            if (mainTex != null)
                _pumpkinMaterial.SetTexture(PropMainTex, mainTex);

            if (normalTex != null)
            {
                _pumpkinMaterial.SetTexture(PropBumpMap, normalTex);
                _pumpkinMaterial.SetFloat(PropBumpScale, 1.0f);
                _pumpkinMaterial.EnableKeyword("_NORMALMAP");
            }

            if (glowTex != null)
            {
                _pumpkinMaterial.SetTexture(PropEmissionMap, glowTex);
                // The glow map is written under both _EmissionMap and _EmissiveTex.
                _pumpkinMaterial.SetTexture(PropEmissiveTex, glowTex);
                // Multiplying the colour by 1.2 scales all four channels, giving (1.2, 0.54, 0.06,
                // 1.2), so red goes above 1.
                _pumpkinMaterial.SetColor(PropEmissionColor, new Color(1.0f, 0.45f, 0.05f) * 1.2f);
                _pumpkinMaterial.EnableKeyword("_EMISSION");
            }

            // Repeats the opaque setup so it also holds when CreateCustomMaterial cloned a
            // template instead of using the Piece shader.
            if (_pumpkinMaterial.HasProperty("_Mode")) _pumpkinMaterial.SetFloat("_Mode", 0);
            _pumpkinMaterial.DisableKeyword("_ALPHABLEND_ON");
            _pumpkinMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _pumpkinMaterial.renderQueue = 2000;

            // Low smoothness and zero metalness give a matte surface.
            _pumpkinMaterial.SetFloat(PropGlossiness, 0.18f);
            _pumpkinMaterial.SetFloat(PropMetallic, 0.0f);

            UnityEngine.Object.DontDestroyOnLoad(_pumpkinMaterial);
            return _pumpkinMaterial;
        }

        /// <summary>
        /// Creates a standalone runtime pumpkin trophy visual (Local version).
        /// </summary>
        /// <param name="isMonster">If true, scales up for boss-summoned instances.</param>
        /// <param name="template">Template clone passed on to the trophy material lookup.</param>
        public static GameObject CreatePumpkinVisualInstance(bool isMonster = false, GameObject template = null)
        {
            GameObject visualObj = new GameObject("PumpkinHelmet_Visual");
            // Falls back to the helmet mesh if the trophy mesh fails to load. If both fail, the
            // filter gets a null mesh.
            Mesh mesh = MeshLoader.LoadObjMesh("pumpkin_trophy", true) ?? MeshLoader.LoadObjMesh("pumpkin_helmet", true);
            MeshFilter filter = visualObj.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;

            MeshRenderer renderer = visualObj.AddComponent<MeshRenderer>();
            // The renderer takes its material from TrophyVisuals.GetTrophyMaterial, not from
            // GetPumpkinMaterial above.
            renderer.sharedMaterial = TrophyVisuals.GetTrophyMaterial(template);
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            renderer.receiveShadows = true;

            // Add dynamic light source if enabled in configurations
            if (ModConfig.PumpkinHelmetLight.Value)
            {
                GameObject lightObj = new GameObject("PumpkinCandleLight");
                lightObj.transform.SetParent(visualObj.transform, false);
                // The offset is local to visualObj, so the parent's scale set below also applies
                // to it.
                lightObj.transform.localPosition = new Vector3(0f, 0.2f, 0.05f);

                Light light = lightObj.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1.0f, 0.52f, 0.12f);
                // Monster instances ignore the configured range and use range 10 and intensity
                // 1.0; other instances use the configured range and intensity 0.5.
                light.range = isMonster ? 10f : ModConfig.PumpkinHelmetLightRange.Value;
                light.intensity = isMonster ? 1.0f : 0.5f;
                light.shadows = LightShadows.None;
                // Added after the intensity is set, because CandleFlicker reads the intensity in
                // Awake, which runs inside AddComponent.
                lightObj.AddComponent<CandleFlicker>();
            }

            // Scale slightly up, more for boss-summoned instances
            float scaleMultiplier = isMonster ? 1.2f : 1.05f;
            // Example: 1.2 for monsters and 1.05 otherwise, applied equally on all three axes.
            visualObj.transform.localScale = Vector3.one * scaleMultiplier;

            return visualObj;
        }

        /// <summary>
        /// Property IDs are resolved once, when the type initializes, so the Set calls above avoid
        /// string lookups.
        /// </summary>
        private static readonly int PropMainTex = Shader.PropertyToID("_MainTex");
        private static readonly int PropBumpMap = Shader.PropertyToID("_BumpMap");
        private static readonly int PropBumpScale = Shader.PropertyToID("_BumpScale");
        private static readonly int PropEmissionMap = Shader.PropertyToID("_EmissionMap");
        private static readonly int PropEmissiveTex = Shader.PropertyToID("_EmissiveTex");
        private static readonly int PropEmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int PropGlossiness = Shader.PropertyToID("_Glossiness");
        private static readonly int PropMetallic = Shader.PropertyToID("_Metallic");
    }

    /// <summary>
    /// Organic intensity candle flicker using smooth Perlin Noise interpolation.
    /// </summary>
    public class CandleFlicker : MonoBehaviour
    {
        private Light _light;
        /// <summary>
        /// Intensity captured in Awake. Flicker is relative to it, so any later outside change to
        /// the intensity is overwritten by Update.
        /// </summary>
        private float _baseIntensity;
        private float _noiseOffset;

        private void Awake()
        {
            _light = GetComponent<Light>();
            if (_light != null)
            {
                _baseIntensity = _light.intensity;
            }
            // A random offset per instance keeps several lights from flickering in step.
            _noiseOffset = UnityEngine.Random.Range(0f, 100f);
        }

        private void Update()
        {
            if (_light == null) return;
            // Multiplying the time by 4 moves along the noise row about four units per second.
            // PerlinNoise gives values around 0 to 1.
            float noise = Mathf.PerlinNoise(Time.time * 4.0f, _noiseOffset);
            // Example: with a base of 0.5, noise 0 gives 0.425, noise 0.5 gives 0.5, and noise 1
            // gives 0.575.
            _light.intensity = _baseIntensity * Mathf.Lerp(0.85f, 1.15f, noise);
        }
    }
}
