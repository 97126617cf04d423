/*
 * Drives a separately imported boss model on top of a game character, keeping the character's own
 * meshes hidden. On Awake and Start it binds or creates the custom visual, scales it and finds its
 * Animator, axe and pelvis bones; without a custom visual it rebinds a legacy skinned mesh to an
 * existing skeleton. Each Update turns the character's velocity, grounded, attack, stagger and
 * alert changes into Animator parameters and cross-fades, and death plays a one-time sound and
 * resets triggers. LateUpdate then hides stray renderers and pins the axe, root and pelvis after
 * animation. The public trigger and sound methods share time-stamp cooldowns with the per-frame
 * polling, so neither can spam a clip or animation.
 */
using System;
using UnityEngine;
using TheHeadlessWanderer.Configuration;

namespace TheHeadlessWanderer.Boss
{
    public class WandererVisualBinder : MonoBehaviour
    {
        /// <summary>
        /// Null when no custom visual was found or built; SuppressBaseRenderers uses this to choose
        /// between custom mode and legacy mode.
        /// </summary>
        private Transform _customVisualRoot;
        private Animator _customAnimator;
        /// <summary>
        /// The first Animator in the hierarchy that is not the custom one; only its culling mode is
        /// changed here.
        /// </summary>
        private Animator _baseAnimator;
        private Humanoid _humanoid;
        private Character _character;
        private MonsterAI _monsterAI;
        private VisEquipment _visEq;

        /// <summary>
        /// Re-read every half second by SuppressBaseRenderers, so renderers added to the hierarchy
        /// after binding are still hidden within about 0.5 s.
        /// </summary>
        private Renderer[] _cachedAllRenderers;
        private float _rendererCacheTimer = 0f;

        // Parameter hashes
        private static readonly int ParamSpeed = Animator.StringToHash("Speed");
        /// <summary>
        /// Parameters come in pairs that differ only in name or casing, and both members of a pair
        /// are always written together.
        /// </summary>
        private static readonly int ParamForward = Animator.StringToHash("forward");
        private static readonly int ParamAttackType = Animator.StringToHash("AttackType");
        private static readonly int ParamAttack = Animator.StringToHash("Attack");
        private static readonly int ParamAttackValheim = Animator.StringToHash("attack");
        private static readonly int ParamFlinch = Animator.StringToHash("Flinch");
        private static readonly int ParamFlinchLower = Animator.StringToHash("flinch");
        private static readonly int ParamTaunt = Animator.StringToHash("Taunt");
        private static readonly int ParamBoo = Animator.StringToHash("boo");
        private static readonly int ParamJump = Animator.StringToHash("Jump");
        private static readonly int ParamJumpLower = Animator.StringToHash("jump");
        private static readonly int ParamIsGrounded = Animator.StringToHash("IsGrounded");
        private static readonly int ParamOnGround = Animator.StringToHash("onGround");

        private static readonly int StateAttackSlash = Animator.StringToHash("Base Layer.Attack_Slash");
        private static readonly int StateAttackOverhead = Animator.StringToHash("Base Layer.Attack_Overhead");
        private static readonly int StateAttackHeavy = Animator.StringToHash("Base Layer.Attack_Heavy");

        // State tracking
        private Vector3 _lastPosition;
        /// <summary>
        /// Smoothed 0..1 locomotion value; it eases toward the target instead of jumping, so blend
        /// trees don't pop.
        /// </summary>
        private float _currentSpeed = 0f;
        /// <summary>
        /// Previous-frame flags; the combat and jump logic fire only on the frame a state turns on,
        /// not on every frame it stays on.
        /// </summary>
        private bool _wasInAttack = false;
        private bool _wasStaggering = false;
        private bool _wasAlerted = false;
        private bool _wasGrounded = true;
        /// <summary>
        /// Starting at -1 lets the first call pass its cooldown: at Time.time 0.2, 0.2 - (-1) =
        /// 1.2, which exceeds both the 0.95 s and 0.45 s windows.
        /// </summary>
        private float _lastAttackTriggerTime = -1f;
        private float _lastHealth = -1f;
        private float _lastFlinchTime = -1f;

