// The zodiac stages and the tutorial: stage select, stage lobby, "Stage01".."Stage12" and "Tutorial",
// played with the player's commands (taps found as the `objects` command finds blocks).
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>
/// Every test builds its own Game and disposes it through using; the helpers chain: NewGame sets
/// the saved prefs, ToStageLobby walks the menus, and ToStage starts a stage from that lobby.
/// </summary>
public class StageTests
{
    /// <summary>A returning player past the tutorial (same blocks every run), with these saved prefs.</summary>
    static Game NewGame(int coins = 0, int maxStage = 1, string progress = null, bool crt = true, string items = null)
    {
        // The pref writes go in as beforeBoot, so they are in place before the game starts. The
        // CRTEffect write goes through more; crt is true by default, so stage tests see the CRT
        // noise unless they pass false.
        return new Game(beforeBoot: Returning(items: items, coins: coins, maxStage: maxStage, progress: progress, seed: 6,
            more: () => ObscuredPrefs.SetBool("CRTEffect", crt)));
    }

    /// <summary>Lobby menu, stage select, the stage lobby of stage n.</summary>
    static Game ToStageLobby(Game g, int stage)
    {
        // Each 1.5 s wait lets a scene load finish before the next click is sent into it; the
        // stage number is passed as the argument of GoToStage.
        g.ToMenu().Do("click LobbyManager.GoToStageSelect", "wait 1.5", "click StageSelectManager.GoToStage " + stage, "wait 1.5");
        // Checks that the lobby was reached before any caller clicks in it.
        Assert.Equal("04_StageLobby", g.Scene);
        return g;
    }

    /// <summary>The stage lobby's clicks, then GoToStage: through "Loading" into the stage.</summary>
    static GameManager ToStage(Game g, int stage, params string[] lobbyClicks)
    {
        // Callers give only the method and its argument: "SelectItem 0" is sent as "click
        // StageLobbyManager.SelectItem 0".
        ToStageLobby(g, stage).Do(lobbyClicks.Select(c => "click StageLobbyManager." + c).ToArray());
        g.Do("click StageLobbyManager.GoToStage", "wait 1.2");
        // The scene name is zero-padded: stage 1 gives "Stage01" and stage 11 gives "Stage11".
        Assert.Equal("Stage" + stage.ToString("00"), g.Scene);
        // The stage's GameManager gives callers its beat notes, gauges and score.
        return g.Find<GameManager>();
    }

    /// <summary>Links the blocks of this colour on the beat (once there are enough) while a pair of beat notes is about to
    /// meet (closer than 100, not met yet: the beat lasts 20 frames more; the game takes a tap while a pair is closer than
    /// 150); false if none came in 10 s.</summary>
    static bool Link(Game g, Image[] notes, string colour)
    {
        // Both conditions are checked in the same poll. WaitFor gives false on a timeout, and Link
        // passes that on so the caller's Assert.True fails.
        if (!g.WaitFor(() => Taps(colour).Count() >= LinkLength[colour] && OnBeat(notes, 100f, 0.01f), 10f)) return false;
        // Taps are found again after the wait, so they match the blocks of this moment. Only the
        // first LinkLength[colour] are sent, in one Do.
        g.Do(Taps(colour).Take(LinkLength[colour]).ToArray());
        return true;
    }

    /// <summary>
    /// A stage scene has a GameManager; otherwise the TutorialManager's flag is read, so this is
    /// only called in one of those two scenes.
    /// </summary>
    static bool Fever()
    {
        GameManager m = (GameManager)UnityEngine.Object.FindObjectOfType(typeof(GameManager));
        return m != null ? m.feverMode : ((TutorialManager)UnityEngine.Object.FindObjectOfType(typeof(TutorialManager))).feverMode;
    }

