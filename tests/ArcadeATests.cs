// The arcade: the arcade select, the six mode lobbies, and NoMercy, SuddenDeath and DoubleStep
// played from their lobby to their result.
using System;
using System.Globalization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>
/// Every test starts from AtArcadeSelect, so each one runs on a fresh Game with its own data folder
/// and a seeded Random, and no coins, bests or lobby choices carry over between tests.
/// </summary>
public class ArcadeATests
{
    /// <summary>
    /// Scene and manager names are built from these entries: "06_" + mode + "Lobby", "Stage" + mode
    /// and mode + "LobbyManager", so a misspelt entry fails on the scene asserts.
    /// </summary>
    static readonly string[] Modes = { "Challenge", "NoMercy", "SuddenDeath", "DoubleStep", "OffBeat", "DontStop" };

    /// <summary>A returning player with a nickname, three stages open (items 0..2 at level 1) and some coins, at the arcade select.</summary>
    static Game AtArcadeSelect(int coins = 0, Action saved = null)
    {
        // Item levels are twelve two-digit fields split by colons, here 01 for items 0..2 and 00
        // for the rest. Seed 8 fixes the block colours, and saved runs after these prefs, so a
        // test can override ItemLevel or MaxStage through it.
        Game g = new Game(beforeBoot: Returning(items: "01:01:01:00:00:00:00:00:00:00:00:00", coins: coins, maxStage: 3, seed: 8, more: saved));
        g.ToMenu().Do("click LobbyManager.GoToArcadeSelect", "wait 1.5");
        Assert.Equal("05_ArcadeSelect", g.Scene);
        return g;
    }

    /// <summary>From the arcade select into the mode's lobby, then (after the clicks) through "Loading" into the mode.</summary>
    static void Start(Game g, string mode, params string[] lobbyClicks)
    {
        // Each lobby click gets the mode's manager in front, e.g. "SelectDisposable 1" in NoMercy
        // becomes "click NoMercyLobbyManager.SelectDisposable 1". These clicks run before
        // GoToStage, which is where the lobby test sees the boosts paid.
        g.Do("click ArcadeSelectManager.GoTo" + mode + "Lobby", "wait 1.5");
        g.Do(lobbyClicks.Select(c => "click " + mode + "LobbyManager." + c).ToArray());
        // 1.2 s takes the game through the Loading scene, which is still active 0.6 s after
        // GoToStage in the lobby test.
        g.Do("click " + mode + "LobbyManager.GoToStage", "wait 1.2");
        Assert.Equal("Stage" + mode, g.Scene);
    }

    [Fact]
    public void ArcadeSelectCyclesTheOpenSongsAndOpensEachModeLobby()
    {
        using Game g = AtArcadeSelect();
        Text info = g.Find<ArcadeSelectManager>().bgmInfoText;
        Assert.Equal("Challenge - 115 BPM", info.text);
        // The song starts on Challenge (13), so five NextBGM clicks wrap to 0, step through 1, 2
        // and 3 for the three open stages, and come back to 13.
        int[] next = new int[5];
        for (int i = 0; i < next.Length; i++) next[i] = g.Do("click ArcadeSelectSoundManager.NextBGM").Find<SoundManager>().selectedBGM;
        Assert.Equal(new[] { 0, 1, 2, 3, 13 }, next);                       // 0 tutorial, 1..3 the open stages, 13 challenge
        // From 13, PrevBGM steps back to 3, the last open stage. That choice is saved as SelectBGM
        // and shown as the song's name and tempo.
        g.Do("click ArcadeSelectSoundManager.PrevBGM");
        Assert.Equal(3, ObscuredPrefs.GetInt("SelectBGM"));
        Assert.Equal("Gemini - 128 BPM", info.text);
        foreach (string mode in Modes)
        {
            // Each lobby is entered and left again, and the song picked above must survive all six
            // round trips.
            g.Do("click ArcadeSelectManager.GoTo" + mode + "Lobby", "wait 1.5");
            Assert.Equal("06_" + mode + "Lobby", g.Scene);
            g.Do("click " + mode + "LobbyManager.GoToArcadeSelect", "wait 1.5");
            Assert.Equal("05_ArcadeSelect", g.Scene);
        }
        Assert.Equal("Gemini - 128 BPM", g.Find<ArcadeSelectManager>().bgmInfoText.text);  // the choice is kept
        g.Do("click ArcadeSelectManager.GoToLobby", "wait 1.5");
        Assert.Equal("02_Lobby", g.Scene);
    }

