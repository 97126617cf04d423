/*
 * Builds a custom humanoid enemy prefab and its own weapon prefab, then registers both in the
 * network scene's prefab tables and the object database. RegisterPrefab is the entry point. On its
 * first successful run it clones a base monster, has RegisterBossWeapon build the weapon, and lets
 * ConfigureBossComponents set stats, AI, drops and visuals; the visuals may replace the base body
 * with a model loaded through LoadBundlePrefab and SetupCustomBundleVisual. The static prefab
 * fields and bundle caches outlive each call, so later calls only re-add the existing prefabs to
 * the scene lists instead of rebuilding them. Each prefab is keyed under its own name's stable
 * hash plus extra name hashes, so a lookup by any of those names returns the same object.
 */
using UnityEngine;
using ItemData = ItemDrop.ItemData;

namespace TheHeadlessWanderer.Boss
{
    public static class HorsemannBossPrefab
    {
        /// <summary>
        /// Assigned as the cloned creature's name, so its hash is the main key in m_namedPrefabs.
        /// AltPrefabName and LegacyPrefabName are only extra hash keys for that same object.
        /// LegacyPrefabName is also the first asset name tried inside the bundle.
        /// </summary>
        public const string PrefabName = "HeadlessWanderer";
        public const string AltPrefabName = "TheHeadlessWanderer";
        public const string LegacyPrefabName = "HorselessHeadlessHorsemann";
        /// <summary>
        /// Used both as the weapon clone's name and as the lookup key that lets an existing scene
        /// prefab be adopted instead of rebuilt. The legacy name is only registered as an extra
        /// hash key.
        /// </summary>
        public const string BossWeaponName = "AxeHeadlessWanderer_Boss";
        public const string LegacyBossWeaponName = "AxeHorsemann_Boss";

        /// <summary>
        /// Stays null until RegisterPrefab finishes construction. Once it is set, RegisterPrefab
        /// skips construction entirely, so config values read during construction are not re-read
        /// for an existing prefab.
        /// </summary>
        public static GameObject BossPrefab;
        /// <summary>
        /// Set by RegisterBossWeapon, either to a prefab already in the scene or to a new clone.
        /// ConfigureBossComponents reads it as its preferred default weapon.
        /// RegisterBossWeaponToObjectDB does nothing while it is null.
        /// </summary>
        public static GameObject BossWeaponPrefab;

        /// <summary>
        /// Kept so the bundle is found or loaded only once. A failed load leaves it null, so the
        /// next call tries every source again.
        /// </summary>
        private static AssetBundle _loadedBundle;
        /// <summary>
        /// A non-null value makes LoadBundlePrefab return at once. Null is never cached as a
        /// result, so a failed lookup is retried on the next call.
        /// </summary>
        private static GameObject _cachedBundlePrefab;

        /// <summary>
        /// Looks for a bundle in three places and stops at the first that gives one: a bundle
        /// already in memory, an embedded manifest resource, then a file on disk. It then picks a
        /// prefab by name, falling back to the first GameObject whose root has an Animator. Any
        /// exception is logged and swallowed, so callers get null and fall back to other visuals.
        /// </summary>
        public static GameObject LoadBundlePrefab()
        {
            if (_cachedBundlePrefab != null)
            {
                return _cachedBundlePrefab;
            }

            try
            {
                // Unity refuses to load a second copy of a bundle that is already loaded, so
                // bundles already in memory are searched before any load is attempted.
                if (_loadedBundle == null)
                {
                    // Check if the bundle is already loaded in memory
                    var allBundles = AssetBundle.GetAllLoadedAssetBundles();
                    foreach (var b in allBundles)
                    {
                        // The match is a case-insensitive substring test, and the first match
                        // wins. For example, a bundle named "HeadlessHorsemann_v2" would be
                        // picked.
                        if (b != null && b.name.IndexOf("headlesshorsemann", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            _loadedBundle = b;
                            break;
                        }
                    }
                }

                if (_loadedBundle == null)
                {
                    // Try to load from embedded assembly resources first (no disk file required)
                    using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("TheHeadlessWanderer.Resources.headlesshorsemann.bundle"))
                    {
                        // A null stream means no resource with that name is embedded, so control
                        // falls through to the disk search.
                        if (stream != null)
                        {
                            // The buffer is sized to the full stream length. Read may return fewer
                            // bytes than asked, so the loop keeps going until the buffer is full
                            // or Read returns 0 for end of stream.
                            byte[] data = new byte[stream.Length];
                            int totalRead = 0;
                            while (totalRead < data.Length)
                            {
                                int read = stream.Read(data, totalRead, data.Length - totalRead);
                                if (read <= 0)
                                {
                                    break;
                                }

                                totalRead += read;
                            }

                            // LoadFromMemory gives null for unreadable data, which leaves
                            // _loadedBundle null so the disk fallback below still runs.
                            _loadedBundle = AssetBundle.LoadFromMemory(data);
                        }
                    }
                }

                if (_loadedBundle == null)
                {
                    // Fallback: search disk for AssetBundle file next to the DLL or in Resources subfolder.
                    string dllDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "";
                    string bundlePath = System.IO.Path.Combine(dllDir, "headlesshorsemann.bundle");
                    // A file next to the assembly wins. The Resources subfolder is checked only
                    // when that file is missing, and if neither exists the bundle stays null and
                    // the warning branch runs.
                    if (!System.IO.File.Exists(bundlePath))
                    {
                        bundlePath = System.IO.Path.Combine(dllDir, "Resources", "headlesshorsemann.bundle");
                    }

                    if (System.IO.File.Exists(bundlePath))
                    {
                        _loadedBundle = AssetBundle.LoadFromFile(bundlePath);
                    }
                }

                if (_loadedBundle != null)
                {
                    // LoadAsset returns null when no asset has that name, so the `??` chain tries
                    // the short legacy name, then the full asset path, then PrefabName.
                    _cachedBundlePrefab = _loadedBundle.LoadAsset<GameObject>(LegacyPrefabName)
                        ?? _loadedBundle.LoadAsset<GameObject>("Assets/Horseman/HorselessHeadlessHorsemann.prefab")
                        ?? _loadedBundle.LoadAsset<GameObject>(PrefabName);

                    // GetComponent checks only each asset's root object, and the first match in
                    // LoadAllAssets order is used.
                    if (_cachedBundlePrefab == null)
                    {
                        // Fallback search by component if exact name is not found
                        var prefabs = _loadedBundle.LoadAllAssets<GameObject>();
                        foreach (var p in prefabs)
                        {
                            if (p != null && p.GetComponent<Animator>() != null)
                            {
                                _cachedBundlePrefab = p;
                                break;
                            }
                        }
                    }

                    if (_cachedBundlePrefab != null)
                    {
                        Plugin.LogInfo("Successfully loaded '" + _cachedBundlePrefab.name + "' prefab from headlesshorsemann.bundle!");
                    }
                    else
                    {
                        Plugin.LogWarning("Loaded headlesshorsemann.bundle, but could not find HorselessHeadlessHorsemann prefab inside.");
                    }
                }
                else
                {
                    Plugin.LogWarning("Could not load headlesshorsemann.bundle from embedded resources or disk.");
                }
            }
            catch (System.Exception ex)
            {
                // Logged, not rethrown. The method still returns the cached field, which is null
                // when the failure happened before a prefab was found.
                Plugin.LogError($"Failed to load headlesshorsemann.bundle: {ex}");
            }

            return _cachedBundlePrefab;
        }