    /// <summary>Plays until done: on each beat links a colour there are enough blocks of, the longest link first, the
    /// colours taking turns (as fever wants); out of fever an item block is linked after a red one.</summary>
    static void Play(Game g, Image[] notes, Func<bool> done, float seconds)
    {
        // The colour of the previous link, so the next pick puts a different colour first.
        string last = null;
        // The deadline is on Time.time, the game clock. The loop also stops as soon as done()
        // holds.
        for (float end = Time.time + seconds; Time.time < end && !done();)
        {
            // A 1 s wait with no beat only retries. Checking done() again skips tapping once the
            // goal is met.
            if (!g.WaitFor(() => OnBeat(notes, 100f, 0.01f) || done(), 1f) || done()) continue;
            // TapOn gives null when there is no such block, so both blocks must be present. They
            // are looked up again and sent in one Do: red first, then the item.
            if (TapOn("ITEM_") != null && TapOn("R") != null && !Fever()) { g.Do(TapOn("R"), TapOn("ITEM_")); continue; }
            // false sorts before true, so every colour but last comes first, then the longest
            // link. Example: after a yellow link, Y goes to the end, and the first of the others
            // with at least LinkLength[c] taps wins.
            string colour = LinkLength.Keys.OrderBy(c => c == last).ThenByDescending(c => LinkLength[c]).FirstOrDefault(c => Taps(c).Count() >= LinkLength[c]);
            // No colour has enough blocks yet: wait a quarter second for more, rather than tap.
            if (colour == null) { g.Do("wait 0.25"); continue; }
            g.Do(Taps(colour).Take(LinkLength[colour]).ToArray());
            last = colour;
        }
        // On a timeout the message names the active scene and lists every block (Taps(null), any
        // colour).
        Assert.True(done(), "not done in " + seconds + " s; " + Engine.ActiveScene + ", blocks " + string.Join(",", Taps(null)));
    }

    [Fact]
    public void TutorialTeachesTheLinksUpToFeverAndTheFirstClearUnlocksAriesAndPays1000Coins()
    {
        using Game g = new Game(beforeBoot: () => UnityEngine.Random.InitState(6));
        // A tap on the intro sends a player with no saved prefs to the tutorial.
        g.ToIntro().Do("tap 360 640");
        Assert.True(g.WaitFor(() => g.Scene == "Tutorial", 5f));
        TutorialManager t = g.Find<TutorialManager>();
        Assert.True(g.WaitFor(() => Taps(null).Count() == 1, 15f));               // the first step: one yellow block
        Assert.Single(Taps("Y"));
        // Two runs of Play: the first stops at fever, the second at game over.
        Play(g, t.movingNote, () => (bool)t.feverMode, 120f);                   // the steps, up to fever
        Play(g, t.movingNote, () => (bool)t.gameOver, 60f);
        Assert.Equal(1, (int)ItemManager.Instance.GetItem(0).level);
        // Twelve two-digit item levels; the first, item 0, is now 01.
        Assert.Equal("01:00:00:00:00:00:00:00:00:00:00:00", ObscuredPrefs.GetString("ItemLevel"));
        // The waits let the clear popup and then the next panel appear before their buttons are
        // clicked.
        g.Do("wait 2.5", "click TutorialManager.GameClearNext", "wait 1");
        Assert.Equal(1000, ObscuredPrefs.GetInt("Coin"));
        g.Do("wait 3", "click TutorialManager.Home", "wait 1.5");
        Assert.Equal("02_Lobby", g.Scene);
    }

