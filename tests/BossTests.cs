/*
 * Checks the boss end to end through the test host. It covers the prefab cloned from the Draugr
 * with configured stats, aliases and drops, and weapon damage scaling. It covers the three visual
 * paths: bundle model, skinned-mesh fallback and plain darkened Draugr. It calls the OBJ loader
 * and skin weighting directly on plugin classes. It then checks a spawned boss at runtime, a
 * second world start and the drops on death. Config text passed to GameHost sets the options,
 * host.Frames advances the simulation, and sounds are checked through Engine.PlayedSounds.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace TheHeadlessWanderer.Tests;

public class BossTests
{
    /// <summary>
    /// Matches both the clip name and the name of the object that played it, so the same clip
    /// played by other objects is not counted.
    /// </summary>
    private static int PlayedBy(string clip, string source) =>
        Engine.PlayedSounds.Count(s => s.clip != null && s.clip.name == clip && s.source == source);

    /// <summary>
    /// Carries slash damage only, so modifiers on other damage types play no part in these hits.
    /// </summary>
    private static void Hit(Character character, float slash) =>
        character.Damage(new HitData { m_damage = new HitData.DamageTypes { m_slash = slash } });

    [Fact]
    public void BossPrefabIsBuiltFromTheDraugrWithItsWeaponStatsAndDropList()
    {
        using var host = GameHost.Started("[3 - Boss Stats]\nBossStaggerDamage = 400\nBossScale = 1.5\n");

        GameObject boss = GameHost.Prefab("HeadlessWanderer");
        // All three names must give back the very same prefab object.
        Assert.Same(boss, GameHost.Prefab("TheHeadlessWanderer"));
        Assert.Same(boss, GameHost.Prefab("HorselessHeadlessHorsemann"));
        Humanoid humanoid = boss.GetComponent<Humanoid>();
        // Health 1800 comes from the defaults, and stagger 400 comes from the config text.
        Assert.Equal((1800f, 400f), (humanoid.m_health, humanoid.m_staggerDamage));
        Assert.Equal(Vector3.one * 1.5f, boss.transform.localScale);
        Assert.Equal(Character.Faction.Undead, humanoid.m_faction);
        Assert.Equal(HitData.DamageModifier.Resistant, humanoid.m_damageModifiers.m_slash);
        Assert.Equal(HitData.DamageModifier.Weak, humanoid.m_damageModifiers.m_fire);
        Assert.Equal(HitData.DamageModifier.Immune, humanoid.m_damageModifiers.m_frost);
        Assert.Same(GameHost.Prefab("AxeHeadlessWanderer_Boss"), humanoid.m_defaultItems.Single());
        Assert.Same(GameHost.Prefab("AxeHeadlessWanderer_Boss"), GameHost.Prefab("AxeHorsemann_Boss"));
        // The Draugr prefab keeps its 100 health, so building the boss leaves the source creature
        // unchanged.
        Assert.Equal(100f, GameHost.Prefab("Draugr").GetComponent<Humanoid>().m_health);

        var drops = boss.GetComponent<CharacterDrop>().m_drops;
        // The index checks below rely on this order: index 0 is the axe, index 1 the candy and
        // index 2 the helmet.
        Assert.Equal(new[] { "AxeHeadlessWanderer", "SpookyCandy", "HelmetHeadlessWanderer", "TrophyHeadlessWanderer" }, drops.Select(d => d.m_prefab.name));
        Assert.Equal((3, 6), (drops[1].m_amountMin, drops[1].m_amountMax));
        Assert.Equal((0.6f, 1f), (drops[0].m_chance, drops[2].m_chance));
    }

    [Fact]
    public void DamageMultiplierScalesTheBossWeapon()
    {
        using var host = GameHost.Started("[3 - Boss Stats]\nBossDamageMultiplier = 2\n");

        HitData.DamageTypes damages = GameHost.Shared("AxeHeadlessWanderer_Boss").m_damages;
        // A multiplier of 2 gives the boss axe 230 slash, twice the 115 of the player's axe, which
        // the multiplier does not touch.
        Assert.Equal((230f, 80f, 60f), (damages.m_slash, damages.m_spirit, damages.m_fire));
        Assert.Equal(115f, GameHost.Shared("AxeHeadlessWanderer").m_damages.m_slash);
    }

    [Fact]
    public void DefaultLookBindsTheBundleModel()
    {
        using var host = GameHost.Started();
        GameObject boss = World.Spawn("HeadlessWanderer", new Vector3(10f, 0f, 0f));
        // The visual is checked on the spawned copy after two frames, not on the prefab.
        host.Frames(2);

        Transform model = Utils.FindChild(boss.transform, "CustomHorsemann_Visual");
        Assert.True(model.GetComponentInChildren<Animator>().enabled);
        Assert.NotNull(Utils.FindChild(model, "bip_head").Find("HorsemanPumpkinGlow").GetComponent<Light>());
        Assert.All(model.GetComponentsInChildren<SkinnedMeshRenderer>(), r => Assert.True(r.enabled));
        // Every skinned renderer outside the bundle model, such as the body taken from the Draugr,
        // must be switched off.
        Assert.All(boss.GetComponentsInChildren<SkinnedMeshRenderer>(true).Where(r => !r.transform.IsChildOf(model)), r => Assert.False(r.enabled));
        Assert.Null(boss.GetComponentInChildren<LODGroup>(true));
    }

    [Fact]
    public void WithoutABundleModelTheSkinnedMeshDressesTheBoss()
    {
        using var host = new GameHost();
        // The bundle is loaded before host.Start so that it is present when the plugin starts. Its
        // content gives the plugin no custom visual, which the asserts below expect.
        AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes("bundle: headlesshorsemann\nNothingAnimated\n"));
        host.Start();

        GameObject boss = GameHost.Prefab("HeadlessWanderer");
        Assert.Null(Utils.FindChild(boss.transform, "CustomHorsemann_Visual"));
        SkinnedMeshRenderer skinned = Utils.FindChild(boss.transform, "Horseman_SkinnedVisual").GetComponent<SkinnedMeshRenderer>();
        SkinnedMeshRenderer draugrBody = GameHost.Prefab("Draugr").GetComponentInChildren<SkinnedMeshRenderer>(true);
        Assert.Equal(2, skinned.sharedMesh.subMeshCount);
        // There is one bind pose per Draugr bone. The Draugr built by World has 20 bones: six from
        // the hips up to the head, four per arm and three per leg.
        Assert.Equal(draugrBody.bones.Length, skinned.sharedMesh.bindposes.Length);
        Assert.Equal("Hips", skinned.rootBone.name);
        Assert.NotNull(Utils.FindChild(boss.transform, "Head").Find("HorsemanPumpkinGlow"));
        Assert.Contains("Successfully applied SkinnedMeshRenderer", host.Log);
    }

    [Fact]
    public void ObjLoaderSkipsLod1GroupsComputesMissingNormalsAndTakesLargeMeshes()
    {
        using var host = new GameHost().Start(world: false);
        string resources = Directory.CreateDirectory(Path.Combine(host.PluginDir, "Resources")).FullName;
        // Three vertices, with one face in a body group and one in a body_lod1 group; the lod1
        // face must be dropped.
        File.WriteAllText(Path.Combine(resources, "test_lod.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\ng body\nusemtl mat\nf 1 2 3\ng body_lod1\nusemtl mat\nf 1 3 2\n");
        var mesh = (Mesh)GameHost.CallPlugin("Visuals.MeshLoader", "LoadObjMesh", "test_lod", true);
        // The face 1 2 3 comes back as 0, 2, 1, so the indices become zero-based and the winding
        // is reversed.
        Assert.Equal(new[] { 0, 2, 1 }, mesh.GetTriangles(0));
        Assert.Equal(1, mesh.subMeshCount);
        // The file gives no normals. The triangle lies in the z = 0 plane, so each computed normal
        // must point along plus or minus z.
        Assert.All(mesh.normals, n => Assert.Equal(1.0, Mathf.Abs(n.z), 3));

        var big = new StringBuilder();
        // 21846 separate triangles give 3 × 21846 = 65538 vertices, more than the 65536 a 16-bit
        // index can address, and the loader must still keep all of them.
        for (int i = 0; i < 21846; i++) big.Append($"v {i} 0 0\nv {i} 1 0\nv {i} 0 1\nf {3 * i + 1} {3 * i + 2} {3 * i + 3}\n");
        File.WriteAllText(Path.Combine(resources, "test_big.obj"), big.ToString());
        Assert.Equal(65538, ((Mesh)GameHost.CallPlugin("Visuals.MeshLoader", "LoadObjMesh", "test_big", true)).vertices.Length);
    }

    [Fact]
    public void SkinWeightsBlendWithoutJumpsAtTheNeckWristsElbowsAndHips()
    {
        using var host = new GameHost().Start(world: false);
        string[] names = { "Hips", "Spine", "Spine1", "Spine2", "Head", "RightArm", "RightForeArm", "RightHand", "LeftArm", "LeftForeArm", "LeftHand", "LeftUpLeg" };
        Transform[] bones = names.Select(n => new GameObject(n).transform).ToArray();
        Vector3[] seams = { new Vector3(0f, 1.70f, 0f), new Vector3(-0.2f, 1.05f, 0f), new Vector3(0.2f, 1.05f, 0f), new Vector3(-0.2f, 1.35f, 0f), new Vector3(0.2f, 1.35f, 0f), new Vector3(0.1f, 0.95f, 0f) };
        // Each seam point becomes a pair of vertices, one 0.001 below it and one on it, so
        // weights[i] and weights[i + 1] belong to the same seam.
        var mesh = new Mesh { vertices = seams.SelectMany(v => new[] { v - new Vector3(0f, 0.001f, 0f), v }).ToArray() };
        BoneWeight[] weights = ((Mesh)GameHost.CallPlugin("Visuals.CharacterSkinningHelper", "BuildSkinnedMesh", mesh, bones, bones[0])).boneWeights;

        // Reads only the first two influences of a weight.
        float Weight(BoneWeight w, int bone) => (w.boneIndex0 == bone ? w.weight0 : 0f) + (w.boneIndex1 == bone ? w.weight1 : 0f);
        for (int i = 0; i < weights.Length; i += 2)
        {
            for (int bone = 0; bone < names.Length; bone++)
            {
                // A jump shows up as a bone's weight changing by 0.05 or more within a pair only
                // 0.001 apart.
                Assert.True(Mathf.Abs(Weight(weights[i], bone) - Weight(weights[i + 1], bone)) < 0.05f, $"{names[bone]} jumps at {seams[i / 2]}");
            }
        }
    }

    [Fact]
    public void PlainLookDarkensTheDraugrAndGivesItAPumpkinHead()
    {
        using var host = GameHost.Started("[3 - Boss Stats]\nUseCustomHorsemanModel = false\n");
        GameObject boss = World.Spawn("HeadlessWanderer", Vector3.zero);
        host.Frames(1);

        Assert.Null(Utils.FindChild(boss.transform, "CustomHorsemann_Visual"));
        Assert.NotNull(Utils.FindChild(boss.transform, "Neck").Find("PumpkinHelmet_Visual"));
        // The Draugr head is scaled to zero, and a pumpkin helmet hangs from the neck in its
        // place.
        Assert.Equal(Vector3.zero, Utils.FindChild(boss.transform, "Head").localScale);
        SkinnedMeshRenderer body = boss.GetComponentInChildren<SkinnedMeshRenderer>(true);
        Assert.True(body.enabled);
        Assert.Equal(new Color(0.12f, 0.12f, 0.15f), body.sharedMaterials[0].GetColor("_Color"));
        // The darkened colour is on the boss only, and the Draugr prefab's material keeps its own
        // colour.
        Assert.NotEqual(new Color(0.12f, 0.12f, 0.15f), GameHost.Prefab("Draugr").GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMaterials[0].GetColor("_Color"));
        Assert.NotNull(GameHost.Prefab("AxeHeadlessWanderer_Boss").transform.Find("attach/Halsskera_Visual"));
    }

    [Fact]
    public void SpawnedBossReactsToMovementAttacksHitsAlertAndDeath()
    {
        using var host = GameHost.Started();
        // Earlier plays may already be counted, so the test takes the count before spawning and
        // expects exactly one more after.
        int fanfares = GameHost.SoundsPlayed("Ghost_Spawn_Music");
        GameObject boss = World.Spawn("HeadlessWanderer", Vector3.zero);
        string self = boss.name;
        Humanoid humanoid = boss.GetComponent<Humanoid>();
        host.Frames(2);
        Assert.Equal(fanfares + 1, GameHost.SoundsPlayed("Ghost_Spawn_Music"));
        Animator animator = Utils.FindChild(boss.transform, "CustomHorsemann_Visual").GetComponentInChildren<Animator>();

        // Twenty one-frame steps of 0.05 move the boss 1 unit along x, which must drive both Speed
        // and forward above 0.5.
        for (int i = 0; i < 20; i++)
        {
            boss.transform.position += new Vector3(0.05f, 0f, 0f);
            host.Frames(1);
        }
        Assert.True(animator.GetFloat("Speed") > 0.5f && animator.GetFloat("forward") > 0.5f);

        Assert.True(humanoid.StartAttack(null, false));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Attack_Slash"));
        Assert.Equal(1, PlayedBy("Ghost_Attack", self));
        // The attack sound plays once when the attack starts and not again over the next ten
        // frames.
        host.Frames(10);
        Assert.Equal(1, PlayedBy("Ghost_Attack", self));

        host.Frames(120);
        // A 10 slash hit gives neither the damage sound nor the Flinch state, while a 100 slash
        // hit gives both.
        Hit(humanoid, 10f);
        Assert.Equal(0, PlayedBy("Ghost_Damage", self));
        Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Flinch"));
        Hit(humanoid, 100f);
        Assert.Equal(1, PlayedBy("Ghost_Damage", self));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Flinch"));

        Assert.False(animator.GetBool("Taunt"));
        // Alerting the AI must set the Taunt parameter within one frame.
        boss.GetComponent<MonsterAI>().SetAlerted(true);
        host.Frames(1);
        Assert.True(animator.GetBool("Taunt"));

        // The boss is killed in the middle of an attack. Its death sound must come from an object
        // named One shot audio, and its animator must return to Locomotion.
        Assert.True(humanoid.StartAttack(null, false));
        Hit(humanoid, 10000f);
        host.Frames(5);
        Assert.True(humanoid.IsDead());
        Assert.Equal(1, PlayedBy("Ghost_Death", "One shot audio"));
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"));
    }

    [Fact]
    public void ASecondWorldKeepsTheAltarSugarRushAndTheBossSoundsWithOneLaugh()
    {
        using var host = GameHost.Started();
        World.Spawn("HeadlessWanderer", Vector3.zero);
        host.Frames(2);

        // World.Start runs a second time without World.Reset, as a second world starting in the
        // same process.
        World.Start();
        host.Frames(1);
        Assert.NotNull(World.Spawn("AltarHeadlessWanderer", new Vector3(5f, 0f, 0f)));
        Assert.NotNull(ObjectDB.instance.GetStatusEffect("SE_SugarRush".GetStableHashCode()));
        GameObject boss = World.Spawn("HeadlessWanderer", Vector3.zero);
        host.Frames(25, 1f);
        // After the second start the idle sound list must hold exactly one laugh, so registering
        // again adds no duplicate.
        Assert.Single(boss.GetComponent<MonsterAI>().m_idleSound.m_effectPrefabs, e => e.m_prefab.name == "sfx_wanderer_laugh");
        Hit(boss.GetComponent<Humanoid>(), 100f);
        // The damage sound must come from a spawned clone of sfx_wanderer_damage.
        Assert.Equal(1, PlayedBy("Ghost_Damage", "sfx_wanderer_damage(Clone)"));
    }

    [Fact]
    public void DeadBossDropsByItsListWithChancesAtOneAndZero()
    {
        // With rates of 1, each listed item must drop exactly once, with candy stacks totalling
        // between 2 and 4.
        using (var host = GameHost.Started("[5 - Drops]\nDropRateAxe = 1\nDropRatePumpkinHelmet = 1\nDropRateSpectralSoul = 1\nDropRateCandyMin = 2\nDropRateCandyMax = 4\n"))
        {
            ILookup<string, ItemDrop> dropped = KillBossAndCollectDrops(host);
            Assert.Single(dropped["AxeHeadlessWanderer"]);
            Assert.Single(dropped["HelmetHeadlessWanderer"]);
            Assert.Single(dropped["TrophyHeadlessWanderer"]);
            Assert.InRange(dropped["SpookyCandy"].Sum(d => d.m_itemData.m_stack), 2, 4);
        }

        using (var host = GameHost.Started("[5 - Drops]\nDropRateAxe = 0\nDropRatePumpkinHelmet = 0\nDropRateSpectralSoul = 0\n"))
        {
            ILookup<string, ItemDrop> dropped = KillBossAndCollectDrops(host);
            // With these three rates at 0, candy is the only group left.
            Assert.Equal(new[] { "SpookyCandy" }, dropped.Select(g => g.Key));
        }
    }

    /// <summary>
    /// Spawns a boss and kills it with one 100000 slash hit. It then groups the active, root-level
    /// ItemDrops in the scene by prefab name. The root check leaves out items nested under another
    /// object.
    /// </summary>
    private static ILookup<string, ItemDrop> KillBossAndCollectDrops(GameHost host)
    {
        GameObject boss = World.Spawn("HeadlessWanderer", Vector3.zero);
        host.Frames(1);
        Hit(boss.GetComponent<Character>(), 100000f);
        host.Frames(1);
        return Resources.FindObjectsOfTypeAll<ItemDrop>()
            .Where(d => d.gameObject.activeInHierarchy && d.transform.root == d.transform)
            .ToLookup(d => Utils.GetPrefabName(d.gameObject.name));
    }
}
