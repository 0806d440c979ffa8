/*
 * Keeps background music, a fever track and sound effects on three AudioSources that survive scene
 * loads, with mute flags read from ObscuredPrefs (or seeded there on first run) in Awake.
 * AudioSetting applies those flags to every AudioSource it finds. Music changes go through a
 * coroutine that cross-fades with DOTween over the shared timer, and fever playback fades the main
 * track out while the fever track fades in. selectedBGM indexes both bgms and bgmsInfo, so it must
 * hold a valid index before the parameterless BGMPlay or GetBGMInfo is called.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class SoundManager : Singleton<SoundManager>
{
    public struct BGMInfo
    {
        public string name;
        public float BPM;

        public BGMInfo(string _name, float _BPM)
        {
            name = _name;
            BPM = _BPM;
        }
    };

    public AudioSource bgmAudio;
    public AudioSource feverAudio;
    public AudioSource fxAudio;
    AudioSource[] sources;

    public AudioClip[] bgms;
    public AudioClip button;

    [System.NonSerialized]
    public bool soundFX = true, soundBGM = true;

    /// <summary>
    /// Fade length in seconds shared by every fade below; the track-switch path also waits exactly
    /// this long before swapping clips.
    /// </summary>
    float timer = 0.15f;

    /// <summary>
    /// -1 means no track chosen; BGMPlay() and GetBGMInfo index arrays with it directly, so they
    /// throw until it is set.
    /// </summary>
    public int selectedBGM = -1;
    /// <summary>
    /// Parallel to bgms by index, e.g. selectedBGM 13 reads the entry with 115 BPM.
    /// </summary>
    public BGMInfo[] bgmsInfo = new BGMInfo[]
    {
        new BGMInfo("Tutorial", 128f),
        new BGMInfo("ARIES", 128f),
        new BGMInfo("TAURUS", 128f),
        new BGMInfo("GEMINI", 128f),
        new BGMInfo("CANCER", 128f),
        new BGMInfo("LEO", 128f),
        new BGMInfo("VIRGO", 128f),
        new BGMInfo("LIBRA", 128f),
        new BGMInfo("SCORPIUS", 128f),
        new BGMInfo("SAGITTARIUS", 128f),
        new BGMInfo("CAPRICORNUS", 128f),
        new BGMInfo("AQUARIUS", 128f),
        new BGMInfo("PISCES", 128f),
        new BGMInfo("Challenge", 115f),
    };

    void Awake()
    {
        DontDestroyOnLoad(this);

        // On first run the key is absent, so the default true is written back; later runs read the
        // saved value.
        if (!ObscuredPrefs.HasKey("SoundBGM"))
        {
            soundBGM = true;
            ObscuredPrefs.SetBool("SoundBGM", true);
        }
        else
        {
            soundBGM = ObscuredPrefs.GetBool("SoundBGM");
        }

        if (!ObscuredPrefs.HasKey("SoundFX"))
        {
            soundFX = true;
            ObscuredPrefs.SetBool("SoundFX", true);
        }
        else
        {
            soundFX = ObscuredPrefs.GetBool("SoundFX");
        }

        // Runs after both flags are loaded so the saved settings, not the field defaults, decide
        // muting.
        AudioSetting();
    }

    #region BGM 제어
    public void AudioSetting()
    {
        if (soundFX)
        {
            // Only sources existing at call time are touched; sources created afterwards keep
            // their own mute state.
            sources = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i].mute = false;
            }
            fxAudio.mute = false;
        }
        else
        {
            sources = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i].mute = true;
            }
            fxAudio.mute = true;
        }

        // Must stay after the FX loop, which also set bgmAudio and feverAudio; this resets those
        // two so music muting follows soundBGM alone.
        if (soundBGM)
        {
            bgmAudio.mute = false;
            feverAudio.mute = false;
        }
        else
        {
            bgmAudio.mute = true;
            feverAudio.mute = true;
        }
    }

    /// <summary>
    /// Always passes restart false, so asking for the clip already loaded changes nothing.
    /// </summary>
    public void BGMPlay(AudioClip clip, bool loop = true)
    {
        bgmAudio.loop = loop;
        StartCoroutine(BGMPlayCoroutine(clip, false));
    }

    public void BGMPlay(bool restart = false, bool loop = true)
    {
        bgmAudio.loop = loop;
        StartCoroutine(BGMPlayCoroutine(bgms[selectedBGM], restart));
    }

    public void BGMStop()
    {
        // Cancels any running fade on bgmAudio so an earlier fade-in cannot fight this fade-out.
        bgmAudio.DOKill();
        bgmAudio.DOFade(0f, timer).SetEase(Ease.OutSine).OnComplete(() =>
        {
            bgmAudio.Stop();
        });
    }

    IEnumerator BGMPlayCoroutine(AudioClip clip, bool restart)
    {
        // A null clip fades out and clears the source; with nothing loaded it does nothing.
        if (clip == null)
        {
            if (bgmAudio.clip != null)
            {
                bgmAudio.DOKill();
                bgmAudio.DOFade(0f, timer).SetEase(Ease.OutSine).OnComplete(() =>
                {
                    bgmAudio.clip = null;
                    bgmAudio.Stop();
                });
            }
        }
        else if ((bgmAudio.clip != clip) || restart)
        {
            bgmAudio.DOKill();
            if (bgmAudio.clip != null)
            {
                bgmAudio.DOFade(0f, timer).SetEase(Ease.OutSine);
                // The fade-out runs during this wait, so the new clip starts at volume 0 and fades
                // back up to 1.
                yield return new WaitForSeconds(timer);
                bgmAudio.clip = clip;
                bgmAudio.Play();
                bgmAudio.DOFade(1f, timer).SetEase(Ease.InSine);
            }
            else
            {
                bgmAudio.clip = clip;
                bgmAudio.Play();
                // With no previous clip, volume is forced to 0 so the fade-in starts silent.
                bgmAudio.volume = 0f;
                bgmAudio.DOFade(1f, timer).SetEase(Ease.InSine);
            }
        }
    }

    public void BGMPause()
    {
        if (bgmAudio.isPlaying)
        {
            bgmAudio.Pause();
        }
        else
        {
            bgmAudio.UnPause();
        }
    }

    public void FeverPlay()
    {
        feverAudio.Play();
        feverAudio.volume = 0f;
        feverAudio.DOFade(1f, timer).SetEase(Ease.InSine);
        // bgmAudio keeps playing at zero volume, which lets FeverStop fade it back up without
        // restarting it.
        bgmAudio.DOFade(0f, timer).SetEase(Ease.OutSine);
    }

    public void FeverStop()
    {
        bgmAudio.DOFade(1f, timer).SetEase(Ease.InSine);
        // The fever source is stopped only once its fade-out completes.
        feverAudio.DOFade(0f, timer).SetEase(Ease.OutSine).OnComplete(() =>
        {
            feverAudio.Stop();
        });
    }

    public void FeverPause()
    {
        if (feverAudio.isPlaying)
        {
            feverAudio.Pause();
        }
        else
        {
            feverAudio.UnPause();
        }
    }
    #endregion

    #region 효과음 제어
    //효과음 재생
    public void PlayOneShotFX(AudioClip clip, float volumeScale = 1f, float delay = 0f)
    {
        // With FX off the clip is dropped, not queued; Wait does not re-check soundFX, so a
        // delayed clip still plays if FX is turned off meanwhile.
        if (soundFX)
        {
            if (delay == 0f)
            {
                fxAudio.PlayOneShot(clip, volumeScale);
            }
            else
            {
                StartCoroutine(Wait(clip, volumeScale, delay));
            }
        }
    }

    IEnumerator Wait(AudioClip clip, float volumeScale, float delay)
    {
        yield return new WaitForSeconds(delay);
        fxAudio.PlayOneShot(clip, volumeScale);
    }

    //일정 시간동안 효과음 재생
    public void PlayTermFX(AudioClip clip, float time)
    {
        // Unlike PlayOneShotFX there is no soundFX check here; silence depends on fxAudio.mute set
        // by AudioSetting.
        StartCoroutine(FXLoop(clip, time));
    }

    IEnumerator FXLoop(AudioClip clip, float time)
    {
        fxAudio.clip = clip;
        fxAudio.loop = true;
        fxAudio.Play();

        yield return new WaitForSeconds(time);
        // Overlapping calls share fxAudio, so the first timer to end stops whatever clip a later
        // call started.
        fxAudio.Stop();
        fxAudio.clip = null;
        fxAudio.loop = false;
    }

    //모든 버튼의 효과음
    public void Click()
    {
        PlayOneShotFX(button);
    }

    #endregion

    public BGMInfo GetBGMInfo()
    {
        // Throws IndexOutOfRangeException while selectedBGM is still -1.
        return bgmsInfo[selectedBGM];
    }
}