        private Transform _pelvisBone;
        /// <summary>
        /// Only x and y of this are applied in LateUpdate; z is always taken from the animated
        /// pose.
        /// </summary>
        private Vector3 _initialPelvisLocalPos;
        private Transform _axeTransform;

        // Audio feedback
        private bool _hasPlayedDeathSound = false;
        private float _lastDamageSoundTime = -1f;
        private float _lastAttackSoundTime = -1f;
        private AudioSource _audioSource;

        private SkinnedMeshRenderer _legacySmr;

        /// <summary>
        /// Components are cached before the first binding; Start binds again, and that call first
        /// looks up the visual child by name, building a new one only if the lookup fails.
        /// </summary>
        private void Awake()
        {
            _humanoid = GetComponent<Humanoid>();
            _character = GetComponent<Character>();
            _monsterAI = GetComponent<MonsterAI>();
            _visEq = GetComponent<VisEquipment>();
            // Seeded so the first measured speed is not computed from the world origin.
            _lastPosition = transform.position;
            EnsureBinding();
        }

        private void Start()
        {
            EnsureBinding();
        }

        private void Update()
        {
            if (!ModConfig.UseCustomHorsemanModel.Value) return;

            // On death the one-time sound plays, locomotion drops to zero and pending triggers are
            // cleared; the early return keeps locomotion and combat polling from queuing anything
            // new.
            if (_character != null && _character.IsDead())
            {
                if (!_hasPlayedDeathSound)
                {
                    _hasPlayedDeathSound = true;
                    PlayDeathSound();
                }

                if (_customAnimator != null)
                {
                    _customAnimator.ResetTrigger(ParamAttack);
                    _customAnimator.ResetTrigger(ParamAttackValheim);
                    _customAnimator.ResetTrigger(ParamFlinch);
                    _customAnimator.ResetTrigger(ParamTaunt);
                    _customAnimator.SetFloat(ParamSpeed, 0f);
                    _customAnimator.SetFloat(ParamForward, 0f);

                    var state = _customAnimator.GetCurrentAnimatorStateInfo(0);
                    // If the body died mid-swing, the Animator is snapped to Locomotion at time 0
                    // so the attack clip doesn't keep playing on the corpse.
                    if (state.IsName("Attack_Slash") || state.IsName("Attack_Overhead") || state.IsName("Attack_Heavy"))
                    {
                        _customAnimator.Play("Locomotion", 0, 0f);
                    }
                }
                return;
            }

            if (_character != null)
            {
                _lastHealth = _character.GetHealth();
            }

            // Locomotion runs before combat each frame, so the speed and grounded values are
            // already current when attacks or flinches start.
            UpdateLocomotion();
            UpdateCombatAnimations();
        }

        /// <summary>
        /// Runs after the Animator has evaluated this frame, so the overrides below win over the
        /// animated pose.
        /// </summary>
        private void LateUpdate()
        {
            SuppressBaseRenderers();

            if (_axeTransform != null)
            {
                // Re-applies the same 180° yaw set at binding, undoing any rotation the animation
                // put on the axe.
                _axeTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            }

            if (_customVisualRoot != null)
            {
                // Pins the visual root to the character origin so animated offsets can't drift the
                // model away from the collider.
                _customVisualRoot.localPosition = Vector3.zero;
            }

            if (_pelvisBone != null)
            {
                var pos = _pelvisBone.localPosition;
                // Holds the pelvis at its recorded x and y while letting the animation drive z.
                _pelvisBone.localPosition = new Vector3(_initialPelvisLocalPos.x, _initialPelvisLocalPos.y, pos.z);
            }
        }