        /// <summary>
        /// Multiplied by the configured CustomModelScale to give the bundle model's local scale.
        /// For example, a setting of 1.5 gives 0.0187 × 1.5 = 0.02805 on each axis.
        /// </summary>
        public const float CustomModelBaseScale = 0.0187f;

        /// <summary>
        /// Puts a fresh instance of the bundle prefab under the Humanoid's visual root, or under
        /// the boss root when there is no Humanoid or visual. Instances from earlier runs, found by
        /// their fixed names, are removed first so models do not stack. It returns null without
        /// touching the boss when the bundle prefab is unavailable; ConfigureBossComponents treats
        /// that null as the signal to use the skinning helper.
        /// </summary>
        public static GameObject SetupCustomBundleVisual(GameObject boss)
        {
            GameObject customPrefab = LoadBundlePrefab();
            if (customPrefab == null)
            {
                return null;
            }

            Humanoid humanoid = boss.GetComponent<Humanoid>();
            Transform visRoot = humanoid != null && humanoid.m_visual != null ? humanoid.m_visual.transform : boss.transform;

            // Clean up existing visual components
            Transform existingCustom = visRoot.Find("CustomHorsemann_Visual");
            if (existingCustom != null)
            {
                Object.DestroyImmediate(existingCustom.gameObject);
            }

            Transform existingSkinned = visRoot.Find("Horseman_SkinnedVisual");
            if (existingSkinned != null)
            {
                Object.DestroyImmediate(existingSkinned.gameObject);
            }

            // Instantiate custom model
            GameObject customVis = Object.Instantiate(customPrefab, visRoot);
            // This fixed name is what the Find call above matches on the next run.
            customVis.name = "CustomHorsemann_Visual";
            customVis.transform.localPosition = Vector3.zero;
            // The model is turned 180 degrees around Y relative to the visual root.
            customVis.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            // The boss root also carries BossScale, so the rendered size is BossScale × 0.0187 ×
            // CustomModelScale. For example, 1.4 × 0.0187 × 1 ≈ 0.026.
            customVis.transform.localScale = Vector3.one * (CustomModelBaseScale * Configuration.ModConfig.CustomModelScale.Value);
            customVis.SetActive(true);

            ApplyBundleVisualMaterialsAndLight(boss, customVis);

            return customVis;
        }

