/*
 * Gives an item prefab one working box collider, a dynamic rigidbody and, on request, a Floating
 * component. It also moves the prefab and every child onto the item layer. Each item builder calls
 * it once after cloning, passing its own box, mass and float choice.
 */
using UnityEngine;

namespace TheHeadlessWanderer.Items
{
    public static class ItemPhysicsHelper
    {
        /// <summary>
        /// Resolved once, when the class is first used. NameToLayer gives -1 if no layer has that
        /// name, and SetupItemPhysics then uses layer 12.
        /// </summary>
        public static readonly int ItemLayer = LayerMask.NameToLayer("item");

        public static void SetupItemPhysics(
            GameObject itemPrefab,
            Vector3 colliderCenter,
            Vector3 colliderSize,
            float mass = 1f,
            bool canFloat = true,
            Transform colliderTarget = null)
        {
            if (itemPrefab == null) return;

            int finalItemLayer = ItemLayer != -1 ? ItemLayer : 12;
            itemPrefab.layer = finalItemLayer;
            foreach (var child in itemPrefab.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = finalItemLayer;
            }

            // An existing rigidbody is reused, but every setting below is overwritten, so none of
            // the base prefab's values carry over.
            Rigidbody rb = itemPrefab.GetComponent<Rigidbody>();
            if (rb == null)
            {
                rb = itemPrefab.AddComponent<Rigidbody>();
            }
            rb.mass = mass;
            rb.drag = 0.35f;
            rb.angularDrag = 1.2f;
            rb.useGravity = true;
            rb.isKinematic = false;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            GameObject colliderObj = colliderTarget != null ? colliderTarget.gameObject : itemPrefab;

            // When the box goes on a separate child, any box on the root is removed so only one
            // remains. Destroy is used while playing; DestroyImmediate is used in the editor,
            // where deferred destruction is not allowed.
            if (colliderTarget != null && colliderTarget != itemPrefab.transform)
            {
                var prefabBc = itemPrefab.GetComponent<BoxCollider>();
                if (prefabBc != null)
                {
                    if (Application.isPlaying)
                        UnityEngine.Object.Destroy(prefabBc);
                    else
                        UnityEngine.Object.DestroyImmediate(prefabBc);
                }
            }

            BoxCollider mainBc = colliderObj.GetComponent<BoxCollider>();
            if (mainBc == null)
            {
                mainBc = colliderObj.AddComponent<BoxCollider>();
            }
            mainBc.center = colliderCenter;
            mainBc.size = colliderSize;
            mainBc.isTrigger = false;
            mainBc.enabled = true;

            var floating = itemPrefab.GetComponent<Floating>();
            // An existing Floating keeps its own offset; only a component added here gets 0.05.
            if (canFloat)
            {
                if (floating == null)
                {
                    floating = itemPrefab.AddComponent<Floating>();
                    floating.m_waterLevelOffset = 0.05f;
                }
            }
            else
            {
                if (floating != null)
                {
                    if (Application.isPlaying)
                        UnityEngine.Object.Destroy(floating);
                    else
                        UnityEngine.Object.DestroyImmediate(floating);
                }
            }

            // Runs last, so every other collider, inactive ones included, is disabled and only the
            // configured box collides.
            foreach (var col in itemPrefab.GetComponentsInChildren<Collider>(true))
            {
                if (col != null && col != mainBc)
                {
                    col.enabled = false;
                }
            }
        }
    }
}
