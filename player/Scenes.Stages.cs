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
    /// <summary>
    /// Indexed by stage number minus one, like stageColours: stages 1 to 6 have an empty ban order,
    /// and stage 9 (index 8) goes yellow, a turn without a ban, then red, over its four colours.
    /// </summary>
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
            // Stage objects are named Stage1..Stage12, while the zodiac name and the image slot
            // use i from 0.
            GameObject stage = Child(stages, "Stage" + (i + 1), typeof(Image), typeof(Button));
            // The label's key is the ZODIAC name for i, so ZODIAC's values 0 to 11 must follow
            // stage order.
            Localized(stage, "name", ((ZODIAC)i).ToString());
            images[i] = stage.GetComponent<Image>();
        }
        select.stageImage = images;
        // The returned value is unused; the next line goes through select.totalProgressRateBar,
        // which has to be filled by this call.
        Field(select, "totalProgressRateBar");
        // One unit a stage: a full bar means all 12 stages.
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
        // Two-digit names Item00..Item11, in the order of lobby.itemImage.
        for (int i = 0; i < 12; i++) items[i] = Child(item, "Item" + i.ToString("00"), typeof(Image)).GetComponent<Image>();
        lobby.itemImage = items;
        Image[] disposables = new Image[3];
        for (int i = 0; i < 3; i++) disposables[i] = Child(item, "Disposable" + i, typeof(Image)).GetComponent<Image>();
        lobby.disposableItemImage = disposables;
        Inactive(lobby, "itemExplainPopup");
        // Under reaches the popup through lobby.itemExplainPopup, so it follows the Inactive call
        // that names that field.
        Under(lobby.itemExplainPopup, lobby, "itemExplainText");
        // The stage-enter help starts both fully transparent and inactive.
        CanvasGroup help = (CanvasGroup)Field(lobby, "stageEnterHelp");
        help.alpha = 0f;
        help.gameObject.SetActive(false);
    }

    [Scene("Stage01"), Scene("Stage02"), Scene("Stage03"), Scene("Stage04"), Scene("Stage05"), Scene("Stage06"),
     Scene("Stage07"), Scene("Stage08"), Scene("Stage09"), Scene("Stage10"), Scene("Stage11"), Scene("Stage12")]
    static void StageScene(string name)
    {
        // The stage number comes from the scene name: Stage07 gives "07", so 7, and index 6 into
        // stageColours and stageBans.
        int stage = int.Parse(name.Substring(5));
        GameObject go = BlockScene(typeof(GameManager), typeof(GameBlockManager), typeof(GameSoundManager));
        GameManager game = go.GetComponent<GameManager>();
        // Stage 1 gets yellow and red and an empty ban order; stage 12 gets all four colours and
        // the ban order blue, green, red, yellow.
        game.appearBlock = stageColours[stage - 1];
        game.banOrder = stageBans[stage - 1];
        // Each AudioClip field of the sound manager gets a one-second clip named after the field.
        GameSounds(go.GetComponent<GameSoundManager>());

        // Called with no parent, unlike the arcade modes, which pass their canvas; both bars start
        // full at 100.
        HpBars(game);
        // The stage notes start at x = -300 and +300 at height -500, where the arcade modes use
        // 360 and 500 under a canvas.
        game.movingNote = Notes(Child(go, "notes"), 300f, -500f);
        game._feverBackground = FeverBackground(go);
        // The warning images start invisible through alpha, while the ban and block images start
        // inactive.
        foreach (Image w in (Image[])Field(game, "warning")) Transparent(w);
        foreach (Image b in (Image[])Field(game, "banImage")) b.gameObject.SetActive(false);
        foreach (Image b in (Image[])Field(game, "blockImage")) b.gameObject.SetActive(false);

        GameObject pause = Popup(game, "pausePopup");
        Under(pause, game, "pausePanel", "bgmText", "fxText");
        GameObject clear = Popup(game, "gameClearPopup");
        Under(clear, game, "gameClearPanel", "thisStageName", "thisStageImage", "thisStageClearImage", "clearNextTextGroup");
        // The group's object holds the next-stage parts made below; the group itself starts at
        // alpha 0.
        GameObject next = ((CanvasGroup)Field(game, "clearNextTextGroup")).gameObject;
        game.clearNextTextGroup.alpha = 0f;
        Under(next, game, "clearNextText", "clearNextStageImage", "clearNextStageName", "clearNextItemImage", "clearNextItemName");
        // These five start at alpha 0, while the clear popup's other parts keep their colour.
        foreach (Graphic g in new Graphic[] { game.thisStageClearImage, game.clearNextStageImage, game.clearNextStageName, game.clearNextItemImage, game.clearNextItemName })
            Transparent(g);
        GameObject result = Popup(game, "resultPopup");
        Under(result, game, "resultPanel", "resultMaxComboText", "resultScoreText", "resultCoinText", "resultAdsButton", "resultAD",
            "resultRetryButton", "resultNextButton", "resultADEmptyPopup");
        // The ad offer's two texts go under resultAD, which the line before lists among the result
        // popup's parts, so that order matters.
        Under(game.resultAD, game, "resultAdsText1", "resultAdsText2");
        // The ad offer, its empty-ad popup and the next button start inactive; the retry and ads
        // buttons stay active.
        Inactive(game, "resultAD", "resultADEmptyPopup", "resultNextButton");
    }

    [Scene("Tutorial")]
    static void TutorialScene()
    {
        // The tutorial's managers are added in the same order as a stage's: manager, block
        // manager, sound manager.
        GameObject go = BlockScene(typeof(TutorialManager), typeof(TutorialBlockManager), typeof(TutorialSoundManager));
        TutorialManager tutorial = go.GetComponent<TutorialManager>();
        GameSounds(go.GetComponent<TutorialSoundManager>());
        tutorial.movingNote = Notes(Child(go, "notes"), 300f, -500f);
        tutorial._feverBackground = FeverBackground(go);
        foreach (Image w in (Image[])Field(tutorial, "warning")) Transparent(w);
        foreach (Image b in (Image[])Field(tutorial, "banImage")) b.gameObject.SetActive(false);
        // The tutorial text starts at alpha 0.
        Transparent((Text)Field(tutorial, "tutorialTextUI"));

        GameObject clear = Popup(tutorial, "gameClearPopup");
        Under(clear, tutorial, "gameClearPanel", "clearNextTextGroup");
        GameObject next = ((CanvasGroup)Field(tutorial, "clearNextTextGroup")).gameObject;
        tutorial.clearNextTextGroup.alpha = 0f;
        // Unlike a stage, the clear popup's next-stage and next-item names are labels with fixed
        // keys: the ARIES name and ItemName1.
        tutorial.clearNextStageName = Localized(next, "clearNextStageName", ZODIAC.ARIES.ToString());
        tutorial.clearNextItemName = Localized(next, "clearNextItemName", "ItemName1");
        Under(next, tutorial, "clearNextStageImage", "clearNextItemImage");
        GameObject result = Popup(tutorial, "resultPopup");
        Under(result, tutorial, "resultPanel", "resultMaxComboText", "resultScoreText", "resultCoinText");
    }

    // ---- parts of the block scenes (stages, tutorial, arcade modes, VS) -----------------------------------------

    /// <summary>The 8 moving notes of the beat bar, under parent at height y: the even ones start at -x, the odd ones at x
    /// (inactive until they move; a pair slides to 0 in two beats); a pair counts a tap when its notes are less than 150 apart.</summary>
    static Image[] Notes(GameObject parent, float x, float y)
    {
        Image[] notes = new Image[8];
        for (int i = 0; i < 8; i++)
        {
            GameObject note = Inactive(Child(parent, "movingNote" + i, typeof(Image)));
            // Even indexes start left, odd right: with x = 300, note 0 sits at -300 and note 1 at
            // 300, and notes 2k and 2k+1 form pair k.
            note.transform.localPosition = new Vector3(i % 2 == 0 ? -x : x, y, 0f);
            notes[i] = note.GetComponent<Image>();
        }
        return notes;
    }

    /// <summary>The HP bars (fields hpGage and hpGageBack, made under parent if given; in VS arrays, one bar a player), full at 100.</summary>
    static void HpBars(Component owner, GameObject parent = null)
    {
        foreach (string bar in new[] { "hpGage", "hpGageBack" })
        {
            object v = Field(owner, bar, parent);
            // A field may hold one Slider or, in VS, an array of them; a single slider is wrapped
            // so both go through the same loop.
            foreach (Slider hp in v as Slider[] ?? new[] { (Slider)v })
            {
                hp.maxValue = 100f;
                hp.value = 100f;
            }
        }
    }

    /// <summary>The two fever backgrounds (images at y 0 and -1280 that scroll in fever), hidden until fever.</summary>
    static Transform[] FeverBackground(GameObject parent)
    {
        Transform[] backgrounds = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject b = Inactive(Child(parent, "_feverBackground" + i, typeof(Image)));
            // Background 0 sits at y 0 and background 1 at y -1280, one 1280-pixel screen height
            // below it.
            b.transform.localPosition = new Vector3(0f, -1280f * i, 0f);
            // Besides starting inactive, each background starts at alpha 0.
            Transparent(b.GetComponent<Image>());
            backgrounds[i] = b.transform;
        }
        return backgrounds;
    }

    /// <summary>A popup: a CanvasGroup (made under parent if given), hidden (alpha 0, not blocking); returns its object.</summary>
    static GameObject Popup(Component owner, string field, GameObject parent = null)
    {
        CanvasGroup popup = (CanvasGroup)Field(owner, field, parent);
        // Alpha 0 hides the popup and blocksRaycasts false lets taps pass through it, while its
        // object stays active.
        popup.alpha = 0f;
        popup.blocksRaycasts = false;
        return popup.gameObject;
    }

    static void Transparent(Graphic g)
    {
        // Only alpha changes; red, green and blue keep their values.
        g.color = new Color(g.color.r, g.color.g, g.color.b, 0f);
    }

    /// <summary>The sound manager's effect clips: one second each (the clear effect's length sets the clear sound's time).</summary>
    static void GameSounds(Component sound)
    {
        // Type.GetFields() lists public fields only; each one typed AudioClip, whatever its name,
        // gets a one-second clip named after it.
        foreach (FieldInfo f in sound.GetType().GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(sound, Clip(f.Name, 1f));
    }
}
