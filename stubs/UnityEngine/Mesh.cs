// Stand-in for Unity's Mesh and BoneWeight (UnityEngine): plain replacement written for this mod's tests; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [Serializable]
    public partial struct BoneWeight
    {
        public int boneIndex0, boneIndex1;
        public float weight0, weight1;
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>();
        Vector3[] norms = Array.Empty<Vector3>();
        Vector2[] uvs = Array.Empty<Vector2>();
        List<int[]> subMeshes = new List<int[]> { Array.Empty<int>() };
        Matrix4x4[] poses = Array.Empty<Matrix4x4>();
        BoneWeight[] weights = Array.Empty<BoneWeight>();

        public Bounds bounds { get; set; }

        /// <summary>16-bit indices by default, as in Unity: they reach vertices 0 to 65535 only.</summary>
        public IndexFormat indexFormat { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set => verts = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone();
        }

        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])poses.Clone();
            set => poses = (Matrix4x4[])(value ?? Array.Empty<Matrix4x4>()).Clone();
        }

        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])weights.Clone();
            set => weights = (BoneWeight[])(value ?? Array.Empty<BoneWeight>()).Clone();
        }

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();

        public Vector3[] normals => (Vector3[])norms.Clone();

        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> inUVs)
        {
            // Channels other than 0 are ignored here, while Unity stores UVs in channels 0 to 7.
            if (channel == 0) uvs = inUVs.ToArray();
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(Array.Empty<int>());
                if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            set
            {
                subMeshes = new List<int[]> { (int[])(value ?? Array.Empty<int>()).Clone() };
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles(triangles.ToArray(), submesh, calculateBounds);

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException($"Mesh.SetTriangles: submesh {submesh} out of range.");
            if (triangles.Any(i => i < 0 || i >= verts.Length)) throw new ArgumentException("Mesh.SetTriangles: index out of bounds of the vertices.");
            if (indexFormat == IndexFormat.UInt16 && triangles.Any(i => i > ushort.MaxValue)) throw new ArgumentException("Mesh.SetTriangles: index beyond the 16-bit index format.");
            subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
            {
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    var face = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += face;
                    n[s[i + 1]] += face;
                    n[s[i + 2]] += face;
                }
            }
            norms = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>
        /// Empty here, so no tangents are computed, whereas Unity derives them from the mesh's
        /// normals and UVs.
        /// </summary>
        public void RecalculateTangents()
        {
        }

        /// <summary>
        /// Empty here and markNoLongerReadable is ignored; in Unity this sends the data to the GPU
        /// and, when the flag is true, frees the CPU copy so the mesh is no longer readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        internal Mesh Copy() => new Mesh
        {
            name = name, indexFormat = indexFormat, verts = verts, norms = norms, uvs = uvs, subMeshes = subMeshes.ToList(), poses = poses, weights = weights,
            bounds = bounds,
        };
    }
}