        public void EnsureBinding()
        {
            // With the setting off nothing is changed, so the character keeps its stock visuals.
            if (!ModConfig.UseCustomHorsemanModel.Value)
            {
                return;
            }

            // Inactive objects are included; once the LODGroups are gone, LOD switching no longer
            // toggles renderers, and visibility is set only by SuppressBaseRenderers.
            var lodGroups = GetComponentsInChildren<LODGroup>(true);
            for (int i = 0; i < lodGroups.Length; i++)
            {
                if (lodGroups[i] != null)
                {
                    Destroy(lodGroups[i]);
                }
            }

            // Scale is applied once at the root and the stock visual is reset to 1; with BossScale
            // 1.5 the whole model renders at 1.5, not 1.5 × 1.5.
            transform.localScale = Vector3.one * ModConfig.BossScale.Value;
            var humanoid = GetComponent<Humanoid>();
            if (humanoid != null && humanoid.m_visual != null)
            {
                humanoid.m_visual.transform.localScale = Vector3.one;
            }

            Transform customVisualRoot = Utils.FindChild(transform, "CustomHorsemann_Visual");
            // A new visual is built only if none exists and the bundle prefab has been loaded;
            // otherwise the legacy path below is tried.
            if (customVisualRoot == null && HorsemannBossPrefab.BossPrefab != null)
            {
                customVisualRoot = HorsemannBossPrefab.SetupCustomBundleVisual(gameObject)?.transform;
            }

            if (customVisualRoot != null)
            {
                _customVisualRoot = customVisualRoot;
                _customVisualRoot.localPosition = Vector3.zero;
                _customVisualRoot.localRotation = Quaternion.Euler(0f, 180f, 0f);
                // Local scale is the base scale times the config factor, and the root scale
                // multiplies on top; e.g. a base of 2 with a factor of 1.5 gives 3 locally.
                _customVisualRoot.localScale = Vector3.one * (HorsemannBossPrefab.CustomModelBaseScale * ModConfig.CustomModelScale.Value);

                _customAnimator = _customVisualRoot.GetComponentInChildren<Animator>(true);
                if (_customAnimator != null)
                {
                    _customAnimator.enabled = true;
                    // Root motion is off so the animation cannot move the transform, and
                    // AlwaysAnimate keeps it animating when off screen, so the pose is current
                    // when the camera turns back.
                    _customAnimator.applyRootMotion = false;
                    _customAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }

                var baseAnimators = GetComponentsInChildren<Animator>(true);
                foreach (var anim in baseAnimators)
                {
                    if (anim != _customAnimator)
                    {
                        _baseAnimator = anim;
                        _baseAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                        break;
                    }
                }

                HorsemannBossPrefab.ApplyBundleVisualMaterialsAndLight(gameObject, _customVisualRoot.gameObject);

                var axe = Utils.FindChild(_customVisualRoot, "Hacha") ?? Utils.FindChild(_customVisualRoot, "Hálsskera");
                if (axe != null)
                {
                    _axeTransform = axe;
                    _axeTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                }

                _pelvisBone = Utils.FindChild(_customVisualRoot, "bip_pelvis");
                if (_pelvisBone != null)
                {
                    var pos = _pelvisBone.localPosition;
                    // A pelvis height beyond ±0.35 or an all-zero position is replaced by a fixed
                    // fallback that keeps the bone's z; e.g. y = 0.9 becomes (0, -0.0863, z).
                    if (Mathf.Abs(pos.y) > 0.35f || pos == Vector3.zero)
                    {
                        _initialPelvisLocalPos = new Vector3(0f, -0.0863f, pos.z);
                    }
                    else
                    {
                        _initialPelvisLocalPos = pos;
                    }
                }

                // Refreshing and suppressing right away hides the base meshes from the first frame
                // instead of waiting for LateUpdate.
                RefreshRendererCache();
                SuppressBaseRenderers();
                // The legacy rebinding below runs only when no custom visual is available.
                return;
            }

            var legacyVisual = Utils.FindChild(transform, "Horseman_SkinnedVisual");
            if (legacyVisual != null)
            {
                _legacySmr = legacyVisual.GetComponent<SkinnedMeshRenderer>();
                if (_legacySmr != null)
                {
                    // The first other skinned mesh that has bones provides the skeleton; the
                    // legacy mesh borrows its bones and root bone, falling back to bone 0, and the
                    // donor mesh is then hidden.
                    var smrs = GetComponentsInChildren<SkinnedMeshRenderer>(true);
                    SkinnedMeshRenderer skeletonSmr = null;
                    foreach (var smr in smrs)
                    {
                        if (smr != _legacySmr && smr.bones != null && smr.bones.Length > 0)
                        {
                            skeletonSmr = smr;
                            break;
                        }
                    }

                    if (skeletonSmr != null && skeletonSmr.bones != null && skeletonSmr.bones.Length > 0)
                    {
                        _legacySmr.bones = skeletonSmr.bones;
                        _legacySmr.rootBone = skeletonSmr.rootBone ?? skeletonSmr.bones[0];
                        _legacySmr.enabled = true;
                        skeletonSmr.enabled = false;
                    }
                }
            }

            RefreshRendererCache();
            SuppressBaseRenderers();
        }