    [Fact]
    public void StageSelectLocksTheStagesAfterTheFirstNotClearedAndOpensTheChosenStageLobby()
    {
        using Game g = NewGame(maxStage: 2, progress: "1.00:0.40:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00");
        g.ToMenu().Do("click LobbyManager.GoToStageSelect", "wait 1.5");
        StageSelectManager s = g.Find<StageSelectManager>();
        // A stage is open when the Button on its image is enabled.
        bool[] open = s.stageImage.Select(i => i.GetComponent<Button>().enabled).ToArray();
        // The first two stages are open, up to MaxStage 2, and all later ones are locked.
        Assert.Equal(new[] { true, true }, open.Take(2));
        Assert.All(open.Skip(2), Assert.False);
        // The crown needs 1.00: stage 1 has one, stage 2 at 0.40 has none.
        Assert.True(s.stageClearCrown[0].activeSelf);
        Assert.False(s.stageClearCrown[1].activeSelf);
        // The total bar is the sum of the progress values: 1.00 + 0.40 = 1.4.
        Assert.Equal(1.4f, s.totalProgressRateBar.value, 3);
        g.Do("click StageSelectManager.GoToStage 2", "wait 1.5");
        Assert.Equal("04_StageLobby", g.Scene);
        Assert.Equal("Taurus", g.Find<StageLobbyManager>().stageTitle.text);
        // Choosing stage 2 also selects its music, number 2.
        Assert.Equal(2, SoundManager.Instance.selectedBGM);
    }

    [Fact]
    public void StageLobbyPicksItemsBuysBoostsChangesStageByDragAndPaysWhenTheStageStarts()
    {
        using Game g = NewGame(coins: 2500, maxStage: 3, items: "01:00:01:00:00:00:00:00:00:00:00:00");
        ToStageLobby(g, 1).Do("drag 600 640 100 640", "wait 1.5");          // a drag left: the next stage
        StageLobbyManager l = g.Find<StageLobbyManager>();
        Assert.Equal("Taurus", l.stageTitle.text);
        // The first drag right goes back to Aries; the second one has no earlier stage to go to.
        g.Do("drag 100 640 600 640", "wait 1.5", "drag 100 640 600 640", "wait 1.5");
        Assert.Equal("Aries", g.Find<StageLobbyManager>().stageTitle.text);   // no stage before the first
        // Back to Taurus, stage 2, for the rest of the test.
        g.Do("drag 600 640 100 640", "wait 1.5");
        l = g.Find<StageLobbyManager>();
        string lobby = "click StageLobbyManager.";
        // Item 1 is not owned, so its click does nothing; the second click on item 0 deselects it.
        g.Do(lobby + "SelectItem 0", lobby + "SelectItem 1", lobby + "SelectItem 2", lobby + "SelectItem 0");
        Assert.Equal("2:-1:-1", ObscuredPrefs.GetString("SelectedItem"));     // item 1 is not owned; item 0 off again
        // With 2500 coins, two disposables are bought and 500 is left; the third is refused.
        g.Do(lobby + "SelectDisposable 0", lobby + "SelectDisposable 1", lobby + "SelectDisposable 2");
        Assert.Equal("X500", l.userCoinText.text);                            // not enough coins for a third
        // The saved coins are unchanged in the lobby; the price is only taken when the stage
        // starts.
        Assert.Equal(2500, (int)User.Instance.GetUserCoin());
        g.Do(lobby + "GoToStage", "wait 1.2");
        Assert.Equal("Stage02", g.Scene);
        Assert.Equal(500, ObscuredPrefs.GetInt("Coin"));
        GameManager m = g.Find<GameManager>();
        // The two disposables bought show up as 150 max HP and three fever shields. Disposable 2,
        // the potion, was not bought, so its button is off.
        Assert.Equal(150f, m.hpGage.maxValue);                                 // HP x1.5
        Assert.Equal(3, (int)m.feverShieldCount);
        Assert.False(m.hpPotion.interactable);
    }

