// Stands in for the game's ZSFX, TimedDestruction and Floating (Valheim): written for this project from the mod's calls, not the game's code.
using UnityEngine;

public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;

    private void Awake()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source == null) return;
        if (m_audioClips != null && m_audioClips.Length > 0) source.clip = m_audioClips[Random.Range(0, m_audioClips.Length)];
        source.volume = Random.Range(m_minVol, m_maxVol);
        source.pitch = Random.Range(m_minPitch, m_maxPitch);
        if (source.clip != null) source.Play();
    }
}

public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;

    private void Awake()
    {
        Destroy(gameObject, m_timeout);
    }
}

public class Floating : MonoBehaviour
{
    public float m_waterLevelOffset;
}
