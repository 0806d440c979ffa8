/*
 * Runs the tutorial board of a rhythm block puzzle. Awake builds a cubic grid of pooled block
 * objects and five-instance particle pools. Starter waits for the music and intro text, then
 * BlockSpawn drops one block per beat from restBlockLists into play. Touches reach InBlock, which
 * checks the timing window and passes the growing selection to BlockInsert; there a chain is
 * scored by Correct or punished by InCorrect, then either sent back to the pool by ClearPick or
 * released by CancelPick. tutorialStep drives a scripted sequence: BlockDefine decides what each
 * beat spawns and sets tutorialWait when a step's quota is met, spawning pauses, and Update
 * advances the step and its text once that step's board condition holds. BlockAdd and BlockRemove
 * treat Block member names as sets of letters.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Derives from Singleton&lt;TutorialBlockManager&gt;, the same pattern this class uses to reach
/// its own managers through Instance. Nearly all state is built in Awake, so no member should be
/// used before Awake has run.
/// </summary>
public class TutorialBlockManager : Singleton<TutorialBlockManager>
{
    // 매니저
    // Manager
    private Manager _manager;
    /// <summary>
    /// References to the other managers are filled once in Awake from their singletons; each of
    /// them must already exist when this object wakes, since none of the references is checked for
    /// null later.
    /// </summary>
    private ItemManager _itemManager;
    private TutorialManager _tutorialManager;
    private TutorialSoundManager _tutorialSoundManager;

    // 블록 그리드 관련 변수
    // Variables related to block grid
    [SerializeField]
    public ObscuredInt _gridSize = 5;
    /// <summary>
    /// _gridLayerSize is the number of layers, the vertical y dimension of blocks, while _gridSize
    /// is both the x and z extent; both are serialized, so the scene value wins over the default of
    /// 5.
    /// </summary>
    [SerializeField]
    public ObscuredInt _gridLayerSize = 5;
    /// <summary>
    /// _gridCenter is the offset between array indices and local positions, (_gridSize - 1) / 2:
    /// 2.0 for a size of 5 and 1.5 for a size of 4, so local x and z run from -center to +center
    /// around blockSet.
    /// </summary>
    private ObscuredFloat _gridCenter;
    /// <summary>
    /// _layerBlockNum is the cell count of one layer (_gridSize squared) and _totalBlockNum the
    /// cell count of the whole grid; the spawn numbering in Awake and GetBlockNumber both step by
    /// _layerBlockNum per layer.
    /// </summary>
    private ObscuredInt _layerBlockNum;
    private ObscuredInt _totalBlockNum;

    // 블록셋 관련
    // Related to blockset
    public Transform blockSet;

    // 폭발 이펙트
    // Explosion effect
    public Transform particles;
    /// <summary>
    /// Effect prefabs for yellow, red, green, blue and item bursts; Awake instantiates five copies
    /// of each under particles and ParticleEffect only ever reuses those copies.
    /// </summary>
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;

    // 블록 리스폰 관련 변수
    // Variables related to block spawn
    public GameObject rawBlock;
    /// <summary>
    /// Applied to the inner child renderer of a block that has been picked but whose chain is not
    /// finished yet; CancelPick puts the color material back.
    /// </summary>
    public Material materialSelect;
    /// <summary>
    /// The color material arrays are indexed 0 for yellow, 1 for red, 2 for green and 3 for blue,
    /// as CancelPick reads them; the outer renderer takes blockMaterial and the inner child takes
    /// blockMaterialIn.
    /// </summary>
    public Material[] blockMaterial;
    public Material[] blockMaterialIn;
    /// <summary>
    /// Ban variants replace the normal materials whenever _tutorialManager.banBlock equals the
    /// block's type, both at spawn time in BlockDefine and when CancelPick restores a block.
    /// </summary>
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    /// <summary>
    /// Item materials are used only for ITEM_ARIES blocks spawned at tutorial step 3 and restored
    /// by CancelPick.
    /// </summary>
    public Material itemMaterial;
    public Material itemMaterialIn;
    /// <summary>
    /// Parking position for blocks that are not in play; ClearPick moves finished blocks here in
    /// world space, and new blocks are instantiated here before their first spawn.
    /// </summary>
    private Vector3 _basePos = new Vector3(0, -30, 0);

    // 블록 카메라 관련 변수
    // Block camera related variables
    private Vector3[] cameraPosition = new Vector3[] { new Vector3(-6f, 13f, -6f), new Vector3(-6f, 14f, -6f), new Vector3(-6f, 15f, -6f) };
    /// <summary>
    /// Index 0 is used for a grid size of 3, index 1 for 4, and index 2 for any other size, pairing
    /// with cameraPosition above; larger grids get a higher camera and a larger orthographic size.
    /// </summary>
    private ObscuredFloat[] cameraSize = new ObscuredFloat[] { 5.6f, 6.8f, 8 };

    // 게임 블록 배열 (실제 블록 정보를 토대로 제작)
    // Game block array (produced based on actual block information)
    [System.NonSerialized]
    public BlockComponents[,,] blocks;

    // 블록 점수 및 코인 정보
    // Block score and coin information
    [System.NonSerialized]
    public readonly ObscuredInt[] blockScore = new ObscuredInt[]
    {
        10, 20, 30, 40
    };
    /// <summary>
    /// Correct reads blockScore and blockCoin at the same index, (int)block - 1 for a one-letter
    /// type name, so the two arrays must stay the same length and order; a type value of 1 gives 10
    /// points and 1 coin.
    /// </summary>
    [System.NonSerialized]
    public readonly ObscuredInt[] blockCoin = new ObscuredInt[]
    {
        1, 3, 5, 7
    };

    // 블록 오브젝트 배열
    // Block object array
    [System.NonSerialized]
    public List<Block> combo = new List<Block>();
    [System.NonSerialized]
    public List<Block> feverCombo = new List<Block>();

    // 폭발 이펙트 리스트
    // Explosion effect list
    private List<ParticleSystem> yParticleLists = new List<ParticleSystem>();
    /// <summary>
    /// Each color has a ParticleSystem list, a Transform list whose entries are at the same
    /// positions, and a next-slot index; ParticleEffect treats each trio as a ring buffer over the
    /// five instances made in Awake.
    /// </summary>
    private List<Transform> yParticleTransformLists = new List<Transform>();
    private int yParticleIndex = 0;
    private List<ParticleSystem> rParticleLists = new List<ParticleSystem>();
    private List<Transform> rParticleTransformLists = new List<Transform>();
    private int rParticleIndex = 0;
    private List<ParticleSystem> gParticleLists = new List<ParticleSystem>();
    private List<Transform> gParticleTransformLists = new List<Transform>();
    private int gParticleIndex = 0;
    private List<ParticleSystem> bParticleLists = new List<ParticleSystem>();
    private List<Transform> bParticleTransformLists = new List<Transform>();
    private int bParticleIndex = 0;
    private List<ParticleSystem> iParticleLists = new List<ParticleSystem>();
    private List<Transform> iParticleTransformLists = new List<Transform>();
    private int iParticleIndex = 0;

    /// <summary>
    /// restBlockLists holds blocks parked below the board and free to spawn. BlockDefine removes a
    /// random one per spawn and ClearPick adds used ones back; obstacle cells never enter it, so
    /// they never spawn or clear.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// workBlockLists holds blocks that have finished dropping. BlockDefine adds a block only in
    /// the drop tween's completion callback, and InBlock searches only this list, so a falling
    /// block cannot be touched.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// selectedBlockLists is the current chain in touch order; its Count chooses the branch in
    /// BlockInsert, and index 0 is always the first block picked.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();
    /// <summary>
    /// yBlockLists and rBlockLists hold yellow and red blocks that have spawned and not been
    /// cleared yet; BlockDefine fills them, ClearPick empties them, and Update waits for
    /// rBlockLists to be empty at step 3.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> yBlockLists = new List<BlockComponents>();
    [System.NonSerialized]
    public List<BlockComponents> rBlockLists = new List<BlockComponents>();

    /// <summary>
    /// Spawned ITEM_ARIES blocks still on the board; at step 3 BlockDefine spawns an item only
    /// while this list is empty, so at most one of them exists at a time during that step.
    /// </summary>
    [System.NonSerialized]
    public List<BlockComponents> itemBlockLists = new List<BlockComponents>();

    // 일반블록중 장애물이 있는지 확인하기 위해
    // To check if there is an obstacle among ordinary blocks
    private GameObject[] obstacleBlocks;
    /// <summary>
    /// Linear indices of obstacle cells in the same numbering as the spawn loop in Awake; the loop
    /// checks this list to leave those cells without a spawnable block.
    /// </summary>
    private List<int> obstacleBlockIndexList = new List<int>();

    // 아이템을 중복 터트리거나 이상한 블록과 보색을 터트릴 경우
    // If you create an item or burn an unusual block and a complementary color
    private ObscuredBool clickItem = false;
    /// <summary>
    /// linkBlock is the color the current chain builds toward, set by the first color picked or by
    /// the first color after an item, and reset to NONE by ClearPick and CancelPick. clickItem
    /// above turns true once an item is in the chain; InBlock then ignores further item blocks.
    /// </summary>
    private Block linkBlock;

    /// <summary>
    /// Script stage of the tutorial: 0 to 5 are scripted steps with their own spawn rules in
    /// BlockDefine and exit rules in Update; from 6 on, random yellow and red blocks spawn freely.
    /// </summary>
    private ObscuredInt tutorialStep = 0;
    /// <summary>
    /// Counts spawns or beats toward the current step's quota in BlockDefine; it is reset to 0
    /// whenever the quota is reached.
    /// </summary>
    private ObscuredInt tutorialBlockCount = 0;
    /// <summary>
    /// Raised by BlockDefine when a quota is met, it stalls BlockSpawn until Update advances the
    /// step and clears it again.
    /// </summary>
    private ObscuredBool tutorialWait = false;

    // 초기화 함수
    // Initialization function
    private void Awake()
    {
        // Caching the singletons here means every other method depends on Awake having run;
        // TutorialManager in particular supplies beat, startDelay, the moving notes and the floor
        // particles used throughout.
        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
        _tutorialManager = Singleton<TutorialManager>.Instance;
        _tutorialSoundManager = Singleton<TutorialSoundManager>.Instance;

        // 변수 초기화
        // Variable initialization
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
        // Worked for the default size 5 with 5 layers: center 2.0, 25 cells per layer, 125 cells
        // in total, and blocks was sized [5, 5, 5] as x, layer, z.
        _gridCenter = (_gridSize - 1) / 2.0f;
        _layerBlockNum = _gridSize * _gridSize;
        _totalBlockNum = _layerBlockNum * _gridLayerSize;

        // 그리드 위치 초기화
        // Grid position initialization
        blockSet.position = new Vector3(_gridCenter, 0, _gridCenter);

        // 카메라 초기 세팅
        // Initial camera setting
        if (_gridSize == 3)
        {
            // Camera placement depends only on _gridSize; the layer count does not change it.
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

        // Obstacle Block Spawn
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");
        // Obstacles are scene objects tagged OBSTACLE that already sit in the grid. Each gets a
        // BlockComponents entry of type OBSTACLE in blocks and its index is recorded, so the loop
        // below creates no block in that cell.
        if (obstacleBlocks.Length > 0)
        {
            for (int i = 0; i < obstacleBlocks.Length; i++)
            {
                Vector3 pos = obstacleBlocks[i].transform.localPosition;
                BlockComponents tempBlock = new BlockComponents();
                // Name and index come from the obstacle's local position. On a size-5 grid, local
                // (0, 1, 0) gives the name "2:1:2" and the index 37, the same values the spawn
                // loop below gives that cell.
                tempBlock.name = GetBlockName(pos);
                tempBlock.type = Block.OBSTACLE;
                tempBlock.blockIndex = GetBlockNumber(pos);
                tempBlock.blockTransform = obstacleBlocks[i].transform;
                tempBlock.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                tempBlock.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                // Both obstacles and spawned blocks need a first child carrying a MeshRenderer,
                // the inner mesh whose material marks selection; GetChild(0) throws if the object
                // has no children.
                tempBlock.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                tempBlock.selected = false;

                tempBlock.blockTransform.name = tempBlock.name;

                obstacleBlockIndexList.Add(tempBlock.blockIndex);

                // Rounding turns the centered local position back into array indices, so an
                // obstacle placed slightly off its grid step still lands in the nearest cell.
                blocks[Mathf.RoundToInt(pos.x + _gridCenter), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z + _gridCenter)] = tempBlock;
            }
        }

        // 자동 블록 배치
        // Auto block batch
        for (int i = 0; i < _totalBlockNum; i++)
        {
            // 블록 이름 구하기 (x좌표:y좌표:z좌표)
            // Find block name (x, y, z order)
            string blockName = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + ((i % _layerBlockNum) % _gridSize);

            // 장애물이 있으면 생성 제외
            // Except creation if there is an obstacle
            if (!obstacleBlockIndexList.Contains(i))
            {
                // 블록 생성
                GameObject tempGrid = Instantiate(rawBlock as GameObject, _basePos, transform.rotation) as GameObject;

                // 블록 데이터 구성
                BlockComponents tempBlock = new BlockComponents();
                // The "x:y:z" name built above is the key used everywhere: BlockDefine parses it
                // back into coordinates and InBlock matches touched objects by it, so the
                // transform is renamed to it too. For i = 37 on a size-5 grid: 37 % 25 = 12, x =
                // 12 / 5 = 2, y = 37 / 25 = 1, z = 12 % 5 = 2, giving "2:1:2".
                tempBlock.name = blockName;
                tempBlock.type = Block.NONE;
                // blockIndex uses the same linear numbering that obstacleBlockIndexList and
                // GetBlockNumber use, so obstacle cells and spawned cells never share an index.
                tempBlock.blockIndex = i;
                tempBlock.blockTransform = tempGrid.transform;
                tempBlock.blockCollider = tempGrid.GetComponent<BoxCollider>();
                tempBlock.blockRenderer = tempGrid.GetComponent<MeshRenderer>();
                tempBlock.blockChildRenderer = tempGrid.transform.GetChild(0).GetComponent<MeshRenderer>();
                tempBlock.selected = false;

                // 블록 빈 오브젝트에 저장하기
                // Save block to empty object
                restBlockLists.Add(tempBlock);
                // A new block starts pooled: in restBlockLists, under blockSet, tagged "ready" and
                // at _basePos. ClearPick puts a finished block back into that same state so
                // BlockDefine can pick it again.
                tempBlock.blockTransform.SetParent(blockSet);
                tempBlock.blockTransform.name = tempBlock.name;
                tempBlock.blockTransform.tag = "ready";

                // The array indices are the same three values that make up the name, so blocks[x,
                // y, z] and the name "x:y:z" always refer to the same cell.
                blocks[i % _layerBlockNum / _gridSize, (i / _layerBlockNum), ((i % _layerBlockNum) % _gridSize)] = tempBlock;
            }
        }

        // 풀링할 파티클
        for (int i = 0; i < 5; i++)
        {
            // Five instances per effect are created up front under particles, with their
            // ParticleSystem and Transform stored at the same list position, so that
            // ParticleEffect can reuse them in rotation instead of instantiating on every burst.
            GameObject temp = Instantiate(explosionYellow as GameObject, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            yParticleLists.Add(temp.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionRed as GameObject, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            rParticleLists.Add(temp.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionGreen as GameObject, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            gParticleLists.Add(temp.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionBlue as GameObject, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            bParticleLists.Add(temp.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(temp.transform);

            temp = Instantiate(explosionItem as GameObject, Vector3.zero, transform.rotation) as GameObject;
            temp.transform.SetParent(particles);
            iParticleLists.Add(temp.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(temp.transform);
        }
    }

    // 배경음이 재생된 후 블록을 스폰하기 위해(마지막 비트에 블록이 골라지도록)
    // To spawn blocks after the background music is played (so that the blocks are picked at the last beat)
    private void Start()
    {
        // Spawning begins only at the end of Starter, after the start delay, the music start and
        // ten beats of intro text, so no block drops before the player has seen the first
        // instruction.
        StartCoroutine("Starter");
    }

    private void Update()
    {
        // Each frame checks whether the step whose quota BlockDefine has met may close. Steps 0 to
        // 2 close only when restBlockLists is back to _totalBlockNum entries, which needs every
        // block spawned so far to have been cleared by ClearPick; step 3 closes when no red or
        // item block remains; steps 4 and 5 close at once. Nothing happens until tutorialWait is
        // set.
        if (tutorialStep <= 2)
        {
            if (restBlockLists.Count == _totalBlockNum)
            {
                if (tutorialWait == true)
                {
                    // Advancing the step clears tutorialWait, which releases the waiting
                    // BlockSpawn loop. The text then changes three times: TutorialText(step+1) at
                    // once, TutorialText(step+2) when the 0.3 s fade-out ends, and
                    // TutorialRichText(step+2) when the delayed fade-in ends; going from step 0 to
                    // 1 this loads keys 2, 3 and RichText3.
                    tutorialStep++;
                    tutorialWait = false;

                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 1), 1.2f);
                    // The callbacks read the field tutorialStep when they run, not when they are
                    // created, so another step change within those 0.3 s would shift the keys they
                    // load.
                    _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
                        StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 2), 1.2f);
                    });
                    _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
                        StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText" + (tutorialStep + 2), 1.2f);
                    });
                }
            }
        }
        else if (tutorialStep == 3)
        {
            if (tutorialWait == true)
            {
                // Step 3 ends only once the red blocks and the item block spawned for it are all
                // cleared; yellow blocks still on the board do not hold it back.
                if(rBlockLists.Count == 0 && itemBlockLists.Count == 0)
                {
                    tutorialStep++;
                    tutorialWait = false;

                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 1), 1.2f);
                    _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
                        StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 2), 1.2f);
                    });
                    _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
                        StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText" + (tutorialStep + 2), 1.2f);
                    });
                }
            }
        }
        else if (tutorialStep == 4)
        {
            // Steps 4 and 5 spawn nothing; BlockDefine counts ten beats and raises tutorialWait,
            // and the step closes on the following frame without any board condition.
            if (tutorialWait == true)
            {
                tutorialStep++;
                tutorialWait = false;

                StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 1), 1.2f);
                _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 2), 1.2f);
                });
                _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText" + (tutorialStep + 2), 1.2f);
                });
            }
        }
        else if (tutorialStep == 5)
        {
            // Step 5 is the last scripted step; from step 6 on, Update does nothing and
            // BlockDefine spawns random blocks without ever setting tutorialWait again.
            if (tutorialWait == true)
            {
                tutorialStep++;
                tutorialWait = false;

                StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 1), 1.2f);
                _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 2), 1.2f);
                });
                _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
                    StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText" + (tutorialStep + 2), 1.2f);
                });
            }
        }
    }

    // BGM의 1번 비트에 첫 블록이 스폰(실질적인 게임 시작)
    // First block spawns on beat 1 of BGM (actual game start)
    private IEnumerator Starter()
    {
        // The opening text fades in and stays for startDelay; when selectedBGM is 8 the music is
        // held back a further half beat before it starts.
        _tutorialManager.tutorialTextUI.DOFade(1, 0.3f);
        yield return new WaitForSeconds(_tutorialManager.startDelay);

        if(Singleton<SoundManager>.Instance.selectedBGM == 8)
        {
            yield return new WaitForSeconds(_tutorialManager.beat * 0.5f);
        }

        // From here the beat timing of the tutorial runs against the music just started; every
        // later wait is a multiple of _tutorialManager.beat.
        _tutorialSoundManager.PlayBGM();

        // The first instruction swaps in under the fade: TutorialText1 once the fade-out ends,
        // then TutorialRichText1 once the delayed fade-in ends.
        _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
            StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText1", 1.2f);
        });
        _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
            StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText1", 1.2f);
        });

        // After ten beats the text moves on; tutorialStep is still 0 here, so the callbacks load
        // TutorialText2 and TutorialRichText2, and only then does BlockSpawn start dropping the
        // first block.
        yield return new WaitForSeconds(_tutorialManager.beat * 10);
        StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText1", 1.2f);
        _tutorialManager.tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=> {
            StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialText" + (tutorialStep + 2), 1.2f);
        });
        _tutorialManager.tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=> {
            StringManager.Instance.StringChange(_tutorialManager.tutorialTextUI, _tutorialManager.tutorialTextUIFontSize, "TutorialRichText" + (tutorialStep + 2), 1.2f);
        });
        StartCoroutine("BlockSpawn");
    }

    // 블록 스폰 함수
    // Block spawn function
    private IEnumerator BlockSpawn()
    {
        // One block per beat while fever mode is off and a cell is free; an empty rest list simply
        // skips that beat, since BlockDefine would index an empty list.
        if (restBlockLists.Count > 0 && _tutorialManager.feverMode == false)
        {
            BlockDefine();
        }

        // After the beat wait the loop stalls frame by frame while tutorialWait is set, so no
        // block spawns between a step reaching its quota and Update moving to the next step.
        yield return new WaitForSeconds(_tutorialManager.beat);

        while(tutorialWait == true)
        {
            yield return null;
        }

        // 게임 종료 후에는 호출하지 않음
        // Do not call the spawn function after the game is over
        if (_tutorialManager.musicEnd == false)
        {
            // Each round starts a fresh copy of itself by name and then ends, so the loop runs as
            // a chain of short coroutines; it stops for good once musicEnd turns true.
            StartCoroutine("BlockSpawn");
        }
    }

    // 피버 숏타임 시에만 실행하는 별도 스폰 함수
    // Separate spawn function executed only during fever short-time
    private IEnumerator FeverBlockSpawn()
    {
        // Fever spawning drops a block every 0.1 s while fever mode is on and ignores
        // tutorialWait; outside fever mode each round only waits and restarts until musicEnd is
        // set.
        if (restBlockLists.Count > 0 && _tutorialManager.feverMode == true)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(0.1f);

        // 게임 종료 후에는 호출하지 않음
        // Do not call the spawn function after the game is over
        if (_tutorialManager.musicEnd == false)
        {
            StartCoroutine("FeverBlockSpawn");
        }
    }

    // 블록색과 좌표를 골라주는 함수
    // A function that picks block colors and coordinates
    private void BlockDefine()
    {
        // tempStart is subtracted from Time.time further down; Time.time is fixed for the whole
        // frame and nothing here yields, so the difference is zero and the drop lasts a full beat.
        float tempStart = Time.time;

        // 스폰 가능한 범위 중아에 하나를 랜덤으로 골라냄
        // Randomly pick one of the possible ranges
        int randIndex = Random.Range(0, restBlockLists.Count);
        BlockComponents tempBlock = restBlockLists[randIndex];
        restBlockLists.Remove(tempBlock);

        // 골라낸 블록의 좌표값을 따옴
        // Get the coordinates of the selected block
        ObscuredString[] xyz1 = _manager.StringParser(tempBlock.name, new char[] { ':' });

        // 급할 경우 카운트된 블록수를 바꾸면 됨
        // If you need it, you can change the counted number of blocks
        if (tutorialStep == 0)
        {
            // Step quotas counted in tutorialBlockCount: one yellow at step 0, six yellow at step
            // 1, eight red at step 2. When a quota is met the count resets and tutorialWait halts
            // spawning until Update moves on, which for these steps also waits for every spawned
            // block to be cleared.
            tempBlock.blockRenderer.material = blockMaterial[0];
            tempBlock.blockChildRenderer.material = blockMaterialIn[0];
            tempBlock.type = Block.Y;
            tempBlock.blockTransform.tag = "Y";

            tutorialBlockCount++;
            if (tutorialBlockCount >= 1)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep == 1)
        {
            tempBlock.blockRenderer.material = blockMaterial[0];
            tempBlock.blockChildRenderer.material = blockMaterialIn[0];
            tempBlock.type = Block.Y;
            tempBlock.blockTransform.tag = "Y";

            tutorialBlockCount++;
            if (tutorialBlockCount >= 6)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep == 2)
        {
            tempBlock.blockRenderer.material = blockMaterial[1];
            tempBlock.blockChildRenderer.material = blockMaterialIn[1];
            tempBlock.type = Block.R;
            tempBlock.blockTransform.tag = "R";

            tutorialBlockCount++;
            if (tutorialBlockCount >= 8)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep == 3)
        {
            // The first beat of step 3 spawns the item because itemBlockLists is empty, and the
            // count is not raised for it. The next beat, with the item still on the board, spawns
            // one red and raises the count to 1, meeting the quota; if the item were cleared
            // first, another item would spawn instead.
            if(itemBlockLists.Count == 0)
            {
                tempBlock.blockRenderer.material = itemMaterial;
                tempBlock.blockChildRenderer.material = itemMaterialIn;
                tempBlock.type = Block.ITEM_ARIES;
                tempBlock.blockTransform.tag = "ITEM_ARIES";
            }
            else
            {
                tempBlock.blockRenderer.material = blockMaterial[1];
                tempBlock.blockChildRenderer.material = blockMaterialIn[1];
                tempBlock.type = Block.R;
                tempBlock.blockTransform.tag = "R";
                tutorialBlockCount++;
            }

            if (tutorialBlockCount >= 1)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep == 4)
        {
            // tempBlock is set to null, so the block taken from restBlockLists above is neither
            // shown nor added to any list; the beats only count toward the quota of ten.
            tempBlock = null;

            tutorialBlockCount++;
            if (tutorialBlockCount >= 10)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep == 5)
        {
            tempBlock = null;

            tutorialBlockCount++;
            if (tutorialBlockCount == 1)
            {
                // Six FeverAdd calls on the first beat of step 5, alternating yellow and red with
                // one point each; later beats of the step only count toward ten.
                _tutorialManager.FeverAdd(Block.Y, 1);
                _tutorialManager.FeverAdd(Block.R, 1);
                _tutorialManager.FeverAdd(Block.Y, 1);
                _tutorialManager.FeverAdd(Block.R, 1);
                _tutorialManager.FeverAdd(Block.Y, 1);
                _tutorialManager.FeverAdd(Block.R, 1);
            }

            if (tutorialBlockCount >= 10)
            {
                tutorialBlockCount = 0;
                tutorialWait = true;
            }
        }
        else if (tutorialStep >= 6)
        {
            // With int bounds Random.Range(0, 2) returns 0 or 1, so from step 6 on yellow and red
            // spawn with equal odds.
            int block = Random.Range(0, 2);

            if (block == 0)
            {
                tempBlock.blockRenderer.material = blockMaterial[0];
                tempBlock.blockChildRenderer.material = blockMaterialIn[0];
                tempBlock.type = Block.Y;
                tempBlock.blockTransform.tag = "Y";
            }
            else if (block == 1)
            {
                tempBlock.blockRenderer.material = blockMaterial[1];
                tempBlock.blockChildRenderer.material = blockMaterialIn[1];
                tempBlock.type = Block.R;
                tempBlock.blockTransform.tag = "R";
            }
        }

        // 블록에 색정보, 태그정보, 카테고리 리스트 저장후 작업 리스트로 넘김
        // Save color information, tag information, and category list in block, and then send to work list
        if (tempBlock != null)
        {
            // 잘못클릭했을 때를 대비해 선택한 색상 블록 따로 보관
            // Store the selected color block separately in case of mis-click
            if (tempBlock.type.Equals(Block.Y))
            {
                // Spawned yellow and red blocks enter their category lists, and if that color is
                // banned right now the ban materials replace the ones set above. Green and blue
                // have no list here, and among items only ITEM_ARIES is tracked.
                yBlockLists.Add(tempBlock);

                if (_tutorialManager.banBlock == Block.Y)
                {
                    tempBlock.blockRenderer.material = blockMaterialBan[0];
                    tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
                }
            }
            else if (tempBlock.type.Equals(Block.R))
            {
                rBlockLists.Add(tempBlock);

                if (_tutorialManager.banBlock == Block.R)
                {
                    tempBlock.blockRenderer.material = blockMaterialBan[1];
                    tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
                }
            }

            else if (tempBlock.type.Equals(Block.ITEM_ARIES))
            {
                itemBlockLists.Add(tempBlock);
            }

            // Renderers are switched on here because ClearPick turns them off when it returns a
            // block to the pool.
            tempBlock.blockRenderer.enabled = true;
            tempBlock.blockChildRenderer.enabled = true;

            // 다시 블록이 원위치 린더링 되도록 보정
            // Correction to render block back to its original position
            Vector3 targetPos = new Vector3(int.Parse(xyz1[0]), int.Parse(xyz1[1]), int.Parse(xyz1[2]));
            // The block starts at local y -30 directly below its cell, at half scale, and drops to
            // its layer height. For "2:1:2" on a size-5 grid that is local (0, -30, 0) moving up
            // to y 1.
            tempBlock.blockTransform.localPosition = new Vector3(targetPos.x - _gridCenter, -30, targetPos.z - _gridCenter);
            tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

            // 리스폰 시 애니메이팅을 넣어 보기 좋도록
            // Put animating on respawn for better viewing
            float selectedBpm = _tutorialManager.beat - (Time.time - tempStart);
            // The drop runs linearly for the time left in the beat, so the block lands as the next
            // beat arrives.
            tempBlock.blockTransform.DOLocalMoveY(targetPos.y, selectedBpm).SetEase(Ease.Linear).OnComplete(() =>
            {
                // Only after landing is the collider enabled and the block added to
                // workBlockLists, so InBlock cannot pick a falling block; selected is reset
                // because a pooled block may return from an earlier chain.
                tempBlock.blockCollider.enabled = true;
                tempBlock.selected = false;
                workBlockLists.Add(tempBlock);

                // After landing the block grows from half to full scale over one more beat with an
                // elastic ease; the item and end-of-game checks run only once that growth is done.
                tempBlock.blockTransform.DOScale(1, _tutorialManager.beat).SetEase(Ease.InOutElastic).OnComplete(()=> {

                    // 만약 스콜피우스일 경우 주변을 자동으로 터트림
                    // If it is Scorpius, it automatically bursts around it
                    if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                    {
                        // Scorpius receives the block's "x:y:z" name, the key it needs to find the
                        // cells around it.
                        _itemManager.Scorpius(tempBlock.name, 0);
                    }

                    // 블록 생성 후 게임 종료가 된 상황에서는 흔들리는 연출 넣기
                    // Production added that blocks shake when the game is over after the block is created
                    if (_tutorialManager.musicEnd == true && _tutorialManager.gameOver == false)
                    {
                        // When the music has ended but the game is not over, blocks that finish
                        // growing shake for startDelay seconds.
                        tempBlock.blockTransform.DOShakeScale(_tutorialManager.startDelay, 0.15f, 10, 90, false);
                    }
                });
            });
        }
    }

    // 블록 터치시 작동하는 함수
    // Function that works when a block is touched
    public void InBlock(GameObject sBlock)
    {
        // The touched object is found by name among landed blocks only; a falling, parked or
        // obstacle object has no entry in workBlockLists and the touch is ignored.
        BlockComponents pointBlock = workBlockLists.Find(x => x.name == sBlock.name);

        if (pointBlock != null)
        {
            // Once an item is in the chain, touching another item block is ignored while any
            // non-item block passes; the check treats every Block member whose name contains ITEM
            // as an item.
            if (!clickItem || (clickItem && !pointBlock.type.ToString().Contains("ITEM")))
            {
                // 4각 중 한군데만 판정선 범위 내에 있을 경우 블록 선택 가능
                float screenPixel = 150f * _manager.screenRate;

                // Timing window: the four pairs of moving notes are each measured as a distance,
                // and the touch counts if any pair is closer than 150 times the screen rate; with
                // a rate of 1, a gap of 140 passes and 160 fails. In fever mode timing is not
                // checked.
                float gap1 = Vector3.Distance(_tutorialManager.movingNote[0].transform.localPosition, _tutorialManager.movingNote[1].transform.localPosition);
                float gap2 = Vector3.Distance(_tutorialManager.movingNote[2].transform.localPosition, _tutorialManager.movingNote[3].transform.localPosition);
                float gap3 = Vector3.Distance(_tutorialManager.movingNote[4].transform.localPosition, _tutorialManager.movingNote[5].transform.localPosition);
                float gap4 = Vector3.Distance(_tutorialManager.movingNote[6].transform.localPosition, _tutorialManager.movingNote[7].transform.localPosition);

                if (gap1 < screenPixel || gap2 < screenPixel || gap3 < screenPixel || gap4 < screenPixel || _tutorialManager.feverMode == true)
                {
                    // 짤께 블록 선택된 표시를 하여 연속으로 선택되는걸 방지
                    // Prevents cut blocks from being selected by marking them as selected
                    pointBlock.blockCollider.enabled = false;
                    // Disabling the collider and setting selected stop the same block from being
                    // added twice to one chain; CancelPick and the drop branches of BlockInsert
                    // undo both.
                    pointBlock.selected = true;
                    selectedBlockLists.Add(pointBlock);

                    // A mistimed touch, handled below, leaves the current selection as it is and
                    // only resets the combo and plays the miss effect.
                    BlockInsert(sBlock);
                }
                else
                {
                    // 부정확한 터치시 사운드 이펙트 출력
                    // Sound effect output on inaccurate touch
                    _tutorialSoundManager.PlayIncorrect();

                    // 부정확한 터치시 콤보 리셋, 체력 감소
                    // Reset combo, reduce health upon inaccurate touch
                    combo.Clear();

                    // 오답 연출
                    // Wrong answer production
                    _tutorialManager.MissEffect();
                }
            }
        }
    }

    // 연속으로 블록을 클릭시 작동하는 함수(정확한 색 확인)
    // Function that works when you click on a block in succession (check exact color)
    private void BlockInsert(GameObject sBlock)
    {
        // In fever mode every picked block ends its chain at once and is scored as yellow whatever
        // its color, so chains never grow past one block.
        if (_tutorialManager.feverMode == true)
        {
            _tutorialSoundManager.PlayTouch();
            BlockEffect();
            Correct(Block.Y);
            ClearPick();
        }
        else
        {
            // Outside fever mode the chain length picks the branch. A color completes when the
            // chain reaches its length, yellow at 1, red at 2, green at 3, blue at 4, and an item
            // can fill one slot; shorter chains are highlighted and wait. Completing a banned
            // color still clears the blocks but counts as a miss.
            int selectedBlocks = selectedBlockLists.Count;

            if (selectedBlocks == 1)
            {
                // 첫번째 블록이 노랑일 경우
                // If the first block is yellow
                if (selectedBlockLists[0].type.Equals(Block.Y))
                {
                    // A yellow first pick sets the link and the floor effect and then finishes its
                    // chain immediately, so yellow never waits for a second block.
                    linkBlock = Block.Y;
                    FloorChange(Block.Y);
                    _tutorialManager.ChangeMovingNoteColor(linkBlock);

                    // 노란색이 수정색이 아닐때
                    if (_tutorialManager.banBlock != linkBlock)
                    {
                        _tutorialSoundManager.PlayTouch();

                        // 블록 파티클 생성
                        BlockEffect();

                        // 정확한 터치시 사운드 이펙트 출력
                        Correct(linkBlock);
                        ClearPick();
                    }
                    else
                    {
                        // A banned yellow still bursts and is cleared, but InCorrect runs instead
                        // of Correct, so no score is added and the combo resets.
                        BlockEffect();
                        InCorrect(15);
                        ClearPick();
                    }
                }
                // 아이템 블록이 아닐 경우
                // If it is not an item block
                else if (!selectedBlockLists[0].type.ToString().Contains("ITEM"))
                {
                    // A first red, green or blue becomes the link color and is highlighted with
                    // materialSelect; a banned color plays the ban sound but is still accepted at
                    // this point.
                    if (_tutorialManager.banBlock != selectedBlockLists[0].type)
                    {
                        _tutorialSoundManager.PlayTouch();
                    }
                    else
                    {
                        _tutorialSoundManager.PlayBanTouch();
                    }

                    Block block = selectedBlockLists[0].type;
                    linkBlock = block;

                    FloorChange(block);
                    _tutorialManager.ChangeMovingNoteColor(linkBlock);
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                }
                else
                {
                    // A first item turns on clickItem and leaves linkBlock NONE with the neutral
                    // floor effect; the next color picked will define the link.
                    clickItem = true;

                    _tutorialSoundManager.PlayTouch();
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    linkBlock = Block.NONE;
                    FloorChange(Block.NONE);
                }
            }
            else if (selectedBlocks == 2)
            {
                // Second pick with no item in the chain: a matching red completes a pair, a
                // matching green or blue only extends the chain.
                if (!clickItem)
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[1].type.Equals(linkBlock))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        // 빨간색이 수정색이 아닐때
                        if (linkBlock == Block.R)
                        {
                            // 빨간색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // Two reds complete a red chain; both blocks burst and Correct
                                // scores the chain as red before ClearPick returns them to the
                                // pool.
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            // A matching green or blue second pick only extends the chain; the ban
                            // check here chooses the sound and nothing else.
                            if (_tutorialManager.banBlock != selectedBlockLists[1].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }

                    }
                    // 선택한 블록이 아이템 블록일시
                    // If the selected block is an item block
                    else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        clickItem = true;

                        // 빨간색이 수정색이 아닐때
                        if (linkBlock == Block.R)
                        {
                            // 빨간색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock)
                            {
                                // An item as second pick turns on clickItem; with a red link it
                                // completes the pair, with a green or blue link it is highlighted
                                // and the chain stays open.
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_tutorialManager.banBlock != selectedBlockLists[1].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }

                        return;
                    }
                    // 다른 블록일 경우
                    else
                    {
                        // Any other second pick is a mistake: the combo resets, the earlier picks
                        // are released by CancelPick, and InBlock runs again so the touched block
                        // starts a new chain as first pick, with the timing check applied again; a
                        // yellow touched this way then completes alone.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
                    {
                        // With an item first, the second pick's color sets linkBlock: red
                        // completes the pair, green or blue is highlighted and waits for more.
                        Block block = selectedBlockLists[1].type;
                        linkBlock = block;
                        FloorChange(block);
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.R)
                        {
                            // 빨간색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock || _tutorialManager.feverMode == true)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_tutorialManager.banBlock != selectedBlockLists[0].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 이전색과 같은 색일 경우
                    else if (selectedBlockLists[1].type.Equals(Block.Y))
                    {
                        // A yellow after an item counts as a mistake and restarts the chain from
                        // the yellow, which then completes on its own.
                        InCorrect(15);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // 연결고리가 아닌 색이라면 무조건 앞의 색으로 통일
                        // If it is a color that is not a linkage, it always unifies with the color in front
                        selectedBlockLists[1].blockCollider.enabled = true;
                        // Any other second pick is undone: its collider and flag are restored and
                        // it leaves the list, so the item stays alone in the chain.
                        selectedBlockLists[1].selected = false;
                        selectedBlockLists.RemoveAt(1);
                    }
                }
            }
            else if (selectedBlocks == 3)
            {
                // Third pick with no item in the chain: a matching green completes, a matching
                // blue grows the chain to three and waits.
                if (!clickItem)
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[2].type.Equals(linkBlock))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.G)
                        {
                            // 초록색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_tutorialManager.banBlock != selectedBlockLists[2].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 선택한 블록이 아이템 블록일시
                    // If the selected block is an item block
                    else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        clickItem = true;

                        // 초록색이 수정색이 아닐때
                        if (linkBlock == Block.G)
                        {
                            // 초록색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock)
                            {
                                // An item as third pick completes a green chain; with a blue link
                                // it is highlighted and the chain waits for a fourth block.
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_tutorialManager.banBlock != selectedBlockLists[2].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }

                        return;
                    }
                    // 다른 블록일 경우
                    else
                    {
                        // As at the second pick, a wrong color resets the combo, releases the
                        // chain and restarts it from the touched block.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
                    {
                        // With an item in the chain, a green third pick completes it and a blue
                        // one sets the link and waits for a fourth block.
                        Block block = selectedBlockLists[2].type;
                        linkBlock = block;
                        FloorChange(block);
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.G)
                        {
                            // 초록색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock || _tutorialManager.feverMode == true)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            if (_tutorialManager.banBlock != selectedBlockLists[2].type)
                            {
                                _tutorialSoundManager.PlayTouch();
                            }
                            else
                            {
                                _tutorialSoundManager.PlayBanTouch();
                            }

                            selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    // 이전색과 같은 색일 경우
                    else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
                    {
                        // A yellow or red third pick after an item is a mistake and restarts from
                        // the touched block, which a yellow then completes alone.
                        InCorrect(15);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // 연결고리가 아닌 색이라면 무조건 앞의 색으로 통일
                        // If it is a color that is not a linkage, it always unifies with the color in front
                        selectedBlockLists[2].blockCollider.enabled = true;
                        // Any other third pick is taken back out, leaving the first two picks
                        // selected.
                        selectedBlockLists[2].selected = false;
                        selectedBlockLists.RemoveAt(2);
                    }
                }
            }
            else if (selectedBlocks == 4)
            {
                // 아이템이 설정되어있지 않는 경우
                // When the item is not set
                if (!clickItem)
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[3].type.Equals(linkBlock))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        // A fourth blue matching the link completes the blue chain; four is the
                        // longest chain this method handles.
                        if (linkBlock == Block.B)
                        {
                            // 파란색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock || _tutorialManager.feverMode == true)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                    }
                    // 선택한 블록이 아이템 블록일시
                    // If the selected block is an item block
                    else if (selectedBlockLists[3].type.ToString().Contains("ITEM"))
                    {
                        // 아이템에 연결된 블록일 경우
                        // If the block is connected to an item
                        clickItem = true;

                        // 파란색이 수정색이 아닐때
                        if (linkBlock == Block.B)
                        {
                            // 파란색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock)
                            {
                                // An item as fourth pick completes a blue chain and is scored as
                                // blue.
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
                                ClearPick();
                            }
                        }
                        else
                        {
                            // With any other link, an item as fourth pick is a mistake; CancelPick
                            // clears clickItem, so the restarted InBlock accepts the item as a new
                            // first pick.
                            InCorrect();
                            CancelPick();
                            InBlock(sBlock);
                        }

                        return;
                    }
                    // 다른 블록일 경우
                    else
                    {
                        // Any other fourth pick with no item in the chain is a mistake and
                        // restarts from the touched block.
                        InCorrect();
                        CancelPick();
                        InBlock(sBlock);
                    }
                }
                else
                {
                    // 선택한 블록이 연결된 함수라면
                    // If the selected block is a linked function
                    if (selectedBlockLists[3].type.Equals(Block.B))
                    {
                        // With an item in the chain, a blue fourth pick sets the link and
                        // completes the chain.
                        Block block = selectedBlockLists[3].type;
                        linkBlock = block;
                        FloorChange(block);
                        _tutorialManager.ChangeMovingNoteColor(linkBlock);

                        if (linkBlock == Block.B)
                        {
                            // 파란색이 수정색이 아닐때
                            if (_tutorialManager.banBlock != linkBlock || _tutorialManager.feverMode == true)
                            {
                                _tutorialSoundManager.PlayTouch();

                                // 블록 파티클 생성
                                BlockEffect();

                                // 정확한 터치시 사운드 이펙트 출력
                                Correct(linkBlock);
                                ClearPick();
                            }
                            else
                            {
                                BlockEffect();
                                InCorrect(15);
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
                    // 이전색과 같은 색일 경우
                    else if (selectedBlockLists[3].type.Equals(Block.Y) || selectedBlockLists[3].type.Equals(Block.R) || selectedBlockLists[3].type.Equals(Block.G))
                    {
                        // A yellow, red or green fourth pick after an item is a mistake and
                        // restarts from the touched block.
                        InCorrect(15);
                        CancelPick();
                        InBlock(sBlock);
                    }
                    else
                    {
                        // 연결고리가 아닌 색이라면 무조건 앞의 색으로 통일
                        // If it is a color that is not a linkage, it always unifies with the color in front
                        selectedBlockLists[3].blockCollider.enabled = true;
                        // Any other fourth pick is taken back out, leaving the three earlier picks
                        // selected.
                        selectedBlockLists[3].selected = false;
                        selectedBlockLists.RemoveAt(3);
                    }
                }
            }
        }
    }

    // 바닥 파티클 변경 함수
    // Floor particle change function
    private void FloorChange(Block block)
    {
        // Plays one of the five floor particle systems and stops the rest: index 0 for NONE and
        // any value not listed, 1 for yellow, 2 for red, 3 for green, 4 for blue; floorParicle
        // needs at least five entries.
        switch (block)
        {
            case Block.Y:
                _tutorialManager.floorParicle[0].Stop();
                _tutorialManager.floorParicle[1].Play();
                _tutorialManager.floorParicle[2].Stop();
                _tutorialManager.floorParicle[3].Stop();
                _tutorialManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _tutorialManager.floorParicle[0].Stop();
                _tutorialManager.floorParicle[1].Stop();
                _tutorialManager.floorParicle[2].Play();
                _tutorialManager.floorParicle[3].Stop();
                _tutorialManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _tutorialManager.floorParicle[0].Stop();
                _tutorialManager.floorParicle[1].Stop();
                _tutorialManager.floorParicle[2].Stop();
                _tutorialManager.floorParicle[3].Play();
                _tutorialManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _tutorialManager.floorParicle[0].Stop();
                _tutorialManager.floorParicle[1].Stop();
                _tutorialManager.floorParicle[2].Stop();
                _tutorialManager.floorParicle[3].Stop();
                _tutorialManager.floorParicle[4].Play();
                break;
            default:
                _tutorialManager.floorParicle[0].Play();
                _tutorialManager.floorParicle[1].Stop();
                _tutorialManager.floorParicle[2].Stop();
                _tutorialManager.floorParicle[3].Stop();
                _tutorialManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Bursts a pooled explosion at a world position. Each color cycles through its pool: Stop
    /// restarts a system that may still be playing, it is moved and played, and the index wraps, so
    /// with five per color the sixth yellow burst reuses the first. NONE and every other type use
    /// the item pool.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        // 큐브 이펙트 터트림
        // Cube effect bursts
        switch (block)
        {
            case Block.Y:
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
                yParticleIndex++;

                if(yParticleIndex >= yParticleLists.Count)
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

    private void BlockEffect()
    {
        // One burst per picked block at its current world position, chosen by that block's own
        // type, so an item in a red chain shows the item effect. It must run before ClearPick
        // moves the blocks to _basePos.
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            // 큐브 이펙트 터트림
            // Cube effect bursts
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
                default:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position, Block.NONE);
                    break;
            }
        }
    }

    // 정확한 터치시 발동하는 동작
    // Action that triggers on accurate touch
    private void Correct(Block block)
    {
        // 정확한 터치시 사운드 이펙트 출력
        // Sound effect output on accurate touch
        _tutorialSoundManager.PlayCorrect();

        // 블록별 점수
        // Score by block
        int score;
        int coin;

        // A one-letter type name reads both tables at (int)block - 1, so a type with value 2 reads
        // index 1: 20 points and 3 coins. Any longer name falls back to index 0.
        if (block.ToString().Length == 1)
        {
            int num = ((int)block) - 1;
            score = blockScore[num];
            coin = blockCoin[num];
        }
        else
        {
            // 아이템 보색일 경우
            // For item complementary colors
            score = blockScore[0];
            coin = blockCoin[0];
        }

        // 피버모드 미발동시 콤보 유지
        // Maintaining combos when fever mode is not activated
        if (_tutorialManager.feverMode == false)
        {
            // Outside fever mode the combo list grows by one per completed chain and multiplies
            // the base score: with a base of 10, three chains in a row add 10, 20 and 30. The
            // score text is rebuilt from the localized Score label for the current country index.
            combo.Add(block);
            _tutorialManager.score += Mathf.RoundToInt(score * combo.Count);
            _tutorialManager.scoreText.text = string.Format("{0}:{1}", StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex], _tutorialManager.score);
            _tutorialManager.rewardCoin += coin;

            // 피버게이지 증가
            // Fever gauge increase
            _tutorialManager.FeverAdd(block, 1);

            // 콤보 효과 표출
            // Combo effect
            _tutorialManager.ComboEffect();
        }
        // 피버모드 발동시 콤보 유지하지 않음
        // Combo is not maintained when fever mode is activated
        else
        {
            // In fever mode the base score is multiplied by a flat 3, the combo list is left alone
            // and the fever combo counter rises instead.
            _tutorialManager.score += Mathf.RoundToInt(score * 3);
            _tutorialManager.scoreText.text = string.Format("{0}:{1}", StringManager.Instance.stringList["Score"][(int)AppInfomation.Instance.countryIndex], _tutorialManager.score);
            _tutorialManager.rewardCoin += coin;
            _tutorialManager.feverCombo++;

            // 큰 콤보 효과 표출
            // Large combo effect
            _tutorialManager.FeverEffect();
        }
    }

    // 부정확한 터치시 발동하는 동작
    // Action that triggers on inaccurate touch
    private void InCorrect(int value = 15)
    {
        // 부정확한 터치시 사운드 이펙트 출력
        // Sound effect output on inaccurate touch
        _tutorialSoundManager.PlayIncorrect();

        // 부정확한 터치시 콤보 리셋
        // Reset combo upon inaccurate touch
        combo.Clear();

        // 오답 연출
        // Wrong answer production
        _tutorialManager.IncorrectEffect();
    }

    private void ClearPick()
    {
        // Returns every picked block to the spawn pool: out of its category list, type reset to
        // NONE, tag "ready", moved to _basePos, collider off, back into restBlockLists and out of
        // workBlockLists, renderers off. Only yellow, red and ITEM_ARIES have category lists.
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            // 카테고리 클리어 후 좌표 원복
            // Restore coordinates after clearing the category
            switch (selectedBlockLists[i].type)
            {
                case Block.Y:
                    yBlockLists.Remove(selectedBlockLists[i]);
                    break;
                case Block.R:
                    rBlockLists.Remove(selectedBlockLists[i]);
                    break;
                case Block.ITEM_ARIES:
                    itemBlockLists.Remove(selectedBlockLists[i]);
                    break;
            }

            // The category removal above uses the block's type, so it must happen before the type
            // is reset to NONE; the other way round would leave stale entries that block Update's
            // step 3 check.
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            selectedBlockLists[i].blockTransform.position = _basePos;
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;

            // 리스폰 대기 리스트에 삽입
            // Insert into respawn wait list
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);

            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }

        // Emptying the selection and resetting clickItem and linkBlock lets the next touch start a
        // new chain; FeverCheck then runs with the chain already removed.
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;

        _tutorialManager.FeverCheck();
    }

    private void CancelPick()
    {
        // Undoes a chain without removing any block: each inner material goes back to the normal
        // or banned variant of its type, or itemMaterialIn for an item, and collider and flag are
        // restored, so the blocks stay in workBlockLists and can be picked again. The floor effect
        // returns to neutral.
        for (int i = 0; i < selectedBlockLists.Count; i++)
        {
            // 큐브 색상 변경
            // Change cube color
            switch (selectedBlockLists[i].type)
            {
                case Block.Y:
                    if (_tutorialManager.banBlock != Block.Y)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    }
                    break;
                case Block.R:
                    if (_tutorialManager.banBlock != Block.R)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_tutorialManager.banBlock != Block.G)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_tutorialManager.banBlock != Block.B)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                case Block.ITEM_ARIES:
                    selectedBlockLists[i].blockChildRenderer.material = itemMaterialIn;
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

    // 블록의 x값,y값,z값을 토대로 몇번째 블록인지 계산
    // Calculate the number of the block based on the x, y, and z values of the block
    private int GetBlockNumber(Vector3 pos)
    {
        // Inverse of the spawn loop's numbering for a local position centered on the grid: on a
        // size-5 grid local (0, 1, 0) gives (0 + 2) * 5 + (0 + 2) + 1 * 25 = 37. The int cast
        // truncates, so positions should sit on whole grid steps.
        return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + (pos.y * _layerBlockNum));
    }

    // 블록 이름을 생성할때 쓰는 함수
    // Function to use when creating block names
    private string GetBlockName(Vector3 pos)
    {
        // Builds the "x:y:z" name from a local position by adding back the floored center: on a
        // size-5 grid local (0, 1, 0) becomes "2:1:2", the name the spawn loop gives index 37.
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    public Block BlockAdd(Block A, Block B)
    {
        // Merges two block types by treating their member names as sets of letters; NONE acts as
        // the empty set, so the other argument comes back unchanged.
        if(A == Block.NONE)
        {
            return B;
        }
        else  if(B == Block.NONE)
        {
            return A;
        }

        Block returnBlock;
        string stringA = A.ToString();
        string stringB = B.ToString();

        List<Block> combination = new List<Block>();

        // Every single letter of each name must itself be the name of a Block member, or
        // Enum.Parse throws ArgumentException; letters that repeat are kept once.
        for(int i = 0; i < stringA.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringA.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        for (int i = 0; i < stringB.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringB.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        // Sorting uses the members' underlying values, so argument order does not change the
        // result, and a type merged with itself comes back unchanged; the joined name must also
        // exist as a Block member or Enum.Parse throws.
        combination.Sort();
        StringBuilder combinationBuilder = new StringBuilder();

        for(int i = 0; i < combination.Count; i++)
        {
            combinationBuilder.Append(combination[i].ToString());
        }

        returnBlock = (Block)System.Enum.Parse(typeof(Block), combinationBuilder.ToString());
        return returnBlock;
    }

    public Block BlockAdd(Block A, Block B, Block C)
    {
        // Any NONE argument reduces the call to the two-argument form; if two arguments are NONE,
        // the nested call returns the remaining one.
        if (A == Block.NONE)
        {
            return BlockAdd(B, C);
        }
        else if(B == Block.NONE)
        {
            return BlockAdd(A, C);
        }
        else if(C == Block.NONE)
        {
            return BlockAdd(A, B);
        }

        Block returnBlock;

        string stringA = A.ToString();
        string stringB = B.ToString();
        string stringC = C.ToString();

        List<Block> combination = new List<Block>();

        // The letters of all three names are collected as one set under the same rules as the
        // two-argument form, before the same sort and parse.
        for (int i = 0; i < stringA.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringA.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        for (int i = 0; i < stringB.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringB.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        for (int i = 0; i < stringC.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringC.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        combination.Sort();
        StringBuilder combinationBuilder = new StringBuilder();

        for (int i = 0; i < combination.Count; i++)
        {
            combinationBuilder.Append(combination[i].ToString());
        }

        returnBlock = (Block)System.Enum.Parse(typeof(Block), combinationBuilder.ToString());
        return returnBlock;
    }
    public Block BlockRemove(Block A, Block B)
    {
        // Set difference of letters: letters of B that A lacks are ignored, and NONE for A returns
        // NONE without parsing anything.
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block returnBlock;
        string stringA = A.ToString();
        string stringB = B.ToString();

        List<Block> combination = new List<Block>();

        for (int i = 0; i < stringA.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringA.Substring(i, 1));

            if (combination.Contains(tempColor) == false)
            {
                combination.Add(tempColor);
            }
        }

        for (int i = 0; i < stringB.Length; i++)
        {
            Block tempColor = (Block)System.Enum.Parse(typeof(Block), stringB.Substring(i, 1));

            if (combination.Contains(tempColor) == true)
            {
                combination.Remove(tempColor);
            }
        }

        // The remaining letters are sorted by value and joined; the joined name must be a Block
        // member for the parse to succeed.
        combination.Sort();
        StringBuilder combinationBuilder = new StringBuilder();

        for (int i = 0; i < combination.Count; i++)
        {
            combinationBuilder.Append(combination[i].ToString());
        }

        // Removing every letter leaves an empty name, which is returned as NONE because Enum.Parse
        // would throw on an empty string.
        if (combinationBuilder.Length == 0) return Block.NONE;
        returnBlock = (Block)System.Enum.Parse(typeof(Block), combinationBuilder.ToString());
        return returnBlock;
    }
}