    [Fact]
    public void PlayingAStageLinksColoursScoresCostsHpForAWrongColourFiresItemsRotatesAndHeals()
    {
        using Game g = NewGame(coins: 1000, maxStage: 1, items: "10:00:00:00:00:00:00:00:00:00:00:00");
        GameManager m = ToStage(g, 1, "SelectItem 0", "SelectDisposable 2");
        GameBlockManager b = g.Find<GameBlockManager>();
        Assert.Equal(0.1f, CRTManager.Instance.noise.alpha, 3);              // the CRT setting is on
        Assert.True(m.hpPotion.interactable);
        Assert.True(Link(g, m.movingNote, "Y"));
        // A yellow link with combo 1 scores 10.
        Assert.Equal(10, (int)m.score);
        Assert.True(Link(g, m.movingNote, "R"));
        // Red scores 20, times combo 2, so the total is 10 + 40 = 50.
        Assert.Equal(10 + 20 * 2, (int)m.score);                              // 20 x combo 2
        Assert.Equal(2, b.combo.Count);

        // A red and a yellow block must both exist while a pair of notes is about to meet.
        Assert.True(g.WaitFor(() => TapOn("R") != null && TapOn("Y") != null && OnBeat(m.movingNote, 100f, 0.01f), 10f));
        float hp = m.hpGage.value;
        g.Do(TapOn("R"), TapOn("Y"));                                         // red, then yellow: wrong
        Assert.Equal("INCORRECT", m._missSizeRed.text);
        // Worked example: from 80 HP, a wrong link costs 10, the yellow then links alone (+4), and
        // 4 frames of drain at 8/60 each remove 0.53, giving 73.47.
        Assert.Equal(hp - 10f + 4f - 4 * 8f / 60f, m.hpGage.value, 0.01);     // -10, then the yellow alone links (+4)

        // Plays until the game prints "Aries", the effect of the item block linked after a red
        // one.
        Play(g, m.movingNote, () => g.Printed("Aries"), 60f);               // red + an Aries item: its effect
        // Fever must be over before the rotation is checked.
        Assert.True(g.WaitFor(() => !m.feverMode, 20f));
        float angle = b.blockSet.eulerAngles.y;
        // A horizontal drag near the bottom of the screen turns the block set about its y axis.
        g.Do("drag 700 100 500 100");
        Assert.NotEqual(angle, b.blockSet.eulerAngles.y);
        g.Do("wait 4");
        hp = m.hpGage.value;
        g.Do("click GameManager.HpPotion");
        // The potion can be used only once; afterwards its button is disabled.
        Assert.Equal(hp + 30f - 8f / 60f, m.hpGage.value, 0.01);                // 30 % of 100, less a frame of drain
        Assert.False(m.hpPotion.interactable);
    }

    [Fact]
    public void ClearingAStageOpensTheNextShowsItPaysAndGoesOn()
    {
        using Game g = NewGame(maxStage: 1);
        GameManager m = ToStage(g, 1);
        // Plays until the song ends; HP still above zero means a clear, not a game over.
        Play(g, m.movingNote, () => (bool)m.musicEnd, 80f);
        Assert.True(m.hpGage.value > 0);
        Assert.True(g.WaitFor(() => m.resultNextButton.activeSelf, 12f));
        Assert.Equal(1f, m.gameClearPopup.alpha);
        // The next stage and the item it unlocks are both named Taurus.
        Assert.Equal("Taurus", m.clearNextStageName.text);
        Assert.Equal("Taurus", m.clearNextItemName.text);
        Assert.Equal(2, ObscuredPrefs.GetInt("MaxStage"));
        // Stage 1 is now saved at 1.00 and stage 2 at 0.00.
        Assert.StartsWith("1.00:0.00", ObscuredPrefs.GetString("StageProgress"));
        Assert.True(m.resultNextButton.activeSelf);
        g.Do("click GameManager.GameClearNext", "wait 4");
        Assert.Equal(1f, m.resultPopup.alpha);
        Assert.True(m.rewardCoin > 0);
        // The game started with 0 coins, so the saved coins equal the reward.
        Assert.Equal((int)m.rewardCoin, ObscuredPrefs.GetInt("Coin"));
        g.Do("click GameManager.NextStage", "wait 1.2");
        Assert.Equal("04_StageLobby", g.Scene);
        Assert.Equal("Taurus", g.Find<StageLobbyManager>().stageTitle.text);
    }