    [Fact]
    public void ModeLobbySelectsItemsAndBoostsAndPaysForThemWhenTheModeStarts()
    {
        using Game g = AtArcadeSelect(coins: 2500);
        // SelectItem toggles: 0 goes on, 5 is refused, 2 goes on, and 0 goes off again. That
        // leaves item 2 in the first slot and -1 in the two empty ones.
        g.Do("click ArcadeSelectManager.GoToDoubleStepLobby", "wait 1.5");
        string lobby = "click DoubleStepLobbyManager.";
        g.Do(lobby + "SelectItem 0", lobby + "SelectItem 5", lobby + "SelectItem 2", lobby + "SelectItem 0");
        Assert.Equal("2:-1:-1", ObscuredPrefs.GetString("SelectedItem"));    // item 5 is locked; item 0 off again
        // Boosts 0 and 2 are taken and boost 1 is not. 2500 − 1000 − 1000 leaves the 500 shown,
        // and unpicking boost 2 gives its 1000 back, so 1500.
        g.Do(lobby + "SelectDisposable 0", lobby + "SelectDisposable 2", lobby + "SelectDisposable 1");
        Text coin = g.Find<DoubleStepLobbyManager>().userCoinText;
        Assert.Equal("X500", coin.text);                                    // a third boost is more than 2500 coins
        g.Do(lobby + "SelectDisposable 2");
        Assert.Equal("X1500", coin.text);
        // The shown balance is only a preview: User's coins stay at 2500 until GoToStage pays for
        // the one boost kept.
        Assert.Equal(2500, (int)g.Find<User>().GetUserCoin());               // nothing paid yet
        g.Do(lobby + "GoToStage", "wait 1.2");
        Assert.Equal("StageDoubleStep", g.Scene);
        Assert.Equal(1500, ObscuredPrefs.GetInt("Coin"));
        DoubleStepManager m = g.Find<DoubleStepManager>();
        // The boost kept is boost 0, and its effect shows in the stage: HP 150, no fever shields
        // and the HP potion not usable.
        Assert.Equal(150f, m.hpGage.maxValue);                               // HP x1.5
        Assert.Equal(0, (int)m.feverShieldCount);
        Assert.False(m.hpPotion.interactable);
        Assert.Equal(2, (int)ItemManager.Instance.selectedItems.Single().itemIndex);

        foreach (string mode in Modes)                                      // each lobby starts its own mode
        {
            // Load jumps straight to the lobby. 0.6 s after GoToStage the game is still in
            // Loading, with the mode's stage as its target.
            g.Load("06_" + mode + "Lobby").Do("wait 1.5", "click " + mode + "LobbyManager.GoToStage", "wait 0.6");
            Assert.Equal("Loading", g.Scene);
            Assert.Equal("Stage" + mode, Manager.Instance.loadingSceneName);
        }
        g.Load("06_NoMercyLobby").Do("wait 1.5", "click NoMercyLobbyManager.GoToMyItem", "wait 1.5");
        Assert.Equal("09_MyItem", g.Scene);
    }

