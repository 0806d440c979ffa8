// The arcade modes on the beat notes: OffBeat, DontStop and Challenge, each played from
// its lobby to its result with the player's commands.
using System;
using System.Globalization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Game;

public class ArcadeBTests
{
    // A returning player with a best in another mode (so the total is seen recomputed); the blocks' colours follow a seed.
    static Game NewGame()
    {
        // NoMercy's best of 100 makes the expected TotalScore 100 plus the mode's score, so a
        // total that is only copied from the mode would fail.
        return new Game(beforeBoot: Returning(seed: 7, more: () => ObscuredPrefs.SetInt("NoMercyScore", 100)));
    }

    // From the lobby menu through the arcade select and the mode's lobby (and its clicks) into the mode's stage.
    static T ToMode<T>(Game g, string mode, params string[] lobbyClicks) where T : Component
    {
        g.ToMenu().Do("click LobbyManager.GoToArcadeSelect", "wait 2", "click ArcadeSelectManager.GoTo" + mode + "Lobby", "wait 2");
        g.Do(lobbyClicks.Select(c => "click " + mode + "LobbyManager." + c).ToArray());
        g.Do("click " + mode + "LobbyManager.GoToStage");
        // The stage must load within 5 seconds of game time after GoToStage.
        Assert.True(g.WaitFor(() => g.Scene == "Stage" + mode, 5), "no Stage" + mode);
        return g.Find<T>();
    }

    // Waits until HP has run out and the result has counted up the coins (3: one yellow block); checks what it saved.
    static void Result(Game g, string key, int board, int score, Func<string> text)
    {
        // The text is passed as a Func so it is read again each frame. The run has up to 40
        // seconds to lose all HP and count up.
        Assert.True(g.WaitFor(() => text() == "COIN 3", 40f), "no result");
        g.Do("wait 0.5");
        Assert.Equal(3, ObscuredPrefs.GetInt("Coin"));
        Assert.Equal(score, ObscuredPrefs.GetInt(key));
        // The total is NoMercy's 100 plus this mode's best, e.g. 100 + 10 = 110.
        Assert.Equal(100 + score, ObscuredPrefs.GetInt("TotalScore"));
        Assert.Equal(score, g.ServerScore(board));
    }

    [Fact]
    public void OffBeat_TapsCountOnTheBeat_RunEndsWithoutHp_ResultSavesBest()
    {
        using (Game g = NewGame())
        {
            OffBeatManager m = ToMode<OffBeatManager>(g, "OffBeat");
            // A tap on any block while no note pair is close is a miss. The score stays 0.
            g.Tap(null, () => !OnBeat(m.movingNote), 12f);
            Assert.Equal("SCORE:0", m.scoreText.text);
            Assert.Equal("MISS", m._missSizeRed.text);

            g.Do("click OffBeatManager.Pause", "wait 0.5");
            // HP is read half a second into the pause. Two seconds later it must be the same,
            // since timeScale is 0.
            float hp = m.hpGage.value;
            g.Do("wait 2");
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(hp, m.hpGage.value);
            g.Do("click OffBeatManager.Pause");
            Assert.Equal(1f, Time.timeScale);

            g.Tap("Y", () => OnBeat(m.movingNote), 12f);
            Assert.Equal("SCORE:10", m.scoreText.text);
            Result(g, "OffBeatScore", 5, 10, () => m.resultCoinText.text);

            g.Do("click OffBeatManager.ViewAds");
            // The ad reward comes on top of the 3 coins from the run.
            Assert.True(ObscuredPrefs.GetInt("Coin") > 3);
            g.Do("click OffBeatManager.Home", "wait 2");
            Assert.Equal("05_ArcadeSelect", g.Scene);
        }
    }