    [Fact]
    public void FailingAStageSavesTheShareOfTheSongPlayedAndPaysTheResult()
    {
        using Game g = NewGame(maxStage: 1);
        GameManager m = ToStage(g, 1);
        // After one link nothing more is tapped, so the drain takes HP to zero within 20 s.
        Assert.True(Link(g, m.movingNote, "Y"));
        Assert.True(g.WaitFor(() => (bool)m.gameOver, 20f));
        Assert.Equal(0f, m.hpGage.value);
        Assert.True(CRTManager.Instance.noise.alpha > 0.5f);                    // the game-over noise
        float progress = User.Instance.GetStageProgress(0);
        Assert.InRange(progress, 0.2f, 0.35f);                                // some 15 s of a 60 s song
        // The saved string holds the same share, rounded to two decimals, as its first field.
        Assert.StartsWith(progress.ToString("0.00"), ObscuredPrefs.GetString("StageProgress"));
        // A game over unlocks no new stage.
        Assert.Equal(1, ObscuredPrefs.GetInt("MaxStage"));
        g.Do("wait 3.5");
        Assert.Equal(1f, m.resultPopup.alpha);
        // A failed stage still pays a reward of 3 coins, and it is saved.
        Assert.Equal("COIN 3", m.resultCoinText.text);
        Assert.Equal(3, ObscuredPrefs.GetInt("Coin"));
        g.Do("click GameManager.Retry", "wait 1.2");
        Assert.Equal("04_StageLobby", g.Scene);
    }

    [Fact]
    public void PauseStopsTimeAndMusicSavesTheSoundSettingsAndTheAppGoingAwayPausesToo()
    {
        using Game g = NewGame(maxStage: 1);
        GameManager m = ToStage(g, 1);
        // Pausing is tested only once the music plays and a block is on the board.
        Assert.True(g.WaitFor(() => SoundManager.Instance.bgmAudio.isPlaying && TapOn(null) != null, 10f));
        g.Do("click GameManager.Pause", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);
        Assert.False(SoundManager.Instance.bgmAudio.isPlaying);
        float hp = m.hpGage.value;
        g.Do("click GameManager.BGM", "click GameManager.Sound", "wait 1");
        // A full second in the pause costs no HP: the drain runs on scaled time.
        Assert.Equal(hp, m.hpGage.value);
        Assert.False(ObscuredPrefs.GetBool("SoundBGM"));
        Assert.False(ObscuredPrefs.GetBool("SoundFX"));
        // The button label uses a rich-text colour tag to show OFF.
        Assert.Equal("BGM <color=red>OFF</color>", m.bgmText.text);
        // Escape leaves the pause: time, music and the drain all resume.
        g.Do("key Escape", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SoundManager.Instance.bgmAudio.isPlaying);
        Assert.True(m.hpGage.value < hp);

        // The app going to the background pauses the game, and coming back leaves it paused, with
        // timeScale still at 0.
        g.Do("pause", "resume", "wait 0.1");
        Assert.Equal(0f, Time.timeScale);
        g.Do("click GameManager.Home", "wait 1.2");                           // home from the pause: the share played is kept
        Assert.Equal("03_StageSelect", g.Scene);
        // Leaving through Home sets timeScale back to 1, so the next scene is not frozen.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(User.Instance.GetStageProgress(0) > 0f);
    }

