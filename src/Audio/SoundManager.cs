/*
 * Finds five sound files, loads them as AudioClips and builds game sound effects from them. The
 * coroutine searches the plugin's Resources folder, then a cache folder, and copies embedded
 * resources into that cache when needed. It loads each file one at a time through UnityWebRequest
 * and keys the clips by file name without extension. ApplyWandererSounds clones a vanilla sfx
 * prefab for each loaded clip, registers the clone in ZNetScene and swaps it into the boss's
 * Humanoid and MonsterAI effect lists; a missing clip leaves those effects unchanged. The
 * coroutine applies the sounds itself if the boss prefab already exists, so either order of
 * loading and boss creation ends with sounds applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TheHeadlessWanderer.Audio;

public static class SoundManager
{
    /// <summary>
    /// The case-insensitive comparer means a key such as "ghost_laugh" still finds Ghost_Laugh.
    /// </summary>
    private static readonly Dictionary<string, AudioClip> AudioClips = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Together with _isLoaded, this lets the coroutine run only once. A second start while it is
    /// loading or after it has finished ends at once, so clips that failed to load are not retried.
    /// </summary>
    private static bool _isLoading = false;
    private static bool _isLoaded = false;

    /* ── Clip Queries ── */
    public static AudioClip AttackClip => GetClip("Ghost_Attack");
    public static AudioClip DamageClip => GetClip("Ghost_Damage");
    public static AudioClip DeathClip => GetClip("Ghost_Death");
    public static AudioClip LaughClip => GetClip("Ghost_Laugh");
    public static AudioClip SpawnMusicClip => GetClip("Ghost_Spawn_Music");

    /// <summary>Returns the AudioClip for the given sound name, or null if not yet loaded.</summary>
    public static AudioClip GetClip(string name)
    {
        // The clip != null test also rejects a clip whose Unity object has been destroyed.
        if (AudioClips.TryGetValue(name, out AudioClip clip) && clip != null)
            return clip;
        return null;
    }

    /// <summary>
    /// Looks for each audio file either in the Resources folder beside the plugin DLL
    /// or in embedded resources. Extracted resources are cached in the BepInEx Cache
    /// directory so they are only extracted once.
    /// </summary>
    public static IEnumerator LoadAudioClipsRoutine()
    {
        if (_isLoading) yield break;
        if (_isLoaded) yield break;
        _isLoading = true;

        // The extension chooses the decoder: .ogg uses OGGVORBIS and any other extension is
        // decoded as MPEG.
        string[] clipFilenames = new[]
        {
            "Ghost_Attack.ogg",
            "Ghost_Damage.ogg",
            "Ghost_Death.ogg",
            "Ghost_Laugh.mp3",
            "Ghost_Spawn_Music.mp3"
        };

        string pluginDir = System.IO.Path.GetDirectoryName(
            System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "";

        string cacheDir = System.IO.Path.Combine(BepInEx.Paths.CachePath, "TheHeadlessWanderer_Audio");
        if (!System.IO.Directory.Exists(cacheDir))
        {
            // A failure to create the folder is ignored at this point.
            try { System.IO.Directory.CreateDirectory(cacheDir); } catch { }
        }

        foreach (string filename in clipFilenames)
        {
            string clipName = System.IO.Path.GetFileNameWithoutExtension(filename);
            AudioType audioType = filename.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase)
                ? AudioType.OGGVORBIS
                : AudioType.MPEG;

            // Search order for each file: plugin/Resources, then the cache, then extraction. For
            // example, if Ghost_Laugh.mp3 is found in neither place, the embedded resource
            // TheHeadlessWanderer.Resources.Ghost_Laugh.mp3 is written to the cache and loaded
            // from there, and later runs read the cached copy.
            string audioPath = System.IO.Path.Combine(pluginDir, "Resources", filename);

            if (!System.IO.File.Exists(audioPath))
            {
                audioPath = System.IO.Path.Combine(cacheDir, filename);

                if (!System.IO.File.Exists(audioPath))
                {
                    string resourceName = $"TheHeadlessWanderer.Resources.{filename}";
                    using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream != null)
                        {
                            using (var fileStream = new System.IO.FileStream(audioPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                stream.CopyTo(fileStream);
                            }
                        }
                    }
                }
            }

            if (System.IO.File.Exists(audioPath))
            {
                string uri = "file:///" + audioPath.Replace('\\', '/');
                
                using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(uri, audioType))
                {
                    // The coroutine suspends here until the request completes, so files load one
                    // after another.
                    yield return uwr.SendWebRequest();

                    if (uwr.result == UnityWebRequest.Result.Success)
                    {
                        AudioClip clip = DownloadHandlerAudioClip.GetContent(uwr);
                        clip.name = clipName;
                        // DontDestroyOnLoad keeps the clip alive across scene loads.
                        UnityEngine.Object.DontDestroyOnLoad(clip);
                        AudioClips[clipName] = clip;
                        Plugin.LogInfo($"Successfully loaded custom audio: {clipName} ({clip.length:F2}s)");
                    }
                    else
                    {
                        Plugin.LogWarning($"Failed to load audio '{clipName}': {uwr.error}");
                    }
                }
            }
            else
            {
                Plugin.LogWarning($"Custom audio file '{filename}' could not be located.");
            }
        }

        _isLoading = false;
        _isLoaded = true;

        // Apply custom sounds to the existing prefabs if they are already instantiated
        if (Boss.HorsemannBossPrefab.BossPrefab != null)
        {
            ApplyWandererSounds(Boss.HorsemannBossPrefab.BossPrefab);
        }
    }

    /// <summary>
    /// Builds a standalone sfx_ prefab from an existing vanilla sfx template, assigns the
    /// custom clip to it and registers it in ZNetScene so it can be used in EffectLists.
    /// </summary>
    public static GameObject CreateCustomSFX(ZNetScene netScene, GameObject container, string prefabName,
        string templateSfxName, AudioClip clip, float volume = 1f, float minDistance = 5f, float maxDistance = 45f)
    {
        // An sfx prefab that is already registered under this name is returned unchanged, so the
        // clip and volume passed in a later call are ignored.
        if (netScene == null || clip == null) return null;

        GameObject existing = netScene.GetPrefab(prefabName);
        if (existing != null) return existing;

        // If the requested template is missing, sfx_draugr_hit and then sfx_axe_swing are tried
        // before giving up.
        GameObject template = netScene.GetPrefab(templateSfxName)
                              ?? netScene.GetPrefab("sfx_draugr_hit")
                              ?? netScene.GetPrefab("sfx_axe_swing");
        if (template == null) return null;

        GameObject sfxObj = UnityEngine.Object.Instantiate(template, container.transform);
        sfxObj.name = prefabName;
        sfxObj.SetActive(true);

        ZSFX zsfx = sfxObj.GetComponent<ZSFX>();
        if (zsfx != null)
        {
            zsfx.m_audioClips = new[] { clip };
            // Volume varies between 90% and 100% of the given value and pitch by ±5%; volume 1.1
            // gives a range of 0.99 to 1.1.
            zsfx.m_minVol = volume * 0.9f;
            zsfx.m_maxVol = volume;
            zsfx.m_minPitch = 0.95f;
            zsfx.m_maxPitch = 1.05f;
        }

        AudioSource source = sfxObj.GetComponent<AudioSource>();
        if (source != null)
        {
            source.clip = clip;
            source.volume = volume;
            source.minDistance = minDistance;
            source.maxDistance = maxDistance;
        }

        TimedDestruction td = sfxObj.GetComponent<TimedDestruction>();
        if (td != null)
        {
            // Each instance lives for the clip's length plus 1.5 s, but never less than 3 s; a 10
            // s clip gives 11.5 s and a 1 s clip gives 3 s.
            td.m_timeout = Mathf.Max(3f, clip.length + 1.5f);
        }

        int hash = prefabName.GetStableHashCode();
        // The hash entry is overwritten on every call.
        if (!netScene.m_prefabs.Contains(sfxObj))
            netScene.m_prefabs.Add(sfxObj);
        netScene.m_namedPrefabs[hash] = sfxObj;

        return sfxObj;
    }

    /// <summary>
    /// Injects the loaded audio clips into the boss prefab's components:
    /// Humanoid hit and death effects, MonsterAI alert and idle sounds,
    /// and registers the spawn sfx prefab.
    /// </summary>
    public static void ApplyWandererSounds(GameObject boss, ZNetScene netScene = null, GameObject container = null)
    {
        // Defaults to the live ZNetScene, and without one nothing is applied. The container
        // defaults to the shared prefab container.
        if (netScene == null)
            netScene = ZNetScene.instance;

        if (netScene == null) return;
        if (container == null)
            container = Patches.GamePatches.GetPrefabContainer();

        Humanoid humanoid = boss.GetComponent<Humanoid>();
        MonsterAI monster = boss.GetComponent<MonsterAI>();

        // Apply custom SFX for Damage
        if (DamageClip != null)
        {
            GameObject dmgSfx = CreateCustomSFX(netScene, container, "sfx_wanderer_damage", "sfx_draugr_hit", DamageClip,
                1.0f, 6.0f, 40.0f);
            if (dmgSfx != null && humanoid != null)
                humanoid.m_hitEffects = ReplaceSFXInEffectList(humanoid.m_hitEffects, dmgSfx);
        }

        // Apply custom SFX for Death
        if (DeathClip != null)
        {
            GameObject deathSfx = CreateCustomSFX(netScene, container, "sfx_wanderer_death", "sfx_draugr_death", DeathClip,
                1.1f, 10f, 60.0f);
            if (deathSfx != null && humanoid != null)
                humanoid.m_deathEffects = ReplaceSFXInEffectList(humanoid.m_deathEffects, deathSfx);
        }

        // Apply custom SFX for Laugh/Alert
        if (LaughClip != null)
        {
            GameObject laughSfx = CreateCustomSFX(netScene, container, "sfx_wanderer_laugh", "sfx_draugr_alerted", LaughClip,
                1.15f, 10f, 75.0f);
            if (laughSfx != null && monster != null)
            {
                monster.m_alertedEffects = ReplaceSFXInEffectList(monster.m_alertedEffects, laughSfx);
                monster.m_idleSound = AddSFXToEffectList(monster.m_idleSound, laughSfx);
                // The laugh clip plays as an idle sound about every 10 s as well as on alert.
                monster.m_idleSoundInterval = 10.0f;
            }
        }

        // Apply custom SFX for Spawn Fanfare and attach the boss audio component
        if (SpawnMusicClip != null)
        {
            // The spawn sfx is only registered and is not placed in any effect list;
            // PlaySpawnFanfare looks it up by name.
            CreateCustomSFX(netScene, container, "sfx_wanderer_spawn", "sfx_draugr_alerted", SpawnMusicClip,
                1.25f, 20.0f, 100.0f);

            if (boss.GetComponent<HeadlessWandererAudio>() == null)
            {
                boss.AddComponent<HeadlessWandererAudio>();
            }
        }
    }

    /// <summary>
    /// Replaces the first sfx prefab in the EffectList with our custom sfx and drops any
    /// further sfx entries; appends the custom sfx if none was found.
    /// </summary>
    public static EffectList ReplaceSFXInEffectList(EffectList original, GameObject customSfx)
    {
        // An entry counts as a sound if its prefab name starts with "sfx_" or the prefab has a
        // ZSFX component. Non-sound entries keep their order, so [vfx_hit, sfx_a, sfx_b] becomes
        // [vfx_hit, custom].
        List<EffectList.EffectData> dataList = new();
        bool replaced = false;
        if (original != null && original.m_effectPrefabs != null)
        {
            foreach (var e in original.m_effectPrefabs)
            {
                if (e.m_prefab != null && (e.m_prefab.name.StartsWith("sfx_", StringComparison.OrdinalIgnoreCase) ||
                    e.m_prefab.GetComponent<ZSFX>() != null))
                {
                    if (!replaced)
                    {
                        e.m_prefab = customSfx;
                        dataList.Add(e);
                        replaced = true;
                    }
                    continue;
                }
                dataList.Add(e);
            }
        }

        if (!replaced)
        {
            dataList.Add(new EffectList.EffectData { m_prefab = customSfx, m_enabled = true });
        }

        // The result is always a new EffectList built from the collected entries.
        return new EffectList { m_effectPrefabs = dataList.ToArray() };
    }

    /// <summary>
    /// Appends our SFX prefab to an existing EffectList, unless a sound of that name is already in it.
    /// </summary>
    public static EffectList AddSFXToEffectList(EffectList original, GameObject customSfx)
    {
        List<EffectList.EffectData> dataList = new();
        if (original != null && original.m_effectPrefabs != null)
        {
            // A match is found by prefab name, and the original list is returned when the sound is
            // already present, so repeated calls do not stack copies. A null original produces a
            // list holding only the custom sfx.
            if (Array.Exists(original.m_effectPrefabs, e => e.m_prefab != null && e.m_prefab.name == customSfx.name))
                return original;
            dataList.AddRange(original.m_effectPrefabs);
        }
        dataList.Add(new EffectList.EffectData { m_prefab = customSfx, m_enabled = true });

        return new EffectList { m_effectPrefabs = dataList.ToArray() };
    }

    /// <summary>
    /// Spawns a one-shot fanfare at the given position.
    /// </summary>
    public static void PlaySpawnFanfare(Vector3 position)
    {
        // The registered prefab is preferred so that its ZSFX and range settings apply. Without
        // it, the clip is played directly at volume 1.25.
        if (ZNetScene.instance == null) return;
        GameObject spawnSfx = ZNetScene.instance.GetPrefab("sfx_wanderer_spawn");
        if (spawnSfx != null)
        {
            UnityEngine.Object.Instantiate(spawnSfx, position, Quaternion.identity);
        }
        else if (SpawnMusicClip != null)
        {
            AudioSource.PlayClipAtPoint(SpawnMusicClip, position, 1.25f);
        }
    }
}
