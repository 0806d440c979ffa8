/*
 * Picks, persists and plays the lobby background track. On Start the saved selection is loaded
 * from ObscuredPrefs, or 13 is stored when none exists. PrevBGM and NextBGM step the selection
 * through a cycle bounded by the user's max stage plus the value 13. Each change is written back
 * to the same "SelectBGM" key before BGMInit replays the track and refreshes its label.
 */
using UnityEngine;

public class VSLobbySoundManager : Singleton<VSLobbySoundManager>
{
    // Audio
    public AudioClip bgm;

    private void Start()
    {
        AudioSetting();
    }

    private void AudioSetting()
    {
        // Without a saved key, 13 is both used now and saved, so later launches read it back.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("SelectBGM"))
        {
            Singleton<SoundManager>.Instance.selectedBGM = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectBGM");
        }
        else
        {
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", 13);
        }
        BGMInit();
    }

    private void BGMInit()
    {
        Singleton<SoundManager>.Instance.BGMPlay(false, true);
        // The label shows the track name localized by country index, plus its BPM. For example:
        // "{name} - 120 BPM".
        Singleton<VSLobbyManager>.Instance.bgmInfoText.text = string.Format("{0} - {1} BPM", Singleton<StringManager>.Instance.stringList[Singleton<SoundManager>.Instance.GetBGMInfo().name][(int)Singleton<AppInfomation>.Instance.countryIndex], Singleton<SoundManager>.Instance.GetBGMInfo().BPM);
    }

    public void PrevBGM()
    {
        // 13 wraps to the max stage, other values above 0 go down by one, and 0 wraps back to 13.
        if (Singleton<SoundManager>.Instance.selectedBGM == 13)
        {
            Singleton<SoundManager>.Instance.selectedBGM = (int)Singleton<User>.Instance.GetMaxStage();
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM > 0)
        {
            Singleton<SoundManager>.Instance.selectedBGM--;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == 0)
        {
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        BGMInit();
    }

    public void NextBGM()
    {
        // Moves up while below both 13 and the max stage. At the max stage it jumps to 13, and
        // from 13 it wraps to 0. With max stage 3, the order is 0,1,2,3,13,0.
        if (Singleton<SoundManager>.Instance.selectedBGM < 13 && Singleton<SoundManager>.Instance.selectedBGM < (int)Singleton<User>.Instance.GetMaxStage())
        {
            Singleton<SoundManager>.Instance.selectedBGM++;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == (int)Singleton<User>.Instance.GetMaxStage())
        {
            Singleton<SoundManager>.Instance.selectedBGM = 13;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        else if (Singleton<SoundManager>.Instance.selectedBGM == 13)
        {
            Singleton<SoundManager>.Instance.selectedBGM = 0;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("SelectBGM", Singleton<SoundManager>.Instance.selectedBGM);
        }
        BGMInit();
    }
}
