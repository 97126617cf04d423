using UnityEngine;

namespace TheHeadlessWanderer.Visuals
{
    /// <summary>
    /// Factory for the shared trophy material and the Wanderer's Pumpkin Head trophy mesh.
    /// </summary>
    public static class TrophyVisuals
    {
        /// <summary>
        /// Built once and reused by every trophy instance, so changes made to it show on all of
        /// them.
        /// </summary>
        private static Material _trophyMaterial;

        // Shader property caches
        private static readonly int PropMainTex = Shader.PropertyToID("_MainTex");
        private static readonly int PropBumpMap = Shader.PropertyToID("_BumpMap");
        private static readonly int PropBumpScale = Shader.PropertyToID("_BumpScale");
        private static readonly int PropEmissionMap = Shader.PropertyToID("_EmissionMap");
        private static readonly int PropEmissiveTex = Shader.PropertyToID("_EmissiveTex");
        private static readonly int PropEmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int PropGlossiness = Shader.PropertyToID("_Glossiness");
        private static readonly int PropMetallic = Shader.PropertyToID("_Metallic");

        /// <summary>
        /// Creates and initializes, or returns, the shared trophy material.
        /// </summary>
        public static Material GetTrophyMaterial(GameObject template = null)
        {
            // Later calls return the cached material as it is, so a template passed after the
            // first call has no effect.
            if (_trophyMaterial != null) return _trophyMaterial;

            // Each missing texture is skipped on its own, so the material still builds with only
            // some of the three files present.
            _trophyMaterial = MaterialHelper.CreateCustomMaterial("mat_wanderer_trophy", template, true);

            Texture2D tAlbedo = TextureLoader.LoadTexture("trophy_albedo", false);
            Texture2D tNormal = TextureLoader.LoadTexture("trophy_normal", true);
            Texture2D tGlow = TextureLoader.LoadTexture("trophy_glow", false);

            if (tAlbedo != null) _trophyMaterial.SetTexture(PropMainTex, tAlbedo);
            if (tNormal != null)
            {
                _trophyMaterial.SetTexture(PropBumpMap, tNormal);
                // The bump scale and the _NORMALMAP keyword are only set when a normal map loaded,
                // so a missing file leaves the surface flat.
                _trophyMaterial.SetFloat(PropBumpScale, 1.2f);
                _trophyMaterial.EnableKeyword("_NORMALMAP");
            }

            if (tGlow != null)
            {
                _trophyMaterial.SetTexture(PropEmissionMap, tGlow);
                // The glow goes into both emission slots so either property name the shader reads
                // will find it.
                _trophyMaterial.SetTexture(PropEmissiveTex, tGlow);
                _trophyMaterial.SetColor(PropEmissionColor, new Color(1.0f, 0.45f, 0.05f));
                _trophyMaterial.EnableKeyword("_EMISSION");
            }

            // Forces opaque mode, blend state and depth writes and clears the alpha keywords, so a
            // transparent template does not carry its blending over to the trophy.
            if (_trophyMaterial.HasProperty("_Mode")) _trophyMaterial.SetFloat("_Mode", 0.0f);
            _trophyMaterial.SetFloat("_SrcBlend", 1.0f); // BlendMode.One
            _trophyMaterial.SetFloat("_DstBlend", 0.0f); // BlendMode.Zero
            _trophyMaterial.SetFloat("_ZWrite", 1.0f);
            _trophyMaterial.DisableKeyword("_ALPHABLEND_ON");
            _trophyMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            _trophyMaterial.renderQueue = 2000; // Match Opaque geometry render queue

            _trophyMaterial.SetFloat(PropGlossiness, 0.35f);
            _trophyMaterial.SetFloat(PropMetallic, 0.1f);

            // Kept alive across scene loads because the static cache would otherwise point at a
            // destroyed material.
            UnityEngine.Object.DontDestroyOnLoad(_trophyMaterial);
            return _trophyMaterial;
        }

        /// <summary>
        /// Instantiates and assembles the visual mesh of the Wanderer's Pumpkin Head trophy.
        /// </summary>
        public static GameObject CreateTrophyVisualInstance(float scale = 0.9f, GameObject template = null)
        {
            GameObject visualObj = new GameObject("WandererTrophy_Visual");

            // Create Pumpkin head custom mesh
            Mesh pumpkinMesh = MeshLoader.LoadObjMesh("pumpkin_trophy");
            MeshFilter mf = visualObj.AddComponent<MeshFilter>();
            mf.sharedMesh = pumpkinMesh;

            MeshRenderer mr = visualObj.AddComponent<MeshRenderer>();
            mr.sharedMaterial = GetTrophyMaterial(template);
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            mr.receiveShadows = true;

            // The default scale of 0.9 gives a uniform localScale of (0.9, 0.9, 0.9).
            visualObj.transform.localScale = Vector3.one * scale;

            return visualObj;
        }
    }
}