    [Fact]
    public void DontStop_ABeatWithoutATapCostsHp_ResultSavesBest()
    {
        using (Game g = NewGame())
        {
            DontStopManager m = ToMode<DontStopManager>(g, "DontStop");
            // Each tap command takes two frames, so waiting one beat less 2/60 s makes a tap plus
            // its wait last exactly one beat.
            string beat = (m.beat - 2f / 60).ToString(CultureInfo.InvariantCulture);

            // a tap each beat, in the middle of the beat window: on a yellow block when one is there, else on empty space
            Assert.True(g.WaitFor(() => OnBeat(m.movingNote)));
            g.Do("wait 0.2");
            // At most 40 beats are tried for the first 10 points. Tapping empty space keeps the
            // beat without scoring.
            for (int i = 0; i < 40 && m.score == 0; i++) g.Do(TapOn("Y") ?? "tap 20 20", "wait " + beat);
            Assert.Equal("SCORE:10", m.scoreText.text);
            float hp = m.hpGage.value;
            for (int i = 0; i < 2; i++) g.Do("tap 20 20", "wait " + beat);
            // Two taps on empty space cost between 9 and 12 HP, which leaves room for the
            // per-frame drain.
            Assert.InRange(hp - m.hpGage.value, 9f, 12f);

            // no tap for two beats: 5 more each beat
            hp = m.hpGage.value;
            g.Do("wait " + (m.beat * 2).ToString(CultureInfo.InvariantCulture));
            Assert.InRange(hp - m.hpGage.value, 19f, 22f);
            Assert.Equal("INCORRECT", m._missSizeRed.text);

            g.Do("click DontStopManager.MyItem");
            Assert.Equal("StageDontStop", g.Scene);
            Result(g, "DontStopScore", 6, 10, () => m.resultCoinText.text);

            // an ad on the result, then one in the store (seed 2: both are Vungle's): the store's pays 500 only
            UnityEngine.Random.InitState(2);
            g.Do("click DontStopManager.ViewAds");
            int coins = ObscuredPrefs.GetInt("Coin");
            g.Do("click DontStopManager.MyItem", "wait 1.5");
            Assert.True(g.Printed("scene 09_MyItem"));
            g.Do("wait 1", "click MyItemManager.GoToGetCoin", "wait 2", "click StoreManager.Purchase 0");
            // The frames between the two ads consume Random, so it is seeded again right before
            // the store's ad.
            UnityEngine.Random.InitState(2);
            g.Do("click StoreManager.PurchaseYes");
            // This counts lines from the whole run, so it covers both the result's ad and the
            // store's.
            Assert.Equal(2, g.Lines.Count(l => l == "ad shown: vungle"));
            Assert.Equal(coins + 500, ObscuredPrefs.GetInt("Coin"));
        }
    }

    [Fact]
    public void Challenge_TapsCountOnTheBeat_RunEndsWithoutHp_ResultSavesBest()
    {
        using (Game g = NewGame())
        {
            ChallengeManager m = ToMode<ChallengeManager>(g, "Challenge");
            g.Tap(null, () => !OnBeat(m.movingNote), 12f);
            Assert.Equal("SCORE:0", m.scoreText.text);
            Assert.Equal("MISS", m._missSizeRed.text);
            g.Tap("Y", () => OnBeat(m.movingNote), 12f);
            Assert.Equal("SCORE:10", m.scoreText.text);
            Result(g, "ChallengeScore", 1, 10, () => m.resultCoinText.text);
            g.Do("click ChallengeManager.Retry", "wait 1.5");
            Assert.Equal("06_ChallengeLobby", g.Scene);
        }
    }

    // DontStopBlockManager.cs:1033: in a chain that holds an item, a wrong fourth colour is punished (HP -10, INCORRECT)
    // and starts a new chain, as in the stages.
    [Fact]
    public void DontStop_WrongFourthColourAfterAnItemIsIncorrect()
    {
        using (Game g = new Game(beforeBoot: Returning(items: "10:00:10:10:00:00:00:00:00:00:00:00", maxStage: 4, seed: 1)))
        {
            // Items 0, 2 and 3 are at level 10 and open with MaxStage 4. The lobby selects those
            // three.
            DontStopManager m = ToMode<DontStopManager>(g, "DontStop", "SelectItem 0", "SelectItem 2", "SelectItem 3");
            DontStopBlockManager b = g.Find<DontStopBlockManager>();
            Assert.True(g.WaitFor(() => TapOn("ITEM") != null && Taps("B").Count() >= 2 && TapOn("R") != null
                && OnBeat(m.movingNote, apart: 100f), 12f));                 // still 100 apart: the beat lasts 20 frames more
            g.Do(TapOn("ITEM"), Taps("B").First(), Taps("B").Last());
            Assert.Equal(3, b.selectedBlockLists.Count);
            float hp = m.hpGage.value;
            g.Do(TapOn("R"));
            // That is 10 + 2 × 10/60 ≈ 10.33 HP, compared to 2 decimal places.
            Assert.Equal(10f + 2 * 10f / 60, hp - m.hpGage.value, 2);         // and the drain of the tap's two frames
            Assert.Equal("INCORRECT", m._missSizeRed.text);
            // The wrong R is kept as the only block of a new chain.
            Assert.Equal(new[] { Block.R }, b.selectedBlockLists.Select(x => x.type));
        }
    }
}
