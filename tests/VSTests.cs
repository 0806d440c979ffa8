// The two-player VS mode: the VS lobby and "StageVS", both boards on one screen.
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// Board 0 is player 1 at the bottom; board 1 is player 2 at the top.
/// </summary>
public class VSTests
{
    /// <summary>A returning player with a nickname, every stage open and every item at level lv.</summary>
    static Action Player(int lv = 1)
    {
        // Twelve copies of lv with two digits, e.g. lv 10 gives "10:10:...:10".
        return Returning(items: string.Join(":", Enumerable.Repeat(lv.ToString("00"), 12)), maxStage: 12);
    }

    /// <summary>The user's board's blocks (for Taps and TapOn).</summary>
    static IEnumerable<BoxCollider> Board(int user) { return VSBlockManager.Instance.workBlockLists[user].Select(b => b.blockCollider); }

    /// <summary>Waits for the start of the next beat window.</summary>
    static void NextBeat(Game g)
    {
        // Leaving the current window first means a window already open is never reused. Each wait
        // gives up after 2 s.
        g.WaitFor(() => !OnBeat(VSManager.Instance.movingNote), 2);
        g.WaitFor(() => OnBeat(VSManager.Instance.movingNote), 2);
    }

    /// <summary>In the next beat window, taps these blocks on the user's board (false if one is missing).</summary>
    static bool Link(Game g, int user, params string[] tags)
    {
        NextBeat(g);
        foreach (string tag in tags)
        {
            string tap = TapOn(tag, Board(user));
            // Taps already made stay made when a later block is missing.
            if (tap == null) return false;
            g.Do(tap);
        }
        return true;
    }

    /// <summary>Links a whole chain of the first allowed, unbanned colour the user's board has enough of (Y 1 block,
    /// R 2, G 3, B 4); returns the colour or null.</summary>
    static string LinkAny(Game g, int user, Func<string, bool> allowed)
    {
        // Colours are tried in LinkLength order; the first one allowed, not banned and with enough
        // blocks is linked.
        foreach (KeyValuePair<string, int> link in LinkLength)
            if (allowed(link.Key) && VSManager.Instance.banBlock[user].ToString() != link.Key && Taps(link.Key, Board(user)).Count() >= link.Value)
            {
                for (int k = 0; k < link.Value; k++) g.Do(TapOn(link.Key, Board(user)));
                return link.Key;
            }
        return null;
    }

    /// <summary>ToMenu, the VS lobby, both players ready: StageVS, with Random seeded.</summary>
    static VSManager ToVS(Game g, int seed, params string[] lobby)
    {
        // GoToStage 0 and 1 are the two players' ready buttons; StageVS loads only when both are
        // pressed.
        g.ToMenu().Do("click LobbyManager.GoToVS", "wait 2").Do(lobby).Do("click VSLobbyManager.GoToStage 0", "click VSLobbyManager.GoToStage 1");
        Assert.True(g.WaitFor(() => g.Scene == "StageVS", 3));
        // The seed is set after StageVS loads, so the blocks dealt from now on follow it.
        UnityEngine.Random.InitState(seed);
        return g.Find<VSManager>();
    }

    /// <summary>Plays both boards a beat window at a time until the condition holds or the game ends: player 1 links
    /// any colour, or colours in turn (the fever gauge fills), player 2 keeps to one colour when it can.</summary>
    static void Play(Game g, Func<bool> until, bool inTurn = false)
    {
        VSManager vs = VSManager.Instance;
        string last = null, last2 = null;
        while (!until() && !vs.musicEnd)
        {
            NextBeat(g);
            // Links go on in the same window as long as either board linked.
            for (bool linked = true; linked && OnBeat(vs.movingNote) && !until() && !vs.musicEnd; )
            {
                string c0 = LinkAny(g, 0, c => !inTurn || c != last);
                // Player 2 stops linking once its fever combo reaches 8, so only player 1 fills
                // its gauge. Otherwise it keeps to its last colour, or links any colour when it
                // can't.
                string c1 = VSBlockManager.Instance.feverCombo[1].Count < 8 ? LinkAny(g, 1, c => last2 == null || c == last2) ?? LinkAny(g, 1, c => true) : null;
                linked = c0 != null || c1 != null;
                // A board that did not link keeps its previous colour.
                last = c0 ?? last;
                last2 = c1 ?? last2;
            }
        }
    }

    [Fact]
    public void LobbyPicksEachPlayersItemsAndSongAndLoadsTheGameWhenBothAreReady()
    {
        using Game g = new Game(beforeBoot: Player());
        g.ToMenu().Do("click LobbyManager.GoToVS", "wait 2", "click VSLobbyManager.GoToLobby", "wait 2");
        Assert.Equal("02_Lobby", g.Scene);
        g.Do("click LobbyManager.GoToVS", "wait 2");
        Assert.Equal("07_VSLobby", g.Scene);
        VSLobbyManager lobby = g.Find<VSLobbyManager>();
        // Player 1 takes item 2 (GEMINI) and player 2 item 4 (LEO); two NextBGMs pick the Aries
        // song.
        g.Do("click VSLobbyManager.SelectItem1 2", "click VSLobbyManager.SelectItem2 4", "click VSLobbySoundManager.NextBGM", "click VSLobbySoundManager.NextBGM");
        Assert.Equal(new[] { "GEMINI" }, ItemManager.Instance.selectedItems.Select(i => i.zodiacName));
        Assert.Equal(new[] { "LEO" }, ItemManager.Instance.selectedItems2.Select(i => i.zodiacName));
        // Only player 1's pick is saved.
        Assert.Equal("2:-1:-1", (string)ObscuredPrefs.GetString("SelectedItem"));
        Assert.Equal("Aries - 128 BPM", lobby.bgmInfoText.text);

        g.Do("click VSLobbyManager.GoToStage 0", "wait 1");       // one player ready: the lobby waits for the other
        Assert.Same(lobby.readyButtonSprite[1], lobby.readyButton[0].sprite);
        Assert.Equal("07_VSLobby", g.Scene);
        g.Do("click VSLobbyManager.GoToStage 1", "wait 2");
        Assert.Equal("StageVS", g.Scene);
        // The beat is 60/128 s, about 0.4688 s.
        Assert.Equal(60f / 128, (float)g.Find<VSManager>().beat, 4);
    }

