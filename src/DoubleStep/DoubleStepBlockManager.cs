/*
 * Builds and runs a cubic grid of clickable blocks for a beat-timed matching mode. Awake lays out
 * each cell as a hidden pooled block, and tagged obstacle cells are recorded but never pooled.
 * After a start delay, self-restarting coroutines take random pooled blocks, give them a colour or
 * an item type, and raise them into place. A block can be clicked only after its rise ends and it
 * joins workBlockLists; InBlock checks the click against the moving-note timing, and BlockInsert
 * grows a group in selectedBlockLists until the group is complete or breaks. Completed groups pass
 * through BlockEffect, Correct or InCorrect, then ClearPick, which returns their blocks to the
 * pool; broken groups pass through CancelPick. The pool, work and selection lists, linkBlock and
 * clickItem are shared state that these steps read and reset, so their call order matters.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Singleton component, so other scripts reach it through
/// Singleton&lt;DoubleStepBlockManager&gt;.Instance. Its public lists and the blocks grid are read
/// from outside, so they must stay consistent with the bookkeeping in BlockDefine, ClearPick and
/// CancelPick.
/// </summary>
public class DoubleStepBlockManager : Singleton<DoubleStepBlockManager>
{
    /// <summary>
    /// Manager, item, mode and sound singletons are cached in Start, not Awake, so any code that
    /// runs during Awake must not use them.
    /// </summary>
    private Manager _manager;
    private ItemManager _itemManager;
    private DoubleStepManager _doubleStepManager;
    private DoubleStepSoundManager _doubleStepSoundManager;
    /// <summary>
    /// Offset that centres the grid on the origin: (_gridSize - 1) / 2, so 2 for a 5-wide grid and
    /// 1.5 for a 4-wide grid.
    /// </summary>
    private ObscuredFloat _gridCenter;
    /// <summary>
    /// Cells per horizontal layer, _gridSize squared (25 for a grid of 5).
    /// </summary>
    private ObscuredInt _layerBlockNum;
    /// <summary>
    /// Cells in the whole grid, _layerBlockNum times _gridLayerSize (125 for 5 by 5 by 5); the
    /// spawn loop in Awake walks exactly this many indices.
    /// </summary>
    private ObscuredInt _totalBlockNum;

    /// <summary>
    /// Width and depth of the grid in cells. Awake reads it to size blocks and to choose a camera
    /// preset, so changing it after Awake has no effect on the layout.
    /// </summary>
    public ObscuredInt _gridSize = 5;
    /// <summary>
    /// Number of vertical layers; it is the middle dimension of blocks and of each block name.
    /// </summary>
    public ObscuredInt _gridLayerSize = 5;
    /// <summary>
    /// Parent of all spawned blocks. Awake moves it to (_gridCenter, 0, _gridCenter), so block
    /// local positions, which are offset by -_gridCenter, land on whole world coordinates from 0 to
    /// _gridSize - 1.
    /// </summary>
    public Transform blockSet;
    /// <summary>
    /// Parent transform of the pooled explosion particle instances made in Awake.
    /// </summary>
    public Transform particles;
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;
    public GameObject rawBlock;
    public Material materialSelect;
    /// <summary>
    /// Outer materials for Y, R, G and B blocks at indices 0 to 3; the same index order is used by
    /// blockMaterialIn and by both ban arrays.
    /// </summary>
    public Material[] blockMaterial;
    /// <summary>
    /// Inner (child renderer) materials per colour; CancelPick restores these when a selection is
    /// undone, replacing materialSelect.
    /// </summary>
    public Material[] blockMaterialIn;
    /// <summary>
    /// Outer materials shown instead of blockMaterial when a block's colour equals
    /// _doubleStepManager.banBlock at spawn time.
    /// </summary>
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    /// <summary>
    /// Outer material shared by all item blocks; the inner material picks the specific item.
    /// </summary>
    public Material itemMaterial;
    /// <summary>
    /// Inner item materials; BlockDefine indexes them by ItemInfo.itemIndex and CancelPick by a
    /// fixed zodiac order from 0 for ARIES to 11 for PISCES.
    /// </summary>
    public Material[] itemMaterialIn;
    /// <summary>
    /// Round-robin cursors into the five particle pools; ParticleEffect advances each cursor and
    /// wraps it to 0 at the pool size.
    /// </summary>
    private int yParticleIndex;
    private int rParticleIndex;
    private int gParticleIndex;
    private int bParticleIndex;
    private int iParticleIndex;
    /// <summary>
    /// Grid of all cells indexed [x, layer, z], holding both pooled blocks and obstacle cells, so
    /// an entry's type may be OBSTACLE as well as a colour, an item or NONE.
    /// </summary>
    [NonSerialized] public BlockComponents[,,] blocks;
    /// <summary>
    /// Scene objects tagged OBSTACLE, found once in Awake; their cells are filled in blocks and
    /// skipped when pooled blocks are created.
    /// </summary>
    private GameObject[] obstacleBlocks;
    /// <summary>
    /// Colour of the group being built. It is set by the first non-item block (or by the first
    /// colour after an item) and decides how many blocks finish the group; ClearPick and CancelPick
    /// reset it to NONE.
    /// </summary>
    private Block linkBlock;

    /// <summary>
    /// Off-screen parking spot where pooled blocks are created and returned to by ClearPick.
    /// </summary>
    private Vector3 _basePos = new Vector3(0f, -30f, 0f);
    /// <summary>
    /// Camera placements for grid widths 3, 4 and anything else, in that order; cameraSize uses the
    /// same index.
    /// </summary>
    private Vector3[] cameraPosition = new Vector3[] { new Vector3(-6f, 13f, -6f), new Vector3(-6f, 14f, -6f), new Vector3(-6f, 15f, -6f) };
    /// <summary>
    /// Orthographic sizes matching cameraPosition, so a wider grid gets a larger view.
    /// </summary>
    private ObscuredFloat[] cameraSize = new ObscuredFloat[] { 5.6f, 6.8f, 8f };
    /// <summary>
    /// Per-colour rewards indexed by the numeric value of a one-letter block type minus one, as
    /// computed in Correct; multi-letter types fall back to index 0.
    /// </summary>
    [NonSerialized] public readonly ObscuredInt[] blockHp = new ObscuredInt[] { 3, 8, 13, 18 };
    /// <summary>
    /// Base score per completed group, multiplied in Correct by the combo length or by 3 during
    /// fever.
    /// </summary>
    [NonSerialized] public readonly ObscuredInt[] blockScore = new ObscuredInt[] { 10, 20, 30, 40 };
    /// <summary>
    /// Base coins per completed group before totalCoinPlusRate is applied.
    /// </summary>
    [NonSerialized] public readonly ObscuredInt[] blockCoin = new ObscuredInt[] { 3, 4, 5, 6 };
    /// <summary>
    /// Completed groups since the last miss. Correct appends to it and both miss paths clear it, so
    /// its Count is the score multiplier.
    /// </summary>
    [NonSerialized] public List<Block> combo = new List<Block>();
    /// <summary>
    /// Only its Count is read in this class: a shield is spent on a miss only when this list is not
    /// empty.
    /// </summary>
    [NonSerialized] public List<Block> feverCombo = new List<Block>();
    /// <summary>
    /// Five pooled particle systems per colour plus an item pool, each paired by index with a
    /// transform list so ParticleEffect can move and replay an instance without GetComponent calls.
    /// </summary>
    private List<ParticleSystem> yParticleLists = new List<ParticleSystem>();
    private List<Transform> yParticleTransformLists = new List<Transform>();
    private List<ParticleSystem> rParticleLists = new List<ParticleSystem>();
    private List<Transform> rParticleTransformLists = new List<Transform>();
    private List<ParticleSystem> gParticleLists = new List<ParticleSystem>();
    private List<Transform> gParticleTransformLists = new List<Transform>();
    private List<ParticleSystem> bParticleLists = new List<ParticleSystem>();
    private List<Transform> bParticleTransformLists = new List<Transform>();
    private List<ParticleSystem> iParticleLists = new List<ParticleSystem>();
    private List<Transform> iParticleTransformLists = new List<Transform>();

    /// <summary>
    /// Pool of hidden, typeless blocks waiting to be spawned. BlockDefine removes one at random and
    /// ClearPick adds cleared blocks back; obstacles are never in it.
    /// </summary>
    [NonSerialized] public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Blocks that have finished rising and can be clicked. InBlock ignores any object not found
    /// here by name, and ClearPick removes cleared blocks.
    /// </summary>
    [NonSerialized] public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Blocks of the group being built, in click order; BlockInsert reads them by position 0 to 3,
    /// which is why each count branch indexes count - 1.
    /// </summary>
    [NonSerialized] public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Live blocks of each colour, filled in BlockDefine and emptied per block in ClearPick; item
    /// blocks go into none of them.
    /// </summary>
    [NonSerialized] public List<BlockComponents> yBlockLists = new List<BlockComponents>();
    [NonSerialized] public List<BlockComponents> rBlockLists = new List<BlockComponents>();
    [NonSerialized] public List<BlockComponents> gBlockLists = new List<BlockComponents>();
    [NonSerialized] public List<BlockComponents> bBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Linear cell indices taken by obstacles, using the same numbering as the spawn loop, so that
    /// loop can skip those cells.
    /// </summary>
    private List<int> obstacleBlockIndexList = new List<int>();
    /// <summary>
    /// True once an item block is part of the current group. InBlock then refuses a second item,
    /// and BlockInsert switches to the branches where the next colour sets linkBlock.
    /// </summary>
    private ObscuredBool clickItem = false;

    /// <summary>
    /// Sets up the grid, camera, obstacle cells, the full block pool and the particle pools. It
    /// runs before Start, so everything here must avoid the singletons cached there.
    /// </summary>
    private void Awake()
    {
        // Sized from the inspector values at this point; later changes to _gridSize do not resize
        // the array.
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
        // Dividing by 2f keeps the half for even widths: a width of 4 gives 1.5.
        _gridCenter = (_gridSize - 1) / 2f;
        _layerBlockNum = _gridSize * _gridSize;
        _totalBlockNum = _layerBlockNum * _gridLayerSize;

        // 블럭조각상 위치 강제지정
        blockSet.position = new Vector3(_gridCenter, 0f, _gridCenter);

        // 메인카메라 위치 강제지정
        if (_gridSize == 3)
        {
            // Width 3 uses preset 0 and width 4 uses preset 1; every other width, including the
            // default 5, falls through to preset 2.
            Camera.main.transform.position = cameraPosition[0];
            Camera.main.orthographicSize = cameraSize[0];
        }
        else if (_gridSize == 4)
        {
            Camera.main.transform.position = cameraPosition[1];
            Camera.main.orthographicSize = cameraSize[1];
        }
        else
        {
            Camera.main.transform.position = cameraPosition[2];
            Camera.main.orthographicSize = cameraSize[2];
        }

        // 장애물블럭 검색
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");

        // Obstacles are handled first so that their indices are in obstacleBlockIndexList before
        // the spawn loop checks it.
        if (obstacleBlocks.Length > 0)
        {
            for (int i = 0; i < obstacleBlocks.Length; i++)
            {
                // Local position under the obstacle's parent, expected to be whole-number cell
                // offsets centred like spawned blocks, with y as the layer.
                Vector3 tempPos = obstacleBlocks[i].transform.localPosition;
                BlockComponents tempBlockComponents = new BlockComponents();
                // Example for a 5-wide grid: an obstacle at local (0, 1, -1) is named "2:1:1", the
                // same x:layer:z format BlockDefine parses for pooled blocks.
                tempBlockComponents.name = GetBlockName(tempPos);
                tempBlockComponents.type = Block.OBSTACLE;
                // For the same obstacle, (0+2)*5 + (-1+2) + 1*25 = 36, which the spawn loop then
                // skips.
                tempBlockComponents.blockIndex = GetBlockNumber(tempPos);
                tempBlockComponents.blockTransform = obstacleBlocks[i].transform;
                tempBlockComponents.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                tempBlockComponents.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                // Each block prefab is expected to have a child at index 0 carrying the inner
                // MeshRenderer; GetChild(0) throws if there is none.
                tempBlockComponents.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                tempBlockComponents.selected = false;
                tempBlockComponents.blockTransform.name = tempBlockComponents.name;
                // Obstacles get no entry in restBlockLists, so BlockDefine can never pick their
                // cells.
                obstacleBlockIndexList.Add(tempBlockComponents.blockIndex);
                // Rounding converts the float offset back to an array index; the obstacle at (0,
                // 1, -1) goes to blocks[2, 1, 1].
                blocks[Mathf.RoundToInt(tempPos.x + _gridCenter), Mathf.RoundToInt(tempPos.y), Mathf.RoundToInt(tempPos.z + _gridCenter)] = tempBlockComponents;
            }
        }

        // 블럭 생성
        for (int i = 0; i < _totalBlockNum; i++)
        {
            // 장애물 블럭 인덱스와 중복될 경우 pass
            if (obstacleBlockIndexList.Contains(i))
            {
                // Skipping here leaves the obstacle's entry in blocks untouched and keeps its cell
                // out of the pool.
                continue;
            }

            // Index i is split as x = (i mod layer) / width, layer = i / layer, z = (i mod layer)
            // mod width. For width 5, i = 37 gives 12 within layer 1, so x = 2, z = 2 and the name
            // is "2:1:2".
            string tempName = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + (i % _layerBlockNum % _gridSize);
            // Created at the parking spot; BlockDefine later moves the block under its cell and
            // raises it.
            GameObject tempObject = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
            BlockComponents tempBlockComponents = new BlockComponents();
            tempBlockComponents.name = tempName;
            tempBlockComponents.type = Block.NONE;
            tempBlockComponents.blockIndex = i;
            tempBlockComponents.blockTransform = tempObject.transform;
            tempBlockComponents.blockCollider = tempObject.GetComponent<BoxCollider>();
            tempBlockComponents.blockRenderer = tempObject.GetComponent<MeshRenderer>();
            tempBlockComponents.blockChildRenderer = tempObject.transform.GetChild(0).GetComponent<MeshRenderer>();
            tempBlockComponents.selected = false;
            // New blocks are typeless and have no collider or renderer state set here; BlockDefine
            // enables the renderers and the rise callback enables the collider.
            restBlockLists.Add(tempBlockComponents);
            tempBlockComponents.blockTransform.SetParent(blockSet);
            tempBlockComponents.blockTransform.name = tempBlockComponents.name;
            // The tag "ready" marks an idle block; BlockDefine replaces it with the colour or item
            // name, and ClearPick restores it.
            tempBlockComponents.blockTransform.tag = "ready";
            // Same decomposition as the name, so the grid slot and the name always describe the
            // same cell.
            blocks[i % _layerBlockNum / _gridSize, i / _layerBlockNum, i % _layerBlockNum % _gridSize] = tempBlockComponents;
        }

        // 파티클 생성
        for (int i = 0; i < 5; i++)
        {
            // Five instances of each of the five explosion kinds; ParticleEffect reuses them in
            // turn, so a sixth burst of one kind restarts the oldest.
            GameObject tempObject;
            tempObject = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            tempObject.transform.SetParent(particles);
            yParticleLists.Add(tempObject.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(tempObject.transform);

            tempObject = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            tempObject.transform.SetParent(particles);
            rParticleLists.Add(tempObject.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(tempObject.transform);

            tempObject = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            tempObject.transform.SetParent(particles);
            gParticleLists.Add(tempObject.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(tempObject.transform);

            tempObject = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            tempObject.transform.SetParent(particles);
            bParticleLists.Add(tempObject.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(tempObject.transform);

            tempObject = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            tempObject.transform.SetParent(particles);
            iParticleLists.Add(tempObject.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(tempObject.transform);
        }
    }

    /// <summary>
    /// Caches the singletons first, because the coroutines and click handlers started from here use
    /// them.
    /// </summary>
    private void Start()
    {
        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
        _doubleStepManager = Singleton<DoubleStepManager>.Instance;
        _doubleStepSoundManager = Singleton<DoubleStepSoundManager>.Instance;
        
        // Started by name, which also lets StopCoroutine("Starter") end it.
        StartCoroutine("Starter");
    }

    /// <summary>
    /// Waits the mode's start delay, then starts music, block spawning and the ban rotation
    /// together so they share the same starting point.
    /// </summary>
    private IEnumerator Starter()
    {
        // With a start delay of 0, WaitForSeconds still yields for one frame.
        yield return new WaitForSeconds(_doubleStepManager.startDelay);

        // 클래식 비트맞추기 (임시)
        if (Singleton<SoundManager>.Instance.selectedBGM == 8)
        {
            // 임시 0.5비트 딜레이
            yield return new WaitForSeconds(_doubleStepManager.beat * 0.5f);
        }

        // Music starts in the same frame as the first BlockDefine call, which keeps block rises
        // aligned with the beat.
        _doubleStepSoundManager.PlayBGM();
        StartCoroutine("BlockSpawn");
        // RandomBan runs on the mode manager's MonoBehaviour, so it is stopped with that object,
        // not with this one.
        _doubleStepManager.StartCoroutine("RandomBan");
    }

    /// <summary>
    /// Spawns at most one block per tick, every two-thirds of a beat, while not in fever; with a
    /// 0.6 s beat that is one block about every 0.4 s.
    /// </summary>
    private IEnumerator BlockSpawn()
    {
        // An empty pool or fever mode skips the spawn, but the loop keeps ticking so spawning
        // resumes when blocks are freed or fever ends.
        if (restBlockLists.Count > 0 && !_doubleStepManager.feverMode)
            BlockDefine();
        // 0.66667 gives three spawns for every two beats.
        yield return new WaitForSeconds(_doubleStepManager.beat * 0.66667f);
        // Restarts itself by name instead of looping, so each tick is a new coroutine and the
        // chain ends on the first tick after musicEnd becomes true.
        if (!_doubleStepManager.musicEnd)
        {
            StartCoroutine("BlockSpawn");
        }
    }

    /// <summary>
    /// Spawns a block every 0.1 s, but only while feverMode is true; outside fever it ticks without
    /// spawning until the music ends.
    /// </summary>
    private IEnumerator FeverBlockSpawn()
    {
        if (restBlockLists.Count > 0 && _doubleStepManager.feverMode)
            BlockDefine();
        // Fixed in seconds, not tied to the beat, so fever spawning speed does not change with
        // tempo.
        yield return new WaitForSeconds(0.1f);
        if (!_doubleStepManager.musicEnd)
        {
            StartCoroutine("FeverBlockSpawn");
        }
    }

    /// <summary>
    /// Takes one random pooled block, picks an item or a colour for it, places it under its cell
    /// and tweens it up. It becomes clickable only when the rise completes.
    /// </summary>
    private void BlockDefine()
    {
        // Start time used to shorten the rise by any time already spent in this method.
        float blockTime = Time.time;

        // 가용블럭중에 하나 선택
        int random = UnityEngine.Random.Range(0, restBlockLists.Count);
        // Random.Range with int bounds excludes the upper bound, so any index of the list can be
        // chosen; callers check that Count > 0 first.
        BlockComponents tempBlock = restBlockLists[random];
        // Taken out of the pool at once, so the next spawn tick cannot pick the same block while
        // it is still rising.
        restBlockLists.Remove(tempBlock);

        // 블럭위치 얻음
        ObscuredString[] blockPos = _manager.StringParser(tempBlock.name, ':');

        // 확률 얻음
        float random2 = UnityEngine.Random.Range(0f, 100f);

        // 블럭색상 정의
        bool itemDefined = false;
        // Item chances are checked cumulatively against one roll from 0 to 100. With spawn rates
        // 5, 10 and 0, a roll of 3 gives item 0, a roll of 12 gives item 1, and the third item is
        // never checked because its own rate is 0.
        if (_itemManager.selectedItems.Count > 0)
        {
            if (_itemManager.selectedItems[0].spawnRate > 0f)
            {
                // Rates are percentages on the same 0 to 100 scale as random2.
                if (random2 <= _itemManager.selectedItems[0].spawnRate)
                {
                    ItemInfo itemInfo = _itemManager.selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[itemInfo.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + itemInfo.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + itemInfo.zodiacName;
                    itemDefined = true;
                }
            }
        }
        // The second item's threshold adds the first item's rate, so a roll already taken by item
        // 0 never reaches here and each item owns its own slice of the roll.
        if (!itemDefined && _itemManager.selectedItems.Count > 1)
        {
            if (_itemManager.selectedItems[1].spawnRate > 0f)
            {
                // Example: rates 5 and 10 make this threshold 15, so rolls above 5 and up to 15
                // give item 1.
                if (random2 <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
                {
                    ItemInfo itemInfo = _itemManager.selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[itemInfo.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + itemInfo.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + itemInfo.zodiacName;
                    itemDefined = true;
                }
            }
        }
        // Same cumulative rule with all three rates; a roll above the total falls through to a
        // normal colour.
        if (!itemDefined && _itemManager.selectedItems.Count > 2)
        {
            if (_itemManager.selectedItems[2].spawnRate > 0f)
            {
                // If the three rates add up to 100 or more, every spawned block becomes an item.
                if (random2 <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
                {
                    ItemInfo itemInfo = _itemManager.selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[itemInfo.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + itemInfo.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + itemInfo.zodiacName;
                    itemDefined = true;
                }
            }
        }

        // Colour blocks are drawn evenly from _doubleStepManager.appearBlock, so listing a colour
        // twice doubles its chance and leaving one out stops it from spawning.
        if (!itemDefined)
        {
            int ran = 0;
            // Random.Range with int bounds never returns the array length, so the index is always
            // valid for a non-empty appearBlock.
            ran = UnityEngine.Random.Range(0, _doubleStepManager.appearBlock.Length);
            // Only Y, R, G and B are handled; any other entry leaves the block typeless with its
            // previous materials.
            switch (_doubleStepManager.appearBlock[ran])
            {
                case Block.Y:
                    tempBlock.blockRenderer.material = blockMaterial[0];
                    tempBlock.blockChildRenderer.material = blockMaterialIn[0];
                    tempBlock.type = Block.Y;
                    tempBlock.blockTransform.tag = "Y";
                    break;
                case Block.R:
                    tempBlock.blockRenderer.material = blockMaterial[1];
                    tempBlock.blockChildRenderer.material = blockMaterialIn[1];
                    tempBlock.type = Block.R;
                    tempBlock.blockTransform.tag = "R";
                    break;
                case Block.G:
                    tempBlock.blockRenderer.material = blockMaterial[2];
                    tempBlock.blockChildRenderer.material = blockMaterialIn[2];
                    tempBlock.type = Block.G;
                    tempBlock.blockTransform.tag = "G";
                    break;
                case Block.B:
                    tempBlock.blockRenderer.material = blockMaterial[3];
                    tempBlock.blockChildRenderer.material = blockMaterialIn[3];
                    tempBlock.type = Block.B;
                    tempBlock.blockTransform.tag = "B";
                    break;
            }
        }

        // 지뢰블럭 정의
        if (tempBlock.type.Equals(Block.Y))
        {
            // Colour lists are filled here for every coloured spawn; item blocks skip all four
            // branches.
            yBlockLists.Add(tempBlock);
            // Ban colouring is applied only at spawn; blocks already on the grid keep their
            // materials when banBlock changes, though CancelPick re-reads banBlock.
            if (_doubleStepManager.banBlock == Block.Y)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }
        }
        else if (tempBlock.type.Equals(Block.R))
        {
            rBlockLists.Add(tempBlock);
            if (_doubleStepManager.banBlock == Block.R)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }
        }
        else if (tempBlock.type.Equals(Block.G))
        {
            gBlockLists.Add(tempBlock);
            if (_doubleStepManager.banBlock == Block.G)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }
        }
        else if (tempBlock.type.Equals(Block.B))
        {
            bBlockLists.Add(tempBlock);
            if (_doubleStepManager.banBlock == Block.B)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }
        }

        // 블럭 렌더러 Enable
        tempBlock.blockRenderer.enabled = true;
        // Renderers are turned on here; ClearPick turns them off again when the block returns to
        // the pool.
        tempBlock.blockChildRenderer.enabled = true;

        // 목표위치로 이동시작
        Vector3 destPos = new Vector3(int.Parse(blockPos[0]), int.Parse(blockPos[1]), int.Parse(blockPos[2]));
        // Parsed from the "x:layer:z" name. The block starts far below the grid at y = -30 under
        // its cell, offset by -_gridCenter so a 5-wide grid's cell 2 sits at local x 0.
        tempBlock.blockTransform.localPosition = new Vector3(destPos.x - _gridCenter, -30, destPos.z - _gridCenter);
        // Starts at half size; the elastic tween after the rise grows it to full size.
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

        // The rise lasts one beat minus the time already spent in this method, so the block lands
        // on the next beat.
        float moveDelay = _doubleStepManager.beat - (Time.time - blockTime);

        // Linear ease keeps the block moving at a steady speed, so it lands after the computed
        // duration.
        tempBlock.blockTransform.DOLocalMoveY(destPos.y, moveDelay).SetEase(Ease.Linear)
        .OnComplete(() =>
        {
            // 가용블럭 > 운영블럭 으로 추가
            workBlockLists.Add(tempBlock);
            // Enabling the collider and adding the block to workBlockLists happen only after the
            // rise, so a block cannot be clicked while it is still moving.
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;

            // The scale-up lasts one beat; the Scorpius item fires only after it ends.
            tempBlock.blockTransform.DOScale(1f, _doubleStepManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
            {
                // Scorpius is the only item that triggers on landing here; it also triggers when
                // its group completes in BlockEffect.
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                {
                    _itemManager.Scorpius(tempBlock.name, 0);
                }
            });
        });
    }

    /// <summary>
    /// Entry point for a click on a block object: the block must be on the grid and the click must
    /// fall within the beat window, or in fever mode, to be added to the current group.
    /// </summary>
    public void InBlock(GameObject sBlock)
    {
        // Matched by object name, which for pooled blocks is the unique "x:layer:z" string; blocks
        // still rising, pooled, or obstacles are not found and the click is ignored.
        BlockComponents bc = workBlockLists.Find(x => x.name == sBlock.name);

        // 운영 블럭중에 운영되고 있는 블럭 클릭 시
        if (bc != null)
        {
            // 아이템 블럭이 아니거나 아이템 블럭인데 한번에 두개 이상 클릭할 수 없는 경우
            if (!clickItem || (clickItem && !bc.type.ToString().Contains("ITEM")))
            {
                // 스캔라인과 블럭의 거리비율 계산 후 변수처리
                float correctValue = 150f * _manager.screenRate;
                // Timing is judged from four pairs of moving notes (indices 0-1, 2-3, 4-5, 6-7). A
                // click counts when any pair is closer than 150 scaled by screenRate, for example
                // 300 local units at a rate of 2.
                float sd1 = Vector3.Distance(_doubleStepManager.movingNote[0].transform.localPosition, _doubleStepManager.movingNote[1].transform.localPosition);
                float sd2 = Vector3.Distance(_doubleStepManager.movingNote[2].transform.localPosition, _doubleStepManager.movingNote[3].transform.localPosition);
                float sd3 = Vector3.Distance(_doubleStepManager.movingNote[4].transform.localPosition, _doubleStepManager.movingNote[5].transform.localPosition);
                float sd4 = Vector3.Distance(_doubleStepManager.movingNote[6].transform.localPosition, _doubleStepManager.movingNote[7].transform.localPosition);

                // Fever mode bypasses the timing check, so every click on a live block counts.
                if (sd1 < correctValue || sd2 < correctValue || sd3 < correctValue || sd4 < correctValue || _doubleStepManager.feverMode)
                {
                    // The collider is disabled at once so the same block cannot be clicked twice
                    // in one group; CancelPick and the drop branches turn it back on.
                    bc.blockCollider.enabled = false;
                    bc.selected = true;
                    selectedBlockLists.Add(bc);

                    // The block is added to the selection before BlockInsert runs, because
                    // BlockInsert decides by selectedBlockLists.Count.
                    BlockInsert(sBlock);
                }
                // 오답
                else
                {
                    // An off-beat click breaks the combo multiplier but leaves any group in
                    // progress as it is.
                    combo.Clear();

                    // 쉴드 잔량확인 및 처리
                    if (_doubleStepManager.feverShieldCount > 0 && feverCombo.Count > 0)
                    {
                        // A shield absorbs the miss only when shields remain and this class's
                        // feverCombo list is not empty; otherwise fever progress is cleared.
                        _doubleStepSoundManager.PlayShield();
                        // Decrement first, then gray the icon at the new count: with 2 shields,
                        // icon 1 is grayed and 1 shield is left.
                        _doubleStepManager.feverShieldCount--;
                        // Indexes feverShield by the decremented count, so the array must have at
                        // least as many icons as the starting shield count.
                        _doubleStepManager.feverShield[_doubleStepManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
                        // Kills running tweens and resets scale so a second shield hit restarts
                        // the flash cleanly.
                        _doubleStepManager.feverShieldEffect.DOKill();
                        _doubleStepManager.feverShieldEffectIn.DOKill();
                        _doubleStepManager.feverShieldEffect.transform.localScale = Vector3.one;
                        _doubleStepManager.feverShieldEffectIn.transform.localScale = Vector3.one;
                        // Outer flash: fades in over 0.2 s, then fades out and grows to double
                        // size over the next 0.2 s, and is deactivated and reset at the end.
                        _doubleStepManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.feverShieldEffect.gameObject.SetActive(true); });
                        _doubleStepManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.feverShieldEffect.gameObject.SetActive(false); });
                        _doubleStepManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.feverShieldEffect.transform.localScale = Vector3.one; });
                        _doubleStepManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.feverShieldEffectIn.gameObject.SetActive(true); });
                        // The inner flash follows the same sequence with a 0.3 s delay, so it
                        // trails the outer one by 0.1 s.
                        _doubleStepManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.feverShieldEffectIn.gameObject.SetActive(false); });
                        _doubleStepManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.feverShieldEffectIn.transform.localScale = Vector3.one; });
                    }
                    else
                    {
                        // Without a shield, the miss plays the error sound and clears fever
                        // progress via FeverClear(false).
                        _doubleStepSoundManager.PlayIncorrect();
                        _doubleStepManager.FeverClear(false);
                    }
                    // Unlike InCorrect, this off-beat path does not lower HP; it only shows the
                    // miss effect.
                    _doubleStepManager.MissEffect();
                }
            }
        }
    }

    /// <summary>
    /// Grows the current group by the block just added and decides whether it completes, continues,
    /// breaks, or drops the new block. Y groups finish at 1 block, R at 2, G at 3 and B at 4, and
    /// an item can stand in for one member.
    /// </summary>
    private void BlockInsert(GameObject sBlock)
    {
        // In fever, each hit finishes at once as a one-block Y reward, whatever the block's type.
        if (_doubleStepManager.feverMode)
        {
            _doubleStepSoundManager.PlayTouch();
            BlockEffect();
            Correct(Block.Y);
            ClearPick();
        }
        else
        {
            // The count includes the block just clicked, so count 1 means a new group has started.
            int count = selectedBlockLists.Count;

            // 그룹 첫 블럭
            if (count == 1)
            {
                // 첫 블럭이 지뢰블럭
                if (selectedBlockLists[0].type.Equals(Block.Y))
                {
                    // A Y block is a complete group by itself, so it is rewarded or penalised at
                    // once.
                    linkBlock = Block.Y;
                    FloorChange(Block.Y);
                    _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                    // A banned colour still clears its blocks: BlockEffect(false) shows the burst
                    // without firing item effects, then InCorrect applies the penalty.
                    if (_doubleStepManager.banBlock != linkBlock)
                    {
                        _doubleStepSoundManager.PlayTouch();
                        BlockEffect();
                        Correct(linkBlock);
                        ClearPick();
                    }
                    else
                    {
                        // ClearPick follows InCorrect here too, so the banned blocks leave the
                        // grid instead of staying selected.
                        BlockEffect(false);
                        InCorrect();
                        ClearPick();
                    }
                }
                else if (!selectedBlockLists[0].type.ToString().Contains("ITEM"))
                {
                    // A banned first block is still accepted into the group, but plays a different
                    // touch sound; the penalty comes only if the group completes.
                    if (_doubleStepManager.banBlock != selectedBlockLists[0].type)
                        _doubleStepSoundManager.PlayTouch();
                    else
                        _doubleStepSoundManager.PlayBanTouch();

                    Block tempBlock = selectedBlockLists[0].type;
                    linkBlock = tempBlock;
                    FloorChange(tempBlock);
                    _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                    // materialSelect marks the block as picked; CancelPick restores the colour or
                    // ban material if the group breaks.
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                }
                // 첫 블럭이 아이템
                else
                {
                    // Starting with an item leaves linkBlock as NONE, so the next colour block
                    // sets the group's colour through the clickItem branches.
                    clickItem = true;
                    _doubleStepSoundManager.PlayTouch();
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    // FloorChange(NONE) takes the default case and lights floor particle 0.
                    linkBlock = Block.NONE;
                    FloorChange(Block.NONE);
                }
            }
            // 그룹 두번째 블럭
            else if (count == 2)
            {
                // No item in the group yet, so the second block must match linkBlock or be an
                // item.
                if (!clickItem)
                {
                    // 두번째 블럭이 빨간색:1 초록색:2 파란색:3 중 첫번째 블럭과 같은 경우
                    if (selectedBlockLists[1].type.Equals(linkBlock))
                    {
                        // Example: R then R reaches here with linkBlock R and completes at once; G
                        // then G or B then B only highlights and waits for more.
                        _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                        // 2블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.R)
                        {
                            // Banned R groups still clear but go through InCorrect instead of
                            // Correct.
                            if (_doubleStepManager.banBlock != linkBlock)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                        else
                        {
                            // 아이템이 아니고 블럭 이펙트도 없음
                            if (_doubleStepManager.banBlock != selectedBlockLists[1].type)
                                _doubleStepSoundManager.PlayTouch();
                            else
                                _doubleStepSoundManager.PlayBanTouch();
                            // The block stays selected and collider-disabled until the group
                            // completes or breaks.
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))
                    {
                        // An item as second block counts as a member of the colour already chosen,
                        // so R plus an item completes a two-block R group.
                        clickItem = true;

                        // 2블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.R)
                        {
                            // After Correct, BlockEffect is skipped for nothing: BlockEffect runs
                            // first and fires the item's effect, which reads linkBlock before
                            // ClearPick resets it.
                            if (_doubleStepManager.banBlock != linkBlock)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                        else
                        {
                            // 아이템이 아니고 블럭 이펙트도 없음
                            if (_doubleStepManager.banBlock != selectedBlockLists[1].type)
                                _doubleStepSoundManager.PlayTouch();
                            else
                                _doubleStepSoundManager.PlayBanTouch();
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 오답
                    else
                    {
                        // Mismatch: the penalty and cancel run first, then InBlock runs again so
                        // the clicked block can start a new group, provided the click is still in
                        // the timing window.
                        InCorrect();
                        CancelPick();
                        // CancelPick re-enables the block's collider and it is still in
                        // workBlockLists, so the re-entry finds it and adds it as the first block.
                        InBlock(sBlock);
                    }
                }
                else if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
                {
                    // First block was an item, so the second colour now sets linkBlock. For
                    // example, item then R completes, while item then G waits for a third block.
                    Block tempBlock = selectedBlockLists[1].type;
                    linkBlock = tempBlock;
                    FloorChange(tempBlock);
                    _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                    // 2블럭 구성이 완성됨. 정답처리
                    if (linkBlock == Block.R)
                    {
                        // The fever condition can never be true here because fever is handled at
                        // the top of this method.
                        if (_doubleStepManager.banBlock != linkBlock || _doubleStepManager.feverMode)
                        {
                            _doubleStepSoundManager.PlayTouch();
                            BlockEffect();
                            Correct(linkBlock);
                            ClearPick();
                        }
                        else
                        {
                            BlockEffect(false);
                            InCorrect();
                            ClearPick();
                        }
                    }
                    else
                    {
                        // 아이템이 아니고 블럭 이펙트도 없음
                        if (_doubleStepManager.banBlock != selectedBlockLists[0].type)
                            _doubleStepSoundManager.PlayTouch();
                        else
                            _doubleStepSoundManager.PlayBanTouch();
                        // The ban check reads selectedBlockLists[0], which is the item, so the ban
                        // sound is not used on this path.
                        selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                    }
                }
                // 두번째 블럭이 지뢰블럭이거나 기존블럭과 연결되지 않는경우
                else if (selectedBlockLists[1].type.Equals(Block.Y))
                {
                    // A Y block cannot join an item group; it breaks the group and restarts as its
                    // own Y group via InBlock.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
                else
                {
                    // 그룹 2번째 블럭 해제
                    selectedBlockLists[1].blockCollider.enabled = true;
                    // Any other type is dropped quietly: its collider is turned back on and it
                    // leaves the selection, so it can be clicked again without penalty.
                    selectedBlockLists[1].selected = false;
                    selectedBlockLists.RemoveAt(1);
                }
            }
            // 그룹 세번째 블럭
            else if (count == 3)
            {
                // Count 3 is reached only by G or B groups, because Y finishes at 1 and R at 2.
                if (!clickItem)
                {
                    // Third matching block finishes a G group; for B it only highlights and waits
                    // for the fourth.
                    if (selectedBlockLists[2].type.Equals(linkBlock))
                    {
                        _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                        // 3블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.G)
                        {
                            // Same ban rule as the other sizes: a banned G group clears its blocks
                            // but is scored through InCorrect.
                            if (_doubleStepManager.banBlock != linkBlock)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                        else
                        {
                            // 아이템이 아니고 블럭 이펙트도 없음
                            if (_doubleStepManager.banBlock != selectedBlockLists[2].type)
                                _doubleStepSoundManager.PlayTouch();
                            else
                                _doubleStepSoundManager.PlayBanTouch();
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
                    {
                        // An item as third block stands in for the last G member; in a B group it
                        // only fills a slot.
                        clickItem = true;

                        // 3블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.G)
                        {
                            if (_doubleStepManager.banBlock != linkBlock)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                        else
                        {
                            // 아이템이 아니고 블럭 이펙트도 없음
                            if (_doubleStepManager.banBlock != selectedBlockLists[2].type)
                                _doubleStepSoundManager.PlayTouch();
                            else
                                _doubleStepSoundManager.PlayBanTouch();
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 오답
                    else
                    {
                        // A wrong third colour costs the penalty, cancels the two held blocks and
                        // restarts with the clicked block.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
                {
                    // Item-led groups choose their colour at the third block only if the second
                    // was dropped or was the item's partner; G completes here, B waits.
                    Block tempBlock = selectedBlockLists[2].type;
                    linkBlock = tempBlock;
                    FloorChange(tempBlock);
                    _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                    // 3블럭 구성이 완성됨. 정답처리
                    if (linkBlock == Block.G)
                    {
                        // The fever condition cannot apply here because fever returns at the top
                        // of this method.
                        if (_doubleStepManager.banBlock != linkBlock || _doubleStepManager.feverMode)
                        {
                            _doubleStepSoundManager.PlayTouch();
                            BlockEffect();
                            Correct(linkBlock);
                            ClearPick();
                        }
                        else
                        {
                            BlockEffect(false);
                            InCorrect();
                            ClearPick();
                        }
                    }
                    else
                    {
                        // 아이템이 아니고 블럭 이펙트도 없음
                        if (_doubleStepManager.banBlock != selectedBlockLists[2].type)
                            _doubleStepSoundManager.PlayTouch();
                        else
                            _doubleStepSoundManager.PlayBanTouch();
                        selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                    }
                }
                // 세번째 블럭이 지뢰블럭이거나 기존블럭과 연결되지 않는경우
                else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
                {
                    // Y and R are too short for a third slot in an item group, so they break the
                    // group and restart through InBlock.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
                else
                {
                    // 그룹 3번째 리젝
                    selectedBlockLists[2].blockCollider.enabled = true;
                    // Any other type is released from slot 3 without penalty and stays clickable.
                    selectedBlockLists[2].selected = false;
                    selectedBlockLists.RemoveAt(2);
                }
            }
            // 그룹 네번째 블럭
            else if (count == 4)
            {
                // Count 4 can only complete a B group; any other outcome breaks the group.
                if (!clickItem)
                {
                    // Match on the fourth block: only linkBlock B completes; other link colours do
                    // nothing here and the group stays selected.
                    if (selectedBlockLists[3].type.Equals(linkBlock))
                    {
                        _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                        // 4블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.B)
                        {
                            // Four B blocks, or three B blocks and an item, complete the largest
                            // group.
                            if (_doubleStepManager.banBlock != linkBlock || _doubleStepManager.feverMode)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                    }
                    else if (selectedBlockLists[3].type.ToString().Contains("ITEM"))
                    {
                        // Here the item is in slot 4, so clickItem becomes true only for the group
                        // that is about to be cleared or cancelled.
                        clickItem = true;

                        // 4블럭 구성이 완성됨. 정답처리
                        if (linkBlock == Block.B)
                        {
                            if (_doubleStepManager.banBlock != linkBlock)
                            {
                                _doubleStepSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                        else
                        {
                            // An item in slot 4 of a non-B group breaks it and restarts from the
                            // clicked item.
                            InCorrect();
                            CancelPick();
                            InBlock(sBlock);
                        }
                    }
                    // 오답
                    else
                    {
                        // Wrong colour in slot 4: penalty, cancel, and the clicked block starts a
                        // new group.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else if (selectedBlockLists[3].type.Equals(Block.B))
                {
                    // In an item group, the fourth block B sets and completes the colour in one
                    // step.
                    Block tempBlock = selectedBlockLists[3].type;
                    linkBlock = tempBlock;
                    FloorChange(tempBlock);
                    _doubleStepManager.ChangeMovingNoteColor(linkBlock);

                    // Always true after the assignment above, so the else branch is never taken.
                    if (linkBlock == Block.B)
                    {
                        if (_doubleStepManager.banBlock != linkBlock || _doubleStepManager.feverMode)
                        {
                            _doubleStepSoundManager.PlayTouch();
                            BlockEffect();
                            Correct(linkBlock);
                            ClearPick();
                        }
                        else
                        {
                            BlockEffect(false);
                            InCorrect();
                            ClearPick();
                        }
                    }
                    else
                    {
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                // 4번째 블럭이 지뢰블럭이거나 기존블럭과 연결되지 않는경우
                else if (selectedBlockLists[3].type.Equals(Block.Y) || selectedBlockLists[3].type.Equals(Block.R) || selectedBlockLists[3].type.Equals(Block.G))
                {
                    // Y, R or G in slot 4 of an item group breaks it and restarts from the clicked
                    // block.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
                else
                {
                    // 그룹 4번째 블럭 리젝
                    selectedBlockLists[3].blockCollider.enabled = true;
                    // Any other type is released from slot 4 and stays clickable.
                    selectedBlockLists[3].selected = false;
                    selectedBlockLists.RemoveAt(3);
                }
            }
        }
    }

    /// <summary>
    /// Lights the floor effect for the given colour and stops the other four, so at most one floor
    /// particle plays.
    /// </summary>
    public void FloorChange(Block block)
    {
        // Index layout: 0 is the neutral floor used for NONE and items, then 1 to 4 for Y, R, G
        // and B.
        switch (block)
        {
            case Block.Y:
                _doubleStepManager.floorParicle[0].Stop();
                _doubleStepManager.floorParicle[1].Play();
                _doubleStepManager.floorParicle[2].Stop();
                _doubleStepManager.floorParicle[3].Stop();
                _doubleStepManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _doubleStepManager.floorParicle[0].Stop();
                _doubleStepManager.floorParicle[1].Stop();
                _doubleStepManager.floorParicle[2].Play();
                _doubleStepManager.floorParicle[3].Stop();
                _doubleStepManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _doubleStepManager.floorParicle[0].Stop();
                _doubleStepManager.floorParicle[1].Stop();
                _doubleStepManager.floorParicle[2].Stop();
                _doubleStepManager.floorParicle[3].Play();
                _doubleStepManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _doubleStepManager.floorParicle[0].Stop();
                _doubleStepManager.floorParicle[1].Stop();
                _doubleStepManager.floorParicle[2].Stop();
                _doubleStepManager.floorParicle[3].Stop();
                _doubleStepManager.floorParicle[4].Play();
                break;
            // Every value not listed, including NONE and item types, falls back to the neutral
            // floor.
            default:
                _doubleStepManager.floorParicle[0].Play();
                _doubleStepManager.floorParicle[1].Stop();
                _doubleStepManager.floorParicle[2].Stop();
                _doubleStepManager.floorParicle[3].Stop();
                _doubleStepManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Plays a burst from the pool for the given colour at a world position; any value other than
    /// Y, R, G or B uses the item pool.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        switch (block)
        {
            case Block.Y:
                // Stop before moving so a still-running instance restarts at the new spot instead
                // of jumping mid-burst.
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
                // With five instances per pool, the cursor runs 0 to 4 and wraps, so rapid hits on
                // one colour reuse the oldest burst.
                yParticleIndex++;
                if (yParticleIndex >= yParticleLists.Count)
                    yParticleIndex = 0;
                break;
            case Block.R:
                rParticleLists[rParticleIndex].Stop();
                rParticleTransformLists[rParticleIndex].position = pos;
                rParticleLists[rParticleIndex].Play();
                rParticleIndex++;
                if (rParticleIndex >= rParticleLists.Count)
                    rParticleIndex = 0;
                break;
            case Block.G:
                gParticleLists[gParticleIndex].Stop();
                gParticleTransformLists[gParticleIndex].position = pos;
                gParticleLists[gParticleIndex].Play();
                gParticleIndex++;
                if (gParticleIndex >= gParticleLists.Count)
                    gParticleIndex = 0;
                break;
            case Block.B:
                bParticleLists[bParticleIndex].Stop();
                bParticleTransformLists[bParticleIndex].position = pos;
                bParticleLists[bParticleIndex].Play();
                bParticleIndex++;
                if (bParticleIndex >= bParticleLists.Count)
                    bParticleIndex = 0;
                break;
            // Default branch serves items and NONE from the item pool.
            default:
                iParticleLists[iParticleIndex].Stop();
                iParticleTransformLists[iParticleIndex].position = pos;
                iParticleLists[iParticleIndex].Play();
                iParticleIndex++;
                if (iParticleIndex >= iParticleLists.Count)
                    iParticleIndex = 0;
                break;
        }
    }

    /// <summary>
    /// Shows a burst for every selected block. When success is true and fever is off, it also fires
    /// each selected item's effect through ItemManager with the flash on its itemEffect slot. It
    /// must run before ClearPick, which empties the selection, moves the blocks away and resets
    /// linkBlock.
    /// </summary>
    private void BlockEffect(bool success = true)
    {
        // The loop goes over the whole group, so an item anywhere in the group fires even when the
        // group was completed by a colour block.
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            switch (selectedBlockLists[i].type)
            {
                case Block.Y:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.Y);
                    break;
                case Block.R:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.R);
                    break;
                case Block.G:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.G);
                    break;
                case Block.B:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.B);
                    break;
                // Item cases differ only in the ItemManager call and the flash slot: ARIES 0,
                // GEMINI 1, CANCER 2, LEO 3, LIBRA 4, SCORPIUS 5, SAGITTARIUS 6, CAPRICORNUS 7,
                // AQUARIUS 8.
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // 아ries는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            // Passes the block name so the item can locate its cell from the
                            // "x:layer:z" string.
                            _itemManager.Aries(selectedBlockLists[i].name, 0);
                            // Same flash pattern as the shield: kill old tweens, reset scale, fade
                            // in, then fade out while doubling size, with the inner part trailing
                            // by 0.1 s.
                            _doubleStepManager.itemEffect[0].DOKill();
                            _doubleStepManager.itemInEffect[0].DOKill();
                            _doubleStepManager.itemEffect[0].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[0].transform.localScale = Vector3.one;
                            // SetActive runs in OnStart, so the object appears only when the
                            // fade-in actually begins.
                            _doubleStepManager.itemEffect[0].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[0].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[0].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[0].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[0].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[0].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[0].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[0].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[0].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[0].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                // Taurus, Virgo and Pisces only get the particle burst here; no ItemManager call
                // is made for them in this method.
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Gemini는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Gemini(0);
                            _doubleStepManager.itemEffect[1].DOKill();
                            _doubleStepManager.itemInEffect[1].DOKill();
                            _doubleStepManager.itemEffect[1].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[1].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[1].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[1].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[1].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[1].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[1].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[1].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[1].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[1].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[1].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[1].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Cancer는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Cancer(selectedBlockLists[i].name, 0);
                            _doubleStepManager.itemEffect[2].DOKill();
                            _doubleStepManager.itemInEffect[2].DOKill();
                            _doubleStepManager.itemEffect[2].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[2].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[2].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[2].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[2].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[2].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[2].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[2].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[2].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[2].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[2].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[2].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Leo는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Leo(0);
                            _doubleStepManager.itemEffect[3].DOKill();
                            _doubleStepManager.itemInEffect[3].DOKill();
                            _doubleStepManager.itemEffect[3].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[3].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[3].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[3].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[3].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[3].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[3].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[3].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[3].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[3].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[3].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[3].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                // Libra makes a new explosionItem instance at the block instead of using the pool,
                // and passes linkBlock, the group's colour at completion.
                case Block.ITEM_LIBRA:
                    // 나비모양 폭팔이펙트 출력
                    Instantiate(explosionItem, selectedBlockLists[i].blockTransform.position, Quaternion.identity);
                    if (success)
                    {
                        // Libra는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            // linkBlock is still set because ClearPick runs after this method.
                            _itemManager.Libra(linkBlock, 0);
                            _doubleStepManager.itemEffect[4].DOKill();
                            _doubleStepManager.itemInEffect[4].DOKill();
                            _doubleStepManager.itemEffect[4].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[4].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[4].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[4].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[4].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[4].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[4].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[4].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[4].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[4].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[4].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[4].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Scorpius는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Scorpius(selectedBlockLists[i].name, 0);
                            _doubleStepManager.itemEffect[5].DOKill();
                            _doubleStepManager.itemInEffect[5].DOKill();
                            _doubleStepManager.itemEffect[5].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[5].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[5].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[5].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[5].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[5].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[5].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[5].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[5].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[5].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[5].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[5].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Sagittarius는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            // The flash plays only if Sagittarius returns true.
                            if (_itemManager.Sagittarius(linkBlock, 0))
                            {
                                _doubleStepManager.itemEffect[6].DOKill();
                                _doubleStepManager.itemInEffect[6].DOKill();
                                _doubleStepManager.itemEffect[6].transform.localScale = Vector3.one;
                                _doubleStepManager.itemInEffect[6].transform.localScale = Vector3.one;
                                _doubleStepManager.itemEffect[6].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[6].gameObject.SetActive(true); });
                                _doubleStepManager.itemEffect[6].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[6].gameObject.SetActive(false); });
                                _doubleStepManager.itemEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[6].transform.localScale = Vector3.one; });
                                _doubleStepManager.itemInEffect[6].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[6].gameObject.SetActive(true); });
                                _doubleStepManager.itemInEffect[6].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[6].gameObject.SetActive(false); });
                                _doubleStepManager.itemInEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[6].transform.localScale = Vector3.one; });
                            }
                        }
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Capricornus는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Capricornus(selectedBlockLists[i].name, 0);
                            _doubleStepManager.itemEffect[7].DOKill();
                            _doubleStepManager.itemInEffect[7].DOKill();
                            _doubleStepManager.itemEffect[7].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[7].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[7].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[7].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[7].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[7].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[7].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[7].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[7].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[7].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[7].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[7].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success)
                    {
                        // Aquarius는 이펙트 아이템이 아니므로 조각효과를 선언 후 처리하고 다시 이펙트 출력
                        if (!_doubleStepManager.feverMode)
                        {
                            _itemManager.Aquarius(0);
                            _doubleStepManager.itemEffect[8].DOKill();
                            _doubleStepManager.itemInEffect[8].DOKill();
                            _doubleStepManager.itemEffect[8].transform.localScale = Vector3.one;
                            _doubleStepManager.itemInEffect[8].transform.localScale = Vector3.one;
                            _doubleStepManager.itemEffect[8].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemEffect[8].gameObject.SetActive(true); });
                            _doubleStepManager.itemEffect[8].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[8].gameObject.SetActive(false); });
                            _doubleStepManager.itemEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.itemEffect[8].transform.localScale = Vector3.one; });
                            _doubleStepManager.itemInEffect[8].DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.itemInEffect[8].gameObject.SetActive(true); });
                            _doubleStepManager.itemInEffect[8].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[8].gameObject.SetActive(false); });
                            _doubleStepManager.itemInEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.itemInEffect[8].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_PISCES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Adds HP, score and coins for a completed group of the given colour. Outside fever, it also
    /// grows the combo and feeds the fever gauge; in fever, it uses a fixed triple score.
    /// </summary>
    private void Correct(Block block)
    {
        _doubleStepSoundManager.PlayCorrect();

        int index, hp, score, coin;

        // Only one-letter type names index the tables; item and other longer names take index 0.
        if (block.ToString().Length == 1)
        {
            // Example: a type whose value is 3 gives index 2, so HP 13, score 30 and coins 5.
            index = (int)block - 1;
            hp = blockHp[index];
            score = blockScore[index];
            coin = blockCoin[index];
        }
        else
        {
            // Index 0 rewards apply to any type with a longer name, for example an item passed in.
            hp = blockHp[0];
            score = blockScore[0];
            coin = blockCoin[0];
        }

        // 피버가 아닐경우 처리
        if (!_doubleStepManager.feverMode)
        {
            // Appending before scoring makes the first group after a miss count as 1: score 20
            // with a combo of 3 and a rate of 1.0 adds 60.
            combo.Add(block);
            _doubleStepManager.HpIncrease(hp);
            // Rounded to the nearest whole point after multiplying by totalScorePlusRate.
            _doubleStepManager.score += Mathf.RoundToInt(score * combo.Count * _doubleStepManager.totalScorePlusRate);
            _doubleStepManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _doubleStepManager.score);
            // Coins are not scaled by combo, only by totalCoinPlusRate, and are rounded.
            _doubleStepManager.rewardCoin += Mathf.RoundToInt(coin * _doubleStepManager.totalCoinPlusRate);
            _doubleStepManager.FeverAdd(block);
            _doubleStepManager.ComboEffect();
        }
        // 피버 모드인경우 처리
        else
        {
            _doubleStepManager.HpIncrease(hp);
            // Fever uses a flat multiplier of 3 instead of combo length and does not touch the
            // combo list.
            _doubleStepManager.score += Mathf.RoundToInt(score * 3 * _doubleStepManager.totalScorePlusRate);
            _doubleStepManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _doubleStepManager.score);
            _doubleStepManager.rewardCoin += Mathf.RoundToInt(coin * _doubleStepManager.totalCoinPlusRate);
            // This increments the mode manager's feverCombo, which is separate from this class's
            // feverCombo list.
            _doubleStepManager.feverCombo++;
            _doubleStepManager.FeverEffect();
        }
    }

    /// <summary>
    /// Penalty for a broken or banned group. It clears the combo, spends a shield or clears fever
    /// progress, then lowers HP by value, 10 unless given.
    /// </summary>
    private void InCorrect(int value = 10)
    {
        combo.Clear();

        // 쉴드 잔량확인 및 처리
        if (_doubleStepManager.feverShieldCount > 0 && feverCombo.Count > 0)
        {
            // Same shield rule and flash as the off-beat path in InBlock; the difference is that
            // HP is lowered below in both cases.
            _doubleStepSoundManager.PlayShield();
            _doubleStepManager.feverShieldCount--;
            _doubleStepManager.feverShield[_doubleStepManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
            _doubleStepManager.feverShieldEffect.DOKill();
            _doubleStepManager.feverShieldEffectIn.DOKill();
            _doubleStepManager.feverShieldEffect.transform.localScale = Vector3.one;
            _doubleStepManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            _doubleStepManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.feverShieldEffect.gameObject.SetActive(true); });
            _doubleStepManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.feverShieldEffect.gameObject.SetActive(false); });
            _doubleStepManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => { _doubleStepManager.feverShieldEffect.transform.localScale = Vector3.one; });
            _doubleStepManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() => { _doubleStepManager.feverShieldEffectIn.gameObject.SetActive(true); });
            _doubleStepManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.feverShieldEffectIn.gameObject.SetActive(false); });
            _doubleStepManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => { _doubleStepManager.feverShieldEffectIn.transform.localScale = Vector3.one; });
        }
        else
        {
            _doubleStepSoundManager.PlayIncorrect();
            _doubleStepManager.FeverClear(false);
        }

        // HP is lowered even when a shield absorbed the fever loss.
        _doubleStepManager.HpDecrease(value);
        _doubleStepManager.IncorrectEffect();
    }

    /// <summary>
    /// Returns every selected block to the pool: type NONE, tag "ready", parked, hidden, collider
    /// off, out of workBlockLists and its colour list. Then it resets the group state and lets the
    /// mode manager recheck fever.
    /// </summary>
    private void ClearPick()
    {
        // 선택된 리스트만큼 반복
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            // 블럭타입에 따라 각 리스트 삭제
            switch (selectedBlockLists[i].type)
            {
                // Items appear in no colour list, so they fall through the switch and only the
                // common reset below applies.
                case Block.Y:
                    yBlockLists.Remove(selectedBlockLists[i]);
                    break;
                case Block.R:
                    rBlockLists.Remove(selectedBlockLists[i]);
                    break;
                case Block.G:
                    gBlockLists.Remove(selectedBlockLists[i]);
                    break;
                case Block.B:
                    bBlockLists.Remove(selectedBlockLists[i]);
                    break;
            }

            // Type is cleared after the switch because the switch needs the old type to find the
            // right colour list.
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            // Sets the world position, while BlockDefine later sets the local position under
            // blockSet before the rise.
            selectedBlockLists[i].blockTransform.position = _basePos;
            // The collider is turned off so a hidden parked block cannot take clicks.
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;
            // Returning to restBlockLists makes the block available to the next BlockDefine call.
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);
            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }

        // Cleared after the loop, so the loop's indices stay valid while blocks are processed.
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;

        // Called last, after the selection and counts are updated.
        _doubleStepManager.FeverCheck();
    }

    /// <summary>
    /// Undoes a broken group without scoring: restores each block's inner material, re-enables its
    /// collider and keeps it on the grid. Then it resets the group state and the floor.
    /// </summary>
    private void CancelPick()
    {
        // 선택된 리스트만큼 반복
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            // 블럭타입에 따라 머터리얼 변경
            switch (selectedBlockLists[i].type)
            {
                // Colour blocks get the ban inner material if their colour is banned now, which
                // may differ from the ban at spawn time.
                case Block.Y:
                    if (_doubleStepManager.banBlock != Block.Y)
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    else
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    break;
                case Block.R:
                    if (_doubleStepManager.banBlock != Block.R)
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    else
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    break;
                case Block.G:
                    if (_doubleStepManager.banBlock != Block.G)
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    else
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    break;
                case Block.B:
                    if (_doubleStepManager.banBlock != Block.B)
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    else
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    break;
                // Item inner materials are restored by fixed zodiac order 0 to 11, matching the
                // case order below.
                case Block.ITEM_ARIES:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[0];
                    break;
                case Block.ITEM_TAURUS:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[1];
                    break;
                case Block.ITEM_GEMINI:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[2];
                    break;
                case Block.ITEM_CANCER:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[3];
                    break;
                case Block.ITEM_LEO:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[4];
                    break;
                case Block.ITEM_VIRGO:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[5];
                    break;
                case Block.ITEM_LIBRA:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[6];
                    break;
                case Block.ITEM_SCORPIUS:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[7];
                    break;
                case Block.ITEM_SAGITTARIUS:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[8];
                    break;
                case Block.ITEM_CAPRICORNUS:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[9];
                    break;
                case Block.ITEM_AQUARIUS:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[10];
                    break;
                case Block.ITEM_PISCES:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn[11];
                    break;
            }

            // The blocks stay in workBlockLists, so re-enabling the collider makes them clickable
            // again.
            selectedBlockLists[i].blockCollider.enabled = true;
            selectedBlockLists[i].selected = false;
        }
        // Clearing the selection here lets the following InBlock call in BlockInsert start a new
        // group from count 1.
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        // Unlike ClearPick, a cancel also resets the floor to the neutral effect.
        FloorChange(Block.NONE);
    }

    /// <summary>
    /// Converts a centred local position to the linear cell index used by the spawn loop: (x + c) *
    /// width + (z + c) + y * layer. For width 5, (0, 1, 0) gives 10 + 2 + 25 = 37.
    /// </summary>
    private int GetBlockNumber(Vector3 pos)
    {
        return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
    }

    /// <summary>
    /// Builds the "x:layer:z" name from a centred position by adding the floored centre; for width
    /// 5, (0, 1, 0) gives "2:1:2", the same name the spawn loop gives index 37.
    /// </summary>
    private string GetBlockName(Vector3 pos)
    {
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    /// <summary>
    /// Merges two block types by letters. Each name is split into single letters, and each letter
    /// is parsed as a block type, with duplicates dropped. The list is sorted by numeric value and
    /// the letters are joined and parsed again.
    /// </summary>
    public Block BlockAdd(Block A, Block B)
    {
        // A zero-valued type returns the other operand unchanged, so merging with zero is a no-op.
        if (A == 0)
            return B;
        else if (B == 0)
            return A;

        Block tempBlock;
        string calc_A = A.ToString();
        string calc_B = B.ToString();

        List<Block> tempList = new List<Block>();

        // Every letter of each name must itself name a block type, and the joined result must too;
        // otherwise Enum.Parse throws ArgumentException.
        for (int i = 0; i < calc_A.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_A.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        // Letters already present are skipped, so merging R with R yields R.
        for (int i = 0; i < calc_B.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_B.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        // Sorting by underlying value makes the result independent of argument order: R plus G and
        // G plus R join into the same string.
        tempList.Sort();

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < tempList.Count; i++)
        {
            sb.Append(tempList[i].ToString());
        }

        // Example: if R sorts before G, merging R and G parses the name "RG".
        tempBlock = (Block)Enum.Parse(typeof(Block), sb.ToString());

        return tempBlock;
    }

    /// <summary>
    /// Three-way merge with the same letter rules. A zero-valued operand is removed first by
    /// delegating to the two-argument overload.
    /// </summary>
    public Block BlockAdd(Block A, Block B, Block C)
    {
        // Checks run in order A, B, C; if two operands are zero, the two-argument overload then
        // returns the remaining one.
        if (A == 0)         // A가 0일 경우
            return BlockAdd(B, C);
        else if (B == 0)    // B가 0일 경우
            return BlockAdd(A, C);
        else if (C == 0)    // C가 0일 경우
            return BlockAdd(A, B);

        Block tempBlock;
        string calc_A = A.ToString();
        string calc_B = B.ToString();
        string calc_C = C.ToString();

        List<Block> tempList = new List<Block>();

        for (int i = 0; i < calc_A.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_A.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        for (int i = 0; i < calc_B.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_B.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        for (int i = 0; i < calc_C.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_C.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        // Same value sort as the two-argument version, so any argument order gives the same type.
        tempList.Sort();

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < tempList.Count; i++)
        {
            sb.Append(tempList[i].ToString());
        }

        tempBlock = (Block)Enum.Parse(typeof(Block), sb.ToString());

        return tempBlock;
    }

    /// <summary>
    /// Removes B's letters from A's letters and parses the rest back to a type, or returns NONE
    /// when nothing is left or A is NONE.
    /// </summary>
    public Block BlockRemove(Block A, Block B)
    {
        // Only A is guarded; B's name is still split into letters, so each of its letters must
        // parse as a block type.
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block tempBlock;
        string calc_A = A.ToString();
        string calc_B = B.ToString();

        List<Block> tempList = new List<Block>();

        for (int i = 0; i < calc_A.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_A.Substring(i, 1));
            if (!tempList.Contains(tempEnum))
            {
                tempList.Add(tempEnum);
            }
        }

        // Letters of B not present in A are ignored. For example, if A's name is RG and B is G,
        // only R remains.
        for (int i = 0; i < calc_B.Length; i++)
        {
            Block tempEnum = (Block)Enum.Parse(typeof(Block), calc_B.Substring(i, 1));
            if (tempList.Contains(tempEnum))
            {
                tempList.Remove(tempEnum);
            }
        }

        tempList.Sort();

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < tempList.Count; i++)
        {
            sb.Append(tempList[i].ToString());
        }

        // An empty remainder returns NONE, because Enum.Parse would throw on an empty string.
        if (sb.Length == 0) return Block.NONE;
        tempBlock = (Block)Enum.Parse(typeof(Block), sb.ToString());

        return tempBlock;
    }
}