    [Fact]
    public void NoMercyEndsOnTheFirstMissOnceTheShieldsAreUsed()
    {
        using Game g = AtArcadeSelect(coins: 1000);
        // Boost 1 gives three fever shields and takes the 1000 coins, since the coins after the
        // run equal the reward alone.
        Start(g, "NoMercy", "SelectDisposable 1");
        NoMercyManager m = g.Find<NoMercyManager>();
        Assert.Equal(3, (int)m.feverShieldCount);
        g.Tap("Y", () => OnBeat(m.movingNote));
        int score = m.score;
        Assert.True(score > 0);
        // Each tap on a block off the beat spends one shield, 3 → 2 → 1 → 0, and the run goes on.
        for (int shields = 2; shields >= 0; shields--)
        {
            g.Tap(null, () => !OnBeat(m.movingNote));                    // a miss takes a shield
            Assert.Equal(shields, (int)m.feverShieldCount);
            Assert.False((bool)m.musicEnd);
        }
        // A fourth miss, with no shield left, ends the run.
        g.Tap(null, () => !OnBeat(m.movingNote));
        Assert.True((bool)m.musicEnd);
        // 3.5 s lets the result save the coins, the best, the total and the server's NoMercy board
        // (2).
        g.Do("wait 3.5");
        Assert.Equal((int)m.rewardCoin, ObscuredPrefs.GetInt("Coin"));
        Assert.Equal(score, ObscuredPrefs.GetInt("NoMercyScore"));
        Assert.Equal(score, ObscuredPrefs.GetInt("TotalScore"));
        Assert.Equal(score, g.ServerScore(2));

        // An ad on the result pays coins on top of the reward; Retry then goes back to the mode's
        // lobby.
        g.Do("click NoMercyManager.ViewAds");
        Assert.True(m.resultAD.activeSelf);
        Assert.True(ObscuredPrefs.GetInt("Coin") > m.rewardCoin);
        g.Do("click NoMercyManager.Retry", "wait 1.2");
        Assert.Equal("06_NoMercyLobby", g.Scene);
    }

    [Fact]
    public void SuddenDeathSpawnsTwoBlocksABeatAndEndsWhenTheBoardIsFull()
    {
        using Game g = AtArcadeSelect(saved: () => ObscuredPrefs.SetInt("NoMercyScore", 500));
        // A NoMercy best of 500 is saved before boot, so TotalScore after this run is 500 plus the
        // SuddenDeath score.
        Start(g, "SuddenDeath");
        SuddenDeathManager m = g.Find<SuddenDeathManager>();
        SuddenDeathBlockManager b = g.Find<SuddenDeathBlockManager>();
        // restBlockLists holds all 125 blocks before any lands. The wait is for the first spawn,
        // so the count starts with spawning under way.
        Assert.True(g.WaitFor(() => b.restBlockLists.Count < 125, 10f));
        int rest = b.restBlockLists.Count;
        // 4.25 beats take in four spawns of two blocks, hence 8. InvariantCulture writes the
        // seconds with a dot, as in the other wait commands, whatever the machine's culture.
        g.Do("wait " + ((float)m.beat * 4.25f).ToString(CultureInfo.InvariantCulture));
        Assert.Equal(8, rest - b.restBlockLists.Count);

        // Pause sets timeScale to 0, and no block leaves restBlockLists over the 2 s paused. A
        // second Pause sets timeScale back to 1.
        g.Do("click SuddenDeathManager.Pause", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);
        rest = b.restBlockLists.Count;
        g.Do("wait 2", "click SuddenDeathManager.Pause");
        Assert.Equal(rest, b.restBlockLists.Count);
        Assert.Equal(1f, Time.timeScale);

        g.Tap("Y");                                                         // off the beat is fine here
        int score = m.score;
        Assert.True(score > 0);
        // Once the board holds all 125 blocks in workBlockLists, the run is over.
        Assert.True(g.WaitFor(() => (bool)m.musicEnd, 40f));
        Assert.Equal(125, b.workBlockLists.Count);
        // Precision 0 compares after rounding to whole numbers, so the full board, not HP, ended
        // the run.
        Assert.Equal(100f, m.hpGage.value, 0);                              // HP never drained
        g.Do("wait 3.5");
        Assert.Equal((int)m.rewardCoin, ObscuredPrefs.GetInt("Coin"));
        Assert.Equal(score, ObscuredPrefs.GetInt("SuddenDeathScore"));
        Assert.Equal(500 + score, ObscuredPrefs.GetInt("TotalScore"));
        Assert.Equal(score, g.ServerScore(3));
        g.Do("click SuddenDeathManager.Home", "wait 1.2");
        Assert.Equal("05_ArcadeSelect", g.Scene);
    }

