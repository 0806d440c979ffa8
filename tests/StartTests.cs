// The start: boot, splash, log in, the lobby and its menu, the nickname, and progress across runs.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts its own Game, with prefs set in beforeBoot where a returning player is needed.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Twelve stage-progress fields, with stages 1, 6 and 12 at 1.00 and the rest at 0.00; with
    /// them, the lobby shows the review prompt.
    /// </summary>
    const string AllStagesDone = "1.00:0.00:0.00:0.00:0.00:1.00:0.00:0.00:0.00:0.00:0.00:1.00";

    [Fact]
    public void BootSetsCrtEffectThenSplashGoesToLobbyWhenNoServerAnswers()
    {
        using Game g = new Game();
        // Boot lasts between 0.9 and 1.1 s before the splash loads.
        g.Do("wait 0.9");
        Assert.Equal("Boot", g.Scene);
        g.Do("wait 0.2");
        Assert.Equal("01_Splash", g.Scene);
        Assert.True(Manager.Instance.crtEffect);          // 60 frames a second: CRT on, and saved
        Assert.True(ObscuredPrefs.GetBool("CRTEffect"));
        // With no version server set, the splash goes on to the lobby within 3 s.
        g.Do("wait 3");
        Assert.Equal("02_Lobby", g.Scene);
    }

    [Fact]
    public void NewerVersionShowsUpdatePopupWhoseButtonsGoToLobbyButNotOffline()
    {
        using VersionServer server = new VersionServer("2.0");
        // Each button gets a fresh Game, so the two runs do not share state.
        foreach (string button in new[] { "StartUpdate", "CloseUpdate" })
        {
            using Game g = new Game(server: server.Url);
            g.Do("wait 4");
            Assert.Equal("01_Splash", g.Scene);
            Assert.True(g.Find<Splash>().updatePopup.activeSelf);
            g.Do("click Splash." + button, "wait 1");
            Assert.Equal("02_Lobby", g.Scene);
            // Only StartUpdate prints the line that opens the store link.
            Assert.Equal(button == "StartUpdate", g.Printed("open URL https://links.example/playstore"));
        }
        using Game offline = new Game(server: server.Url, offline: true);
        offline.Do("wait 4");
        Assert.Equal("02_Lobby", offline.Scene);
    }

    [Fact]
    public void SplashGoesToLobbyOnAVersionFileThatIsNoXmlOrOnTheSameVersionOnACommaLocale()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, so reading "1.0" from the version file is
        // tested under that locale.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // An HTML body that is not XML, and null, which serves the default file with version
            // 1.0.
            foreach (string body in new[] { "<html>Service Unavailable", null })
            {
                using VersionServer server = new VersionServer("1.0", body);
                using Game g = new Game(server: server.Url);
                g.Do("wait 4");
                Assert.Equal("02_Lobby", g.Scene);
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void FailedSignInLogsInWithTheUniqueIdAndLoadsPrefsAndItems()
    {
        using Game g = new Game(beforeBoot: () => ObscuredPrefs.SetInt("Coin", 123));
        g.ToIntro();
        User user = g.Find<User>();
        // After the failed sign-in, the user's ID is the UniqueID saved in the prefs.
        Assert.Equal(ObscuredPrefs.GetString("UniqueID"), (string)user.GetUserID());
        Assert.Equal(123, (int)user.GetUserCoin());
        Assert.Equal("ARIES", ItemManager.Instance.GetItem(0).zodiacName);
        Assert.Equal(0, ScreenFade.Instance.isIndicator);
    }

    [Fact]
    public void TapOnIntroSendsNewPlayerToTutorialAndReturningPlayerToMenu()
    {
        using (Game g = new Game())
        {
            // A new player goes from the intro through the Loading scene to the tutorial.
            g.ToIntro().Do("tap 360 640", "wait 3");
            Assert.True(g.Printed("scene Loading"));
            Assert.True(g.Printed("scene Tutorial"));
        }
        using (Game g = new Game(beforeBoot: Game.Returning()))
        {
            g.ToMenu();
            LobbyManager lobby = g.Find<LobbyManager>();
            Assert.True(lobby.lobbyCanvas.activeSelf);
            Assert.False(lobby.introCanvas.activeSelf);
            // A returning player's menu shows the lobby canvas, not the intro.
            Assert.Equal("CREDIT(S) 01", lobby.creditText.text);
        }
    }

    [Theory]
    [InlineData("GoToStageSelect", "ABC", "03_StageSelect")]
    [InlineData("GoToArcadeSelect", "ABC", "05_ArcadeSelect")]
    [InlineData("GoToVS", "ABC", "07_VSLobby")]
    [InlineData("GoToRank", "ABC", "08_Rank")]
    [InlineData("GoToMyItem", "ABC", "09_MyItem")]
    [InlineData("GoToGetCoin", "ABC", "10_Store")]
    [InlineData("GoToSetting", "ABC", "11_Setting")]
    [InlineData("GoToArcadeSelect", null, "CreateNickname")]
    [InlineData("GoToVS", null, "CreateNickname")]
    [InlineData("GoToRank", null, "CreateNickname")]
    public void MenuButtonsLoadTheirScenes(string button, string nickname, string scene)
    {
        using Game g = new Game(beforeBoot: Game.Returning(nickname));
        g.ToMenu().Do("click LobbyManager." + button, "wait 1");
        Assert.True(g.Printed("scene " + scene));
    }

    [Fact]
    public void NicknameLettersCycleAndTheNameIsSavedAndSent()
    {
        using Game g = new Game(beforeBoot: Game.Returning(null));
        g.ToMenu().Do("click LobbyManager.GoToRank", "wait 2");
        CreateNicknameManager nickname = g.Find<CreateNicknameManager>();
        // The letters wrap: Up on "A" gives "9".
        g.Do("click CreateNicknameManager.Up 0");
        Assert.Equal("9", nickname.nicknameText[0].text);
        // There are 36 symbols: from "A", 26 Downs reach "0" and 10 more come back to "A".
        for (int i = 0; i < 26; i++) g.Do("click CreateNicknameManager.Down 1");
        Assert.Equal("0", nickname.nicknameText[1].text);
        for (int i = 0; i < 10; i++) g.Do("click CreateNicknameManager.Down 1");
        Assert.Equal("A", nickname.nicknameText[1].text);
        // Letter 2 goes one Down from "A" to "B", so the name is "9AB".
        g.Do("click CreateNicknameManager.Down 2", "click CreateNicknameManager.CreateNickame", "wait 1");
        Assert.Equal("9AB", ObscuredPrefs.GetString("Nickname"));
        Assert.Equal("9AB", g.Server("Nickname"));
        Assert.True(g.Printed("scene 08_Rank"));
        // Loads the scene again to check that its lobby button leads back to the lobby.
        g.Load("CreateNickname").Do("wait 1", "click CreateNicknameManager.GoToLobby", "wait 1");
        Assert.Equal("02_Lobby", g.Scene);
    }

    [Fact]
    public void ExitPopupTogglesAndExitQuitsSavingPlayTimeAndSchedulingReminders()
    {
        using Game g = new Game(beforeBoot: Game.Returning());
        g.ToMenu();
        LobbyManager lobby = g.Find<LobbyManager>();
        g.Do("click LobbyManager.ExitCheck");
        Assert.True(lobby.exitCheckPopup.activeSelf);
        // Escape closes the exit popup rather than quitting while the popup is open.
        g.Do("key Escape");
        Assert.False(lobby.exitCheckPopup.activeSelf);
        Thread.Sleep(1100);                               // real play time: the stopwatch runs since the coin
        g.Do("click LobbyManager.GoToExit");
        Assert.True(Commands.Quitted);
        Assert.True(g.Printed("notification scheduled: 1"));
        Assert.True(ObscuredPrefs.GetInt("PlayTime") >= 1);
        using Game intro = new Game();
        intro.ToIntro().Do("key Escape");
        Assert.True(Commands.Quitted);
    }

    [Fact]
    public void ReviewPromptsOpenOnReturnToLobbyAndTheButtonsAnswerThem()
    {
        using Game g = new Game(beforeBoot: Game.Returning(progress: AllStagesDone));
        g.ToMenu();
        Assert.False(g.Find<LobbyManager>().reviewPopup.activeSelf);
        // Each return to the lobby shows the prompt again until it is answered; each "no" saves
        // the key for that prompt.
        foreach (int prompt in new[] { 1, 2 })
        {
            g.Load("02_Lobby");
            Assert.True(g.Find<LobbyManager>().reviewPopup.activeSelf);
            g.Do("click LobbyManager.OpenReview");        // "no": closes it
            Assert.False(g.Find<LobbyManager>().reviewPopup.activeSelf);
            Assert.True(ObscuredPrefs.HasKey("Review" + prompt));
        }
        // The third answer, GoToReview, saves Review3 and opens the store link.
        g.Load("02_Lobby").Do("click LobbyManager.GoToReview");
        Assert.True(ObscuredPrefs.GetBool("Review3"));
        Assert.True(g.Printed("open URL https://links.example/playstore"));
        // Once that is done, the prompt no longer opens by itself, but OpenReview still shows it.
        g.Load("02_Lobby");
        Assert.False(g.Find<LobbyManager>().reviewPopup.activeSelf);
        g.Do("click LobbyManager.OpenReview");
        Assert.True(g.Find<LobbyManager>().reviewPopup.activeSelf);
    }

    [Fact]
    public void PauseSchedulesReminderResumeCancelsItAndPlayTimeIsSavedEvery30Seconds()
    {
        using Game g = new Game();
        g.ToIntro();
        Assert.Contains(g.Output("pause"), l => l.StartsWith("notification scheduled: 1"));
        Assert.Contains("notifications cancelled", g.Output("resume"));
        Thread.Sleep(1100);                               // real time in the foreground
        // A 30 s wait reaches the periodic save, which also sends the play time to the server.
        g.Do("wait 30");
        Assert.True(ObscuredPrefs.GetInt("PlayTime") >= 1);
        // The value sent starts with a digit from 1 to 9, so it is at least 1.
        Assert.Matches("^[1-9]", g.Server("PlayTime"));
    }

    [Fact]
    public void SignInButtonsRetryAndShowLogInWhileNobodyIsSignedIn()
    {
        using Game g = new Game(beforeBoot: Game.Returning());
        g.ToMenu();
        LobbyManager lobby = g.Find<LobbyManager>();
        // Nobody is signed in: the log-in button shows and the achievement button does not.
        Assert.True(lobby.logInButton.activeSelf);
        Assert.False(lobby.androidAchievmentButton.activeSelf);
        foreach (string button in new[] { "GameServiceLogIn", "OpenAchievmentUI", "GameServiceButtonInit" })
        {
            // The button is hidden first, so that the check after the click proves the click
            // showed it again.
            lobby.logInButton.SetActive(false);
            g.Do("click LobbyManager." + button);         // sign-in tried (and failed): the log-in button is back
            Assert.True(lobby.logInButton.activeSelf);
        }
    }

    [Fact]
    public void ProgressAndEveryBestScoreSurviveASecondRun()
    {
        // A fresh temp folder keeps the saved data of both runs apart from other tests.
        string folder = Path.Combine(Path.GetTempPath(), "zbm-test-" + Guid.NewGuid().ToString("N"));
        try
        {
            using (Game g = new Game(folder, beforeBoot: Game.Returning(null)))
            {
                // Down on the first letter makes the name "BAA".
                g.ToMenu().Do("click LobbyManager.GoToRank", "wait 2", "click CreateNicknameManager.Down 0", "click CreateNicknameManager.CreateNickame", "wait 1");
                User user = g.Find<User>();
                user.AddUserCoin(50);
                user.SetUserDoubleStepScore(300);
                user.SetUserOffBeatScore(200);
                user.SetUserDontStopScore(100);
                user.SetUserTotalScore();
                // Quitting writes the data that the second run reads back.
                g.Do("quit");
            }
            // Same folder, no beforeBoot: everything read in this run comes from the first run's
            // save.
            using (Game g = new Game(folder))
            {
                User user = g.ToIntro().Find<User>();
                Assert.Equal("BAA", (string)user.GetUserNickname());
                Assert.Equal(50, (int)user.GetUserCoin());
                Assert.Equal(300, (int)user.GetUserDoubleStepScore());
                Assert.Equal(200, (int)user.GetUserOffBeatScore());
                Assert.Equal(100, (int)user.GetUserDontStopScore());
                user.SetUserTotalScore();
                // The total is the sum of the three best scores: 300 + 200 + 100 = 600.
                Assert.Equal(600, ObscuredPrefs.GetInt("TotalScore"));
            }
        }
        finally { Directory.Delete(folder, true); }
    }

    /// <summary>Serves Version.xml with a PlayStoreVersion (or the body given) on 127.0.0.1 at a free port.</summary>
    sealed class VersionServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;

        public VersionServer(string version, string body = null)
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so the HttpListener can
            // take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // Without a body, a Version.xml that carries the given version is served.
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "<Patch><Version PlayStoreVersion=\"" + version + "\"/></Patch>");
            // Requests are served one at a time on a background task until the listener stops.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext c = listener.GetContext();
                        // Only /Version.xml gets 200; other paths get 404, with the same body.
                        c.Response.StatusCode = c.Request.Url.AbsolutePath == "/Version.xml" ? 200 : 404;
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            });
        }

        /// <summary>
        /// Closing the listener stops the serving task.
        /// </summary>
        public void Dispose() { listener.Close(); }
    }
}
