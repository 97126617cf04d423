/*
 * Provides the visual for a dropped candy trophy. A single glowing candy material is created on
 * first request and reused by every candy. Each new instance combines the candy mesh with that
 * shared material and adds a small orange point light. The whole object is then scaled uniformly.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace TheHeadlessWanderer.Visuals;

/// <summary>
/// Helper class that loads and manages the spooky candy visuals for dropped trophies.
/// </summary>
public static class CandyVisuals
{
    private static Material? _candyMaterial;
    private static readonly int PropMainTex = Shader.PropertyToID("_MainTex");
    private static readonly int PropGlossiness = Shader.PropertyToID("_Glossiness");
    private static readonly int PropMetallic = Shader.PropertyToID("_Metallic");

    /// <summary>
    /// Creates or returns a custom mesh material for the spooky candy.
    /// </summary>
    public static Material GetCandyMaterial(GameObject? template = null)
    {
        // After the first call the cached material is returned, so any template passed on later
        // calls is ignored.
        if (_candyMaterial != null) return _candyMaterial;

        _candyMaterial = MaterialHelper.CreateCustomMaterial("mat_spooky_candy", template, true);

        Texture2D? texture = TextureLoader.LoadTexture("spooky_candy");
        // If the texture fails to load, the material has no texture and no emission, but
        // glossiness and metallic are still set below.
        if (texture != null)
        {
            _candyMaterial.SetTexture(PropMainTex, texture);

            // These IDs are looked up locally rather than cached, but this code runs only once
            // because the material is cached.
            int propEmissionMap = Shader.PropertyToID("_EmissionMap");
            int propEmissionColor = Shader.PropertyToID("_EmissionColor");

            _candyMaterial.SetTexture(propEmissionMap, texture);
            // Color * float scales all four channels, which gives (0.7, 0.455, 0.14) with alpha
            // 0.7.
            _candyMaterial.SetColor(propEmissionColor, new Color(1f, 0.65f, 0.2f) * 0.7f);
            _candyMaterial.EnableKeyword("_EMISSION");
        }

        _candyMaterial.SetFloat(PropGlossiness, 0.3f);
        _candyMaterial.SetFloat(PropMetallic, 0f);

        // Keeps the shared material alive across scene loads, so the cached reference remains
        // valid.
        UnityEngine.Object.DontDestroyOnLoad(_candyMaterial);
        return _candyMaterial;
    }

    /// <summary>
    /// Creates a ready-to-use Unity GameObject replicating the spooky candy mesh and orange lantern glow.
    /// Supports dynamic scaling.
    /// </summary>
    public static GameObject CreateCandyVisualInstance(float scale = 1.0f, GameObject? template = null)
    {
        GameObject container = new GameObject("SpookyCandy_Visual");

        Mesh mesh = MeshLoader.LoadObjMesh("spooky_candy");
        MeshFilter filter = container.AddComponent<MeshFilter>();
        filter.sharedMesh = mesh;

        MeshRenderer renderer = container.AddComponent<MeshRenderer>();
        // The material is assigned through sharedMaterial, so every candy uses the same instance,
        // and any later change to it affects all of them.
        renderer.sharedMaterial = GetCandyMaterial(template);
        renderer.shadowCastingMode = ShadowCastingMode.On;
        renderer.receiveShadows = true;

        GameObject lightObj = new GameObject("CandyGlow");
        lightObj.transform.SetParent(container.transform, false);
        // This offset is in the container's local space. At scale 2 the light sits 0.16 above the
        // pivot.
        lightObj.transform.localPosition = new Vector3(0f, 0.08f, 0f);

        Light light = lightObj.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = new Color(1f, 0.65f, 0.2f);
        light.range = 2.0f;
        light.intensity = 0.6f;
        light.shadows = LightShadows.None;

        // The scale is applied to the container last, so the mesh and the light's offset scale
        // together. The light's range of 2 does not change with scale.
        container.transform.localScale = Vector3.one * scale;

        return container;
    }
}
