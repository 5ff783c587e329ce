using UnityEngine;

// The framework's sound player: effects and music through two AudioSources on the game object.
// Effects are named in the settings' [SoundFx] section: SoundNN = clip[;clip...] (one clip per variant).
internal static class CSoundEngine
{
    internal static AudioClip m_LastPlayedClip;
    static GameObject m_Obj;
    static AudioSource m_MusicSource;
    static readonly System.Collections.Generic.List<AudioSource> m_FxSource = new System.Collections.Generic.List<AudioSource>();
    static readonly System.Random m_VariantRandom = new System.Random();

    internal static void Init(GameObject Obj)
    {
        m_Obj = Obj;
        m_FxSource.Clear();
        m_MusicSource = Obj.AddComponent<AudioSource>();
    }

    // Plays a variant of the effect Key (SubNum -1: any) on its channel; without Reset it waits for the channel.
    // Returns the variant, or -1 when the effect has no clip.
    internal static int Play(string Key, bool Reset, int Pan, int SubNum, int Channel, float Volume)
    {
        string Clips = CGameSys.m_pFxSection != null ? CGameSys.m_pFxSection.GetString(Key, null, true) : null;
        if (string.IsNullOrEmpty(Clips)) return -1;
        string[] Variant = Clips.Split(';');
        if (SubNum < 0 || SubNum >= Variant.Length) SubNum = m_VariantRandom.Next(Variant.Length);
        if (!CGameSys.m_SoundFx || m_Obj == null) return SubNum;

        AudioClip Clip = Resources.Load<AudioClip>("Sound/" + Variant[SubNum].Trim());
        if (Clip == null) return SubNum;
        Channel = Mathf.Max(0, Channel);
        while (m_FxSource.Count <= Channel) m_FxSource.Add(m_Obj.AddComponent<AudioSource>());
        AudioSource Source = m_FxSource[Channel];
        if (!Reset && Source.isPlaying) return SubNum;
        Source.clip = Clip;
        Source.panStereo = Mathf.Clamp(Pan / 64f, -1f, 1f);
        Source.volume = Volume * CToo.m_Ini.GetFloat("Sound", "FxVolume", 1f);
        Source.Play();
        m_LastPlayedClip = Clip;
        return SubNum;
    }

    internal static void PlayMusic(string Path, bool Loop)
    {
        AudioClip Clip = Resources.Load<AudioClip>(Path);
        if (Clip == null || m_MusicSource == null) return;
        if (Loop && m_MusicSource.clip == Clip && m_MusicSource.isPlaying) return;     // already on
        m_MusicSource.clip = Clip;
        m_MusicSource.loop = Loop;
        m_MusicSource.volume = CToo.m_Ini.GetFloat("Sound", "MusicVolume", 1f);
        m_MusicSource.Play();
    }

    internal static void StopMusic()
    {
        if (m_MusicSource != null) m_MusicSource.Stop();
    }
}
