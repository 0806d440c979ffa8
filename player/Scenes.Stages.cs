// The zodiac stages: stage select, stage lobby, "Stage01".."Stage12" and the tutorial.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Each stage's colours and ban order (scene data): the early stages fewer colours and no bans, the later
    /// ones all four colours and a ban order (NONE: a turn without a ban).</summary>
    static readonly Block[][] stageColours =
    {
        new[] { Block.Y, Block.R }, new[] { Block.Y, Block.R }, new[] { Block.Y, Block.R, Block.G }, new[] { Block.Y, Block.R, Block.G },
        new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.Y, Block.R, Block.G, Block.B },
        new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.Y, Block.R, Block.G, Block.B },
        new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.Y, Block.R, Block.G, Block.B },
    };
    static readonly Block[][] stageBans =
    {
        new Block[0], new Block[0], new Block[0], new Block[0], new Block[0], new Block[0],
        new[] { Block.NONE, Block.Y }, new[] { Block.NONE, Block.R }, new[] { Block.Y, Block.NONE, Block.R },
        new[] { Block.Y, Block.R, Block.NONE, Block.G }, new[] { Block.Y, Block.R, Block.G, Block.B }, new[] { Block.B, Block.G, Block.R, Block.Y },
    };

    [Scene("03_StageSelect")]
    static void StageSelectScene()
    {
        MainCamera();
        StageSelectManager select = Obj("StageSelectManager", typeof(StageSelectManager), typeof(StageSelectSoundManager)).GetComponent<StageSelectManager>();
        GameObject stages = FieldObject(select, "stages");
        Image[] images = new Image[12];
        for (int i = 0; i < 12; i++)
        {
            GameObject stage = Child(stages, "Stage" + (i + 1), typeof(Image), typeof(Button));
            Localized(stage, "name", ((ZODIAC)i).ToString());
            images[i] = stage.GetComponent<Image>();
        }
        select.stageImage = images;
        Field(select, "totalProgressRateBar");
        select.totalProgressRateBar.maxValue = 12f;
        Localized(FieldObject(select, "title"), "titleText", "Stage");
    }

    [Scene("04_StageLobby")]
    static void StageLobbyScene()
    {
        MainCamera();
        StageLobbyManager lobby = Obj("StageLobbyManager", typeof(StageLobbyManager), typeof(StageLobbySoundManager)).GetComponent<StageLobbyManager>();
        GameObject item = FieldObject(lobby, "item");
        Image[] items = new Image[12];
        for (int i = 0; i < 12; i++) items[i] = Child(item, "Item" + i.ToString("00"), typeof(Image)).GetComponent<Image>();
        lobby.itemImage = items;
        Image[] disposables = new Image[3];
        for (int i = 0; i < 3; i++) disposables[i] = Child(item, "Disposable" + i, typeof(Image)).GetComponent<Image>();
        lobby.disposableItemImage = disposables;
        Inactive(lobby, "itemExplainPopup");
        Under(lobby.itemExplainPopup, lobby, "itemExplainText");
        CanvasGroup help = (CanvasGroup)Field(lobby, "stageEnterHelp");
        help.alpha = 0f;
        help.gameObject.SetActive(false);
    }

    [Scene("Stage01"), Scene("Stage02"), Scene("Stage03"), Scene("Stage04"), Scene("Stage05"), Scene("Stage06"),
     Scene("Stage07"), Scene("Stage08"), Scene("Stage09"), Scene("Stage10"), Scene("Stage11"), Scene("Stage12")]
    static void StageScene(string name)
    {
        int stage = int.Parse(name.Substring(5));
        // the stage's own song: bgms[stage] (the stage lobby has chosen it already; a scene loaded on its own plays its own)
        Manager.Instance.selectStage = stage;
        SoundManager.Instance.selectedBGM = stage;

        GameObject go = BlockScene(typeof(GameManager), typeof(GameBlockManager), typeof(GameSoundManager));
        GameManager game = go.GetComponent<GameManager>();
        game.appearBlock = stageColours[stage - 1];
        game.banOrder = stageBans[stage - 1];
        GameSounds(go.GetComponent<GameSoundManager>());

        foreach (string s in new[] { "hpGage", "hpGageBack" })
        {
            Slider hp = (Slider)Field(game, s);
            hp.maxValue = 100f;
            hp.value = 100f;
        }
        game.movingNote = Notes(go);
        game._feverBackground = FeverBackground(go);
        foreach (Image w in FieldArray<Image>(game, "warning")) Transparent(w);
        foreach (Image b in FieldArray<Image>(game, "banImage")) b.gameObject.SetActive(false);
        foreach (Image b in FieldArray<Image>(game, "blockImage")) b.gameObject.SetActive(false);

        GameObject pause = Popup(game, "pausePopup");
        Under(pause, game, "pausePanel", "bgmText", "fxText");
        GameObject clear = Popup(game, "gameClearPopup");
        Under(clear, game, "gameClearPanel", "thisStageName", "thisStageImage", "thisStageClearImage", "clearNextTextGroup");
        GameObject next = ((CanvasGroup)Field(game, "clearNextTextGroup")).gameObject;
        game.clearNextTextGroup.alpha = 0f;
        Under(next, game, "clearNextText", "clearNextStageImage", "clearNextStageName", "clearNextItemImage", "clearNextItemName");
        foreach (Graphic g in new Graphic[] { game.thisStageClearImage, game.clearNextStageImage, game.clearNextStageName, game.clearNextItemImage, game.clearNextItemName })
            Transparent(g);
        GameObject result = Popup(game, "resultPopup");
        Under(result, game, "resultPanel", "resultMaxComboText", "resultScoreText", "resultCoinText", "resultAdsButton", "resultAD",
            "resultRetryButton", "resultNextButton", "resultADEmptyPopup");
        Under(game.resultAD, game, "resultAdsText1", "resultAdsText2");
        Inactive(game, "resultAD", "resultADEmptyPopup", "resultNextButton");
    }

    [Scene("Tutorial")]
    static void TutorialScene()
    {
        GameObject go = BlockScene(typeof(TutorialManager), typeof(TutorialBlockManager), typeof(TutorialSoundManager));
        TutorialManager tutorial = go.GetComponent<TutorialManager>();
        GameSounds(go.GetComponent<TutorialSoundManager>());
        tutorial.movingNote = Notes(go);
        tutorial._feverBackground = FeverBackground(go);
        foreach (Image w in FieldArray<Image>(tutorial, "warning")) Transparent(w);
        foreach (Image b in FieldArray<Image>(tutorial, "banImage")) b.gameObject.SetActive(false);
        Transparent((Text)Field(tutorial, "tutorialTextUI"));

        GameObject clear = Popup(tutorial, "gameClearPopup");
        Under(clear, tutorial, "gameClearPanel", "clearNextTextGroup");
        GameObject next = ((CanvasGroup)Field(tutorial, "clearNextTextGroup")).gameObject;
        tutorial.clearNextTextGroup.alpha = 0f;
        tutorial.clearNextStageName = Localized(next, "clearNextStageName", ZODIAC.ARIES.ToString());
        tutorial.clearNextItemName = Localized(next, "clearNextItemName", "ItemName1");
        Under(next, tutorial, "clearNextStageImage", "clearNextItemImage");
        GameObject result = Popup(tutorial, "resultPopup");
        Under(result, tutorial, "resultPanel", "resultMaxComboText", "resultScoreText", "resultCoinText");
    }

    // ---- parts of the stage and tutorial scenes -----------------------------------------------------------------

    /// <summary>The 8 moving notes of the beat bar: the even ones start at the left, the odd ones at the right (inactive
    /// until they move); a pair counts a tap when its notes are less than 150 apart.</summary>
    static Image[] Notes(GameObject parent)
    {
        GameObject bar = Child(parent, "notes");
        Image[] notes = new Image[8];
        for (int i = 0; i < 8; i++)
        {
            GameObject note = Inactive(Child(bar, "movingNote" + i, typeof(Image)));
            note.transform.localPosition = new Vector3(i % 2 == 0 ? -300f : 300f, -500f, 0f);
            notes[i] = note.GetComponent<Image>();
        }
        return notes;
    }

    /// <summary>The two fever backgrounds (images at y 0 and -1280 that scroll in fever), hidden until fever.</summary>
    static Transform[] FeverBackground(GameObject parent)
    {
        Transform[] backgrounds = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject b = Inactive(Child(parent, "_feverBackground" + i, typeof(Image)));
            b.transform.localPosition = new Vector3(0f, -1280f * i, 0f);
            Transparent(b.GetComponent<Image>());
            backgrounds[i] = b.transform;
        }
        return backgrounds;
    }

    /// <summary>A popup: a CanvasGroup, hidden (alpha 0, not blocking); returns its object.</summary>
    static GameObject Popup(Component owner, string field)
    {
        CanvasGroup popup = (CanvasGroup)Field(owner, field);
        popup.alpha = 0f;
        popup.blocksRaycasts = false;
        return popup.gameObject;
    }

    static void Transparent(Graphic g)
    {
        g.color = new Color(g.color.r, g.color.g, g.color.b, 0f);
    }

    /// <summary>An array field filled as the loader would (its objects made now).</summary>
    static T[] FieldArray<T>(Component c, string field) where T : UnityEngine.Object
    {
        return (T[])Field(c, field);
    }

    /// <summary>The sound manager's effect clips: one second each (the clear effect's length sets the clear sound's time).</summary>
    static void GameSounds(Component sound)
    {
        foreach (FieldInfo f in sound.GetType().GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(sound, Clip(f.Name, 1f));
    }
}
