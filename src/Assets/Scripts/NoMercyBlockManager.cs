/*
 * Runs the block board of this game mode: a 3D grid of pooled block objects that drop into place
 * on the beat, take taps, and are scored and recycled. Awake builds the grid, the block pool and
 * the explosion pools. Start begins a beat-timed spawn loop that moves random blocks from
 * restBlockLists through a drop tween into workBlockLists. Taps arrive through InBlock, which
 * checks note timing and hands accepted blocks to BlockInsert, a state machine over
 * selectedBlockLists, linkBlock and clickItem. A finished chain runs BlockEffect, Correct and
 * ClearPick, which returns blocks to the pool; a broken chain runs InCorrect and CancelPick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

/// <summary>
/// One instance per scene through the Singleton base. The pool lists and the blocks array below are
/// shared state that Awake, the spawn coroutines and the tap handlers all change in place, so a
/// block must move between restBlockLists, workBlockLists and selectedBlockLists only through the
/// methods here, or the lists stop agreeing.
/// </summary>
public class NoMercyBlockManager : Singleton<NoMercyBlockManager> {
    #region Manager
    /// <summary>
    /// Filled in Start rather than Awake, so any method that uses these references (BlockDefine,
    /// InBlock, BlockInsert, Correct and the rest) must not run before Start has run.
    /// </summary>
    Manager _manager;
    ItemManager _itemManager;
    NoMercyManager _noMercyManager;
    NoMercySoundManager _noMercySoundManager;
    #endregion

    #region GridStructure
    /// <summary>
    /// Indexed [x, layer, z] in whole grid cells, holding both spawnable blocks and obstacles. Each
    /// entry is created once in Awake and reused for the whole game; spawning and clearing only
    /// change its type, materials, position and collider.
    /// </summary>
    [System.NonSerialized]
    public BlockComponents[,,] blocks;
    /// <summary>
    /// Side length of each square layer. It is read only in Awake to size the arrays, so changing
    /// it afterwards does not resize the grid. A value of 3 or 4 picks its own camera framing;
    /// every other value uses the third entry.
    /// </summary>
    public ObscuredInt _gridSize = 5;
    /// <summary>
    /// Number of stacked layers, used as the middle dimension of blocks and as the y range of spawn
    /// positions.
    /// </summary>
    public ObscuredInt _gridLayerSize = 5;
    /// <summary>
    /// Grid centre offset in cells, (size - 1) / 2: 2 for a size of 5 and 1.5 for a size of 4.
    /// Subtracting it from a cell index gives a local position centred on blockSet.
    /// </summary>
    ObscuredFloat _gridCenter;
    /// <summary>
    /// Cells per layer, size squared: 25 for a size of 5.
    /// </summary>
    ObscuredInt _layerBlockNum;
    /// <summary>
    /// Cells in the whole grid: 25 cells per layer times 5 layers gives 125, the loop bound for
    /// building the pool.
    /// </summary>
    ObscuredInt _totalBlockNum;

    /// <summary>
    /// Parking spot for blocks that are not on the board; new blocks are instantiated here and
    /// cleared blocks are moved back here.
    /// </summary>
    Vector3 _basePos = new Vector3(0f, -30f, 0f);
    #endregion

    #region Position
    /// <summary>
    /// Camera placements matched by index to cameraSize; Awake picks entry 0 for a grid size of 3,
    /// entry 1 for 4 and entry 2 otherwise.
    /// </summary>
    Vector3[] cameraPosition = new Vector3[] { new Vector3(-6f, 13f, -6f), new Vector3(-6f, 14f, -6f), new Vector3(-6f, 15f, -6f) };
    ObscuredFloat[] cameraSize = new ObscuredFloat[] { 5.6f, 6.8f, 8f };
    #endregion

    #region BlockPosition
    public Transform blockSet;
    public Transform particles;
    #endregion

    #region Block
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;
    public GameObject rawBlock;
    public Material materialSelect;
    public Material[] blockMaterial;
    public Material[] blockMaterialIn;
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    public Material itemMaterial;
    public Material[] itemMaterialIn;
    /// <summary>
    /// Round-robin cursors into the five explosion pools; each one wraps to 0 after the last pooled
    /// system of its colour is used.
    /// </summary>
    int yParticleIndex = 0;
    int rParticleIndex = 0;
    int gParticleIndex = 0;
    int bParticleIndex = 0;
    int iParticleIndex = 0;
    /// <summary>
    /// Per-colour tables read by Correct at the block's enum value minus one, so their order must
    /// follow the numbering of the single-letter Block members. Any block whose name is longer than
    /// one letter reads entry 0.
    /// </summary>
    [System.NonSerialized]
    public readonly ObscuredInt[] blockHp = new ObscuredInt[] { 3, 8, 13, 18 };
    [System.NonSerialized]
    public readonly ObscuredInt[] blockScore = new ObscuredInt[] { 10, 20, 30, 40 };
    [System.NonSerialized]
    public readonly ObscuredInt[] blockCoin = new ObscuredInt[] { 3, 4, 5, 6 };
    /// <summary>
    /// Blocks credited in the current normal-mode combo; its Count is the score multiplier in
    /// Correct, and any miss or wrong tap clears it.
    /// </summary>
    [System.NonSerialized]
    public List<Block> combo = new List<Block>();
    /// <summary>
    /// Checked for being non-empty before a shield is spent on a miss; the methods here only read
    /// it.
    /// </summary>
    [System.NonSerialized]
    public List<Block> feverCombo = new List<Block>();
    /// <summary>
    /// Each ParticleSystem list runs in parallel with the Transform list after it: the same index
    /// refers to the same pooled object, which lets ParticleEffect move a system without calling
    /// GetComponent.
    /// </summary>
    List<ParticleSystem> yParticleLists = new List<ParticleSystem>();
    List<Transform> yParticleTransformLists = new List<Transform>();
    List<ParticleSystem> rParticleLists = new List<ParticleSystem>();
    List<Transform> rParticleTransformLists = new List<Transform>();
    List<ParticleSystem> gParticleLists = new List<ParticleSystem>();
    List<Transform> gParticleTransformLists = new List<Transform>();
    List<ParticleSystem> bParticleLists = new List<ParticleSystem>();
    List<Transform> bParticleTransformLists = new List<Transform>();
    List<ParticleSystem> iParticleLists = new List<ParticleSystem>();
    List<Transform> iParticleTransformLists = new List<Transform>();
    /// <summary>
    /// Pool of grid blocks that are hidden and parked; BlockDefine draws from it and ClearPick
    /// refills it. Obstacles never enter it, so they are never spawned.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Blocks that have finished their drop tween and can be tapped; InBlock finds the tapped block
    /// here by name, so a block still falling cannot be picked.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// The chain being built, in tap order; BlockInsert reads its Count and last entry to decide
    /// what the newest tap means.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Landed-or-falling blocks of each plain colour. A block is added in BlockDefine and removed
    /// in ClearPick; item blocks are in none of these lists.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> yBlockLists = new List<BlockComponents>();
    [System.NonSerialized]
    public List<BlockComponents> rBlockLists = new List<BlockComponents>();
    [System.NonSerialized]
    public List<BlockComponents> gBlockLists = new List<BlockComponents>();
    [System.NonSerialized]
    public List<BlockComponents> bBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Flat indices of cells taken by scene obstacles; the pool loop in Awake skips these so no
    /// spawnable block shares a cell with an obstacle.
    /// </summary>
    List<int> obstacleBlockIndexList = new List<int>();
    GameObject[] obstacleBlocks;
    /// <summary>
    /// Set once an item block is part of the current chain; while it is set, InBlock ignores
    /// further item taps and BlockInsert reads later taps with the item rules. ClearPick and
    /// CancelPick reset it.
    /// </summary>
    ObscuredBool clickItem = false;
    /// <summary>
    /// Colour the current chain is building. Its colour sets the chain length: Y completes at one
    /// block, R at two, G at three and B at four. NONE means no colour has been chosen yet.
    /// </summary>
    Block linkBlock;
    #endregion

    /// <summary>
    /// Builds everything before any Start runs: grid sizes, camera framing, obstacle entries, the
    /// hidden block pool and five pooled explosions of each kind. The order matters, because
    /// obstacle indices must be collected before the pool loop skips them.
    /// </summary>
    void Awake() {
        // Worked numbers for the default sizes: centre 2, 25 cells per layer, 125 cells in total.
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
        _gridCenter = (_gridSize - 1) / 2f;
        _layerBlockNum = _gridSize * _gridSize;
        _totalBlockNum = _layerBlockNum * _gridLayerSize;
        // Moving blockSet to the centre cancels the minus-centre offset applied to each block's
        // local position, so cell x = 2 sits at local x 0 on a 5-wide grid.
        blockSet.position = new Vector3(_gridCenter, 0f, _gridCenter);
        // Exact matches on 3 and 4 choose the smaller framings; every other size, including the
        // default 5, uses the widest entry.
        if (_gridSize == 3) {
            Camera.main.transform.position = cameraPosition[0];
            Camera.main.orthographicSize = cameraSize[0];
        } else if (_gridSize == 4) {
            Camera.main.transform.position = cameraPosition[1];
            Camera.main.orthographicSize = cameraSize[1];
        } else {
            Camera.main.transform.position = cameraPosition[2];
            Camera.main.orthographicSize = cameraSize[2];
        }

        // Obstacles come from the scene by tag, not from this script; their local positions must
        // fall on grid cells so that rounding gives a valid cell.
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");

        if (obstacleBlocks.Length > 0) {
            for (int i = 0; i < obstacleBlocks.Length; i++) {
                // The obstacle's own local position gives its cell: x and z are shifted by the
                // centre and rounded, y is rounded directly. At size 5, local (-2, 0, 1) lands in
                // blocks[0, 0, 3].
                Vector3 tempPos = obstacleBlocks[i].transform.localPosition;
                BlockComponents tempComp = new BlockComponents();
                tempComp.name = GetBlockName(tempPos);
                tempComp.type = Block.OBSTACLE;
                tempComp.blockIndex = GetBlockNumber(tempPos);
                tempComp.blockTransform = obstacleBlocks[i].transform;
                tempComp.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                tempComp.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                tempComp.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                tempComp.selected = false;
                tempComp.blockTransform.name = tempComp.name;
                // Records the flat index so the pool loop below skips this cell; the obstacle
                // entry is not put in restBlockLists and so never spawns.
                obstacleBlockIndexList.Add(tempComp.blockIndex);
                blocks[Mathf.RoundToInt(tempPos.x + _gridCenter), Mathf.RoundToInt(tempPos.y), Mathf.RoundToInt(tempPos.z + _gridCenter)] = tempComp;
            }
        }

        // Turns each flat index into cell coordinates: x = i % 25 / 5, layer = i / 25, z = i % 25
        // % 5. For i = 37 that gives x 2, layer 1, z 2 and the name "2:1:2".
        for (int i = 0; i < _totalBlockNum; i++) {
            if (!obstacleBlockIndexList.Contains(i)) {
                // The "x:layer:z" name is the block's identity from here on: BlockDefine parses it
                // back into a spawn position and InBlock finds blocks by it, so names must stay
                // unique.
                string tempName = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + (i % _layerBlockNum % _gridSize);
                // Every pooled block starts parked at _basePos and is shown only when BlockDefine
                // gives it a type.
                GameObject tempBlock = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
                BlockComponents tempComp = new BlockComponents();
                tempComp.name = tempName;
                tempComp.type = Block.NONE;
                tempComp.blockIndex = i;
                tempComp.blockTransform = tempBlock.transform;
                tempComp.blockCollider = tempBlock.GetComponent<BoxCollider>();
                tempComp.blockRenderer = tempBlock.GetComponent<MeshRenderer>();
                tempComp.blockChildRenderer = tempBlock.transform.GetChild(0).GetComponent<MeshRenderer>();
                tempComp.selected = false;
                restBlockLists.Add(tempComp);
                tempComp.blockTransform.SetParent(blockSet);
                tempComp.blockTransform.name = tempComp.name;
                // The "ready" tag marks an idle block; BlockDefine replaces it with the block's
                // colour or item tag, and ClearPick sets it back.
                tempComp.blockTransform.tag = "ready";
                blocks[i % _layerBlockNum / _gridSize, i / _layerBlockNum, i % _layerBlockNum % _gridSize] = tempComp;
            }
        }

        // ParticleSystem List 5개
        for (int i = 0; i < 5; i++) {
            // Five instances per explosion kind, all parented under particles. ParticleEffect
            // cycles through them, so at most five bursts of one colour can play at once before
            // the oldest is restarted.
            GameObject tempObj = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            tempObj.transform.SetParent(particles);
            yParticleLists.Add(tempObj.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(tempObj.transform);

            tempObj = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            tempObj.transform.SetParent(particles);
            rParticleLists.Add(tempObj.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(tempObj.transform);

            tempObj = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            tempObj.transform.SetParent(particles);
            gParticleLists.Add(tempObj.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(tempObj.transform);

            tempObj = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            tempObj.transform.SetParent(particles);
            bParticleLists.Add(tempObj.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(tempObj.transform);

            tempObj = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            tempObj.transform.SetParent(particles);
            iParticleLists.Add(tempObj.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(tempObj.transform);
        }
    }

    // Use this for initialization
    void Start() {
        // These singletons are looked up here, after every Awake has run, and every later method
        // relies on them being set.
        _manager = Manager.Instance;
        _itemManager = ItemManager.Instance;
        _noMercyManager = NoMercyManager.Instance;
        _noMercySoundManager = NoMercySoundManager.Instance;
        // Starting by name lets the coroutine be stopped with StopCoroutine using the same string.
        StartCoroutine("Starter");
    }

    /// <summary>
    /// Waits out the start delay, plus half a beat when selectedBGM is 8, then starts the music,
    /// the beat spawn loop and the ban loop together so that they share the same starting moment.
    /// </summary>
    IEnumerator Starter() {
        yield return new WaitForSeconds(_noMercyManager.startDelay);
        if (SoundManager.Instance.selectedBGM == 8) {
            yield return new WaitForSeconds(_noMercyManager.beat * 0.5f);
        }
        _noMercySoundManager.PlayBGM();
        StartCoroutine("BlockSpawn");
        // Started on the mode manager, so the ban loop is tied to that component's lifetime rather
        // than to this one.
        _noMercyManager.StartCoroutine("RandomBan");
    }

    /// <summary>
    /// One spawn per beat: each run spawns at most one block and then starts a fresh copy of itself
    /// after one beat. The loop keeps ticking during fever and while the pool is empty, but spawns
    /// nothing, so normal spawning resumes on the next beat once fever ends or a block is freed.
    /// </summary>
    IEnumerator BlockSpawn() {
        if (restBlockLists.Count > 0 && !_noMercyManager.feverMode) {
            BlockDefine();
        }
        yield return new WaitForSeconds(_noMercyManager.beat);
        // Once musicEnd is set the chain of restarts stops after the current wait; nothing
        // restarts it here.
        if (!_noMercyManager.musicEnd) {
            StartCoroutine("BlockSpawn");
        }
    }

    /// <summary>
    /// Fever counterpart of BlockSpawn: it spawns every 0.1 seconds instead of once per beat, and
    /// only while feverMode is on, so the two loops never spawn in the same tick.
    /// </summary>
    IEnumerator FeverBlockSpawn() {
        if (restBlockLists.Count > 0 && _noMercyManager.feverMode) {
            BlockDefine();
        }
        yield return new WaitForSeconds(0.1f);
        if (!_noMercyManager.musicEnd) {
            StartCoroutine("FeverBlockSpawn");
        }
    }

    /// <summary>
    /// Gives one random pooled block a type and drops it into its cell. The caller must make sure
    /// restBlockLists is not empty, because Random.Range over an empty list yields index 0 and the
    /// list read would throw.
    /// </summary>
    void BlockDefine() {
        float startTime = Time.time;
        // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1 can be
        // picked.
        int index = Random.Range(0, restBlockLists.Count);
        BlockComponents tempBlock = restBlockLists[index];
        restBlockLists.Remove(tempBlock);
        // The block's name "x:layer:z" is split back into its three cell coordinates for the spawn
        // position below.
        ObscuredString[] values = _manager.StringParser(tempBlock.name, ':');
        // One roll decides every item slot: it is compared with running sums of the spawn rates,
        // so the slots share the range 0 to 100. With rates 5, 10 and 0, a roll of 3 gives the
        // first item, 12 gives the second, and 40 gives a plain block.
        float tempRate = Random.Range(0f, 100f);
        bool itemSpawned = false;
        // The ITEM_ name built from zodiacName must match a Block member exactly, or Enum.Parse
        // throws; the child material is chosen by the item's itemIndex.
        if (_itemManager.selectedItems.Count > 0) {
            if (_itemManager.selectedItems[0].spawnRate > 0f) {
                if (tempRate <= _itemManager.selectedItems[0].spawnRate) {
                    ItemInfo tempItem = _itemManager.selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // The second slot is tried only if the first did not fire, against the sum of the first
        // two rates, so a slot with rate 0 is skipped, not given a share.
        if (!itemSpawned && _itemManager.selectedItems.Count > 1) {
            if (_itemManager.selectedItems[1].spawnRate > 0f) {
                if (tempRate <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate) {
                    ItemInfo tempItem = _itemManager.selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // The third slot uses the sum of all three rates; a roll above that sum falls through to a
        // plain colour.
        if (!itemSpawned && _itemManager.selectedItems.Count > 2) {
            if (_itemManager.selectedItems[2].spawnRate > 0f) {
                if (tempRate <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate) {
                    ItemInfo tempItem = _itemManager.selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // Plain blocks get a random entry of appearBlock, so the mode manager decides which
        // colours can appear and how often, by repeating entries. Material index 0 to 3 follows
        // the order Y, R, G, B.
        if (!itemSpawned) {
            int selectedIndex = 0;
            selectedIndex = Random.Range(0, _noMercyManager.appearBlock.Length);
            switch (_noMercyManager.appearBlock[selectedIndex]) {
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
        // Files the block in its colour list and, if its colour is banned right now, gives it the
        // ban materials. Blocks spawned before a ban starts keep their normal look here.
        if (tempBlock.type.Equals(Block.Y)) {
            yBlockLists.Add(tempBlock);
            if (_noMercyManager.banBlock == Block.Y) {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }

        } else if (tempBlock.type.Equals(Block.R)) {
            rBlockLists.Add(tempBlock);
            if (_noMercyManager.banBlock == Block.R) {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }

        } else if (tempBlock.type.Equals(Block.G)) {
            gBlockLists.Add(tempBlock);
            if (_noMercyManager.banBlock == Block.G) {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }

        } else if (tempBlock.type.Equals(Block.B)) {
            bBlockLists.Add(tempBlock);
            if (_noMercyManager.banBlock == Block.B) {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }

        }
        // The renderers are switched on only now, because ClearPick hid them when the block went
        // back to the pool.
        tempBlock.blockRenderer.enabled = true;
        tempBlock.blockChildRenderer.enabled = true;
        Vector3 spawnPos = new Vector3(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]));
        // The block starts in its column at local y -30, at half scale, and falls straight to its
        // layer height.
        tempBlock.blockTransform.localPosition = new Vector3(spawnPos.x - _gridCenter, -30f, spawnPos.z - _gridCenter);
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;
        // Time.time does not advance within a frame, so when called straight from a spawn
        // coroutine the drop lasts a full beat and lands on the next beat.
        tempBlock.blockTransform.DOLocalMoveY(spawnPos.y, _noMercyManager.beat - (Time.time - startTime)).SetEase(Ease.Linear).OnComplete(() => {
            // The block becomes clickable only after landing, by joining workBlockLists and
            // turning its collider on, so taps on a falling block are never found.
            workBlockLists.Add(tempBlock);
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;
            tempBlock.blockTransform.DOScale(1f, _noMercyManager.beat).SetEase(Ease.InOutElastic).OnComplete(() => {
                // The scorpius item is triggered on landing after the grow tween, in addition to
                // its trigger when it is cleared in a chain.
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS)) {
                    _itemManager.Scorpius(tempBlock.name, 0);
                }
            });
        });
    }

    /// <summary>
    /// Entry point for a tap on a block object. Unknown or still-falling blocks are ignored. While
    /// an item is already in the chain, further item taps are also ignored. Otherwise the tap is
    /// judged by timing: on beat it joins the chain, off beat it counts as a miss.
    /// </summary>
    public void InBlock(GameObject sBlock) {
        // The match is by name, which is the "x:layer:z" cell set in Awake, so the tapped object's
        // name must not have been changed.
        BlockComponents tempBlock = workBlockLists.Find(x => x.name == sBlock.name);
        if (tempBlock != null) {
            if (!clickItem || (clickItem && !tempBlock.type.ToString().Contains("ITEM"))) {
                // The timing window in local units grows with screenRate; with a rate of 1 it is
                // 150. The tap is on beat if any of the four moving note pairs (0 and 1, 2 and 3,
                // 4 and 5, 6 and 7) is closer than that. Fever mode skips the check.
                float max = 150f * _manager.screenRate;
                float dis1 = Vector3.Distance(_noMercyManager.movingNote[0].transform.localPosition, _noMercyManager.movingNote[1].transform.localPosition);
                float dis2 = Vector3.Distance(_noMercyManager.movingNote[2].transform.localPosition, _noMercyManager.movingNote[3].transform.localPosition);
                float dis3 = Vector3.Distance(_noMercyManager.movingNote[4].transform.localPosition, _noMercyManager.movingNote[5].transform.localPosition);
                float dis4 = Vector3.Distance(_noMercyManager.movingNote[6].transform.localPosition, _noMercyManager.movingNote[7].transform.localPosition);
                // The collider is switched off before BlockInsert so the same block cannot be
                // added twice; CancelPick switches it back on if the chain is dropped.
                if (dis1 < max || dis2 < max || dis3 < max || dis4 < max || _noMercyManager.feverMode) {
                    tempBlock.blockCollider.enabled = false;
                    tempBlock.selected = true;
                    selectedBlockLists.Add(tempBlock);
                    BlockInsert(sBlock);
                } else {
                    // An off-beat tap loses the combo but leaves the current selection and the
                    // tapped block untouched.
                    combo.Clear();

                    // With a shield left and a fever combo running, a miss spends one shield
                    // instead of ending the game.
                    if (_noMercyManager.feverShieldCount > 0 && feverCombo.Count > 0) {
                        _noMercySoundManager.PlayShield();
                        _noMercyManager.feverShieldCount--;
                        // The count is lowered first and then used as the index, so the last lit
                        // shield icon is greyed: with 3 shields, icon 2 turns grey and 2 shields
                        // remain.
                        _noMercyManager.feverShield[_noMercyManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
                        _noMercyManager.feverShieldEffect.DOKill();
                        _noMercyManager.feverShieldEffectIn.DOKill();
                        _noMercyManager.feverShieldEffect.transform.localScale = Vector3.one;
                        _noMercyManager.feverShieldEffectIn.transform.localScale = Vector3.one;
                        // Both effect layers fade in over 0.2 s, then fade out while scaling to
                        // double size, the inner layer 0.1 s later. Each layer is reset to scale 1
                        // afterwards so the next use starts clean. DOKill above stops any
                        // half-finished run first.
                        _noMercyManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.feverShieldEffect.gameObject.SetActive(true);
                        });
                        _noMercyManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.feverShieldEffect.gameObject.SetActive(false);
                        });
                        _noMercyManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.feverShieldEffect.transform.localScale = Vector3.one;
                        });
                        _noMercyManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.feverShieldEffectIn.gameObject.SetActive(true);
                        });
                        _noMercyManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.feverShieldEffectIn.gameObject.SetActive(false);
                        });
                        _noMercyManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.feverShieldEffectIn.transform.localScale = Vector3.one;
                        });
                    } else {
                        // Without a shield, a miss ends the game after fever is cleared.
                        _noMercySoundManager.PlayIncorrect();
                        _noMercyManager.FeverClear(false);
                        _noMercyManager.GameOver();
                    }
                    // The miss effect plays whether or not a shield was spent.
                    _noMercyManager.MissEffect();
                }
            }
        }
    }

    /// <summary>
    /// Reads the newest selected block against the chain so far. In fever every tap clears at once.
    /// Otherwise Y clears alone, R needs two matching blocks, G three and B four. A different
    /// colour breaks the chain, and the breaking block is retried as a new chain. An item block can
    /// start or join a chain and sets clickItem, so it is cleared with that chain.
    /// </summary>
    void BlockInsert(GameObject sBlock) {
        // Every fever tap is scored as a Y clear, whatever its colour, and cleared at once.
        if (_noMercyManager.feverMode) {
            _noMercySoundManager.PlayTouch();
            BlockEffect();
            Correct(Block.Y);
            ClearPick();
        } else {
            // Count is at least 1 here because InBlock adds the block before calling. Counts above
            // 4 are not handled in any branch.
            int count = selectedBlockLists.Count;
            if (count == 1) {
                // A lone Y is a complete chain. If Y is banned it is still cleared from the board,
                // but as a wrong clear with no item effects.
                if (selectedBlockLists[0].type.Equals(Block.Y)) {
                    linkBlock = Block.Y;
                    FloorChange(Block.Y);
                    _noMercyManager.ChangeMovingNoteColor(linkBlock);
                    if (_noMercyManager.banBlock != linkBlock) {
                        _noMercySoundManager.PlayTouch();
                        BlockEffect();
                        Correct(linkBlock);
                        ClearPick();
                    } else {
                        BlockEffect(false);
                        InCorrect();
                        ClearPick();
                    }
                } else if (!selectedBlockLists[0].type.ToString().Contains("ITEM")) {
                    // For a longer colour the first tap only starts the chain; a banned colour
                    // gives a different sound now, and the penalty comes when the chain completes.
                    if (_noMercyManager.banBlock != selectedBlockLists[0].type) {
                        _noMercySoundManager.PlayTouch();
                    } else {
                        _noMercySoundManager.PlayBanTouch();
                    }
                    Block tempBlock = selectedBlockLists[0].type;
                    linkBlock = tempBlock;
                    FloorChange(tempBlock);
                    _noMercyManager.ChangeMovingNoteColor(linkBlock);
                    // The select material marks chained blocks; CancelPick restores the colour or
                    // ban material if the chain breaks.
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                } else {
                    // An item as the first tap leaves the colour open: the next plain tap decides
                    // the link colour under the clickItem rules.
                    clickItem = true;
                    _noMercySoundManager.PlayTouch();
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    linkBlock = Block.NONE;
                    FloorChange(Block.NONE);
                }
            } else if (count == 2) {
                // Second tap of a chain that began with a colour.
                if (!clickItem) {
                    // A matching second block completes an R chain; for G or B it only extends the
                    // chain.
                    if (selectedBlockLists[1].type.Equals(linkBlock)) {
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        // Completion is checked against the ban: a banned R chain is cleared as a
                        // wrong clear, with BlockEffect(false) so that no items fire.
                        if (linkBlock == Block.R) {
                            if (_noMercyManager.banBlock != linkBlock) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[1].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    } else if (selectedBlockLists[1].type.ToString().Contains("ITEM")) {
                        // An item as the second tap is accepted into the chain, and an R chain
                        // completes with it, so its item effect fires through BlockEffect.
                        clickItem = true;
                        if (linkBlock == Block.R) {
                            if (_noMercyManager.banBlock != linkBlock) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[1].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    } else {
                        // A wrong colour breaks the chain. CancelPick turns the tapped block's
                        // collider back on, so the recursive InBlock can find it in workBlockLists
                        // and start a fresh chain with it, after the same timing check.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                } else {
                    // The chain began with an item. An R, G or B second tap now sets the link
                    // colour, and R completes at once since the item plus R makes two blocks.
                    if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B)) {
                        Block tempBlock = selectedBlockLists[1].type;
                        linkBlock = tempBlock;
                        FloorChange(tempBlock);
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.R) {
                            if (_noMercyManager.banBlock != linkBlock || _noMercyManager.feverMode) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[0].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    } else if (selectedBlockLists[1].type.Equals(Block.Y)) {
                        // After an item, a Y tap cannot fit this chain, so it breaks and restarts
                        // like a wrong colour.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    } else {
                        // Any other type is taken back out of the selection and made clickable
                        // again, without a penalty.
                        selectedBlockLists[1].blockCollider.enabled = true;
                        selectedBlockLists[1].selected = false;
                        selectedBlockLists.RemoveAt(1);
                    }
                }
            } else if (count == 3) {
                // Third tap: the same rules as the second, with G as the colour that completes at
                // this length.
                if (!clickItem) {
                    if (selectedBlockLists[2].type.Equals(linkBlock)) {
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.G) {
                            if (_noMercyManager.banBlock != linkBlock) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[2].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    } else if (selectedBlockLists[2].type.ToString().Contains("ITEM")) {
                        clickItem = true;
                        if (linkBlock == Block.G) {
                            if (_noMercyManager.banBlock != linkBlock) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[2].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    } else {
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                } else {
                    // With an item already chained, only G or B can still follow. G completes
                    // here, while B waits for a fourth block.
                    if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B)) {
                        Block tempBlock = selectedBlockLists[2].type;
                        linkBlock = tempBlock;
                        FloorChange(tempBlock);
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.G) {
                            if (_noMercyManager.banBlock != linkBlock || _noMercyManager.feverMode) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            if (_noMercyManager.banBlock != selectedBlockLists[2].type) {
                                _noMercySoundManager.PlayTouch();
                            } else {
                                _noMercySoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    } else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R)) {
                        // Y or R cannot complete a chain of three or more, so they break and
                        // restart it.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    } else {
                        // Any other type is taken back out of the selection without a penalty, as
                        // at count two.
                        selectedBlockLists[2].blockCollider.enabled = true;
                        selectedBlockLists[2].selected = false;
                        selectedBlockLists.RemoveAt(2);
                    }
                }
            } else if (count == 4) {
                // Fourth tap: only a B chain can complete at this length.
                if (!clickItem) {
                    if (selectedBlockLists[3].type.Equals(linkBlock)) {
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        // A matching fourth block completes a B chain.
                        if (linkBlock == Block.B) {
                            if (_noMercyManager.banBlock != linkBlock || _noMercyManager.feverMode) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        }
                    } else if (selectedBlockLists[3].type.ToString().Contains("ITEM")) {
                        // An item as the fourth tap completes a B chain. For any other link colour
                        // the tap breaks the chain and restarts it.
                        clickItem = true;
                        if (linkBlock == Block.B) {
                            if (_noMercyManager.banBlock != linkBlock) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            InCorrect();
                            CancelPick();
                            InBlock(sBlock);
                        }
                    } else {
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                } else {
                    // An item-started chain completes at four only with B.
                    if (selectedBlockLists[3].type.Equals(Block.B)) {
                        Block tempBlock = selectedBlockLists[3].type;
                        linkBlock = tempBlock;
                        FloorChange(tempBlock);
                        _noMercyManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.B) {
                            if (_noMercyManager.banBlock != linkBlock || _noMercyManager.feverMode) {
                                _noMercySoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            } else {
                                BlockEffect(false);
                                InCorrect();
                                ClearPick();
                            }
                        } else {
                            InCorrect();
                            CancelPick();
                            InBlock(sBlock);
                        }
                    } else if (selectedBlockLists[3].type.Equals(Block.Y) || selectedBlockLists[3].type.Equals(Block.R) || selectedBlockLists[3].type.Equals(Block.G)) {
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    } else {
                        // Any other type is taken back out of the selection without a penalty, as
                        // at the shorter counts.
                        selectedBlockLists[3].blockCollider.enabled = true;
                        selectedBlockLists[3].selected = false;
                        selectedBlockLists.RemoveAt(3);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Exactly one of five floor particle systems plays at a time: slots 1 to 4 for Y, R, G and B,
    /// and slot 0 for NONE or any other value, which includes item and combined types.
    /// </summary>
    public void FloorChange(Block block) {
        switch (block) {
            case Block.Y:
                _noMercyManager.floorParicle[0].Stop();
                _noMercyManager.floorParicle[1].Play();
                _noMercyManager.floorParicle[2].Stop();
                _noMercyManager.floorParicle[3].Stop();
                _noMercyManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _noMercyManager.floorParicle[0].Stop();
                _noMercyManager.floorParicle[1].Stop();
                _noMercyManager.floorParicle[2].Play();
                _noMercyManager.floorParicle[3].Stop();
                _noMercyManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _noMercyManager.floorParicle[0].Stop();
                _noMercyManager.floorParicle[1].Stop();
                _noMercyManager.floorParicle[2].Stop();
                _noMercyManager.floorParicle[3].Play();
                _noMercyManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _noMercyManager.floorParicle[0].Stop();
                _noMercyManager.floorParicle[1].Stop();
                _noMercyManager.floorParicle[2].Stop();
                _noMercyManager.floorParicle[3].Stop();
                _noMercyManager.floorParicle[4].Play();
                break;
            default:
                _noMercyManager.floorParicle[0].Play();
                _noMercyManager.floorParicle[1].Stop();
                _noMercyManager.floorParicle[2].Stop();
                _noMercyManager.floorParicle[3].Stop();
                _noMercyManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Plays one pooled explosion at a world position. Y, R, G and B use their own pools, and any
    /// other value uses the item pool. Each call takes the next system in round-robin order: with
    /// five per pool, the sixth Y explosion reuses pool entry 0.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE) {
        switch (block) {
            case Block.Y:
                // Stop comes before the move so a system still playing from an earlier burst
                // restarts cleanly at the new spot.
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();

                yParticleIndex++;
                if (yParticleIndex >= yParticleLists.Count) {
                    yParticleIndex = 0;
                }
                break;

            case Block.R:
                rParticleLists[rParticleIndex].Stop();
                rParticleTransformLists[rParticleIndex].position = pos;
                rParticleLists[rParticleIndex].Play();

                rParticleIndex++;
                if (rParticleIndex >= rParticleLists.Count) {
                    rParticleIndex = 0;
                }
                break;

            case Block.G:
                gParticleLists[gParticleIndex].Stop();
                gParticleTransformLists[gParticleIndex].position = pos;
                gParticleLists[gParticleIndex].Play();

                gParticleIndex++;
                if (gParticleIndex >= gParticleLists.Count) {
                    gParticleIndex = 0;
                }
                break;

            case Block.B:
                bParticleLists[bParticleIndex].Stop();
                bParticleTransformLists[bParticleIndex].position = pos;
                bParticleLists[bParticleIndex].Play();

                bParticleIndex++;
                if (bParticleIndex >= bParticleLists.Count) {
                    bParticleIndex = 0;
                }
                break;

            default:
                iParticleLists[iParticleIndex].Stop();
                iParticleTransformLists[iParticleIndex].position = pos;
                iParticleLists[iParticleIndex].Play();

                iParticleIndex++;
                if (iParticleIndex >= iParticleLists.Count) {
                    iParticleIndex = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Plays an explosion at each selected block and, when success is true and fever is off,
    /// triggers the effects of any item blocks in the chain. With success false the blocks still
    /// burst, but items do nothing; this is how banned completions are handled.
    /// </summary>
    void BlockEffect(bool success = true) {
        for (int i = 0; i < selectedBlockLists.Count; i++) {
            // Item effect panels are indexed 0 to 8 for the nine items with effects, in zodiac
            // order; taurus, virgo and pisces only get the explosion.
            switch (selectedBlockLists[i].type) {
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
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    // The name of the cleared block is passed on, so that the item can act
                    // relative to the item block's cell.
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Aries(selectedBlockLists[i].name, 0);
                        // Same show sequence as the shield effect: kill running tweens, reset
                        // scale, fade in, then fade out while doubling size, with the inner layer
                        // 0.1 s behind.
                        _noMercyManager.itemEffect[0].DOKill();
                        _noMercyManager.itemInEffect[0].DOKill();
                        _noMercyManager.itemEffect[0].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[0].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[0].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[0].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[0].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[0].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[0].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[0].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[0].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[0].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[0].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[0].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Gemini(0);
                        _noMercyManager.itemEffect[1].DOKill();
                        _noMercyManager.itemInEffect[1].DOKill();
                        _noMercyManager.itemEffect[1].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[1].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[1].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[1].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[1].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[1].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[1].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[1].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[1].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[1].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[1].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[1].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                    case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Cancer(selectedBlockLists[i].name, 0);
                        _noMercyManager.itemEffect[2].DOKill();
                        _noMercyManager.itemInEffect[2].DOKill();
                        _noMercyManager.itemEffect[2].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[2].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[2].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[2].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[2].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[2].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[2].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[2].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[2].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[2].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[2].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[2].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Leo(0);
                        _noMercyManager.itemEffect[3].DOKill();
                        _noMercyManager.itemInEffect[3].DOKill();
                        _noMercyManager.itemEffect[3].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[3].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[3].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[3].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[3].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[3].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[3].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[3].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[3].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[3].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[3].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[3].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_LIBRA:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        // Libra and sagittarius are given linkBlock, the colour of the chain they
                        // cleared with; it is still set here because ClearPick runs only after
                        // BlockEffect.
                        _itemManager.Libra(linkBlock, 0);
                        _noMercyManager.itemEffect[4].DOKill();
                        _noMercyManager.itemInEffect[4].DOKill();
                        _noMercyManager.itemEffect[4].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[4].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[4].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[4].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[4].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[4].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[4].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[4].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[4].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[4].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[4].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[4].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Scorpius(selectedBlockLists[i].name, 0);
                        _noMercyManager.itemEffect[5].DOKill();
                        _noMercyManager.itemInEffect[5].DOKill();
                        _noMercyManager.itemEffect[5].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[5].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[5].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[5].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[5].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[5].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[5].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[5].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[5].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[5].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[5].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[5].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    // For sagittarius the effect panel is shown only when the item call returns
                    // true; the call itself still runs every time.
                    if (success && !_noMercyManager.feverMode && _itemManager.Sagittarius(linkBlock, 0)) {
                        _noMercyManager.itemEffect[6].DOKill();
                        _noMercyManager.itemInEffect[6].DOKill();
                        _noMercyManager.itemEffect[6].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[6].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[6].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[6].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[6].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[6].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[6].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[6].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[6].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[6].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[6].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[6].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Capricornus(selectedBlockLists[i].name, 0);
                        _noMercyManager.itemEffect[7].DOKill();
                        _noMercyManager.itemInEffect[7].DOKill();
                        _noMercyManager.itemEffect[7].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[7].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[7].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[7].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[7].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[7].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[7].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[7].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[7].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[7].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[7].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[7].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_noMercyManager.feverMode) {
                        _itemManager.Aquarius(0);
                        _noMercyManager.itemEffect[8].DOKill();
                        _noMercyManager.itemInEffect[8].DOKill();
                        _noMercyManager.itemEffect[8].transform.localScale = Vector3.one;
                        _noMercyManager.itemInEffect[8].transform.localScale = Vector3.one;
                        _noMercyManager.itemEffect[8].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemEffect[8].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemEffect[8].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[8].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                            _noMercyManager.itemEffect[8].transform.localScale = Vector3.one;
                        });
                        _noMercyManager.itemInEffect[8].DOFade(1f, 0.2f).OnStart(() => {
                            _noMercyManager.itemInEffect[8].gameObject.SetActive(true);
                        });
                        _noMercyManager.itemInEffect[8].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[8].gameObject.SetActive(false);
                        });
                        _noMercyManager.itemInEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                            _noMercyManager.itemInEffect[8].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_PISCES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Awards hp, score and coins for one completed chain, named by its link colour. In normal mode
    /// the combo grows by one and multiplies the score. In fever mode a fixed multiplier of 3 is
    /// used and the fever combo counter is raised instead.
    /// </summary>
    void Correct(Block block) {
        _noMercySoundManager.PlayCorrect();
        int index;
        int hp;
        int score;
        int coin;
        // Single-letter colours read the tables at enum value minus one. A colour whose value is 3
        // reads index 2: hp 13, score 30, coin 5.
        if (block.ToString().Length == 1) {
            index = (int)block - 1;
            hp = blockHp[index];
            score = blockScore[index];
            coin = blockCoin[index];
        } else {
            // Longer names, such as combined or item types, fall back to the first table entries.
            hp = blockHp[0];
            score = blockScore[0];
            coin = blockCoin[0];
        }
        if (!_noMercyManager.feverMode) {
            combo.Add(block);
            _noMercyManager.HpIncrease(hp);
            // Score is base times combo length times the score rate, rounded: 30 points on the
            // third combo with a rate of 1.2 adds 108. Coins are 5 times 1.2, which adds 6.
            _noMercyManager.score += Mathf.RoundToInt(score * combo.Count * (float)_noMercyManager.totalScorePlusRate);
            // The score label is looked up in the string table by the current country index and
            // shown as "label:score".
            _noMercyManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _noMercyManager.score);
            _noMercyManager.rewardCoin += Mathf.RoundToInt(coin * (float)_noMercyManager.totalCoinPlusRate);
            _noMercyManager.FeverAdd(block);
            _noMercyManager.ComboEffect();
        } else {
            _noMercyManager.HpIncrease(hp);
            // In fever the multiplier is always 3 and combo is left untouched.
            _noMercyManager.score += Mathf.RoundToInt(score * 3 * (float)_noMercyManager.totalScorePlusRate);
            _noMercyManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _noMercyManager.score);
            _noMercyManager.rewardCoin += Mathf.RoundToInt(coin * (float)_noMercyManager.totalCoinPlusRate);
            // This is the mode manager's fever combo counter, not the feverCombo list on this
            // class.
            _noMercyManager.feverCombo++;
            _noMercyManager.FeverEffect();
        }
    }

    /// <summary>
    /// Penalises a wrong clear or broken chain. The combo is reset, then a shield is spent if one
    /// is left and a fever combo is running; otherwise the game is ended. The hp loss, 10 by
    /// default, and the incorrect effect apply in both cases.
    /// </summary>
    void InCorrect(int value = 10) {
        combo.Clear();

        // The same shield rule and shield animation as an off-beat tap in InBlock.
        if (_noMercyManager.feverShieldCount > 0 && feverCombo.Count > 0) {
            _noMercySoundManager.PlayShield();
            _noMercyManager.feverShieldCount--;
            // Greys the last lit shield icon, as the count was lowered on the line above.
            _noMercyManager.feverShield[_noMercyManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
            _noMercyManager.feverShieldEffect.DOKill();
            _noMercyManager.feverShieldEffectIn.DOKill();
            _noMercyManager.feverShieldEffect.transform.localScale = Vector3.one;
            _noMercyManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            _noMercyManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() => {
                _noMercyManager.feverShieldEffect.gameObject.SetActive(true);
            });
            _noMercyManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                _noMercyManager.feverShieldEffect.gameObject.SetActive(false);
            });
            _noMercyManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() => {
                _noMercyManager.feverShieldEffect.transform.localScale = Vector3.one;
            });
            _noMercyManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() => {
                _noMercyManager.feverShieldEffectIn.gameObject.SetActive(true);
            });
            _noMercyManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                _noMercyManager.feverShieldEffectIn.gameObject.SetActive(false);
            });
            _noMercyManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() => {
                _noMercyManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            });
        } else {
            // Without a shield, fever is cleared and the game is ended; the hp loss and effect
            // below still run after that.
            _noMercySoundManager.PlayIncorrect();
            _noMercyManager.FeverClear(false);
            _noMercyManager.GameOver();
        }
        _noMercyManager.HpDecrease(value);
        _noMercyManager.IncorrectEffect();
    }

    /// <summary>
    /// Returns every block of the finished chain to the pool: it leaves its colour list and
    /// workBlockLists, is reset to NONE and the "ready" tag, is parked at _basePos and hidden, and
    /// joins restBlockLists so BlockDefine can spawn it again. Then the chain state is reset and
    /// the fever check runs.
    /// </summary>
    void ClearPick() {
        for (int i = 0; i < selectedBlockLists.Count; i++) {
            // Item blocks match no case here because they were never put in a colour list.
            switch (selectedBlockLists[i].type) {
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
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            // The world position is parked here; BlockDefine sets a fresh local position when the
            // block is spawned again.
            selectedBlockLists[i].blockTransform.position = _basePos;
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;
            // A block enters restBlockLists only here and in Awake, and leaves it only in
            // BlockDefine, so each pooled block is in exactly one of the two.
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);
            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        // Fever is checked only after the board and chain are fully reset.
        _noMercyManager.FeverCheck();
    }

    /// <summary>
    /// Drops a broken chain but leaves its blocks on the board: each block gets its normal inner
    /// material back, and its collider is turned on again so it can be tapped. The chain state and
    /// the floor particles are reset to no colour.
    /// </summary>
    void CancelPick() {
        for (int i = 0; i < selectedBlockLists.Count; i++) {
            // A plain block gets its ban material if its colour is the one banned now, so a ban
            // that began mid-chain shows on cancel.
            switch (selectedBlockLists[i].type) {
                case Block.Y:
                    if (_noMercyManager.banBlock != Block.Y) {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    } else {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    }
                    break;
                case Block.R:
                    if (_noMercyManager.banBlock != Block.R) {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    } else {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_noMercyManager.banBlock != Block.G) {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    } else {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_noMercyManager.banBlock != Block.B) {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    } else {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                // Item materials are restored by fixed zodiac order 0 to 11, while BlockDefine
                // sets them by each item's itemIndex; the two numberings must agree for a
                // cancelled item to look the same as when it spawned.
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
            // Re-enabling the collider is what lets the tapped block be retried by the recursive
            // InBlock call in BlockInsert.
            selectedBlockLists[i].blockCollider.enabled = true;
            selectedBlockLists[i].selected = false;
        }
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        FloorChange(Block.NONE);
    }

    /// <summary>
    /// Inverse of the Awake index layout, from a centred local position: (x + centre) * size + (z +
    /// centre) + y * cells per layer. At size 5, (0, 1, 0) gives 2 * 5 + 2 + 25 = 37, the same cell
    /// Awake names "2:1:2".
    /// </summary>
    int GetBlockNumber(Vector3 pos) {
        return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
    }

    /// <summary>
    /// Builds the "x:layer:z" name from a centred local position using the floor of the centre; at
    /// size 5, local (0, 1, 0) gives "2:1:2".
    /// </summary>
    string GetBlockName(Vector3 pos) {
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    /// <summary>
    /// Merges two block values by their enum names: every character of each name is parsed as a
    /// single-letter member, duplicates are dropped, the letters are sorted by enum value and
    /// joined, and the joined name is parsed back. The result is the same whichever order A and B
    /// come in, but the Block enum must contain a member for every merged spelling, or Enum.Parse
    /// throws.
    /// </summary>
    public Block BlockAdd(Block A, Block B) {
        // The zero value of Block acts as empty, so merging with it returns the other argument
        // unchanged without any parsing.
        if (A == 0) {
            return B;
        } else if (B == 0) {
            return A;
        }
        Block C;
        string a = A.ToString();
        string b = B.ToString();
        List<Block> tempBlock = new List<Block>();
        // Each name is read one character at a time, so this only works on names made purely of
        // single-letter member names; a name such as an ITEM_ type fails to parse.
        for (int i = 0; i < a.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), a.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        for (int i = 0; i < b.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), b.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        // Sorting orders the letters by their underlying enum values, which gives a single
        // spelling for each set of letters.
        tempBlock.Sort();
        StringBuilder temp = new StringBuilder();
        for (int i = 0; i < tempBlock.Count; i++) {
            temp.Append(tempBlock[i].ToString());
        }
        // The joined letters must spell an existing member exactly.
        C = (Block)System.Enum.Parse(typeof(Block), temp.ToString());
        return C;
    }

    /// <summary>
    /// Three-way merge with the same letter rules; if any argument has the zero value it drops out
    /// and the other two go through the two-argument form.
    /// </summary>
    public Block BlockAdd(Block A, Block B, Block C) {
        // The checks run in order, so when several arguments are zero the result comes from the
        // two-argument form's own zero handling.
        if (A == 0) {
            return BlockAdd(B, C);
        } else if (B == 0) {
            return BlockAdd(A, C);
        } else if (C == 0) {
            return BlockAdd(A, B);
        }
        Block D;
        string a = A.ToString();
        string b = B.ToString();
        string c = C.ToString();
        List<Block> tempBlock = new List<Block>();
        for (int i = 0; i < a.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), a.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        for (int i = 0; i < b.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), b.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        for (int i = 0; i < c.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), c.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        tempBlock.Sort();
        StringBuilder temp = new StringBuilder();
        for (int i = 0; i < tempBlock.Count; i++) {
            temp.Append(tempBlock[i].ToString());
        }
        D = (Block)System.Enum.Parse(typeof(Block), temp.ToString());
        return D;
    }

    /// <summary>
    /// Subtracts the letters of B from the letters of A, using the same per-character parsing as
    /// BlockAdd. It returns NONE when A is NONE or when no letters remain; letters of B that are
    /// not in A are ignored.
    /// </summary>
    public Block BlockRemove(Block A, Block B) {
        // An early return for NONE, so its name is never split into letters.
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block C;
        string a = A.ToString();
        string b = B.ToString();
        List<Block> tempBlock = new List<Block>();
        for (int i = 0; i < a.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), a.Substring(i, 1));
            if (!tempBlock.Contains(tempC)) {
                tempBlock.Add(tempC);
            }
        }
        // Remove drops one occurrence per letter, which is enough because duplicates were already
        // filtered out of A's letters.
        for (int i = 0; i < b.Length; i++) {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), b.Substring(i, 1));
            if (tempBlock.Contains(tempC)) {
                tempBlock.Remove(tempC);
            }
        }
        tempBlock.Sort();
        StringBuilder temp = new StringBuilder();
        for (int i = 0; i < tempBlock.Count; i++) {
            temp.Append(tempBlock[i].ToString());
        }
        // An empty remainder would make Enum.Parse throw on an empty string, so NONE is returned
        // instead.
        if (temp.Length == 0) return Block.NONE;
        C = (Block)System.Enum.Parse(typeof(Block), temp.ToString());
        return C;
    }
}