    [Fact]
    public void DoubleStepSpawnsThreeBlocksEveryTwoBeatsAndDrainsFifteenHpASecond()
    {
        using Game g = AtArcadeSelect();
        Start(g, "DoubleStep");
        DoubleStepManager m = g.Find<DoubleStepManager>();
        DoubleStepBlockManager b = g.Find<DoubleStepBlockManager>();
        Assert.True(g.WaitFor(() => b.restBlockLists.Count < 125, 10f));
        int rest = b.restBlockLists.Count;
        g.Do("wait " + ((float)m.beat * 4.25f).ToString(CultureInfo.InvariantCulture));
        // Over the same 4.25 beats, two spawns of three blocks land, hence 6, against 8 in
        // SuddenDeath.
        Assert.Equal(6, rest - b.restBlockLists.Count);
        // One second of game time must take 15 HP off the gauge, within 0.5 for frame timing.
        float hp = m.hpGage.value;
        g.Do("wait 1");
        Assert.Equal(hp - 15f, m.hpGage.value, 0.5f);

        g.Tap("Y", () => OnBeat(m.movingNote));
        int score = m.score;
        Assert.True(score > 0);
        // After one scoring tap the run is left to the drain, and it must end within 10 s.
        Assert.True(g.WaitFor(() => (bool)m.musicEnd, 10f));
        g.Do("wait 3.5");
        Assert.Equal((int)m.rewardCoin, ObscuredPrefs.GetInt("Coin"));
        Assert.Equal(score, ObscuredPrefs.GetInt("DoubleStepScore"));
        Assert.Equal(score, g.ServerScore(4));
        g.Do("click DoubleStepManager.MyItem", "wait 1.2");
        Assert.Equal("09_MyItem", g.Scene);
    }

    [Fact]
    public void NoMercyWrongFourthColourInAnItemChainEndsTheRunAndALowerScoreIsOnlyPaid()
    {
        using Game g = AtArcadeSelect(coins: 1000, saved: () =>
        {
            // Items 0, 2 and 3 are at level 10, MaxStage 4 opens item 3's stage, and the best of
            // 99999 is one this run cannot reach.
            ObscuredPrefs.SetString("ItemLevel", "10:00:10:10:00:00:00:00:00:00:00:00");
            ObscuredPrefs.SetInt("MaxStage", 4);
            ObscuredPrefs.SetInt("NoMercyScore", 99999);
        });
        // The three items fill the three slots, and boost 0 is taken as in the lobby test.
        Start(g, "NoMercy", "SelectItem 0", "SelectItem 2", "SelectItem 3", "SelectDisposable 0");
        NoMercyManager m = g.Find<NoMercyManager>();
        NoMercyBlockManager b = g.Find<NoMercyBlockManager>();
        Assert.True(g.WaitFor(() => TapOn("ITEM") != null && Taps("B").Count() >= 2 && TapOn("Y") != null
            && OnBeat(m.movingNote, apart: 100f), 30f));                 // still 100 apart: the beat lasts 20 frames more
        // The item, then two blues: a chain of three blocks, and the run goes on.
        g.Do(TapOn("ITEM"), Taps("B").First(), Taps("B").Last());
        Assert.Equal(3, b.selectedBlockLists.Count);
        Assert.False((bool)m.musicEnd);
        // A yellow as the fourth colour of this chain ends NoMercy at once.
        g.Do(TapOn("Y"));
        Assert.True((bool)m.musicEnd);
        g.Do("wait 3.5");                                                   // paid, but not a new best
        Assert.Equal((int)m.rewardCoin, ObscuredPrefs.GetInt("Coin"));
        Assert.Equal(99999, ObscuredPrefs.GetInt("NoMercyScore"));
    }
}