        /// <summary>
        /// Moves the whole model onto the boss's layer. Skinned renderers get the head or body
        /// material and mesh renderers get the axe material. The animator is set to run without
        /// root motion, a point light is added under the head bone once, and the boss's eye objects
        /// are hidden.
        /// </summary>
        public static void ApplyBundleVisualMaterialsAndLight(GameObject boss, GameObject customVis)
        {
            int bossLayer = boss.layer;

            // 1. Gather and assign all child layers and materials
            Transform[] allTransforms = customVis.GetComponentsInChildren<Transform>(includeInactive: true);
            foreach (Transform t in allTransforms)
            {
                if (t != null)
                {
                    t.gameObject.layer = bossLayer;
                }
            }

            // The three materials are looked up per boss, and all renderers in the instance share
            // them.
            Material bodyMat = Visuals.HorsemanVisuals.GetHorsemanBodyMaterial(boss);
            Material headMat = Visuals.HorsemanVisuals.GetHorsemanHeadMaterial(boss);
            Material axeMat = Visuals.AxeVisuals.GetAxeMaterial(boss);

            foreach (SkinnedMeshRenderer smr in customVis.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true))
            {
                if (smr == null)
                {
                    continue;
                }

                // A renderer whose object name contains "lod1" in any case is turned off and
                // deactivated, so only the remaining meshes draw. For example, "Body_LOD1" is
                // hidden and "Body_LOD0" is kept.
                if (smr.gameObject.name.IndexOf("lod1", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    smr.enabled = false;
                    smr.gameObject.SetActive(false);
                    continue;
                }

                // Renderers are switched on explicitly, because the prefab may ship with them off.
                smr.gameObject.SetActive(true);
                smr.enabled = true;
                // Keeps the skinned mesh updated even when Unity treats it as offscreen, so the
                // animated body is not culled by stale bounds.
                smr.updateWhenOffscreen = true;
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                smr.receiveShadows = true;

                // When sharedMaterials is null the count becomes 2, which still routes into the
                // per-slot branch. A renderer with one slot takes the else branch and gets the
                // body material.
                int count = smr.sharedMaterials != null ? smr.sharedMaterials.Length : 2;
                if (count >= 2)
                {
                    Material[] newMats = new Material[count];
                    for (int m = 0; m < count; m++)
                    {
                        string matName = smr.sharedMaterials != null && m < smr.sharedMaterials.Length && smr.sharedMaterials[m] != null
                            ? smr.sharedMaterials[m].name
                            : string.Empty;

                        // Slot 0 counts as head by default, as does any slot whose name ends in
                        // "_head" or contains "pumpkin". A "_hatman" suffix or "body" anywhere in
                        // the name overrides this, even for slot 0. For example, ["Pumpkin_head",
                        // "Coat_body"] maps to head, body, while ["Body_main", "Cloak"] maps to
                        // body, body.
                        bool isHead = m == 0 ||
                                      matName.EndsWith("_head", System.StringComparison.OrdinalIgnoreCase) ||
                                      matName.IndexOf("pumpkin", System.StringComparison.OrdinalIgnoreCase) >= 0;

                        if (matName.EndsWith("_hatman", System.StringComparison.OrdinalIgnoreCase) ||
                            matName.IndexOf("body", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            isHead = false;
                        }

                        // A slot with no original material has an empty name, so it becomes body
                        // unless it is slot 0.
                        newMats[m] = isHead ? headMat : bodyMat;
                    }

                    // The same array is assigned to both the shared and the instance material
                    // properties.
                    smr.sharedMaterials = newMats;
                    smr.materials = newMats;
                }
                else
                {
                    smr.sharedMaterial = bodyMat;
                    smr.material = bodyMat;
                }
            }

            // Every static mesh renderer in the instance gets the axe material, whatever its name.
            // In custom-model mode these are the only axe meshes drawn, because the weapon
            // prefab's own renderers are disabled.
            foreach (MeshRenderer mr in customVis.GetComponentsInChildren<MeshRenderer>(includeInactive: true))
            {
                if (mr == null)
                {
                    continue;
                }

                mr.gameObject.SetActive(true);
                mr.enabled = true;
                mr.sharedMaterial = axeMat;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                mr.receiveShadows = true;

                // The rotation is assigned, not added, so running the method again leaves these
                // meshes at 180 degrees around Y instead of turning them further.
                if (mr.gameObject.name.IndexOf("Hacha", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    mr.gameObject.name.IndexOf("Halsskera", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    mr.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                }
            }

            // The name "Hacha" is tried first, then the accented spelling. As above, the rotation
            // is absolute.
            Transform axeBone = Utils.FindChild(customVis.transform, "Hacha") ?? Utils.FindChild(customVis.transform, "Hálsskera");
            if (axeBone != null)
            {
                axeBone.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }

            // 2. Animator
            Animator anim = customVis.GetComponentInChildren<Animator>(includeInactive: true);
            if (anim != null)
            {
                anim.enabled = true;
                anim.applyRootMotion = false;
                anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            // 3. Pumpkin glow
            Transform headBone = Utils.FindChild(customVis.transform, "bip_head_end") ?? Utils.FindChild(customVis.transform, "bip_head");
            if (headBone != null && headBone.Find("HorsemanPumpkinGlow") == null)
            {
                // The layer is set here because this object is created after the layer loop above
                // has already run.
                GameObject glowObj = new GameObject("HorsemanPumpkinGlow")
                {
                    layer = bossLayer
                };
                glowObj.transform.SetParent(headBone, false);
                glowObj.transform.localPosition = Vector3.zero;

                // A shadowless point light with a range of 10 units, with a CandleFlicker
                // component on the same object.
                Light pLight = glowObj.AddComponent<Light>();
                pLight.type = LightType.Point;
                pLight.color = new Color(1.0f, 0.52f, 0.12f);
                pLight.range = 10f;
                pLight.intensity = 1.0f;
                pLight.shadows = LightShadows.None;

                glowObj.AddComponent<Visuals.CandleFlicker>();
            }

            // 4. Eyes
            Transform eyeL = Utils.FindChild(boss.transform, "eye_l");
            if (eyeL != null)
            {
                eyeL.gameObject.SetActive(false);
            }

            Transform eyeR = Utils.FindChild(boss.transform, "eye_r");
            if (eyeR != null)
            {
                eyeR.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns without doing anything when the scene or its prefab list is null. Once
        /// BossPrefab exists, the method only re-adds it if the list lacks it and returns early; it
        /// never reconfigures, so changed settings affect only a newly built prefab.
        /// </summary>
        public static void RegisterPrefab(ZNetScene netScene, GameObject container)
        {
            if (netScene == null || netScene.m_prefabs == null)
            {
                return;
            }

            if (BossPrefab != null)
            {
                if (!netScene.m_prefabs.Contains(BossPrefab))
                {
                    netScene.m_prefabs.Add(BossPrefab);
                    // Indexer assignment overwrites any entry already stored under these hashes
                    // instead of throwing as Add would.
                    netScene.m_namedPrefabs[BossPrefab.name.GetStableHashCode()] = BossPrefab;
                    netScene.m_namedPrefabs[AltPrefabName.GetStableHashCode()] = BossPrefab;
                    netScene.m_namedPrefabs[LegacyPrefabName.GetStableHashCode()] = BossPrefab;
                }
                return;
            }

            // The first of Draugr, Draugr_Elite and Skeleton found is cloned. If none is present,
            // BossPrefab stays null so a later call can try again.
            GameObject baseMonster = netScene.GetPrefab("Draugr") ?? netScene.GetPrefab("Draugr_Elite") ?? netScene.GetPrefab("Skeleton");
            if (baseMonster == null)
            {
                Plugin.LogWarning("Base humanoid creature prefab not found in ZNetScene.");
                return;
            }

            // Runs before the creature is configured so BossWeaponPrefab is already set when
            // default items are chosen. If no weapon could be built, ConfigureBossComponents falls
            // back to the item prefab.
            RegisterBossWeapon(netScene, container, baseMonster);

            BossPrefab = Object.Instantiate(baseMonster, container.transform);
            BossPrefab.name = PrefabName;
            BossPrefab.SetActive(true);

            // Reset the visual root scale; overall size comes from the root transform
            Humanoid humanoid = BossPrefab.GetComponent<Humanoid>();
            if (humanoid != null && humanoid.m_visual != null)
            {
                // Visual scale is pinned at one so size comes only from the root. For example, a
                // BossScale of 1.4 makes the creature 1.4 times the base size on each axis.
                humanoid.m_visual.transform.localScale = Vector3.one;
            }

            // Apply configured size multiplier to the root transform
            BossPrefab.transform.localScale = Vector3.one * Configuration.ModConfig.BossScale.Value;

            // Configuration runs after scaling and before registration, so the scene never lists a
            // half-configured prefab.
            ConfigureBossComponents(BossPrefab, BossWeaponPrefab);
            Audio.SoundManager.ApplyWandererSounds(BossPrefab, netScene, container);

            netScene.m_prefabs.Add(BossPrefab);
            netScene.m_namedPrefabs[BossPrefab.name.GetStableHashCode()] = BossPrefab;
            netScene.m_namedPrefabs[AltPrefabName.GetStableHashCode()] = BossPrefab;
            netScene.m_namedPrefabs[LegacyPrefabName.GetStableHashCode()] = BossPrefab;
            Plugin.LogInfo($"Registered boss creature prefab: {PrefabName}");
        }

        /// <summary>
        /// Adds the weapon to the item list only once, then rebuilds the database's lookup
        /// registers so it can be found. It returns early when the database, its list or the weapon
        /// is missing, and the Contains guard makes repeated calls harmless.
        /// </summary>
        public static void RegisterBossWeaponToObjectDB(ObjectDB db)
        {
            if (db == null || db.m_items == null)
            {
                return;
            }

            if (BossWeaponPrefab == null)
            {
                return;
            }

            if (!db.m_items.Contains(BossWeaponPrefab))
            {
                db.m_items.Add(BossWeaponPrefab);
                db.UpdateRegisters();
            }
        }

        /// <summary>
        /// Follows one of three paths. An already-built weapon is re-registered. A scene prefab
        /// already named BossWeaponName is adopted unchanged, without the legacy hash key.
        /// Otherwise the first available source weapon is cloned and rebuilt. Null is returned only
        /// when no source exists, and BossWeaponPrefab then stays null.
        /// </summary>
        private static GameObject RegisterBossWeapon(ZNetScene netScene, GameObject container, GameObject baseMonster)
        {
            // Check if we already created it
            if (BossWeaponPrefab != null)
            {
                if (!netScene.m_prefabs.Contains(BossWeaponPrefab))
                {
                    netScene.m_prefabs.Add(BossWeaponPrefab);
                    netScene.m_namedPrefabs[BossWeaponPrefab.name.GetStableHashCode()] = BossWeaponPrefab;
                    netScene.m_namedPrefabs[LegacyBossWeaponName.GetStableHashCode()] = BossWeaponPrefab;
                }
                // ObjectDB.instance can be null at this point; the registration call then returns
                // without adding anything.
                RegisterBossWeaponToObjectDB(ObjectDB.instance);
                return BossWeaponPrefab;
            }

            // First look if there's an existing weapon under our custom name in the scene
            GameObject existingCustom = netScene.GetPrefab(BossWeaponName);
            if (existingCustom != null)
            {
                BossWeaponPrefab = existingCustom;
                RegisterBossWeaponToObjectDB(ObjectDB.instance);
                return BossWeaponPrefab;
            }

            // Choose source weapon
            GameObject sourceWeapon = netScene.GetPrefab("BattleaxeGold_BloodLightning") ??
                                      Items.HorsemannAxeItem.ItemPrefab ??
                                      ObjectDB.instance?.GetItemPrefab(Items.HorsemannAxeItem.PrefabName) ??
                                      netScene.GetPrefab("draugr_axe") ??
                                      netScene.GetPrefab("draugr_sword") ??
                                      netScene.GetPrefab("BattleaxeCrystal");

            if (sourceWeapon == null)
            {
                return null;
            }

            // Giving the clone BossWeaponName lets the GetPrefab lookup above adopt it on later
            // runs.
            BossWeaponPrefab = Object.Instantiate(sourceWeapon, container.transform);
            BossWeaponPrefab.name = BossWeaponName;
            BossWeaponPrefab.SetActive(true);

            // Remove the source weapon's equip offset child
            Transform equipOffset = BossWeaponPrefab.transform.Find("equipoffset");
            if (equipOffset != null)
            {
                // Object.Destroy takes effect at the end of the frame, so the child still exists
                // during the rest of this method.
                Object.Destroy(equipOffset.gameObject);
            }

            ItemDrop itemDrop = BossWeaponPrefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                // Points the drop prefab at the clone, so dropped copies spawn as this weapon and
                // not as the source.
                itemDrop.m_itemData.m_dropPrefab = BossWeaponPrefab;
                ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                shared.m_name = "$item_axe_horsemann";
                shared.m_description = "$item_axe_horsemann_desc";
                shared.m_movementModifier = -0.15f;
                
                var iconSprite = Visuals.TextureLoader.LoadSprite("icon_horsemann_axe");
                // The source's first icon is read only when the custom sprite fails to load.
                // Either way the icon array ends up with exactly one entry.
                shared.m_icons = new Sprite[] { iconSprite ?? shared.m_icons[0] };
                
                // AI usage: the weapon is used while walking but not while flying or swimming, on
                // enemies, within 0 to 3.2 units, at most every 1.6 seconds, inside a 90 degree
                // cone.
                shared.m_aiWhenWalking = true;
                shared.m_aiWhenFlying = false;
                shared.m_aiWhenSwiming = false;
                shared.m_aiTargetType = ItemData.AiTarget.Enemy;
                shared.m_aiAttackRange = 3.2f;
                shared.m_aiAttackRangeMin = 0f;
                shared.m_aiAttackInterval = 1.6f;
                shared.m_aiAttackMaxAngle = 90.0f;
                shared.m_aiPrioritized = true;
                // The multiplier is read once at build time. For example, 1.5 gives slash 172.5,
                // spirit 60 and fire 45, and any lightning from the source is zeroed.
                float damageMultiplier = Configuration.ModConfig.BossDamageMultiplier.Value;
                shared.m_damages.m_slash = 115f * damageMultiplier;
                shared.m_damages.m_spirit = 40f * damageMultiplier;
                shared.m_damages.m_fire = 30f * damageMultiplier;
                shared.m_damages.m_lightning = 0f;
                // Looks up the status effect by the stable hash of "Burning" first, then by a
                // case-insensitive search for "Burning" or "SE_Burning". With no ObjectDB instance
                // both give null, so the else branch clears the effect.
                StatusEffect burningEffect = ObjectDB.instance?.GetStatusEffect("Burning".GetStableHashCode()) ??
                                             ObjectDB.instance?.m_StatusEffects?.Find(se => se != null && (se.name.Equals("Burning", System.StringComparison.OrdinalIgnoreCase) || se.name.Equals("SE_Burning", System.StringComparison.OrdinalIgnoreCase)));
                if (burningEffect != null)
                {
                    shared.m_attackStatusEffect = burningEffect;
                    // Each hit applies burning with a 25% chance.
                    shared.m_attackStatusEffectChance = 0.25f;
                }
                else
                {
                    shared.m_attackStatusEffect = null;
                    shared.m_attackStatusEffectChance = 0f;
                }
                shared.m_spawnOnHit = null;
                shared.m_spawnOnHitTerrain = null;

                // Disable vanilla chain attack randomization
                if (shared.m_attack != null)
                {
                    // Chains, random variants and looping are all off, so every swing uses the
                    // single "attack" animation.
                    shared.m_attack.m_attackAnimation = "attack";
                    shared.m_attack.m_attackChainLevels = 0;
                    shared.m_attack.m_attackRandomAnimations = 0;
                    shared.m_attack.m_loopingAttack = false;
                    shared.m_attack.m_attackType = Attack.AttackType.Horizontal;
                    // Matches m_aiAttackRange so the AI starts swings only at distances the hit
                    // can reach.
                    shared.m_attack.m_attackRange = 3.2f;
                    shared.m_attack.m_attackHeight = 1.2f;
                    shared.m_attack.m_attackRayWidth = 0.6f;
                    shared.m_attack.m_attackAngle = 90.0f;
                    shared.m_attack.m_speedFactor = 0.2f;
                    shared.m_attack.m_speedFactorRotation = 0.5f;
                    shared.m_attack.m_spawnOnHit = null;
                    shared.m_attack.m_spawnOnHitChance = 0f;
                    shared.m_attack.m_spawnOnTrigger = null;
                    Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_attack.m_hitEffect);
                    Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_attack.m_hitTerrainEffect);
                    Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_attack.m_triggerEffect);
                    Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_attack.m_trailStartEffect);
                    Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_attack.m_burstEffect);
                }
                // The secondary attack is cleared, leaving the primary attack as the weapon's only
                // attack.
                shared.m_secondaryAttack = null;

                Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_hitEffect);
                Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_hitTerrainEffect);
                Items.HorsemannAxeItem.RemoveLightningEffects(shared.m_trailStartEffect);