        private void RefreshRendererCache()
        {
            // Includes inactive children, so renderers are caught even before their objects are
            // enabled.
            _cachedAllRenderers = GetComponentsInChildren<Renderer>(true);
        }

        private void SuppressBaseRenderers()
        {
            if (!ModConfig.UseCustomHorsemanModel.Value)
            {
                return;
            }

            _rendererCacheTimer += Time.deltaTime;
            // The cache is rebuilt when missing, empty or older than 0.5 s; at 60 fps that is
            // roughly every 30 frames.
            if (_cachedAllRenderers == null || _cachedAllRenderers.Length == 0 || _rendererCacheTimer > 0.5f)
            {
                _rendererCacheTimer = 0f;
                RefreshRendererCache();
            }

            if (_cachedAllRenderers == null) return;

            bool hasCustom = _customVisualRoot != null;

            for (int i = 0; i < _cachedAllRenderers.Length; i++)
            {
                var r = _cachedAllRenderers[i];
                if (r == null) continue;

                // Custom mode: inside the custom root, renderers whose name contains "lod1" are
                // hidden and all others shown; outside it, everything except HorsemanPumpkinGlow
                // objects is hidden and stops casting or receiving shadows.
                if (hasCustom)
                {
                    bool isChildOfCustom = r.transform.IsChildOf(_customVisualRoot);

                    if (isChildOfCustom)
                    {
                        string name = r.gameObject.name;
                        if (name.IndexOf("lod1", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (r.enabled)
                            {
                                r.enabled = false;
                            }
                        }
                        else
                        {
                            if (!r.enabled)
                            {
                                r.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        string objName = r.gameObject.name;
                        if (objName.IndexOf("HorsemanPumpkinGlow", StringComparison.OrdinalIgnoreCase) < 0 && r.enabled)
                        {
                            r.enabled = false;
                            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            r.receiveShadows = false;
                        }
                    }
                }
                else
                {
                    // Legacy mode: the rebound mesh is forced on and renderers under it are left
                    // alone; all other renderers are hidden unless their name matches one of the
                    // two kept names.
                    if (r == _legacySmr)
                    {
                        if (!r.enabled)
                        {
                            r.enabled = true;
                        }
                    }
                    else
                    {
                        string name = r.gameObject.name;
                        if (name.IndexOf("Halsskera", StringComparison.OrdinalIgnoreCase) < 0 &&
                            name.IndexOf("HorsemanPumpkinGlow", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (_legacySmr != null && r.transform.IsChildOf(_legacySmr.transform))
                            {
                                continue;
                            }

                            if (r.enabled)
                            {
                                r.enabled = false;
                                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                                r.receiveShadows = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Speed is the larger of the character's reported horizontal velocity and the displacement
        /// measured since last frame, so the model walks even when it is moved without reporting a
        /// velocity.
        /// </summary>
        private void UpdateLocomotion()
        {
            if (_customAnimator == null) return;

            Vector3 velocity = _character != null ? _character.GetVelocity() : Vector3.zero;
            Vector2 horizontalVelocity = new Vector2(velocity.x, velocity.z);
            float speedMag = horizontalVelocity.magnitude;

            // Skips measurement on near-zero frame times, where dividing the displacement would
            // give a huge speed.
            if (Time.deltaTime > 0.0001f)
            {
                Vector3 displacement = transform.position - _lastPosition;
                displacement.y = 0f;
                float measuredSpeed = displacement.magnitude / Time.deltaTime;

                if (measuredSpeed > speedMag)
                {
                    speedMag = measuredSpeed;
                }
            }
            // Updated even when measurement was skipped, so the next frame measures only its own
            // movement.
            _lastPosition = transform.position;

            // 0.2 m/s maps to 0 and 2.0 m/s to 1; e.g. 1.1 m/s gives (1.1 - 0.2) / 1.8 = 0.5. At
            // 3.5 units per second, going from 0 to 1 takes about 0.29 s.
            float targetSpeed = Mathf.Clamp01(Mathf.InverseLerp(0.2f, 2.0f, speedMag));
            _currentSpeed = Mathf.MoveTowards(_currentSpeed, targetSpeed, Time.deltaTime * 3.5f);

            _customAnimator.SetFloat(ParamSpeed, _currentSpeed);
            _customAnimator.SetFloat(ParamForward, _currentSpeed);

            // A missing Character counts as grounded, so no jump is triggered.
            bool isGrounded = _character == null || _character.IsOnGround();
            // A jump fires only on the frame the body leaves the ground moving up faster than 1.2;
            // stepping off a ledge while falling does not trigger it.
            if (!isGrounded && _wasGrounded && velocity.y > 1.2f)
            {
                _customAnimator.SetTrigger(ParamJump);
                _customAnimator.SetTrigger(ParamJumpLower);
            }
            _wasGrounded = isGrounded;

            _customAnimator.SetBool(ParamIsGrounded, isGrounded);
            _customAnimator.SetBool(ParamOnGround, isGrounded);
        }

        private void UpdateCombatAnimations()
        {
            if (_customAnimator == null) return;

            if (_character != null && _character.IsDead())
            {
                return;
            }

            bool inAttack = _humanoid != null && _humanoid.InAttack();
            if (inAttack && !_wasInAttack)
            {
                TriggerAttack();
            }
            _wasInAttack = inAttack;

            bool staggering = _character != null && _character.IsStaggering();
            if (staggering && !_wasStaggering)
            {
                // Stagger forces the flinch past the in-attack check, though its 0.45 s cooldown
                // still holds, and forces the damage sound past its 1.8 s cooldown.
                TriggerFlinch(force: true);
                PlayDamageSound(force: true);
            }
            _wasStaggering = staggering;

            bool alerted = _monsterAI != null && _monsterAI.IsAlerted();
            // No taunt starts on a frame where an attack is already running.
            if (alerted && !_wasAlerted && !inAttack)
            {
                TriggerTaunt();
            }
            _wasAlerted = alerted;
        }

        /// <summary>
        /// The 0.95 s cooldown applies to calls from both polling and outside callers; a call at
        /// 10.5 after one at 10.0 is ignored. The sound has its own 0.6 s cooldown, then pending
        /// triggers are cleared and layer 0 cross-fades to Attack_Slash over 0.1 s from its start.
        /// </summary>
        public void TriggerAttack(int attackType = -1)
        {
            if (_customAnimator == null) return;

            if (_character != null && _character.IsDead())
            {
                return;
            }

            // Guard against rapid sub-action triggers spamming the attack trigger too quickly.
            if (Time.time - _lastAttackTriggerTime < 0.95f) return;
            _lastAttackTriggerTime = Time.time;

            PlayAttackSound();

            _customAnimator.SetInteger(ParamAttackType, 0);
            _customAnimator.ResetTrigger(ParamAttack);
            _customAnimator.ResetTrigger(ParamAttackValheim);
            _customAnimator.ResetTrigger(ParamFlinch);
            _customAnimator.ResetTrigger(ParamFlinchLower);
            _customAnimator.CrossFadeInFixedTime("Attack_Slash", 0.1f, 0, 0f);
        }

        /// <summary>
        /// Hits under 12 are ignored; e.g. an 8-point tick does nothing, while a 20-point hit plays
        /// the damage sound (1.8 s cooldown) and requests a flinch.
        /// </summary>
        public void OnTakeDamage(float damage)
        {
            if (_character != null && _character.IsDead())
            {
                return;
            }

            // Ignore lower damage like bloodlost/bleeding/charred/burning ticks (usually <12)
            if (damage < 12f) return;
            PlayDamageSound();
            TriggerFlinch();
        }

        public void TriggerFlinch(bool force = false)
        {
            if (_customAnimator == null) return;

            if (_character != null && _character.IsDead())
            {
                return;
            }

            // Guard against rapid continuous hit triggers (anti spam: 0.45s)
            if (Time.time - _lastFlinchTime < 0.45f) return;

            // A non-forced flinch during an attack returns before the time stamp is set, so it
            // does not delay the next flinch.
            if (_humanoid != null && _humanoid.InAttack() && !force) return;

            _lastFlinchTime = Time.time;
            _customAnimator.ResetTrigger(ParamFlinch);
            _customAnimator.ResetTrigger(ParamFlinchLower);
            _customAnimator.CrossFadeInFixedTime("Flinch", 0.08f, 0, 0f);
        }

        public void PlayDamageSound(bool force = false)
        {
            // The time stamp is set even when no clip is loaded, so the cooldown still runs.
            if (!force && Time.time - _lastDamageSoundTime < 1.8f) return;
            _lastDamageSoundTime = Time.time;

            var clip = Audio.SoundManager.DamageClip;
            if (clip != null)
            {
                InitAudioSource();
                if (_audioSource != null)
                {
                    // A small random pitch keeps repeated hits from sounding identical.
                    _audioSource.pitch = UnityEngine.Random.Range(0.94f, 1.06f);
                    _audioSource.PlayOneShot(clip, 1.25f);
                }
            }
        }

        public void PlayAttackSound()
        {
            // Prevent spam (minimum 0.6s between attack sounds)
            if (Time.time - _lastAttackSoundTime < 0.6f) return;
            _lastAttackSoundTime = Time.time;

            var clip = Audio.SoundManager.AttackClip;
            if (clip != null)
            {
                InitAudioSource();
                if (_audioSource != null)
                {
                    _audioSource.pitch = UnityEngine.Random.Range(0.95f, 1.05f);
                    _audioSource.PlayOneShot(clip, 1.2f);
                }
            }
        }

        public void PlayDeathSound()
        {
            var clip = Audio.SoundManager.DeathClip;
            if (clip != null)
            {
                // PlayClipAtPoint plays from a temporary object at this position, so the sound
                // plays out even if this object is destroyed.
                AudioSource.PlayClipAtPoint(clip, transform.position, 1.4f);
            }
        }

        /// <summary>
        /// The AudioSource is added only on first use: full 3D with linear falloff from 5 m to 50 m
        /// and no Doppler shift.
        /// </summary>
        private void InitAudioSource()
        {
            if (_audioSource == null)
            {
                _audioSource = gameObject.AddComponent<AudioSource>();
                _audioSource.spatialBlend = 1.0f; // 3D audio
                _audioSource.minDistance = 5f;
                _audioSource.maxDistance = 50f;
                _audioSource.rolloffMode = AudioRolloffMode.Linear;
                _audioSource.dopplerLevel = 0f;
            }
        }

        /// <summary>
        /// No death check or cooldown here; UpdateCombatAnimations calls it only on the frame the
        /// monster becomes alerted.
        /// </summary>
        public void TriggerTaunt()
        {
            if (_customAnimator == null) return;
            _customAnimator.SetTrigger(ParamTaunt);
            _customAnimator.SetTrigger(ParamBoo);
        }
    }
}