    [Fact]
    public void WatchingAnAdOnTheResultMultipliesTheCoins()
    {
        using Game g = NewGame(maxStage: 1, crt: false);
        GameManager m = ToStage(g, 1);
        Assert.Equal(0f, CRTManager.Instance.noise.alpha);                     // the CRT setting is off
        Assert.True(Link(g, m.movingNote, "R"));
        Assert.True(g.WaitFor(() => (bool)m.gameOver, 20f));
        // With CRT off, a game over adds no noise either, unlike the 0.5 alpha seen when CRT is
        // on.
        Assert.Equal(0f, CRTManager.Instance.noise.alpha);
        g.Do("wait 3.5");
        int coins = ObscuredPrefs.GetInt("Coin");
        Assert.Equal((int)m.rewardCoin, coins);
        // Output gives the lines the game printed during this command.
        var shown = g.Output("click GameManager.ViewAds");
        Assert.Contains(shown, l => l.StartsWith("ad shown"));
        Assert.True(m.resultAD.activeSelf);
        // The total is the number after the "TOTAL " prefix in the label.
        int total = int.Parse(m.resultAdsText2.text.Substring("TOTAL ".Length));
        Assert.True(total > coins);
        Assert.Equal(total, ObscuredPrefs.GetInt("Coin"));
        g.Do("click GameManager.MyItem", "wait 1.2");
        Assert.Equal("09_MyItem", g.Scene);
    }

    [Fact]
    public void AnOffBeatTapIsAMissAndALinkOfTheBannedColourCostsHpInsteadOfScoring()
    {
        using Game g = NewGame(maxStage: 12, progress: "1.00:1.00:1.00:1.00:1.00:1.00:1.00:1.00:1.00:1.00:1.00:0.00");
        GameManager m = ToStage(g, 11);                                      // bans Y, R, G, B in turn
        GameBlockManager b = g.Find<GameBlockManager>();
        // A green block tapped while no pair of notes is close.
        Assert.True(g.WaitFor(() => TapOn("G") != null && !OnBeat(m.movingNote), 10f));
        float hp = m.hpGage.value;
        g.Do(TapOn("G"));                                                     // off the beat: a miss
        Assert.Equal("MISS", m._missSizeRed.text);
        Assert.Empty(b.selectedBlockLists);
        // Two frames of drain at 8/60 each: the miss itself costs nothing.
        Assert.Equal(hp - 2 * 8f / 60f, m.hpGage.value, 0.01);               // no HP lost but the drain

        Assert.True(g.WaitFor(() => m.banBlock == Block.Y, 10f));
        g.Do("wait 0.1");
        // While a colour is banned, linking the other colours is worth 10 % more.
        Assert.Equal("SCORE+10.00%", m.scorePlusRateText.text);
        int score = m.score;
        Assert.True(g.WaitFor(() => TapOn("Y") != null && OnBeat(m.movingNote, 100f, 0.01f), 10f));
        hp = m.hpGage.value;
        g.Do(TapOn("Y"));
        Assert.Equal("INCORRECT", m._missSizeRed.text);
        // A banned colour costs 10 HP plus two frames of drain, and adds no score.
        Assert.Equal(hp - 10f - 2 * 8f / 60f, m.hpGage.value, 0.01);
        Assert.Equal(score, (int)m.score);
        Assert.True(Link(g, m.movingNote, "R"));
        Assert.Equal(score + 22, (int)m.score);                               // 20 x 1.1 for the ban
    }

    [Fact]
    public void TenLinksOfAlternatingColoursStartFeverWhichStopsTheHpDrainAndEnds()
    {
        using Game g = NewGame(maxStage: 5, progress: "1.00:1.00:1.00:1.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00:0.00");
        GameManager m = ToStage(g, 5);                                       // all four colours, no bans
        Play(g, m.movingNote, () => (bool)m.feverMode, 30f);
        float hp = m.hpGage.value;
        g.Do("wait 1");
        // No HP is lost over a second of fever.
        Assert.Equal(hp, m.hpGage.value);
        int score = m.score;
        // Tap taps any block for 2 s, on or off the beat.
        g.Tap(null, seconds: 2f);                                             // any block, any time: yellow x3
        Assert.True(m.score > score);
        Assert.True(g.WaitFor(() => !m.feverMode, 20f));
        // Once fever ends, the drain starts again within 3 s.
        Assert.True(g.WaitFor(() => m.hpGage.value < hp, 3f));
    }
}