                // Only direct children are checked. An empty "attach" is created when neither name
                // exists, so the visual below always has a parent.
                Transform attach = BossWeaponPrefab.transform.Find("attach") ?? BossWeaponPrefab.transform.Find("attach_skin");
                if (attach == null)
                {
                    GameObject attachObj = new GameObject("attach");
                    attachObj.transform.SetParent(BossWeaponPrefab.transform, false);
                    attach = attachObj.transform;
                }

                // Hide all source model renderers
                foreach (MeshRenderer mr in BossWeaponPrefab.GetComponentsInChildren<MeshRenderer>(includeInactive: true))
                {
                    mr.enabled = false;
                }
                foreach (SkinnedMeshRenderer smr in BossWeaponPrefab.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true))
                {
                    smr.enabled = false;
                }

                // Aggressively stop and destroy ALL legacy particle systems and visual objects
                foreach (ParticleSystem ps in BossWeaponPrefab.GetComponentsInChildren<ParticleSystem>(includeInactive: true))
                {
                    // Emission is stopped and existing particles are cleared before each component
                    // is removed.
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    Object.Destroy(ps);
                }
                foreach (ParticleSystemRenderer psr in BossWeaponPrefab.GetComponentsInChildren<ParticleSystemRenderer>(includeInactive: true))
                {
                    Object.Destroy(psr);
                }

