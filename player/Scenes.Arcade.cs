// The arcade select, the six arcade mode lobbies and the six modes "StageChallenge", "StageNoMercy", "StageSuddenDeath",
// "StageDoubleStep", "StageOffBeat" and "StageDontStop". The block scenes are those of Scenes.Blocks.cs, plus the beat
// notes (not in SuddenDeath), the HP bars, the popups and the block data.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] ArcadeModes = { "Challenge", "NoMercy", "SuddenDeath", "DoubleStep", "OffBeat", "DontStop" };

    [Scene("05_ArcadeSelect")]
    static void ArcadeSelectScene()
    {
        MainCamera();
        ArcadeSelectManager select = Obj("ArcadeSelectManager", typeof(ArcadeSelectManager), typeof(ArcadeSelectSoundManager))
            .GetComponent<ArcadeSelectManager>();
        GameObject stages = FieldObject(select, "stages");
        foreach (string mode in ArcadeModes) Localized(stages, mode + "Button", mode);
    }

    /// <summary>A mode lobby: "06_&lt;Mode&gt;Lobby" holds &lt;Mode&gt;LobbyManager and &lt;Mode&gt;LobbySoundManager.</summary>
    [Scene("06_ChallengeLobby"), Scene("06_NoMercyLobby"), Scene("06_SuddenDeathLobby")]
    [Scene("06_DoubleStepLobby"), Scene("06_OffBeatLobby"), Scene("06_DontStopLobby")]
    static void ArcadeLobbyScene(string name)
    {
        MainCamera();
        string mode = name.Substring(3, name.Length - 8);
        Type lobby = game.GetType(mode + "LobbyManager"), sound = game.GetType(mode + "LobbySoundManager");
        Component m = Obj(lobby.Name, lobby, sound).GetComponent(lobby);
        Localized(FieldObject(m, "title"), "Title", mode);
        Set(m, "disposableItemImage", new Image[3]);
        ((CanvasGroup)Field(m, "stageEnterHelp")).alpha = 0f;
        Inactive(m, "stageEnterHelp", "itemExplainPopup");
    }

    /// <summary>A mode "Stage&lt;Mode&gt;": the block scene of &lt;Mode&gt;Manager, &lt;Mode&gt;BlockManager and &lt;Mode&gt;SoundManager.</summary>
    [Scene("StageChallenge"), Scene("StageNoMercy"), Scene("StageSuddenDeath")]
    [Scene("StageDoubleStep"), Scene("StageOffBeat"), Scene("StageDontStop")]
    static void ArcadeModeScene(string name)
    {
        string mode = name.Substring(5);
        Type manager = game.GetType(mode + "Manager");
        Component m = BlockScene(manager, game.GetType(mode + "BlockManager"), game.GetType(mode + "SoundManager")).GetComponent(manager);
        GameObject canvas = Obj("Canvas");

        // the beat notes: pairs slide from x = -360 and +360 to 0 in two beats (a tap counts while a pair is < 150 apart)
        if (manager.GetField("movingNote") != null) Set(m, "movingNote", Notes(canvas, 360f, 500f));
        Set(m, "_feverGauge", new Image[11]);
        Set(m, "banImage", new Image[4]);
        Set(m, "_feverBackground", FeverBackground(canvas));

        Set(m, "appearBlock", new[] { Block.Y, Block.R, Block.G, Block.B });
        Set(m, "banOrder", new[] { Block.NONE, Block.Y, Block.R, Block.G, Block.B });
        HpBars(m, canvas);
        Popup(m, "pausePopup", canvas);
        Popup(m, "resultPopup", canvas);
        Inactive(m, "resultAD", "resultADEmptyPopup");
    }
}
