// The two-player VS mode: its lobby "07_VSLobby" and "StageVS", where VSBlockManager runs one board a player on one
// screen: player 1 (user 0, blockSet[0]) in the bottom half, player 2 (user 1, blockSet[1]) in the top half, as the
// VS lobby splits the screen. The block prefabs come from Scenes.Blocks.cs.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The boards stand on the camera's screen-up diagonal, -+VSBoardOffset on x and z from the point the camera
    /// looks at; VSBlockManager lays each 4 x 4 x 4 board around its blockSet (x and z -1.5..1.5, y 0..3), and the camera
    /// (orthographic size 8: 80 pixels a unit) shows the block centres of board 0 at about x 190..530, y 150..450 and those
    /// of board 1 at about x 190..530, y 790..1170: a tap below the middle is player 1's, above it player 2's.</summary>
    public const float VSBoardOffset = 3.75f;

    [Scene("07_VSLobby")]
    static void VSLobbyScene()
    {
        MainCamera();
        GameObject go = Obj("VSLobbyManager", typeof(VSLobbyManager), typeof(VSLobbySoundManager));
        VSLobbyManager lobby = go.GetComponent<VSLobbyManager>();
        go.GetComponent<VSLobbySoundManager>().bgm = Clip("VSLobby", 60f);
        lobby.readyButtonSprite = new[] { new Sprite { name = "notReady" }, new Sprite { name = "ready" } };

        // the lobby's background: a press on empty space is over it, as on the device
        EventSystem.SetScreenRect(Child(go, "Background", typeof(Image)), 0f, 0f, 720f, 1280f);

        // each player's half: the ready button, the 12 item buttons ("ItemNN": a held press shows the explanation)
        // and the explanation popup; player 1 is the bottom half, player 2 the top half
        lobby.readyButton = new Image[2];
        lobby.item = new Transform[2];
        lobby.itemExplainPopup = new GameObject[2];
        lobby.itemExplainText = new Text[2];
        Image[][] images = { new Image[12], new Image[12] }, outlines = { new Image[12], new Image[12] };
        GameObject[][] marks = { new GameObject[12], new GameObject[12] };
        for (int p = 0; p < 2; p++)
        {
            float bottom = p == 0 ? 0f : 640f;
            GameObject half = Child(go, "Player" + (p + 1));
            lobby.readyButton[p] = Child(half, "ReadyButton" + (p + 1), typeof(Image), typeof(Button)).GetComponent<Image>();
            Label(lobby.readyButton[p].gameObject, "ReadyText", "READY");
            lobby.item[p] = Child(half, "Items" + (p + 1)).transform;
            for (int i = 0; i < 12; i++)
            {
                GameObject button = Child(lobby.item[p].gameObject, "Item" + i.ToString("00"), typeof(Image), typeof(Button));
                EventSystem.SetScreenRect(button, 30f + (i % 6) * 110f, bottom + 300f - (i / 6) * 110f, 100f, 100f);
                images[p][i] = button.GetComponent<Image>();
                outlines[p][i] = Child(button, "outline", typeof(Image)).GetComponent<Image>();
                marks[p][i] = Child(button, "selectedMark", typeof(Image));
            }
            lobby.itemExplainPopup[p] = Inactive(Child(half, "ExplainPopup" + (p + 1)));
            lobby.itemExplainText[p] = Label(lobby.itemExplainPopup[p], "ExplainText" + (p + 1), "", 30);
        }
        lobby.itemImage1 = images[0];
        lobby.itemImage2 = images[1];
        lobby.itemOutlineImage1 = outlines[0];
        lobby.itemOutlineImage2 = outlines[1];
        lobby.itemSelectedMark1 = marks[0];
        lobby.itemSelectedMark2 = marks[1];
        Label(FieldObject(lobby, "center"), "VSText", "VS", 80);
    }

    [Scene("StageVS")]
    static void VSScene()
    {
        // the camera of the block scenes, looking at the point between the two boards
        Vector3 forward = Quaternion.Euler(49f, 45f, 0f) * Vector3.forward;
        BlockCamera(new Vector3(0f, 1.5f, 0f) - forward * 20f, 8f);
        GameObject go = Obj("VSManager", typeof(VSManager), typeof(VSBlockManager), typeof(VSSoundManager));
        VSManager vs = go.GetComponent<VSManager>();
        VSBlockManager blocks = go.GetComponent<VSBlockManager>();
        BlockPrefabs(blocks);
        GameSounds(go.GetComponent<VSSoundManager>());
        blocks.blockSet = new[] { Obj("BlockSet1").transform, Obj("BlockSet2").transform };
        blocks.blockSet[0].position = new Vector3(-VSBoardOffset, 0f, -VSBoardOffset);
        blocks.blockSet[1].position = new Vector3(VSBoardOffset, 0f, VSBoardOffset);

        // the shared beat notes in the middle of the screen, between the boards (as in the other beat modes, a pair
        // slides from x = -360 and 360 to 0 in two beats)
        GameObject canvas = Obj("Canvas");
        vs.movingNote = Notes(canvas, 360f, 0f);
        vs.appearBlock = new[] { Block.Y, Block.R, Block.G, Block.B };
        // as in OffBeat: no ban for the first 10 s, then a colour every 10 s (after a 3 s warning), for both players at once
        vs.banOrder = new[] { Block.NONE, Block.Y, Block.R, Block.G, Block.B };

        // each player's HP bars and gauges (arrays by user; the fields suffixed 1 and 2 are player 1's and player 2's)
        vs.hpGage = new Slider[2];
        vs.hpGageBack = new Slider[2];
        HpBars(vs, canvas);
        for (int p = 1; p <= 2; p++)
        {
            Set(vs, "blockImage" + p, new Image[4]);
            Set(vs, "banImage" + p, new Image[4]);
            Set(vs, "warning" + p, new Image[2]);
            Set(vs, "feverShield" + p, new Image[3]);
            Set(vs, "selectItem" + p, new Image[3]);
            Set(vs, "itemEffect" + p, new Image[9]);
            Set(vs, "itemInEffect" + p, new Image[9]);
            Set(vs, "floorParicle" + p, new ParticleSystem[5]);
            foreach (Image w in (Image[])Field(vs, "warning" + p)) Transparent(w);
            foreach (string hidden in new[] { "blockImage", "banImage" })
                foreach (Image b in (Image[])Field(vs, hidden + p)) b.gameObject.SetActive(false);
        }
        foreach (string perPlayer in new[] { "hpGageImage", "_fever", "_feverGaugeTransform", "_feverSizeRed", "_feverSizeYellow", "_combo",
            "_comboSizeRed", "_comboSizeYellow", "_missSizeRed", "_missSizeWhite", "scorePlusRateText", "coinPlusRateText", "hpUp", "hpPotion" })
            Set(vs, perPlayer, Array.CreateInstance(vs.GetType().GetField(perPlayer).FieldType.GetElementType(), 2));

        GameObject pause = Popup(vs, "pausePopup");
        Under(pause, vs, "pausePanel");
        Label(pause, "RetryButton", "RETRY");
        Label(pause, "HomeButton", "HOME");
        GameObject result = Popup(vs, "resultPopup");
        Under(result, vs, "resultPanel", "resultWinnerText");
        vs.resultScoreText = new[] { Label(result, "resultScoreText1", ""), Label(result, "resultScoreText2", "") };
        vs.resultCoinText = new[] { Label(result, "resultCoinText1", ""), Label(result, "resultCoinText2", "") };
        Label(result, "RetryButton", "RETRY");
        Label(result, "HomeButton", "HOME");
        vs.scoreText = new[] { Label(canvas, "scoreText1", ""), Label(canvas, "scoreText2", "") };
    }
}