                // Destroy specific legacy lightning hierarchy child objects by name
                string[] legacyChildrenNames = new string[]
                {
                    "Clouds", "Right", "Right (1)", "Lightning", "Lightning (3)", "Sparcs", "Splats", 
                    "Particle System", "Particle System Force Field"
                };

                // Array.IndexOf compares names exactly and is case-sensitive, so "Lightning (3)"
                // is removed while "Lightning (2)" is kept. The root is skipped so the weapon
                // itself survives.
                foreach (Transform t in BossWeaponPrefab.GetComponentsInChildren<Transform>(includeInactive: true))
                {
                    if (t != null && t.gameObject != BossWeaponPrefab)
                    {
                        if (System.Array.IndexOf(legacyChildrenNames, t.gameObject.name) >= 0)
                        {
                            Object.Destroy(t.gameObject);
                        }
                    }
                }

                // Remove old auto-attach child if present
                Transform existingVis = attach.Find("Halsskera_Visual");
                if (existingVis != null)
                {
                    Object.Destroy(existingVis.gameObject);
                }

                // Instantiate custom textured Headless Axe
                if (!Configuration.ModConfig.UseCustomHorsemanModel.Value)
                {
                    GameObject visObj = Visuals.AxeVisuals.CreateAxeVisualInstance(0.95f, BossWeaponPrefab, true);
                    visObj.name = "Halsskera_Visual";
                    visObj.transform.SetParent(attach, false);
                    visObj.transform.localPosition = Vector3.zero;
                    visObj.transform.localRotation = Quaternion.identity;

                    // Ensure meshes inside are active
                    foreach (MeshRenderer mr in visObj.GetComponentsInChildren<MeshRenderer>(includeInactive: true))
                    {
                        mr.enabled = true;
                    }
                }

