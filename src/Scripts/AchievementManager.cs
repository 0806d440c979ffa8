/*
 * Turns game events into achievement progress through Unity's Social API. Each public method
 * builds an ID and a 0–100 percentage and passes them to Report, which sends nothing unless a
 * local user is signed in. The object survives scene loads, so any scene can call it.
 */
using UnityEngine;

//구글 플레이 게임 업적 (로그인된 계정이 있을 때 Social로 진행도 보고)
public class AchievementManager : Singleton<AchievementManager>
{
    private const string welcomeID = "achievement_welcome_zodiac";
    private const string challengeID = "achievement_challenger";
    private const string itemID = "achievement_item_";          // + 별자리 이름 (레벨 10 = 100%)
    private const string clearStageID = "achievement_clear_";   // + 별자리 이름
    private static readonly string[] playTimeIDs = { "achievement_play_1_hour", "achievement_play_10_hours", "achievement_play_100_hours" };
    private static readonly int[] playTimeSeconds = { 3600, 36000, 360000 };

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    //Welcome Zodiac: 처음 게임을 시작
    public void Welcome()
    {
        Report(welcomeID, 100);
    }

    //닉네임을 만들고 도전 시작
    public void Challenge()
    {
        Report(challengeID, 100);
    }

    //아이템 강화
    public void Item(int itemIndex)
    {
        // Progress is item level times 10, so level 7 reports 70 and level 10 reports 100. The
        // item index is cast to ZODIAC to form the ID suffix.
        Report(itemID + ((ZODIAC)itemIndex).ToString(), (int)ItemManager.Instance.GetItem(itemIndex).level * 10);
    }

    //스테이지 클리어 (1 ~ 12)
    public void ClearStage(int stage)
    {
        Report(clearStageID + ((ZODIAC)(stage - 1)).ToString(), 100);
    }

    //누적 플레이 시간
    public void PlayTime()
    {
        int playTime = Manager.Instance.cumulativePlayTime;
        for (int i = 0; i < playTimeIDs.Length; i++)
        {
            // Each milestone gets its own capped percentage: 5400 seconds reports 100 for one
            // hour, 15 for ten hours and 1.5 for a hundred.
            Report(playTimeIDs[i], System.Math.Min(100.0, playTime * 100.0 / playTimeSeconds[i]));
        }
    }

    void Report(string id, double progress)
    {
        if (!Social.localUser.authenticated)
            return;

        Social.ReportProgress(id, progress, (bool success) =>
        {
            if (!success)
                Debug.Log("Achievement report failed: " + id);
        });
    }
}
