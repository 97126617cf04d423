/*
 * Swaps a humanoid boss's built-in look for a custom OBJ body that bends with the boss's existing
 * skeleton. ApplySkinnedHorseman takes the bone array and root bone from the first
 * SkinnedMeshRenderer under the boss, hides every existing skinned renderer, and adds a new
 * SkinnedMeshRenderer child whose mesh comes from BuildSkinnedMesh. BuildSkinnedMesh gives each
 * vertex up to two bone weights based only on its position and submesh, using FindBoneIndex to
 * turn bone names into array slots. The skinned mesh is built on the first successful call and
 * kept in a static field, so later bosses reuse it with their own bone arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Visuals
{
    public static class CharacterSkinningHelper
    {
        /// <summary>
        /// Shared by every boss; its bind poses come from the bones and transform of whichever call
        /// first built it.
        /// </summary>
        private static Mesh _cachedSkinnedMesh = null;

        /// <summary>
        /// Returns the new skinned child, or null when the boss, its bones, the mesh or the build
        /// is missing. Calling it again on the same boss replaces the earlier skinned visual and
        /// head light instead of adding more.
        /// </summary>
        public static GameObject ApplySkinnedHorseman(GameObject boss)
        {
            if (boss == null) return null;

            Humanoid humanoid = boss.GetComponent<Humanoid>();
            // The custom visual hangs under the humanoid's m_visual transform when it has one, and
            // otherwise under the boss root.
            Transform visTransform = (humanoid != null && humanoid.m_visual != null) ? humanoid.m_visual.transform : boss.transform;

            // Locate the original skinned renderer that contains the standard humanoid bind pose and skeleton
            SkinnedMeshRenderer originalSmr = boss.GetComponentInChildren<SkinnedMeshRenderer>(true);
            // A renderer with no bones cannot drive skinning, so the swap is abandoned before
            // anything on the boss is changed.
            if (originalSmr == null || originalSmr.bones == null || originalSmr.bones.Length == 0)
            {
                Plugin.LogWarning("Base humanoid creature does not contain valid SkinnedMeshRenderer bones for skinning.");
                return null;
            }

            Transform[] bones = originalSmr.bones;
            // Uses the first bone as root when the renderer has none set.
            Transform rootBone = originalSmr.rootBone ?? bones[0];

            // Disable all legacy base renderers before setting up SMR
            foreach (var smr in boss.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Turning the renderers off hides the old body but leaves the bone transforms
                // animating, and the new renderer reuses those same transforms.
                smr.enabled = false;
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                smr.receiveShadows = false;
            }

            // Clean up existing skinned visual
            Transform oldSkinned = visTransform.Find("Horseman_SkinnedVisual");
            if (oldSkinned != null)
            {
                // Unity carries out Destroy after the current Update loop rather than at once.
                UnityEngine.Object.Destroy(oldSkinned.gameObject);
            }

            GameObject skinnedGo = new GameObject("Horseman_SkinnedVisual");
            skinnedGo.transform.SetParent(visTransform, false);
            skinnedGo.transform.localRotation = Quaternion.identity;
            // This scale reaches the bind poses only when the shared mesh is first built; e.g. a
            // configured scale of 1.0 gives 0.72 and 1.5 gives 1.08.
            skinnedGo.transform.localScale = Vector3.one * (0.72f * ModConfig.CustomModelScale.Value);
            // Matches the parent's layer so the new renderer is drawn and culled like the rest of
            // the visual.
            skinnedGo.layer = visTransform.gameObject.layer;

            // Load raw Wavefront OBJ mesh
            Mesh rawMesh = MeshLoader.LoadObjMesh("headless_horseman", false) ?? MeshLoader.LoadObjMesh("headless_horeman", false);
            // The mesh is loaded under either of two names, and the second is tried only when the
            // first returns null.
            if (rawMesh == null)
            {
                Plugin.LogWarning("Failed to load headless_horseman mesh for skinning.");
                return null;
            }

            // Later calls skip BuildSkinnedMesh, so bind poses computed from the first boss's
            // skinnedGo transform are reused for every later boss.
            if (_cachedSkinnedMesh == null)
            {
                _cachedSkinnedMesh = BuildSkinnedMesh(rawMesh, bones, skinnedGo.transform);
            }

            if (_cachedSkinnedMesh == null)
            {
                Plugin.LogWarning("Failed to build skinned mesh.");
                return null;
            }

            // The mesh is shared, but bones and root bone belong to this boss, so each instance
            // animates with its own skeleton.
            SkinnedMeshRenderer customSmr = skinnedGo.AddComponent<SkinnedMeshRenderer>();
            customSmr.sharedMesh = _cachedSkinnedMesh;
            customSmr.bones = bones;
            customSmr.rootBone = rootBone;

            // Assign dual materials (index 0 = body part, index 1 = head part)
            customSmr.materials = new Material[] { HorsemanVisuals.GetHorsemanBodyMaterial(boss), HorsemanVisuals.GetHorsemanHeadMaterial(boss) };

            // With this on, Unity recomputes bounds from the animated bones each frame instead of
            // using the mesh's static bounds.
            customSmr.updateWhenOffscreen = true;
            customSmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            customSmr.receiveShadows = true;

            // Find Head bone to attach pumpkin glow
            int headIdx = FindBoneIndex(bones, "Head");
            // Prefers the Head entry in the bone array, and falls back to a child search for the
            // same name anywhere under the boss.
            Transform headTransform = headIdx >= 0 ? bones[headIdx] : Utils.FindChild(boss.transform, "Head");

            if (headTransform != null)
            {
                // Any glow from an earlier call is removed, so the head carries one light.
                Transform oldGlow = headTransform.Find("HorsemanPumpkinGlow");
                if (oldGlow != null) UnityEngine.Object.Destroy(oldGlow.gameObject);

                GameObject glowGo = new GameObject("HorsemanPumpkinGlow");
                glowGo.transform.SetParent(headTransform, false);
                // The offset is in the head bone's local space, so the light follows the head as
                // it animates.
                glowGo.transform.localPosition = new Vector3(0f, 0.45f, 0.05f);

                Light light = glowGo.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.52f, 0.12f);
                light.range = 10f;
                light.intensity = 1.0f;
                light.shadows = LightShadows.None;
                glowGo.AddComponent<CandleFlicker>();
            }

            // Deactivate old eyes
            Transform eyeL = Utils.FindChild(boss.transform, "eye_l");
            // The old eye objects are hidden, not destroyed, and a missing eye is skipped.
            if (eyeL != null) eyeL.gameObject.SetActive(false);

            Transform eyeR = Utils.FindChild(boss.transform, "eye_r");
            if (eyeR != null) eyeR.gameObject.SetActive(false);

            Plugin.LogInfo($"Successfully applied SkinnedMeshRenderer for The Headless Wanderer ({bones.Length} bones).");
            return skinnedGo;
        }

        /// <summary>
        /// Copies baseMesh and gives the copy bind poses and per-vertex weights for the given bone
        /// array, or returns null for a mesh with no vertices. Weights come from hand-set height
        /// and side bands in mesh units, with submesh 1 always going to the head. baseMesh itself
        /// is left unchanged.
        /// </summary>
        private static Mesh BuildSkinnedMesh(Mesh baseMesh, Transform[] bones, Transform visTransform)
        {
            Vector3[] vertices = baseMesh.vertices;
            if (vertices.Length == 0) return null;

            Matrix4x4[] bindPoses = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                // Each bind pose maps a mesh-space vertex into that bone's local space as both
                // stand at build time: mesh to world through visTransform, then world to bone. A
                // null bone gets the identity.
                bindPoses[i] = bones[i] != null ? bones[i].worldToLocalMatrix * visTransform.localToWorldMatrix : Matrix4x4.identity;
            }

            // Populate bone indices
            int hips = FindBoneIndex(bones, "Hips");
            // Names are tried in order, so Spine0 wins over Spine when both exist.
            int spine0 = FindBoneIndex(bones, "Spine0", "Spine");
            int spine1 = FindBoneIndex(bones, "Spine1");
            int spine2 = FindBoneIndex(bones, "Spine2");
            int head = FindBoneIndex(bones, "Head");

            // Arms
            int rShoulder = FindBoneIndex(bones, "RightShoulder");
            int rUpperArm = FindBoneIndex(bones, "RightArm");
            int rLowerArm = FindBoneIndex(bones, "RightForeArm");
            int rHand = FindBoneIndex(bones, "RightHand");

            int lShoulder = FindBoneIndex(bones, "LeftShoulder");
            int lUpperArm = FindBoneIndex(bones, "LeftArm");
            int lLowerArm = FindBoneIndex(bones, "LeftForeArm");
            int lHand = FindBoneIndex(bones, "LeftHand");

            // Legs
            int lUpperLeg = FindBoneIndex(bones, "LeftUpLeg", "LeftHip");
            int lLowerLeg = FindBoneIndex(bones, "LeftLeg");
            int lFoot = FindBoneIndex(bones, "LeftFoot");

            int rUpperLeg = FindBoneIndex(bones, "RightUpLeg", "RightHip");
            int rLowerLeg = FindBoneIndex(bones, "RightLeg");
            int rFoot = FindBoneIndex(bones, "RightFoot");

            // Default fallbacks if names differ
            if (hips < 0) hips = 0;
            // A name that is not found falls back to a fixed slot in the bones array, with the
            // hips at slot 0 above; slots 13 and 17 are not used.
            if (spine0 < 0) spine0 = 1;
            if (spine1 < 0) spine1 = 2;
            if (spine2 < 0) spine2 = 3;
            if (rShoulder < 0) rShoulder = 4;
            if (rUpperArm < 0) rUpperArm = 5;
            if (rLowerArm < 0) rLowerArm = 6;
            if (rHand < 0) rHand = 7;
            if (head < 0) head = 8;
            if (lShoulder < 0) lShoulder = 9;
            if (lUpperArm < 0) lUpperArm = 10;
            if (lLowerArm < 0) lLowerArm = 11;
            if (lHand < 0) lHand = 12;
            if (lUpperLeg < 0) lUpperLeg = 14;
            if (lLowerLeg < 0) lLowerLeg = 15;
            if (lFoot < 0) lFoot = 16;
            if (rUpperLeg < 0) rUpperLeg = 18;
            if (rLowerLeg < 0) rLowerLeg = 19;
            if (rFoot < 0) rFoot = 20;

            // Track head vertices loaded from submesh 1
            HashSet<int> headVerts = new HashSet<int>();
            // Every vertex used by a triangle of submesh 1 is collected and bound wholly to the
            // head whatever its height; submesh 1 is also the slot that gets the head material.
            if (baseMesh.subMeshCount > 1)
            {
                int[] headTris = baseMesh.GetTriangles(1);
                for (int i = 0; i < headTris.Length; i++)
                {
                    headVerts.Add(headTris[i]);
                }
            }

            // Only boneIndex0/1 and weight0/1 are set below; the other two influences stay at
            // their default of zero.
            BoneWeight[] weights = new BoneWeight[vertices.Length];

            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = vertices[i];

                // Default binding
                int bone0 = hips;
                float w0 = 1f;
                int bone1 = hips;
                // Branches that set one bone leave bone1 at the hips with w1 = 0, which the final
                // step reduces to a single influence. The bands are tested in order and the first
                // match wins: head, right arm (x < -0.15), left arm (x > 0.12), legs (y < 0.95),
                // then torso and neck.
                float w1 = 0f;

                // 1. Head and pumpkin bound to the Head bone
                if (headVerts.Contains(i) || v.y >= 1.70f)
                {
                    if (headVerts.Contains(i) || v.y >= 1.75f)
                    {
                        bone0 = head; w0 = 1.0f;
                    }
                    else // Neck transition blending with Spine2
                    {
                        // Reached only for 1.70 ≤ y < 1.75, so t runs from 0.5 to 1; e.g. y = 1.72
                        // gives t = 0.7, head 0.7 and Spine2 0.3. At 1.70 the head's 0.5 matches
                        // the neck band.
                        float t = (v.y - 1.65f) / 0.1f;
                        bone0 = head; w0 = t;
                        bone1 = spine2; w1 = 1.0f - t;
                    }
                }
                // 2. Right Arm
                else if (v.x < -0.150f && v.y >= 0.70f)
                {
                    if (v.y < 1.05f) // Hand / wrist
                    {
                        // The forearm takes at most half, meeting the forearm block at 1.05.
                        // Example: y = 1.01 gives t ≈ 0.43, so hand 0.79 and forearm 0.21.
                        if (v.y < 0.98f) { bone0 = rHand; w0 = 1.0f; }
                        else { float t = (v.y - 0.98f) / 0.07f; bone0 = rHand; w0 = 1f - t * 0.5f; bone1 = rLowerArm; w1 = t * 0.5f; }
                    }
                    else if (v.y < 1.35f) // Forearm to UpperArm transition 1.05m to 1.35m
                    {
                        // The forearm weight ramps up from half over 1.05–1.12 and the upper arm
                        // weight ramps up to half over 1.28–1.35. Between the two ramps the
                        // vertex is forearm only.
                        if (v.y < 1.12f) { float t = (v.y - 1.05f) / 0.07f; bone0 = rLowerArm; w0 = 0.5f + 0.5f * t; bone1 = rHand; w1 = 1f - w0; }
                        else if (v.y > 1.28f) { float t = (v.y - 1.28f) / 0.07f; bone0 = rUpperArm; w0 = t * 0.5f; bone1 = rLowerArm; w1 = 1f - w0; }
                        else { bone0 = rLowerArm; w0 = 1.0f; }
                    }
                    else if (v.y < 1.42f) // UpperArm to Shoulder pivot 1.35m to 1.42m
                    {
                        // From 1.35 to 1.42 the upper arm rises from 0.5 to 1 against the forearm;
                        // e.g. y = 1.385 gives t = 0.5, upper arm 0.75 and forearm 0.25. The 0.5
                        // start matches the forearm band's end at 1.35.
                        float t = (v.y - 1.35f) / 0.07f;
                        bone0 = rUpperArm; w0 = 0.5f + 0.5f * t;
                        bone1 = rLowerArm; w1 = 1.0f - w0;
                    }
                    else // Shoulder to Chest transition
                    {
                        // At 1.42 and above the weight depends on x: between -0.22 and -0.15 the
                        // upper arm's share grows outward, e.g. x = -0.185 gives t = 0.5, upper
                        // arm 0.5 and Spine2 0.5; further out the vertex is upper arm only.
                        if (v.x > -0.220f)
                        {
                            float t = Mathf.Clamp01((-0.150f - v.x) / 0.070f);
                            bone0 = rUpperArm; w0 = t; bone1 = spine2; w1 = 1.0f - t;
                        }
                        else
                        {
                            bone0 = rUpperArm; w0 = 1.0f; // Bound to bicep/shoulder joint
                        }
                    }
                }
                // 3. Left Arm
                else if (v.x > 0.120f && v.y >= 0.70f)
                {
                    // Uses the right arm's heights, but the side test is x > 0.12 and the chest
                    // blend runs from 0.12 to 0.20, so the two sides are not exact mirrors.
                    if (v.y < 1.05f) // Hand / wrist
                    {
                        if (v.y < 0.98f) { bone0 = lHand; w0 = 1.0f; }
                        else { float t = (v.y - 0.98f) / 0.07f; bone0 = lHand; w0 = 1f - t * 0.5f; bone1 = lLowerArm; w1 = t * 0.5f; }
                    }
                    else if (v.y < 1.35f) // Forearm to UpperArm transition 1.05m to 1.35m
                    {
                        if (v.y < 1.12f) { float t = (v.y - 1.05f) / 0.07f; bone0 = lLowerArm; w0 = 0.5f + 0.5f * t; bone1 = lHand; w1 = 1f - w0; }
                        else if (v.y > 1.28f) { float t = (v.y - 1.28f) / 0.07f; bone0 = lUpperArm; w0 = t * 0.5f; bone1 = lLowerArm; w1 = 1f - w0; }
                        else { bone0 = lLowerArm; w0 = 1.0f; }
                    }
                    else if (v.y < 1.42f) // UpperArm to Shoulder pivot 1.35m to 1.42m
                    {
                        float t = (v.y - 1.35f) / 0.07f;
                        bone0 = lUpperArm; w0 = 0.5f + 0.5f * t;
                        bone1 = lLowerArm; w1 = 1.0f - w0;
                    }
                    else // Shoulder to Chest transition
                    {
                        if (v.x < 0.200f)
                        {
                            // e.g. x = 0.16 gives t = 0.5, upper arm 0.5 and Spine2 0.5.
                            float t = Mathf.Clamp01((v.x - 0.120f) / 0.080f);
                            bone0 = lUpperArm; w0 = t; bone1 = spine2; w1 = 1.0f - t;
                        }
                        else
                        {
                            bone0 = lUpperArm; w0 = 1.0f;
                        }
                    }
                }
                // 4. Left & Right Legs
                else if (v.y < 0.95f)
                {
                    // The side is picked by the sign of x, with x = 0 going to the right leg, the
                    // same negative-x side as the right arm.
                    int uBone = v.x <= 0f ? rUpperLeg : lUpperLeg;
                    int lBone = v.x <= 0f ? rLowerLeg : lLowerLeg;
                    int fBone = v.x <= 0f ? rFoot : lFoot;

                    if (v.y < 0.18f) // Foot
                    {
                        // From 0.14 to 0.18 the shin takes up to half; e.g. y = 0.16 gives t =
                        // 0.5, foot 0.75 and shin 0.25.
                        if (v.y < 0.14f) { bone0 = fBone; w0 = 1.0f; }
                        else { float t = (v.y - 0.14f) / 0.04f; bone0 = fBone; w0 = 1f - t * 0.5f; bone1 = lBone; w1 = t * 0.5f; }
                    }
                    else if (v.y < 0.55f) // Shin
                    {
                        // The shin rises from 0.5 to 1 over 0.18–0.22 to meet the foot band, and
                        // the thigh rises to 0.5 over 0.48–0.55 to meet the knee band.
                        if (v.y < 0.22f) { float t = (v.y - 0.18f) / 0.04f; bone0 = lBone; w0 = 0.5f + 0.5f * t; bone1 = fBone; w1 = 1f - w0; }
                        else if (v.y > 0.48f) { float t = (v.y - 0.48f) / 0.07f; bone0 = uBone; w0 = t * 0.5f; bone1 = lBone; w1 = 1f - w0; }
                        else { bone0 = lBone; w0 = 1.0f; }
                    }
                    else if (v.y < 0.62f) // Knee to Thigh transition
                    {
                        // e.g. y = 0.585 gives t = 0.5, thigh 0.75 and shin 0.25; at 0.62 the
                        // thigh has the whole weight.
                        float t = (v.y - 0.55f) / 0.07f;
                        bone0 = uBone; w0 = 0.5f + 0.5f * t;
                        bone1 = lBone; w1 = 1f - w0;
                    }
                    else // Upper Thigh blending to Hips
                    {
                        if (v.y > 0.88f)
                        {
                            float t = (v.y - 0.88f) / 0.07f;
                            // Across 0.88–0.95 the hips take over the whole weight, meeting the
                            // torso at 0.95. Below 0.88, vertices within 0.04 of the midline keep
                            // 20% hips.
                            bone0 = uBone; w0 = 1f - t; bone1 = hips; w1 = t;
                        }
                        else
                        {
                            if (Mathf.Abs(v.x) < 0.04f)
                            {
                                bone0 = uBone; w0 = 0.8f; bone1 = hips; w1 = 0.2f;
                            }
                            else
                            {
                                bone0 = uBone; w0 = 1.0f;
                            }
                        }
                    }
                }
                // 5. Spinal Column Torso blend
                else if (v.y < 1.15f)
                {
                    // e.g. y = 1.05 gives t = 0.5, hips and Spine0 at 0.5 each. Each torso band
                    // hands one bone to the next over 0.20, so weights are continuous at 1.15,
                    // 1.35 and 1.55.
                    float t = (v.y - 0.95f) / 0.20f;
                    bone0 = hips; w0 = 1f - t; bone1 = spine0; w1 = t;
                }
                else if (v.y < 1.35f)
                {
                    float t = (v.y - 1.15f) / 0.20f;
                    bone0 = spine0; w0 = 1f - t; bone1 = spine1; w1 = t;
                }
                else if (v.y < 1.55f)
                {
                    float t = (v.y - 1.35f) / 0.20f;
                    bone0 = spine1; w0 = 1f - t; bone1 = spine2; w1 = t;
                }
                else // Neck interpolation between Spine2 and Head
                {
                    // Only reached for non-head vertices below 1.70, so t stays under 1 and the
                    // head takes at most half, meeting the neck transition at 1.70.
                    float t = (v.y - 1.55f) / 0.15f;
                    bone0 = spine2; w0 = 1f - t * 0.5f; bone1 = head; w1 = t * 0.5f;
                }

                weights[i].boneIndex0 = bone0;
                weights[i].weight0 = w0;

                // Falls back to one influence when the second weight is negligible, has no bone or
                // names the same bone; e.g. a forearm vertex at y = 1.20 has w1 = 0 and ends as
                // forearm 1.0. Every branch above sets weights summing to 1, and the one-bone case
                // sets 1 here.
                if (w1 > 0.001f && bone1 >= 0 && bone1 != bone0)
                {
                    weights[i].boneIndex1 = bone1;
                    weights[i].weight1 = w1;
                }
                else
                {
                    weights[i].boneIndex0 = bone0;
                    weights[i].weight0 = 1.0f;
                    weights[i].boneIndex1 = 0;
                    weights[i].weight1 = 0f;
                }
            }

            // The loaded mesh is copied so bind poses and weights land on the copy;
            // RecalculateBounds refreshes the copy's bounds from its vertices.
            Mesh skinnedMesh = UnityEngine.Object.Instantiate(baseMesh);
            skinnedMesh.name = "TheHeadlessWanderer_SkinnedMesh";
            skinnedMesh.bindposes = bindPoses;
            skinnedMesh.boneWeights = weights;
            skinnedMesh.RecalculateBounds();
            UnityEngine.Object.DontDestroyOnLoad(skinnedMesh);

            return skinnedMesh;
        }

        /// <summary>
        /// Returns the index of the first bone matching the earliest candidate name, compared
        /// case-insensitively and skipping null entries, or -1 when nothing matches. Each candidate
        /// is tried over the whole array before the next, so candidate order, not bone order,
        /// decides which match wins.
        /// </summary>
        private static int FindBoneIndex(Transform[] bones, params string[] candidateNames)
        {
            for (int n = 0; n < candidateNames.Length; n++)
            {
                for (int i = 0; i < bones.Length; i++)
                {
                    if (bones[i] != null && string.Equals(bones[i].name, candidateNames[n], StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
