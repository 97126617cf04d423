/*
 * Loads the altar asset bundle and turns the altar prefab inside it into a buildable piece. The
 * bundle comes from an embedded resource first and from disk otherwise, and it is cached for the
 * process. RegisterPiece copies the prefab under a container and sets its layer, colliders,
 * network view, wear, piece data, costs and controller. It then adds the prefab to ZNetScene's
 * prefab tables and to the Hammer's piece table. Both ZNetScene and ObjectDB must already be
 * populated, because the workbench and cost items are looked up in them. AltarPrefab is the shared
 * state: once it is set, later calls only re-register it.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using TheHeadlessWanderer.Configuration;
using TheHeadlessWanderer.Visuals;

namespace TheHeadlessWanderer.Altar;

/// <summary>
/// Builds the summoning altar as a piece that is registered into ZNetScene
/// and added directly to the Hammer's piece table.
/// </summary>
public static class AltarPiecePrefab
{
    /// <summary>
    /// Serves as the template's object name, as the first asset name tried in the bundle, and,
    /// through GetStableHashCode, as the ZNetScene lookup key.
    /// </summary>
    public const string PrefabName = "AltarHeadlessWanderer";

    /// <summary>
    /// Null until the first RegisterPiece call that gets past the bundle and prefab checks; after
    /// that it is reused rather than rebuilt.
    /// </summary>
    public static GameObject AltarPrefab;

    /* ── Bundle Loading ── */

    private static AssetBundle _loadedAltarBundle;

    /// <summary>
    /// Returns the cached bundle when there is one. A load that produced nothing leaves the cache
    /// null, so the next call tries again.
    /// </summary>
    public static AssetBundle LoadAltarBundle()
    {
        if (_loadedAltarBundle != null) return _loadedAltarBundle;

        try
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream stream = asm.GetManifestResourceStream("TheHeadlessWanderer.Resources.headlesswanderer_altar.bundle"))
            {
                if (stream != null)
                {
                    // Read may return fewer bytes than requested, so the loop repeats until the
                    // buffer is full or Read reports no more data.
                    byte[] data = new byte[stream.Length];
                    int offset = 0;
                    while (offset < data.Length)
                    {
                        int read = stream.Read(data, offset, data.Length - offset);
                        if (read <= 0) break;
                        offset += read;
                    }
                    _loadedAltarBundle = AssetBundle.LoadFromMemory(data);
                    if (_loadedAltarBundle != null)
                        Plugin.LogInfo("Loaded headlesswanderer_altar.bundle from embedded resources.");
                }

                // The disk fallback runs when the embedded resource is absent or LoadFromMemory
                // returned null. It checks the plugin folder first and then its Resources
                // subfolder.
                if (_loadedAltarBundle == null)
                {
                    // The "" fallback keeps Path.Combine from receiving null when the directory
                    // cannot be determined.
                    string dir = Path.GetDirectoryName(asm.Location) ?? "";
                    string path = Path.Combine(dir, "headlesswanderer_altar.bundle");
                    if (!File.Exists(path))
                        path = Path.Combine(dir, "Resources", "headlesswanderer_altar.bundle");
                    if (File.Exists(path))
                    {
                        _loadedAltarBundle = AssetBundle.LoadFromFile(path);
                        if (_loadedAltarBundle != null)
                            Plugin.LogInfo("Loaded headlesswanderer_altar.bundle from disk: " + path);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is only logged, and the method then returns whatever is cached, which
            // may be null.
            Plugin.LogError($"Failed to load headlesswanderer_altar.bundle: {ex}");
        }

        return _loadedAltarBundle;
    }

    /* ── Piece Registration ── */

    public static void RegisterPiece(ZNetScene netScene, ObjectDB objDb, GameObject container)
    {
        // With the altar disabled nothing is registered, including a prefab that was built
        // earlier.
        if (!ModConfig.EnableAltar.Value)
            return;

        // A later call only re-adds the piece to ZNetScene and the Hammer, which covers a
        // ZNetScene or ObjectDB that was rebuilt for another world.
        if (AltarPrefab != null)
        {
            EnsureRegisteredInZNetScene(netScene, AltarPrefab);
            EnsureRegisteredInHammer(objDb, AltarPrefab);
            return;
        }

        AssetBundle bundle = LoadAltarBundle();
        if (bundle == null)
        {
            Plugin.LogWarning("Could not load altar bundle; skipping altar piece registration.");
            return;
        }

        // Lookup order is the short name, then the full asset path, then the first GameObject
        // whose name contains "altar" in any letter case.
        GameObject prefab = bundle.LoadAsset<GameObject>(PrefabName)
                            ?? bundle.LoadAsset<GameObject>("Assets/Altar/AltarHeadlessWanderer.prefab");
        if (prefab == null)
        {
            GameObject[] assets = bundle.LoadAllAssets<GameObject>();
            foreach (GameObject a in assets)
            {
                if (a != null && a.name.IndexOf("altar", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    prefab = a;
                    break;
                }
            }
        }
        if (prefab == null)
        {
            Plugin.LogWarning("Could not find 'AltarHeadlessWanderer' prefab in altar bundle.");
            return;
        }

        // The copy sits under the inactive container so it serves as a template and does not
        // appear in the world, while altars built from it start active.
        AltarPrefab = UnityEngine.Object.Instantiate(prefab, container.transform);
        // Instantiate appends "(Clone)", so the name is reset to match the hash used in ZNetScene.
        AltarPrefab.name = PrefabName;
        AltarPrefab.SetActive(true);

        // Ensure piece materials are fixed at runtime
        MaterialHelper.FixPieceMaterials(AltarPrefab);

        // LayerMask 'piece'
        int pieceLayer = LayerMask.NameToLayer("piece");
        // NameToLayer returns -1 for an unknown layer; in that case the prefab keeps the layers it
        // had in the bundle.
        if (pieceLayer >= 0)
        {
            AltarPrefab.layer = pieceLayer;
            // Passing true includes inactive children, so the whole hierarchy ends up on the piece
            // layer.
            foreach (Transform child in AltarPrefab.GetComponentsInChildren<Transform>(true))
                child.gameObject.layer = pieceLayer;
        }

        // Ensure colliders
        EnsureColliders(AltarPrefab);

        // ZNetView
        ZNetView zNetView = AltarPrefab.GetComponent<ZNetView>() ?? AltarPrefab.AddComponent<ZNetView>();
        // A persistent view keeps each built altar's network data with the world, so altars remain
        // after a reload.
        zNetView.m_persistent = true;
        zNetView.m_type = ZDO.ObjectType.Default;

        // WearNTear
        WearNTear wnt = AltarPrefab.GetComponent<WearNTear>() ?? AltarPrefab.AddComponent<WearNTear>();
        // The altar has a fixed 1000 health, and m_noRoofWear stops it from wearing down when it
        // is left uncovered.
        wnt.m_health = 1000f;
        wnt.m_noRoofWear = true;

        // Piece
        Piece piece = AltarPrefab.GetComponent<Piece>() ?? AltarPrefab.AddComponent<Piece>();
        piece.m_name = "$piece_altar_wanderer_name";
        piece.m_description = "$piece_altar_wanderer_desc";
        piece.m_category = Piece.PieceCategory.Misc;
        piece.m_groundPiece = true;
        piece.m_clipGround = true;

        // Building then requires a workbench. If the workbench prefab is not found, the piece has
        // no station requirement.
        GameObject workbenchPiece = netScene.GetPrefab("piece_workbench");
        if (workbenchPiece != null)
            piece.m_craftingStation = workbenchPiece.GetComponent<CraftingStation>();

        // Requirements
        SetupPieceRequirements(objDb, piece);

        // HeadlessWandererAltar controller
        if (AltarPrefab.GetComponent<HeadlessWandererAltar>() == null)
            AltarPrefab.AddComponent<HeadlessWandererAltar>();

        EnsureRegisteredInZNetScene(netScene, AltarPrefab);
        EnsureRegisteredInHammer(objDb, AltarPrefab);
        Plugin.LogInfo("Successfully registered piece 'AltarHeadlessWanderer' into ZNetScene and Hammer.");
    }

    /* ── Colliders ── */

    private static void EnsureColliders(GameObject root)
    {
        // Default colliders are added only when no collider exists anywhere in the hierarchy,
        // including inactive children. The capsule spans y = 0.6 ± 0.65, which is about -0.05 to
        // 1.25. The 0.5 m box sits off to the -x side.
        Collider[] colliders = root.GetComponentsInChildren<Collider>(true);
        if (colliders == null || colliders.Length == 0)
        {
            CapsuleCollider capsuleCol = root.AddComponent<CapsuleCollider>();
            capsuleCol.center = new Vector3(0f, 0.6f, 0f);
            capsuleCol.radius = 0.65f;
            capsuleCol.height = 1.3f;

            BoxCollider boxCol = root.AddComponent<BoxCollider>();
            boxCol.center = new Vector3(-0.55f, 0.4f, -0.05f);
            boxCol.size = new Vector3(0.5f, 0.5f, 0.5f);
        }
    }

    /* ── Cost Setup ── */

    private static void SetupPieceRequirements(ObjectDB objDb, Piece piece)
    {
        // The list order is the order in which the costs appear on the piece.
        var reqs = new System.Collections.Generic.List<Piece.Requirement>();

        // ── Build materials ──
        AddReq(reqs, objDb, "Wood", ModConfig.AltarWoodCost.Value);
        AddReq(reqs, objDb, "RoundLog", ModConfig.AltarCoreWoodCost.Value);

        // ── Ritual ingredients ──
        AddReq(reqs, objDb, "Turnip",          ModConfig.AltarTurnipCost.Value);
        AddReq(reqs, objDb, "BlackMetal",      ModConfig.AltarBlackMetalCost.Value);
        AddReq(reqs, objDb, "Tar",             ModConfig.AltarTarCost.Value);
        AddReq(reqs, objDb, "BoneFragments",   ModConfig.AltarBoneCost.Value);

        // If every material was skipped, the piece gets an empty array and costs nothing.
        piece.m_resources = reqs.ToArray();
    }

    private static void AddReq(System.Collections.Generic.List<Piece.Requirement> list, ObjectDB objDb, string prefabName, int amount)
    {
        // m_recover makes deconstructing the altar refund each listed material.
        if (amount <= 0) return;
        GameObject itemPrefab = objDb.GetItemPrefab(prefabName);
        if (itemPrefab != null)
        {
            ItemDrop drop = itemPrefab.GetComponent<ItemDrop>();
            if (drop != null)
            {
                list.Add(new Piece.Requirement
                {
                    m_resItem = drop,
                    m_amount = amount,
                    m_recover = true
                });
            }
        }
    }

    /* ── ZNetScene Registration ── */

    private static void EnsureRegisteredInZNetScene(ZNetScene netScene, GameObject piecePrefab)
    {
        // The Contains check stops a repeated RegisterPiece call from adding the prefab twice. The
        // hash entry is written only when the prefab is newly added.
        if (!netScene.m_prefabs.Contains(piecePrefab))
        {
            netScene.m_prefabs.Add(piecePrefab);
            int hash = piecePrefab.name.GetStableHashCode();
            netScene.m_namedPrefabs[hash] = piecePrefab;
        }
    }

    /* ── Hammer Registration ── */

    /// <summary>
    /// Idempotently adds the altar to the Hammer's piece table; existing entries are left untouched.
    /// </summary>
    private static void EnsureRegisteredInHammer(ObjectDB objDb, GameObject piecePrefab)
    {
        // The entry goes into the table on the Hammer prefab in this ObjectDB. A null table or
        // piece list makes the method a no-op.
        if (objDb == null || piecePrefab == null) return;

        GameObject hammerPrefab = objDb.GetItemPrefab("Hammer");
        if (hammerPrefab == null) return;

        ItemDrop drop = hammerPrefab.GetComponent<ItemDrop>();
        PieceTable pt = drop?.m_itemData?.m_shared?.m_buildPieces;
        if (pt == null) return;

        if (pt.m_pieces == null || pt.m_pieces.Contains(piecePrefab)) return;
        pt.m_pieces.Add(piecePrefab);
    }
}