                // Remove floating effect since it's welded in the boss's hand
                Floating floatingComp = BossWeaponPrefab.GetComponent<Floating>();
                if (floatingComp != null)
                {
                    Object.Destroy(floatingComp);
                }

                // Sound replacement happens only when an attack clip is loaded and the attack
                // exists. The trigger effect list is replaced by the one ReplaceSFXInEffectList
                // returns.
                if (Audio.SoundManager.AttackClip != null && itemDrop != null && itemDrop.m_itemData.m_shared.m_attack != null)
                {
                    GameObject replacementSFX = Audio.SoundManager.CreateCustomSFX(netScene, container, "sfx_wanderer_axe_swing", "sfx_battleaxe_swing_wosh", Audio.SoundManager.AttackClip, 1f, 4f, 35f);
                    if (replacementSFX != null)
                    {
                        itemDrop.m_itemData.m_shared.m_attack.m_triggerEffect = Audio.SoundManager.ReplaceSFXInEffectList(
                            itemDrop.m_itemData.m_shared.m_attack.m_triggerEffect,
                            replacementSFX
                        );
                    }
                }
            }

            // Registration also runs when the clone has no ItemDrop. That clone has only been
            // renamed and lost its "equipoffset" child, because all other edits sit inside the
            // ItemDrop block.
            netScene.m_prefabs.Add(BossWeaponPrefab);
            netScene.m_namedPrefabs[BossWeaponPrefab.name.GetStableHashCode()] = BossWeaponPrefab;
            netScene.m_namedPrefabs[LegacyBossWeaponName.GetStableHashCode()] = BossWeaponPrefab;
            RegisterBossWeaponToObjectDB(ObjectDB.instance);
            Plugin.LogInfo($"Registered boss combat weapon: {BossWeaponName}");
            return BossWeaponPrefab;
        }

        /// <summary>
        /// Sets the cloned creature's stats, resistances, equipment, visuals, AI and drop table.
        /// The axe falls back from the argument to BossWeaponPrefab, then to the item prefab, then
        /// to an ObjectDB lookup.
        /// </summary>
        private static void ConfigureBossComponents(GameObject boss, GameObject bossAxePrefab = null)
        {
            GameObject axePrefab = bossAxePrefab ?? BossWeaponPrefab ?? Items.HorsemannAxeItem.ItemPrefab ?? 
                                   ObjectDB.instance?.GetItemPrefab(Items.HorsemannAxeItem.PrefabName);

            // Configure Humanoid character stats
            Humanoid humanoid = boss.GetComponent<Humanoid>();
            if (humanoid != null)
            {
                if (humanoid.m_visual != null)
                {
                    // The visual root is pinned at one so only the root transform sets size.
                    humanoid.m_visual.transform.localScale = Vector3.one;
                }

                humanoid.m_name = "$enemy_horsemann";
                // The creature is not flagged as a boss and has an empty boss event. Health and
                // stagger come from config at build time.
                humanoid.m_boss = false;
                humanoid.m_bossEvent = "";
                humanoid.m_health = Configuration.ModConfig.BossHealth.Value;
                humanoid.m_staggerDamage = Configuration.ModConfig.BossStaggerDamage.Value;
                humanoid.m_faction = Character.Faction.Undead;
                humanoid.m_tolerateWater = true;
                
                // Speeds scale the base monster's values. For example, a walk speed of 2 becomes
                // 2.3 and a run speed of 7 becomes 8.75.
                humanoid.m_speed *= 1.15f;
                humanoid.m_runSpeed *= 1.25f;

                // The creature is resistant to blunt, slash, pierce and spirit, weak to fire, and
                // immune to frost and poison. Any other damage types keep the base monster's
                // values.
                HitData.DamageModifiers damageMods = humanoid.m_damageModifiers;
                damageMods.m_blunt = HitData.DamageModifier.Resistant;
                damageMods.m_slash = HitData.DamageModifier.Resistant;
                damageMods.m_pierce = HitData.DamageModifier.Resistant;
                damageMods.m_fire = HitData.DamageModifier.Weak;
                damageMods.m_spirit = HitData.DamageModifier.Resistant;
                damageMods.m_frost = HitData.DamageModifier.Immune;
                damageMods.m_poison = HitData.DamageModifier.Immune;
                humanoid.m_damageModifiers = damageMods;

                // Set default items (only the Headless Axe, no helmet so the pumpkin glow head stays visible)
                if (axePrefab != null)
                {
                    // Attack chaining and the secondary attack are cleared on whichever axe prefab
                    // was chosen, including the fallback item prefab.
                    ItemData.SharedData axeSharedData = null;
                    ItemDrop axeItemDrop = axePrefab.GetComponent<ItemDrop>();
                    if (axeItemDrop != null && axeItemDrop.m_itemData != null && axeItemDrop.m_itemData.m_shared != null)
                    {
                        axeSharedData = axeItemDrop.m_itemData.m_shared;
                    }
                    
                    if (axeSharedData != null)
                    {
                        if (axeSharedData.m_attack != null)
                        {
                            axeSharedData.m_attack.m_attackChainLevels = 0;
                            axeSharedData.m_attack.m_attackRandomAnimations = 0;
                            axeSharedData.m_attack.m_loopingAttack = false;
                        }
                        axeSharedData.m_secondaryAttack = null;
                    }

                    // Runs only when an axe was found. The axe becomes the only default and random
                    // weapon, the other pools are emptied and the unarmed weapon is cleared. With
                    // no axe, the base monster's equipment stays.
                    humanoid.m_defaultItems = new[] { axePrefab };
                    humanoid.m_randomWeapon = new[] { axePrefab };
                    humanoid.m_randomShield = System.Array.Empty<GameObject>();
                    humanoid.m_randomArmor = System.Array.Empty<GameObject>();
                    humanoid.m_randomSets = System.Array.Empty<Humanoid.ItemSet>();
                    humanoid.m_randomItems = System.Array.Empty<Humanoid.RandomItem>();
                    humanoid.m_unarmedWeapon = null;
                }

                VisEquipment visEquipment = boss.GetComponent<VisEquipment>();

                if (Configuration.ModConfig.UseCustomHorsemanModel.Value)
                {
                    // REMOVE VANILLA MODEL & COMPONENTS TO PREVENT RIGGING CONFLICTS
                    LODGroup lodGroup = boss.GetComponentInChildren<LODGroup>(includeInactive: true);
                    if (lodGroup != null)
                    {
                        Object.Destroy(lodGroup);
                    }

                    HeadlessWandererVisual hwVis = boss.GetComponent<HeadlessWandererVisual>();
                    if (hwVis != null)
                    {
                        Object.Destroy(hwVis);
                    }

                    if (visEquipment != null && visEquipment.m_bodyModel != null)
                    {
                        visEquipment.m_bodyModel.enabled = false;
                    }
                    // This loop runs before SetupCustomBundleVisual adds the bundle model, so it
                    // disables only the base body's skinned renderers and never the new model's.
                    foreach (SkinnedMeshRenderer smr in boss.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true))
                    {
                        smr.enabled = false;
                        smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        smr.receiveShadows = false;
                    }
                    // Every animator keeps updating when offscreen so the hidden base rig keeps
                    // moving.
                    foreach (Animator animator in boss.GetComponentsInChildren<Animator>(includeInactive: true))
                    {
                        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                    }

                    GameObject customVis = SetupCustomBundleVisual(boss);
                    // A null result means the bundle prefab was unavailable, so the skinning
                    // helper is used instead.
                    if (customVis == null)
                    {
                        Visuals.CharacterSkinningHelper.ApplySkinnedHorseman(boss);
                    }

                    // The binder is added only when it is missing, so it is never added twice.
                    if (boss.GetComponent<WandererVisualBinder>() == null)
                    {
                        boss.AddComponent<WandererVisualBinder>();
                    }
                }
                else
                {
                    // Fallback: keep vanilla model with a dark tint
                    if (boss.GetComponent<HeadlessWandererVisual>() == null)
                    {
                        boss.AddComponent<HeadlessWandererVisual>();
                    }

                    // Reading smr.materials gives per-renderer material instances, so the dark
                    // tint does not change shared material assets. Materials without a _Color
                    // property are left untouched.
                    foreach (SkinnedMeshRenderer smr in boss.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true))
                    {
                        smr.enabled = true;
                        foreach (Material mat in smr.materials)
                        {
                            if (mat == null)
                            {
                                continue;
                            }

                            if (mat.HasProperty("_Color"))
                            {
                                mat.SetColor("_Color", new Color(0.12f, 0.12f, 0.15f));
                            }
                        }
                    }
                }
            }

            // Configure boss AI
            MonsterAI monsterAI = boss.GetComponent<MonsterAI>();
            // The creature starts alerted and hunts players. View and hearing ranges are 75,
            // circling the target is turned off by zero interval and duration, and player-built
            // objects are valid targets.
            if (monsterAI != null)
            {
                monsterAI.m_alerted = true;
                monsterAI.m_huntPlayer = true;
                monsterAI.m_viewRange = 75.0f;
                monsterAI.m_hearRange = 75.0f;
                monsterAI.m_circleTargetInterval = 0f;
                monsterAI.m_circleTargetDuration = 0f;
                monsterAI.m_attackPlayerObjects = true;
                monsterAI.m_minAttackInterval = 1.5f;
                monsterAI.m_interceptTime = 0.5f;
            }

            // Configure drops
            CharacterDrop drops = boss.GetComponent<CharacterDrop>();
            if (drops == null)
            {
                drops = boss.AddComponent<CharacterDrop>();
            }
            // Replacing the list drops the base monster's loot entirely. Each entry below is added
            // only when its prefab resolves.
            drops.m_drops = new System.Collections.Generic.List<CharacterDrop.Drop>();

            // If neither the item prefab nor an ObjectDB entry exists, the creature's own combat
            // axe becomes the dropped item.
            GameObject droppedAxePrefab = Items.HorsemannAxeItem.ItemPrefab ??
                                          ObjectDB.instance?.GetItemPrefab(Items.HorsemannAxeItem.PrefabName) ??
                                          axePrefab;
            if (droppedAxePrefab != null)
            {
                drops.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = droppedAxePrefab,
                    m_amountMin = 1,
                    m_amountMax = 1,
                    m_chance = Configuration.ModConfig.DropRateAxe.Value
                });
            }

            // The chance is 1, so candy always drops when its prefab exists, in an amount between
            // the configured minimum and maximum.
            GameObject candyPrefab = ObjectDB.instance?.GetItemPrefab(Items.SpookyCandyItem.PrefabName);
            if (candyPrefab != null)
            {
                drops.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = candyPrefab,
                    m_amountMin = Configuration.ModConfig.DropRateCandyMin.Value,
                    m_amountMax = Configuration.ModConfig.DropRateCandyMax.Value,
                    m_chance = 1f
                });
            }

            // The helmet and soul drops each give one item, at chances taken from config when the
            // creature is built.
            GameObject helmetPrefab = ObjectDB.instance?.GetItemPrefab(Items.PumpkinHelmetItem.PrefabName);
            if (helmetPrefab != null)
            {
                drops.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = helmetPrefab,
                    m_amountMin = 1,
                    m_amountMax = 1,
                    m_chance = Configuration.ModConfig.DropRatePumpkinHelmet.Value
                });
            }

            GameObject trophyPrefab = ObjectDB.instance?.GetItemPrefab(Items.SpectralSoulItem.PrefabName);
            if (trophyPrefab != null)
            {
                drops.m_drops.Add(new CharacterDrop.Drop
                {
                    m_prefab = trophyPrefab,
                    m_amountMin = 1,
                    m_amountMax = 1,
                    m_chance = Configuration.ModConfig.DropRateSpectralSoul.Value
                });
            }
        }
    }
}
