/*
 * Runs the block grid of a rhythm challenge stage. Awake builds a cube of pooled block objects,
 * registers tagged obstacles and pre-creates particle pools. Start then launches a delayed
 * coroutine that starts the music, a spawn loop and the ban rotation. Each spawn moves a hidden
 * block from restBlockLists into its cell as a colour or item, and on landing it joins
 * workBlockLists and can be tapped. Taps go through InBlock's timing check into BlockInsert, a
 * chain state machine over selectedBlockLists, linkBlock and clickItem. Each chain ends in Correct
 * or InCorrect, followed by ClearPick or CancelPick.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChallengeBlockManager : Singleton<ChallengeBlockManager>
{
    // Manager 참조
    private Manager _manager;
    /// <summary>
    /// Filled in Start, not Awake, so they are still null while Awake builds the grid; nothing in
    /// Awake may touch them.
    /// </summary>
    private ItemManager _itemManager;
    private ChallengeManager _challengeManager;
    private ChallengeSoundManager _challengeSoundManager;

    // 격자 Setting
    public ObscuredInt _gridSize = 5;
    /// <summary>
    /// Number of stacked layers; it is the middle dimension of blocks and the y range of block
    /// names.
    /// </summary>
    public ObscuredInt _gridLayerSize = 5;
    /// <summary>
    /// Half of (size - 1): 2 for a 5-wide grid, 1.5 for a 4-wide one. Subtracting it from a column
    /// or row centres the cells around blockSet's origin.
    /// </summary>
    private ObscuredFloat _gridCenter;
    /// <summary>
    /// Cells per layer, size squared; 25 for a 5-wide grid. It is the stride between layers when
    /// converting a flat index to a cell.
    /// </summary>
    private ObscuredInt _layerBlockNum;
    /// <summary>
    /// Every cell in the cube, 125 for a 5-by-5-by-5 grid; Awake loops over this many flat indices.
    /// </summary>
    private ObscuredInt _totalBlockNum;
    /// <summary>
    /// Parking spot 30 units below the grid. Pooled blocks are created here and ClearPick sends
    /// used ones back here while they wait in restBlockLists.
    /// </summary>
    private Vector3 _basePos = new Vector3(0, -30, 0);
    public Transform blockSet;
    public Transform particles;
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;
    /// <summary>
    /// Prefab instantiated once per non-obstacle cell. It must carry a BoxCollider and a
    /// MeshRenderer, and its first child a MeshRenderer, because Awake reads all three.
    /// </summary>
    public GameObject rawBlock;
    public Material materialSelect;
    /// <summary>
    /// Outer materials for the four colour types, indexed 0 to 3 in the order Y, R, G, B used
    /// throughout the colour switches.
    /// </summary>
    public Material[] blockMaterial;
    /// <summary>
    /// Inner (child) materials for Y, R, G, B by the same index. CancelPick puts these back after a
    /// chain is abandoned.
    /// </summary>
    public Material[] blockMaterialIn;
    /// <summary>
    /// Variants shown while ChallengeManager.banBlock equals that colour, indexed Y, R, G, B like
    /// blockMaterial.
    /// </summary>
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    public Material itemMaterial;
    /// <summary>
    /// Inner materials for item blocks. BlockDefine picks the entry by the item's itemIndex, and
    /// CancelPick restores entries 0 to 11 by item type.
    /// </summary>
    public Material[] itemMaterialIn;
    /// <summary>
    /// Next slot to use in each colour's particle pool. ParticleEffect advances it and wraps it to
    /// 0, so the five instances are reused in turn.
    /// </summary>
    private int yParticleIndex = 0;
    private int rParticleIndex = 0;
    private int gParticleIndex = 0;
    private int bParticleIndex = 0;
    private int iParticleIndex = 0;

    [NonSerialized]
    public BlockComponents[,,] blocks;
    private GameObject[] obstacleBlocks;

    // 카메라 Setting
    private Vector3[] cameraPosition = new Vector3[3]
    {
        new Vector3(-6f, 13f, -6f),
        new Vector3(-6f, 14f, -6f),
        new Vector3(-6f, 15f, -6f)
    };
    /// <summary>
    /// Orthographic sizes paired by index with cameraPosition: entry 0 for a 3-wide grid, 1 for
    /// 4-wide, 2 for any other size.
    /// </summary>
    private ObscuredFloat[] cameraSize = new ObscuredFloat[3]
    {
        5.6f,
        6.8f,
        8f
    };
    
    /// <summary>
    /// Health restored by Correct. A single-letter block reads the entry at its enum value minus
    /// one, and any longer type name reads entry 0.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockHp = new ObscuredInt[]
    {
        3,
        8,
        13,
        18
    };

    /// <summary>
    /// Base points per correct chain, indexed like blockHp and multiplied in Correct by the combo
    /// length, or by 3 in fever.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockScore = new ObscuredInt[]
    {
        10,
        20,
        30,
        40
    };

    /// <summary>
    /// Base coins per correct chain, indexed like blockHp and scaled by
    /// ChallengeManager.totalCoinPlusRate.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockCoin = new ObscuredInt[]
    {
        3,
        4,
        5,
        6
    };

    // 조합블럭
    [NonSerialized]
    public List<Block> combo = new List<Block>();
    // 피버조합블럭
    [NonSerialized]
    public List<Block> feverCombo = new List<Block>();

    /// <summary>
    /// Particle pools are parallel lists: the ParticleSystem and the Transform at the same index
    /// belong to one instance. Awake adds five of each colour, so every index stays below 5.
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
    /// Hidden blocks whose cells are free for the next spawn. Awake fills it, BlockDefine takes
    /// from it at random and ClearPick gives blocks back.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Blocks that have finished their rise and can be tapped. InBlock only accepts a tapped object
    /// whose name appears here.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// The chain being built, in tap order, so entry n is the (n+1)th pick. BlockInsert branches on
    /// its count from 1 to 4.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();

    /// <summary>
    /// Live blocks grouped by colour. A block is added in BlockDefine as soon as it gets its type,
    /// before it lands, and removed in ClearPick.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> yBlockLists = new List<BlockComponents>();
    [NonSerialized]
    public List<BlockComponents> rBlockLists = new List<BlockComponents>();
    [NonSerialized]
    public List<BlockComponents> gBlockLists = new List<BlockComponents>();
    [NonSerialized]
    public List<BlockComponents> bBlockLists = new List<BlockComponents>();

    /// <summary>
    /// Flat indices of obstacle cells. Awake checks it so no pooled block is made for those cells.
    /// </summary>
    private List<int> obstacleBlockIndexList = new List<int>();
    // 아이템 클릭 체크
    private ObscuredBool clickItem = false;

    // linkBlock
    private Block linkBlock;

    /// <summary>
    /// Builds everything before any other manager is read: grid sizes, camera framing, obstacle
    /// entries, one pooled block per free cell, and five particles per effect.
    /// </summary>
    private void Awake()
    {
        // The array is allocated from the current _gridSize and _gridLayerSize, so both must be
        // final before Awake runs.
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
        _gridCenter = ((_gridSize - 1) / 2f);
        _layerBlockNum = (_gridSize * _gridSize);
        _totalBlockNum = (_layerBlockNum * _gridLayerSize);

        // Moving the parent to (centre, 0, centre) cancels the minus-centre offset used on child
        // local positions. With an unrotated, unscaled blockSet a block's world x and z equal its
        // column and row.
        blockSet.position = new Vector3(_gridCenter, 0f, _gridCenter);

        // Chooses framing by grid width. Size 3 uses slot 0, size 4 slot 1, and 5 or anything else
        // slot 2.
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

        // Obstacles are scene objects found by tag, not spawned. Their own local positions decide
        // which cell they fill.
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");

        if (obstacleBlocks.Length > 0)
        {
            for (int i = 0; i < obstacleBlocks.Length; i++)
            {
                Vector3 blockLocalPosition = obstacleBlocks[i].transform.localPosition;
                BlockComponents tempBlockComponents = new BlockComponents();

                // The name must match the "column:layer:row" format the free cells use, since
                // BlockDefine and item calls locate blocks by parsing names.
                tempBlockComponents.name = GetBlockName(blockLocalPosition);
                tempBlockComponents.type = Block.OBSTACLE;
                tempBlockComponents.blockIndex = GetBlockNumber(blockLocalPosition);
                tempBlockComponents.blockTransform = obstacleBlocks[i].transform;
                tempBlockComponents.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                tempBlockComponents.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                tempBlockComponents.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                tempBlockComponents.selected = false;

                tempBlockComponents.blockTransform.name = tempBlockComponents.name;

                // Recording the obstacle's flat index lets the next loop skip that cell, so no
                // pooled block overlaps it.
                obstacleBlockIndexList.Add(tempBlockComponents.blockIndex);
                // Local x and z are shifted back by the centre and rounded to get the array
                // indices. For size 5, an obstacle at local (-2, 1, 0) lands in blocks[0, 1, 2].
                blocks[Mathf.RoundToInt(blockLocalPosition.x + _gridCenter), Mathf.RoundToInt(blockLocalPosition.y), Mathf.RoundToInt(blockLocalPosition.z + _gridCenter)] = tempBlockComponents;
            }
        }

        // Walks every flat index. Index i maps to column i % layer / size, layer i / layer and row
        // i % layer % size.
        for (int i = 0; i < _totalBlockNum; i++)
        {
            if (!obstacleBlockIndexList.Contains(i))
            {
                // Builds the cell name from the flat index. For size 5 and i = 27: 27 % 25 / 5 =
                // 0, 27 / 25 = 1, 27 % 25 % 5 = 2, giving "0:1:2".
                string blockName = i % _layerBlockNum / _gridSize + ":" +
                    i / _layerBlockNum + ":" +
                    i % _layerBlockNum % _gridSize;

                // Each free cell gets its own instance, parked at _basePos until BlockDefine
                // raises it. Its type starts as NONE and its renderers are still as the prefab has
                // them.
                GameObject tempBlock = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
                BlockComponents tempBlockComponents = new BlockComponents();

                tempBlockComponents.name = blockName;
                tempBlockComponents.type = Block.NONE;
                tempBlockComponents.blockIndex = i;
                tempBlockComponents.blockTransform = tempBlock.transform;
                tempBlockComponents.blockCollider = tempBlock.GetComponent<BoxCollider>();
                tempBlockComponents.blockRenderer = tempBlock.GetComponent<MeshRenderer>();
                tempBlockComponents.blockChildRenderer = tempBlock.transform.GetChild(0).GetComponent<MeshRenderer>();
                tempBlockComponents.selected = false;
                restBlockLists.Add(tempBlockComponents);

                // Parenting under blockSet makes the later localPosition writes relative to the
                // centred grid. The "ready" tag marks it as an unused pool block until BlockDefine
                // retags it.
                tempBlockComponents.blockTransform.SetParent(blockSet);
                tempBlockComponents.blockTransform.name = tempBlockComponents.name;
                tempBlockComponents.blockTransform.tag = "ready";

                // Same flat-to-cell mapping as blockName, so blocks[c, l, r] and the name "c:l:r"
                // always refer to the same entry.
                blocks[(int)i % _layerBlockNum / _gridSize,
                    (int)i / _layerBlockNum,
                    (int)i % _layerBlockNum % _gridSize] = tempBlockComponents;
            }
        }

        // Pre-creates five particles of each effect under the particles parent. ParticleEffect's
        // index wrap depends on this count.
        for(int i = 0; i < 5; i++)
        {
            GameObject tempParticle;

            tempParticle = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            tempParticle.transform.SetParent(particles);
            yParticleLists.Add(tempParticle.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(tempParticle.transform);

            tempParticle = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            tempParticle.transform.SetParent(particles);
            rParticleLists.Add(tempParticle.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(tempParticle.transform);

            tempParticle = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            tempParticle.transform.SetParent(particles);
            gParticleLists.Add(tempParticle.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(tempParticle.transform);

            tempParticle = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            tempParticle.transform.SetParent(particles);
            bParticleLists.Add(tempParticle.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(tempParticle.transform);

            tempParticle = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            tempParticle.transform.SetParent(particles);
            iParticleLists.Add(tempParticle.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(tempParticle.transform);
        }
    }

    /// <summary>
    /// Caches the other managers' instances and starts the stage. Starter needs _challengeManager,
    /// so the caching must come first.
    /// </summary>
    private void Start()
    {
        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
        _challengeManager = Singleton<ChallengeManager>.Instance;
        _challengeSoundManager = Singleton<ChallengeSoundManager>.Instance;

        // Started by string name, so it can also be stopped by name through the standard coroutine
        // API.
        StartCoroutine("Starter");
    }

    // 각종 프로세스 시작
    private IEnumerator Starter()
    {
        // Waits the manager's start delay before music or spawning, so the grid stays empty during
        // the intro.
        yield return new WaitForSeconds(_challengeManager.startDelay);

        // For track 8 an extra half beat is waited; at a 0.5 s beat that is 0.25 s more before the
        // music starts.
        if(Singleton<SoundManager>.Instance.selectedBGM == 8) // 챌린지 -> Time Limit
        {
            // 박자맞춰서 나오도록 대충 조정
            yield return new WaitForSeconds(_challengeManager.beat * 0.5f);
        }

        // Music, spawning and ban rotation start in the same frame, so each BlockSpawn tick is
        // counted in beats from the music start.
        _challengeSoundManager.PlayBGM();
        StartCoroutine("BlockSpawn");
        _challengeManager.StartCoroutine("RandomBan");
    }

    // 블럭 생성
    private IEnumerator BlockSpawn()
    {
        // Spawns nothing while the pool is empty or fever is on, but still waits the beat and
        // reschedules, so the loop keeps running.
        if (restBlockLists.Count > 0 && !_challengeManager.feverMode)
        {
            BlockDefine();
        }

        // One spawn per beat: with a 0.5 s beat a free cell gets a block twice a second until the
        // grid is full.
        yield return new WaitForSeconds(_challengeManager.beat);

        // Rather than loop inside one coroutine, the method starts a fresh copy of itself after
        // each wait. The chain ends once musicEnd is true.
        if (!_challengeManager.musicEnd)
        {
            StartCoroutine("BlockSpawn");
        }
    }

    // 피버 블럭 생성
    private IEnumerator FeverBlockSpawn()
    {
        // Same self-restarting loop as BlockSpawn, but it acts only in fever and ticks every 0.1
        // s, so during fever the grid refills about ten times faster.
        if (restBlockLists.Count > 0 && _challengeManager.feverMode)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(0.1f);

        if (!_challengeManager.musicEnd)
        {
            StartCoroutine("FeverBlockSpawn");
        }
    }
    
    // 일반블럭 타입 정의
    private void BlockDefine()
    {
        // Takes one hidden block, types it, raises it into its cell, and makes it tappable when it
        // lands. Callers must ensure restBlockLists is not empty and appearBlock has entries, or
        // the random index has nothing to read.
        ObscuredFloat tempStartTime = Time.time;
        
        // Picks any free cell with equal chance. The block is removed from the pool at once, so
        // the next spawn cannot pick the same cell.
        int blockIndex = UnityEngine.Random.Range(0, restBlockLists.Count);
        BlockComponents tempBlock = restBlockLists[blockIndex];

        restBlockLists.Remove(tempBlock);

        // The name "column:layer:row" is split so its three numbers can become the target grid
        // position further down.
        ObscuredString[] split = _manager.StringParser(tempBlock.name, ':');
        // A single roll in [0, 100] is compared against running totals of the selected items'
        // spawn rates. For example, with rates 5 and 10, a roll of 3 gives item 1, 12 gives item
        // 2, and 40 gives a normal colour.
        float itemRandomRate = UnityEngine.Random.Range(0f, 100f);
        bool itemSpawned = false;

        // An item slot is considered only when its own rate is above zero; once one slot hits,
        // itemSpawned skips the rest.
        if (_itemManager.selectedItems.Count > 0)
        {
            if (_itemManager.selectedItems[0].spawnRate > 0)
            {
                if (itemRandomRate <= _itemManager.selectedItems[0].spawnRate)
                {
                    ItemInfo item1 = _itemManager.selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item1.itemIndex];
                    // The Block value is found by name, "ITEM_" plus the item's zodiacName. That
                    // name must be an existing Block member or Enum.Parse throws.
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item1.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item1.zodiacName;
                    itemSpawned = true;
                }
            }
        }

        if (!itemSpawned && _itemManager.selectedItems.Count > 1)
        {
            if (_itemManager.selectedItems[1].spawnRate > 0)
            {
                // Item 2's threshold includes item 1's rate, so the two share one cumulative scale
                // rather than rolling on their own.
                if (itemRandomRate <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
                {
                    ItemInfo item2 = _itemManager.selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item2.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item2.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item2.zodiacName;
                    itemSpawned = true;
                }
            }
        }

        if (!itemSpawned && _itemManager.selectedItems.Count > 2)
        {
            if (_itemManager.selectedItems[2].spawnRate > 0)
            {
                if (itemRandomRate <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
                {
                    ItemInfo item3 = _itemManager.selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item3.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item3.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item3.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        
        // With no item hit, a colour is drawn uniformly from appearBlock. A colour listed twice
        // there is twice as likely.
        if (!itemSpawned)
        {
            int randomIndex = 0;
            randomIndex = UnityEngine.Random.Range(0, _challengeManager.appearBlock.Length);
            switch (_challengeManager.appearBlock[randomIndex])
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

        // Colour blocks join their colour list. If that colour is banned right now they switch to
        // the ban materials, overwriting the normal ones set above.
        if (tempBlock.type.Equals(Block.Y))
        {
            yBlockLists.Add(tempBlock);

            if (_challengeManager.banBlock == Block.Y)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }
        }
        else if (tempBlock.type.Equals(Block.R))
        {
            rBlockLists.Add(tempBlock);

            if (_challengeManager.banBlock == Block.R)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }
        }
        else if (tempBlock.type.Equals(Block.G))
        {
            gBlockLists.Add(tempBlock);

            if (_challengeManager.banBlock == Block.G)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }
        }
        else if (tempBlock.type.Equals(Block.B))
        {
            bBlockLists.Add(tempBlock);

            if (_challengeManager.banBlock == Block.B)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }
        }

        // Renderers are switched on here because ClearPick hides them when a block returns to the
        // pool.
        tempBlock.blockRenderer.enabled = true;
        tempBlock.blockChildRenderer.enabled = true;

        Vector3 GridPosition = new Vector3(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]));

        // Starts 30 units below its cell in the centred local space, at half size; only y is
        // tweened, so x and z are final already.
        tempBlock.blockTransform.localPosition = new Vector3(GridPosition.x - _gridCenter, -30, GridPosition.z - _gridCenter);
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

        // The rise time is one beat minus the time spent in this method, so the block lands about
        // one beat after spawning; with a 0.5 s beat it rises for about 0.5 s.
        float tempSpeed = (_challengeManager.beat) - (Time.time - tempStartTime);

        tempBlock.blockTransform.DOLocalMoveY(GridPosition.y, tempSpeed).SetEase(Ease.Linear).OnComplete(() =>
        {
            // The block becomes tappable only after it lands: it joins workBlockLists and gets its
            // collider back, so InBlock ignores blocks still rising.
            workBlockLists.Add(tempBlock);
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;

            // After landing the block springs from half to full size over one beat. A Scorpius
            // item then fires its effect at once, without being tapped.
            tempBlock.blockTransform.DOScale(1, _challengeManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
            {
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                {
                    _itemManager.Scorpius(tempBlock.name, 0);
                }
            });
        });
    }

    // 롱탭 프로세스
    public void InBlock(GameObject sBlock)
    {
        // Handles a press on a grid object by matching its name in workBlockLists. Obstacles and
        // blocks still rising are never in that list, so presses on them do nothing.
        BlockComponents pressBlock = null;
        pressBlock = workBlockLists.Find(x => x.name == sBlock.name);

        if (pressBlock != null)
        {
            // While an item already opens the chain, presses on other items are ignored; any
            // colour block goes on.
            if ((!clickItem) || (clickItem && !pressBlock.type.ToString().Contains("ITEM")))
            {
                // The timing window is 150 local units scaled by the screen ratio; at screenRate 1
                // a note pair must be closer than 150.
                float tempRange = 150f * _manager.screenRate;
                // Each of the four note pairs (0,1), (2,3), (4,5), (6,7) is measured on its own;
                // one pair inside the window is enough.
                float tempDistance = Vector3.Distance(_challengeManager.movingNote[0].transform.localPosition, _challengeManager.movingNote[1].transform.localPosition);      // 노트 1배치때왼쪽 남은길이
                float tempDistance2 = Vector3.Distance(_challengeManager.movingNote[2].transform.localPosition, _challengeManager.movingNote[3].transform.localPosition);      // 노트 2배치때왼쪽 나른길이
                float tempDistance3 = Vector3.Distance(_challengeManager.movingNote[4].transform.localPosition, _challengeManager.movingNote[5].transform.localPosition);      // 노트 3배치때왼쪽 나른길이
                float tempDistance4 = Vector3.Distance(_challengeManager.movingNote[6].transform.localPosition, _challengeManager.movingNote[7].transform.localPosition);      // 노트 4배치때왼쪽 나른길이

                // Fever skips the timing check entirely, so every press on a landed block counts
                // as on time.
                if (tempDistance < tempRange || tempDistance2 < tempRange || tempDistance3 < tempRange || tempDistance4 < tempRange || _challengeManager.feverMode)
                {
                    // The pressed block's collider is turned off so it cannot be selected twice in
                    // the same chain.
                    pressBlock.blockCollider.enabled = false;
                    pressBlock.selected = true;
                    selectedBlockLists.Add(pressBlock);
                    BlockInsert(sBlock);
                }
                else
                {
                    // An off-beat press breaks the combo. The current selection is not cleared
                    // here, so a chain in progress stays selected.
                    combo.Clear();

                    // A shield absorbs the miss only while shields remain and feverCombo has
                    // entries. Otherwise fever progress is cleared below.
                    if (_challengeManager.feverShieldCount > 0 && feverCombo.Count > 0)
                    {
                        // 쉴드 보호
                        _challengeSoundManager.PlayShield();
                        // Decrement before indexing, so with 2 shields the second icon, index 1,
                        // turns grey first.
                        _challengeManager.feverShieldCount--;
                        _challengeManager.feverShield[_challengeManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

                        // Killing running tweens and resetting scale lets a second hit restart the
                        // flash cleanly instead of stacking on a half-finished one.
                        _challengeManager.feverShieldEffect.DOKill();
                        _challengeManager.feverShieldEffectIn.DOKill();

                        _challengeManager.feverShieldEffect.transform.localScale = Vector3.one;
                        _challengeManager.feverShieldEffectIn.transform.localScale = Vector3.one;

                        // The outer ring fades in over 0.2 s, then fades out and doubles in size
                        // after a 0.2 s delay; the inner ring repeats this after 0.3 s. Each ring
                        // is hidden and its scale reset at the end.
                        _challengeManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.feverShieldEffect.gameObject.SetActive(true);
                        });

                        _challengeManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.feverShieldEffect.gameObject.SetActive(false);
                        });

                        _challengeManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.feverShieldEffect.transform.localScale = Vector3.one;
                        });

                        _challengeManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.feverShieldEffectIn.gameObject.SetActive(true);
                        });

                        _challengeManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.feverShieldEffectIn.gameObject.SetActive(false);
                        });

                        _challengeManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.feverShieldEffectIn.transform.localScale = Vector3.one;
                        });
                    }
                    else
                    {
                        _challengeSoundManager.PlayIncorrect();
                        _challengeManager.FeverClear(false);
                    }
                    
                    // Unlike InCorrect, an off-beat miss calls MissEffect and does not lower
                    // health.
                    _challengeManager.MissEffect();                 // 전체 블럭 미스
                }
            }
        }
    }

    // 블럭넣기 판단
    private void BlockInsert(GameObject sBlock)
    {
        // In fever any landed block, colour or item, is scored as a one-block Y chain and then
        // cleared.
        if (_challengeManager.feverMode)
        {
            _challengeSoundManager.PlayTouch();
            BlockEffect();
            Correct(Block.Y);
            ClearPick();
        }
        else
        {
            // The count includes the block just added, so 1 is the first pick of a chain and 4 the
            // last possible.
            int tempCount = selectedBlockLists.Count;

            if (tempCount == 1)                                                                 // 처음
            {
                // Y needs only one block, so it is scored and cleared at once; if Y is banned, the
                // same tap counts as a wrong chain instead.
                if (selectedBlockLists[0].type.Equals(Block.Y))                                 // 첫 블럭 Y
                {
                    linkBlock = Block.Y;
                    FloorChange(Block.Y);
                    _challengeManager.ChangeMovingNoteColor(linkBlock);

                    // The ban check happens at completion: a banned colour still uses up its
                    // blocks through ClearPick, but costs 10 health and gives no item effects.
                    if (_challengeManager.banBlock != linkBlock)
                    {
                        _challengeSoundManager.PlayTouch();
                        BlockEffect();
                        Correct(linkBlock);
                        ClearPick();
                    }
                    else
                    {
                        BlockEffect(false);
                        InCorrect(10);
                        ClearPick();
                    }
                }
                else if (!selectedBlockLists[0].type.ToString().Contains("ITEM"))               // 첫 블럭 일반블럭
                {
                    // Choosing a banned colour only plays a different sound here. The penalty
                    // comes when the chain completes.
                    if (_challengeManager.banBlock != selectedBlockLists[0].type)
                    {
                        _challengeSoundManager.PlayTouch();
                    }
                    else
                    {
                        _challengeSoundManager.PlayBanTouch();
                    }

                    Block B = selectedBlockLists[0].type;
                    linkBlock = B;
                    FloorChange(B);
                    _challengeManager.ChangeMovingNoteColor(linkBlock);
                    // R, G and B start a chain: linkBlock remembers the colour and the block is
                    // tinted as selected. R completes at 2 blocks, G at 3 and B at 4.
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                }
                else                                                                            // 첫 블럭 아이템
                {
                    // An item as the first pick leaves the colour open: linkBlock is NONE until
                    // the next colour block decides it.
                    clickItem = true;
                    _challengeSoundManager.PlayTouch();
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    linkBlock = Block.NONE;
                    FloorChange(Block.NONE);
                }
            }
            else if (tempCount == 2)                                                            // 두 번째
            {
                // Second pick of a chain that did not start with an item.
                if (!clickItem)                                                                 // 이전 클릭 아이템 x
                {
                    // A matching colour adds to the chain. Only R is complete at two blocks; G and
                    // B are tinted and wait for more.
                    if (selectedBlockLists[1].type.Equals(linkBlock))                           // linkBlock와 매칭
                    {
                        _challengeManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.R)
                        {
                            if (_challengeManager.banBlock != linkBlock)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[1].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }
                            
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))            // linkBlock와 매칭실패 -> 이전 블럭 아이템
                    {
                        // An item in place of the second block counts as a matching block, so it
                        // can finish an R chain or extend G or B.
                        clickItem = true;

                        if (linkBlock == Block.R)
                        {
                            if (_challengeManager.banBlock != linkBlock)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[1].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else                                                                        // linkBlock와 매칭실패 -> 일반블럭
                    {
                        // Wrong colour: penalise, restore the picked blocks' looks, then run the
                        // same press again as the first pick of a new chain.
                        InCorrect(10);
                        CancelPick();
                        // CancelPick re-enabled this block's collider and emptied the selection,
                        // so the retry goes through the timing check again and starts fresh.
                        InBlock(sBlock);
                    }
                }
                else                                                                            // 이전 클릭 아이템 o
                {
                    // After a leading item, the second block sets the colour. R is complete at
                    // once (item plus R); G or B waits for more.
                    if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
                    {
                        Block B = selectedBlockLists[1].type;
                        linkBlock = B;
                        FloorChange(B);
                        _challengeManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.R)
                        {
                            // In the item-led branches fever also lets a banned colour count as
                            // correct.
                            if (_challengeManager.banBlock != linkBlock || _challengeManager.feverMode)
                            {   
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[0].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[1].type.Equals(Block.Y))
                    {
                        // Y cannot follow an item because Y chains are single blocks, so it is
                        // treated as a wrong pick.
                        InCorrect(10);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // Any other type is quietly dropped: its collider comes back and it leaves
                        // the selection, leaving the chain at one pick.
                        selectedBlockLists[1].blockCollider.enabled = true;
                        selectedBlockLists[1].selected = false;
                        selectedBlockLists.RemoveAt(1);
                    }
                }
            }
            else if (tempCount == 3)                                                            // 세 번째
            {
                if (!clickItem)                                                                 // 이전 클릭 아이템 x
                {
                    // Third pick with no leading item: only G finishes at three matching blocks,
                    // and B is tinted and waits.
                    if (selectedBlockLists[2].type.Equals(linkBlock))
                    {
                        _challengeManager.ChangeMovingNoteColor(linkBlock);
                        if (linkBlock == Block.G)
                        {
                            if(_challengeManager.banBlock != linkBlock)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[2].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
                    {
                        clickItem = true;

                        if (linkBlock == Block.G)
                        {
                            if (_challengeManager.banBlock != linkBlock)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[2].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else
                    {
                        // Wrong colour at the third pick: penalise, cancel, and treat the press as
                        // a new first pick.
                        InCorrect(10);
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else                                                                            // 이전 클릭 아이템 o
                {
                    // Item-led chain, third pick: a G or B block sets the colour. G finishes here,
                    // as an item plus two blocks; B waits for a fourth.
                    if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
                    {
                        Block B = selectedBlockLists[2].type;
                        linkBlock = B;
                        FloorChange(B);
                        _challengeManager.ChangeMovingNoteColor(linkBlock);
                        
                        if (linkBlock == Block.G)
                        {
                            if (_challengeManager.banBlock != linkBlock || _challengeManager.feverMode)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_challengeManager.banBlock != selectedBlockLists[2].type)
                            {
                                _challengeSoundManager.PlayTouch();
                            }
                            else
                            {
                                _challengeSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
                    {
                        InCorrect(10);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // Other types, such as a second item, are dropped from the selection
                        // without penalty.
                        selectedBlockLists[2].blockCollider.enabled = true;
                        selectedBlockLists[2].selected = false;
                        selectedBlockLists.RemoveAt(2);
                    }
                }
            }
            else if (tempCount == 4)                                                            // 네 번째
            {
                if (!clickItem)                                                                 // 이전 클릭 아이템 x
                {
                    // Fourth pick with no leading item: only a B chain reaches here, and a
                    // matching B finishes it.
                    if (selectedBlockLists[3].type.Equals(linkBlock))
                    {
                        _challengeManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.B)
                        {
                            if (_challengeManager.banBlock != linkBlock || _challengeManager.feverMode)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                    }
                    else if (selectedBlockLists[3].type.ToString().Contains("ITEM"))
                    {
                        // An item as the fourth block finishes a B chain; for any other colour the
                        // chain is cancelled with a penalty and the press retried.
                        clickItem = true;

                        if (linkBlock == Block.B)
                        {
                            if(_challengeManager.banBlock != linkBlock)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            InCorrect(10);
                            CancelPick();
                            InBlock(sBlock);
                        }
                    }
                    else
                    {
                        InCorrect(10);
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else                                                                            // 이전 클릭 아이템 o
                {
                    // Item-led, fourth pick: B finishes the chain. Y, R or G are wrong, and
                    // anything else is dropped.
                    if (selectedBlockLists[3].type.Equals(Block.B))
                    {
                        Block B = selectedBlockLists[3].type;
                        linkBlock = B;
                        FloorChange(B);
                        _challengeManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.B)
                        {
                            if (_challengeManager.banBlock != linkBlock || _challengeManager.feverMode)
                            {
                                _challengeSoundManager.PlayTouch();
                                BlockEffect();
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect(false);
                                InCorrect(10);
                                ClearPick();
                            }
                        }
                        else
                        {
                            InCorrect(10);
                            CancelPick();
                            InBlock(sBlock);
                        }
                    }
                    else if (selectedBlockLists[3].type.Equals(Block.Y) || selectedBlockLists[3].type.Equals(Block.R) || selectedBlockLists[3].type.Equals(Block.G))
                    {
                        InCorrect(10);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // Dropping resets the fourth entry only, so picks one to three stay
                        // selected.
                        selectedBlockLists[3].blockCollider.enabled = true;
                        selectedBlockLists[3].selected = false;
                        selectedBlockLists.RemoveAt(3);
                    }
                }
            }
        }
    }

    // 우측 떠다니는 파티클 변경
    public void FloorChange(Block block)
    {
        // Plays exactly one of the five floor particles and stops the rest: slot 0 for NONE or any
        // other value, slots 1 to 4 for Y, R, G, B.
        switch (block)
        {
            case Block.Y:
                _challengeManager.floorParicle[0].Stop();
                _challengeManager.floorParicle[1].Play();
                _challengeManager.floorParicle[2].Stop();
                _challengeManager.floorParicle[3].Stop();
                _challengeManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _challengeManager.floorParicle[0].Stop();
                _challengeManager.floorParicle[1].Stop();
                _challengeManager.floorParicle[2].Play();
                _challengeManager.floorParicle[3].Stop();
                _challengeManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _challengeManager.floorParicle[0].Stop();
                _challengeManager.floorParicle[1].Stop();
                _challengeManager.floorParicle[2].Stop();
                _challengeManager.floorParicle[3].Play();
                _challengeManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _challengeManager.floorParicle[0].Stop();
                _challengeManager.floorParicle[1].Stop();
                _challengeManager.floorParicle[2].Stop();
                _challengeManager.floorParicle[3].Stop();
                _challengeManager.floorParicle[4].Play();
                break;
            default:
                _challengeManager.floorParicle[0].Play();
                _challengeManager.floorParicle[1].Stop();
                _challengeManager.floorParicle[2].Stop();
                _challengeManager.floorParicle[3].Stop();
                _challengeManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Shows a burst at pos from the pool for that colour, or from the item pool when the block is
    /// NONE or any other value.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        switch(block)
        {
            case Block.Y:
                // Stopping before moving restarts an instance that may still be playing, so the
                // burst appears at the new spot from its beginning.
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
                yParticleIndex++;
                // The slot moves forward and wraps, so with five per pool the sixth burst reuses
                // the first.
                if (yParticleIndex >= yParticleLists.Count) yParticleIndex = 0;
                break;
            case Block.R:
                rParticleLists[rParticleIndex].Stop();
                rParticleTransformLists[rParticleIndex].position = pos;
                rParticleLists[rParticleIndex].Play();
                rParticleIndex++;
                if (rParticleIndex >= rParticleLists.Count) rParticleIndex = 0;
                break;
            case Block.G:
                gParticleLists[gParticleIndex].Stop();
                gParticleTransformLists[gParticleIndex].position = pos;
                gParticleLists[gParticleIndex].Play();
                gParticleIndex++;
                if (gParticleIndex >= gParticleLists.Count) gParticleIndex = 0;
                break;
            case Block.B:
                bParticleLists[bParticleIndex].Stop();
                bParticleTransformLists[bParticleIndex].position = pos;
                bParticleLists[bParticleIndex].Play();
                bParticleIndex++;
                if (bParticleIndex >= bParticleLists.Count) bParticleIndex = 0;
                break;
            default:
                iParticleLists[iParticleIndex].Stop();
                iParticleTransformLists[iParticleIndex].position = pos;
                iParticleLists[iParticleIndex].Play();
                iParticleIndex++;
                if (iParticleIndex >= iParticleLists.Count) iParticleIndex = 0;
                break;
        }
    }

    // 클릭 블럭 이펙트
    private void BlockEffect(bool success = true)
    {
        // Bursts every selected block and, when success is true and fever is off, fires each
        // item's effect. It must run before ClearPick, which resets the types and linkBlock these
        // cases read.
        for(int i = 0; i < selectedBlockLists.Count; i++)
        {
            switch(selectedBlockLists[i].type)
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

                // 아이템
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    // Items do nothing when the chain failed because of a ban, or during fever;
                    // the burst still plays.
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Aries(selectedBlockLists[i].name, 0);

                        // 이펙트
                        _challengeManager.itemEffect[0].DOKill();
                        // itemEffect and itemInEffect use fixed slots: 0 Aries, 1 Gemini, 2
                        // Cancer, 3 Leo, 4 Libra, 5 Scorpius, 6 Sagittarius, 7 Capricornus, 8
                        // Aquarius.
                        _challengeManager.itemInEffect[0].DOKill();

                        // Resetting scale after DOKill makes a quick second trigger start the
                        // flash from normal size.
                        _challengeManager.itemEffect[0].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[0].transform.localScale = Vector3.one;

                        // The object is activated when the fade-in starts, so the flash is hidden
                        // again when the fade-out finishes.
                        _challengeManager.itemEffect[0].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[0].gameObject.SetActive(true);
                        });

                        // Fade-out and growth to double size start after the 0.2 s fade-in; the
                        // inner ring's run 0.1 s later, giving a staggered ring.
                        _challengeManager.itemEffect[0].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[0].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[0].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[0].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[0].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[0].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[0].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[0].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                // Taurus, Virgo and Pisces only play the burst here and trigger no ItemManager
                // call.
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Gemini(0);

                        // 이펙트
                        _challengeManager.itemEffect[1].DOKill();
                        _challengeManager.itemInEffect[1].DOKill();

                        _challengeManager.itemEffect[1].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[1].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[1].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[1].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[1].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[1].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[1].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[1].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[1].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[1].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[1].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[1].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Cancer(selectedBlockLists[i].name, 0);

                        // 이펙트
                        _challengeManager.itemEffect[2].DOKill();
                        _challengeManager.itemInEffect[2].DOKill();

                        _challengeManager.itemEffect[2].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[2].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[2].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[2].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[2].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[2].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[2].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[2].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[2].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[2].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[2].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[2].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Leo(0);

                        // 이펙트
                        _challengeManager.itemEffect[3].DOKill();
                        _challengeManager.itemInEffect[3].DOKill();

                        _challengeManager.itemEffect[3].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[3].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[3].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[3].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[3].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[3].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[3].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[3].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[3].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[3].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[3].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[3].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_LIBRA:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    // Libra and Sagittarius receive the chain's colour through linkBlock, which is
                    // still set because ClearPick runs after this method.
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Libra(linkBlock, 0);

                        // 이펙트
                        _challengeManager.itemEffect[4].DOKill();
                        _challengeManager.itemInEffect[4].DOKill();

                        _challengeManager.itemEffect[4].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[4].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[4].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[4].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[4].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[4].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[4].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[4].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[4].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[4].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[4].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[4].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Scorpius(selectedBlockLists[i].name, 0);

                        // 이펙트
                        _challengeManager.itemEffect[5].DOKill();
                        _challengeManager.itemInEffect[5].DOKill();

                        _challengeManager.itemEffect[5].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[5].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[5].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[5].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[5].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[5].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[5].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[5].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[5].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[5].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[5].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[5].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // Sagittarius flashes only when the ItemManager call returns true;
                        // otherwise only the burst plays.
                        if (_itemManager.Sagittarius(linkBlock, 0))
                        {
                            // 이펙트
                            _challengeManager.itemEffect[6].DOKill();
                            _challengeManager.itemInEffect[6].DOKill();

                            _challengeManager.itemEffect[6].transform.localScale = Vector3.one;
                            _challengeManager.itemInEffect[6].transform.localScale = Vector3.one;

                            _challengeManager.itemEffect[6].DOFade(1f, 0.2f).OnStart(() =>
                            {
                                _challengeManager.itemEffect[6].gameObject.SetActive(true);
                            });

                            _challengeManager.itemEffect[6].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                            {
                                _challengeManager.itemEffect[6].gameObject.SetActive(false);
                            });

                            _challengeManager.itemEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                            {
                                _challengeManager.itemEffect[6].transform.localScale = Vector3.one;
                            });

                            _challengeManager.itemInEffect[6].DOFade(1f, 0.2f).OnStart(() =>
                            {
                                _challengeManager.itemInEffect[6].gameObject.SetActive(true);
                            });

                            _challengeManager.itemInEffect[6].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                            {
                                _challengeManager.itemInEffect[6].gameObject.SetActive(false);
                            });

                            _challengeManager.itemInEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                            {
                                _challengeManager.itemInEffect[6].transform.localScale = Vector3.one;
                            });
                        }
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Capricornus(selectedBlockLists[i].name, 0);

                        // 이펙트
                        _challengeManager.itemEffect[7].DOKill();
                        _challengeManager.itemInEffect[7].DOKill();

                        _challengeManager.itemEffect[7].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[7].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[7].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[7].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[7].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[7].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[7].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[7].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[7].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[7].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[7].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[7].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if(success && !_challengeManager.feverMode)
                    {
                        // 아이템 사용
                        _itemManager.Aquarius(0);

                        // 이펙트
                        _challengeManager.itemEffect[8].DOKill();
                        _challengeManager.itemInEffect[8].DOKill();

                        _challengeManager.itemEffect[8].transform.localScale = Vector3.one;
                        _challengeManager.itemInEffect[8].transform.localScale = Vector3.one;

                        _challengeManager.itemEffect[8].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemEffect[8].gameObject.SetActive(true);
                        });

                        _challengeManager.itemEffect[8].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[8].gameObject.SetActive(false);
                        });

                        _challengeManager.itemEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _challengeManager.itemEffect[8].transform.localScale = Vector3.one;
                        });

                        _challengeManager.itemInEffect[8].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _challengeManager.itemInEffect[8].gameObject.SetActive(true);
                        });

                        _challengeManager.itemInEffect[8].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[8].gameObject.SetActive(false);
                        });

                        _challengeManager.itemInEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _challengeManager.itemInEffect[8].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_PISCES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
            }
        }
    }
    // 블럭 성공
    private void Correct(Block block)
    {
        // Scores one finished chain: health, points and coins are read from the tables for the
        // chain's colour.
        _challengeSoundManager.PlayCorrect();

        int HpValue;
        int scoreValue;
        int coinValue;
        // Single-letter names (Y, R, G, B) index the tables by enum value minus one. For example,
        // a value numbered 3 reads hp 13, score 30, coin 5; longer names use entry 0.
        if (block.ToString().Length == 1)
        {
            HpValue = blockHp[(int)block - 1];
            scoreValue = blockScore[(int)block - 1];
            coinValue = blockCoin[(int)block - 1];
        }
        else
        {
            HpValue = blockHp[0];
            scoreValue = blockScore[0];
            coinValue = blockCoin[0];
        }

        // Outside fever the chain is added to combo before scoring, so the multiplier counts this
        // chain too.
        if (!_challengeManager.feverMode) // 일반
        {
            combo.Add(block);
            _challengeManager.HpIncrease(HpValue);
            // Points equal base times combo length times the bonus rate, rounded. For example,
            // base 30, fourth chain in a row, rate 1.0 gives 120.
            _challengeManager.score += Mathf.RoundToInt(scoreValue * combo.Count * _challengeManager.totalScorePlusRate);
            _challengeManager.scoreText.text = String.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _challengeManager.score);
            // Coins ignore the combo: base 5 at rate 1.2 adds 6.
            _challengeManager.rewardCoin += Mathf.RoundToInt(coinValue * _challengeManager.totalCoinPlusRate);
            _challengeManager.FeverAdd(block);
            _challengeManager.ComboEffect();
        }
        else // 피버모드
        {
            _challengeManager.HpIncrease(HpValue);
            // Fever uses a fixed multiplier of 3 instead of the combo length: base 30 at rate 1.0
            // gives 90 per tap.
            _challengeManager.score += Mathf.RoundToInt(scoreValue * 3 * _challengeManager.totalScorePlusRate);
            _challengeManager.scoreText.text = String.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _challengeManager.score);
            _challengeManager.rewardCoin += Mathf.RoundToInt(coinValue * _challengeManager.totalCoinPlusRate);
            _challengeManager.feverCombo++;
            _challengeManager.FeverEffect();
        }
    }

    // 블럭 실패
    private void InCorrect(int value = 10)
    {
        // Any wrong chain resets the combo, so the next Correct multiplies by 1.
        combo.Clear();

        // Same shield rule as an off-beat miss: a shield spares fever progress only while
        // feverCombo has entries.
        if (_challengeManager.feverShieldCount > 0 && feverCombo.Count > 0)
        {
            // 쉴드 보호
            _challengeSoundManager.PlayShield();
            _challengeManager.feverShieldCount--;
            _challengeManager.feverShield[_challengeManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

            _challengeManager.feverShieldEffect.DOKill();
            _challengeManager.feverShieldEffectIn.DOKill();

            _challengeManager.feverShieldEffect.transform.localScale = Vector3.one;
            _challengeManager.feverShieldEffectIn.transform.localScale = Vector3.one;

            _challengeManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() =>
            {
                _challengeManager.feverShieldEffect.gameObject.SetActive(true);
            });

            _challengeManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _challengeManager.feverShieldEffect.gameObject.SetActive(false);
            });

            _challengeManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _challengeManager.feverShieldEffect.transform.localScale = Vector3.one;
            });

            _challengeManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() =>
            {
                _challengeManager.feverShieldEffectIn.gameObject.SetActive(true);
            });

            _challengeManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _challengeManager.feverShieldEffectIn.gameObject.SetActive(false);
            });

            _challengeManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _challengeManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            });
        }
        else
        {
            _challengeSoundManager.PlayIncorrect();
            _challengeManager.FeverClear(false);
        }

        // Health drops by value whether or not a shield was used; the shield only protects fever
        // progress.
        _challengeManager.HpDecrease(value);
        _challengeManager.IncorrectEffect();
    }

    // 클릭 초기화 성공케이스
    private void ClearPick()
    {
        // Returns every selected block to the hidden pool after a finished chain, successful or
        // banned, then resets the chain state.
        for(int i = 0; i < selectedBlockLists.Count; i++)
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

            // Type NONE and the "ready" tag mark the block as unused, and moving it to _basePos
            // takes it off the grid.
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            selectedBlockLists[i].blockTransform.position = _basePos;
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;

            // Moving the block from workBlockLists back to restBlockLists frees its cell for the
            // next spawn.
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);

            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }
        
        // The selection is cleared after the loop, because the loop reads it by index.
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;

        // Fever is checked after every successful or banned chain, after the grid has been
        // updated.
        _challengeManager.FeverCheck();
    }

    // 클릭 초기화 실패케이스
    private void CancelPick()
    {
        // Undoes a failed chain while leaving its blocks on the grid: it restores their inner
        // look, re-enables colliders and resets the chain state.
        for(int i = 0; i < selectedBlockLists.Count; i++)
        {
            switch (selectedBlockLists[i].type)
            {
                // The inner material is restored according to whether that colour is banned right
                // now, which may differ from when it spawned.
                case Block.Y:
                    if (_challengeManager.banBlock != Block.Y)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    }
                    break;
                case Block.R:
                    if (_challengeManager.banBlock != Block.R)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_challengeManager.banBlock != Block.G)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_challengeManager.banBlock != Block.B)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                // Items get their inner material back by a fixed position per type, Aries 0
                // through Pisces 11.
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
            
            // Colliders come back on so the player can pick these blocks again in a new chain.
            selectedBlockLists[i].blockCollider.enabled = true;
            selectedBlockLists[i].selected = false;
        }

        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;

        // Cancelling also resets the floor particles to the neutral slot 0; ClearPick leaves them
        // as they are.
        FloorChange(Block.NONE);
    }

    // index 반환
    private int GetBlockNumber(Vector3 pos)
    {
        // Turns a centred local position into a flat index as column * size + row + layer *
        // layerSize. For size 5, (-2, 1, 0) gives 0 * 5 + 2 + 25 = 27, the same index whose name
        // Awake builds as "0:1:2".
        return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
    }

    // 블럭 이름 반환
    private string GetBlockName(Vector3 pos)
    {
        // Builds "column:layer:row" from a centred local position. For size 5, (-2, 1, 0) gives
        // "0:1:2"; the offset uses the floored centre.
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    // Block 조합
    public Block BlockAdd(Block A, Block B)
    {
        // Merges two Block values by their name letters. NONE on either side returns the other
        // value unchanged.
        if (A == Block.NONE)
            return B;
        if (B == Block.NONE)
            return A;
        else
        {
            Block tempBlock;
            string tempStringA = A.ToString();
            string tempStringB = B.ToString();
            List<Block> tempListContainChar = new List<Block>();

            // Each character of the name is parsed as its own Block member, so the function only
            // works for names made of single-letter members.
            for (int i = 0; i < tempStringA.Length; i++)
            {
                Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringA.Substring(i, 1));
                if (!tempListContainChar.Contains(tempLinkBlock))
                {
                    tempListContainChar.Add(tempLinkBlock);
                }
            }

            for (int i = 0; i < tempStringB.Length; i++)
            {
                Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringB.Substring(i, 1));
                if (!tempListContainChar.Contains(tempLinkBlock))
                {
                    tempListContainChar.Add(tempLinkBlock);
                }
            }

            // Letters are sorted by enum value, not alphabet. Argument order then does not matter,
            // and a letter in both inputs appears once.
            tempListContainChar.Sort();
            StringBuilder tempString = new StringBuilder();
            for (int i = 0; i < tempListContainChar.Count; i++)
            {
                tempString.Append(tempListContainChar[i].ToString());
            }
            // The joined letters must form an existing Block member name, or Enum.Parse throws.
            tempBlock = (Block)Enum.Parse(typeof(Block), tempString.ToString());
            return tempBlock;
        }
    }

    // Block 조합
    public Block BlockAdd(Block A, Block B, Block C)
    {
        // Three-way merge: a NONE argument falls back to the two-argument form, and otherwise the
        // letters of all three are united, deduplicated and sorted the same way.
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
        else
        {
            Block tempBlock;
            string tempStringA = A.ToString();
            string tempStringB = B.ToString();
            string tempStringC = C.ToString();
            List<Block> tempListContainChar = new List<Block>();

            for (int i = 0; i < tempStringA.Length; i++)
            {
                Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringA.Substring(i, 1));
                if (!tempListContainChar.Contains(tempLinkBlock))
                {
                    tempListContainChar.Add(tempLinkBlock);
                }
            }

            for (int i = 0; i < tempStringB.Length; i++)
            {
                Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringB.Substring(i, 1));
                if (!tempListContainChar.Contains(tempLinkBlock))
                {
                    tempListContainChar.Add(tempLinkBlock);
                }
            }

            for (int i = 0; i < tempStringC.Length; i++)
            {
                Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringC.Substring(i, 1));
                if (!tempListContainChar.Contains(tempLinkBlock))
                {
                    tempListContainChar.Add(tempLinkBlock);
                }
            }

            tempListContainChar.Sort();
            StringBuilder tempString = new StringBuilder();
            for (int i = 0; i < tempListContainChar.Count; i++)
            {
                tempString.Append(tempListContainChar[i].ToString());
            }
            tempBlock = (Block)Enum.Parse(typeof(Block), tempString.ToString());
            return tempBlock;
        }
    }

    // Block 해제
    public Block BlockRemove(Block A, Block B)
    {
        // Takes B's letters out of A's. For example, removing R from a value spelled Y, R, G
        // leaves Y and G, which are re-sorted and parsed.
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block tempBlock;
        string tempStringA = A.ToString();
        string tempStringB = B.ToString();
        List<Block> tempListContainChar = new List<Block>();

        for (int i = 0; i < tempStringA.Length; i++)
        {
            Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringA.Substring(i, 1));
            if (!tempListContainChar.Contains(tempLinkBlock))
            {
                tempListContainChar.Add(tempLinkBlock);
            }
        }

        for (int i = 0; i < tempStringB.Length; i++)
        {
            Block tempLinkBlock = (Block)Enum.Parse(typeof(Block), tempStringB.Substring(i, 1));
            // Letters of B that A lacks are ignored, so removing something A does not contain
            // returns A's own letters.
            if (tempListContainChar.Contains(tempLinkBlock))
            {
                tempListContainChar.Remove(tempLinkBlock);
            }
        }

        tempListContainChar.Sort();
        StringBuilder tempString = new StringBuilder();
        for (int i = 0; i < tempListContainChar.Count; i++)
        {
            tempString.Append(tempListContainChar[i].ToString());
        }
        // If every letter was removed, NONE is returned rather than parsing an empty string.
        if (tempString.Length == 0) return Block.NONE;
        tempBlock = (Block)Enum.Parse(typeof(Block), tempString.ToString());
        return tempBlock;
    }
}
