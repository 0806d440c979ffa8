/*
 * Drives two mirrored block boards, one for player index 0 and one for index 1, each a grid of
 * _gridSize × _gridLayerSize × _gridSize cells (4×4×4 by default), by recycling pooled block
 * objects through a cycle of stages. A block rests in restBlockLists, falls into its cell after
 * BlockDefine, can be clicked once it is in workBlockLists, and joins selectedBlockLists when
 * picked into a chain; ClearPick then returns it to rest. Awake builds the pools and particle
 * rings, and Start and Starter begin the beat-timed spawn coroutines. Clicks enter through
 * InBlock, which gates on note timing before BlockInsert advances a per-player chain whose
 * required length depends on its color. A finished chain runs BlockEffect, then Correct, then
 * ClearPick, while a failed one runs InCorrect and CancelPick; per-player state lives in two-slot
 * arrays indexed by the user argument, and score, HP, fever and ban values are read from or
 * written to VSManager.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;

/// <summary>
/// Every per-player collection below is a two-element array indexed by user (0 or 1). Methods that
/// take a user argument touch only that slot. BlockSpawn is the exception, because it serves both
/// players in one pass.
/// </summary>
public class VSBlockManager : Singleton<VSBlockManager>
{
    /// <summary>
    /// Equals (_gridSize - 1) / 2, which is 1.5 for a size of 4. It is subtracted from grid
    /// coordinates so each board is centered on its parent: columns 0..3 land at local -1.5, -0.5,
    /// 0.5 and 1.5.
    /// </summary>
    private ObscuredFloat _gridCenter;
    /// <summary>
    /// Number of cells in one horizontal layer, _gridSize squared (16 for a size of 4). It is the
    /// divisor that splits a flat block index into its layer and its position within that layer.
    /// </summary>
    private ObscuredInt _layerBlockNum;
    /// <summary>
    /// Number of cells on one board, layer size times layer count (64 for 4×4×4). Awake creates
    /// exactly this many pooled blocks for each player.
    /// </summary>
    private ObscuredInt _totalBlockNum;
    /// <summary>
    /// These service references are fetched in Start, not Awake, so they are null until Start has
    /// run; Awake touches only prefabs and local lists.
    /// </summary>
    private Manager _manager;
    private ItemManager _itemManager;
    private VSManager _vsManager;
    private VSSoundManager _vsSoundManager;
    /// <summary>
    /// One parent per player (index 0 and 1). Pooled blocks are parented here, so the localPosition
    /// that BlockDefine sets is relative to that player's board.
    /// </summary>
    public Transform[] blockSet;
    public Transform particles;
    /// <summary>
    /// Explosion prefabs, each cloned ten times in Awake into the ring buffers below. explosionItem
    /// serves every item block and any block value that is not one of the four colors.
    /// </summary>
    public GameObject explosionYellow;
    public GameObject explosionRed;
    public GameObject explosionGreen;
    public GameObject explosionBlue;
    public GameObject explosionItem;
    public GameObject rawBlock;
    /// <summary>
    /// Inner material that marks a block as held in the current chain. CancelPick swaps it back to
    /// the color, ban or item material when the chain breaks.
    /// </summary>
    public Material materialSelect;
    /// <summary>
    /// Color materials are indexed 0..3 in Y, R, G, B order, the same order as the blockHp,
    /// blockScore and blockCoin columns. The Ban variants are shown while that color is banned for
    /// the player.
    /// </summary>
    public Material[] blockMaterial;
    public Material[] blockMaterialIn;
    public Material[] blockMaterialBan;
    public Material[] blockMaterialInBan;
    public Material itemMaterial;
    /// <summary>
    /// Inner item materials. BlockDefine indexes them by ItemInfo.itemIndex, and CancelPick indexes
    /// them by a fixed zodiac order 0..11.
    /// </summary>
    public Material[] itemMaterialIn;
    /// <summary>
    /// Next slot to reuse in each particle ring. ParticleEffect advances these counters and wraps
    /// them back to zero.
    /// </summary>
    private int yParticleIndex;
    private int rParticleIndex;
    private int gParticleIndex;
    private int bParticleIndex;
    private int iParticleIndex;
    /// <summary>
    /// Lookup of pooled blocks as [user][x, y, z], filled once in Awake. The same BlockComponents
    /// objects also move between the lists below, so a change made through either path is seen by
    /// both.
    /// </summary>
    [NonSerialized]
    public BlockComponents[][, ,] blocks;
    /// <summary>
    /// Edge length and layer count of each board. They are read only in Awake, so changing them
    /// after Awake has no effect on the arrays and pools already built.
    /// </summary>
    public ObscuredInt _gridSize = 4;
    public ObscuredInt _gridLayerSize = 4;
    /// <summary>
    /// Spawn spots for player 0 and player 1, where Awake creates the pooled blocks before
    /// parenting them.
    /// </summary>
    private readonly Vector3[] _basePos = {
        new Vector3(0, -30, 0),
        new Vector3(0, 5, 20)
    };
    /// <summary>
    /// HP change per color, indexed 0..3 for Y, R, G, B. Correct passes it to VSManager.HpIncrease;
    /// items and fever clicks use column 0.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockHp = {
        3, 8, 13, 18
    };
    /// <summary>
    /// Base score per color. Correct multiplies it by the combo length, or by 3 in fever, and by
    /// the player's score rate.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockScore = {
        10, 20, 30, 40
    };
    /// <summary>
    /// Coins per color. Correct scales them only by the player's coin rate, so combo length does
    /// not change the coin reward.
    /// </summary>
    [NonSerialized]
    public readonly ObscuredInt[] blockCoin = {
        3, 4, 5, 6
    };
    /// <summary>
    /// Per-player run of successful chains. Each completed non-fever chain appends its color and
    /// every miss or wrong pick clears the list, so Count acts as the score multiplier.
    /// </summary>
    [NonSerialized]
    public List<Block>[] combo =
    {
        new List<Block>(),
        new List<Block>()
    };
    /// <summary>
    /// Per-player list that is checked together with the shield count before a shield absorbs a
    /// miss. It is separate from the VSManager.feverCombo counter that Correct increments during
    /// fever.
    /// </summary>
    [NonSerialized]
    public List<Block>[] feverCombo =
    {
        new List<Block>(),
        new List<Block>()
    };
    /// <summary>
    /// Ring buffers holding ten explosions per kind. The ParticleSystem and its Transform share an
    /// index, so ParticleEffect can move and replay one matched pair.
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
    /// Blocks that are not on the board; BlockDefine draws from here at random. Every pooled block
    /// starts here, and ClearPick returns consumed blocks.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents>[] restBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    /// <summary>
    /// Blocks that have landed and can be clicked. InBlock accepts a click only for a block it
    /// finds here by name.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents>[] workBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    /// <summary>
    /// Blocks in the player's current chain, in click order. BlockInsert judges the newest entry,
    /// at index Count - 1.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents>[] selectedBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    /// <summary>
    /// Landed color blocks grouped by color, one list per color; item blocks are never added.
    /// ClearPick removes a block from its color list when the block is consumed.
    /// </summary>
    [NonSerialized]
    public List<BlockComponents>[] yBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    [NonSerialized]
    public List<BlockComponents>[] rBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    [NonSerialized]
    public List<BlockComponents>[] gBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    [NonSerialized]
    public List<BlockComponents>[] bBlockLists =
    {
        new List<BlockComponents>(),
        new List<BlockComponents>()
    };
    /// <summary>
    /// Color the current chain is committed to. It is NONE while the chain is empty or holds only
    /// an item. Libra and Sagittarius read it in BlockEffect.
    /// </summary>
    private Block[] linkBlock = new Block[2];
    /// <summary>
    /// Set once the current chain holds an item. While it is set, InBlock ignores clicks on further
    /// items and BlockInsert expects only colors.
    /// </summary>
    private ObscuredBool[] clickItem =
    {
        false,
        false
    };
    /// <summary>
    /// Builds both boards before any Start runs: two 3D arrays, one pooled block per cell for each
    /// player, and ten explosions of each kind. The derived sizes are computed first because every
    /// loop below depends on them.
    /// </summary>
    private void Awake()
    {
        blocks = new BlockComponents[][, ,]
        {
            new BlockComponents[(int)_gridSize, (int)_gridLayerSize, (int)_gridSize],
            new BlockComponents[(int)_gridSize, (int)_gridLayerSize, (int)_gridSize]
        };
        // Example: a _gridSize of 4 gives (4 - 1) / 2.0 = 1.5. The 2.0f divisor keeps the division
        // from truncating to 1.
        _gridCenter = ((int)_gridSize - 1) / 2.0f;
        _layerBlockNum = (int)_gridSize * (int)_gridSize;
        _totalBlockNum = (int)_layerBlockNum * (int)_gridLayerSize;

        /* Block Defind */
        // Player
        for (int i = 0; i < _totalBlockNum; i++)
        {
            // Decodes flat index i into x = (i % 16) / 4, y = i / 16 and z = (i % 16) % 4 for a
            // 4×4×4 grid. For i = 37: 37 % 16 = 5, so x is 1, y is 2 and z is 1, giving the name
            // "1:2:1". InBlock matches clicks against this name, and BlockDefine parses it back
            // into a cell position.
            var blockName = (i % (int)_layerBlockNum) / (int)_gridSize + ":" + (i / (int)_layerBlockNum) + ":" + (i % (int)_layerBlockNum) % (int)_gridSize;
            // The block is created at world position _basePos[0]. Assigning parent below keeps
            // that world position, so later positioning must go through localPosition.
            var G = Instantiate(rawBlock, _basePos[0], transform.rotation) as GameObject;
            var component = new BlockComponents();
            component.name = blockName;
            // The type stays NONE until BlockDefine gives the block a color or an item; ClearPick
            // sets it back to NONE.
            component.type = Block.NONE;
            component.blockIndex = i;
            component.blockTransform = G.transform;
            // The collider and both renderers are cached so later steps can toggle clickability
            // and visibility without GetComponent calls. The inner renderer must be the prefab's
            // first child.
            component.blockCollider = G.GetComponent<BoxCollider>();
            component.blockRenderer = G.GetComponent<MeshRenderer>();
            component.blockChildRenderer = G.transform.GetChild(0).GetComponent<MeshRenderer>();
            component.selected = false;
            restBlockLists[0].Add(component); // 대기열에 추가
            component.blockTransform.parent = blockSet[0];
            component.blockTransform.localEulerAngles = Vector3.zero;
            component.blockTransform.name = component.name;
            // The tag follows the block type: "ready" while idle, and the color letter or the
            // ITEM_ name once the block is spawned.
            component.blockTransform.tag = "ready";
            // Uses the same x, y, z decoding as the name, so blocks[0][x, y, z] and the name
            // "x:y:z" always refer to the same object.
            blocks[0][i % (int)_layerBlockNum / (int)_gridSize, i / (int)_layerBlockNum, i % (int)_layerBlockNum % (int)_gridSize] = component;
        }
        // Opponent
        for (int i = 0; i < _totalBlockNum; i++)
        {
            var blockName = (i % (int)_layerBlockNum) / (int)_gridSize + ":" + (i / (int)_layerBlockNum) + ":" + (i % (int)_layerBlockNum) % (int)_gridSize;
            // Same steps as the player 0 loop, but the block is created at _basePos[1], added to
            // the slot 1 lists and parented under blockSet[1].
            var G = Instantiate(rawBlock, _basePos[1], transform.rotation) as GameObject;
            var component = new BlockComponents();
            component.name = blockName;
            component.type = Block.NONE;
            component.blockIndex = i;
            component.blockTransform = G.transform;
            component.blockCollider = G.GetComponent<BoxCollider>();
            component.blockRenderer = G.GetComponent<MeshRenderer>();
            component.blockChildRenderer = G.transform.GetChild(0).GetComponent<MeshRenderer>();
            component.selected = false;
            restBlockLists[1].Add(component); // 대기열에 추가
            component.blockTransform.parent = blockSet[1];
            component.blockTransform.localEulerAngles = Vector3.zero;
            component.blockTransform.name = component.name;
            component.blockTransform.tag = "ready";
            blocks[1][i % (int)_layerBlockNum / (int)_gridSize, i / (int)_layerBlockNum, i % (int)_layerBlockNum % (int)_gridSize] = component;
        }
        /* Particle Defind */
        for (int i = 0; i < 10; i++)
        {
            // Ten instances of each explosion kind set the ring size. An eleventh burst of the
            // same kind restarts the oldest instance, even if it is still playing.
            var G = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
            // SetParent keeps the world position. That does not matter, because ParticleEffect
            // overwrites the position before every play.
            G.transform.SetParent(particles);
            yParticleLists.Add(G.GetComponent<ParticleSystem>());
            yParticleTransformLists.Add(G.transform);

            G = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
            G.transform.SetParent(particles);
            rParticleLists.Add(G.GetComponent<ParticleSystem>());
            rParticleTransformLists.Add(G.transform);

            G = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
            G.transform.SetParent(particles);
            gParticleLists.Add(G.GetComponent<ParticleSystem>());
            gParticleTransformLists.Add(G.transform);

            G = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
            G.transform.SetParent(particles);
            bParticleLists.Add(G.GetComponent<ParticleSystem>());
            bParticleTransformLists.Add(G.transform);

            G = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
            G.transform.SetParent(particles);
            iParticleLists.Add(G.GetComponent<ParticleSystem>());
            iParticleTransformLists.Add(G.transform);
        }
    }
    /// <summary>
    /// Singletons are resolved here rather than in Awake, so every object has had its Awake call
    /// first. The coroutine is started by its string name, which lets it be stopped by the same
    /// string.
    /// </summary>
    private void Start()
    {
        _manager = Singleton<Manager>.Instance;
        _itemManager = Singleton<ItemManager>.Instance;
        _vsManager = Singleton<VSManager>.Instance;
        _vsSoundManager = Singleton<VSSoundManager>.Instance;
        StartCoroutine("Starter");
    }
    /// <summary>
    /// Waits startDelay seconds, plus half a beat when the selected BGM index is 8. It then starts
    /// the music and the spawn loop in the same frame, so the first block's one-beat fall begins
    /// with the music. VSManager's two ban coroutines start at the same moment.
    /// </summary>
    private IEnumerator Starter()
    {
        yield return new WaitForSeconds(_vsManager.startDelay);
        if (Singleton<SoundManager>.Instance.selectedBGM == 8)
        {
            yield return new WaitForSeconds(_vsManager.beat * 0.5f);
        }
        _vsSoundManager.PlayBGM();
        StartCoroutine("BlockSpawn");
        _vsManager.StartCoroutine("RandomBan1");
        _vsManager.StartCoroutine("RandomBan2");
    }
    /// <summary>
    /// Each beat, spawns at most one block per player. A player gets none when their rest pool is
    /// empty or they are in fever, since fever spawning is left to FeverBlockSpawn1 and
    /// FeverBlockSpawn2. After one beat it starts a fresh copy of itself by name unless the music
    /// has ended, so the loop stops on its own at the end of the song.
    /// </summary>
    private IEnumerator BlockSpawn()
    {
        // An empty rest pool means every cell is already in use. Skipping that player keeps
        // BlockDefine from indexing an empty list.
        if (restBlockLists[0].Count == 0) { } else
        {
            if (!_vsManager.feverMode[0])
            {
                BlockDefine(0);
            }
        }
        if (restBlockLists[1].Count == 0) { } else
        {
            if (!_vsManager.feverMode[1])
            {
                BlockDefine(1);
            }
        }
        // The wait is one beat and BlockDefine's fall also lasts one beat, so each block lands in
        // the same frame in which the next one is spawned.
        yield return new WaitForSeconds(_vsManager.beat);
        if (!_vsManager.musicEnd)
        {
            StartCoroutine("BlockSpawn");
        }
    }
    /// <summary>
    /// Fever loop for player 0: while feverMode[0] is set, it spawns one block every 0.1 s instead
    /// of once per beat. Outside fever it keeps polling at that rate without spawning, and it stops
    /// once the music ends.
    /// </summary>
    private IEnumerator FeverBlockSpawn1()
    {
        if (restBlockLists[0].Count == 0) { } else
        {
            if (_vsManager.feverMode[0])
            {
                BlockDefine(0);
            }
        }
        yield return new WaitForSeconds(0.1f);
        if (!_vsManager.musicEnd)
        {
            StartCoroutine("FeverBlockSpawn1");
        }
    }
    /// <summary>
    /// Same as FeverBlockSpawn1, but for player 1 and feverMode[1].
    /// </summary>
    private IEnumerator FeverBlockSpawn2()
    {
        if (restBlockLists[1].Count == 0) { } else
        {
            if (_vsManager.feverMode[1])
            {
                BlockDefine(1);
            }
        }
        yield return new WaitForSeconds(0.1f);
        if (!_vsManager.musicEnd)
        {
            StartCoroutine("FeverBlockSpawn2");
        }
    }
    /// <summary>
    /// Takes a random resting block and decides whether it becomes one of the player's selected
    /// items or a color from VSManager.appearBlock. It then applies the materials, tag and ban
    /// look, and tweens the block up from y = -30 into its own cell. The block becomes clickable
    /// only when the fall completes. The caller must make sure the rest pool is not empty.
    /// </summary>
    private void BlockDefine(int user)
    {
        var randomTime = Time.time; // 블록이 생성되는 시간을 할당한다.
        
        // The integer form of Random.Range excludes the upper bound, so any index from 0 to Count
        // - 1 can be chosen. The block leaves the pool at once, so it cannot be drawn twice.
        var selectBlock = Random.Range(0, restBlockLists[user].Count); // 평소와 피버 무관
        var tempBlock = restBlockLists[user][selectBlock];
        restBlockLists[user].Remove(tempBlock);
        // Splits the name "x:y:z" on ':' into three strings, which are parsed into the target cell
        // further down.
        var vector = _manager.StringParser(tempBlock.name, ':');
        // Player 0 uses selectedItems and player 1 uses selectedItems2; at most the first three
        // entries are checked.
        List<ItemInfo> selectedItems = null;
        if(user == 0)
        {
            selectedItems = _itemManager.selectedItems;
        }
        else
        {
            selectedItems = _itemManager.selectedItems2;
        }
        // One roll between 0 and 100 is compared against cumulative spawn rates, so the rates act
        // as stacked percentages. With rates 5, 10 and 20, a roll of 3 gives item 0, 12 gives item
        // 1, 30 gives item 2, and 40 gives a color block. An item whose rate is 0 is skipped even
        // when the roll falls inside the cumulative bound.
        var randomItem = Random.Range(0, 100f);
        var itemSpawned = false;
        if(selectedItems.Count > 0)
        {
            if(selectedItems[0].spawnRate > 0)
            {
                if(randomItem <= selectedItems[0].spawnRate)
                {
                    var item = selectedItems[0];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    // The enum member name is built from the item's zodiacName. If that name has
                    // no matching ITEM_ member, Enum.Parse throws.
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // Reached only when the roll missed item 0. The bound is cumulative, so item 1 wins the
        // rolls between item 0's rate and the sum of both rates.
        if(!itemSpawned && selectedItems.Count > 1)
        {
            if(selectedItems[1].spawnRate > 0)
            {
                if(randomItem <= selectedItems[0].spawnRate + selectedItems[1].spawnRate)
                {
                    var item = selectedItems[1];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        if(!itemSpawned && selectedItems.Count > 2)
        {
            if(selectedItems[2].spawnRate > 0)
            {
                if(randomItem <= selectedItems[0].spawnRate + selectedItems[1].spawnRate + selectedItems[2].spawnRate)
                {
                    var item = selectedItems[2];
                    tempBlock.blockRenderer.material = itemMaterial;
                    tempBlock.blockChildRenderer.material = itemMaterialIn[item.itemIndex];
                    tempBlock.type = (Block)Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
                    tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
                    itemSpawned = true;
                }
            }
        }
        // Colors are drawn uniformly from appearBlock, so listing a color twice in that array
        // doubles its chance. A value other than Y, R, G or B leaves the type NONE and keeps
        // whatever materials the block had before.
        if (!itemSpawned)
        {
            var ran = 0;
            ran = Random.Range(0, _vsManager.appearBlock.Length);
            switch (_vsManager.appearBlock[ran])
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
        // Only color blocks go into a color list, and items skip this chain entirely. The ban look
        // is taken from banBlock as it is at spawn time.
        if (tempBlock.type.Equals(Block.Y))
        {
            yBlockLists[user].Add(tempBlock); // 방해 블록이 존재할 때 사용
            if(_vsManager.banBlock[user] == Block.Y)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[0];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
            }
        }
        else if (tempBlock.type.Equals(Block.R))
        {
            rBlockLists[user].Add(tempBlock); // 방해 블록이 존재할 때 사용
            if (_vsManager.banBlock[user] == Block.R)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[1];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
            }
        }
        else if (tempBlock.type.Equals(Block.G))
        {
            gBlockLists[user].Add(tempBlock); // 방해 블록이 존재할 때 사용
            if (_vsManager.banBlock[user] == Block.G)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[2];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
            }
        }
        else if (tempBlock.type.Equals(Block.B))
        {
            bBlockLists[user].Add(tempBlock); // 방해 블록이 존재할 때 사용
            if (_vsManager.banBlock[user] == Block.B)
            {
                tempBlock.blockRenderer.material = blockMaterialBan[3];
                tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
            }
        }
        // Renderers are switched on here because ClearPick hides consumed blocks before returning
        // them to the pool.
        tempBlock.blockRenderer.enabled = true;
        tempBlock.blockChildRenderer.enabled = true;
        // Time.time does not change within a frame, and nothing in this method yields. The
        // subtraction is therefore zero, and the fall lasts exactly one beat.
        float delayTime = (float)_vsManager.beat - (Time.time - randomTime); // 블록의 충돌 타이밍 맞추기
        // Grid coordinates come from the name. Next, x and z are centered with _gridCenter while y
        // is used as the layer directly. For example, "0:2:3" lands at local (-1.5, 2, 1.5).
        Vector3 temp = new Vector3(int.Parse(vector[0]), int.Parse(vector[1]), int.Parse(vector[2]));
        // The block starts at half size, directly below its cell at local y -30.
        tempBlock.blockTransform.localPosition = new Vector3(temp.x - _gridCenter, -30, temp.z - _gridCenter);
        tempBlock.blockTransform.localScale = Vector3.one * 0.5f;
        // Linear easing keeps the landing time tied to the beat. The block joins workBlockLists
        // and gets its collider only on arrival, so a block that is still falling cannot be
        // clicked.
        tempBlock.blockTransform.DOLocalMoveY(temp.y, delayTime).SetEase(Ease.Linear).OnComplete(() =>
        {
            workBlockLists[user].Add(tempBlock); // 블록 작업 리스트 추가
            tempBlock.blockCollider.enabled = true;
            tempBlock.selected = false;
            // Grows from half to full size over one beat. A Scorpius item fires its ability as
            // soon as this growth ends, without being clicked.
            tempBlock.blockTransform.DOScale(1.0f, (float)_vsManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
            {
                if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
                {
                    _itemManager.Scorpius(tempBlock.name, user);
                }
            });
        });
    }
    /// <summary>
    /// Entry point for a click on sBlock by a player. The block must be in workBlockLists, meaning
    /// it has landed and has not been consumed, and an item click is ignored while the chain
    /// already holds an item. The click counts only if a note pair is within range or the player is
    /// in fever. Otherwise it is a miss: the combo resets, a shield is spent or fever is cleared,
    /// and MissEffect plays, but this path makes no HpDecrease call.
    /// </summary>
    public void InBlock(int user, GameObject sBlock)
    {
        // The lookup is by GameObject name, so names must stay unique on each board; Awake sets
        // them once.
        var pickBlock = workBlockLists[user].Find(x => x.name == sBlock.name);
        if (pickBlock != null)
        {
            // 아이템 중복클릭
            if (!clickItem[user] || (clickItem[user] && pickBlock.type.ToString().Contains("ITEM") == false))
            {
                // Timing window of 150 units scaled by screenRate. With a screenRate of 0.5 the
                // window is 75, so a note pair 60 apart accepts the click.
                var range = 150f * _manager.screenRate;
                // The eight moving notes are read as four pairs (0-1, 2-3, 4-5, 6-7). Any single
                // pair closer than the range is enough.
                var range1 = Vector3.Distance(_vsManager.movingNote[0].transform.localPosition, _vsManager.movingNote[1].transform.localPosition);
                var range2 = Vector3.Distance(_vsManager.movingNote[2].transform.localPosition, _vsManager.movingNote[3].transform.localPosition);
                var range3 = Vector3.Distance(_vsManager.movingNote[4].transform.localPosition, _vsManager.movingNote[5].transform.localPosition);
                var range4 = Vector3.Distance(_vsManager.movingNote[6].transform.localPosition, _vsManager.movingNote[7].transform.localPosition);
                if (range1 < range || range2 < range || range3 < range || range4 < range || _vsManager.feverMode[user])
                {
                    // Disabling the collider and marking the block selected before BlockInsert
                    // stops the same block from entering the chain twice. CancelPick turns the
                    // collider back on; ClearPick keeps it off until the block respawns.
                    pickBlock.blockCollider.enabled = false;
                    pickBlock.selected = true;
                    selectedBlockLists[user].Add(pickBlock);
                    BlockInsert(user, sBlock);
                }
                else
                {
                    // A timing miss empties the combo even when a shield absorbs the penalty.
                    combo[user].Clear();
                    // A shield is spent only when one remains and this class's feverCombo list for
                    // the player is non-empty. The count is decremented first, so with 3 shields
                    // left the icon at index 2 turns gray.
                    if (_vsManager.feverShieldCount[user] > 0 && feverCombo[user].Count > 0)
                    {
                        _vsSoundManager.PlayShield();
                        _vsManager.feverShieldCount[user]--;
                        if(user == 0)
                        {
                            _vsManager.feverShield1[_vsManager.feverShieldCount[user]].DOColor(_manager.colorGray, 0.3f);
                            // Killing running tweens and resetting the scale makes back-to-back
                            // shield uses restart the flash instead of stacking fades. The outer
                            // image fades in, then fades out and scales to 2 after 0.2 s; the
                            // inner image does the same after 0.3 s. Each image hides itself and
                            // resets its scale when its tween ends.
                            _vsManager.feverShieldEffect1.DOKill();
                            _vsManager.feverShieldEffectIn1.DOKill();
                            _vsManager.feverShieldEffect1.transform.localScale = Vector3.one;
                            _vsManager.feverShieldEffectIn1.transform.localScale = Vector3.one;
                            _vsManager.feverShieldEffect1.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffect1.gameObject.SetActive(true); });
                            _vsManager.feverShieldEffect1.DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect1.gameObject.SetActive(false); });
                            _vsManager.feverShieldEffect1.transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect1.transform.localScale = Vector3.one; });

                            _vsManager.feverShieldEffectIn1.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffectIn1.gameObject.SetActive(true); });
                            _vsManager.feverShieldEffectIn1.DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn1.gameObject.SetActive(false); });
                            _vsManager.feverShieldEffectIn1.transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn1.transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.feverShield2[_vsManager.feverShieldCount[user]].DOColor(_manager.colorGray, 0.3f);
                            _vsManager.feverShieldEffect2.DOKill();
                            _vsManager.feverShieldEffectIn2.DOKill();
                            _vsManager.feverShieldEffect2.transform.localScale = Vector3.one;
                            _vsManager.feverShieldEffectIn2.transform.localScale = Vector3.one;
                            _vsManager.feverShieldEffect2.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffect2.gameObject.SetActive(true); });
                            _vsManager.feverShieldEffect2.DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect2.gameObject.SetActive(false); });
                            _vsManager.feverShieldEffect2.transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect2.transform.localScale = Vector3.one; });

                            _vsManager.feverShieldEffectIn2.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffectIn2.gameObject.SetActive(true); });
                            _vsManager.feverShieldEffectIn2.DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn2.gameObject.SetActive(false); });
                            _vsManager.feverShieldEffectIn2.transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn2.transform.localScale = Vector3.one; });
                        }
                    }
                    else
                    {
                        // Without a shield, the miss ends the player's fever through FeverClear.
                        _vsSoundManager.PlayIncorrect();
                        _vsManager.FeverClear(user, false);
                    }
                    // MissEffect plays in both cases, and the current selection is left untouched,
                    // so a chain in progress survives a timing miss.
                    _vsManager.MissEffect(user);
                }
            }
        }
    }

    /// <summary>
    /// Advances the chain after the clicked block has been appended. A chain must be a single color
    /// and completes at a length set by that color: Y at 1 block, R at 2, G at 3 and B at 4, with
    /// one item able to fill any one slot. Each branch judges the newest block and does one of
    /// three things: keeps the chain open (select material plus a touch or ban-touch sound),
    /// completes it (Correct, or a penalty for a banned color, then ClearPick), or breaks it.
    /// </summary>
    private void BlockInsert(int user, GameObject sBlock)
    {
        // Fever ignores colors, bans and chain length. Every accepted click is scored through
        // Correct as Block.Y and cleared at once.
        if (_vsManager.feverMode[user])
        {
            _vsSoundManager.PlayTouch();
            BlockEffect(user);
            Correct(user, Block.Y);
            ClearPick(user);
        }
        else
        {
            var selectedCount = selectedBlockLists[user].Count;
            // First block of a chain. A Y completes a one-block chain immediately, another color
            // opens a chain and fixes linkBlock, and an item opens a chain that has no color yet.
            if (selectedCount == 1)
            {
                if (selectedBlockLists[user][0].type.Equals(Block.Y))
                {
                    linkBlock[user] = Block.Y;
                    FloorChange(Block.Y, user);
                    _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                    // A banned Y is still consumed, but its particles play with success set to
                    // false, InCorrect removes 10 HP, and no score is granted.
                    if (_vsManager.banBlock[user] != linkBlock[user])
                    {
                        _vsSoundManager.PlayTouch();
                        BlockEffect(user);
                        Correct(user, linkBlock[user]);
                        ClearPick(user);
                    }
                    else
                    {
                        BlockEffect(user, false);
                        InCorrect(user, 10);
                        ClearPick(user);
                    }
                }
                else if (selectedBlockLists[user][0].type.ToString().Contains("ITEM") == false)
                {
                    // A banned color may still start a chain; only the sound differs here. The
                    // penalty is applied when the chain completes.
                    if (_vsManager.banBlock[user] != selectedBlockLists[user][0].type)
                    {
                        _vsSoundManager.PlayTouch();
                    }
                    else
                    {
                        _vsSoundManager.PlayBanTouch();
                    }
                    var temp = selectedBlockLists[user][0].type;
                    linkBlock[user] = temp;
                    FloorChange(temp, user);
                    _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                    // The select material marks the block as held until the chain completes or
                    // CancelPick restores its color.
                    selectedBlockLists[user][0].blockChildRenderer.material = materialSelect;
                }
                else
                {
                    // With an item first, linkBlock stays NONE and the floor shows the neutral
                    // effect until a color block follows.
                    clickItem[user] = true;
                    _vsSoundManager.PlayTouch();
                    selectedBlockLists[user][0].blockChildRenderer.material = materialSelect;
                    linkBlock[user] = Block.NONE;
                    FloorChange(Block.NONE, user);
                }
            }
            else if (selectedCount == 2)
            {
                // Second block, no item yet. A block matching linkBlock either completes the chain
                // (for R) or keeps it open; an item joins and counts as the second block; anything
                // else breaks the chain.
                if (!clickItem[user])
                {
                    // Example: R followed by R completes an R chain, while G followed by G stays
                    // open and waits for a third G.
                    if (selectedBlockLists[user][1].type.Equals(linkBlock[user]))
                    {
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.R)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][1].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[user][1].type.ToString().Contains("ITEM"))
                    {
                        // The item fills the second slot. An R chain therefore completes now with
                        // the item included, while a G or B chain stays open.
                        clickItem[user] = true;
                        if (linkBlock[user] == Block.R)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][1].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else
                    {
                        // On a mismatch the player loses 10 HP and the old chain is restored and
                        // released. The same click is then replayed through InBlock, so the
                        // clicked block starts a new chain; for example, G then R leaves R as the
                        // start of a new chain. The replay checks timing again, so it can itself
                        // count as a miss.
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                }
                else
                {
                    // An item is already held, so this second block sets the chain color. An R
                    // completes item plus R at once, while G or B opens a longer chain.
                    if (selectedBlockLists[user][1].type.Equals(Block.R) || selectedBlockLists[user][1].type.Equals(Block.G) || selectedBlockLists[user][1].type.Equals(Block.B))
                    {
                        var temp = selectedBlockLists[user][1].type;
                        linkBlock[user] = temp;
                        FloorChange(temp, user);
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.R)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user] || _vsManager.feverMode[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][1].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][1].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[user][1].type.Equals(Block.Y))
                    {
                        // A Y after an item breaks the chain, because a Y chain is only one block
                        // long; the click is then replayed as a new start.
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                    else
                    {
                        // Any other type is taken out of the selection and made clickable again,
                        // with no penalty.
                        selectedBlockLists[user][1].blockCollider.enabled = true;
                        selectedBlockLists[user][1].selected = false;
                        selectedBlockLists[user].RemoveAt(1);
                    }
                }
            }
            else if (selectedCount == 3)
            {
                // Third block, no item yet. Only a G or B chain can still be open here, because Y
                // and R chains complete earlier. A match completes a G chain and keeps a B chain
                // open; an item fills the third slot in the same way.
                if (!clickItem[user])
                {
                    if (selectedBlockLists[user][2].type.Equals(linkBlock[user]))
                    {
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.G)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][2].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[user][2].type.ToString().Contains("ITEM"))
                    {
                        clickItem[user] = true;
                        if (linkBlock[user] == Block.G)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][2].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else
                    {
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                }
                else
                {
                    // An item is already held, so the third block must be G or B, and linkBlock is
                    // set from this block. A G completes the chain now, and a B keeps it open for
                    // a fourth block.
                    if (selectedBlockLists[user][2].type.Equals(Block.G) || selectedBlockLists[user][2].type.Equals(Block.B))
                    {
                        var temp = selectedBlockLists[user][2].type;
                        linkBlock[user] = temp;
                        FloorChange(temp, user);
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.G)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user] || _vsManager.feverMode[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            if (_vsManager.banBlock[user] != selectedBlockLists[user][2].type)
                            {
                                _vsSoundManager.PlayTouch();
                            }
                            else
                            {
                                _vsSoundManager.PlayBanTouch();
                            }
                            selectedBlockLists[user][2].blockChildRenderer.material = materialSelect;
                        }
                    }
                    else if (selectedBlockLists[user][2].type.Equals(Block.Y) || selectedBlockLists[user][2].type.Equals(Block.R))
                    {
                        // A Y or R cannot extend a three-block chain. The chain breaks, 10 HP is
                        // lost, and the click is replayed as a new start.
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                    else
                    {
                        selectedBlockLists[user][2].blockCollider.enabled = true;
                        selectedBlockLists[user][2].selected = false;
                        selectedBlockLists[user].RemoveAt(2);
                    }
                }
            }
            else if (selectedCount == 4)
            {
                // Fourth block, no item. Only a B chain reaches this point, and a matching B
                // completes it. An item in the fourth slot also completes a B chain, but with any
                // other link color it breaks the chain and the click is replayed.
                if (!clickItem[user])
                {
                    if (selectedBlockLists[user][3].type.Equals(linkBlock[user]))
                    {
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.B)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user] || _vsManager.feverMode[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                    }
                    else if (selectedBlockLists[user][3].type.ToString().Contains("ITEM"))
                    {
                        clickItem[user] = true;
                        if (linkBlock[user] == Block.B)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            InCorrect(user, 10);
                            CancelPick(user);
                            InBlock(user, sBlock);
                        }
                    }
                    else
                    {
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                }
                else
                {
                    // An item is held, so only B can finish a four-block chain. Y, R or G break
                    // the chain, and any other type is dropped from the selection without a
                    // penalty.
                    if (selectedBlockLists[user][3].type.Equals(Block.B))
                    {
                        var temp = selectedBlockLists[user][3].type;
                        linkBlock[user] = temp;
                        FloorChange(temp, user);
                        _vsManager.ChangeMovingNoteColor(linkBlock[user]);
                        if (linkBlock[user] == Block.B)
                        {
                            if (_vsManager.banBlock[user] != linkBlock[user] || _vsManager.feverMode[user])
                            {
                                _vsSoundManager.PlayTouch();
                                BlockEffect(user);
                                Correct(user, linkBlock[user]);
                                ClearPick(user);
                            }
                            else
                            {
                                BlockEffect(user, false);
                                InCorrect(user, 10);
                                ClearPick(user);
                            }
                        }
                        else
                        {
                            InCorrect(user, 10);
                            CancelPick(user);
                            InBlock(user, sBlock);
                        }
                    }
                    else if (selectedBlockLists[user][3].type.Equals(Block.Y) || selectedBlockLists[user][3].type.Equals(Block.R) || selectedBlockLists[user][3].type.Equals(Block.G))
                    {
                        InCorrect(user, 10);
                        CancelPick(user);
                        InBlock(user, sBlock);
                    }
                    else
                    {
                        selectedBlockLists[user][3].blockCollider.enabled = true;
                        selectedBlockLists[user][3].selected = false;
                        selectedBlockLists[user].RemoveAt(3);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shows the floor effect for one color. Slot 0 is for NONE or any value that is not a color,
    /// and slots 1 to 4 are for Y, R, G and B; exactly one slot plays at a time. User 0 uses
    /// floorParicle1, and any other user value uses floorParicle2.
    /// </summary>
    public void FloorChange(Block block, int user = 0)
    {
        if(user == 0)
        {
            switch (block)
            {
                case Block.Y:
                    _vsManager.floorParicle1[0].Stop();
                    _vsManager.floorParicle1[1].Play();
                    _vsManager.floorParicle1[2].Stop();
                    _vsManager.floorParicle1[3].Stop();
                    _vsManager.floorParicle1[4].Stop();
                    break;
                case Block.R:
                    _vsManager.floorParicle1[0].Stop();
                    _vsManager.floorParicle1[1].Stop();
                    _vsManager.floorParicle1[2].Play();
                    _vsManager.floorParicle1[3].Stop();
                    _vsManager.floorParicle1[4].Stop();
                    break;
                case Block.G:
                    _vsManager.floorParicle1[0].Stop();
                    _vsManager.floorParicle1[1].Stop();
                    _vsManager.floorParicle1[2].Stop();
                    _vsManager.floorParicle1[3].Play();
                    _vsManager.floorParicle1[4].Stop();
                    break;
                case Block.B:
                    _vsManager.floorParicle1[0].Stop();
                    _vsManager.floorParicle1[1].Stop();
                    _vsManager.floorParicle1[2].Stop();
                    _vsManager.floorParicle1[3].Stop();
                    _vsManager.floorParicle1[4].Play();
                    break;
                default:
                    _vsManager.floorParicle1[0].Play();
                    _vsManager.floorParicle1[1].Stop();
                    _vsManager.floorParicle1[2].Stop();
                    _vsManager.floorParicle1[3].Stop();
                    _vsManager.floorParicle1[4].Stop();
                    break;
            }
        }
        else
        {
            switch (block)
            {
                case Block.Y:
                    _vsManager.floorParicle2[0].Stop();
                    _vsManager.floorParicle2[1].Play();
                    _vsManager.floorParicle2[2].Stop();
                    _vsManager.floorParicle2[3].Stop();
                    _vsManager.floorParicle2[4].Stop();
                    break;
                case Block.R:
                    _vsManager.floorParicle2[0].Stop();
                    _vsManager.floorParicle2[1].Stop();
                    _vsManager.floorParicle2[2].Play();
                    _vsManager.floorParicle2[3].Stop();
                    _vsManager.floorParicle2[4].Stop();
                    break;
                case Block.G:
                    _vsManager.floorParicle2[0].Stop();
                    _vsManager.floorParicle2[1].Stop();
                    _vsManager.floorParicle2[2].Stop();
                    _vsManager.floorParicle2[3].Play();
                    _vsManager.floorParicle2[4].Stop();
                    break;
                case Block.B:
                    _vsManager.floorParicle2[0].Stop();
                    _vsManager.floorParicle2[1].Stop();
                    _vsManager.floorParicle2[2].Stop();
                    _vsManager.floorParicle2[3].Stop();
                    _vsManager.floorParicle2[4].Play();
                    break;
                default:
                    _vsManager.floorParicle2[0].Play();
                    _vsManager.floorParicle2[1].Stop();
                    _vsManager.floorParicle2[2].Stop();
                    _vsManager.floorParicle2[3].Stop();
                    _vsManager.floorParicle2[4].Stop();
                    break;

            }
        }
    }
    /// <summary>
    /// Plays one pooled burst at pos: the slot is stopped, moved and played again. The ring index
    /// then advances and wraps at the list length, so with ten slots the eleventh call reuses slot
    /// 0. Any block value other than the four colors uses the item ring.
    /// </summary>
    public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
    {
        switch (block)
        {
            case Block.Y:
                yParticleLists[yParticleIndex].Stop();
                yParticleTransformLists[yParticleIndex].position = pos;
                yParticleLists[yParticleIndex].Play();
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
    /// Plays a burst at each selected block's current position. When success is true and the player
    /// is not in fever, items also trigger their ability in ItemManager and flash the matching
    /// itemEffect slot. It must run before ClearPick, which empties the selection and moves the
    /// blocks away.
    /// </summary>
    private void BlockEffect(int user, bool success = true)
    {
        for (int i = 0; i < selectedBlockLists[user].Count; i++)
        {
            // Flash slots by item: Aries 0, Gemini 1, Cancer 2, Leo 3, Libra 4, Scorpius 5,
            // Sagittarius 6, Capricornus 7, Aquarius 8. Taurus, Virgo and Pisces only get the
            // burst in this method.
            switch (selectedBlockLists[user][i].type)
            {
                case Block.Y:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.Y);
                    break;
                case Block.R:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.R);
                    break;
                case Block.G:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.G);
                    break;
                case Block.B:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.B);
                    break;
                case Block.ITEM_ARIES:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])// 피버모드가 아닌경우만
                    {
                        // Aries, Cancer, Scorpius and Capricornus receive the item block's "x:y:z"
                        // name, which tells ItemManager which cell the item occupied.
                        _itemManager.Aries(selectedBlockLists[user][i].name, user);
                        if(user == 0)
                        {
                            // Same flash pattern as the shield. Running tweens are killed and the
                            // scale reset, the image fades in over 0.2 s, then fades out and
                            // scales to 2 after 0.2 s (0.3 s for the inner image), hiding itself
                            // and resetting its scale at the end.
                            _vsManager.itemEffect1[0].DOKill();
                            _vsManager.itemInEffect1[0].DOKill();
                            _vsManager.itemEffect1[0].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[0].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[0].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[0].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[0].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[0].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[0].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[0].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[0].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[0].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[0].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[0].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[0].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[0].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[0].DOKill();
                            _vsManager.itemInEffect2[0].DOKill();
                            _vsManager.itemEffect2[0].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[0].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[0].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[0].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[0].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[0].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[0].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[0].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[0].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[0].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[0].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[0].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[0].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[0].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_TAURUS:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    break;
                case Block.ITEM_GEMINI:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        // Gemini, Leo and Aquarius pass only the player index to ItemManager.
                        _itemManager.Gemini(user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[1].DOKill();
                            _vsManager.itemInEffect1[1].DOKill();
                            _vsManager.itemEffect1[1].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[1].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[1].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[1].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[1].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[1].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[1].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[1].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[1].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[1].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[1].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[1].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[1].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[1].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[1].DOKill();
                            _vsManager.itemInEffect2[1].DOKill();
                            _vsManager.itemEffect2[1].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[1].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[1].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[1].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[1].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[1].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[1].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[1].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[1].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[1].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[1].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[1].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[1].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[1].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_CANCER:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        _itemManager.Cancer(selectedBlockLists[user][i].name, user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[2].DOKill();
                            _vsManager.itemInEffect1[2].DOKill();
                            _vsManager.itemEffect1[2].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[2].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[2].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[2].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[2].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[2].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[2].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[2].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[2].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[2].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[2].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[2].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[2].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[2].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[2].DOKill();
                            _vsManager.itemInEffect2[2].DOKill();
                            _vsManager.itemEffect2[2].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[2].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[2].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[2].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[2].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[2].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[2].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[2].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[2].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[2].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[2].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[2].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[2].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[2].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_LEO:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        _itemManager.Leo(user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[3].DOKill();
                            _vsManager.itemInEffect1[3].DOKill();
                            _vsManager.itemEffect1[3].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[3].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[3].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[3].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[3].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[3].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[3].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[3].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[3].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[3].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[3].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[3].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[3].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[3].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[3].DOKill();
                            _vsManager.itemInEffect2[3].DOKill();
                            _vsManager.itemEffect2[3].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[3].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[3].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[3].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[3].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[3].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[3].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[3].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[3].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[3].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[3].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[3].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[3].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[3].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_VIRGO:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    break;
                case Block.ITEM_LIBRA:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        // Libra and Sagittarius receive linkBlock, the chain color, which is still
                        // set at this point because ClearPick runs after BlockEffect.
                        _itemManager.Libra(linkBlock[user], user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[4].DOKill();
                            _vsManager.itemInEffect1[4].DOKill();
                            _vsManager.itemEffect1[4].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[4].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[4].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[4].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[4].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[4].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[4].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[4].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[4].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[4].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[4].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[4].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[4].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[4].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[4].DOKill();
                            _vsManager.itemInEffect2[4].DOKill();
                            _vsManager.itemEffect2[4].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[4].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[4].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[4].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[4].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[4].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[4].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[4].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[4].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[4].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[4].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[4].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[4].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[4].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                // A Scorpius block can reach ItemManager.Scorpius twice: once when it finishes
                // growing in BlockDefine, and again here when it is consumed in a successful
                // chain.
                case Block.ITEM_SCORPIUS:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        _itemManager.Scorpius(selectedBlockLists[user][i].name, user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[5].DOKill();
                            _vsManager.itemInEffect1[5].DOKill();
                            _vsManager.itemEffect1[5].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[5].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[5].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[5].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[5].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[5].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[5].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[5].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[5].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[5].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[5].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[5].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[5].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[5].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[5].DOKill();
                            _vsManager.itemInEffect2[5].DOKill();
                            _vsManager.itemEffect2[5].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[5].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[5].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[5].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[5].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[5].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[5].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[5].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[5].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[5].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[5].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[5].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[5].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[5].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_SAGITTARIUS:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    // Sagittarius is called only when success is true and the player is not in
                    // fever, and the flash plays only if that call returns true.
                    if (success && !_vsManager.feverMode[user] && _itemManager.Sagittarius(linkBlock[user], user))
                    {
                        if(user == 0)
                        {
                            _vsManager.itemEffect1[6].DOKill();
                            _vsManager.itemInEffect1[6].DOKill();
                            _vsManager.itemEffect1[6].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[6].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[6].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[6].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[6].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[6].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[6].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[6].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[6].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[6].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[6].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[6].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[6].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[6].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[6].DOKill();
                            _vsManager.itemInEffect2[6].DOKill();
                            _vsManager.itemEffect2[6].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[6].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[6].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[6].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[6].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[6].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[6].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[6].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[6].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[6].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[6].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[6].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[6].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[6].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_CAPRICORNUS:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        _itemManager.Capricornus(selectedBlockLists[user][i].name, user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[7].DOKill();
                            _vsManager.itemInEffect1[7].DOKill();
                            _vsManager.itemEffect1[7].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[7].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[7].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[7].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[7].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[7].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[7].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[7].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[7].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[7].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[7].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[7].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[7].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[7].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[7].DOKill();
                            _vsManager.itemInEffect2[7].DOKill();
                            _vsManager.itemEffect2[7].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[7].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[7].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[7].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[7].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[7].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[7].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[7].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[7].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[7].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[7].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[7].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[7].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[7].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_AQUARIUS:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    if (success && !_vsManager.feverMode[user])
                    {
                        _itemManager.Aquarius(user);
                        if (user == 0)
                        {
                            _vsManager.itemEffect1[8].DOKill();
                            _vsManager.itemInEffect1[8].DOKill();
                            _vsManager.itemEffect1[8].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect1[8].transform.localScale = Vector3.one;
                            _vsManager.itemEffect1[8].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect1[8].gameObject.SetActive(true); });
                            _vsManager.itemEffect1[8].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[8].gameObject.SetActive(false); });
                            _vsManager.itemEffect1[8].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect1[8].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect1[8].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect1[8].gameObject.SetActive(true); });
                            _vsManager.itemInEffect1[8].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[8].gameObject.SetActive(false); });
                            _vsManager.itemInEffect1[8].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect1[8].transform.localScale = Vector3.one; });
                        }
                        else
                        {
                            _vsManager.itemEffect2[8].DOKill();
                            _vsManager.itemInEffect2[8].DOKill();
                            _vsManager.itemEffect2[8].transform.localScale = Vector3.one;
                            _vsManager.itemInEffect2[8].transform.localScale = Vector3.one;
                            _vsManager.itemEffect2[8].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemEffect2[8].gameObject.SetActive(true); });
                            _vsManager.itemEffect2[8].DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[8].gameObject.SetActive(false); });
                            _vsManager.itemEffect2[8].transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.itemEffect2[8].transform.localScale = Vector3.one; });

                            _vsManager.itemInEffect2[8].DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.itemInEffect2[8].gameObject.SetActive(true); });
                            _vsManager.itemInEffect2[8].DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[8].gameObject.SetActive(false); });
                            _vsManager.itemInEffect2[8].transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.itemInEffect2[8].transform.localScale = Vector3.one; });
                        }
                    }
                    break;
                case Block.ITEM_PISCES:
                    ParticleEffect(selectedBlockLists[user][i].blockTransform.position, Block.NONE);
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Scores one completed chain for the given block value. In normal play it grows the combo,
    /// changes HP, adds score and coins, feeds the fever gauge and plays the combo effect. In fever
    /// it uses a fixed multiplier and advances VSManager's fever counter instead.
    /// </summary>
    private void Correct(int user, Block block)
    {
        _vsSoundManager.PlayCorrect();
        int blockIndex;
        int reductionHp;
        int increaseScore;
        int increaseCoin;
        // Only single-letter names are colors. Their enum value minus one picks the column, so a
        // color whose value is 3 reads index 2: 13 HP, 30 score and 5 coins. Items and any other
        // multi-letter name use column 0.
        if (block.ToString().Length == 1)
        {
            blockIndex = (int)block - 1;
            reductionHp = blockHp[blockIndex];
            increaseScore = blockScore[blockIndex];
            increaseCoin = blockCoin[blockIndex];
        }
        else
        {
            reductionHp = blockHp[0];
            increaseScore = blockScore[0];
            increaseCoin = blockCoin[0];
        }
        if (!_vsManager.feverMode[user])
        {
            // The combo grows before scoring, so the first chain in a run scores ×1. A base of 20
            // on the third chain in a row with a rate of 1.5 gives round(20 × 3 × 1.5) = 90.
            combo[user].Add(block);
            _vsManager.HpIncrease(user, reductionHp);
            _vsManager.score[user] += Mathf.RoundToInt(increaseScore * combo[user].Count * _vsManager.totalScorePlusRate[user]);
            // The label combines the localized "Score" string for the current countryIndex with
            // the new total.
            _vsManager.scoreText[user].text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _vsManager.score[user]);
            _vsManager.rewardCoin[user] += Mathf.RoundToInt(increaseCoin * _vsManager.totalCoinPlusRate[user]);
            // Only non-fever chains feed the fever gauge, passing the chain color and an amount of
            // 1.
            _vsManager.FeverAdd(user, block, 1);
            _vsManager.ComboEffect(user);
        }
        else
        {
            _vsManager.HpIncrease(user, reductionHp);
            // In fever the multiplier is a flat 3 instead of the combo length, and the combo list
            // is left untouched.
            _vsManager.score[user] += Mathf.RoundToInt(increaseScore * 3 * _vsManager.totalScorePlusRate[user]);
            _vsManager.scoreText[user].text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _vsManager.score[user]);
            _vsManager.rewardCoin[user] += Mathf.RoundToInt(increaseCoin * _vsManager.totalCoinPlusRate[user]);
            _vsManager.feverCombo[user]++;
            _vsManager.FeverEffect(user);
        }
    }
    /// <summary>
    /// Penalty for a wrong or banned chain. The combo resets, and a shield is spent or fever
    /// cleared just as for a timing miss in InBlock. Unlike a miss, it always calls
    /// HpDecrease(value) and IncorrectEffect, even when a shield was used.
    /// </summary>
    private void InCorrect(int user, int value = 10)
    {
        combo[user].Clear();
        // Mirrors the shield path in InBlock: the count is decremented first, and the icon at the
        // new count turns gray.
        if(_vsManager.feverShieldCount[user] > 0 && feverCombo[user].Count > 0)
        {
            if (user == 0)
            {
                _vsSoundManager.PlayShield();
                _vsManager.feverShieldCount[user]--;
                _vsManager.feverShield1[_vsManager.feverShieldCount[user]].DOColor(_manager.colorGray, 0.3f);
                _vsManager.feverShieldEffect1.DOKill();
                _vsManager.feverShieldEffectIn1.DOKill();
                _vsManager.feverShieldEffect1.transform.localScale = Vector3.one;
                _vsManager.feverShieldEffectIn1.transform.localScale = Vector3.one;
                _vsManager.feverShieldEffect1.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffect1.gameObject.SetActive(true); });
                _vsManager.feverShieldEffect1.DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect1.gameObject.SetActive(false); });
                _vsManager.feverShieldEffect1.transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect1.transform.localScale = Vector3.one; });

                _vsManager.feverShieldEffectIn1.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffectIn1.gameObject.SetActive(true); });
                _vsManager.feverShieldEffectIn1.DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn1.gameObject.SetActive(false); });
                _vsManager.feverShieldEffectIn1.transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn1.transform.localScale = Vector3.one; });
            }
            else
            {
                _vsSoundManager.PlayShield();
                _vsManager.feverShieldCount[user]--;
                _vsManager.feverShield2[_vsManager.feverShieldCount[user]].DOColor(_manager.colorGray, 0.3f);
                _vsManager.feverShieldEffect2.DOKill();
                _vsManager.feverShieldEffectIn2.DOKill();
                _vsManager.feverShieldEffect2.transform.localScale = Vector3.one;
                _vsManager.feverShieldEffectIn2.transform.localScale = Vector3.one;
                _vsManager.feverShieldEffect2.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffect2.gameObject.SetActive(true); });
                _vsManager.feverShieldEffect2.DOFade(0.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect2.gameObject.SetActive(false); });
                _vsManager.feverShieldEffect2.transform.DOScale(2.0f, 0.2f).SetDelay(0.2f).OnComplete(() => { _vsManager.feverShieldEffect2.transform.localScale = Vector3.one; });

                _vsManager.feverShieldEffectIn2.DOFade(1.0f, 0.2f).OnStart(() => { _vsManager.feverShieldEffectIn2.gameObject.SetActive(true); });
                _vsManager.feverShieldEffectIn2.DOFade(0.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn2.gameObject.SetActive(false); });
                _vsManager.feverShieldEffectIn2.transform.DOScale(2.0f, 0.2f).SetDelay(0.3f).OnComplete(() => { _vsManager.feverShieldEffectIn2.transform.localScale = Vector3.one; });
            }
        }
        else
        {
            _vsSoundManager.PlayIncorrect();
            _vsManager.FeverClear(user, false);
        }
        _vsManager.HpDecrease(user, value);
        _vsManager.IncorrectEffect(user);
    }
    /// <summary>
    /// Consumes the chain. Each selected block leaves its color list and workBlockLists, is reset
    /// to NONE and "ready", hidden, its collider turned off, parked, and returned to
    /// restBlockLists. The chain state is then reset, and VSManager.FeverCheck runs after Correct
    /// has updated the scores.
    /// </summary>
    private void ClearPick(int user)
    {
        for (int i = 0; i < selectedBlockLists[user].Count; i++)
        {
            switch (selectedBlockLists[user][i].type)
            {
                case Block.Y:
                    yBlockLists[user].Remove(selectedBlockLists[user][i]);
                    break;
                case Block.R:
                    rBlockLists[user].Remove(selectedBlockLists[user][i]);
                    break;
                case Block.G:
                    gBlockLists[user].Remove(selectedBlockLists[user][i]);
                    break;
                case Block.B:
                    bBlockLists[user].Remove(selectedBlockLists[user][i]);
                    break;
            }
            selectedBlockLists[user][i].type = Block.NONE;
            selectedBlockLists[user][i].blockTransform.tag = "ready";
            // Moves the consumed block to the parking spot. The next BlockDefine sets its
            // localPosition again, so this spot does not affect the next spawn.
            selectedBlockLists[user][i].blockTransform.position = _basePos[0];
            selectedBlockLists[user][i].blockCollider.enabled = false;
            selectedBlockLists[user][i].selected = false;
            // The block is added to the rest pool before it leaves the work list. Both lists hold
            // the same reference, so the order of these two calls does not change the result.
            restBlockLists[user].Add(selectedBlockLists[user][i]);
            workBlockLists[user].Remove(selectedBlockLists[user][i]);
            selectedBlockLists[user][i].blockRenderer.enabled = false;
            selectedBlockLists[user][i].blockChildRenderer.enabled = false;
        }
        // The list is cleared only after the loop, so the loop's Count stays stable while
        // iterating.
        selectedBlockLists[user].Clear();
        clickItem[user] = false;
        linkBlock[user] = Block.NONE;
        
        _vsManager.FeverCheck(user);
    }
    /// <summary>
    /// Undoes an unfinished chain without consuming any block. Each selected block gets its inner
    /// material back (the ban version if its color is banned now) and becomes clickable again. The
    /// blocks stay in workBlockLists and in their color lists, and the floor returns to neutral.
    /// </summary>
    private void CancelPick(int user)
    {
        // Caches Count once. Nothing inside the loop changes the list, which is cleared after the
        // loop.
        var size = selectedBlockLists[user].Count;
        for (int i = 0; i < size; i++)
        {

            switch (selectedBlockLists[user][i].type)
            {
                case Block.Y:
                    if (_vsManager.banBlock[user] != Block.Y)
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialIn[0];
                    }
                    else
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialInBan[0];
                    }
                    break;
                case Block.R:
                    if (_vsManager.banBlock[user] != Block.R)
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialIn[1];
                    }
                    else
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialInBan[1];
                    }
                    break;
                case Block.G:
                    if (_vsManager.banBlock[user] != Block.G)
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialIn[2];
                    }
                    else
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialInBan[2];
                    }
                    break;
                case Block.B:
                    if (_vsManager.banBlock[user] != Block.B)
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialIn[3];
                    }
                    else
                    {
                        selectedBlockLists[user][i].blockChildRenderer.material = blockMaterialInBan[3];
                    }
                    break;
                // Item indices here are fixed in zodiac order 0..11. They must agree with the
                // itemIndex BlockDefine used, or a cancelled item will change its look.
                case Block.ITEM_ARIES:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[0];
                    break;
                case Block.ITEM_TAURUS:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[1];
                    break;
                case Block.ITEM_GEMINI:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[2];
                    break;
                case Block.ITEM_CANCER:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[3];
                    break;
                case Block.ITEM_LEO:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[4];
                    break;
                case Block.ITEM_VIRGO:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[5];
                    break;
                case Block.ITEM_LIBRA:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[6];
                    break;
                case Block.ITEM_SCORPIUS:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[7];
                    break;
                case Block.ITEM_SAGITTARIUS:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[8];
                    break;
                case Block.ITEM_CAPRICORNUS:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[9];
                    break;
                case Block.ITEM_AQUARIUS:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[10];
                    break;
                case Block.ITEM_PISCES:
                    selectedBlockLists[user][i].blockChildRenderer.material = itemMaterialIn[11];
                    break;
            }
            selectedBlockLists[user][i].blockCollider.enabled = true;
            selectedBlockLists[user][i].selected = false;
        }
        selectedBlockLists[user].Clear();
        clickItem[user] = false;
        linkBlock[user] = Block.NONE;

        FloorChange(Block.NONE, user);
    }
    /// <summary>
    /// Reverses the index decoding from Awake for a centered local position by adding _gridCenter
    /// back to x and z. With a size of 4, local (-1.5, 2, 0.5) gives 0 × 4 + 2 + 2 × 16 = 34, the
    /// index of cell "0:2:2".
    /// </summary>
    private int GetBlockNumber(Vector3 pos)
    {
        return (int)((pos.x + _gridCenter) * (int)_gridSize + (pos.z + _gridCenter) + pos.y * (int)_layerBlockNum);
    }
    /// <summary>
    /// Builds an "x:y:z" name from a position, using the floor of _gridCenter (1 for a size of 4)
    /// as the offset. Each axis is rounded with Mathf.RoundToInt, which rounds a half to the
    /// nearest even integer.
    /// </summary>
    private string GetBlockName(Vector3 pos)
    {
        return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" + Mathf.RoundToInt(pos.y) + ":" + Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
    }
    /// <summary>
    /// Unites the letters of two Block values, with NONE acting as the identity. Otherwise each
    /// character of each name is parsed as a single-letter member, duplicates are dropped, the set
    /// is sorted by enum value, and the joined letters are parsed back. Every character must name a
    /// member and the result must exist as a member, or Enum.Parse throws. For letters X and Z with
    /// X lower in value, both argument orders give the member named XZ.
    /// </summary>
    public Block BlockAdd(Block A, Block B)
    {
        if (A == Block.NONE)
        {
            return B;
        }
        else if (B == Block.NONE)
        {
            return A;
        }
        else
        {
            Block temp;
            var stringA = A.ToString();
            var stringB = B.ToString();
            List<Block> list = new List<Block>();
            for (int i = 0; i < stringA.Length; i++)
            {
                Block temps = (Block)Enum.Parse(typeof(Block), stringA.Substring(i, 1));
                if (!list.Contains(temps))
                {
                    list.Add(temps);
                }
            }
            for (int i = 0; i < stringB.Length; i++)
            {
                Block temps = (Block)Enum.Parse(typeof(Block), stringB.Substring(i, 1));
                if (!list.Contains(temps))
                {
                    list.Add(temps);
                }
            }
            // Sorting uses the underlying values, not the alphabet, so the spelling of a combined
            // name always follows enum order.
            list.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i].ToString());
            }
            temp = (Block)Enum.Parse(typeof(Block), sb.ToString());
            return temp;
        }
    }
    /// <summary>
    /// Three-argument version. Any NONE argument reduces the call to the two-argument form;
    /// otherwise it takes the same union of letters over all three values.
    /// </summary>
    public Block BlockAdd(Block A, Block B, Block C)
    {
        if (A == Block.NONE)
        {
            return BlockAdd(B, C);
        }
        else if (B == Block.NONE)
        {
            return BlockAdd(A, C);
        }
        else if (C == Block.NONE)
        {
            return BlockAdd(A, B);
        }
        else
        {
            Block temp;
            var stringA = A.ToString();
            var stringB = B.ToString();
            var stringC = C.ToString();
            List<Block> list = new List<Block>();
            for (int i = 0; i < stringA.Length; i++)
            {
                Block temps = (Block)Enum.Parse(typeof(Block), stringA.Substring(i, 1));
                if (!list.Contains(temps))
                {
                    list.Add(temps);
                }
            }
            for (int i = 0; i < stringB.Length; i++)
            {
                Block temps = (Block)Enum.Parse(typeof(Block), stringB.Substring(i, 1));
                if (!list.Contains(temps))
                {
                    list.Add(temps);
                }
            }
            for (int i = 0; i < stringC.Length; i++)
            {
                Block temps = (Block)Enum.Parse(typeof(Block), stringC.Substring(i, 1));
                if (!list.Contains(temps))
                {
                    list.Add(temps);
                }
            }
            list.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i].ToString());
            }
            temp = (Block)Enum.Parse(typeof(Block), sb.ToString());
            return temp;
        }
    }
    /// <summary>
    /// Removes B's letters from A. A NONE for A returns NONE, letters of B that are not in A are
    /// ignored, and an empty remainder also returns NONE. For example, removing X from the member
    /// XZ leaves Z.
    /// </summary>
    public Block BlockRemove(Block A, Block B)
    {
        if (A.Equals(Block.NONE)) return Block.NONE;
        Block temp;
        var stringA = A.ToString();
        var stringB = B.ToString();
        List<Block> list = new List<Block>();
        for (int i = 0; i < stringA.Length; i++)
        {
            Block temps = (Block)Enum.Parse(typeof(Block), stringA.Substring(i, 1));
            if (!list.Contains(temps))
            {
                list.Add(temps);
            }
        }
        for (int i = 0; i < stringB.Length; i++)
        {
            Block temps = (Block)Enum.Parse(typeof(Block), stringB.Substring(i, 1));
            // List.Remove drops a single occurrence, which is enough because duplicates were
            // filtered out while the list was built from A.
            if (list.Contains(temps))
            {
                list.Remove(temps);
            }
        }
        list.Sort();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < list.Count; i++)
        {
            sb.Append(list[i].ToString());
        }
        // Checked before parsing because Enum.Parse rejects an empty string.
        if (sb.Length == 0) return Block.NONE;
        temp = (Block)Enum.Parse(typeof(Block), sb.ToString());
        return temp;
    }
}
