// The arcade select, the six arcade mode lobbies and the modes "StageNoMercy", "StageSuddenDeath" and
// "StageDoubleStep" (the other three modes are in Scenes.ArcadeB.cs). The block scenes are those of Scenes.Blocks.cs,
// plus the beat notes (not in SuddenDeath), the HP bars, the popups and the block data.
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

    [Scene("StageNoMercy")]
    static void NoMercyScene()
    {
        ArcadeModeScene(typeof(NoMercyManager), typeof(NoMercyBlockManager), typeof(NoMercySoundManager));
    }

    [Scene("StageSuddenDeath")]
    static void SuddenDeathScene()
    {
        ArcadeModeScene(typeof(SuddenDeathManager), typeof(SuddenDeathBlockManager), typeof(SuddenDeathSoundManager));
    }

    [Scene("StageDoubleStep")]
    static void DoubleStepScene()
    {
        ArcadeModeScene(typeof(DoubleStepManager), typeof(DoubleStepBlockManager), typeof(DoubleStepSoundManager));
    }

    static void ArcadeModeScene(Type manager, Type blockManager, Type sound)
    {
        Component m = BlockScene(manager, blockManager, sound).GetComponent(manager);
        GameObject canvas = Obj("Canvas");

        // the beat notes: pairs slide from x = -360 and +360 to 0 in two beats (a tap counts while a pair is < 150 apart)
        if (manager.GetField("movingNote") != null)
        {
            Image[] notes = new Image[8];
            for (int i = 0; i < notes.Length; i++)
            {
                GameObject note = Child(canvas, "movingNote" + i, typeof(Image));
                note.transform.localPosition = new Vector3(i % 2 == 0 ? -360f : 360f, 500f, 0f);
                notes[i] = Inactive(note).GetComponent<Image>();
            }
            Set(m, "movingNote", notes);
        }
        Set(m, "_feverGauge", new Image[11]);
        Set(m, "banImage", new Image[4]);
        Set(m, "_feverBackground", new[] { Inactive(Child(canvas, "feverBackground0", typeof(Image))).transform,
            Inactive(Child(canvas, "feverBackground1", typeof(Image))).transform });

        Set(m, "appearBlock", new[] { Block.Y, Block.R, Block.G, Block.B });
        Set(m, "banOrder", new[] { Block.NONE, Block.Y, Block.R, Block.G, Block.B });
        foreach (string bar in new[] { "hpGage", "hpGageBack" })
        {
            Slider hp = (Slider)Field(m, bar, canvas);
            hp.maxValue = 100f;
            hp.value = 100f;
        }
        foreach (string popup in new[] { "pausePopup", "resultPopup" })
        {
            CanvasGroup group = (CanvasGroup)Field(m, popup, canvas);
            group.alpha = 0f;
            group.blocksRaycasts = false;
        }
        Inactive(m, "resultAD", "resultADEmptyPopup");
    }
}
