/*
 * Single music and sound-effect player reached through the static ins, which OnEnable sets along
 * with the inspector volumes used as each source's "on" volume. SetMusic plays an optional intro
 * once, then WaitForNextSong swaps to the looping clip after the intro's length; currentTrack and
 * nextSong carry that state between the two. Mute settings live in PlayerPrefs under the
 * AUDIO_TYPES names, where 0 means enabled.
 */
using UnityEngine;
using System.Collections;

public class AudioPlayer : MonoBehaviour {

    public enum AUDIO_TYPES { MUSIC, SFX }

    public static AudioPlayer ins;

    public AudioSource MusicSource;
    public AudioSource SFXSource;

    float defaultMusicVolume = 1;
    float defaultSFXVolume = 1;

    AudioGroup currentTrack = new AudioGroup();
    Coroutine nextSong;

    private void OnEnable()
    {
        ins = this;

        if(MusicSource != null) defaultMusicVolume = MusicSource.volume;
        if (SFXSource != null) defaultSFXVolume = SFXSource.volume;
    }

    public void SetMusic(AudioClip loopingClip, AudioClip introClip = null)
    {
        // Asking for the loop that is already set returns without restarting, even when the intro
        // differs.
        if(currentTrack.LoopingClip != null && currentTrack.LoopingClip == loopingClip)
        {
            return;
        }

        if (IsMusicEnabled == true)
        {
            MusicSource.volume = defaultMusicVolume;
        }
        else
        {
            MusicSource.volume = 0;
        }

        currentTrack.IntroClip = introClip;
        currentTrack.LoopingClip = loopingClip;

        if (currentTrack.IntroClip == null)
        {
            MusicSource.clip = loopingClip;
            MusicSource.loop = true;
        }
        else
        {
            MusicSource.clip = introClip;
            MusicSource.loop = false;
        }


        MusicSource.Play();

        // Stops a pending swap from an earlier track so it cannot replace this track's music.
        if (nextSong != null)
            StopCoroutine(nextSong);

        if (currentTrack.IntroClip != null)
        {
            float timer = introClip.length;
            nextSong = StartCoroutine(WaitForNextSong(timer));
        }
    }

    IEnumerator WaitForNextSong(float timer)
    {
        // A realtime wait keeps the swap tied to the intro's length even when Time.timeScale
        // changes.
        yield return new WaitForSecondsRealtime(timer);

        if(currentTrack != null && currentTrack.LoopingClip != null)
        {
            MusicSource.Stop();

            MusicSource.clip = currentTrack.LoopingClip;
            MusicSource.loop = true;
            MusicSource.Play();
        }
    }

    public class AudioGroup
    {
        public AudioClip IntroClip;
        public AudioClip LoopingClip;
    }

    public bool IsMusicEnabled
    {
        get
        {
            // A missing key reads as 0, so music starts enabled; ToggleMusic writes 1 to mute it.
            return PlayerPrefs.GetInt(AUDIO_TYPES.MUSIC.ToString(), 0) == 0;
        }
    }

    public bool IsSFXEnabled
    {
        get {
            return PlayerPrefs.GetInt(AUDIO_TYPES.SFX.ToString(), 0) == 0;
        }
    }

    public void ToggleMusic()
    {
        // Flips the stored flag from 0 to 1 or from any nonzero value to 0, then applies the
        // matching volume at once.
        PlayerPrefs.SetInt(AUDIO_TYPES.MUSIC.ToString(), PlayerPrefs.GetInt(AUDIO_TYPES.MUSIC.ToString(), 0) != 0 ? 0 : 1);
        if (IsMusicEnabled == true)
        {
            MusicSource.volume = defaultMusicVolume;
        }
        else
        {
            MusicSource.volume = 0;
        }
    }

    public void ToggleSFX()
    {
        PlayerPrefs.SetInt(AUDIO_TYPES.SFX.ToString(), PlayerPrefs.GetInt(AUDIO_TYPES.SFX.ToString(), 0) != 0 ? 0 : 1);
        if(IsSFXEnabled == true)
        {
            SFXSource.volume = defaultSFXVolume;
        }
        else
        {
            SFXSource.volume = 0;
        }
    }
    
    public void PlaySFX(AudioClip clip, float pitchRandomness = 0)
    {
        if (IsSFXEnabled)
        {
            // With pitchRandomness 0.2 the pitch lands between 0.8 and 1.2, and it stays on
            // SFXSource until the next call.
            SFXSource.pitch = 1 + UnityEngine.Random.Range(-pitchRandomness, pitchRandomness);
            SFXSource.PlayOneShot(clip, 2f);
        }
    }

    public void PlaySFX(string path, float pitchRandomness = 0)
    {
        PlaySFX(Resources.Load(path) as AudioClip, pitchRandomness);
    }

    public void PlaySFXDelayed(AudioClip clip, float delay, float pitchRandomness = 0)
    {
        // The enabled check runs both now and again inside PlaySFX when the delay ends.
        if (IsSFXEnabled)
        {
            StartCoroutine(_PlaySFXDelayed(clip, delay, pitchRandomness));
        }
    }

    IEnumerator _PlaySFXDelayed(AudioClip clip, float delay, float pitchRandomness = 0)
    {
        yield return new WaitForSeconds(delay);
        PlaySFX(clip, pitchRandomness);
    }
}
