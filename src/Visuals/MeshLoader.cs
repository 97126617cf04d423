/*
 * Turns Wavefront OBJ text into a Unity Mesh and caches it by name and mirroring mode. The text
 * comes from an embedded resource, or from a file beside the plugin. Parsing is one pass: v, vt
 * and vn lines fill raw lists, and each face corner goes through a local helper that makes one
 * Unity vertex per distinct position/uv/normal index triple. usemtl, g and o lines start new
 * submeshes; groups or objects whose name contains lod1 are read but add no faces. With invertX,
 * the default, X is negated and triangle winding is reversed, matching Unity's left-handed axes.
 * Any failure is logged and returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TheHeadlessWanderer.Visuals
{
    /// <summary>
    /// Native Mesh Loader that parses embedded .obj mesh files (Wavefront OBJ format) into Unity Meshes at runtime,
    /// mapping multi-material groups to sub-meshes.
    /// </summary>
    public static class MeshLoader
    {
        /// <summary>
        /// Keys ignore case. A cached mesh that Unity has destroyed compares equal to null and is
        /// parsed again.
        /// </summary>
        private static readonly Dictionary<string, Mesh> MeshCache = new Dictionary<string, Mesh>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads an OBJ model by name, parsing vertices, UVs, normals, and material group sub-meshes in memory,
        /// and caches the resulting mesh.
        /// </summary>
        public static Mesh LoadObjMesh(string objName, bool invertX = true)
        {
            // Example: pumpkin_trophy with invertX true uses the key pumpkin_trophy, and with
            // false it uses pumpkin_trophy_noinvert, so both orientations can be cached side by
            // side.
            string cacheKey = invertX ? objName : (objName + "_noinvert");
            if (MeshCache.TryGetValue(cacheKey, out Mesh cachedMesh) && cachedMesh != null)
            {
                return cachedMesh;
            }

            try
            {
                string objText = null;
                Assembly assembly = Assembly.GetExecutingAssembly();
                // A missing embedded resource gives a null stream, which leads to the file
                // fallback below.
                string resourceName = "TheHeadlessWanderer.Resources." + objName + ".obj";

                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            objText = reader.ReadToEnd();
                        }
                    }
                }

                if (string.IsNullOrEmpty(objText))
                {
                    // File fallback: a Resources subfolder next to the plugin assembly.
                    string pluginDir = Path.GetDirectoryName(assembly.Location) ?? "";
                    string localPath = Path.Combine(pluginDir, "Resources", objName + ".obj");
                    if (File.Exists(localPath))
                    {
                        objText = File.ReadAllText(localPath);
                    }
                }

                if (string.IsNullOrEmpty(objText))
                {
                    Plugin.LogWarning("Custom mesh '" + objName + ".obj' could not be found.");
                    return null;
                }

                // Raw parsing buffers
                List<Vector3> rawPos = new List<Vector3>(2048);   // "v"
                List<Vector2> rawUv = new List<Vector2>(4096);    // "vt"
                List<Vector3> rawNorm = new List<Vector3>(4096);  // "vn"

                // Deduped unrolled vertices
                List<Vector3> finalVerts = new List<Vector3>(4096);
                List<Vector2> finalUvs = new List<Vector2>(4096);
                List<Vector3> finalNorms = new List<Vector3>(4096);

                // Sub-meshes triangle lists
                List<List<int>> submeshes = new List<List<int>>();
                // The first submesh exists before any header, so faces that come before the first
                // usemtl, g or o line still have a list to go into.
                List<int> currentSubmesh = new List<int>(8192);
                submeshes.Add(currentSubmesh);

                // Dedup mapping: key is a tuple of (posIdx, uvIdx, normIdx)
                Dictionary<(int, int, int), int> vertexLookup = new Dictionary<(int, int, int), int>(4096);

                // Function-local helper to load unrolled vertex
                int GetOrAddVertex(string token)
                {
                    // Tokens are v, v/vt, v//vn or v/vt/vn. OBJ counts from 1, so every index is
                    // reduced by one, and a missing part becomes -1. Example: 5//2 gives the key
                    // (4, -1, 1).
                    string[] subIdx = token.Split('/');
                    int vIdx = int.Parse(subIdx[0], CultureInfo.InvariantCulture) - 1;
                    int uvIdx = (subIdx.Length > 1 && subIdx[1].Length > 0) ? int.Parse(subIdx[1], CultureInfo.InvariantCulture) - 1 : -1;
                    int nIdx = (subIdx.Length > 2 && subIdx[2].Length > 0) ? int.Parse(subIdx[2], CultureInfo.InvariantCulture) - 1 : -1;

                    var key = (vIdx, uvIdx, nIdx);
                    // The same triple reuses one vertex. The same position with a different uv or
                    // normal becomes a separate vertex, which keeps UV seams and hard edges.
                    if (vertexLookup.TryGetValue(key, out int existingIdx))
                    {
                        return existingIdx;
                    }

                    int newIdx = finalVerts.Count;
                    // Positions are looked up when the face is read, so only "v" lines above the
                    // face count. Out-of-range indices fall back to zero position and zero uv; a
                    // missing normal adds none, so the normals are recalculated below.
                    finalVerts.Add((vIdx >= 0 && vIdx < rawPos.Count) ? rawPos[vIdx] : Vector3.zero);
                    finalUvs.Add((uvIdx >= 0 && uvIdx < rawUv.Count) ? rawUv[uvIdx] : Vector2.zero);
                    if (nIdx >= 0 && nIdx < rawNorm.Count) finalNorms.Add(rawNorm[nIdx]);
                    vertexLookup[key] = newIdx;
                    return newIdx;
                }

                using (StringReader sr = new StringReader(objText))
                {
                    string line;
                    bool skipCurrentSubmesh = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.Trim();
                        // Trimming lets indented lines match the prefix tests. Lines shorter than
                        // two characters and # comments are skipped.
                        if (line.Length < 2 || line[0] == '#') continue;

                        if (line.StartsWith("usemtl ", StringComparison.Ordinal) ||
                            line.StartsWith("g ", StringComparison.Ordinal) ||
                            line.StartsWith("o ", StringComparison.Ordinal))
                        {
                            // val is everything after the first space; for example, g Head_lod1
                            // gives Head_lod1.
                            string val = line.Substring(line.IndexOf(' ') + 1).Trim();
                            // A "g" or "o" header sets the flag; a "usemtl" inside a lod1 group
                            // keeps it, so only a new group or object turns face reading back on.
                            skipCurrentSubmesh = val.IndexOf("lod1", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                 (skipCurrentSubmesh && line.StartsWith("usemtl ", StringComparison.Ordinal));

                            // A new list is opened only when the current one already has
                            // triangles, so back-to-back headers, or a skipped lod1 group, do not
                            // leave empty submeshes in the middle.
                            if (currentSubmesh.Count > 0)
                            {
                                currentSubmesh = new List<int>(4096);
                                submeshes.Add(currentSubmesh);
                            }
                        }
                        else if (line.StartsWith("v ", StringComparison.Ordinal))
                        {
                            // Splits on spaces and tabs and drops empty entries, so runs of
                            // whitespace are tolerated. Lines with fewer than three coordinates
                            // are ignored.
                            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 4)
                            {
                                // Invariant culture means the decimal separator must be a dot on
                                // any system locale. A malformed number throws, and the catch
                                // below then drops the whole mesh.
                                float x = invertX ? -float.Parse(parts[1], CultureInfo.InvariantCulture)
                                                  : float.Parse(parts[1], CultureInfo.InvariantCulture);
                                float y = float.Parse(parts[2], CultureInfo.InvariantCulture);
                                float z = float.Parse(parts[3], CultureInfo.InvariantCulture);
                                rawPos.Add(new Vector3(x, y, z));
                            }
                        }
                        else if (line.StartsWith("vt ", StringComparison.Ordinal))
                        {
                            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 3)
                            {
                                float u = float.Parse(parts[1], CultureInfo.InvariantCulture);
                                float v = float.Parse(parts[2], CultureInfo.InvariantCulture);
                                // Any third vt component is ignored.
                                rawUv.Add(new Vector2(u, v));
                            }
                        }
                        else if (line.StartsWith("vn ", StringComparison.Ordinal))
                        {
                            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 4)
                            {
                                float nx = invertX ? -float.Parse(parts[1], CultureInfo.InvariantCulture)
                                                   : float.Parse(parts[1], CultureInfo.InvariantCulture);
                                float ny = float.Parse(parts[2], CultureInfo.InvariantCulture);
                                float nz = float.Parse(parts[3], CultureInfo.InvariantCulture);
                                // Normals are mirrored the same way as positions and normalized as
                                // they are read.
                                rawNorm.Add(new Vector3(nx, ny, nz).normalized);
                            }
                        }
                        else if (line.StartsWith("f ", StringComparison.Ordinal))
                        {
                            if (skipCurrentSubmesh) continue;

                            string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                            // vCount is the number of corners; faces with fewer than three are
                            // dropped.
                            int vCount = parts.Length - 1;
                            if (vCount < 3) continue;

                            int idx0 = GetOrAddVertex(parts[1]);
                            // Fan triangulation from the first corner: a quad a b c d yields
                            // (a,b,c) and (a,c,d), and an n-gon yields n-2 triangles.
                            for (int i = 1; i < vCount - 1; i++)
                            {
                                int idxA = GetOrAddVertex(parts[i + 1]);
                                int idxB = GetOrAddVertex(parts[i + 2]);

                                // Negating X flips handedness, so swapping A and B keeps the
                                // triangles facing front.
                                if (invertX)
                                {
                                    currentSubmesh.Add(idx0);
                                    currentSubmesh.Add(idxB);
                                    currentSubmesh.Add(idxA);
                                }
                                else
                                {
                                    currentSubmesh.Add(idx0);
                                    currentSubmesh.Add(idxA);
                                    currentSubmesh.Add(idxB);
                                }
                            }
                        }
                    }
                }

                // Drop empty submeshes if any
                submeshes.RemoveAll(sub => sub.Count == 0);

                // Validate
                int totalTriangles = 0;
                foreach (var sub in submeshes)
                {
                    totalTriangles += sub.Count;
                }

                // Empty results return null without being cached, so the next call parses the file
                // again.
                if (finalVerts.Count == 0 || totalTriangles == 0)
                {
                    Plugin.LogWarning("Parsed 0 vertices/triangles from '" + objName + ".obj'.");
                    return null;
                }

                // Assemble Unity Mesh
                Mesh mesh = new Mesh
                {
                    name = objName,
                    // 16-bit indices reach only 65535 vertices; larger meshes need 32-bit ones.
                    indexFormat = finalVerts.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16,
                };

                // finalVerts and finalUvs always have the same length, because GetOrAddVertex adds
                // to both on every new vertex.
                mesh.SetVertices(finalVerts);
                mesh.SetUVs(0, finalUvs);

                // Register sub-meshes
                mesh.subMeshCount = submeshes.Count;
                for (int i = 0; i < submeshes.Count; i++)
                {
                    // Submesh i is drawn with material slot i of the renderer.
                    mesh.SetTriangles(submeshes[i], i, true);
                }

                // Recalculating needs the triangles, so the normals follow them.
                if (finalNorms.Count == finalVerts.Count)
                {
                    // Parsed normals are used only if every vertex got one. If any corner lacked a
                    // valid vn, all normals are recalculated from the triangles instead.
                    mesh.SetNormals(finalNorms);
                }
                else
                {
                    mesh.RecalculateNormals();
                }

                mesh.RecalculateBounds();
                // Tangents are derived from the normals and UVs, so this call must come after both
                // are set. Normal-mapped materials use them.
                mesh.RecalculateTangents();
                // false keeps the CPU-side copy of the mesh data readable.
                mesh.UploadMeshData(false);
                UnityEngine.Object.DontDestroyOnLoad(mesh);
                // Only successful results enter the cache.
                MeshCache[cacheKey] = mesh;

                Plugin.LogInfo(string.Format("Successfully loaded custom mesh '{0}' ({1} verts, {2} tris, {3} submeshes).",
                    objName, finalVerts.Count, totalTriangles / 3, submeshes.Count));

                return mesh;
            }
            catch (Exception ex)
            {
                // Logs the full exception, not just its message, and returns null without caching.
                Plugin.LogWarning(string.Format("Failed to parse OBJ '{0}': {1}", objName, ex));
                return null;
            }
        }
    }
}
