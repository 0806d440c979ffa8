/*
 * Runs the block grid of a beat-timed puzzle round. Awake builds a 3D grid of pooled blocks and
 * five pooled explosions per kind; Starter then starts the music and a spawner that takes a random
 * block from restBlockLists once per beat (every 0.1 s in fever), colours it as a colour or item
 * block and raises it into its cell. Taps enter through InBlock, which accepts a tap only when a
 * pair of moving notes is close enough. BlockInsert then grows a chain in selectedBlockLists. A
 * finished chain runs through BlockEffect, Correct or InCorrect, and ClearPick, which returns its
 * blocks to the rest pool; a broken chain runs through CancelPick.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;
using System;

/// <summary>
/// Singleton component. Awake only builds the grid and the pools, and the manager references are
/// fetched in Start, so the other singletons must exist by the first frame.
/// </summary>
public class GameBlockManager : Singleton<GameBlockManager>
{
	#region Declaration
	/// <summary>
	/// Cached in Start, not Awake, so code that runs before Start must not use these four
	/// references.
	/// </summary>
	private Manager _manager;
	private ItemManager _itemManager;
	private GameManager _gameManager;
	private GameSoundManager _gameSoundManager;

	/// <summary>
	/// Offset between array indexes and local positions, equal to (gridSize - 1) / 2. For a 5-wide
	/// grid it is 2, so indexes 0..4 map to local -2..2.
	/// </summary>
	private ObscuredFloat _gridCenter;

	/// <summary>
	/// Width and depth of the grid, in cells. It is read only in Awake to size blocks, so changing
	/// it later does not resize the array. The values 3 and 4 pick their own camera framing; any
	/// other value uses the widest one.
	/// </summary>
	public ObscuredInt _gridSize = 5;
	/// <summary>
	/// Number of vertical layers. Block y indexes run from 0 to this minus one and are used
	/// directly as the local height a block rises to.
	/// </summary>
	public ObscuredInt _gridLayerSize = 5;
	/// <summary>
	/// Cells per layer (gridSize squared) and cells in the whole grid; with the defaults these are
	/// 25 and 125.
	/// </summary>
	private ObscuredInt _layerBlockNum;
	private ObscuredInt _totalBlockNum;
	
	/// <summary>
	/// Parent of every spawned block. Awake positions it at the grid center.
	/// </summary>
	public Transform blockSet;
	/// <summary>
	/// Parent of the pooled explosion instances.
	/// </summary>
	public Transform particles;
	public GameObject explosionYellow;
	public GameObject explosionRed;
	public GameObject explosionGreen;
	public GameObject explosionBlue;
	public GameObject explosionItem;
	public GameObject rawBlock;
	/// <summary>
	/// Inner material shown while a block is part of the chain in progress.
	/// </summary>
	public Material materialSelect;
	/// <summary>
	/// Indexed 0..3 for Y, R, G, B. The Ban arrays are used instead for the colour equal to
	/// _gameManager.banBlock.
	/// </summary>
	public Material[] blockMaterial;
	public Material[] blockMaterialIn;
	public Material[] blockMaterialBan;
	public Material[] blockMaterialInBan;
	public Material itemMaterial;
	/// <summary>
	/// BlockDefine indexes this array by item.itemIndex, while CancelPick uses fixed indexes 0..11
	/// in zodiac order, so both orders must agree.
	/// </summary>
	public Material[] itemMaterialIn;
	
	/// <summary>
	/// Parking spot below the board for blocks that are not in play, used at creation and again by
	/// ClearPick.
	/// </summary>
	private Vector3 _basePos = new Vector3(0, -30f, 0);
	/// <summary>
	/// Camera placement and orthographic size for 3-, 4- and larger grids, chosen in Awake.
	/// </summary>
	private Vector3[] cameraPosition = new Vector3[3]{new Vector3(-6f, 13, -6f), new Vector3(-6f, 14, -6f), new Vector3(-6f, 15, -6f)};
	private ObscuredFloat[] cameraSize = new ObscuredFloat[3]{5.6f, 6.8f, 8f};

	/// <summary>
	/// Per-colour rewards read by Correct. Each table must keep four entries in Y, R, G, B order.
	/// </summary>
	[NonSerialized]
	public readonly ObscuredInt[] blockHp = {4, 9, 14, 19};
	[NonSerialized]
	public readonly ObscuredInt[] blockScore = {10, 20, 30, 40};
	[NonSerialized]
	public readonly ObscuredInt[] blockCoin = {3, 4, 5, 6};
	/// <summary>
	/// Types of the chains cleared in a row outside fever. Correct multiplies the score by its
	/// count, and every miss or wrong chain clears it.
	/// </summary>
	[NonSerialized]
	public List<Block> combo = new List<Block>();
	/// <summary>
	/// Only its Count is read here: a value above zero lets a miss spend a fever shield instead of
	/// clearing fever.
	/// </summary>
	[NonSerialized]
	public List<Block> feverCombo = new List<Block>();
	
	/// <summary>
	/// Next pooled particle to reuse for each kind. ParticleEffect advances these round-robin and
	/// wraps to 0, so with five per kind the sixth burst reuses the first one.
	/// </summary>
	private int yParticleIndex = 0;
	private int rParticleIndex = 0;
	private int gParticleIndex = 0;
	private int bParticleIndex = 0;
	private int iParticleIndex = 0;
	
	/// <summary>
	/// Parallel lists: entry k of a ParticleSystem list and entry k of its Transform list belong to
	/// the same pooled object, because Awake fills them together.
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
	/// Hidden, unassigned blocks that BlockDefine may spawn. A block moves from rest, through
	/// rising, to work, then to selected, and ClearPick returns it to rest.
	/// </summary>
	[NonSerialized]
	public List<BlockComponents> restBlockLists = new List<BlockComponents>();
	/// <summary>
	/// Landed blocks that can be tapped. InBlock looks blocks up by name only here, so a block that
	/// is still rising is ignored.
	/// </summary>
	[NonSerialized]
	public List<BlockComponents> workBlockLists = new List<BlockComponents>();
	/// <summary>
	/// Chain being built. Its Count decides which branch BlockInsert takes.
	/// </summary>
	[NonSerialized]
	public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();
	
	/// <summary>
	/// Spawned colour blocks per colour. BlockDefine adds a block when it starts rising and
	/// ClearPick removes it; item blocks are kept in none of these lists.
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
	/// Every grid cell by [x, y, z] index, obstacles included. It is filled once in Awake.
	/// </summary>
	[NonSerialized]
	public BlockComponents[,,] blocks;
	private GameObject[] obstacleBlocks;
	/// <summary>
	/// Flat indexes of the cells held by obstacles, so Awake creates no block there.
	/// </summary>
	private List<int> obstacleBlockIndexList = new List<int>();
	/// <summary>
	/// True once an item block is in the current chain. While it is true, InBlock ignores further
	/// item taps and BlockInsert takes its item branches. ClearPick and CancelPick reset it.
	/// </summary>
	private ObscuredBool clickItem = false;
	
	/// <summary>
	/// Colour the current chain must continue with. It is Block.NONE when there is no chain or when
	/// the chain began with an item.
	/// </summary>
	public Block linkBlock;
	#endregion

	/// <summary>
	/// Builds everything that does not depend on other singletons: the grid array, the derived
	/// sizes, the camera framing, the obstacle entries, the block pool and the explosion pools.
	/// </summary>
	void Awake()
	{
		blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];
		// Float division keeps the half step for even sizes; for example, a 4-wide grid gives 1.5.
		_gridCenter = (_gridSize - 1) / 2f;
		_layerBlockNum = _gridSize * _gridSize;
		_totalBlockNum = _layerBlockNum * _gridLayerSize;

		// Offsets the parent by the same center that BlockDefine subtracts from local x and z, so
		// a block's world x and z equal its array indexes when the parent is neither rotated nor
		// scaled.
		blockSet.position = new Vector3(_gridCenter, 0, _gridCenter);

		// 3 uses slot 0 and 4 uses slot 1; 5 and every other size use slot 2.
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

		// Obstacles are found by the OBSTACLE tag. Their local positions must lie on whole grid
		// cells, otherwise the rounding below and GetBlockNumber point at the wrong cell or
		// outside the array.
		obstacleBlocks = GameObject.FindGameObjectsWithTag("OBSTACLE");
		if(obstacleBlocks.Length > 0)
		{
			for(int i = 0; i < obstacleBlocks.Length; i++)
			{
				Vector3 pos = obstacleBlocks[i].transform.localPosition;

				BlockComponents block = new BlockComponents();
				block.name = GetBlockName(pos);
				block.type = Block.OBSTACLE;
				block.blockIndex = GetBlockNumber(pos);
				block.blockTransform = obstacleBlocks[i].transform;
				block.blockCollider = obstacleBlocks[i].GetComponent<BoxCollider>();
				block.blockRenderer = obstacleBlocks[i].GetComponent<MeshRenderer>();
				// The inner renderer is taken from the first child, so every obstacle and the
				// rawBlock prefab need that child.
				block.blockChildRenderer = obstacleBlocks[i].transform.GetChild(0).GetComponent<MeshRenderer>();			
				block.selected = false;
				block.blockTransform.name = block.name;

				// Recorded so that the creation loop below skips this cell instead of placing a
				// block over the obstacle.
				obstacleBlockIndexList.Add(block.blockIndex);
				// An obstacle never enters restBlockLists or workBlockLists, so it is never
				// spawned or tapped.
				blocks[Mathf.RoundToInt(pos.x + _gridCenter), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z + _gridCenter)] = block;
			}
		}
		
		// Creates one pooled block for every cell that is not an obstacle; all of them start in
		// restBlockLists.
		for(int i = 0; i < _totalBlockNum; i++)
		{
			if(!obstacleBlockIndexList.Contains(i))
			{
				// The name is x:y:z decoded from the flat index. With a 5-wide grid, i = 37 gives
				// y = 37 / 25 = 1, 37 % 25 = 12, x = 12 / 5 = 2 and z = 12 % 5 = 2, so the name is
				// "2:1:2". BlockDefine parses this name back into coordinates, so the format must
				// stay.
				string name = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + (i % _layerBlockNum % _gridSize);
				// Created at the parking spot below the board. BlockDefine later enables its
				// renderers and moves it into place.
				GameObject obj = Instantiate(rawBlock, _basePos, transform.rotation) as GameObject;
				
				BlockComponents block = new BlockComponents();
				block.name = name;
				block.type = Block.NONE;
				block.blockIndex = i;
				block.blockTransform = obj.transform;
				block.blockCollider = obj.GetComponent<BoxCollider>();
				block.blockRenderer = obj.GetComponent<MeshRenderer>();
				block.blockChildRenderer = obj.transform.GetChild(0).GetComponent<MeshRenderer>();
				block.selected = false;
				restBlockLists.Add(block);
				
				block.blockTransform.SetParent(blockSet);
				block.blockTransform.name = block.name;
				// The "ready" tag marks an unassigned block. BlockDefine replaces it with a colour
				// or item tag, and ClearPick restores it.
				block.blockTransform.tag = "ready";
				
				blocks[i % _layerBlockNum / _gridSize, i / _layerBlockNum, i % _layerBlockNum % _gridSize] = block;
			}
		}
		
		// Five instances per explosion kind form the rings that ParticleEffect cycles through.
		for(int i = 0; i < 5; i++)
		{
			GameObject obj = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
			obj.transform.SetParent(particles);
			yParticleLists.Add(obj.GetComponent<ParticleSystem>());
			yParticleTransformLists.Add(obj.transform);			
			
			obj = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
			obj.transform.SetParent(particles);
			rParticleLists.Add(obj.GetComponent<ParticleSystem>());
			rParticleTransformLists.Add(obj.transform);			
			
			obj = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
			obj.transform.SetParent(particles);
			gParticleLists.Add(obj.GetComponent<ParticleSystem>());
			gParticleTransformLists.Add(obj.transform);			
			
			obj = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
			obj.transform.SetParent(particles);
			bParticleLists.Add(obj.GetComponent<ParticleSystem>());
			bParticleTransformLists.Add(obj.transform);			

			obj = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
			obj.transform.SetParent(particles);
			iParticleLists.Add(obj.GetComponent<ParticleSystem>());
			iParticleTransformLists.Add(obj.transform);	
		}
	}
	
	/// <summary>
	/// Coroutines here are started by name, so renaming Starter, BlockSpawn or GameManager's
	/// RandomBan without updating these strings keeps them from starting.
	/// </summary>
	void Start()
	{
		_manager = Singleton<Manager>.Instance;
		_itemManager = Singleton<ItemManager>.Instance;
		_gameManager = Singleton<GameManager>.Instance;
		_gameSoundManager = Singleton<GameSoundManager>.Instance;

		StartCoroutine("Starter");
	}
	
	/// <summary>
	/// Waits for the start delay, plus half a beat when the selected BGM index is 8. It then starts
	/// the music, the per-beat spawner and GameManager's RandomBan at the same moment.
	/// </summary>
	IEnumerator Starter()
	{
		yield return new WaitForSeconds(_gameManager.startDelay);
		if(Singleton<SoundManager>.Instance.selectedBGM == 8)
		{
			yield return new WaitForSeconds(_gameManager.beat * 0.5f);
		}
		_gameSoundManager.PlayBGM();
		StartCoroutine("BlockSpawn");
		_gameManager.StartCoroutine("RandomBan");
	}
	
	/// <summary>
	/// Reschedules itself every beat until musicEnd is set. Each run spawns at most one block, and
	/// none while fever mode is on or when no block is left at rest.
	/// </summary>
	IEnumerator BlockSpawn()
	{
		// Only prints the name of any block found in both the work and rest lists; it changes no
		// state.
		for(int i = 0; i < workBlockLists.Count; i++)
		{
			if(restBlockLists.Contains(workBlockLists[i]))
				print("!!!!! " + workBlockLists[i].name);
		}
		if(restBlockLists.Count > 0 && !_gameManager.feverMode)
		{
			BlockDefine();
		}
		
		// The wait comes after the spawn, so the first block is spawned as soon as the music
		// starts.
		yield return new WaitForSeconds(_gameManager.beat);
		if(!_gameManager.musicEnd)
		{
			StartCoroutine("BlockSpawn");
		}
	}
	
	/// <summary>
	/// Fever counterpart that spawns every 0.1 s while feverMode is on. It keeps rescheduling
	/// itself until musicEnd, even while fever is off.
	/// </summary>
	IEnumerator FeverBlockSpawn()
	{
		if(restBlockLists.Count > 0 && _gameManager.feverMode)
		{
			BlockDefine();
		}
		
		yield return new WaitForSeconds(0.1f);
		if(!_gameManager.musicEnd)
		{
			StartCoroutine("FeverBlockSpawn");
		}
	}
	
	/// <summary>
	/// Takes a random resting block, makes it an item or a colour block, registers it by colour and
	/// tweens it up from below into its cell. It becomes tappable only when the rise finishes.
	/// </summary>
	void BlockDefine()
	{
		float spawnTime = Time.time;
		// Range with int arguments excludes the upper bound, so the result is a valid index. The
		// caller must make sure the list is not empty.
		int blockAmount = UnityEngine.Random.Range(0, restBlockLists.Count);
		
		BlockComponents tempBlock = restBlockLists[blockAmount];
		restBlockLists.Remove(tempBlock);
		
		// The name holds x:y:z; the three parts are turned back into numbers with int.Parse
		// further down.
		ObscuredString[] targetCorrd = _manager.StringParser(tempBlock.name, ':');

		// One roll in 0..100 is compared with the running total of up to three selected items'
		// spawn rates. With rates 5 and 10, a roll of 3 gives the first item, 12 gives the second
		// (12 <= 15) and 20 gives a normal colour block.
		float ranValue = UnityEngine.Random.Range(0f, 100f);
		bool itemSpawned = false;

		if(_itemManager.selectedItems.Count > 0)
		{
			if(_itemManager.selectedItems[0].spawnRate > 0)
			{
				if(ranValue <= _itemManager.selectedItems[0].spawnRate)
				{
					ItemInfo item = _itemManager.selectedItems[0];
					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item.itemIndex];
					// The Block member is looked up by name, so every zodiacName needs a matching
					// ITEM_ member or Enum.Parse throws.
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
					itemSpawned = true;
				}
			}
		}
		if(!itemSpawned && _itemManager.selectedItems.Count > 1)
		{
			if(_itemManager.selectedItems[1].spawnRate > 0)
			{
				// The threshold is cumulative and includes the first item's rate even when that
				// rate is 0.
				if(ranValue <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
				{
					ItemInfo item = _itemManager.selectedItems[1];
					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item.itemIndex];
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
					itemSpawned = true;
				}
			}
		}
		if(!itemSpawned && _itemManager.selectedItems.Count > 2)
		{
			if(_itemManager.selectedItems[2].spawnRate > 0)
			{
				if(ranValue <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
				{
					ItemInfo item = _itemManager.selectedItems[2];
					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[(int)item.itemIndex];
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + item.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + item.zodiacName;
					itemSpawned = true;
				}
			}
		}

		// Colours are drawn uniformly from GameManager.appearBlock, so a colour that appears twice
		// in that array is twice as likely.
		if(!itemSpawned)
		{
			int selectNum = 0;
			selectNum = UnityEngine.Random.Range(0, _gameManager.appearBlock.Length);
			switch(_gameManager.appearBlock[selectNum])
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

		// Item blocks skip this chain of checks, so they are never tracked in a colour list and
		// never shown with ban materials.
		if(tempBlock.type.Equals(Block.Y))
		{
			yBlockLists.Add(tempBlock);
			// The ban look is chosen here when the block spawns, and again in CancelPick from the
			// ban that holds at that moment.
			if(_gameManager.banBlock == Block.Y)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[0];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
			}
		}
		else if(tempBlock.type.Equals(Block.R))
		{
			rBlockLists.Add(tempBlock);
			if(_gameManager.banBlock == Block.R)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[1];	
				tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
			}
		}
		else if(tempBlock.type.Equals(Block.G))
		{
			gBlockLists.Add(tempBlock);
			if(_gameManager.banBlock == Block.G)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[2];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
			}
		}
		else if(tempBlock.type.Equals(Block.B))
		{
			bBlockLists.Add(tempBlock);
			if(_gameManager.banBlock == Block.B)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[3];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
			}
		}
		tempBlock.blockRenderer.enabled = true;
		tempBlock.blockChildRenderer.enabled = true;
		
		// Grid coordinates come from the name. x and z are shifted by the center, and the block
		// starts 30 units below; the tween then brings y up to the layer index.
		Vector3 pos = new Vector3(int.Parse(targetCorrd[0]), int.Parse(targetCorrd[1]), int.Parse(targetCorrd[2]));
		tempBlock.blockTransform.localPosition = new Vector3(pos.x - _gridCenter, -30f, pos.z - _gridCenter);
		tempBlock.blockTransform.localScale = Vector3.one * 0.5f;
		
		// Time.time stays the same within a frame, so the elapsed part is zero here and the rise
		// lasts exactly one beat.
		float time = _gameManager.beat - (Time.time - spawnTime);
		// When the rise completes, the block joins workBlockLists and its collider is enabled;
		// only from then on can InBlock find it.
		tempBlock.blockTransform.DOLocalMoveY(pos.y, time).SetEase(Ease.Linear).OnComplete(()=>{
			workBlockLists.Add(tempBlock);
			tempBlock.blockCollider.enabled = true;
			tempBlock.selected = false;
				
			// The block grows from half to full size over one more beat with an InBack ease. A
			// Scorpius item fires its effect when this finishes, and once the music has ended in a
			// running game the block gets a long shake.
			tempBlock.blockTransform.DOScale(1, _gameManager.beat).SetEase(Ease.InBack).OnComplete(()=>{
				if(tempBlock.type.Equals(Block.ITEM_SCORPIUS))
					_itemManager.Scorpius(tempBlock.name);
				if(_gameManager.musicEnd && !_gameManager.gameOver)
					tempBlock.blockTransform.DOShakeScale(_gameManager.beat * 10, 0.15f, 10, 90, false);
			});
		});
	}
	
	/// <summary>
	/// Entry point for a tapped block GameObject, matched by name against workBlockLists; unknown
	/// and still-rising blocks are ignored. The tap counts only if one of four note pairs is close
	/// enough, or in fever mode. Otherwise it counts as a miss.
	/// </summary>
	public void InBlock(GameObject sBlock)
	{
		BlockComponents tempBlock = workBlockLists.Find (x => x.name == sBlock.name);
		if(tempBlock != null)
		{
			// While an item is already in the chain, further item taps are dropped without any
			// effect.
			if(!clickItem || (clickItem && !tempBlock.type.ToString().Contains("ITEM")))
			{
				// The threshold scales with screen rate; for example, a rate of 2 accepts pairs
				// closer than 300 units. movingNote must hold at least eight entries, read as the
				// pairs 0-1, 2-3, 4-5 and 6-7.
				float pinCheckDistance = 150 * _manager.screenRate;
				float dis1 = Vector3.Distance(_gameManager.movingNote[0].transform.localPosition, _gameManager.movingNote[1].transform.localPosition);
				float dis2 = Vector3.Distance(_gameManager.movingNote[2].transform.localPosition, _gameManager.movingNote[3].transform.localPosition);
				float dis3 = Vector3.Distance(_gameManager.movingNote[4].transform.localPosition, _gameManager.movingNote[5].transform.localPosition);
				float dis4 = Vector3.Distance(_gameManager.movingNote[6].transform.localPosition, _gameManager.movingNote[7].transform.localPosition);

				if(dis1 < pinCheckDistance  || dis2 < pinCheckDistance || dis3 < pinCheckDistance || dis4 < pinCheckDistance || _gameManager.feverMode)
				{
					// Disabling the collider before BlockInsert keeps a second tap from adding the
					// same block twice.
					tempBlock.blockCollider.enabled = false;
					tempBlock.selected = true;
					selectedBlockLists.Add(tempBlock);
				
					BlockInsert(sBlock);
				}
				else
				{
					// Mistimed tap. The combo is lost, and a fever shield is spent if one is left
					// and feverCombo is non-empty; otherwise fever is cleared. Unlike InCorrect,
					// no HP is taken and the chain built so far is kept.
					combo.Clear();
					if(_gameManager.feverShieldCount > 0 && feverCombo.Count > 0)
					{
						_gameSoundManager.PlayShield();
						_gameManager.feverShieldCount--;
						// The count goes down first, so the last shield in the array is greyed
						// first; for example, a count of 3 greys index 2.
						_gameManager.feverShield[_gameManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
						_gameManager.feverShieldEffect.DOKill();
						_gameManager.feverShieldEffectIn.DOKill();
						_gameManager.feverShieldEffect.transform.localScale = Vector3.one;
						_gameManager.feverShieldEffectIn.transform.localScale = Vector3.one;
						// The outer ring fades in over 0.2 s, then fades out while doubling its
						// scale over the next 0.2 s. The inner ring does the same 0.1 s later, and
						// both scales reset on completion so the next use starts from one.
						_gameManager.feverShieldEffect.DOFade(1, 0.2f).OnStart(()=>{_gameManager.feverShieldEffect.gameObject.SetActive(true);});
						_gameManager.feverShieldEffect.DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.feverShieldEffect.gameObject.SetActive(false);});
						_gameManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.feverShieldEffect.transform.localScale = Vector3.one;});
						
						_gameManager.feverShieldEffectIn.DOFade(1, 0.2f).OnStart(()=>{_gameManager.feverShieldEffectIn.gameObject.SetActive(true);});
						_gameManager.feverShieldEffectIn.DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.feverShieldEffectIn.gameObject.SetActive(false);});
						_gameManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.feverShieldEffectIn.transform.localScale = Vector3.one;});
					}
					else
					{
						_gameSoundManager.PlayIncorrect();
						_gameManager.FeverClear(false);
		 			}
					_gameManager.MissEffect();
				}
			}
		}
	}
	
	/// <summary>
	/// Advances the chain after InBlock has added a block to selectedBlockLists. The first colour
	/// fixes the length: Y ends at one block, R at two, G at three and B at four. One item may fill
	/// a slot, and if it comes first the next colour block sets the link. A full chain scores
	/// through Correct (InCorrect if the colour is banned) and ClearPick.
	/// </summary>
	void BlockInsert(GameObject sBlock)
	{
		// In fever every accepted tap is scored on its own as a Y block, whatever its colour.
		if(_gameManager.feverMode)
		{
			_gameSoundManager.PlayTouch();
			BlockEffect();
			Correct(Block.Y);
			ClearPick();
		}
		else
		{
			int listNum = selectedBlockLists.Count;
			if(listNum == 1)
			{
				// A Y chain completes at once and is scored unless Y is the banned colour.
				if(selectedBlockLists[0].type.Equals(Block.Y))
				{
					linkBlock = Block.Y;
					FloorChange(Block.Y);
					_gameManager.ChangeMovingNoteColor(linkBlock);
					if(_gameManager.banBlock != linkBlock)
					{
						_gameSoundManager.PlayTouch();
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
					// An R, G or B first block sets the link and waits for more blocks. A banned
					// colour only plays a different sound here; the ban decides the result when
					// the chain completes.
					if(!selectedBlockLists[0].type.ToString().Contains("ITEM"))
					{
						if(_gameManager.banBlock != selectedBlockLists[0].type)
							_gameSoundManager.PlayTouch();
						else
							_gameSoundManager.PlayBanTouch();

						Block temp = selectedBlockLists[0].type;
						linkBlock = temp;
						FloorChange(temp);
						_gameManager.ChangeMovingNoteColor(linkBlock);
						selectedBlockLists[0].blockChildRenderer.material = materialSelect;
					}
					else
					{
						// Item first: there is no colour yet, so linkBlock is NONE and the floor
						// shows the neutral effect until a colour block follows.
						clickItem = true;
						_gameSoundManager.PlayTouch();
						
						selectedBlockLists[0].blockChildRenderer.material = materialSelect;
						linkBlock = Block.NONE;
						FloorChange(Block.NONE);
					}
				}
			}
			else if(listNum == 2)
			{
				// Second block with no item so far: it must match linkBlock or be an item.
				if(!clickItem)
				{
					// Y chains end at one block, so linkBlock here is R, G or B. An R pair
					// completes; for G or B the block is only marked as selected.
					if(selectedBlockLists[1].type.Equals(linkBlock))
					{
						_gameManager.ChangeMovingNoteColor(linkBlock);
						if(linkBlock == Block.R)
						{
							if(_gameManager.banBlock != linkBlock)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[1].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else if(selectedBlockLists[1].type.ToString().Contains("ITEM"))
					{
						clickItem = true;
						if(linkBlock == Block.R)
						{
							if(_gameManager.banBlock != linkBlock)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[1].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else
					{
						// Wrong colour: the penalty is applied and the whole chain is released.
						// The tapped block is then run through InBlock again, timing check
						// included, and starts a new chain. The recursion goes only one level
						// deep, because the list is empty when InBlock adds the block again.
						InCorrect();
						CancelPick();
						InBlock(sBlock);
					}
				}
				else
				{
					// Item first and now a colour: R completes as item plus R, while G or B
					// becomes the link and the chain continues.
					if(selectedBlockLists[1].type.Equals(Block.R) ||
					   selectedBlockLists[1].type.Equals(Block.G) ||
					   selectedBlockLists[1].type.Equals(Block.B))
					{
						Block temp = selectedBlockLists[1].type;
						linkBlock = temp;
						FloorChange(temp);
						_gameManager.ChangeMovingNoteColor(linkBlock);
						if(linkBlock == Block.R)
						{
							if(_gameManager.banBlock != linkBlock || _gameManager.feverMode)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[0].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else if(selectedBlockLists[1].type.ToString().Contains("ITEM"))
					{
						selectedBlockLists[1].blockCollider.enabled = true;
						selectedBlockLists[1].selected = false;
						selectedBlockLists.RemoveAt(1);
					}
					else
					{
						InCorrect();
						CancelPick();
						InBlock(sBlock);
					}
				}
			}
			else if(listNum == 3)
			{
				// Third block: it completes a G chain, or fills the third slot of a B chain.
				if(!clickItem)
				{
					if(selectedBlockLists[2].type.Equals(linkBlock))
					{
						_gameManager.ChangeMovingNoteColor(linkBlock);
						// G chains complete at three blocks; for a B chain the third block is only
						// marked as selected.
						if(linkBlock == Block.G)
						{
							if(_gameManager.banBlock != linkBlock)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[2].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

							selectedBlockLists[2].blockChildRenderer.material = materialSelect;
						}
					}
					else if(selectedBlockLists[2].type.ToString().Contains("ITEM"))
					{
						clickItem = true;
						if(linkBlock == Block.G)
						{
							if(_gameManager.banBlock != linkBlock)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[2].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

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
					// After an item, the third block must match the link that the second block
					// set.
					if(selectedBlockLists[2].type.Equals(linkBlock))
					{
						Block temp = selectedBlockLists[2].type;
						linkBlock = temp;
						FloorChange(temp);
						_gameManager.ChangeMovingNoteColor(linkBlock);
						if(linkBlock == Block.G)
						{
							if(_gameManager.banBlock != linkBlock || _gameManager.feverMode)
							{
								_gameSoundManager.PlayTouch();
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
							if(_gameManager.banBlock != selectedBlockLists[2].type)
								_gameSoundManager.PlayTouch();
							else
								_gameSoundManager.PlayBanTouch();

							selectedBlockLists[2].blockChildRenderer.material = materialSelect;
						}
					}
					else if(selectedBlockLists[2].type.ToString().Contains("ITEM"))
					{
						selectedBlockLists[2].blockCollider.enabled = true;
						selectedBlockLists[2].selected = false;
						selectedBlockLists.RemoveAt(2);
					}
					else
					{
						InCorrect();
						CancelPick();
						InBlock(sBlock);
					}
				}
			}
			else if(listNum == 4)
			{
				// Fourth block. Only a B chain can still be open here, so a matching block or an
				// item completes it.
				if(!clickItem)
				{
					if(selectedBlockLists[3].type.Equals(linkBlock))
					{
						_gameManager.ChangeMovingNoteColor(linkBlock);
						if(linkBlock == Block.B)
						{
							if(_gameManager.banBlock != linkBlock || _gameManager.feverMode)
							{
								_gameSoundManager.PlayTouch();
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
					else if(selectedBlockLists[3].type.ToString().Contains("ITEM"))
					{
						clickItem = true;
						if(linkBlock == Block.B)
						{
							if(_gameManager.banBlock != linkBlock)
							{
								_gameSoundManager.PlayTouch();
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
					else
					{
						InCorrect();
						CancelPick();
						InBlock(sBlock);
					}
				}
				else
				{
					// With an item earlier in the chain, a fourth block can only complete a B
					// chain; any other colour is a wrong tap.
					if(selectedBlockLists[3].type.Equals(linkBlock))
					{
						Block temp = selectedBlockLists[3].type;
						linkBlock = temp;
						FloorChange(temp);
						_gameManager.ChangeMovingNoteColor(linkBlock);
						if(linkBlock == Block.B)
						{
							if(_gameManager.banBlock != linkBlock || _gameManager.feverMode)
							{
								_gameSoundManager.PlayTouch();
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
					else if(selectedBlockLists[3].type.ToString().Contains("ITEM"))
					{
						selectedBlockLists[3].blockCollider.enabled = true;
						selectedBlockLists[3].selected = false;
						selectedBlockLists.RemoveAt(3);
					}
					else
					{
						InCorrect();
						CancelPick();
						InBlock(sBlock);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays one of the five floor particle systems and stops the other four. Indexes 1 to 4 are
	/// used for Y, R, G and B, and index 0 for NONE and every other type.
	/// </summary>
	public void FloorChange(Block block)
	{
		switch(block)
		{
			case Block.Y: 	_gameManager.floorParicle[0].Stop();
							_gameManager.floorParicle[1].Play();
							_gameManager.floorParicle[2].Stop();
							_gameManager.floorParicle[3].Stop();
							_gameManager.floorParicle[4].Stop();
				break;
			case Block.R: 	_gameManager.floorParicle[0].Stop();
							_gameManager.floorParicle[1].Stop();
							_gameManager.floorParicle[2].Play();
							_gameManager.floorParicle[3].Stop();
							_gameManager.floorParicle[4].Stop();
				break;
			case Block.G: 	_gameManager.floorParicle[0].Stop();
							_gameManager.floorParicle[1].Stop();
							_gameManager.floorParicle[2].Stop();
							_gameManager.floorParicle[3].Play();
							_gameManager.floorParicle[4].Stop();
				break;
			case Block.B: 	_gameManager.floorParicle[0].Stop();
							_gameManager.floorParicle[1].Stop();
							_gameManager.floorParicle[2].Stop();
							_gameManager.floorParicle[3].Stop();
							_gameManager.floorParicle[4].Play();
				break;
			default:		_gameManager.floorParicle[0].Play();
							_gameManager.floorParicle[1].Stop();
							_gameManager.floorParicle[2].Stop();
							_gameManager.floorParicle[3].Stop();
							_gameManager.floorParicle[4].Stop();
				break;
		}
	}
	#region Particle Effect
	/// <summary>
	/// Moves the next pooled burst of the block's colour to pos and restarts it. NONE and every
	/// non-colour type use the item pool. Stop before Play restarts a burst that may still be
	/// running from an earlier use.
	/// </summary>
	public void ParticleEffect(Vector3 pos, Block block = Block.NONE)
	{
		switch(block)
		{
		case Block.Y:
			yParticleLists[yParticleIndex].Stop();
			yParticleTransformLists[yParticleIndex].position = pos;
			yParticleLists[yParticleIndex].Play();
			yParticleIndex++;
			if(yParticleIndex >= yParticleLists.Count)
				yParticleIndex = 0;
			break;
		case Block.R:
			rParticleLists[rParticleIndex].Stop();
			rParticleTransformLists[rParticleIndex].position = pos;
			rParticleLists[rParticleIndex].Play();
			rParticleIndex++;
			if(rParticleIndex >= rParticleLists.Count)
				rParticleIndex = 0;
			break;
		case Block.G:
			gParticleLists[gParticleIndex].Stop();
			gParticleTransformLists[gParticleIndex].position = pos;
			gParticleLists[gParticleIndex].Play();
			gParticleIndex++;
			if(gParticleIndex >= gParticleLists.Count)
				gParticleIndex = 0;
			break;
		case Block.B:
			bParticleLists[bParticleIndex].Stop();
			bParticleTransformLists[bParticleIndex].position = pos;
			bParticleLists[bParticleIndex].Play();
			bParticleIndex++;
			if(bParticleIndex >= bParticleLists.Count)
				bParticleIndex = 0;
			break;
		default:
			iParticleLists[iParticleIndex].Stop();
			iParticleTransformLists[iParticleIndex].position = pos;
			iParticleLists[iParticleIndex].Play();
			iParticleIndex++;
			if(iParticleIndex >= iParticleLists.Count)
				iParticleIndex = 0;
			break;
		}
	}
	#endregion
	#region Block Execution
	/// <summary>
	/// Plays a burst at every chained block. Item blocks also trigger their ItemManager action and
	/// a two-ring flash, but only on success outside fever. Taurus, Virgo and Pisces get only the
	/// burst here, and the flash slots 0..8 follow a different order than itemMaterialIn.
	/// </summary>
	void BlockEffect(bool success = true)
	{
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
			case Block.ITEM_ARIES:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					// Aries, Cancer, Scorpius and Capricornus are passed the block's name, which
					// is its x:y:z cell; Libra and Sagittarius are passed the chain colour
					// linkBlock.
					_itemManager.Aries(selectedBlockLists[i].name);
					_gameManager.itemEffect[0].DOKill();
					_gameManager.itemInEffect[0].DOKill();
					_gameManager.itemEffect[0].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[0].transform.localScale = Vector3.one;
					_gameManager.itemEffect[0].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[0].gameObject.SetActive(true);});
					_gameManager.itemEffect[0].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[0].gameObject.SetActive(false);});
					_gameManager.itemEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[0].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[0].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[0].gameObject.SetActive(true);});
					_gameManager.itemInEffect[0].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[0].gameObject.SetActive(false);});
					_gameManager.itemInEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[0].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_TAURUS:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				break;
			case Block.ITEM_GEMINI:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Gemini();
					_gameManager.itemEffect[1].DOKill();
					_gameManager.itemInEffect[1].DOKill();
					_gameManager.itemEffect[1].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[1].transform.localScale = Vector3.one;
					_gameManager.itemEffect[1].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[1].gameObject.SetActive(true);});
					_gameManager.itemEffect[1].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[1].gameObject.SetActive(false);});
					_gameManager.itemEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[1].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[1].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[1].gameObject.SetActive(true);});
					_gameManager.itemInEffect[1].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[1].gameObject.SetActive(false);});
					_gameManager.itemInEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[1].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_CANCER:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Cancer(selectedBlockLists[i].name);
					_gameManager.itemEffect[2].DOKill();
					_gameManager.itemInEffect[2].DOKill();
					_gameManager.itemEffect[2].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[2].transform.localScale = Vector3.one;
					_gameManager.itemEffect[2].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[2].gameObject.SetActive(true);});
					_gameManager.itemEffect[2].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[2].gameObject.SetActive(false);});
					_gameManager.itemEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[2].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[2].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[2].gameObject.SetActive(true);});
					_gameManager.itemInEffect[2].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[2].gameObject.SetActive(false);});
					_gameManager.itemInEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[2].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_LEO:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Leo();
					_gameManager.itemEffect[3].DOKill();
					_gameManager.itemInEffect[3].DOKill();
					_gameManager.itemEffect[3].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[3].transform.localScale = Vector3.one;
					_gameManager.itemEffect[3].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[3].gameObject.SetActive(true);});
					_gameManager.itemEffect[3].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[3].gameObject.SetActive(false);});
					_gameManager.itemEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[3].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[3].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[3].gameObject.SetActive(true);});
					_gameManager.itemInEffect[3].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[3].gameObject.SetActive(false);});
					_gameManager.itemInEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[3].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_VIRGO:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				break;
			case Block.ITEM_LIBRA:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Libra(linkBlock);
					_gameManager.itemEffect[4].DOKill();
					_gameManager.itemInEffect[4].DOKill();
					_gameManager.itemEffect[4].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[4].transform.localScale = Vector3.one;
					_gameManager.itemEffect[4].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[4].gameObject.SetActive(true);});
					_gameManager.itemEffect[4].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[4].gameObject.SetActive(false);});
					_gameManager.itemEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[4].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[4].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[4].gameObject.SetActive(true);});
					_gameManager.itemInEffect[4].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[4].gameObject.SetActive(false);});
					_gameManager.itemInEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[4].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_SCORPIUS:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Scorpius(selectedBlockLists[i].name);
					_gameManager.itemEffect[5].DOKill();
					_gameManager.itemInEffect[5].DOKill();
					_gameManager.itemEffect[5].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[5].transform.localScale = Vector3.one;
					_gameManager.itemEffect[5].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[5].gameObject.SetActive(true);});
					_gameManager.itemEffect[5].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[5].gameObject.SetActive(false);});
					_gameManager.itemEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[5].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[5].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[5].gameObject.SetActive(true);});
					_gameManager.itemInEffect[5].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[5].gameObject.SetActive(false);});
					_gameManager.itemInEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[5].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_SAGITTARIUS:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				// Sagittarius is called inside the condition and its flash plays only when it
				// returns true. Because of short-circuiting, it is not called at all on failure or
				// in fever.
				if(success && !_gameManager.feverMode && _itemManager.Sagittarius(linkBlock))
				{
					_gameManager.itemEffect[6].DOKill();
					_gameManager.itemInEffect[6].DOKill();
					_gameManager.itemEffect[6].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[6].transform.localScale = Vector3.one;
					_gameManager.itemEffect[6].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[6].gameObject.SetActive(true);});
					_gameManager.itemEffect[6].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[6].gameObject.SetActive(false);});
					_gameManager.itemEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[6].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[6].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[6].gameObject.SetActive(true);});
					_gameManager.itemInEffect[6].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[6].gameObject.SetActive(false);});
					_gameManager.itemInEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[6].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_CAPRICORNUS:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Capricornus(selectedBlockLists[i].name);
					_gameManager.itemEffect[7].DOKill();
					_gameManager.itemInEffect[7].DOKill();
					_gameManager.itemEffect[7].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[7].transform.localScale = Vector3.one;
					_gameManager.itemEffect[7].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[7].gameObject.SetActive(true);});
					_gameManager.itemEffect[7].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[7].gameObject.SetActive(false);});
					_gameManager.itemEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[7].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[7].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[7].gameObject.SetActive(true);});
					_gameManager.itemInEffect[7].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[7].gameObject.SetActive(false);});
					_gameManager.itemInEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[7].transform.localScale = Vector3.one;});
				}	
				break;
			case Block.ITEM_AQUARIUS:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				if(success && !_gameManager.feverMode)
				{
					_itemManager.Aquarius();
					_gameManager.itemEffect[8].DOKill();
					_gameManager.itemInEffect[8].DOKill();
					_gameManager.itemEffect[8].transform.localScale = Vector3.one;
					_gameManager.itemInEffect[8].transform.localScale = Vector3.one;
					_gameManager.itemEffect[8].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemEffect[8].gameObject.SetActive(true);});
					_gameManager.itemEffect[8].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[8].gameObject.SetActive(false);});
					_gameManager.itemEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.itemEffect[8].transform.localScale = Vector3.one;});
					
					_gameManager.itemInEffect[8].DOFade(1, 0.2f).OnStart(()=>{_gameManager.itemInEffect[8].gameObject.SetActive(true);});
					_gameManager.itemInEffect[8].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[8].gameObject.SetActive(false);});
					_gameManager.itemInEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.itemInEffect[8].transform.localScale = Vector3.one;});
				}
				break;
			case Block.ITEM_PISCES:
				ParticleEffect(selectedBlockLists[i].blockTransform.position);
				break;
			}
		}
	}
	#endregion
	#region Calculation
	/// <summary>
	/// Plays the correct sound and adds HP, score and coins for a finished chain. Types with a
	/// one-letter name index the tables at their enum value minus one, which requires Y, R, G and B
	/// to be 1 to 4. Any other type falls back to index 0.
	/// </summary>
	void Correct(Block block)
	{
		_gameSoundManager.PlayCorrect();
		ObscuredInt temp_gainHp, temp_score, temp_coin;
		if(block.ToString().Length == 1)
		{
			int blockColor = (int)block - 1;
			temp_gainHp = blockHp[blockColor];
			temp_score = blockScore[blockColor];
			temp_coin = blockCoin[blockColor];
		}
		else
		{
			temp_gainHp = blockHp[0];
			temp_score = blockScore[0];
			temp_coin = blockCoin[0];
		}
		
		if(!_gameManager.feverMode)
		{
			// The chain joins combo before scoring, so the multiplier counts it. For example, an R
			// chain (20 points) that is the third in a row, with a rate of 1.5, scores round(20 *
			// 3 * 1.5) = 90.
			combo.Add(block);
			float plusscore = Mathf.RoundToInt(temp_score * combo.Count * _gameManager.totalScorePlusRate);
			// Coins are scaled only by the coin rate, not by the combo length.
			float pluscoin = Mathf.RoundToInt(temp_coin * _gameManager.totalCoinPlusRate);
			_gameManager.HpIncrease(temp_gainHp);
			_gameManager.score += (int)plusscore;
			// The score label is rebuilt from the localised "Score" string, chosen by the country
			// index.
			_gameManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _gameManager.score);
			_gameManager.rewardCoin += (int)pluscoin;
			_gameManager.FeverAdd(block);
			_gameManager.ComboEffect();
		}
		else
		{
			_gameManager.HpIncrease(temp_gainHp);
			// Fever uses a fixed multiplier of 3 instead of the combo length, and it bumps
			// GameManager's feverCombo counter instead of adding to combo.
			float plusscore = Mathf.RoundToInt(temp_score * 3 * _gameManager.totalScorePlusRate);
			float pluscoin = Mathf.RoundToInt(temp_coin * _gameManager.totalCoinPlusRate);
			
			_gameManager.score += (int)plusscore;
			_gameManager.scoreText.text = string.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _gameManager.score);
			_gameManager.rewardCoin += (int)pluscoin;
			_gameManager.feverCombo++;
			_gameManager.FeverEffect();
		}
	}
	
	/// <summary>
	/// Penalty for a wrong or banned chain. It clears combo and then either spends a fever shield
	/// or clears fever, following the same rule as InBlock's miss path. Finally it takes value HP
	/// (10 by default) and shows the incorrect effect.
	/// </summary>
	void InCorrect(int value = 10)
	{
		combo.Clear();
		if(_gameManager.feverShieldCount > 0 && feverCombo.Count > 0)
		{
			_gameSoundManager.PlayShield();
			_gameManager.feverShieldCount--;
			_gameManager.feverShield[_gameManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);
			_gameManager.feverShieldEffect.DOKill();
			_gameManager.feverShieldEffectIn.DOKill();
			_gameManager.feverShieldEffect.transform.localScale = Vector3.one;
			_gameManager.feverShieldEffectIn.transform.localScale = Vector3.one;
			_gameManager.feverShieldEffect.DOFade(1, 0.2f).OnStart(()=>{_gameManager.feverShieldEffect.gameObject.SetActive(true);});
			_gameManager.feverShieldEffect.DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.feverShieldEffect.gameObject.SetActive(false);});
			_gameManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(()=>{_gameManager.feverShieldEffect.transform.localScale = Vector3.one;});
			
			_gameManager.feverShieldEffectIn.DOFade(1, 0.2f).OnStart(()=>{_gameManager.feverShieldEffectIn.gameObject.SetActive(true);});
			_gameManager.feverShieldEffectIn.DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.feverShieldEffectIn.gameObject.SetActive(false);});
			_gameManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(()=>{_gameManager.feverShieldEffectIn.transform.localScale = Vector3.one;});
		}
		else
		{
			_gameSoundManager.PlayIncorrect();
			_gameManager.FeverClear(false);
		}
		_gameManager.HpDecrease(value);
		_gameManager.IncorrectEffect();
	}
	#endregion
	#region ClearPick / CancelPick
	/// <summary>
	/// Retires every chained block. Each one leaves its colour list, gets its type and tag reset,
	/// is parked and hidden with its collider off, and moves from workBlockLists back to
	/// restBlockLists for BlockDefine to reuse. The chain state is then reset and GameManager
	/// checks fever.
	/// </summary>
	void ClearPick()
	{
		for(int i = 0; i < selectedBlockLists.Count; i++)
		{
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
			// The type is reset only after the switch, because the switch needs the old type to
			// find the right colour list.
			selectedBlockLists[i].type = Block.NONE;
			selectedBlockLists[i].blockTransform.tag = "ready";
			// This sets a world position, while BlockDefine places blocks by localPosition. A
			// block is always placed again before it is shown.
			selectedBlockLists[i].blockTransform.position = _basePos;
			selectedBlockLists[i].blockCollider.enabled = false;
			selectedBlockLists[i].selected = false;
			restBlockLists.Add(selectedBlockLists[i]);
			workBlockLists.Remove(selectedBlockLists[i]);
			selectedBlockLists[i].blockRenderer.enabled = false;
			selectedBlockLists[i].blockChildRenderer.enabled = false;
		}
		selectedBlockLists.Clear();
		
		clickItem = false;
		linkBlock = Block.NONE;
		_gameManager.FeverCheck();
	}
	/// <summary>
	/// Undoes a chain without scoring. Each block gets back its normal inner material, or the ban
	/// material if its colour is banned now, has its collider enabled again, and stays on the board
	/// in workBlockLists.
	/// </summary>
	void CancelPick()
	{
		for(int i = 0; i < selectedBlockLists.Count; i++)
		{
			switch(selectedBlockLists[i].type)
			{
			case Block.Y:
				if(_gameManager.banBlock != Block.Y)
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
				else
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
				break;
			case Block.R: 	
				if(_gameManager.banBlock != Block.R)
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
				else
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
				break;
			case Block.G: 	
				if(_gameManager.banBlock != Block.G)
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
				else
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
				break;
			case Block.B: 	
				if(_gameManager.banBlock != Block.B)
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
				else
					selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
				break;
			case Block.ITEM_ARIES: 	
				// Item materials use a fixed zodiac order 0 to 11 here, which must match the
				// itemIndex values BlockDefine used.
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
		// The floor goes back to the neutral particle because no colour is linked any more.
		FloorChange(Block.NONE);
	}
	#endregion
	#region String Methods
	/// <summary>
	/// Flat index that matches the loop in Awake: x * gridSize + z + y * layer, with x and z
	/// shifted by the center. For a 5-wide grid, local (0, 1, 0) gives 2 * 5 + 2 + 25 = 37, the
	/// cell named "2:1:2". The int cast truncates, so the position must lie on a whole cell.
	/// </summary>
	int GetBlockNumber(Vector3 pos)
	{
		return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
	}
	
	/// <summary>
	/// Builds an x:y:z name from a local position, using the center rounded down (2 for a 5-wide
	/// grid) and rounding each sum to the nearest integer.
	/// </summary>
	string GetBlockName(Vector3 pos)
	{
		return Mathf.RoundToInt(pos.x + Mathf.FloorToInt(_gridCenter)) + ":" +
			Mathf.RoundToInt(pos.y) + ":" +
			Mathf.RoundToInt(pos.z + Mathf.FloorToInt(_gridCenter));
	}
	
	/// <summary>
	/// Combines two types by the letters of their names, with NONE acting as the identity. Each
	/// character is parsed as a one-letter Block, duplicates are dropped, and the letters are
	/// sorted by enum value, joined and parsed back. Each character and the joined name must be
	/// defined Block members, otherwise Enum.Parse throws.
	/// </summary>
	public Block BlockAdd(Block A, Block B)
	{
		if(A.Equals(Block.NONE)) return B;
		if(B.Equals(Block.NONE)) return A;
		
		Block temp;
		string strA = A.ToString();
		string strB = B.ToString();
		List<Block> list = new List<Block>();
		
		for(int i = 0; i < strA.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		for(int i = 0; i < strB.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		// Sorting by enum value makes the result the same in whatever order the arguments were
		// given.
		list.Sort();
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < list.Count; i++)
		{
			sb.Append(list[i].ToString());
		}
		temp = (Block)System.Enum.Parse(typeof(Block), sb.ToString());
		return temp;
	}

	/// <summary>
	/// Three-type form of the two-argument BlockAdd. A NONE argument reduces the call to the
	/// two-argument form of the other two types.
	/// </summary>
	public Block BlockAdd(Block A, Block B, Block C)
	{
		if(A.Equals(Block.NONE)) return BlockAdd(B, C);
		if(B.Equals(Block.NONE)) return BlockAdd(A, C);
		if(C.Equals(Block.NONE)) return BlockAdd(A, B);
		
		Block temp;
		string strA = A.ToString();
		string strB = B.ToString();
		string strC = C.ToString();
		List<Block> list = new List<Block>();
		
		for(int i = 0; i < strA.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		for(int i = 0; i < strB.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		for(int i = 0; i < strC.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strC.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		list.Sort();
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < list.Count; i++)
		{
			sb.Append(list[i].ToString());
		}
		temp = (Block)System.Enum.Parse(typeof(Block), sb.ToString());
		return temp;
	}
	
	/// <summary>
	/// Removes B's letters from A, ignoring letters of B that A does not contain. A = NONE returns
	/// NONE at once, and an empty result also gives NONE.
	/// </summary>
	public Block BlockRemove(Block A, Block B)
	{
		if(A.Equals(Block.NONE)) return Block.NONE;
		Block temp;
		string strA = A.ToString();
		string strB = B.ToString();
		List<Block> list = new List<Block>();
		
		for(int i = 0; i < strA.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strA.Substring(i, 1));
			if(!list.Contains(blockTemp))
			{
				list.Add(blockTemp);
			}
		}
		for(int i = 0; i < strB.Length; i++)
		{
			Block blockTemp = (Block)System.Enum.Parse(typeof(Block), strB.Substring(i, 1));
			if(list.Contains(blockTemp))
			{
				list.Remove(blockTemp);
			}
		}
		list.Sort();
		StringBuilder sb = new StringBuilder();
		for(int i = 0; i < list.Count; i++)
		{
			sb.Append(list[i].ToString());
		}
		
		// Checked before parsing, because an empty string is not a member name and Enum.Parse
		// would throw.
		if(sb.Length == 0) return Block.NONE;
		temp = (Block)System.Enum.Parse(typeof(Block), sb.ToString());
		return temp;
	}
	#endregion
}
