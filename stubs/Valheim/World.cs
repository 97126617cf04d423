// Stands in for the game's world and start-up (Valheim): the host's API that builds the vanilla prefabs the mod looks up by name and starts the game's singletons in the game's order; written for this project, not the game's code.
using System.Collections.Generic;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public static class World
{
    private static GameObject PrefabRoot;

    private static readonly string[] ShaderProperties =
    {
        "_Color", "_MainTex", "_BumpMap", "_BumpScale", "_EmissionMap", "_EmissiveTex", "_EmissionColor", "_Glossiness",
        "_Metallic", "_Mode", "_Cutoff", "_Hue", "_Saturation", "_Value", "_NoiseGlowEnabled"
    };

    private static readonly List<GameObject> Items = new List<GameObject>();
    private static readonly List<GameObject> NetPrefabs = new List<GameObject>();
    private static readonly List<StatusEffect> StatusEffects = new List<StatusEffect>();
    private static Mesh s_box;
    private static Texture2D s_iconTexture;
    private static long s_lastRemoteOwner = 1000;

    private static void CreatePrefabs()
    {
        if (PrefabRoot != null) return;
        Items.Clear();
        NetPrefabs.Clear();
        StatusEffects.Clear();
        PrefabRoot = new GameObject("_VanillaPrefabs");
        PrefabRoot.SetActive(false);
        Object.DontDestroyOnLoad(PrefabRoot);

        // Unity's Shader has no public constructor and comes from Shader.Find or assets; here one
        // is built from a name and a fixed property list.
        Shader creatureShader = new Shader("Custom/Creature", ShaderProperties);
        Shader pieceShader = new Shader("Custom/Piece", ShaderProperties);
        Material creatureMaterial = NewMaterial(creatureShader, "draugr_mat", new Color(0.45f, 0.5f, 0.4f));
        Material itemMaterial = NewMaterial(creatureShader, "item_mat", Color.white);
        Material pieceMaterial = NewMaterial(pieceShader, "workbench_mat", new Color(0.6f, 0.45f, 0.3f));
        s_box = BoxMesh("box");
        s_iconTexture = new Texture2D(32, 32) { name = "vanilla_icons" };

        GameObject sfxHit = Sfx("sfx_draugr_hit");
        GameObject sfxDeath = Sfx("sfx_draugr_death");
        GameObject sfxAlerted = Sfx("sfx_draugr_alerted");
        GameObject sfxSwing = Sfx("sfx_battleaxe_swing_wosh");
        GameObject vfxLightning = NewPrefab("vfx_lightning_hit", true);
        vfxLightning.AddComponent<ParticleSystem>();
        vfxLightning.AddComponent<ParticleSystemRenderer>();
        vfxLightning.AddComponent<TimedDestruction>().m_timeout = 2f;

        StatusEffect burning = ScriptableObject.CreateInstance<StatusEffect>();
        burning.name = "Burning";
        burning.m_name = "$se_burning_name";
        burning.m_ttl = 5f;
        StatusEffects.Add(burning);

        ItemDrop.ItemData.SharedData shared = Item("BattleaxeCrystal", "$item_battleaxe_crystal", ItemType.TwoHandedWeapon, 1, 3.5f, itemMaterial, out GameObject axe);
        Transform lightning = Child(axe.transform.Find("attach"), "Lightning");
        lightning.gameObject.AddComponent<ParticleSystem>();
        lightning.gameObject.AddComponent<ParticleSystemRenderer>();
        shared.m_damages = new HitData.DamageTypes { m_slash = 70f, m_lightning = 30f, m_chop = 40f };
        shared.m_damagesPerLevel = new HitData.DamageTypes { m_slash = 6f, m_lightning = 5f };
        shared.m_attack = new Attack
        {
            m_attackType = Attack.AttackType.Horizontal,
            m_attackAnimation = "battleaxe_attack",
            m_attackChainLevels = 3,
            m_attackRange = 2.5f,
            m_hitEffect = Effects(vfxLightning),
            m_triggerEffect = Effects(sfxSwing),
            m_trailStartEffect = Effects(vfxLightning)
        };
        shared.m_secondaryAttack = new Attack
        {
            m_attackType = Attack.AttackType.Horizontal,
            m_attackAnimation = "battleaxe_secondary",
            m_attackRange = 2.5f,
            m_hitEffect = Effects(vfxLightning),
            m_triggerEffect = Effects(sfxSwing)
        };
        shared.m_hitEffect = Effects(vfxLightning);

        shared = Item("HelmetIron", "$item_helmet_iron", ItemType.Helmet, 1, 3f, null, out GameObject helmet);
        shared.m_armor = 14f;
        shared.m_armorPerLevel = 2f;
        shared.m_maxQuality = 4;
        SkinnedMeshRenderer helmetSkin = Child(helmet.transform, "attach_skin").gameObject.AddComponent<SkinnedMeshRenderer>();
        helmetSkin.sharedMesh = s_box;
        helmetSkin.sharedMaterial = itemMaterial;

        shared = Item("Honey", "$item_honey", ItemType.Consumable, 50, 0.2f, itemMaterial, out _);
        shared.m_food = 8f;
        shared.m_foodStamina = 35f;
        shared.m_foodBurnTime = 900f;
        shared.m_foodRegen = 1f;

        Item("TrophyDraugrElite", "$item_trophy_draugrelite", ItemType.Trophy, 20, 1f, itemMaterial, out _);
        Item("TrophyGoblin", "$item_trophy_goblin", ItemType.Trophy, 20, 1f, itemMaterial, out _);
        ItemDrop wood = MaterialItem("Wood", "$item_wood", 50, 2f);
        MaterialItem("RoundLog", "$item_roundlog", 50, 2f);
        MaterialItem("Turnip", "$item_turnip", 50, 0.3f);
        MaterialItem("BlackMetal", "$item_blackmetal", 30, 1f);
        MaterialItem("Tar", "$item_tar", 50, 1f);
        ItemDrop boneFragments = MaterialItem("BoneFragments", "$item_bonefragments", 50, 0.5f);

        GameObject workbench = NewPrefab("piece_workbench", true);
        workbench.layer = LayerMask.NameToLayer("piece");
        workbench.AddComponent<ZNetView>().m_persistent = true;
        Piece piece = workbench.AddComponent<Piece>();
        piece.m_name = "$piece_workbench";
        piece.m_category = Piece.PieceCategory.Crafting;
        piece.m_resources = new[] { new Piece.Requirement { m_resItem = wood, m_amount = 10 } };
        workbench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        workbench.AddComponent<WearNTear>().m_health = 1000f;
        workbench.AddComponent<BoxCollider>();
        Model(workbench.transform, "model", pieceMaterial);

        PieceTable hammerPieces = NewPrefab("_HammerPieceTable", false).AddComponent<PieceTable>();
        hammerPieces.m_pieces.Add(workbench);
        shared = Item("Hammer", "$item_hammer", ItemType.Tool, 1, 2f, itemMaterial, out _);
        shared.m_buildPieces = hammerPieces;

        GameObject draugr = Creature("Draugr", creatureMaterial);
        Humanoid draugrHumanoid = draugr.AddComponent<Humanoid>();
        draugrHumanoid.m_name = "$enemy_draugr";
        draugrHumanoid.m_faction = Character.Faction.Undead;
        draugrHumanoid.m_health = 100f;
        draugrHumanoid.m_staggerDamage = 50f;
        draugrHumanoid.m_speed = 2f;
        draugrHumanoid.m_runSpeed = 6f;
        draugrHumanoid.m_visual = draugr.transform.Find("Visual").gameObject;
        draugrHumanoid.m_hitEffects = Effects(sfxHit);
        draugrHumanoid.m_deathEffects = Effects(sfxDeath);
        MonsterAI ai = draugr.AddComponent<MonsterAI>();
        ai.m_alertedEffects = Effects(sfxAlerted);
        ai.m_idleSound = Effects(sfxAlerted);
        CharacterDrop characterDrop = draugr.AddComponent<CharacterDrop>();
        characterDrop.m_drops.Add(new CharacterDrop.Drop { m_prefab = boneFragments.gameObject, m_amountMin = 1, m_amountMax = 2, m_chance = 1f });

        GameObject player = Creature("Player", creatureMaterial);
        Player playerCharacter = player.AddComponent<Player>();
        playerCharacter.m_name = "Human";
        playerCharacter.m_faction = Character.Faction.Players;
        playerCharacter.m_health = 25f;
        playerCharacter.m_speed = 4f;
        playerCharacter.m_runSpeed = 7f;
        playerCharacter.m_visual = player.transform.Find("Visual").gameObject;
        playerCharacter.m_hairItem = "Hair1";
        playerCharacter.m_beardItem = "Beard1";
    }

    public static void Start()
    {
        CreatePrefabs();
        _ = Localization.instance;
        Singleton<ObjectDB>("_ObjectDB", db =>
        {
            db.m_items = new List<GameObject>(Items);
            db.m_StatusEffects = new List<StatusEffect>(StatusEffects);
        });
        Singleton<ZNetScene>("_ZNetScene", scene => scene.m_prefabs = new List<GameObject>(NetPrefabs));
        Singleton<RandEventSystem>("_RandEventSystem", events => events.m_events.Add(new RandomEvent
        {
            m_name = "army_bonemass",
            m_duration = 120f,
            m_startMessage = "$event_bonemass_start",
            m_endMessage = "$event_bonemass_end",
            m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.Swamp,
            m_spawn = new List<SpawnSystem.SpawnData> { DraugrSpawn() }
        }));
        Singleton<EnvMan>("_EnvMan");
        Singleton<MessageHud>("_MessageHud");
        Singleton<Chat>("_Chat");
        Singleton<SpawnSystem>("_SpawnSystem", spawnSystem =>
        {
            SpawnSystemList list = spawnSystem.gameObject.AddComponent<SpawnSystemList>();
            list.m_spawners.Add(DraugrSpawn());
            spawnSystem.m_spawnLists.Add(list);
        });
        SpawnPlayer(Vector3.zero, true);
    }

    public static Player SpawnPlayer(Vector3 position, bool local)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab("Player") : null;
        if (prefab == null) return null;
        Player player = Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<Player>();
        if (local)
        {
            player.m_nview.GetZDO().SetOwner(ZDO.LocalSessionID);
            Player.m_localPlayer = player;
            player.OnSpawned();
        }
        else
        {
            // Remote players get owner IDs counting up from 1001, and Reset puts the counter back;
            // in the game each peer has its own session ID.
            player.m_nview.GetZDO().SetOwner(++s_lastRemoteOwner);
        }
        return player;
    }

    public static GameObject Spawn(string prefabName, Vector3 position)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        return prefab != null ? Object.Instantiate(prefab, position, Quaternion.identity) : null;
    }

    public static void Reset()
    {
        ObjectDB.instance = null;
        ZNetScene.instance = null;
        RandEventSystem.instance = null;
        EnvMan.instance = null;
        MessageHud.instance = null;
        Chat.instance = null;
        Player.m_localPlayer = null;
        SpawnSystem.m_instances.Clear();
        Console.m_visible = false;
        TextInput.m_visible = false;
        Localization.ResetInstance();
        ZDO.LocalSessionID = 1;
        s_lastRemoteOwner = 1000;
        Engine.Reset();
    }

    private static void Singleton<T>(string name, System.Action<T> setup = null) where T : Component
    {
        var holder = new GameObject(name);
        holder.SetActive(false);
        T component = holder.AddComponent<T>();
        setup?.Invoke(component);
        holder.SetActive(true);
    }

    private static SpawnSystem.SpawnData DraugrSpawn() => new SpawnSystem.SpawnData
    {
        m_name = "Draugr",
        m_prefab = NetPrefabs.Find(p => p.name == "Draugr"),
        m_biome = Heightmap.Biome.Swamp,
        m_maxSpawned = 3,
        m_spawnInterval = 200f,
        m_spawnChance = 50f,
        m_spawnRadiusMin = 30f,
        m_spawnRadiusMax = 60f
    };

    private static GameObject NewPrefab(string name, bool networked)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(PrefabRoot.transform, false);
        if (networked) NetPrefabs.Add(prefab);
        return prefab;
    }

    private static Transform Child(Transform parent, string name, float x = 0f, float y = 0f, float z = 0f)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent, false);
        child.localPosition = new Vector3(x, y, z);
        return child;
    }

    private static void Model(Transform parent, string name, Material material)
    {
        GameObject model = Child(parent, name).gameObject;
        model.AddComponent<MeshFilter>().sharedMesh = s_box;
        model.AddComponent<MeshRenderer>().sharedMaterial = material;
    }

    private static Material NewMaterial(Shader shader, string name, Color color)
    {
        var material = new Material(shader) { name = name };
        material.SetColor("_Color", color);
        return material;
    }

    private static EffectList Effects(params GameObject[] prefabs)
    {
        var effects = new EffectList { m_effectPrefabs = new EffectList.EffectData[prefabs.Length] };
        for (int i = 0; i < prefabs.Length; i++) effects.m_effectPrefabs[i] = new EffectList.EffectData { m_prefab = prefabs[i] };
        return effects;
    }

    private static GameObject Sfx(string name)
    {
        GameObject sfx = NewPrefab(name, true);
        AudioClip clip = AudioClip.Create(name, 4410, 1, 44100, false);
        AudioSource source = sfx.AddComponent<AudioSource>();
        source.clip = clip;
        sfx.AddComponent<ZSFX>().m_audioClips = new[] { clip };
        sfx.AddComponent<TimedDestruction>().m_timeout = 2f;
        return sfx;
    }

    private static ItemDrop.ItemData.SharedData Item(string name, string sharedName, ItemType type, int maxStack, float weight, Material attachMaterial, out GameObject prefab)
    {
        prefab = NewPrefab(name, true);
        prefab.layer = LayerMask.NameToLayer("item");
        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<BoxCollider>();
        ItemDrop.ItemData.SharedData shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = sharedName;
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        shared.m_weight = weight;
        Sprite icon = Sprite.Create(s_iconTexture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f);
        icon.name = "icon_" + name;
        shared.m_icons = new[] { icon };
        if (attachMaterial != null) Model(prefab.transform, "attach", attachMaterial);
        Items.Add(prefab);
        return shared;
    }

    private static ItemDrop MaterialItem(string name, string sharedName, int maxStack, float weight)
    {
        Item(name, sharedName, ItemType.Material, maxStack, weight, null, out GameObject prefab);
        return prefab.GetComponent<ItemDrop>();
    }

    private static GameObject Creature(string name, Material bodyMaterial)
    {
        GameObject creature = NewPrefab(name, true);
        creature.layer = LayerMask.NameToLayer("character");
        creature.AddComponent<ZNetView>();
        creature.AddComponent<Rigidbody>();
        CapsuleCollider capsule = creature.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.radius = 0.4f;
        capsule.height = 1.8f;
        Transform visual = Child(creature.transform, "Visual");
        visual.gameObject.AddComponent<Animator>();
        visual.gameObject.AddComponent<LODGroup>();

        var bones = new List<Transform>();
        Transform Bone(Transform parent, string boneName, float x, float y, float z)
        {
            Transform bone = Child(parent, boneName, x, y, z);
            bones.Add(bone);
            return bone;
        }

        Transform hips = Bone(Child(visual, "Armature"), "Hips", 0f, 1f, 0f);
        Transform spine2 = Bone(Bone(Bone(hips, "Spine", 0f, 0.1f, 0f), "Spine1", 0f, 0.15f, 0f), "Spine2", 0f, 0.15f, 0f);
        Transform head = Bone(Bone(spine2, "Neck", 0f, 0.15f, 0f), "Head", 0f, 0.12f, 0f);
        Child(head, "eye_l", -0.035f, 0.08f, 0.09f);
        Child(head, "eye_r", 0.035f, 0.08f, 0.09f);
        foreach ((string side, float x) in new[] { ("Left", -1f), ("Right", 1f) })
        {
            Transform arm = Bone(Bone(spine2, side + "Shoulder", 0.06f * x, 0.12f, 0f), side + "Arm", 0.12f * x, 0f, 0f);
            Bone(Bone(arm, side + "ForeArm", 0.28f * x, 0f, 0f), side + "Hand", 0.25f * x, 0f, 0f);
        }
        foreach ((string side, float x) in new[] { ("Left", -1f), ("Right", 1f) })
        {
            Bone(Bone(Bone(hips, side + "UpLeg", 0.1f * x, -0.05f, 0f), side + "Leg", 0f, -0.45f, 0f), side + "Foot", 0f, -0.42f, 0f);
        }

        SkinnedMeshRenderer body = Child(visual, "body").gameObject.AddComponent<SkinnedMeshRenderer>();
        body.sharedMesh = s_box;
        body.bones = bones.ToArray();
        body.rootBone = hips;
        body.sharedMaterial = bodyMaterial;

        VisEquipment visEquipment = creature.AddComponent<VisEquipment>();
        visEquipment.m_bodyModel = body;
        visEquipment.m_helmet = head;
        return creature;
    }

    private static Mesh BoxMesh(string name)
    {
        var mesh = new Mesh { name = name };
        mesh.vertices = new[]
        {
            new Vector3(-0.1f, 0f, -0.1f), new Vector3(0.1f, 0f, -0.1f), new Vector3(0.1f, 0.2f, -0.1f), new Vector3(-0.1f, 0.2f, -0.1f),
            new Vector3(-0.1f, 0f, 0.1f), new Vector3(0.1f, 0f, 0.1f), new Vector3(0.1f, 0.2f, 0.1f), new Vector3(-0.1f, 0.2f, 0.1f)
        };
        mesh.triangles = new[]
        {
            0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4, 3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5
        };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
