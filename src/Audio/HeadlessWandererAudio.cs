using UnityEngine;

namespace TheHeadlessWanderer.Audio
{
    public class HeadlessWandererAudio : MonoBehaviour
    {
        /// <summary>
        /// Flag kept per component instance, so each boss plays its spawn fanfare at most once.
        /// </summary>
        private bool _hasPlayedSpawnSound = false;
        
        private void Start()
        {
            // Apply wanderer sound effects to the bosses audio main-objects
            SoundManager.ApplyWandererSounds(gameObject);
            
            // Only play spawn sound once per Wanderer boss instance
            if (!_hasPlayedSpawnSound)
            {
                _hasPlayedSpawnSound = true;
                SoundManager.PlaySpawnFanfare(transform.position);
            }
        }
    }
}
