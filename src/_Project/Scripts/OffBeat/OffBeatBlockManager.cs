/*
 * Runs the block board of a beat-timed puzzle round. Awake builds a grid of pooled block objects
 * around any scene objects tagged OBSTACLE and parks the blocks below the board. After a start
 * delay, BlockSpawn takes one random parked block per beat, or FeverBlockSpawn every 0.1 s while
 * fever mode is on. It gives that block a color or item type and slides it up into its cell, where
 * it can then be picked. A pick enters through InBlock, which checks the moving notes' timing, and
 * BlockInsert grows a chain in selectedBlockLists until it is confirmed (BlockEffect, Correct,
 * ClearPick) or broken (InCorrect, usually followed by CancelPick). Each block moves from
 * restBlockLists to workBlockLists to selectedBlockLists and back, while linkBlock and clickItem
 * hold the chain state, and score, HP, fever, shields and item powers are handed to
 * OffBeatManager, ItemManager and OffBeatSoundManager.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;

/// <summary>
/// Holds all board state for one round; the block lists below are public, so other code can read
/// them, but their membership rules are kept by the methods in this class.
/// </summary>
public class OffBeatBlockManager : Singleton<OffBeatBlockManager>
{
    /// <summary>
    /// Singleton references are cached in Start, not Awake, so nothing Awake runs may use them;
    /// Starter and everything after it depend on them.
    /// </summary>
    Manager _manager;
    ItemManager _itemManager;
    OffBeatManager _offBeatManager;
    OffBeatSoundManager _offBeatSoundManager;

    /// <summary>
    /// Read once in Awake to size blocks and derive the centre and cell counts; a value of 3 or 4
    /// also picks a closer camera preset, any other size uses the widest. Changing it after Awake
    /// resizes nothing.
    /// </summary>
    public ObscuredInt _gridSize = 5; // 정사각형
    /// <summary>
    /// Number of stacked layers, the middle index of blocks; together with _gridSize it gives
    /// _totalBlockNum.
    /// </summary>
    public ObscuredInt _gridLayerSize = 5; // 층 수
    /// <summary>
    /// Offset between a cell index and a local coordinate, (_gridSize - 1) / 2: 2 for a size of 5,
    /// 1.5 for a size of 4. Local x = index - _gridCenter keeps the grid symmetric around
    /// blockSet's origin.
    /// </summary>
    ObscuredFloat _gridCenter;
    /// <summary>
    /// Cells per layer, _gridSize squared; a linear cell number i splits into layer i /
    /// _layerBlockNum and in-layer position i % _layerBlockNum.
    /// </summary>
    ObscuredInt _layerBlockNum;
    /// <summary>
    /// Total linear cell count; Awake walks 0 to _totalBlockNum - 1 and creates a block for every
    /// number not taken by an obstacle.
    /// </summary>
    ObscuredInt _totalBlockNum;

    /// <summary>
    /// Parking spot below the board: new blocks are created here, ClearPick moves finished blocks
    /// back here, and BlockDefine starts each slide at the same depth of -30.
    /// </summary>
    readonly Vector3 _basePos = new Vector3(0f, -30f, 0f);

    /// <summary>
    /// Parent of every spawned block; Awake moves it to (_gridCenter, 0, _gridCenter) so that block
    /// local positions line up with cell indices.
    /// </summary>
    public Transform blockSet;
    /// <summary>
    /// Parent that only groups the pooled explosion instances.
    /// </summary>
    public Transform particles;

    // parcitle
    public GameObject explosionYellow;
    /// <summary>
    /// Explosion prefabs, one per color plus explosionItem for item blocks. Awake creates five of
    /// each into ring pools, and ParticleEffect replays those instead of instantiating.
    /// </summary>
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;

    /// <summary>
    /// Block prefab; Awake reads a BoxCollider and MeshRenderer from its root and a MeshRenderer
    /// from its first child, so the prefab needs all three.
    /// </summary>
    public GameObject rawBlock;
    /// <summary>
    /// Inner (child) material shown on a block while it is part of the current chain; CancelPick
    /// restores the type's own inner material.
    /// </summary>
    public Material materialSelect;

    /// <summary>
    /// Outer and inner materials for the four colors, indexed 0 = Y, 1 = R, 2 = G, 3 = B
    /// throughout. The Ban arrays use the same order and apply while that color is
    /// OffBeatManager.banBlock.
    /// </summary>
    public Material[] blockMaterial;
    public Material[] blockMaterialIn;
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;

    /// <summary>
    /// Shared outer material for all item blocks. BlockDefine indexes itemMaterialIn with the
    /// item's itemIndex, while CancelPick uses a fixed zodiac order from ITEM_ARIES at 0 to
    /// ITEM_PISCES at 11, so the two orders must agree.
    /// </summary>
    public Material itemMaterial;
    public Material[] itemMaterialIn;

    /// <summary>
    /// Cell lookup indexed [x, layer, z]. It holds both obstacles and spawnable blocks, and its
    /// records are the same objects that move through the lists below.
    /// </summary>
    [System.NonSerialized]public BlockComponents[,,] blocks;
    /// <summary>
    /// Scene objects found by the OBSTACLE tag in Awake; their cells never receive a spawnable
    /// block.
    /// </summary>
    GameObject[] obstacleBlocks;
    /// <summary>
    /// Color the chain in progress is collecting; NONE when nothing is picked or when only an item
    /// block is picked. Item powers in BlockEffect read it, so it must still hold the confirmed
    /// color when BlockEffect runs.
    /// </summary>
    Block linkBlock;

    /// <summary>
    /// Camera presets used only by Awake: index 0 for a size-3 grid, 1 for size 4, 2 for every
    /// other size.
    /// </summary>
    Vector3[] cameraPosition = { new Vector3(-6f, 13f, -6f), new Vector3(-6f, 14f, -6f), new Vector3(-6f, 15f, -6f) };
    ObscuredFloat[] cameraSize = { 5.6f ,6.8f, 8f };

    // var
    [System.NonSerialized] public readonly ObscuredInt[] blockHp = { 3, 8, 13, 18 };
    [System.NonSerialized] public readonly ObscuredInt[] blockScore = { 10, 20, 30, 40 };
    [System.NonSerialized] public readonly ObscuredInt[] blockCoin = { 3, 4, 5, 6 };
    /// <summary>
    /// Confirmed chains since the last miss during normal play. Its Count is the score multiplier
    /// in Correct, and both InBlock misses and InCorrect clear it.
    /// </summary>
    [System.NonSerialized] public List<Block> combo = new List<Block>();
    /// <summary>
    /// Checked together with OffBeatManager.feverShieldCount to decide whether a miss spends a
    /// shield. This is the list on this class, not the OffBeatManager.feverCombo counter that
    /// Correct raises.
    /// </summary>
    [System.NonSerialized] public List<Block> feverCombo = new List<Block>();

    /// <summary>
    /// Ring pool for one explosion color: the index is the next instance to reuse and wraps to 0
    /// after the last. The transform list runs parallel to the particle list, so both use the same
    /// index.
    /// </summary>
    int yParticleIndex = 0;
    List<ParticleSystem> yParticleLists = new List<ParticleSystem>();
    List<Transform> yParticleTransformLists = new List<Transform>();

    int rParticleIndex = 0;
    List<ParticleSystem> rParticleLists = new List<ParticleSystem>();
    List<Transform> rParticleTransformLists = new List<Transform>();

    int gParticleIndex = 0;
    List<ParticleSystem> gParticleLists = new List<ParticleSystem>();
    List<Transform> gParticleTransformLists = new List<Transform>();

    int bParticleIndex = 0;
    List<ParticleSystem> bParticleLists = new List<ParticleSystem>();
    List<Transform> bParticleTransformLists = new List<Transform>();

    /// <summary>
    /// The item pool also serves Block.NONE and every other non-color request to ParticleEffect.
    /// </summary>
    int iParticleIndex = 0;
    List<ParticleSystem> iParticleLists = new List<ParticleSystem>();
    List<Transform> iParticleTransformLists = new List<Transform>();
    

    /// <summary>
    /// Parked blocks that BlockDefine may spawn; ClearPick returns finished blocks here. A block
    /// that is still sliding into place belongs to neither this list nor workBlockLists.
    /// </summary>
    [System.NonSerialized]public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Landed, selectable blocks. InBlock only accepts a block found here by name, so blocks still
    /// sliding up ignore picks; picked blocks stay here until ClearPick.
    /// </summary>
    [System.NonSerialized] public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// The chain being built, in pick order. BlockInsert reads it by Count and position, and
    /// ClearPick or CancelPick empty it.
    /// </summary>
    [System.NonSerialized] public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();

    /// <summary>
    /// Spawned blocks of each color, filled in BlockDefine and emptied in ClearPick; item blocks
    /// never enter these four lists.
    /// </summary>
    [System.NonSerialized] public List<BlockComponents> yBlockLists = new List<BlockComponents>();
    [System.NonSerialized] public List<BlockComponents> rBlockLists = new List<BlockComponents>();
    [System.NonSerialized] public List<BlockComponents> gBlockLists = new List<BlockComponents>();
    [System.NonSerialized] public List<BlockComponents> bBlockLists = new List<BlockComponents>();

    // 장애물 초기화
    List<int> obstacleBlockIndexList = new List<int>();
    /// <summary>
    /// Set once an item block joins the current chain. While it is set, InBlock ignores further
    /// item blocks and BlockInsert takes its item branches; ClearPick and CancelPick reset it.
    /// </summary>
    ObscuredBool clickItem = false;

    /// <summary>
    /// Runs before Start, so it uses only fields and scene lookups; the manager singletons are not
    /// cached yet.
    /// </summary>
    void Awake()
    {
        // Array dimensions are taken from the inspector values at this moment.
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];

        // businesslogic
        _gridCenter = (_gridSize - 1) / 2f;
        // A size of 5 gives 25 cells per layer and, with 5 layers, 125 cells in all.
        _layerBlockNum = _gridSize * _gridSize;
        _totalBlockNum = _layerBlockNum * _gridLayerSize;

        // Together with local x = index - _gridCenter, this puts cell index x at world x under an
        // unrotated, unscaled blockSet. With a size of 5, index 0 sits at local -2 and world 0.
        blockSet.position = new Vector3(_gridCenter, 0f, _gridCenter);

        // Only sizes 3 and 4 have their own presets; every other size falls through to the last
        // one.
        if(_gridSize == 3)
        {
            Camera.main.transform.position = cameraPosition[0];
            Camera.main.orthographicSize = cameraSize[0];
        }
        else if(_gridSize == 4)
        {
            Camera.main.transform.position = cameraPosition[1];
            Camera.main.orthographicSize = cameraSize[1];
        }
        else
        {
            Camera.main.transform.position = cameraPosition[2];
            Camera.main.orthographicSize = cameraSize[2];
        }

        // 장애물 생성
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");
        // Each obstacle keeps its scene object and gets a BlockComponents record so the grid can
        // find it. Obstacles are never added to restBlockLists, so they are never spawned or
        // recycled.
        if(obstacleBlocks.Length > 0)
        {
            for (int i = 0; i < obstacleBlocks.Length; i++)
            {
                // The obstacle's local position is read in the same centred frame the spawned
                // blocks use, so adding _gridCenter turns it back into cell indices.
                var pos = obstacleBlocks[i].transform.localPosition;
                var temp = new BlockComponents();

                temp.name = GetBlockName(pos);
                temp.type = Block.OBSTACLE;
                // Its linear cell number is recorded below so that the spawn loop skips this cell.
                temp.blockIndex = GetBlockNumber(pos);
                temp.blockTransform = obstacleBlocks[i].transform;
                temp.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                temp.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                temp.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                temp.selected = false;

                temp.blockTransform.name = temp.name;

                obstacleBlockIndexList.Add(temp.blockIndex);
                // Rounding turns the centred float coordinates back into whole array indices.
                blocks[Mathf.RoundToInt(pos.x + _gridCenter), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z + _gridCenter)] = temp;
            }
        }

        // 블록 생성
        for (int i = 0; i < _totalBlockNum; i++)
        {
            // Cells listed as obstacles get no block; the check is a linear scan of the obstacle
            // list for each cell number.
            if (!obstacleBlockIndexList.Contains(i))
            {
                // Splits the linear number into x:layer:z. With a size of 5, i = 37 gives 37 % 25
                // = 12, x = 12 / 5 = 2, layer = 37 / 25 = 1 and z = 12 % 5 = 2, so the name is
                // "2:1:2". BlockDefine and InBlock later place and find the block by this name.
                var name = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + (i % _layerBlockNum % _gridSize);
                // Created at the parking spot; BlockDefine later enables its renderers, and the
                // landing step enables its collider.
                var block = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
                var temp = new BlockComponents();

                temp.name = name;
                temp.type = Block.NONE;
                temp.blockIndex = i;
                temp.blockTransform = block.transform;
                temp.blockCollider = block.GetComponent<BoxCollider>();
                temp.blockRenderer = block.GetComponent<MeshRenderer>();
                temp.blockChildRenderer = block.transform.GetChild(0).GetComponent<MeshRenderer>();
                temp.selected = false;

                restBlockLists.Add(temp);

                // SetParent keeps the world position by default, so the block stays at the parking
                // spot after reparenting.
                temp.blockTransform.SetParent(blockSet);
                temp.blockTransform.name = temp.name;
                // "ready" marks a parked block; BlockDefine replaces it with the color or item
                // tag, and ClearPick sets it back.
                temp.blockTransform.tag = "ready";

                // Uses the same decomposition as the name, so blocks[x, layer, z] and the
                // "x:layer:z" name always refer to the same cell.
                blocks[i % _layerBlockNum / _gridSize, i / _layerBlockNum, i % _layerBlockNum % _gridSize] = temp;
            }
        }

        // Five instances per explosion color; a sixth effect of the same color restarts the oldest
        // instance, even if it has not finished.
        for (int i = 0; i < 5; i++)
        {
            var temp = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            yParticleLists.Add(temp.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            rParticleLists.Add(temp.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            gParticleLists.Add(temp.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            bParticleLists.Add(temp.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            iParticleLists.Add(temp.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(temp.transform);
        }
    }

    /// <summary>
    /// Caches the singletons, then hands over to Starter. Starter is started by name, so
    /// StopCoroutine("Starter") on this component can cancel it.
    /// </summary>
    void Start()
    {
        _manager = Manager.Instance;
        _itemManager = ItemManager.Instance;
        _offBeatManager = OffBeatManager.Instance;
        _offBeatSoundManager = OffBeatSoundManager.Instance;

        StartCoroutine("Starter");
    }

    /// <summary>
    /// Waits for the start delay before playing the music. It then starts the music, the spawn loop
    /// and OffBeatManager's RandomBan together, so spawning and ban changes follow the music start.
    /// </summary>
    IEnumerator Starter()
    {
        // The wait is startDelay plus half a beat; for example, a startDelay of 1 s and a beat of
        // 0.5 s give 1.25 s. When SoundManager reports selectedBGM 8, another half beat is added
        // below.
        yield return new WaitForSeconds(_offBeatManager.startDelay + _offBeatManager.beat * 0.5f);
        if (SoundManager.Instance.selectedBGM == 8)
        {
            yield return new WaitForSeconds(_offBeatManager.beat * 0.5f);
        }
        _offBeatSoundManager.PlayBGM();

        // Started by name because BlockSpawn restarts itself by name each beat, and only
        // name-started coroutines can be stopped by that name.
        StartCoroutine("BlockSpawn");
        _offBeatManager.StartCoroutine("RandomBan");
    }

    /// <summary>
    /// Spawn loop for normal play. Each run spawns at most one block, waits one beat, then starts a
    /// fresh copy of itself until musicEnd is set, so each tick is a separate coroutine rather than
    /// a loop. In fever mode the tick keeps running but spawns nothing, and with restBlockLists
    /// empty it only waits.
    /// </summary>
    IEnumerator BlockSpawn()
    {
        // 처음에 원판 정렬
        if (restBlockLists.Count > 0 && !_offBeatManager.feverMode)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(_offBeatManager.beat);
        if (!_offBeatManager.musicEnd)
        {
            StartCoroutine("BlockSpawn");
        }
    }

    /// <summary>
    /// Fever counterpart of BlockSpawn with the same self-restarting pattern. It spawns only while
    /// feverMode is on and ticks every 0.1 s instead of every beat, so it fills the board much
    /// faster.
    /// </summary>
    IEnumerator FeverBlockSpawn()
    {
        // 처음에 원판 정렬
        if (restBlockLists.Count > 0 && _offBeatManager.feverMode)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(0.1f);
        if (!_offBeatManager.musicEnd)
        {
            StartCoroutine("FeverBlockSpawn");
        }
    }

    /// <summary>
    /// 블록 타입 지정 - 생성 후 한 박자 동안 슬라이드, 이후 선택 가능
    /// </summary>
    void BlockDefine()
    {
        // Start time for the slide; the slide length below is the beat less any time elapsed since
        // this moment.
        float spawnedT = Time.time;
        // Random.Range with int bounds excludes the upper bound, so this is always a valid index;
        // both callers skip this method when the list is empty.
        int temp = Random.Range(0, restBlockLists.Count);

        var tempBlock = restBlockLists[temp];

        // The block leaves the parked pool now but joins workBlockLists only when its slide
        // finishes, so it can be neither picked nor spawned twice in between.
        restBlockLists.Remove(tempBlock);

        // The "x:layer:z" name is split on ':' to recover the target cell.
        ObscuredString[] adr = _manager.StringParser(tempBlock.name, ':');

        // One roll in [0, 100] is compared against running sums of the selected items' spawnRate
        // values. With rates 10 and 15 and a roll of 20, the first item is skipped (20 > 10) and
        // the second is taken (20 <= 25).
        float spawnItemSeed = Random.Range(0f, 100f);
        bool itemSpawned = false;

        // Each slot is tried only when its own rate is positive, and a later slot only when no
        // earlier slot has won.
        if (_itemManager.selectedItems.Count > 0)
        {
            if(_itemManager.selectedItems[0].spawnRate > 0)
            {
                if(spawnItemSeed <= _itemManager.selectedItems[0].spawnRate)
                {
                    var item = _itemManager.selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    // Enum.Parse throws if "ITEM_" plus zodiacName is not a Block member, so each
                    // item's zodiacName must match an ITEM_ value. The same string becomes the
                    // tag, so it must also be defined in Unity's tag list.
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // The second slot's threshold includes the first slot's rate, which makes the ranges
        // cumulative.
        if (!itemSpawned && _itemManager.selectedItems.Count > 1)
        {
            if (_itemManager.selectedItems[1].spawnRate > 0)
            {
                if (spawnItemSeed <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
                {
                    var item = _itemManager.selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // The third slot uses the sum of all three rates, so the combined chance of any item is
        // that sum, capped by the roll's 0–100 range.
        if (!itemSpawned && _itemManager.selectedItems.Count > 2)
        {
            if (_itemManager.selectedItems[2].spawnRate > 0)
            {
                if (spawnItemSeed <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
                {
                    var item = _itemManager.selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }

        // With no item spawned, a color is picked uniformly from OffBeatManager.appearBlock, so
        // repeating a color in that array raises its share.
        if (!itemSpawned)
        {
            int blockSpawnSeed = 0;
            blockSpawnSeed = Random.Range(0, _offBeatManager.appearBlock.Length);

            switch (_offBeatManager.appearBlock[blockSpawnSeed])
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

        // Registers the block in its color list and, if that color is currently banned, swaps in
        // the ban materials; item blocks skip all four branches.
        if (tempBlock.type.Equals(Block.Y))
        {
            yBlockLists.Add(tempBlock);
            if(_offBeatManager.banBlock == Block.Y)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }
        }
        else if (tempBlock.type.Equals(Block.R))
        {
            rBlockLists.Add(tempBlock);
            if (_offBeatManager.banBlock == Block.R)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }
        }
        else if (tempBlock.type.Equals(Block.G))
        {
            gBlockLists.Add(tempBlock);
            if (_offBeatManager.banBlock == Block.G)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }
        }
        else if (tempBlock.type.Equals(Block.B))
        {
            bBlockLists.Add(tempBlock);
            if (_offBeatManager.banBlock == Block.B)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }
        }

        // ClearPick hides the renderers, so each spawn turns them back on.
        tempBlock.blockRenderer.enabled = true;
        tempBlock.blockChildRenderer.enabled = true;
        // Target cell read from the name: x, layer, z.
        Vector3 ajustPos = new Vector3(int.Parse((string)adr[0]), int.Parse((string)adr[1]), int.Parse((string)adr[2]));

        // The block starts at depth -30 under its target column, at half scale.
        tempBlock.blockTransform.localPosition = new Vector3(ajustPos.x - _gridCenter, -30f, ajustPos.z - _gridCenter);
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

        // Slide time, kept within one beat by subtracting the time already spent since spawnedT.
        float beat = _offBeatManager.beat - (Time.time - spawnedT);
        // Slides the block up to its layer height; it becomes pickable only on arrival.
        tempBlock.blockTransform.DOLocalMoveY(ajustPos.y, beat).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Joining workBlockLists and enabling the collider here is what lets InBlock accept
            // the block.
            workBlockLists.Add(tempBlock);
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;
            // The block grows from half to full size over one more beat. A Scorpius item fires its
            // power automatically once this growth ends, without being picked.
            tempBlock.blockTransform.DOScale(1f, _offBeatManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
            {
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                {
                    _itemManager.Scorpius(tempBlock.name, 0);
                }
            });
        });
    }

    /// <summary>
    /// Entry point for a pick on a block object. The object's name is matched in workBlockLists,
    /// and unknown names are ignored; picked blocks stay in that list with their collider turned
    /// off.
    /// </summary>
    public void InBlock(GameObject sBlock)
    {
        BlockComponents tempBlock = workBlockLists.Find(x => x.name == sBlock.name);

        if (tempBlock != null)
        {
            // While an item is in the chain, further item blocks are ignored outright, with no
            // miss and no penalty.
            if (!clickItem || (clickItem && !tempBlock.type.ToString().Contains("ITEM")))
            {
                // Timing window scaled by screenRate; for example, 150 × 1.2 = 180 units.
                float comboDist = 150f * _manager.screenRate;
                // The eight moving notes form four pairs (0-1, 2-3, 4-5, 6-7). A pick is on time
                // when any pair is closer than comboDist, whatever the picked block's color; fever
                // mode skips the timing check.
                float yDist = Vector3.Distance(_offBeatManager.movingNote[0].transform.localPosition, _offBeatManager.movingNote[1].transform.localPosition);
                float rDist = Vector3.Distance(_offBeatManager.movingNote[2].transform.localPosition, _offBeatManager.movingNote[3].transform.localPosition);
                float gDist = Vector3.Distance(_offBeatManager.movingNote[4].transform.localPosition, _offBeatManager.movingNote[5].transform.localPosition);
                float bDist = Vector3.Distance(_offBeatManager.movingNote[6].transform.localPosition, _offBeatManager.movingNote[7].transform.localPosition);

                if (yDist < comboDist || rDist < comboDist || gDist < comboDist || bDist < comboDist || _offBeatManager.feverMode) // 성공
                {
                    // The collider is turned off so the same block cannot be picked into the chain
                    // twice.
                    tempBlock.blockCollider.enabled = false;
                    tempBlock.selected = true;
                    selectedBlockLists.Add(tempBlock);

                    BlockInsert(sBlock);
                }
                else // 실패 : 1콤보 리셋 - 1 지우기
                {
                    // Off-beat pick: the block is not added and the chain so far stays as it is,
                    // but the combo multiplier resets.
                    combo.Clear();

                    // A shield absorbs the miss only when one remains and feverCombo has entries;
                    // otherwise the fever state is cleared. MissEffect runs in both cases, and
                    // unlike InCorrect this path takes no HP.
                    if (_offBeatManager.feverShieldCount > 0 && feverCombo.Count > 0)
                    {
                        _offBeatSoundManager.PlayShield();
                        _offBeatManager.feverShieldCount--;
                        // The count is decremented first so it doubles as the index of the shield
                        // icon to grey out; going from 2 shields to 1 greys icon 1.
                        _offBeatManager.feverShield[(int)_offBeatManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

                        // Running tweens are killed and the scale is reset so that repeated shield
                        // hits restart the flash from a clean state.
                        _offBeatManager.feverShieldEffect.DOKill();
                        _offBeatManager.feverShieldEffectIn.DOKill();
                        _offBeatManager.feverShieldEffect.transform.localScale = Vector3.one;
                        _offBeatManager.feverShieldEffectIn.transform.localScale = Vector3.one;

                        // The outer effect fades in over 0.2 s, then fades out while scaling to 2
                        // over the next 0.2 s. The inner effect fades in at the same time but
                        // fades and grows 0.1 s later, and each hides itself and resets its scale
                        // at the end.
                        _offBeatManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.feverShieldEffect.gameObject.SetActive(true);
                        });
                        _offBeatManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.feverShieldEffect.gameObject.SetActive(false);
                        });
                        _offBeatManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.feverShieldEffect.transform.localScale = Vector3.one;
                        });
                        _offBeatManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.feverShieldEffectIn.gameObject.SetActive(true);
                        });
                        _offBeatManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.feverShieldEffectIn.gameObject.SetActive(false);
                        });
                        _offBeatManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.feverShieldEffectIn.transform.localScale = Vector3.one;
                        });
                    }
                    else
                    {
                        _offBeatSoundManager.PlayIncorrect();
                        _offBeatManager.FeverClear(false);
                    }

                    _offBeatManager.MissEffect();
                }
            }
        }        
    }

    /// <summary>
    /// Grows or resolves the chain after an on-time pick; the newest pick is always the last entry
    /// of selectedBlockLists. A color needs a chain as long as its rank: Y resolves at one block, R
    /// at two, G at three, B at four, and one item block may stand in for one of them. Confirming a
    /// banned color still clears the blocks but counts as a failure.
    /// </summary>
    void BlockInsert(GameObject sBlock)
    {
        // In fever mode every pick resolves at once as a single Y, whatever was picked, and no
        // chain is kept.
        if(_offBeatManager.feverMode)
        {
            _offBeatSoundManager.PlayTouch();
            BlockEffect();
            Correct(Block.Y);
            ClearPick();
        }
        else
        {
            // Each count from 1 to 4 ends in a return, and the fourth pick always resolves,
            // cancels or is withdrawn, so the chain never grows past four.
            int count = selectedBlockLists.Count;

            if (count == 1)
            {
                // A single Y is already a complete chain.
                if (selectedBlockLists[0].type.Equals(Block.Y))
                {
                    linkBlock = Block.Y;
                    FloorChange(Block.Y);
                    _offBeatManager.ChangeMovingNoteColor(linkBlock);
                    // The order of steps matters: BlockEffect runs first while selectedBlockLists
                    // and linkBlock still hold the chain, Correct then scores it, and ClearPick
                    // empties it.
                    if(_offBeatManager.banBlock != linkBlock)
                    {
                        _offBeatSoundManager.PlayTouch();
                        BlockEffect();
                        Correct(linkBlock);
                        ClearPick();
                    }
                    else
                    {
                        // Banned color: particles play but no item power fires, InCorrect takes
                        // HP, and the block is still cleared.
                        BlockEffect(false);
                        InCorrect();
                        ClearPick();
                    }
                    
                }
                else if(!selectedBlockLists[0].type.ToString().Contains("ITEM"))
                {
                    // R, G or B starts a chain of that color and waits for more. Picking a banned
                    // color here only changes the sound; the penalty comes when the chain is
                    // confirmed.
                    if (_offBeatManager.banBlock != selectedBlockLists[0].type)
                    {
                        _offBeatSoundManager.PlayTouch();
                    }
                    else
                    {
                        _offBeatSoundManager.PlayBanTouch();
                    }
                    var value = selectedBlockLists[0].type;
                    linkBlock = value;
                    FloorChange(value);
                    _offBeatManager.ChangeMovingNoteColor(linkBlock);
                    
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                }
                else
                {
                    // An item came first, so the chain has no color yet; linkBlock stays NONE and
                    // the next color pick decides it.
                    clickItem = true;
                    _offBeatSoundManager.PlayTouch();
                    // select
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    linkBlock = Block.NONE;
                    FloorChange(Block.NONE);
                }
                return;
            }
            else if (count == 2)
            {
                // Second pick. Without an item, linkBlock is R, G or B from the first pick.
                if(!clickItem)
                {
                    if (selectedBlockLists[1].type.Equals(linkBlock))
                    {
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        // Two R blocks complete an R chain; with G or B the chain keeps growing.
                        if (linkBlock == Block.R) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                        else // 다음 블록 selectdBlocks.type 확인
                        {
                            if (_offBeatManager.banBlock != selectedBlockLists[1].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 아이템 블록
                    else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))
                    {
                        // An item as the second pick counts as one more block of the chain color,
                        // so R + item completes R.
                        clickItem = true;
                        if (linkBlock == Block.R) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                        else // 다음 블록 selectdBlocks.type 확인
                        {
                            if (_offBeatManager.banBlock != selectedBlockLists[1].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else
                    {
                        // Color mismatch: the old chain is penalised and released, then the same
                        // block is offered again through InBlock. There it is re-timed and can
                        // start a new chain as a first pick.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // The first pick was an item, so this second color names the chain: item + R
                    // completes R, while item + G or item + B waits for more.
                    if(selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
                    {
                        var value = selectedBlockLists[1].type;
                        linkBlock = value;
                        FloorChange(value);
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.R)
                        {
                            if (_offBeatManager.banBlock != linkBlock || _offBeatManager.feverMode)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                            if (_offBeatManager.banBlock != selectedBlockLists[1].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }                        
                    }
                    else if (selectedBlockLists[1].type.Equals(Block.Y))
                    {
                        // Y cannot follow an item, because a Y chain has only one block.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // Any other type is withdrawn: its collider is turned back on and it
                        // leaves the chain, which stays at the item alone.
                        selectedBlockLists[1].blockCollider.enabled = true;
                        selectedBlockLists[1].selected = false;
                        selectedBlockLists.RemoveAt(1);
                    }
                }
                return;
            }
            else if (count == 3)
            {
                // Third pick. Without an item, linkBlock can only be G or B here, because Y and R
                // chains resolve earlier.
                if (!clickItem)
                {
                    // 맞는 블록
                    if (selectedBlockLists[2].type.Equals(linkBlock))
                    {
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        // Three G blocks complete G; a B chain keeps growing.
                        if (linkBlock == Block.G) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                        else // 다음 블록 selectdBlocks.type 확인
                        {
                            if (_offBeatManager.banBlock != selectedBlockLists[2].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 아이템
                    else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
                    {
                        // An item as the third pick counts as a chain block: G + G + item
                        // completes G, while B + B + item waits for a fourth.
                        clickItem = true;
                        // 맞는 블록
                        if (linkBlock == Block.G) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                        else // 다음 블록 selectdBlocks.type 확인
                        {
                            if (_offBeatManager.banBlock != selectedBlockLists[2].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 다른 색
                    else
                    {
                        // Mismatched color: penalty, release, then a retry of this block as a new
                        // first pick.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // The chain holds an item plus one color block; only G or B can follow, and
                    // this pick becomes the chain color.
                    if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
                    {
                        var value = selectedBlockLists[2].type;
                        linkBlock = value;
                        FloorChange(value);
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.G) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock || _offBeatManager.feverMode)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                        else // 다음 블록 selectdBlocks.type 확인
                        {
                            if (_offBeatManager.banBlock != selectedBlockLists[2].type)
                            {
                                _offBeatSoundManager.PlayTouch();
                            }
                            else
                            {
                                _offBeatSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
                    {
                        // Y or R chains resolve with fewer blocks, so they cannot extend a chain
                        // this long.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        selectedBlockLists[2].blockCollider.enabled = true;
                        selectedBlockLists[2].selected = false;
                        selectedBlockLists.RemoveAt(2);
                    }
                }
                return;
            }
            else if (count == 4)
            {
                // Fourth pick; only B chains reach this point.
                if (!clickItem)
                {
                    // 맞는 블록
                    if (selectedBlockLists[3].type.Equals(linkBlock))
                    {
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        // Four B blocks complete B.
                        if (linkBlock == Block.B) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock || _offBeatManager.feverMode)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                    // 아이템
                    else if (selectedBlockLists[3].type.ToString().Contains("ITEM"))
                    {
                        // An item as the fourth pick completes B.
                        clickItem = true;
                        // 맞는 블록
                        if (linkBlock == Block.B) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                    // 다른 색
                    else
                    {
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // An item plus two earlier blocks leaves room only for B, which completes the
                    // chain here.
                    if (selectedBlockLists[3].type.Equals(Block.B))
                    {
                        var value = selectedBlockLists[3].type;
                        linkBlock = value;
                        FloorChange(value);
                        _offBeatManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.B) // 블록 확정
                        {
                            if (_offBeatManager.banBlock != linkBlock || _offBeatManager.feverMode)
                            {
                                _offBeatSoundManager.PlayTouch();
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
                    else if (selectedBlockLists[3].type.Equals(Block.Y) || selectedBlockLists[3].type.Equals(Block.R) || selectedBlockLists[3].type.Equals(Block.G))
                    {
                        // A wrong color at the fourth pick breaks the chain and retries the block
                        // as a first pick.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // Other types are withdrawn, and the chain stays at three.
                        selectedBlockLists[3].blockCollider.enabled = true;
                        selectedBlockLists[3].selected = false;
                        selectedBlockLists.RemoveAt(3);
                    }
                }
                return;
            }
        }        
    }

    /// <summary>
    /// Shows one floor particle for the chain color: index 0 for NONE or any unlisted type, 1 to 4
    /// for Y, R, G, B. Every other index is stopped, so exactly one plays.
    /// </summary>
    public void FloorChange(Block block)
    {
        switch (block)
        {
            case Block.Y:
                _offBeatManager.floorParicle[0].Stop();
                _offBeatManager.floorParicle[1].Play();
                _offBeatManager.floorParicle[2].Stop();
                _offBeatManager.floorParicle[3].Stop();
                _offBeatManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _offBeatManager.floorParicle[0].Stop();
                _offBeatManager.floorParicle[1].Stop();
                _offBeatManager.floorParicle[2].Play();
                _offBeatManager.floorParicle[3].Stop();
                _offBeatManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _offBeatManager.floorParicle[0].Stop();
                _offBeatManager.floorParicle[1].Stop();
                _offBeatManager.floorParicle[2].Stop();
                _offBeatManager.floorParicle[3].Play();
                _offBeatManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _offBeatManager.floorParicle[0].Stop();
                _offBeatManager.floorParicle[1].Stop();
                _offBeatManager.floorParicle[2].Stop();
                _offBeatManager.floorParicle[3].Stop();
                _offBeatManager.floorParicle[4].Play();
                break;
            default:
                _offBeatManager.floorParicle[0].Play();
                _offBeatManager.floorParicle[1].Stop();
                _offBeatManager.floorParicle[2].Stop();
                _offBeatManager.floorParicle[3].Stop();
                _offBeatManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Plays a pooled explosion at a world position; NONE and any non-color type use the item pool.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        switch (block)
        {
            case Block.Y:
                // Stopping before moving and replaying makes a reused instance restart from the
                // beginning at the new spot.
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
                // Advance and wrap: with five instances, the sixth Y effect reuses instance 0.
                yParticleIndex++;
                if (yParticleIndex >= yParticleLists.Count)
                {
                    yParticleIndex = 0;
                }
                break;
            case Block.R:
                rParticleLists[rParticleIndex].Stop();
                rParticleTransformLists[rParticleIndex].position = pos;
                rParticleLists[rParticleIndex].Play();
                rParticleIndex++;
                if (rParticleIndex >= rParticleLists.Count)
                {
                    rParticleIndex = 0;
                }
                break;
            case Block.G:
                gParticleLists[gParticleIndex].Stop();
                gParticleTransformLists[gParticleIndex].position = pos;
                gParticleLists[gParticleIndex].Play();
                gParticleIndex++;
                if (gParticleIndex >= gParticleLists.Count)
                {
                    gParticleIndex = 0;
                }
                break;
            case Block.B:
                bParticleLists[bParticleIndex].Stop();
                bParticleTransformLists[bParticleIndex].position = pos;
                bParticleLists[bParticleIndex].Play();
                bParticleIndex++;
                if (bParticleIndex >= bParticleLists.Count)
                {
                    bParticleIndex = 0;
                }
                break;
            default:
                iParticleLists[iParticleIndex].Stop();
                iParticleTransformLists[iParticleIndex].position = pos;
                iParticleLists[iParticleIndex].Play();
                iParticleIndex++;
                if (iParticleIndex >= iParticleLists.Count)
                {
                    iParticleIndex = 0;
                }
                break;
        }
    }

    /// <summary>
    /// For each picked block, plays its explosion and, on success outside fever, fires the item's
    /// power through ItemManager with a flash of the matching itemEffect/itemInEffect pair. Flash
    /// slots are 0 Aries, 1 Gemini, 2 Cancer, 3 Leo, 4 Libra, 5 Scorpius, 6 Sagittarius, 7
    /// Capricornus and 8 Aquarius; Taurus, Virgo and Pisces only get particles here. Callers run it
    /// before ClearPick, which empties the list and resets linkBlock.
    /// </summary>
    private void BlockEffect(bool success = true)
    {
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
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    // With success false (a banned confirm) or in fever mode, items still explode
                    // but give no power.
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Aries(selectedBlockLists[i].name, 0);
                        // Same flash pattern as the shield: kill running tweens, reset scale, fade
                        // the outer effect in and out while scaling it to 2, and the inner effect
                        // 0.1 s later.
                        _offBeatManager.itemEffect[0].DOKill();
                        _offBeatManager.itemInEffect[0].DOKill();
                        _offBeatManager.itemEffect[0].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[0].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[0].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[0].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[0].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[0].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[0].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[0].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[0].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[0].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[0].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[0].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Gemini(0);
                        _offBeatManager.itemEffect[1].DOKill();
                        _offBeatManager.itemInEffect[1].DOKill();
                        _offBeatManager.itemEffect[1].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[1].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[1].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[1].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[1].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[1].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[1].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[1].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[1].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[1].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[1].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[1].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Cancer(selectedBlockLists[i].name, 0);
                        _offBeatManager.itemEffect[2].DOKill();
                        _offBeatManager.itemInEffect[2].DOKill();
                        _offBeatManager.itemEffect[2].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[2].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[2].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[2].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[2].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[2].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[2].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[2].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[2].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[2].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[2].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[2].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Leo(0);
                        _offBeatManager.itemEffect[3].DOKill();
                        _offBeatManager.itemInEffect[3].DOKill();
                        _offBeatManager.itemEffect[3].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[3].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[3].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[3].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[3].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[3].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[3].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[3].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[3].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[3].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[3].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[3].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    break;
                case Block.ITEM_LIBRA:
                    // Libra creates a new explosion object instead of using the pool.
                    Instantiate(explosionItem, selectedBlockLists[i].blockTransform.position, Quaternion.identity);
                    if (success && !_offBeatManager.feverMode)
                    {
                        // Libra and Sagittarius receive linkBlock, the color just confirmed.
                        _itemManager.Libra(linkBlock, 0);
                        _offBeatManager.itemEffect[4].DOKill();
                        _offBeatManager.itemInEffect[4].DOKill();
                        _offBeatManager.itemEffect[4].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[4].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[4].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[4].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[4].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[4].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[4].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[4].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[4].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[4].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[4].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[4].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Scorpius(selectedBlockLists[i].name, 0);
                        _offBeatManager.itemEffect[5].DOKill();
                        _offBeatManager.itemInEffect[5].DOKill();
                        _offBeatManager.itemEffect[5].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[5].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[5].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[5].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[5].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[5].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[5].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[5].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[5].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[5].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[5].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[5].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        // Sagittarius flashes only when ItemManager reports true.
                        if (_itemManager.Sagittarius(linkBlock, 0))
                        {
                            _offBeatManager.itemEffect[6].DOKill();
                            _offBeatManager.itemInEffect[6].DOKill();
                            _offBeatManager.itemEffect[6].transform.localScale = Vector3.one;
                            _offBeatManager.itemInEffect[6].transform.localScale = Vector3.one;
                            _offBeatManager.itemEffect[6].DOFade(1f, 0.2f).OnStart(()=>
                            {
                                _offBeatManager.itemEffect[6].gameObject.SetActive(true);
                            });
                            _offBeatManager.itemEffect[6].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                            {
                                _offBeatManager.itemEffect[6].gameObject.SetActive(false);
                            });
                            _offBeatManager.itemEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                            {
                                _offBeatManager.itemEffect[6].transform.localScale = Vector3.one;
                            });
                            _offBeatManager.itemInEffect[6].DOFade(1f, 0.2f).OnStart(()=>
                            {
                                _offBeatManager.itemInEffect[6].gameObject.SetActive(true);
                            });
                            _offBeatManager.itemInEffect[6].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                            {
                                _offBeatManager.itemInEffect[6].gameObject.SetActive(false);
                            });
                            _offBeatManager.itemInEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                            {
                                _offBeatManager.itemInEffect[6].transform.localScale = Vector3.one;
                            });
                        }
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Capricornus(selectedBlockLists[i].name, 0);
                        _offBeatManager.itemEffect[7].DOKill();
                        _offBeatManager.itemInEffect[7].DOKill();
                        _offBeatManager.itemEffect[7].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[7].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[7].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[7].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[7].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[7].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[7].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[7].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[7].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[7].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[7].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[7].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    if (success && !_offBeatManager.feverMode)
                    {
                        _itemManager.Aquarius(0);
                        _offBeatManager.itemEffect[8].DOKill();
                        _offBeatManager.itemInEffect[8].DOKill();
                        _offBeatManager.itemEffect[8].transform.localScale = Vector3.one;
                        _offBeatManager.itemInEffect[8].transform.localScale = Vector3.one;
                        _offBeatManager.itemEffect[8].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemEffect[8].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemEffect[8].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[8].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(()=>
                        {
                            _offBeatManager.itemEffect[8].transform.localScale = Vector3.one;
                        });
                        _offBeatManager.itemInEffect[8].DOFade(1f, 0.2f).OnStart(()=>
                        {
                            _offBeatManager.itemInEffect[8].gameObject.SetActive(true);
                        });
                        _offBeatManager.itemInEffect[8].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[8].gameObject.SetActive(false);
                        });
                        _offBeatManager.itemInEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(()=>
                        {
                            _offBeatManager.itemInEffect[8].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_PISCES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    break;
            }
        }
    }

    /// <summary>
    /// Scores one confirmed chain of the given color; the table entries depend on the color, not on
    /// how many blocks the chain used.
    /// </summary>
    void Correct(Block block)
    {
        _offBeatSoundManager.PlayCorrect();

        ObscuredInt hp;
        ObscuredInt score;
        ObscuredInt coin;

        // One-letter names are single colors, and the enum value minus one indexes the tables; a
        // value of 3, for example, reads hp 13, score 30 and coin 5. Multi-letter combined blocks
        // use entry 0.
        if(block.ToString().Length == 1) // 단일 블록
        {
            int index = (int)block - 1;
            hp = blockHp[index];
            score = blockScore[index];
            coin = blockCoin[index];
        }
        else // 결합 블록
        {
            hp = blockHp[0];
            score = blockScore[0];
            coin = blockCoin[0];
        }

        if (!_offBeatManager.feverMode) // 일반 콤보
        {
            // The chain is counted before scoring, so the first chain after a miss multiplies by
            // 1.
            combo.Add(block);
            
            _offBeatManager.HpIncrease(hp);
            // Score grows with the streak: base score × combo.Count × totalScorePlusRate, rounded.
            // For example, 20 × 3 × 1.5 = 90 on the third consecutive chain.
            _offBeatManager.score += Mathf.RoundToInt(score * combo.Count * _offBeatManager.totalScorePlusRate);
            _offBeatManager.scoreText.text = string.Format("{0}:{1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], _offBeatManager.score);
            // Coins do not use the streak.
            _offBeatManager.rewardCoin += Mathf.RoundToInt(coin * _offBeatManager.totalCoinPlusRate);

            // The fever gauge is fed with the chain color, one unit per chain.
            _offBeatManager.FeverAdd(block, 1);
            _offBeatManager.ComboEffect();
        }
        else // 피버 콤보
        {
            _offBeatManager.HpIncrease(hp);
            // Fever mode uses a flat ×3 instead of the streak and leaves combo alone.
            _offBeatManager.score += Mathf.RoundToInt(score * 3 * _offBeatManager.totalScorePlusRate);
            _offBeatManager.scoreText.text = string.Format("{0}:{1}", StringManager.Instance.stringList["Score"][AppInfomation.Instance.countryIndex], _offBeatManager.score);
            _offBeatManager.rewardCoin += Mathf.RoundToInt(coin * _offBeatManager.totalCoinPlusRate);

            _offBeatManager.feverCombo++;
            _offBeatManager.FeverEffect();
        }
        
    }

    /// <summary>
    /// Penalty for a wrong or banned chain. It resets the streak, then spends a shield or clears
    /// fever in the same way as InBlock's miss path, and finally takes HP (10 by default) and plays
    /// the incorrect effect. It does not touch the chain; callers follow it with ClearPick or
    /// CancelPick.
    /// </summary>
    void InCorrect(int value = 10)
    {
        combo.Clear();

        if (_offBeatManager.feverShieldCount > 0 && feverCombo.Count > 0)
        {
            _offBeatSoundManager.PlayShield();
            _offBeatManager.feverShieldCount--;
            _offBeatManager.feverShield[(int)_offBeatManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

            _offBeatManager.feverShieldEffect.DOKill();
            _offBeatManager.feverShieldEffectIn.DOKill();
            _offBeatManager.feverShieldEffect.transform.localScale = Vector3.one;
            _offBeatManager.feverShieldEffectIn.transform.localScale = Vector3.one;

            _offBeatManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() =>
            {
                _offBeatManager.feverShieldEffect.gameObject.SetActive(true);
            });
            _offBeatManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _offBeatManager.feverShieldEffect.gameObject.SetActive(false);
            });
            _offBeatManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _offBeatManager.feverShieldEffect.transform.localScale = Vector3.one;
            });
            _offBeatManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() =>
            {
                _offBeatManager.feverShieldEffectIn.gameObject.SetActive(true);
            });
            _offBeatManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _offBeatManager.feverShieldEffectIn.gameObject.SetActive(false);
            });
            _offBeatManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _offBeatManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            });
        }
        else
        {
            _offBeatSoundManager.PlayIncorrect();
            _offBeatManager.FeverClear(false);
        }
        
        // HP is lost even when a shield was spent; the shield only protects the fever state.
        _offBeatManager.HpDecrease(value);
        _offBeatManager.IncorrectEffect();
    }

    /// <summary>
    /// Recycles the chain after it resolves. Each block leaves its color list and workBlockLists,
    /// gets type NONE and tag "ready", is hidden, moved to the parking spot and returned to
    /// restBlockLists for BlockDefine. Chain state then resets and OffBeatManager.FeverCheck runs,
    /// while the floor particle is left as it was.
    /// </summary>
    void ClearPick()
    {
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            switch (selectedBlockLists[i].type)
            {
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

            // The type is reset only after the color-list removal above, which depends on the old
            // type.
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            // This sets world position, whereas BlockDefine sets local position; the next spawn
            // overwrites it either way.
            selectedBlockLists[i].blockTransform.position = _basePos;
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;
            // The block becomes spawnable again only after every field above is reset.
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);
            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }

        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        // FeverCheck runs after every resolved chain, whether it succeeded or was banned.
        _offBeatManager.FeverCheck();
    }

    /// <summary>
    /// Releases a broken chain without removing its blocks. Each block gets its own inner material
    /// back and its collider re-enabled, and it stays in workBlockLists so it can be picked again;
    /// then the chain state and floor particle reset.
    /// </summary>
    void CancelPick()
    {
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            switch (selectedBlockLists[i].type)
            {
                case Block.Y:
                    // The ban is rechecked now, because banBlock may have changed since the block
                    // spawned.
                    if(_offBeatManager.banBlock != Block.Y)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    }                       
                    break;
                case Block.R:
                    if (_offBeatManager.banBlock != Block.R)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_offBeatManager.banBlock != Block.G)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_offBeatManager.banBlock != Block.B)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                // Fixed zodiac order; it must match the itemIndex used for that item in
                // BlockDefine, or a cancelled item shows a different inner material.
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
            selectedBlockLists[i].blockCollider.enabled = true;
            selectedBlockLists[i].selected = false;
        }

        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        FloorChange(Block.NONE);
    }

    #region 블록 연산자 로직
    /// <summary>
    /// Inverse of the spawn loop's decomposition: (x + centre) × size + (z + centre) + layer ×
    /// cells per layer. With a size of 5, local (0, 1, -1) gives 2 × 5 + 1 + 25 = 36, the cell
    /// named "2:1:1". The int cast truncates, so positions are expected to lie on whole cell
    /// offsets.
    /// </summary>
    int GetBlockNumber(Vector3 pos)
    {
        return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
    }

    /// <summary>
    /// Builds the "x:layer:z" name from a centred local position, in the same form Awake gives
    /// spawned blocks; with a size of 5, (0, 1, -1) gives "2:1:1". It offsets by the centre rounded
    /// down, which equals _gridCenter only for odd sizes.
    /// </summary>
    string GetBlockName(Vector3 pos)
    {
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    // Y + R = YR
    public Block BlockAdd(Block A, Block B)
    {
        // A가 NONE일 경우
        if (A == Block.NONE)
        {
            // NONE is the identity, so adding to an empty value just returns the other value.
            return B;
        }
        if(B == Block.NONE)
        {
            return A;
        }

        // 이 더한 값은 Block을 반환
        Block result;

        // Each letter of each name is parsed as its own Block member, so only names built from
        // single-letter color members work; any other letter makes Enum.Parse throw.
        string strA = A.ToString();
        string strB = B.ToString();
        List<Block> blockA = new List<Block>();

        for (int i = 0; i < strA.Length; i++)
        {
            Block tempA = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
            // Duplicates collapse, so Y + YR gives YR.
            if(!blockA.Contains(tempA))
            {
                blockA.Add(tempA);
            }
        }

        for (int i = 0; i < strB.Length; i++)
        {
            Block tempB = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
            if (!blockA.Contains(tempB))
            {
                blockA.Add(tempB);
            }
        }

        // Sorting by enum value makes the result independent of argument order. The joined letters
        // must themselves name a Block member, or the final parse throws.
        blockA.Sort();

        StringBuilder newString = new StringBuilder();

        for (int i = 0; i < blockA.Count; i++)
        {
            newString.Append(blockA[i].ToString());
        }

        result = (Block)System.Enum.Parse(typeof(Block), newString.ToString());

        return result;
    }


    /// <summary>
    /// Three-way union under the same rules: a NONE argument defers to the two-argument form, and
    /// otherwise letters are merged, de-duplicated and sorted.
    /// </summary>
    public Block BlockAdd(Block A, Block B, Block C)
    {
        // A + B + C = Block
        if (A == Block.NONE)
        {
            return BlockAdd(B, C);
        }
        if (B == Block.NONE)
        {
            return BlockAdd(A, C);
        }
        if (C == Block.NONE)
        {
            return BlockAdd(A, B);
        }

        Block result;

        string strA = A.ToString();
        string strB = B.ToString();
        string strC = C.ToString();
        List<Block> blockA = new List<Block>();

        for (int i = 0; i < strA.Length; i++)
        {
            Block tempA = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
            if (!blockA.Contains(tempA))
            {
                blockA.Add(tempA);
            }
        }

        for (int i = 0; i < strB.Length; i++)
        {
            Block tempB = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
            if (!blockA.Contains(tempB))
            {
                blockA.Add(tempB);
            }
        }

        for (int i = 0; i < strC.Length; i++)
        {
            Block tempC = (Block)System.Enum.Parse(typeof(Block), strC.Substring(i, 1));
            if (!blockA.Contains(tempC))
            {
                blockA.Add(tempC);
            }
        }

        blockA.Sort();

        StringBuilder newString = new StringBuilder();

        for (int i = 0; i < blockA.Count; i++)
        {
            newString.Append(blockA[i].ToString());
        }


        result = (Block)System.Enum.Parse(typeof(Block), newString.ToString());
        return result;
    }

    /// <summary>
    /// Letter-wise difference, A minus B: letters of B that are absent from A are ignored, and
    /// removing every letter returns NONE, so Y − Y gives NONE.
    /// </summary>
    public Block BlockRemove(Block A, Block B)
    {
        // NONE minus anything stays NONE.
        if (A.Equals(Block.NONE)) return Block.NONE;
        // YR - R = Y
        Block result;

        string strA = A.ToString();
        string strB = B.ToString();
        List<Block> blockA = new List<Block>();

        for (int i = 0; i < strA.Length; i++)
        {
            Block tempA = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
            if (!blockA.Contains(tempA))
            {
                blockA.Add(tempA);
            }
        }

        for (int i = 0; i < strB.Length; i++)
        {
            Block tempB = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
            if (blockA.Contains(tempB))
            {
                blockA.Remove(tempB);
            }
        }

        blockA.Sort();

        StringBuilder newString = new StringBuilder();

        for (int i = 0; i < blockA.Count; i++)
        {
            newString.Append(blockA[i].ToString());
        }

        // An empty result would not parse, so it maps to NONE here.
        if (newString.Length == 0) return Block.NONE;
        result = (Block)System.Enum.Parse(typeof(Block), newString.ToString());

        return result;
    }

    #endregion
}