    [Fact]
    public void EachBoardLinksForItsOwnPlayerAndTheFirstOutOfHpLosesThenRetry()
    {
        using Game g = new Game(beforeBoot: Player());
        VSManager vs = ToVS(g, 1);
        // Board 0 needs a yellow and board 1 at least two reds.
        Assert.True(g.WaitFor(() => TapOn("Y", Board(0)) != null && Taps("R", Board(1)).Count() > 1, 20));
        Assert.True(Link(g, 0, "Y"));           // player 1, bottom board: a yellow (10 points, 3 coins, 3 HP)
        Assert.True(Link(g, 1, "R", "R"));      // player 2, top board: a red pair (20 points, 4 coins, 8 HP)
        Assert.Equal(new[] { 10, 20 }, vs.score.Select(x => (int)x));
        Assert.Equal("SCORE:20", vs.scoreText[1].text);
        Assert.True(vs.hpGage[1].value > vs.hpGage[0].value);

        Assert.True(g.WaitFor(() => vs.musicEnd, 15));
        g.Do("wait 3");
        Assert.Equal("PLAYER 2 WIN", vs.resultWinnerText.text);
        Assert.Equal(new[] { "SCORE 10", "SCORE 20", "COIN 3", "COIN 4" }, vs.resultScoreText.Concat(vs.resultCoinText).Select(t => t.text));
        // Only player 1's 3 coins are added; player 2's 4 are not.
        Assert.Equal(3, (int)User.Instance.GetUserCoin());     // the device's own player's coins only
        g.Do("click VSManager.Retry", "wait 1");
        Assert.Equal("07_VSLobby", g.Scene);
    }

    [Fact]
    public void BanIsPerPlayerAndLeoLiftsItOnlyForThePlayerWhoLinkedIt()
    {
        using Game g = new Game(beforeBoot: Player(10));
        VSManager vs = ToVS(g, 2, "click VSLobbyManager.SelectItem2 4");
        // Play until Y is banned for player 2, who then has a Leo block and a red to link.
        Play(g, () => vs.banBlock[1] == Block.Y && TapOn("ITEM_LEO", Board(1)) != null && TapOn("R", Board(1)) != null);
        Assert.Equal(Block.Y, vs.banBlock[0]);
        Assert.True(Link(g, 1, "ITEM_LEO", "R"));
        Assert.True(g.Printed("Leo"));
        Assert.Equal(Block.NONE, vs.banBlock[1]);
        Assert.Equal(Block.Y, vs.banBlock[0]);

        float hp = vs.hpGage[0].value;
        int score = vs.score[0];
        Assert.True(g.WaitFor(() => TapOn("Y", Board(0)) != null && TapOn("Y", Board(1)) != null, 3));
        Assert.True(Link(g, 0, "Y"));           // banned for player 1: a wrong link
        Assert.Equal(score, (int)vs.score[0]);
        // A wrong link costs 10 HP, so more than 9 counts it despite the drain.
        Assert.True(vs.hpGage[0].value < hp - 9);
        Assert.Equal("INCORRECT", vs._missSizeRed[0].text);
    }

    [Fact]
    public void FeverComesToThePlayerWhoFillsTheGaugeOnly()
    {
        using Game g = new Game(beforeBoot: Player());
        VSManager vs = ToVS(g, 3);
        Play(g, () => vs.feverMode[0], inTurn: true);
        Assert.True(vs.feverMode[0]);
        Assert.False(vs.feverMode[1]);
        Assert.True(g.Printed("FEVER!!"));

        g.Do("wait 1");
        // The next tap is off the beat, where only a player in fever still scores.
        g.WaitFor(() => !OnBeat(vs.movingNote), 2);
        int score = vs.score[0];
        g.Do(TapOn(VSBlockManager.Instance.workBlockLists[0].First(b => b.blockCollider.enabled).blockTransform.tag, Board(0)));
        Assert.True(vs.score[0] > score);       // off the beat, in fever: counts
        g.WaitFor(() => !OnBeat(vs.movingNote), 2);
        g.Do(TapOn(VSBlockManager.Instance.workBlockLists[1].First(b => b.blockCollider.enabled).blockTransform.tag, Board(1)));
        Assert.Equal("MISS", vs._missSizeRed[1].text);
    }

    [Fact]
    public void PauseHoldsTheGameNoLinksIsADrawAndHomeGoesToLobby()
    {
        using Game g = new Game(beforeBoot: Player());
        VSManager vs = ToVS(g, 1);
        g.Do("wait 10", "click VSManager.Pause", "wait 1");
        float hp = vs.hpGage[0].value;
        g.Do("wait 2");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(hp, vs.hpGage[0].value);
        g.Do("click VSManager.Pause", "wait 1");
        Assert.Equal(1f, Time.timeScale);

        Assert.True(g.WaitFor(() => vs.musicEnd, 15));
        g.Do("wait 3");
        // Neither player linked, so the scores are equal.
        Assert.Equal("DRAW", vs.resultWinnerText.text);
        g.Do("click VSManager.Home", "wait 1");
        Assert.Equal("02_Lobby", g.Scene);
    }
}
