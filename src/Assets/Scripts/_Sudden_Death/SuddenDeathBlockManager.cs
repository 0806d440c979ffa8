/*
 * Runs the block board for a timed mode. Awake builds a 3D grid of obstacle entries and a pool of
 * hidden block objects, and after a start delay a coroutine drops one random pooled block every
 * half beat (every 0.1 s in fever) as a colour or a selected item. Clicks enter through InBlock,
 * which feeds BlockInsert; that method grows a chain in selectedBlockLists and, when the chain
 * completes or breaks, calls BlockEffect for particles and item powers, Correct or InCorrect for
 * HP, score and fever, and then ClearPick or CancelPick. A block moves from restBlockLists when it
 * spawns, into workBlockLists when it lands, and back to restBlockLists when a cleared chain
 * removes it. The game ends once the pool is empty and every non-obstacle cell holds a landed
 * block outside fever.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;
using System.Text;

/// <summary>
/// Inherits the same Singleton&lt;T&gt; base whose Instance property Start uses to reach the other
/// managers.
/// </summary>
public class SuddenDeathBlockManager : Singleton<SuddenDeathBlockManager>
{
    /// <summary>
    /// Set in Start, so they are still null during Awake; most methods below depend on them.
    /// </summary>
    private Manager _manager;
    private ItemManager _itemManager;
    private SuddenDeathManager _suddenDeathManager;
    private SuddenDeathSoundManager _suddenDeathSoundManager;
    
    #region Blocks
    /// <summary>
    /// Parent of every pooled block. Awake moves it to (center, 0, center), so a block placed at
    /// local x = index - center sits at world x = index under an unrotated, unscaled parent.
    /// </summary>
    public Transform blockSet;
    /// <summary>
    /// Read only in Awake and in GetBlockNumber, which Awake alone calls; changing it afterwards
    /// neither resizes blocks nor updates the counts.
    /// </summary>
    public ObscuredInt _gridSize = 5;  //3x3,4x4,5x5
    /// <summary>
    /// Number of vertical layers; the second dimension of blocks and the multiplier in
    /// _totalBlockNum.
    /// </summary>
    public ObscuredInt _gridLayerSize = 5;
    /// <summary>
    /// Offset that centres indexes on blockSet, (gridSize - 1) / 2: 2 for a 5-wide grid, 1.5 for a
    /// 4-wide one.
    /// </summary>
    private ObscuredFloat _gridCenter;
    /// <summary>
    /// Parking spot 30 units below the board where pooled blocks are created and where ClearPick
    /// returns them; BlockDefine also starts every fall from y = -30.
    /// </summary>
    private readonly Vector3 _basePos = new Vector3(0, -30, 0);
    /// <summary>
    /// Cells per layer (gridSize squared) and cells in the whole grid. They split a flat index into
    /// row, layer and column and set the size of a full board.
    /// </summary>
    private ObscuredInt _layerBlockNum;
    private ObscuredInt _totalBlockNum;
    /// <summary>
    /// Camera placements chosen in Awake: index 0 for a 3-wide grid, index 1 for 4, and index 2 for
    /// any other width.
    /// </summary>
    private Vector3[] cameraPosition = { new Vector3(-6, 13, -6), new Vector3(-6, 14, -6), new Vector3(-6, 15, -6) };
    /// <summary>
    /// Orthographic sizes, paired with cameraPosition by the same index.
    /// </summary>
    private ObscuredFloat[] cameraSize = { 5.6f, 6.8f, 8f };
    
    /// <summary>
    /// Every cell of the grid, indexed [row, layer, column]. Row and column run 0..gridSize-1 and
    /// layer runs 0..gridLayerSize-1; obstacles and pooled blocks share the array.
    /// </summary>
    [NonSerialized]
    public BlockComponents[,,] blocks;
    #endregion
    
    #region Colors
    /// <summary>
    /// Prefabs for the pooled explosion particles. Awake clones five of each, and ParticleEffect
    /// reuses the clones.
    /// </summary>
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;
    #endregion

    #region Blocks
    /// <summary>
    /// Cloned once per non-obstacle cell. It needs a BoxCollider, a MeshRenderer and a first child
    /// with a MeshRenderer, because Awake fetches all three.
    /// </summary>
    public GameObject rawBlock;
    /// <summary>
    /// Inner material put on a block's child renderer while the block is part of the current chain;
    /// CancelPick restores the colour or item material.
    /// </summary>
    public Material materialSelect;
    /// <summary>
    /// Indexed 0..3 for Y, R, G, B in BlockDefine and CancelPick. The Ban arrays use the same order
    /// and replace the normal ones for whichever colour SuddenDeathManager.banBlock names.
    /// </summary>
    public Material[] blockMaterial;
    public Material[] blockMaterialIn;
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    public Material itemMaterial;
    /// <summary>
    /// BlockDefine picks from this by ItemInfo.itemIndex, while CancelPick uses a fixed zodiac
    /// order from Aries at 0 to Pisces at 11. A restored item only looks as it did at spawn when
    /// those two indexes agree.
    /// </summary>
    public Material[] itemMaterialIn;
    /// <summary>
    /// Per-colour HP gain, score and coin. Correct reads entry (enum value - 1) for single-letter
    /// colours and entry 0 for any longer name.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockHp = { 3, 8, 13, 18 };
    [NonSerialized]
    public readonly ObscuredInt[] blockScore = { 10, 20, 30, 40 };
    [NonSerialized]
    public readonly ObscuredInt[] blockCoin = { 3, 4, 5, 6 };
    #endregion
    
    /// <summary>
    /// Colours of the chains completed since the last miss. Correct multiplies the base score by
    /// its count, and InCorrect clears it.
    /// </summary>
    [NonSerialized]
    public List<Block> combo = new List<Block>();
    /// <summary>
    /// InCorrect spends a fever shield only while this list is not empty.
    /// </summary>
    [NonSerialized]
    public List<Block> feverCombo = new List<Block>();
    /// <summary>
    /// Scene objects tagged OBSTACLE. Their cells hold fixed blocks that are never pooled, spawned
    /// or cleared.
    /// </summary>
    private GameObject[] obstacleBlocks;
    public Transform particles;
    /// <summary>
    /// Each colour, plus items, has a five-slot ring of particle systems with matching transforms;
    /// the index beside each ring names the slot ParticleEffect will reuse next.
    /// </summary>
    private List<ParticleSystem> yParticleLists = new List<ParticleSystem>();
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
    /// Hidden, unused blocks parked at _basePos. BlockDefine takes from this list and ClearPick
    /// returns blocks to it.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> restBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Landed, clickable blocks. A block joins only when its fall finishes and leaves in ClearPick,
    /// and InBlock searches only this list.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> workBlockLists = new List<BlockComponents>();
    /// <summary>
    /// The chain being built, in click order; BlockInsert judges the newest entry at index Count -
    /// 1.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();
    /// <summary>
    /// Blocks of each colour from the moment they spawn until ClearPick; item blocks never enter
    /// these lists.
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
    /// Colour the current chain must continue. It is NONE between chains and while an item opens
    /// the chain.
    /// </summary>
    private Block linkBlock;
    /// <summary>
    /// Flat indexes of obstacle cells. The pool loop skips them, and the game-over test subtracts
    /// their count.
    /// </summary>
    private List<int> obstacleBlockIndexList = new List<int>();
    /// <summary>
    /// True once the chain contains an item. InBlock then ignores further item clicks, and
    /// BlockInsert takes its item branches.
    /// </summary>
    private ObscuredBool clickItem = false;

    /// <summary>
    /// Builds the grid array, camera framing, obstacle entries, block pool and particle pools. The
    /// size fields must hold their final values by this point, because the array and counts are
    /// fixed here.
    /// </summary>
    private void Awake()
    {
        blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
        // For a 5-wide, 5-high grid: center 2, 25 cells per layer, 125 cells in total.
        _gridCenter = (_gridSize - 1) / 2f;
        _layerBlockNum = _gridSize * _gridSize;
        _totalBlockNum = _layerBlockNum * _gridLayerSize;
        blockSet.position = new Vector3(_gridCenter, 0, _gridCenter);

        // Only widths 3 and 4 get their own framing; every other width, including 5, uses the last
        // entry.
        if (_gridSize == 3)
        {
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

        // Obstacles keep their own scene objects. Each gets a BlockComponents of type OBSTACLE at
        // its rounded grid cell, and its flat index is recorded so the pool loop below leaves that
        // cell alone.
        obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");
        if (obstacleBlocks.Length > 0)
        {
            for (int i = 0; i < obstacleBlocks.Length; ++i)
            {
                // Read in the same centred frame the pool uses: x and z carry the -center offset
                // and y is the layer, so adding center back gives the array indexes.
                Vector3 localPos = obstacleBlocks[i].transform.localPosition;
                BlockComponents temp = new BlockComponents();
                temp.name = GetBlockName(localPos);
                temp.type = Block.OBSTACLE;
                temp.blockIndex = GetBlockNumber(localPos);
                temp.blockTransform = obstacleBlocks[i].transform;
                temp.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
                temp.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
                temp.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();
                temp.selected = false;
                temp.blockTransform.name = temp.name;
                obstacleBlockIndexList.Add(temp.blockIndex);
                // For a 5-wide grid, an obstacle at local (-2, 0, 1) goes into blocks[0, 0, 3].
                blocks[Mathf.RoundToInt(localPos.x + _gridCenter), Mathf.RoundToInt(localPos.y), Mathf.RoundToInt(localPos.z + _gridCenter)] = temp;
            }
        }

        // Creates one pooled block per non-obstacle cell. Within a layer the flat index i orders
        // cells by row, then column, and layers follow one another.
        for (int i = 0; i < _totalBlockNum; ++i)
        {
            if (obstacleBlockIndexList.Contains(i))
                continue;

            // The name is row:layer:column. For a 5-wide grid, i = 37 gives 37 % 25 = 12, so row
            // 12 / 5 = 2, layer 37 / 25 = 1 and column 12 % 5 = 2, giving "2:1:2". BlockDefine
            // parses this name back into the drop target, and InBlock looks blocks up by it.
            string name = ((i % _layerBlockNum) / _gridSize) + ":" + (i / _layerBlockNum) + ":" + ((i % _layerBlockNum) % _gridSize);
            // Created at the parking spot. BlockDefine enables the renderers explicitly when it
            // uses the block, and the collider only on landing.
            GameObject baseBlock = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
            BlockComponents temp = new BlockComponents();
            temp.name = name;
            temp.type = Block.NONE;
            temp.blockIndex = i;
            temp.blockTransform = baseBlock.transform;
            temp.blockCollider = baseBlock.GetComponent<BoxCollider>();
            temp.blockRenderer = baseBlock.GetComponent<MeshRenderer>();
            temp.blockChildRenderer = baseBlock.transform.GetChild(0).GetComponent<MeshRenderer>();
            temp.selected = false;
            restBlockLists.Add(temp);
            temp.blockTransform.SetParent(blockSet);
            temp.blockTransform.name = temp.name;
            // "ready" marks a pooled block with no colour; BlockDefine replaces it with a colour
            // or item tag.
            temp.blockTransform.tag = "ready";
            // Uses the same index split as the name, so blocks[2, 1, 2] holds the block named
            // "2:1:2".
            blocks[(i % _layerBlockNum) / _gridSize, i / _layerBlockNum, (i % _layerBlockNum) % _gridSize] = temp;
        }

        // Five clones per explosion type form a ring that ParticleEffect cycles, so up to five
        // bursts of one kind can play at once.
        for (int i = 0; i < 5; ++i)
        {
            GameObject particle = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            particle.transform.SetParent(particles);
            yParticleLists.Add(particle.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(particle.transform);

            particle = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            particle.transform.SetParent(particles);
            rParticleLists.Add(particle.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(particle.transform);

            particle = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            particle.transform.SetParent(particles);
            gParticleLists.Add(particle.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(particle.transform);

            particle = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            particle.transform.SetParent(particles);
            bParticleLists.Add(particle.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(particle.transform);

            particle = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            particle.transform.SetParent(particles);
            iParticleLists.Add(particle.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(particle.transform);
        }
    }

    // Use this for initialization
    private void Start()
    {
        // Fetched here rather than in Awake; from this point on the coroutines and click handlers
        // can use them.
        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;

        _suddenDeathManager = Singleton<SuddenDeathManager>.Instance;
        _suddenDeathSoundManager = Singleton<SuddenDeathSoundManager>.Instance;
        // Started by name, so StopCoroutine with the same string can halt it.
        StartCoroutine("Starter");
    }

    /// <summary>
    /// Waits the start delay, plus half a beat when selectedBGM is 8. It then starts the music,
    /// block spawning and the ban rotation in the same frame.
    /// </summary>
    IEnumerator Starter()
    {
        yield return new WaitForSeconds(_suddenDeathManager.startDelay);
        if (Singleton<SoundManager>.Instance.selectedBGM == 8)
            yield return new WaitForSeconds(_suddenDeathManager.beat * 0.5f);

        _suddenDeathSoundManager.PlayBGM();
        StartCoroutine("BlockSpawn");
        // Runs on SuddenDeathManager, so the coroutine belongs to that object rather than this
        // one.
        _suddenDeathManager.StartCoroutine("RandomBan");
    }

    /// <summary>
    /// Spawns at most one block per half beat outside fever. With a 0.5 s beat that is one block
    /// every 0.25 s, so 122 free cells would fill in about 30.5 s if nothing were cleared.
    /// </summary>
    IEnumerator BlockSpawn()
    {
        // Skips the spawn while the pool is empty or fever is on, but keeps rescheduling itself,
        // so spawning resumes once blocks are freed or fever ends.
        if (restBlockLists.Count > 0 && _suddenDeathManager.feverMode == false)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(_suddenDeathManager.beat * 0.5f);

        // Each pass starts a fresh coroutine by name instead of looping; the chain of passes ends
        // only when musicEnd is true at the end of a pass.
        if (_suddenDeathManager.musicEnd == false)
            StartCoroutine("BlockSpawn");
    }

    /// <summary>
    /// Fever counterpart of BlockSpawn: one block every 0.1 s while feverMode is true. Outside
    /// fever it idles and keeps rescheduling itself until musicEnd.
    /// </summary>
    IEnumerator FeverBlockSpawn()
    {
        if (restBlockLists.Count > 0 && _suddenDeathManager.feverMode == true)
        {
            BlockDefine();
        }

        yield return new WaitForSeconds(0.1f);

        if (_suddenDeathManager.musicEnd == false)
            StartCoroutine("FeverBlockSpawn");
    }

    /// <summary>
    /// Takes a random pooled block and decides whether it becomes one of up to three selected items
    /// or a random allowed colour. It applies ban materials, then drops the block from y = -30 to
    /// its layer over a beat; the block becomes clickable only on landing.
    /// </summary>
    private void BlockDefine()
    {
        float time = Time.time;
        // Both spawn coroutines check restBlockLists.Count > 0 first, and the int overload of
        // Random.Range excludes its upper bound, so idx is always a valid index.
        int idx = UnityEngine.Random.Range(0, restBlockLists.Count);
        BlockComponents tempBlock = restBlockLists[idx];
        restBlockLists.Remove(tempBlock);
        // Splits "row:layer:column" into three strings that later become the drop target.
        ObscuredString[] posIndex = _manager.StringParser(tempBlock.name, ':');
        // One roll in [0, 100] is compared against cumulative spawn rates, so the rates act as
        // percentages on one scale. With rates 10, 5 and 0, a roll of 7 gives item 0, 12 gives
        // item 1, and 20 gives a colour.
        float _itemRandom = UnityEngine.Random.Range(0, 100f);
        bool itemDefined = false;
        
        // The Block member comes from "ITEM_" plus the zodiac name, so each selectable item needs
        // an enum member and a Unity tag with exactly that name.
        if (_itemManager.selectedItems.Count > 0)
        {
            if (_itemManager.selectedItems[0].spawnRate > 0)
            {
                if (_itemRandom <= _itemManager.selectedItems[0].spawnRate)
                {
                    ItemInfo item = _itemManager.selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemDefined = true;
                }
            }
        }
        // Reached only if item 0 was not chosen. Its threshold includes item 0's rate, so the
        // second item owns the band just above the first.
        if (!itemDefined && _itemManager.selectedItems.Count > 1)
        {
            if (_itemManager.selectedItems[1].spawnRate > 0)
            {
                if (_itemRandom <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
                {
                    ItemInfo item = _itemManager.selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemDefined = true;
                }
            }
        }
        // The third item's band sits above the first two; an item whose own rate is 0 is skipped
        // outright.
        if (!itemDefined && _itemManager.selectedItems.Count > 2)
        {
            if (_itemManager.selectedItems[2].spawnRate > 0)
            {
                if (_itemRandom <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
                {
                    ItemInfo item = _itemManager.selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemDefined = true;
                }
            }
        }

        // The colour is drawn uniformly from appearBlock, so a colour listed twice there is twice
        // as likely. An entry other than Y, R, G or B leaves the block with type NONE and its
        // previous materials.
        if (!itemDefined)
        {
            int colorIndex = 0;
            colorIndex = UnityEngine.Random.Range(0, _suddenDeathManager.appearBlock.Length);

            switch (_suddenDeathManager.appearBlock[colorIndex])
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

        // Only plain colours are tracked per colour. A colour banned at spawn time gets its Ban
        // materials now; CancelPick re-reads banBlock when it restores materials later.
        if (tempBlock.type.Equals(Block.Y))
        {
            yBlockLists.Add(tempBlock);
            if (_suddenDeathManager.banBlock == Block.Y)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }
        }
        else if (tempBlock.type.Equals(Block.R))
        {
            rBlockLists.Add(tempBlock);
            if (_suddenDeathManager.banBlock == Block.R)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }
        }
        else if (tempBlock.type.Equals(Block.G))
        {
            gBlockLists.Add(tempBlock);
            if (_suddenDeathManager.banBlock == Block.G)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }
        }
        else if (tempBlock.type.Equals(Block.B))
        {
            bBlockLists.Add(tempBlock);
            if (_suddenDeathManager.banBlock == Block.B)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }
        }

        // ClearPick turns the renderers off, so every reuse of a block must turn them back on.
        tempBlock.blockRenderer.enabled = true;
        tempBlock.blockChildRenderer.enabled = true;
        // Drop target in grid indexes: x = row, y = layer, z = column.
        Vector3 targetPos = new Vector3(int.Parse(posIndex[0]), int.Parse(posIndex[1]), int.Parse(posIndex[2]));
        // The fall starts 30 units below, directly under the target cell, centred by subtracting
        // center from x and z.
        tempBlock.blockTransform.localPosition = new Vector3(targetPos.x - _gridCenter, -30, targetPos.z - _gridCenter);
        // The block starts at half size and grows to full size after landing.
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

        // The fall lasts one beat minus the time already spent in this method.
        float remainTime = _suddenDeathManager.beat - (Time.time - time);
        // A linear fall on local Y only. Until it finishes the block is in no list but its colour
        // list, so InBlock cannot find it.
        tempBlock.blockTransform.DOLocalMoveY(targetPos.y, remainTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            // Joining workBlockLists and enabling the collider is what makes the block clickable,
            // and it counts the block toward a full board.
            workBlockLists.Add(tempBlock);
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;
            // Elastic grow to full size over one more beat. The game-over check runs only after
            // this, so a full board is declared a beat after the last block lands.
            tempBlock.blockTransform.DOScale(1f, _suddenDeathManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
            {
                // A Scorpius item fires its power as soon as it has grown in, without being
                // clicked.
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                {
                    _itemManager.Scorpius(tempBlock.name, 0);
                }
                // A full board means no pooled block is left and every non-obstacle cell has a
                // landed block, e.g. 125 - 3 = 122 for a 5×5×5 grid with three obstacles. Fever
                // mode suppresses game over.
                if (restBlockLists.Count == 0 && workBlockLists.Count == _totalBlockNum - obstacleBlockIndexList.Count && _suddenDeathManager.feverMode == false)
                {
                    _suddenDeathManager.GameOver();
                }
            });
        });
    }

    /// <summary>
    /// Handles a click on a block GameObject by matching its name against landed blocks only, so
    /// falling, pooled and obstacle blocks are ignored.
    /// </summary>
    public void InBlock(GameObject sBlock)
    {
        BlockComponents temp = workBlockLists.Find(x => x.name == sBlock.name);
        if (temp != null)
        {
            // While an item is in the chain, a click on another item is ignored; colour blocks,
            // and the first item, always pass.
            if (clickItem == false || (clickItem == true && !temp.type.ToString().Contains("ITEM")))
            {
                // Disabling the collider keeps the same block from being clicked twice into one
                // chain.
                temp.blockCollider.enabled = false;
                temp.selected = true;
                selectedBlockLists.Add(temp);
                BlockInsert(sBlock);
            }
        }
    }

    /// <summary>
    /// Judges the newest selection. A chain of one colour completes at 1 block for Y, 2 for R, 3
    /// for G and 4 for B, and one item block may stand in for a member. A completed chain scores
    /// through Correct unless its colour is banned, in which case it costs HP through InCorrect. A
    /// wrong block breaks the chain, which then restarts from the clicked block.
    /// </summary>
    private void BlockInsert(GameObject sBlock)
    {
        // In fever, every click clears the clicked block at once and scores it as Y, whatever its
        // colour.
        if(_suddenDeathManager.feverMode == true)
        {
            _suddenDeathSoundManager.PlayTouch();
            BlockEffect(true);
            Correct(Block.Y);
            ClearPick();
            return;
        }

        // Called right after InBlock appended a block, so Count is at least 1.
        int selectCount = selectedBlockLists.Count;
        if(selectCount == 1)
        {
            // A lone Y is already a complete chain.
            if (selectedBlockLists[0].type.Equals(Block.Y))
            {
                linkBlock = Block.Y;
                FloorChange(linkBlock);
                if (_suddenDeathManager.banBlock != linkBlock)
                {
                    _suddenDeathSoundManager.PlayTouch();
                    BlockEffect(true);
                    Correct(linkBlock);
                    ClearPick();
                    return;
                }
                else
                {
                    // A banned Y is still removed by ClearPick, but the player loses HP instead of
                    // scoring.
                    BlockEffect(false);
                    InCorrect();
                    ClearPick();
                }
            }
            else
            {
                // A first pick of R, G or B sets the chain colour and waits. The ban sound only
                // warns; the penalty comes when the chain completes.
                if (!selectedBlockLists[0].type.ToString().Contains("ITEM"))
                {
                    if (_suddenDeathManager.banBlock != selectedBlockLists[0].type)
                    {
                        _suddenDeathSoundManager.PlayTouch();
                    }
                    else
                    {
                        _suddenDeathSoundManager.PlayBanTouch();
                    }
                    Block _tempBlock = selectedBlockLists[0].type;
                    linkBlock = _tempBlock;
                    FloorChange(linkBlock);
                    // The highlight marks the block as part of the chain until ClearPick hides it
                    // or CancelPick restores its look.
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                }
                else
                {
                    // An item as the first pick leaves the colour open (NONE) and turns the floor
                    // neutral; the next colour picked sets the chain colour.
                    clickItem = true;
                    _suddenDeathSoundManager.PlayTouch();
                    selectedBlockLists[0].blockChildRenderer.material = materialSelect;
                    linkBlock = Block.NONE;
                    FloorChange(linkBlock);
                }
            }
        }
        else if (selectCount == 2)
        {
            if (clickItem == false)
            {
                // Same colour: R completes here (R, R), while G and B chains just grow.
                if (selectedBlockLists[1].type.Equals(linkBlock))
                {
                    if (linkBlock == Block.R)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
                            Correct(linkBlock);
                            ClearPick();
                            return;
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[1].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                    }
                }
                else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))
                {
                    // Item as the second member: it completes R + item for an R chain, or stands
                    // in for a G or B chain that then waits for more.
                    clickItem = true;
                    if (linkBlock == Block.R)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[1].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                    }
                }
                else
                {
                    // Mismatch: the player loses 10 HP and the earlier picks are put back.
                    // CancelPick re-enables every collider, including the clicked block's, and the
                    // nested InBlock re-selects that block as the first pick of a new chain.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
            }
            else
            {
                // With an item first, the second pick fixes the colour: item + R completes, while
                // G or B wait for more.
                if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
                {
                    Block _tempBlock = selectedBlockLists[1].type;
                    linkBlock = _tempBlock;
                    FloorChange(linkBlock);
                    if (linkBlock == Block.R)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock || _suddenDeathManager.feverMode == true)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[1].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[1].blockChildRenderer.material = materialSelect;
                    }
                }
                else if (selectedBlockLists[1].type.Equals(Block.Y))
                {
                    // Y cannot follow an item, because a Y chain is only one block long, so this
                    // is a penalty and a restart.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
                else
                {
                    // Any other type is dropped from the selection and made clickable again,
                    // leaving the chain unchanged.
                    selectedBlockLists[1].blockCollider.enabled = true;
                    selectedBlockLists[1].selected = false;
                    selectedBlockLists.RemoveAt(1);
                }
            }
        }
        else if(selectCount == 3)
        {
            // Third pick; G chains complete at this length.
            if (clickItem == false)
            {
                // G, G, G completes here; B, B, B keeps waiting for a fourth.
                if (selectedBlockLists[2].type.Equals(linkBlock))
                {
                    if (linkBlock == Block.G)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
                            Correct(linkBlock);
                            ClearPick();
                            return;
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[2].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                    }
                }
                else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
                {
                    // An item in third place completes G + item (e.g. G, G, item) or stands in for
                    // a member of a B chain.
                    clickItem = true;
                    if (linkBlock == Block.G)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[2].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                    }
                }
                else
                {
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
            }
            else
            {
                // With an item already in the chain, the third pick must be G or B and becomes the
                // chain colour. Item, G, G and G, item, G both complete here, while B makes the
                // chain wait for a fourth block.
                if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
                {
                    Block _tempBlock = selectedBlockLists[2].type;
                    linkBlock = _tempBlock;
                    FloorChange(linkBlock);
                    if (linkBlock == Block.G)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock || _suddenDeathManager.feverMode == true)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                        if (_suddenDeathManager.banBlock != selectedBlockLists[2].type)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                        }
                        else
                        {
                            _suddenDeathSoundManager.PlayBanTouch();
                        }
                        selectedBlockLists[2].blockChildRenderer.material = materialSelect;
                    }
                }
                else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
                {
                    // Y or R cannot reach three members, so the chain breaks.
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
        }
        else if(selectCount == 4)
        {
            // Fourth pick; only B chains reach this length.
            if (clickItem == false)
            {
                // B, B, B, B completes here.
                if (selectedBlockLists[3].type.Equals(linkBlock))
                {
                    if (linkBlock == Block.B)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock || _suddenDeathManager.feverMode == true)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                    // B, B, B, item completes; an item in fourth place on any other chain counts
                    // as a mismatch.
                    clickItem = true;
                    if (linkBlock == Block.B)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                else
                {
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
            }
            else
            {
                // With an item earlier in the chain, only a B completes here, e.g. item, B, B, B
                // or B, item, B, B.
                if (selectedBlockLists[3].type.Equals(Block.B))
                {
                    Block _tempBlock = selectedBlockLists[3].type;
                    linkBlock = _tempBlock;
                    FloorChange(linkBlock);

                    if (linkBlock == Block.B)
                    {
                        if (_suddenDeathManager.banBlock != linkBlock || _suddenDeathManager.feverMode == true)
                        {
                            _suddenDeathSoundManager.PlayTouch();
                            BlockEffect(true);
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
                    // Y, R or G in fourth place breaks the chain.
                    InCorrect();
                    CancelPick();
                    InBlock(sBlock);
                }
                else
                {
                    // Any other type is dropped and made clickable again.
                    selectedBlockLists[3].blockCollider.enabled = true;
                    selectedBlockLists[3].selected = false;
                    selectedBlockLists.RemoveAt(3);
                }
            }
        }
    }

    /// <summary>
    /// Exactly one of the five floor particle systems plays: index 1 to 4 for Y, R, G, B, and index
    /// 0 for NONE or any other value.
    /// </summary>
    public void FloorChange(Block block)
    {
        switch (block)
        {
            case Block.Y:
                _suddenDeathManager.floorParicle[0].Stop();
                _suddenDeathManager.floorParicle[1].Play();
                _suddenDeathManager.floorParicle[2].Stop();
                _suddenDeathManager.floorParicle[3].Stop();
                _suddenDeathManager.floorParicle[4].Stop();
                break;
            case Block.R:
                _suddenDeathManager.floorParicle[0].Stop();
                _suddenDeathManager.floorParicle[1].Stop();
                _suddenDeathManager.floorParicle[2].Play();
                _suddenDeathManager.floorParicle[3].Stop();
                _suddenDeathManager.floorParicle[4].Stop();
                break;
            case Block.G:
                _suddenDeathManager.floorParicle[0].Stop();
                _suddenDeathManager.floorParicle[1].Stop();
                _suddenDeathManager.floorParicle[2].Stop();
                _suddenDeathManager.floorParicle[3].Play();
                _suddenDeathManager.floorParicle[4].Stop();
                break;
            case Block.B:
                _suddenDeathManager.floorParicle[0].Stop();
                _suddenDeathManager.floorParicle[1].Stop();
                _suddenDeathManager.floorParicle[2].Stop();
                _suddenDeathManager.floorParicle[3].Stop();
                _suddenDeathManager.floorParicle[4].Play();
                break;
            default:
                _suddenDeathManager.floorParicle[0].Play();
                _suddenDeathManager.floorParicle[1].Stop();
                _suddenDeathManager.floorParicle[2].Stop();
                _suddenDeathManager.floorParicle[3].Stop();
                _suddenDeathManager.floorParicle[4].Stop();
                break;
        }
    }

    /// <summary>
    /// Plays the next pooled burst of the given colour at a world position; NONE and every
    /// non-colour value use the item ring.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        switch (block)
        {
            case Block.Y:
                // Stopping first restarts a slot that may still be playing from its previous use.
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
                yParticleIndex++;

                // Round robin: with five slots, the sixth Y burst reuses slot 0.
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
    /// Plays a burst for every selected block. When success is true outside fever, it also fires
    /// the power of each item in the chain, with a flash on SuddenDeathManager.itemEffect and
    /// itemInEffect. Callers run this before Correct, InCorrect and ClearPick, so the chain and
    /// linkBlock are still intact.
    /// </summary>
    private void BlockEffect(Boolean success = true)
    {
        for (int i = 0; i < selectedBlockLists.Count; ++i)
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
                // Item blocks use the item ring, the default branch of ParticleEffect.
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    // A banned chain still shows the burst but grants no power.
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Aries(selectedBlockLists[i].name, 0);
                        // Killing running tweens and resetting the scale lets a new flash start
                        // cleanly when the previous one has not finished.
                        _suddenDeathManager.itemEffect[0].DOKill();
                        _suddenDeathManager.itemInEffect[0].DOKill();
                        _suddenDeathManager.itemEffect[0].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[0].transform.localScale = Vector3.one;

                        // The timeline: fade in over 0.2 s; from 0.2 s, fade out and scale to 2
                        // over 0.2 s, then hide and reset the scale. The inner image does the same
                        // 0.1 s later.
                        _suddenDeathManager.itemEffect[0].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[0].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[0].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[0].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[0].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[0].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[0].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[0].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[0].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[0].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[0].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                // Taurus, Virgo and Pisces get only the burst here.
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Gemini(0);
                        _suddenDeathManager.itemEffect[1].DOKill();
                        _suddenDeathManager.itemInEffect[1].DOKill();
                        _suddenDeathManager.itemEffect[1].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[1].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[1].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[1].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[1].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[1].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[1].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[1].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[1].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[1].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[1].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[1].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[1].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Cancer(selectedBlockLists[i].name, 0);
                        _suddenDeathManager.itemEffect[2].DOKill();
                        _suddenDeathManager.itemInEffect[2].DOKill();
                        _suddenDeathManager.itemEffect[2].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[2].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[2].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[2].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[2].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[2].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[2].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[2].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[2].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[2].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[2].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[2].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[2].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Leo(0);
                        _suddenDeathManager.itemEffect[3].DOKill();
                        _suddenDeathManager.itemInEffect[3].DOKill();
                        _suddenDeathManager.itemEffect[3].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[3].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[3].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[3].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[3].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[3].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[3].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[3].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[3].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[3].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[3].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[3].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[3].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    break;
                case Block.ITEM_LIBRA:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        // Libra and Sagittarius receive linkBlock, the colour of the completed
                        // chain, which ClearPick resets afterwards.
                        _itemManager.Libra(linkBlock, 0);
                        _suddenDeathManager.itemEffect[4].DOKill();
                        _suddenDeathManager.itemInEffect[4].DOKill();
                        _suddenDeathManager.itemEffect[4].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[4].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[4].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[4].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[4].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[4].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[4].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[4].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[4].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[4].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[4].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[4].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[4].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Scorpius(selectedBlockLists[i].name, 0);
                        _suddenDeathManager.itemEffect[5].DOKill();
                        _suddenDeathManager.itemInEffect[5].DOKill();
                        _suddenDeathManager.itemEffect[5].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[5].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[5].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[5].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[5].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[5].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[5].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[5].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[5].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[5].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[5].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[5].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[5].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        // The Sagittarius flash plays only when the call returns true.
                        if (_itemManager.Sagittarius(linkBlock, 0))
                        {
                            _suddenDeathManager.itemEffect[6].DOKill();
                            _suddenDeathManager.itemInEffect[6].DOKill();
                            _suddenDeathManager.itemEffect[6].transform.localScale = Vector3.one;
                            _suddenDeathManager.itemInEffect[6].transform.localScale = Vector3.one;

                            _suddenDeathManager.itemEffect[6].DOFade(1f, 0.2f).OnStart(() =>
                            {
                                _suddenDeathManager.itemEffect[6].gameObject.SetActive(true);
                            });
                            _suddenDeathManager.itemEffect[6].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                            {
                                _suddenDeathManager.itemEffect[6].gameObject.SetActive(false);
                            });
                            _suddenDeathManager.itemEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                            {
                                _suddenDeathManager.itemEffect[6].transform.localScale = Vector3.one;
                            });

                            _suddenDeathManager.itemInEffect[6].DOFade(1f, 0.2f).OnStart(() =>
                            {
                                _suddenDeathManager.itemInEffect[6].gameObject.SetActive(true);
                            });
                            _suddenDeathManager.itemInEffect[6].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                            {
                                _suddenDeathManager.itemInEffect[6].gameObject.SetActive(false);
                            });
                            _suddenDeathManager.itemInEffect[6].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                            {
                                _suddenDeathManager.itemInEffect[6].transform.localScale = Vector3.one;
                            });
                        }
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Capricornus(selectedBlockLists[i].name, 0);
                        _suddenDeathManager.itemEffect[7].DOKill();
                        _suddenDeathManager.itemInEffect[7].DOKill();
                        _suddenDeathManager.itemEffect[7].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[7].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[7].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[7].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[7].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[7].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[7].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[7].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[7].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[7].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[7].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[7].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[7].transform.localScale = Vector3.one;
                        });
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[i].blockTransform.position);
                    if (success == true && _suddenDeathManager.feverMode == false)
                    {
                        _itemManager.Aquarius(0);
                        _suddenDeathManager.itemEffect[8].DOKill();
                        _suddenDeathManager.itemInEffect[8].DOKill();
                        _suddenDeathManager.itemEffect[8].transform.localScale = Vector3.one;
                        _suddenDeathManager.itemInEffect[8].transform.localScale = Vector3.one;

                        _suddenDeathManager.itemEffect[8].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemEffect[8].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemEffect[8].DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[8].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemEffect[8].transform.localScale = Vector3.one;
                        });

                        _suddenDeathManager.itemInEffect[8].DOFade(1f, 0.2f).OnStart(() =>
                        {
                            _suddenDeathManager.itemInEffect[8].gameObject.SetActive(true);
                        });
                        _suddenDeathManager.itemInEffect[8].DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[8].gameObject.SetActive(false);
                        });
                        _suddenDeathManager.itemInEffect[8].transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
                        {
                            _suddenDeathManager.itemInEffect[8].transform.localScale = Vector3.one;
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
    /// Applies a completed chain: HP, score and coins come from the colour's table entry, followed
    /// by combo and fever bookkeeping. Outside fever the score grows with the combo count; in fever
    /// it uses a fixed ×3.
    /// </summary>
    private void Correct(Block block)
    {
        _suddenDeathSoundManager.PlayCorrect();
        int idx, _hp, _score, _coin;
        
        // Single-letter names (Y, R, G, B) use their own entry; any longer name falls back to
        // entry 0.
        if (block.ToString().Length == 1)
        {
            // The enum value minus one must fall in 0..3 to index the four-entry tables.
            idx = (int)(block) - 1;
            _hp = (ObscuredInt)blockHp[idx];
            _score = (ObscuredInt)blockScore[idx];
            _coin = (ObscuredInt)blockCoin[idx];
        }
        else
        {
            _hp = (ObscuredInt)blockHp[0];
            _score = (ObscuredInt)blockScore[0];
            _coin = (ObscuredInt)blockCoin[0];
        }

        if (_suddenDeathManager.feverMode == false)
        {
            // Added before scoring, so the first chain after a miss has a multiplier of 1.
            combo.Add(block);
            _suddenDeathManager.HpIncrease(_hp);
            // Example: base 30, third chain in a row, rate 1.5 gives 30 × 3 × 1.5 = 135 points.
            _suddenDeathManager.score += Mathf.RoundToInt(_score * combo.Count * _suddenDeathManager.totalScorePlusRate);
            // The label text comes from StringManager's "Score" entry for the current country
            // index.
            _suddenDeathManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _suddenDeathManager.score);
            _suddenDeathManager.rewardCoin += Mathf.RoundToInt(_coin * _suddenDeathManager.totalCoinPlusRate);
            _suddenDeathManager.FeverAdd(block);
            _suddenDeathManager.ComboEffect();
        }
        else
        {
            _suddenDeathManager.HpIncrease(_hp);
            // Fever scoring ignores the combo list: base 20 at rate 1 adds 20 × 3 = 60.
            _suddenDeathManager.score += Mathf.RoundToInt(_score * 3 * _suddenDeathManager.totalScorePlusRate);
            _suddenDeathManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _suddenDeathManager.score);
            _suddenDeathManager.rewardCoin += Mathf.RoundToInt(_coin * _suddenDeathManager.totalCoinPlusRate);
            // This counter lives on SuddenDeathManager and is separate from this class's
            // feverCombo list.
            _suddenDeathManager.feverCombo++;
            _suddenDeathManager.FeverEffect();
        }
    }

    /// <summary>
    /// Handles any miss. It resets the combo, then either spends a fever shield or, if none is
    /// available, clears fever, and in both cases takes value HP (10 by default) and plays the miss
    /// effect.
    /// </summary>
    private void InCorrect(int value = 10)
    {
        combo.Clear();
        if (_suddenDeathManager.feverShieldCount > 0 && feverCombo.Count > 0)
        {
            _suddenDeathSoundManager.PlayShield();
            // Decrement before indexing: with 2 shields the count becomes 1 and feverShield[1]
            // turns grey, so icons grey out from the last one down.
            _suddenDeathManager.feverShieldCount--;
            _suddenDeathManager.feverShield[_suddenDeathManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

            // Same flash timeline as the item effects: 0.2 s fade-in, then fade-out and scale to 2
            // from 0.2 s, with the inner image 0.1 s later.
            _suddenDeathManager.feverShieldEffect.DOKill();
            _suddenDeathManager.feverShieldEffectIn.DOKill();
            _suddenDeathManager.feverShieldEffect.transform.localScale = Vector3.one;
            _suddenDeathManager.feverShieldEffectIn.transform.localScale = Vector3.one;

            _suddenDeathManager.feverShieldEffect.DOFade(1f, 0.2f).OnStart(() =>
            {
                _suddenDeathManager.feverShieldEffect.gameObject.SetActive(true);
            });
            _suddenDeathManager.feverShieldEffect.DOFade(0f, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _suddenDeathManager.feverShieldEffect.gameObject.SetActive(false);
            });
            _suddenDeathManager.feverShieldEffect.transform.DOScale(2f, 0.2f).SetDelay(0.2f).OnComplete(() =>
            {
                _suddenDeathManager.feverShieldEffect.transform.localScale = Vector3.one;
            });

            _suddenDeathManager.feverShieldEffectIn.DOFade(1f, 0.2f).OnStart(() =>
            {
                _suddenDeathManager.feverShieldEffectIn.gameObject.SetActive(true);
            });
            _suddenDeathManager.feverShieldEffectIn.DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _suddenDeathManager.feverShieldEffectIn.gameObject.SetActive(false);
            });
            _suddenDeathManager.feverShieldEffectIn.transform.DOScale(2f, 0.2f).SetDelay(0.3f).OnComplete(() =>
            {
                _suddenDeathManager.feverShieldEffectIn.transform.localScale = Vector3.one;
            });
        }
        else
        {
            // FeverClear(false) runs only when no shield absorbed the miss.
            _suddenDeathSoundManager.PlayIncorrect();
            _suddenDeathManager.FeverClear(false);
        }

        // HP is lost even when a shield was spent.
        _suddenDeathManager.HpDecrease(value);
        _suddenDeathManager.IncorrectEffect();
    }

    /// <summary>
    /// Returns every selected block to the pool. Each block leaves its colour list and
    /// workBlockLists, gets its type and tag reset, is parked and hidden with its collider off, and
    /// then the chain ends; a later BlockDefine can reuse these blocks.
    /// </summary>
    private void ClearPick()
    {
        for(int i = 0; i < selectedBlockLists.Count; ++i)
        {
            // Items are in no colour list, so they match no case here.
            switch(selectedBlockLists[i].type)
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
            selectedBlockLists[i].type = Block.NONE;
            selectedBlockLists[i].blockTransform.tag = "ready";
            // Sets the world position, while BlockDefine sets localPosition; BlockDefine
            // overwrites it before the block is shown again.
            selectedBlockLists[i].blockTransform.position = _basePos;
            selectedBlockLists[i].blockCollider.enabled = false;
            selectedBlockLists[i].selected = false;
            // Moving the block into the pool and out of workBlockLists frees its cell for the
            // full-board test.
            restBlockLists.Add(selectedBlockLists[i]);
            workBlockLists.Remove(selectedBlockLists[i]);
            selectedBlockLists[i].blockRenderer.enabled = false;
            selectedBlockLists[i].blockChildRenderer.enabled = false;
        }
        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        // Runs after the selection, item flag and chain colour have been reset.
        _suddenDeathManager.FeverCheck();
    }

    /// <summary>
    /// Undoes a broken chain without removing blocks. It restores each block's inner material,
    /// re-enables its collider, and resets the chain state and floor colour.
    /// </summary>
    private void CancelPick()
    {
        for (int i = 0; i < selectedBlockLists.Count; ++i)
        {
            // Colour blocks get the Ban material if their colour is banned now, which may differ
            // from the ban at the time they were picked.
            switch (selectedBlockLists[i].type)
            {
                case Block.Y:
                    if (_suddenDeathManager.banBlock != Block.Y)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
                    }
                    break;
                case Block.R:
                    if (_suddenDeathManager.banBlock != Block.R)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_suddenDeathManager.banBlock != Block.G)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_suddenDeathManager.banBlock != Block.B)
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
                    }
                    else
                    {
                        selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                // Items use a fixed order in itemMaterialIn, Aries at 0 through Pisces at 11.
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
            // Colliders come back on so these blocks can be picked again.
            selectedBlockLists[i].blockCollider.enabled = true;
            selectedBlockLists[i].selected = false;
        }

        selectedBlockLists.Clear();
        clickItem = false;
        linkBlock = Block.NONE;
        // The floor returns to its neutral particle, index 0.
        FloorChange(Block.NONE);
    }
    #region UtilFunctions
    /// <summary>
    /// Inverse of the naming scheme: index = row × gridSize + column + layer × gridSize², with row
    /// and column recovered by adding center to local x and z. For a 5-wide grid, (0, 1, 0) gives 2
    /// × 5 + 2 + 25 = 37.
    /// </summary>
    private int GetBlockNumber(Vector3 pos)
    {
        // The int cast truncates rather than rounds, so the position must sit exactly on a cell
        // after center is added.
        return (int)(
            (pos.x + _gridCenter) * _gridSize +
            (pos.z + _gridCenter) +
            (pos.y) * _layerBlockNum);
    }

    /// <summary>
    /// Builds "row:layer:column" from a centred local position, rounding each part. It adds the
    /// floor of center, which equals center for odd grid widths.
    /// </summary>
    private string GetBlockName(Vector3 pos)
    {
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" +
               Mathf.RoundToInt(pos.y) + ":" +
               Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }

    /// <summary>
    /// Treats a Block name as a set of one-letter colours: it merges the letters of A and B without
    /// repeats, sorts them by enum value and parses the joined letters as a Block. Every letter and
    /// the joined result must be Block names, or Enum.Parse throws.
    /// </summary>
    public Block BlockAdd(Block A, Block B)
    {
        // NONE on either side returns the other argument unchanged, so the name NONE is never
        // split into letters.
        if (A == Block.NONE)
            return B;
        else if (B == Block.NONE)
            return A;
        else
        {
            Block result;
            string firstColor = A.ToString();
            string secondColor = B.ToString();
            List<Block> tempList = new List<Block>();
            for (int i = 0; i < firstColor.Length; ++i)
            {
                Block temp = (Block)Enum.Parse(typeof(Block), firstColor.Substring(i, 1));
                if (!tempList.Contains(temp))
                    tempList.Add(temp);
            }
            for (int i = 0; i < secondColor.Length; ++i)
            {
                Block temp = (Block)Enum.Parse(typeof(Block), secondColor.Substring(i, 1));
                if (!tempList.Contains(temp))
                    tempList.Add(temp);
            }

            // Sorting by enum value makes the result independent of argument order, so BlockAdd(A,
            // B) equals BlockAdd(B, A).
            tempList.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tempList.Count; ++i)
            {
                sb.Append(tempList[i].ToString());
            }
            result = (Block)Enum.Parse(typeof(Block), sb.ToString());

            return result;
        }
    }

    /// <summary>
    /// Three-way union of colour letters; a NONE argument reduces it to the two-way form.
    /// </summary>
    public Block BlockAdd(Block A, Block B, Block C)
    {
        if (A == Block.NONE)
            return BlockAdd(B, C);
        else if (B == Block.NONE)
            return BlockAdd(A, C);
        else if (C == Block.NONE)
            return BlockAdd(A, B);
        else
        {
            Block result;
            string firstColor = A.ToString();
            string secondColor = B.ToString();
            string thirdColor = C.ToString();
            List<Block> tempList = new List<Block>();
            for (int i = 0; i < firstColor.Length; ++i)
            {
                Block temp = (Block)Enum.Parse(typeof(Block), firstColor.Substring(i, 1));
                if (!tempList.Contains(temp))
                    tempList.Add(temp);
            }
            for (int i = 0; i < secondColor.Length; ++i)
            {
                Block temp = (Block)Enum.Parse(typeof(Block), secondColor.Substring(i, 1));
                if (!tempList.Contains(temp))
                    tempList.Add(temp);
            }
            for (int i = 0; i < thirdColor.Length; ++i)
            {
                Block temp = (Block)Enum.Parse(typeof(Block), thirdColor.Substring(i, 1));
                if (!tempList.Contains(temp))
                    tempList.Add(temp);
            }

            tempList.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < tempList.Count; ++i)
            {
                sb.Append(tempList[i].ToString());
            }
            result = (Block)Enum.Parse(typeof(Block), sb.ToString());

            return result;
        }
    }

    /// <summary>
    /// Removes B's letters from A's. Letters in B that are not in A are ignored, and an empty
    /// result is NONE; for example, BlockRemove(R, R) gives NONE.
    /// </summary>
    public Block BlockRemove(Block A, Block B)
    {
        // A NONE first argument returns NONE before its name is split.
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block result;
        string firstColor = A.ToString();
        string secondColor = B.ToString();
        List<Block> tempList = new List<Block>();
        for (int i = 0; i < firstColor.Length; ++i)
        {
            Block temp = (Block)Enum.Parse(typeof(Block), firstColor.Substring(i, 1));
            if (!tempList.Contains(temp))
                tempList.Add(temp);
        }
        // Each letter of B must also parse as a Block member.
        for (int i = 0; i < secondColor.Length; ++i)
        {
            Block temp = (Block)Enum.Parse(typeof(Block), secondColor.Substring(i, 1));
            if (tempList.Contains(temp))
                tempList.Remove(temp);
        }

        tempList.Sort();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < tempList.Count; ++i)
        {
            sb.Append(tempList[i].ToString());
        }
        // Enum.Parse rejects an empty string, so the empty set is mapped to NONE here.
        if (sb.Length == 0) return Block.NONE;
        result = (Block)Enum.Parse(typeof(Block), sb.ToString());

        return result;
    }
    #endregion
}
