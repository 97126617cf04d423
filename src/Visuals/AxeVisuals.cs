using UnityEngine;
using UnityEngine.Rendering;

namespace TheHeadlessWanderer.Visuals;

/// <summary>
/// Helper class that loads and manages the Halsskera axe visuals and materials,
/// including an emissive orange glow from the axe texture.
/// </summary>
public static class AxeVisuals
{
    private static readonly int PropMainTex = Shader.PropertyToID("_MainTex");
    private static readonly int PropEmissionMap = Shader.PropertyToID("_EmissionMap");
    private static readonly int PropEmissiveTex = Shader.PropertyToID("_EmissiveTex");
    private static readonly int PropEmissionColor = Shader.PropertyToID("_EmissionColor");
    private static readonly int PropGlossiness = Shader.PropertyToID("_Glossiness");
    private static readonly int PropMetallic = Shader.PropertyToID("_Metallic");

    /// <summary>
    /// One material is shared by every axe; the template passed on the first call decides its base,
    /// and later templates are ignored.
    /// </summary>
    private static Material? _axeMaterial;

    /// <summary>
    /// Creates or returns a cached custom material for the Halsskera Axe.
    /// </summary>
    public static Material GetAxeMaterial(GameObject? template = null)
    {
        // Unity's null check also treats a destroyed material as null, so the material is rebuilt
        // in that case.
        if (_axeMaterial != null) return _axeMaterial;

        _axeMaterial = MaterialHelper.CreateCustomMaterial("mat_halsskera", template, true);

        Texture2D? texture = TextureLoader.LoadTexture("halsskera");
        // Without the texture the axe still gets its gloss and metal values but no emission.
        if (texture != null)
        {
            _axeMaterial.SetTexture(PropMainTex, texture);

            // Both emission slots are set, so the glow appears whichever name the shader reads.
            _axeMaterial.SetTexture(PropEmissionMap, texture);
            _axeMaterial.SetTexture(PropEmissiveTex, texture);
            // Every channel is multiplied by 1.5, giving (1.5, 0.675, 0.075) with alpha 1.5;
            // values above 1 make the glow brighter than the plain color.
            _axeMaterial.SetColor(PropEmissionColor, new Color(1f, 0.45f, 0.05f) * 1.5f);
            _axeMaterial.EnableKeyword("_EMISSION");
        }

        // Make polished/worn dark metal look sharp & reflective
        _axeMaterial.SetFloat(PropGlossiness, 0.4f);
        _axeMaterial.SetFloat(PropMetallic, 0.6f);

        Object.DontDestroyOnLoad(_axeMaterial);
        return _axeMaterial;
    }

    /// <summary>
    /// Creates a ready-to-use Unity GameObject replicating the Halsskera axe mesh.
    /// Supports dynamic scaling and a separate orientation for a monster's hand.
    /// </summary>
    public static GameObject CreateAxeVisualInstance(float scale = 0.85f, GameObject? template = null, bool isMonsterHand = false)
    {
        GameObject container = new GameObject("Halsskera_Visual");

        GameObject meshObj = new GameObject("Mesh");
        meshObj.transform.SetParent(container.transform, false);
        // Hand placement mirrors the default: z +0.25 with +90 degrees on X, instead of -0.25 with
        // -90.
        if (isMonsterHand)
        {
            meshObj.transform.localPosition = new Vector3(0f, 0f, 0.25f);
            meshObj.transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
        }
        else
        {
            meshObj.transform.localPosition = new Vector3(0f, 0f, -0.25f);
            meshObj.transform.localRotation = Quaternion.Euler(-90f, 180f, 0f);
        }

        Mesh mesh = MeshLoader.LoadObjMesh("halsskera");
        MeshFilter filter = meshObj.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        MeshRenderer renderer = meshObj.AddComponent<MeshRenderer>();
        // The material is shared, so any change to it alters every axe at once.
        renderer.sharedMaterial = GetAxeMaterial(template);
        renderer.shadowCastingMode = ShadowCastingMode.On;
        renderer.receiveShadows = true;

        // Scale sits on the container, so the mesh offset shrinks with it: 0.25 x 0.85 = 0.2125.
        container.transform.localScale = Vector3.one * scale;

        return container;
    }
}
