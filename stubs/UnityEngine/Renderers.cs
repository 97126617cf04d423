// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer, ParticleSystemRenderer, MeshFilter, Light, LODGroup
// and ParticleSystem (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType
    {
        Spot, Directional, Point, Area, Disc,
    }

    public enum LightShadows
    {
        None, Hard, Soft,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear, StopEmitting,
    }

    public partial class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = Array.Empty<Material>();
        readonly List<Material> instances = new List<Material>();

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }

        public Material material
        {
            get => materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    var m = m_Materials[i];
                    if (m is null || m.destroyed || instances.Contains(m)) continue;
                    var copy = new Material(m) { name = m.name + " (Instance)" };
                    instances.Add(copy);
                    m_Materials[i] = copy;
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = Array.Empty<Transform>();

        [field: SerializeField] public Transform rootBone { get; set; }
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool updateWhenOffscreen { get; set; }

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = (Transform[])(value ?? Array.Empty<Transform>()).Clone();
        }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
    }

    public partial class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public partial class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float range { get; set; } = 10f;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public LightShadows shadows { get; set; }
    }

    public partial class LODGroup : Component
    {
    }

    public partial class ParticleSystem : Component
    {
        /// <summary>
        /// This stub's Stop does nothing, so particles keep their state; Unity's
        /// ParticleSystem.Stop halts emission, also clears live particles with
        /// StopEmittingAndClear, and applies to child systems when withChildren is true.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
        }
    }
}
