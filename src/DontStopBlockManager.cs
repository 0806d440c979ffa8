/*
 * Runs the block board of a rhythm puzzle mode. It builds a pooled 3D grid of blocks, spawns one
 * coloured or item block per beat, judges taps against the moving beat notes, and scores or
 * penalises finished colour chains. Blocks move between lists: restBlockLists holds hidden pooled
 * blocks, BlockDefine moves one into play, its rise tween adds it to workBlockLists, and InBlock
 * moves tapped ones into selectedBlockLists. BlockInsert then either completes a chain
 * (BlockEffect, then Correct or InCorrect, then ClearPick, which returns the blocks to the pool)
 * or breaks it (InCorrect and CancelPick, which leave the blocks on the board). A colour chain
 * finishes when its length reaches that colour's rank: Y after one pick, R after two, G after
 * three, B after four.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using DG.Tweening;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Derives from Singleton, the same base this class uses in Start to reach Manager, ItemManager and
/// the sound managers. Awake builds every block and particle pool before Start launches the
/// coroutines that use them.
/// </summary>
public class DontStopBlockManager : Singleton<DontStopBlockManager> {

	#region Private Instance

	/// <summary>
	/// Cached in Start rather than Awake, so each of these singletons has already run its own
	/// Awake; nothing in this class may use them earlier.
	/// </summary>
	private Manager _manager;
	private ItemManager _itemManager;
	private DontStopManager _dontStopManager;
	private DontStopSoundManager _dontStopSoundManager;

	/// <summary>
	/// The Obscured types from the anti-cheat library keep values encoded in memory and convert
	/// implicitly in arithmetic. _gridCenter is (_gridSize - 1) / 2, the offset between grid
	/// indices and local positions centred on blockSet: with _gridSize 5 it is 2, so index 0 sits
	/// at local x -2 and index 4 at +2.
	/// </summary>
	private ObscuredFloat _gridCenter;
	/// <summary>
	/// Blocks per layer (_gridSize squared) and in the whole grid (times _gridLayerSize); with the
	/// defaults 5 and 5 they are 25 and 125. They drive the index arithmetic in Awake and
	/// GetBlockNumber.
	/// </summary>
	private ObscuredInt _layerBlockNum;
	private ObscuredInt _totalBlockNum;

	#endregion

	#region Public Instance

	/// <summary>
	/// Width and depth of each layer, and the number of layers. They are read only in Awake, so
	/// changing them afterwards does not resize blocks. A _gridSize of 3 or 4 selects its own
	/// camera preset, and any other size uses the largest.
	/// </summary>
	public ObscuredInt _gridSize = 5;
	public ObscuredInt _gridLayerSize = 5;

	/// <summary>
	/// blockSet parents every pooled block and is moved to (center, 0, center) in Awake; particles
	/// parents the pooled explosion instances.
	/// </summary>
	public Transform blockSet;
	public Transform particles;

	/// <summary>
	/// Each explosion prefab is instanced five times in Awake to fill a ring pool for
	/// ParticleEffect; explosionItem is also instanced directly for Libra in BlockEffect.
	/// </summary>
	public GameObject explosionYellow;
	public GameObject explosionRed;
	public GameObject explosionGreen;
	public GameObject explosionBlue;
	public GameObject explosionItem;

	/// <summary>
	/// Cloned once per non-obstacle grid cell. It must carry a BoxCollider, a MeshRenderer and a
	/// first child with a MeshRenderer, because Awake reads all three.
	/// </summary>
	public GameObject rawBlock;

	/// <summary>
	/// Inner material that marks a block as part of the current pick; CancelPick swaps each block
	/// back to its own inner material.
	/// </summary>
	public Material materialSelect;

	/// <summary>
	/// Colour materials indexed 0 Y, 1 R, 2 G, 3 B. The Ban arrays use the same order and replace
	/// the normal ones while that colour is DontStopManager.banBlock.
	/// </summary>
	public Material[] blockMaterial;
	public Material[] blockMaterialIn;
	public Material[] blockMaterialBan;
	public Material[] blockMaterialInBan;

	/// <summary>
	/// Shell material shared by all item blocks. itemMaterialIn is indexed by ItemInfo.itemIndex
	/// when spawning and by zodiac order (ARIES 0 through PISCES 11) in CancelPick, so both orders
	/// must agree.
	/// </summary>
	public Material itemMaterial;
	public Material[] itemMaterialIn;

	#endregion

	#region Private Value

	/// <summary>
	/// Next slot in each five-instance particle ring; ParticleEffect advances and wraps these.
	/// </summary>
	int yParticleIndex;
	int rParticleIndex;
	int gParticleIndex;
	int bParticleIndex;
	int iParticleIndex;

	/// <summary>
	/// Parking spot for pooled blocks. New blocks are created here, ClearPick sends finished ones
	/// back here, and BlockDefine starts the rise from the same local height of -30.
	/// </summary>
	private Vector3 _basePos = new Vector3(0, -30, 0);

	/// <summary>
	/// Camera presets chosen in Awake by _gridSize: index 0 for size 3, index 1 for size 4, index 2
	/// for every other size. Positions and orthographic sizes are paired by index.
	/// </summary>
	private Vector3[] cameraPosition = new Vector3[]
	{
		new Vector3(-6, 13, -6),
		new Vector3(-6, 14, -6),
		new Vector3(-6, 15, -6)
	};

	private ObscuredFloat[] cameraSize = new ObscuredFloat[]
	{
		5.6f,
		6.8f,
		8f
	};

	/// <summary>
	/// Per-colour rewards read by Correct at index (int)block - 1 for one-letter colour types, and
	/// at row 0 for any other type. The tables give HP restored, score before the combo multiplier,
	/// and coins before the coin rate. NonSerialized keeps these arrays out of the inspector.
	/// </summary>
	[System.NonSerialized]
	public readonly ObscuredInt[] blockHp = new ObscuredInt[]
	{
		3,
		8,
		13,
		18
	};

	[System.NonSerialized]
	public readonly ObscuredInt[] blockScore = new ObscuredInt[]
	{
		10,
		20,
		30,
		40
	};

	[System.NonSerialized]
	public readonly ObscuredInt[] blockCoin = new ObscuredInt[]
	{
		3,
		4,
		5,
		6
	};

	#endregion

	#region Public Value

	/// <summary>
	/// Running chain combo. Outside fever, Correct appends each finished chain's type and
	/// multiplies the score by the list's Count; InCorrect and an off-beat tap clear it.
	/// </summary>
	[System.NonSerialized]
	public List<Block> combo = new List<Block>();

	/// <summary>
	/// Read only by the miss paths: a fever shield is spent only while this list has entries.
	/// </summary>
	[System.NonSerialized]
	public List<Block> feverCombo = new List<Block>();

	/// <summary>
	/// Grid indexed [x, layer, z], filled once in Awake with both obstacles and pooled blocks. A
	/// block keeps the same cell for its whole life, and its name "x:layer:z" encodes that cell.
	/// </summary>
	[System.NonSerialized]
	public BlockComponents[,,] blocks;

	/// <summary>
	/// Five explosion instances per colour and five for items. Their transforms are cached so that
	/// ParticleEffect can move them without calling GetComponent.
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
	/// restBlockLists holds hidden pooled blocks that BlockDefine may pick; workBlockLists holds
	/// blocks that have finished rising and can be tapped; selectedBlockLists holds the current
	/// chain in tap order, and its Count drives BlockInsert.
	/// </summary>
	[System.NonSerialized]
	public List<BlockComponents> restBlockLists = new List<BlockComponents>();
	[System.NonSerialized]
	public List<BlockComponents> workBlockLists = new List<BlockComponents>();
	[System.NonSerialized]
	public List<BlockComponents> selectedBlockLists = new List<BlockComponents>();

	/// <summary>
	/// Blocks in play for each colour, added in BlockDefine and removed in ClearPick; item blocks
	/// are in none of these lists.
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
	/// Scene objects tagged OBSTACLE and their flat grid indices. Awake skips those indices, so no
	/// pooled block is created in an obstacle's cell.
	/// </summary>
	GameObject[] obstacleBlocks;
	List<int> obstacleBlockIndexList = new List<int>();

	/// <summary>
	/// Colour of the chain in progress, or NONE when there is no chain or only an item has been
	/// picked. ItemManager.Libra and Sagittarius receive this value, so BlockEffect must run before
	/// ClearPick resets it.
	/// </summary>
	Block linkBlock;

	/// <summary>
	/// Set once an item block joins the current pick. While it is set, InBlock ignores further item
	/// taps and BlockInsert takes its item branches. ClearPick and CancelPick reset it.
	/// </summary>
	ObscuredBool clickItem = false;

	#endregion



	#region Unity Function

	/// <summary>
	/// Builds the whole board up front, so play never instantiates blocks. Every pooled block
	/// starts parked at _basePos with type NONE and tag "ready".
	/// </summary>
	void Awake () {
		blocks = new BlockComponents[_gridSize, _gridLayerSize, _gridSize];

		_gridCenter = (_gridSize - 1) / 2.0f;
		_layerBlockNum = _gridSize * _gridSize;
		_totalBlockNum = _layerBlockNum * _gridLayerSize;

		// Offsetting blockSet by the centre cancels the negative local offsets given to blocks, so
		// grid index 0 of each axis ends up at blockSet's own origin plus zero.
		blockSet.position = new Vector3(_gridCenter, 0, _gridCenter);

		// Camera.main must exist when Awake runs. The preset is applied once here and is not
		// re-applied if _gridSize changes later.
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

		// Obstacle Blocks
		obstacleBlocks = GameObject.FindGameObjectsWithTag ("OBSTACLE");
		// Obstacles are placed in the scene by hand. Their local position, shifted by _gridCenter
		// and rounded, gives their grid cell, and GetBlockNumber gives the flat index that the
		// pooled loop below must skip. With _gridSize 5, an obstacle at (-2, 1, 0) lands in cell
		// [0,1,2] with index 27.
		if (obstacleBlocks.Length > 0) {
			for (int i = 0; i < obstacleBlocks.Length; i++) {
				Vector3 pos = obstacleBlocks [i].transform.localPosition;

				BlockComponents blockComponents = new BlockComponents ();
				blockComponents.name = GetBlockName (pos);
				blockComponents.type = Block.OBSTACLE;
				blockComponents.blockIndex = GetBlockNumber (pos);
				blockComponents.blockTransform = obstacleBlocks [i].transform;
				blockComponents.blockCollider = obstacleBlocks [i].GetComponent<BoxCollider> ();
				blockComponents.blockRenderer = obstacleBlocks [i].GetComponent<MeshRenderer> ();
				blockComponents.blockChildRenderer = obstacleBlocks [i].transform.GetChild (0).GetComponent<MeshRenderer> ();
				blockComponents.selected = false;
				blockComponents.blockTransform.name = blockComponents.name;

				// Obstacles never enter restBlockLists, so BlockDefine never spawns on their
				// cells.
				obstacleBlockIndexList.Add (blockComponents.blockIndex);

				blocks [Mathf.RoundToInt(pos.x + _gridCenter), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z + _gridCenter)] = blockComponents;
			}
		}

		for (int i = 0; i < _totalBlockNum; i++) {
			if (!obstacleBlockIndexList.Contains(i))
			{
				// Decomposes i into cell coordinates as x = i mod layer / size, layer = i / layer,
				// z = i mod layer mod size. With _gridSize 5, i = 37 gives 37 mod 25 = 12, so x =
				// 12 / 5 = 2, layer = 1 and z = 12 mod 5 = 2, producing the name "2:1:2".
				string name = (i % _layerBlockNum / _gridSize) + ":" + (i / _layerBlockNum) + ":" + (i % _layerBlockNum % _gridSize);

				// This loop leaves the collider and renderer states as the prefab has them.
				// BlockDefine enables the renderers, and the rise tween enables the collider.
				GameObject block = Instantiate (rawBlock, _basePos, transform.rotation) as GameObject;

				BlockComponents blockComponents = new BlockComponents ();
				blockComponents.name = name;
				blockComponents.type = Block.NONE;
				blockComponents.blockIndex = i;
				blockComponents.blockTransform = block.transform;
				blockComponents.blockCollider = block.GetComponent<BoxCollider> ();
				blockComponents.blockRenderer = block.GetComponent<MeshRenderer> ();
				blockComponents.blockChildRenderer = block.transform.GetChild (0).GetComponent<MeshRenderer> ();
				blockComponents.selected = false;

				restBlockLists.Add (blockComponents);

				blockComponents.blockTransform.SetParent (blockSet);
				// The GameObject name equals the component name so that InBlock can recover the
				// component from the tapped object's name.
				blockComponents.blockTransform.name = blockComponents.name;
				blockComponents.blockTransform.tag = "ready";

				blocks [i % _layerBlockNum / _gridSize, i / _layerBlockNum, i % _layerBlockNum % _gridSize] = blockComponents;
			}
		}

		// Five instances per explosion type. ParticleEffect cycles through them, so a sixth effect
		// of one type within an effect's lifetime restarts the oldest instance.
		for (int i = 0; i < 5; i++)
		{
			GameObject effect = Instantiate(explosionYellow, Vector3.zero, transform.rotation) as GameObject;
			effect.transform.SetParent(particles);
			yParticleLists.Add(effect.GetComponent<ParticleSystem>());
			yParticleTransformLists.Add(effect.transform);

			effect = Instantiate(explosionRed, Vector3.zero, transform.rotation) as GameObject;
			effect.transform.SetParent(particles);
			rParticleLists.Add(effect.GetComponent<ParticleSystem>());
			rParticleTransformLists.Add(effect.transform);

			effect = Instantiate(explosionGreen, Vector3.zero, transform.rotation) as GameObject;
			effect.transform.SetParent(particles);
			gParticleLists.Add(effect.GetComponent<ParticleSystem>());
			gParticleTransformLists.Add(effect.transform);

			effect = Instantiate(explosionBlue, Vector3.zero, transform.rotation) as GameObject;
			effect.transform.SetParent(particles);
			bParticleLists.Add(effect.GetComponent<ParticleSystem>());
			bParticleTransformLists.Add(effect.transform);

			effect = Instantiate(explosionItem, Vector3.zero, transform.rotation) as GameObject;
			effect.transform.SetParent(particles);
			iParticleLists.Add(effect.GetComponent<ParticleSystem>());
			iParticleTransformLists.Add(effect.transform);
		}
	}

	#endregion

	#region Start

	/// <summary>
	/// Caches the singletons and starts the beat-driven sequence; the coroutines are started by
	/// string name.
	/// </summary>
	void Start()
	{
		_manager = Singleton<Manager>.Instance;
		_itemManager = Singleton<ItemManager>.Instance;
		_dontStopManager = Singleton<DontStopManager>.Instance;
		_dontStopSoundManager = Singleton<DontStopSoundManager>.Instance;

		StartCoroutine("Starter");
	}

	/// <summary>
	/// Waits for the start delay, plus half a beat when SoundManager.selectedBGM is 8. Then, in the
	/// same frame, it starts the music, the per-beat spawner and DontStopManager's RandomBan
	/// coroutine.
	/// </summary>
	IEnumerator Starter()
	{
		yield return new WaitForSeconds(_dontStopManager.startDelay);

		if (Singleton<SoundManager>.Instance.selectedBGM == 8)
		{
			yield return new WaitForSeconds(_dontStopManager.beat * 0.5f);
		}

		_dontStopSoundManager.PlayBGM();

		StartCoroutine("BlockSpawn");

		_dontStopManager.StartCoroutine("RandomBan");
	}

	#endregion

	#region Block Spawn & Define

	/// <summary>
	/// Defines at most one block per beat and reschedules itself by starting a new copy after the
	/// wait, until musicEnd is set. During fever it keeps ticking but spawns nothing. When
	/// restBlockLists is empty, meaning every non-obstacle cell is in play, that beat is skipped.
	/// </summary>
	IEnumerator BlockSpawn()
	{
		if (restBlockLists.Count > 0 && _dontStopManager.feverMode == false)
		{
			BlockDefine();
		}

		yield return new WaitForSeconds(_dontStopManager.beat);

		if (_dontStopManager.musicEnd == false)
		{
			StartCoroutine("BlockSpawn");
		}
	}

	/// <summary>
	/// Fever counterpart of BlockSpawn. It uses the same self-restarting loop, but spawns every 0.1
	/// s and only while feverMode is true; it also stops only once musicEnd is set.
	/// </summary>
	IEnumerator FeverBlockSpawn()
	{
		if (restBlockLists.Count > 0 && _dontStopManager.feverMode == true)
		{
			BlockDefine();
		}

		yield return new WaitForSeconds(0.1f);

		if (_dontStopManager.musicEnd == false)
		{
			StartCoroutine("FeverBlockSpawn");
		}
	}

	/// <summary>
	/// Takes a random pooled block, chooses item or colour, applies materials, type and tag,
	/// registers the block in its colour list, and animates it up from y -30 to its layer. The
	/// block joins workBlockLists and becomes tappable only when the rise completes.
	/// </summary>
	void BlockDefine()
	{
		float shuffleStart = Time.time;

		int tempRandom = Random.Range(0, restBlockLists.Count);
		BlockComponents tempBlock = restBlockLists [tempRandom];

		restBlockLists.Remove (tempBlock);

		// The name "x:layer:z" is split back into cell coordinates to find the target position.
		ObscuredString[] names = _manager.StringParser(tempBlock.name, new char[] { ':' });

		// One roll in [0, 100] is shared by the three item slots and tested against cumulative
		// spawn rates. With rates 5, 10 and 20, a roll of 3 gives item 0, 12 gives item 1, 30
		// gives item 2, and 60 falls through to a colour block. A slot whose own rate is 0 is
		// never chosen.
		float randomSpecial = Random.Range(0, 100f);

		bool itemDefined = false;

		if (_itemManager.selectedItems.Count > 0)
		{
			if (_itemManager.selectedItems[0].spawnRate > 0)
			{
				if (randomSpecial <= _itemManager.selectedItems[0].spawnRate)
				{
					ItemInfo tempItem = _itemManager.selectedItems[0];

					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
					// The Block member is looked up by the name "ITEM_" plus zodiacName, so each
					// zodiacName must match a Block member or Enum.Parse throws. The tag uses the
					// same string, so it must also be a defined tag.
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;

					itemDefined = true;
				}
			}
		}

		if (!itemDefined && _itemManager.selectedItems.Count > 1)
		{
			if (_itemManager.selectedItems[1].spawnRate > 0)
			{
				if (randomSpecial <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate)
				{
					ItemInfo tempItem = _itemManager.selectedItems[1];

					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;

					itemDefined = true;
				}
			}
		}

		if (!itemDefined && _itemManager.selectedItems.Count > 2)
		{
			if (_itemManager.selectedItems[2].spawnRate > 0)
			{
				if (randomSpecial <= _itemManager.selectedItems[0].spawnRate + _itemManager.selectedItems[1].spawnRate + _itemManager.selectedItems[2].spawnRate)
				{
					ItemInfo tempItem = _itemManager.selectedItems[2];

					tempBlock.blockRenderer.material = itemMaterial;
					tempBlock.blockChildRenderer.material = itemMaterialIn[tempItem.itemIndex];
					tempBlock.type = (Block)System.Enum.Parse(typeof(Block), "ITEM_" + tempItem.zodiacName);
					tempBlock.blockTransform.tag = "ITEM_" + tempItem.zodiacName;

					itemDefined = true;
				}
			}
		}

		if (!itemDefined)
		{
			int tempNum = 0;

			// Colour blocks are drawn uniformly from appearBlock, so repeating a colour in that
			// array raises its share. An entry other than Y, R, G or B leaves the block typed NONE
			// with its previous materials.
			tempNum = Random.Range (0, _dontStopManager.appearBlock.Length);

			switch (_dontStopManager.appearBlock [tempNum])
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
				default:
					break;
			}
		}

		// Registration happens after the materials are set, so a colour that is currently banned
		// is immediately repainted with its Ban materials.
		if (tempBlock.type.Equals(Block.Y))
		{
			yBlockLists.Add(tempBlock);

			if (_dontStopManager.banBlock == Block.Y)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[0];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[0];
			}
		}
		else if (tempBlock.type.Equals(Block.R))
		{
			rBlockLists.Add(tempBlock);

			if (_dontStopManager.banBlock == Block.R)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[1];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[1];
			}
		}
		else if (tempBlock.type.Equals(Block.G))
		{
			gBlockLists.Add(tempBlock);

			if (_dontStopManager.banBlock == Block.G)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[2];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[2];
			}
		}
		else if (tempBlock.type.Equals(Block.B))
		{
			bBlockLists.Add(tempBlock);

			if (_dontStopManager.banBlock == Block.B)
			{
				tempBlock.blockRenderer.material = blockMaterialBan[3];
				tempBlock.blockChildRenderer.material = blockMaterialInBan[3];
			}
		}

		// ClearPick disabled these renderers when the block last left play; they are turned back
		// on before the block moves.
		tempBlock.blockRenderer.enabled = true;
		tempBlock.blockChildRenderer.enabled = true;

		Vector3 position = new Vector3(int.Parse(names[0]), int.Parse(names[1]), int.Parse(names[2]));

		// Starts at local y -30, the same height as _basePos, with x and z centred by _gridCenter,
		// and at half scale.
		tempBlock.blockTransform.localPosition = new Vector3(position.x - _gridCenter, -30, position.z - _gridCenter);
		tempBlock.blockTransform.localScale = Vector3.one * 0.5f;

		// Time.time stays fixed within a frame, so when nothing yields in between, this delay is
		// exactly one beat and the rise ends on the next beat.
		float delay = _dontStopManager.beat - (Time.time - shuffleStart);

		// Linear rise to the layer's height. The block is added to workBlockLists and its collider
		// is enabled only on completion, so taps during the rise find nothing in InBlock.
		tempBlock.blockTransform.DOLocalMoveY(position.y, delay).SetEase(Ease.Linear).OnComplete(() =>
		{
			workBlockLists.Add(tempBlock);

			tempBlock.blockCollider.enabled = true;
			tempBlock.selected = false;

			// Elastic growth to full size over one beat. A Scorpius item fires its ItemManager
			// effect as soon as it is fully grown, without being tapped.
			tempBlock.blockTransform.DOScale(1f, _dontStopManager.beat).SetEase(Ease.InOutElastic).OnComplete(() =>
			{
				if (tempBlock.type.Equals(Block.ITEM_SCORPIUS))
				{
					_itemManager.Scorpius(tempBlock.name);
				}
			});
		});
	}

	#endregion

	#region Block Insert

	/// <summary>
	/// Entry point for a tap on a block object. It maps the object to its component by name, and
	/// only blocks in workBlockLists count. The tap must land on the beat: at least one of the four
	/// pairs of moving notes must be closer than 150 × screenRate, or fever mode must be on. An
	/// on-beat tap joins the pick and goes to BlockInsert; an off-beat tap breaks the combo and
	/// costs a shield or the fever instead.
	/// </summary>
	public void InBlock(GameObject sBlock)
	{
		BlockComponents tempBlock = workBlockLists.Find (x => x.name == sBlock.name);

		if (tempBlock != null)
		{
			// While an item is already in the pick, taps on other items are ignored without any
			// effect; colour taps still proceed.
			if (!clickItem || clickItem && !tempBlock.type.ToString().Contains("ITEM"))
			{
				// The tolerance scales with screenRate; for example, at screenRate 2 a note pair
				// must be closer than 300 local units.
				float clickRegion = 150 * _manager.screenRate;

				float d1 = Vector3.Distance(_dontStopManager.movingNote[0].transform.localPosition, _dontStopManager.movingNote[1].transform.localPosition);
				float d2 = Vector3.Distance(_dontStopManager.movingNote[2].transform.localPosition, _dontStopManager.movingNote[3].transform.localPosition);
				float d3 = Vector3.Distance(_dontStopManager.movingNote[4].transform.localPosition, _dontStopManager.movingNote[5].transform.localPosition);
				float d4 = Vector3.Distance(_dontStopManager.movingNote[6].transform.localPosition, _dontStopManager.movingNote[7].transform.localPosition);

				if (d1 < clickRegion || d2 < clickRegion || d3 < clickRegion || d4 < clickRegion || _dontStopManager.feverMode == true)
				{
					// Disabling the collider stops the same block from being tapped twice within
					// one pick.
					tempBlock.blockCollider.enabled = false;
					tempBlock.selected = true;

					selectedBlockLists.Add(tempBlock);

					BlockInsert(sBlock);
				}
				else
				{
					combo.Clear();

					// A stored shield absorbs the miss only while feverCombo has entries.
					// Otherwise the incorrect sound plays and FeverClear runs. Unlike InCorrect,
					// this path does not lower HP.
					if (_dontStopManager.feverShieldCount > 0 && feverCombo.Count > 0)
					{
						_dontStopSoundManager.PlayShield();
						// The count is decremented before indexing, so the icon greyed out is the
						// last one still lit; with three shields, index 2 goes grey.
						_dontStopManager.feverShieldCount--;

						_dontStopManager.feverShield[_dontStopManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

						// DOKill stops any previous flash, and the scales are reset to 1, so
						// overlapping misses restart the animation from the beginning.
						_dontStopManager.feverShieldEffect.DOKill();
						_dontStopManager.feverShieldEffectIn.DOKill();

						_dontStopManager.feverShieldEffect.transform.localScale = Vector3.one;
						_dontStopManager.feverShieldEffectIn.transform.localScale = Vector3.one;

						// Shield flash: the outer image fades in over 0.2 s, then from 0.2 s fades
						// out while scaling to 2; the inner image does the same starting at 0.3 s.
						// Both images return to scale 1 afterwards.
						_dontStopManager.feverShieldEffect.DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.feverShieldEffect.gameObject.SetActive(true);
						});

						_dontStopManager.feverShieldEffect.DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.feverShieldEffect.gameObject.SetActive(false);
						});

						_dontStopManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.feverShieldEffect.transform.localScale = Vector3.one;
						});

						_dontStopManager.feverShieldEffectIn.DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.feverShieldEffectIn.gameObject.SetActive(true);
						});

						_dontStopManager.feverShieldEffectIn.DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.feverShieldEffectIn.gameObject.SetActive(false);
						});

						_dontStopManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.feverShieldEffectIn.transform.localScale = Vector3.one;
						});
					}
					else
					{
						_dontStopSoundManager.PlayIncorrect();
						_dontStopManager.FeverClear();
					}

					// MissEffect runs for every off-beat tap, whether or not a shield absorbed it.
					_dontStopManager.MissEffect();
				}
			}
		}
	}

	/// <summary>
	/// Advances the chain after a block has been appended to selectedBlockLists. The branch is
	/// chosen by the pick count, which is the block's position in the chain, and an item may fill
	/// any position and counts toward the length. A completed chain runs BlockEffect, then Correct
	/// (or InCorrect if the colour is banned), then ClearPick. A wrong colour calls InCorrect and
	/// CancelPick, then retries the tapped block as the first pick of a new chain.
	/// </summary>
	void BlockInsert(GameObject sBlock)
	{
		// In fever, every on-beat tap is a one-block chain scored as Y, whatever the block's real
		// type.
		if (_dontStopManager.feverMode == true)
		{
			_dontStopSoundManager.PlayTouch();
			BlockEffect();
			Correct(Block.Y);
			ClearPick();
		}
		else
		{
			int pickBlockCount = selectedBlockLists.Count;

			// First pick: a Y completes at once; R, G or B starts a chain and is highlighted; an
			// item starts an item-led chain that has no colour yet.
			if (pickBlockCount == 1)
			{
				if (selectedBlockLists[0].type.Equals(Block.Y))
				{
					linkBlock = Block.Y;

					FloorChange(Block.Y);

					_dontStopManager.ChangeMovingNoteColor(linkBlock);

					// A banned colour still completes the chain, but as a failure. Particles play
					// without item powers (BlockEffect(false)), HP is lost, and the blocks still
					// leave the board.
					if (_dontStopManager.banBlock != linkBlock)
					{
						_dontStopSoundManager.PlayTouch();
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
				else if (!selectedBlockLists[0].type.ToString().Contains("ITEM"))
				{
					// A banned colour may start a chain; only the sound differs here, and the
					// penalty is applied when the chain completes.
					if (_dontStopManager.banBlock != selectedBlockLists[0].type)
					{
						_dontStopSoundManager.PlayTouch();
					}
					else
					{
						_dontStopSoundManager.PlayBanTouch();
					}

					Block tempBlock = selectedBlockLists[0].type;

					linkBlock = tempBlock;

					FloorChange(tempBlock);

					_dontStopManager.ChangeMovingNoteColor(linkBlock);

					selectedBlockLists[0].blockChildRenderer.material = materialSelect;
				}
				else
				{
					clickItem = true;

					_dontStopSoundManager.PlayTouch();
					selectedBlockLists[0].blockChildRenderer.material = materialSelect;

					// linkBlock stays NONE until the next colour pick sets it, and the floor shows
					// the neutral particle.
					linkBlock = Block.NONE;

					FloorChange(Block.NONE);
				}
			}
			else if (pickBlockCount == 2)
			{
				// Second pick with no item: a matching R completes an R chain, and a matching G or
				// B continues. An item joins, and either completes an R chain or continues a
				// longer one. Any other type breaks the chain.
				if (!clickItem)
				{
					if (selectedBlockLists[1].type.Equals(linkBlock))
					{
						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.R)
						{
							if (_dontStopManager.banBlock != linkBlock)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[1].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
							}

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else if (selectedBlockLists[1].type.ToString().Contains("ITEM"))
					{
						clickItem = true;

						if (linkBlock == Block.R)
						{
							if (_dontStopManager.banBlock != linkBlock)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[1].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
							}

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else
					{
						// After a mismatch, the tapped block is retried from scratch. CancelPick
						// re-enabled its collider and emptied the pick, so InBlock selects it as
						// the first block of a new chain and checks the beat again. For example,
						// picking G then R costs HP, then starts an R chain with the R block.
						InCorrect();
						CancelPick();

						InBlock(sBlock);
					}
				}
				else
				{
					// Second pick after an item: the colour picked now decides the chain, so an
					// item plus R completes at two picks, while G or B continue. A Y breaks the
					// chain. Any other type is removed from the pick without penalty and its
					// collider is re-enabled.
					if (selectedBlockLists[1].type.Equals(Block.R) || selectedBlockLists[1].type.Equals(Block.G) || selectedBlockLists[1].type.Equals(Block.B))
					{
						Block tempBlock = selectedBlockLists[1].type;

						linkBlock = tempBlock;

						FloorChange(tempBlock);

						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.R)
						{
							if (_dontStopManager.banBlock != linkBlock || _dontStopManager.feverMode == true)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[0].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
							}

							selectedBlockLists[1].blockChildRenderer.material = materialSelect;
						}
					}
					else if (selectedBlockLists[1].type.Equals(Block.Y))
					{
						InCorrect();
						CancelPick();

						InBlock(sBlock);
					}
					else
					{
						selectedBlockLists[1].blockCollider.enabled = true;
						selectedBlockLists[1].selected = false;

						selectedBlockLists.RemoveAt(1);
					}
				}
			}
			else if (pickBlockCount == 3)
			{
				// Third pick follows the same pattern one step longer. G completes on a third
				// matching block or with an item in the third slot, B continues, and any other
				// type breaks the chain and is retried.
				if (!clickItem)
				{
					if (selectedBlockLists[2].type.Equals(linkBlock))
					{
						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.G)
						{
							if (_dontStopManager.banBlock != linkBlock)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[2].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
							}

							selectedBlockLists[2].blockChildRenderer.material = materialSelect;
						}
					}
					else if (selectedBlockLists[2].type.ToString().Contains("ITEM"))
					{
						clickItem = true;

						if (linkBlock == Block.G)
						{
							if (_dontStopManager.banBlock != linkBlock)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[2].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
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
					// With an item already in the pick, a G here completes the chain (the item
					// counts as one of the three), B continues, Y or R breaks the chain, and any
					// other type is dropped.
					if (selectedBlockLists[2].type.Equals(Block.G) || selectedBlockLists[2].type.Equals(Block.B))
					{
						Block tempBlock = selectedBlockLists[2].type;

						linkBlock = tempBlock;

						FloorChange(tempBlock);

						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.G)
						{
							if (_dontStopManager.banBlock != linkBlock || _dontStopManager.feverMode == true)
							{
								_dontStopSoundManager.PlayTouch();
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
							if (_dontStopManager.banBlock != selectedBlockLists[2].type)
							{
								_dontStopSoundManager.PlayTouch();
							}
							else
							{
								_dontStopSoundManager.PlayBanTouch();
							}

							selectedBlockLists[2].blockChildRenderer.material = materialSelect;
						}
					}
					else if (selectedBlockLists[2].type.Equals(Block.Y) || selectedBlockLists[2].type.Equals(Block.R))
					{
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
			else if (pickBlockCount == 4)
			{
				// Fourth pick. A matching B, or an item joining a B chain, completes it; other
				// mismatches break the chain and are retried. After an item, a B completes the
				// chain, Y, R or G break it, and any other type is dropped.
				if (!clickItem)
				{
					if (selectedBlockLists[3].type.Equals(linkBlock))
					{
						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.B)
						{
							if (_dontStopManager.banBlock != linkBlock || _dontStopManager.feverMode == true)
							{
								_dontStopSoundManager.PlayTouch();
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
						clickItem = true;

						if (linkBlock == Block.B)
						{
							if (_dontStopManager.banBlock != linkBlock)
							{
								_dontStopSoundManager.PlayTouch();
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
					if (selectedBlockLists[3].type.Equals(Block.B))
					{
						Block tempBlock = selectedBlockLists[3].type;

						linkBlock = tempBlock;

						FloorChange(tempBlock);

						_dontStopManager.ChangeMovingNoteColor(linkBlock);

						if (linkBlock == Block.B)
						{
							if (_dontStopManager.banBlock != linkBlock || _dontStopManager.feverMode == true)
							{
								_dontStopSoundManager.PlayTouch();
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
						InCorrect();
						CancelPick();

						InBlock(sBlock);
					}
					else
					{
						selectedBlockLists[3].blockCollider.enabled = true;
						selectedBlockLists[3].selected = false;

						selectedBlockLists.RemoveAt(3);
					}
				}
			}
		}
	}

	#endregion

	#region Input Action

	/// <summary>
	/// Keeps exactly one of the five floor particle systems playing: index 1 for Y, 2 for R, 3 for
	/// G, 4 for B, and 0 for NONE or any other type. floorParicle needs at least five entries.
	/// </summary>
	public void FloorChange(Block block)
	{
		switch (block)
		{
			case Block.Y:
				_dontStopManager.floorParicle[0].Stop();
				_dontStopManager.floorParicle[1].Play();
				_dontStopManager.floorParicle[2].Stop();
				_dontStopManager.floorParicle[3].Stop();
				_dontStopManager.floorParicle[4].Stop();
				break;
			case Block.R:
				_dontStopManager.floorParicle[0].Stop();
				_dontStopManager.floorParicle[1].Stop();
				_dontStopManager.floorParicle[2].Play();
				_dontStopManager.floorParicle[3].Stop();
				_dontStopManager.floorParicle[4].Stop();
				break;
			case Block.G:
				_dontStopManager.floorParicle[0].Stop();
				_dontStopManager.floorParicle[1].Stop();
				_dontStopManager.floorParicle[2].Stop();
				_dontStopManager.floorParicle[3].Play();
				_dontStopManager.floorParicle[4].Stop();
				break;
			case Block.B:
				_dontStopManager.floorParicle[0].Stop();
				_dontStopManager.floorParicle[1].Stop();
				_dontStopManager.floorParicle[2].Stop();
				_dontStopManager.floorParicle[3].Stop();
				_dontStopManager.floorParicle[4].Play();
				break;
			default:
				_dontStopManager.floorParicle[0].Play();
				_dontStopManager.floorParicle[1].Stop();
				_dontStopManager.floorParicle[2].Stop();
				_dontStopManager.floorParicle[3].Stop();
				_dontStopManager.floorParicle[4].Stop();
				break;
		}
	}

	/// <summary>
	/// Plays the next instance of a ring pool at pos. It stops the instance, moves it, plays it,
	/// then advances the index and wraps to 0 at the list count. Each colour has its own pool,
	/// while the default NONE and every item type share the item pool.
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
	/// Plays an explosion for each block in the pick. Only when success is true and fever is off
	/// does it also trigger each picked item's ItemManager power with its itemEffect and
	/// itemInEffect flash. Flash slots 0 to 8 belong to Aries, Gemini, Cancer, Leo, Libra,
	/// Scorpius, Sagittarius, Capricornus and Aquarius; Taurus, Virgo and Pisces get particles
	/// only. It must run before ClearPick, which resets the types and linkBlock that these calls
	/// read.
	/// </summary>
	void BlockEffect(bool success = true)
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
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						// Aries, Cancer, Scorpius and Capricornus receive the item block's cell
						// name "x:layer:z"; Gemini, Leo and Aquarius take no argument.
						_itemManager.Aries(selectedBlockLists[i].name);

						_dontStopManager.itemEffect[0].DOKill();
						_dontStopManager.itemInEffect[0].DOKill();

						_dontStopManager.itemEffect[0].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[0].transform.localScale = Vector3.one;

						// This uses the same flash timing as the shield effect: fade in over 0.2
						// s, then fade out and scale to 2 from 0.2 s, with the inner image
						// starting at 0.3 s, and finally a reset to scale 1.
						_dontStopManager.itemEffect[0].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[0].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[0].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[0].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[0].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[0].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[0].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[0].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[0].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[0].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[0].transform.localScale = Vector3.one;
						});
					}
					
					break;
				case Block.ITEM_TAURUS:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					break;
				case Block.ITEM_GEMINI:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Gemini();

						_dontStopManager.itemEffect[1].DOKill();
						_dontStopManager.itemInEffect[1].DOKill();

						_dontStopManager.itemEffect[1].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[1].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[1].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[1].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[1].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[1].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[1].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[1].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[1].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[1].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[1].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[1].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[1].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_CANCER:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Cancer(selectedBlockLists[i].name);

						_dontStopManager.itemEffect[2].DOKill();
						_dontStopManager.itemInEffect[2].DOKill();

						_dontStopManager.itemEffect[2].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[2].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[2].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[2].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[2].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[2].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[2].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[2].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[2].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[2].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[2].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[2].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[2].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_LEO:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Leo();

						_dontStopManager.itemEffect[3].DOKill();
						_dontStopManager.itemInEffect[3].DOKill();

						_dontStopManager.itemEffect[3].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[3].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[3].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[3].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[3].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[3].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[3].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[3].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[3].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[3].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[3].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[3].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[3].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_VIRGO:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					break;
				case Block.ITEM_LIBRA:
					// Libra instantiates a new explosionItem rather than using the pool, and its
					// power receives the chain colour linkBlock.
					Instantiate(explosionItem, selectedBlockLists[i].blockTransform.position, Quaternion.identity);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Libra(linkBlock);

						_dontStopManager.itemEffect[4].DOKill();
						_dontStopManager.itemInEffect[4].DOKill();

						_dontStopManager.itemEffect[4].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[4].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[4].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[4].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[4].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[4].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[4].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[4].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[4].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[4].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[4].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[4].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[4].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_SCORPIUS:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Scorpius(selectedBlockLists[i].name);

						_dontStopManager.itemEffect[5].DOKill();
						_dontStopManager.itemInEffect[5].DOKill();

						_dontStopManager.itemEffect[5].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[5].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[5].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[5].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[5].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[5].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[5].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[5].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[5].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[5].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[5].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[5].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[5].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_SAGITTARIUS:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					// Sagittarius is called first, and its bool result decides whether the flash
					// plays. When success is false or fever is on, && short-circuits and
					// Sagittarius is not called at all.
					if (success && _dontStopManager.feverMode == false && _itemManager.Sagittarius(linkBlock))
					{
						_dontStopManager.itemEffect[6].DOKill();
						_dontStopManager.itemInEffect[6].DOKill();

						_dontStopManager.itemEffect[6].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[6].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[6].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[6].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[6].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[6].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[6].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[6].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[6].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[6].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[6].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[6].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[6].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_CAPRICORNUS:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Capricornus(selectedBlockLists[i].name);

						_dontStopManager.itemEffect[7].DOKill();
						_dontStopManager.itemInEffect[7].DOKill();

						_dontStopManager.itemEffect[7].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[7].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[7].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[7].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[7].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[7].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[7].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[7].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[7].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[7].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[7].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[7].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[7].transform.localScale = Vector3.one;
						});
					}

					break;
				case Block.ITEM_AQUARIUS:
					ParticleEffect(selectedBlockLists[i].blockTransform.position);
					if (success && _dontStopManager.feverMode == false)
					{
						_itemManager.Aquarius();

						_dontStopManager.itemEffect[8].DOKill();
						_dontStopManager.itemInEffect[8].DOKill();

						_dontStopManager.itemEffect[8].transform.localScale = Vector3.one;
						_dontStopManager.itemInEffect[8].transform.localScale = Vector3.one;

						_dontStopManager.itemEffect[8].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemEffect[8].gameObject.SetActive(true);
						});

						_dontStopManager.itemEffect[8].DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[8].gameObject.SetActive(false);
						});

						_dontStopManager.itemEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
						{
							_dontStopManager.itemEffect[8].transform.localScale = Vector3.one;
						});

						_dontStopManager.itemInEffect[8].DOFade(1, 0.2f).OnStart(() =>
						{
							_dontStopManager.itemInEffect[8].gameObject.SetActive(true);
						});

						_dontStopManager.itemInEffect[8].DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[8].gameObject.SetActive(false);
						});

						_dontStopManager.itemInEffect[8].transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
						{
							_dontStopManager.itemInEffect[8].transform.localScale = Vector3.one;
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

	#endregion

	#region Check

	/// <summary>
	/// Applies the reward for a completed chain of the given type: HP from blockHp, and score and
	/// coins from their tables. Outside fever, the type is pushed onto combo and the score is
	/// multiplied by the combo length. In fever, the multiplier is a fixed 3 and the manager's
	/// feverCombo counter rises instead.
	/// </summary>
	void Correct(Block block)
	{
		_dontStopSoundManager.PlayCorrect();

		int blockHp = 0;
		int blockScore = 0;
		int blockCoin = 0;

		int blockIndex;

		// Only one-letter type names use a per-colour row; multi-letter names, such as item types
		// or types built by BlockAdd, fall back to row 0.
		if (block.ToString().Length == 1)
		{
			blockIndex = (int)block - 1;

			blockHp = this.blockHp[blockIndex];
			blockScore = this.blockScore[blockIndex];
			blockCoin = this.blockCoin[blockIndex];
		}
		else
		{
			blockHp = this.blockHp[0];
			blockScore = this.blockScore[0];
			blockCoin = this.blockCoin[0];
		}

		if (!_dontStopManager.feverMode)
		{
			combo.Add(block);

			_dontStopManager.HpIncrease(blockHp);
			// Score per chain is round(table score × combo.Count × totalScorePlusRate); for
			// example, 20 × 3 × 1.5 = 90 for the third chain in a row. Coins ignore the combo:
			// round(4 × 1.5) = 6 at the same rate.
			_dontStopManager.score += Mathf.RoundToInt(blockScore * combo.Count * _dontStopManager.totalScorePlusRate);
			// The label is the localized "Score" string for the current country index, followed by
			// the running score.
			_dontStopManager.scoreText.text = System.String.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _dontStopManager.score);

			_dontStopManager.rewardCoin += Mathf.RoundToInt(blockCoin * _dontStopManager.totalCoinPlusRate);

			_dontStopManager.FeverAdd(block);

			_dontStopManager.ComboEffect();
		}
		else
		{
			_dontStopManager.HpIncrease(blockHp);
			_dontStopManager.score += Mathf.RoundToInt(blockScore * 3 * _dontStopManager.totalScorePlusRate);
			_dontStopManager.scoreText.text = System.String.Format("{0}:{1}", Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex], _dontStopManager.score);

			_dontStopManager.rewardCoin += Mathf.RoundToInt(blockCoin * _dontStopManager.totalCoinPlusRate);

			_dontStopManager.feverCombo++;

			_dontStopManager.FeverEffect();
		}
	}

	/// <summary>
	/// Penalty for a wrong or banned chain. It clears combo, then either spends a shield (when any
	/// remain and feverCombo has entries) or plays the incorrect sound and clears the fever. In
	/// every case it lowers HP by value and plays IncorrectEffect. Every call in this class uses
	/// the default of 10.
	/// </summary>
	void InCorrect(int value = 10)
	{
		combo.Clear();

		if (_dontStopManager.feverShieldCount > 0 && feverCombo.Count > 0)
		{
			_dontStopSoundManager.PlayShield();
			_dontStopManager.feverShieldCount--;

			// The count is decremented before indexing, so the icon greyed out is the last one
			// still lit.
			_dontStopManager.feverShield[_dontStopManager.feverShieldCount].DOColor(_manager.colorGray, 0.3f);

			_dontStopManager.feverShieldEffect.DOKill();
			_dontStopManager.feverShieldEffectIn.DOKill();

			_dontStopManager.feverShieldEffect.transform.localScale = Vector3.one;
			_dontStopManager.feverShieldEffectIn.transform.localScale = Vector3.one;

			_dontStopManager.feverShieldEffect.DOFade(1, 0.2f).OnStart(() =>
			{
				_dontStopManager.feverShieldEffect.gameObject.SetActive(true);
			});

			_dontStopManager.feverShieldEffect.DOFade(0, 0.2f).SetDelay(0.2f).OnComplete(() =>
			{
				_dontStopManager.feverShieldEffect.gameObject.SetActive(false);
			});

			_dontStopManager.feverShieldEffect.transform.DOScale(2, 0.2f).SetDelay(0.2f).OnComplete(() =>
			{
				_dontStopManager.feverShieldEffect.transform.localScale = Vector3.one;
			});

			_dontStopManager.feverShieldEffectIn.DOFade(1, 0.2f).OnStart(() =>
			{
				_dontStopManager.feverShieldEffectIn.gameObject.SetActive(true);
			});

			_dontStopManager.feverShieldEffectIn.DOFade(0, 0.2f).SetDelay(0.3f).OnComplete(() =>
			{
				_dontStopManager.feverShieldEffectIn.gameObject.SetActive(false);
			});

			_dontStopManager.feverShieldEffectIn.transform.DOScale(2, 0.2f).SetDelay(0.3f).OnComplete(() =>
			{
				_dontStopManager.feverShieldEffectIn.transform.localScale = Vector3.one;
			});
		}
		else
		{
			_dontStopSoundManager.PlayIncorrect();
			_dontStopManager.FeverClear();
		}

		_dontStopManager.HpDecrease(value);
		_dontStopManager.IncorrectEffect();
	}

	/// <summary>
	/// Returns every picked block to the pool. It drops the block from its colour list, resets the
	/// type to NONE and the tag to "ready", parks it at _basePos, disables its collider and
	/// renderers, and moves it from workBlockLists to restBlockLists so BlockDefine can reuse the
	/// cell. It then empties the pick, resets clickItem and linkBlock, and lets DontStopManager
	/// check for fever. The floor particle is left as it was.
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
				default:
					break;
			}

			selectedBlockLists[i].type = Block.NONE;
			selectedBlockLists[i].blockTransform.tag = "ready";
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

		_dontStopManager.FeverCheck();
	}

	/// <summary>
	/// Undoes a pick without removing any blocks. Each block gets its own inner material back (the
	/// Ban variant for the banned colour, a per-item material for items), its collider is
	/// re-enabled and it is unselected. The pick, clickItem and linkBlock are then cleared and the
	/// floor shows the neutral particle. The blocks stay in workBlockLists and can be tapped again.
	/// </summary>
	void CancelPick()
	{
		for (int i = 0; i < selectedBlockLists.Count; i++)
		{
			switch (selectedBlockLists[i].type)
			{
				case Block.Y:
					if (_dontStopManager.banBlock != Block.Y)
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[0];
					}
					else
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[0];
					}
					break;
				case Block.R:
					if (!_dontStopManager.banBlock.Equals(Block.R))
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[1];
					}
					else
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[1];
					}
					break;
				case Block.G:
					if (_dontStopManager.banBlock != Block.G)
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[2];
					}
					else
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[2];
					}
					break;
				case Block.B:
					if (_dontStopManager.banBlock != Block.B)
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialIn[3];
					}
					else
					{
						selectedBlockLists[i].blockChildRenderer.material = blockMaterialInBan[3];
					}
					break;
				// Item inner materials follow zodiac order, from 0 for ARIES to 11 for PISCES.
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
				default:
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

	#endregion

	#region Block Util

	/// <summary>
	/// Flat index of a local position: (x + center) × size + (z + center) + y × layer, the inverse
	/// of the decomposition in Awake. With _gridSize 5, (-2, 1, 0) gives 0 × 5 + 2 + 25 = 27. The
	/// cast truncates the float sum, so positions should lie on whole grid steps.
	/// </summary>
	int GetBlockNumber(Vector3 pos)
	{
		return (int)((pos.x + _gridCenter) * _gridSize + (pos.z + _gridCenter) + pos.y * _layerBlockNum);
	}

	/// <summary>
	/// Cell name "x:layer:z" for a local position, with x and z shifted by the centre rounded down.
	/// With _gridSize 5, (-2, 1, 0) becomes "0:1:2", the same name Awake gives the pooled block at
	/// index 27.
	/// </summary>
	string GetBlockName(Vector3 pos)
	{
		return Mathf.RoundToInt (pos.x + Mathf.FloorToInt (_gridCenter)) + ":" + Mathf.RoundToInt (pos.y) + ":" + Mathf.RoundToInt (pos.z + Mathf.FloorToInt (_gridCenter));
	}

	#endregion

	#region Block Condition Method

	/// <summary>
	/// Merges colour types letter by letter. Each name is split into single characters, each
	/// character is parsed as a Block member, duplicates are dropped, the set is sorted by enum
	/// value, and the letters are joined and parsed back. An argument whose value is 0 returns the
	/// other argument unchanged. Every letter and every sorted combination must be a Block member,
	/// or Enum.Parse throws.
	/// </summary>
	public Block BlockAdd(Block A, Block B)
	{
		if (A == 0)
		{
			return B;
		}

		if (B == 0)
		{
			return A;
		}

		Block tempBlock;

		string tempA = A.ToString();
		string tempB = B.ToString();

		List<Block> tempBlockList = new List<Block>();

		// 여러 컬러(무지갯빛)의 블록에 단일 컬러(단일 색)더하기
		for (int i = 0; i < tempA.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempA.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		for (int i = 0; i < tempB.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempB.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		// Sorting by enum value fixes the letter order of the result, so BlockAdd(R, Y) and
		// BlockAdd(Y, R) return the same member, and adding a colour that is already present
		// changes nothing.
		tempBlockList.Sort();

		StringBuilder tempString = new StringBuilder();

		for (int i = 0; i < tempBlockList.Count; i++)
		{
			tempString.Append(tempBlockList[i].ToString());
		}

		tempBlock = (Block)System.Enum.Parse(typeof(Block), tempString.ToString());

		return tempBlock;
	}

	/// <summary>
	/// Three-way merge. A 0 argument falls back to the two-argument overload; otherwise the same
	/// letter union is taken over all three names.
	/// </summary>
	public Block BlockAdd(Block A, Block B, Block C)
	{
		if (A == 0)
		{
			return BlockAdd(B, C);
		}

		if (B == 0)
		{
			return BlockAdd(A, C);
		}

		if (C == 0)
		{
			return BlockAdd(A, B);
		}

		Block tempBlock;

		string tempA = A.ToString();
		string tempB = B.ToString();
		string tempC = C.ToString();

		List<Block> tempBlockList = new List<Block>();

		// 여러 컬러(무지갯빛)의 블록에 단일 컬러(단일 색)더하기
		for (int i = 0; i < tempA.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempA.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		for (int i = 0; i < tempB.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempB.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		for (int i = 0; i < tempC.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempC.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		tempBlockList.Sort();

		StringBuilder tempString = new StringBuilder();

		for (int i = 0; i < tempBlockList.Count; i++)
		{
			tempString.Append(tempBlockList[i].ToString());
		}

		tempBlock = (Block)System.Enum.Parse(typeof(Block), tempString.ToString());

		return tempBlock;
	}

	/// <summary>
	/// Removes B's letters from A. A is split into letters, each of B's letters that is present is
	/// removed, and the remainder is sorted and parsed back. An input of NONE returns NONE, and
	/// removing every letter also returns NONE instead of parsing an empty name. For example,
	/// removing R from the type built from Y, R and G leaves the member built from Y and G.
	/// </summary>
	public Block BlockRemove(Block A, Block B)
	{
		if (A.Equals(Block.NONE)) return Block.NONE;
		Block tempBlock;

		string tempA = A.ToString();
		string tempB = B.ToString();

		List<Block> tempBlockList = new List<Block>();

		for (int i = 0; i < tempA.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempA.Substring(i, 1));

			if (!tempBlockList.Contains(tempColor))
			{
				tempBlockList.Add(tempColor);
			}
		}

		for (int i = 0; i < tempB.Length; i++)
		{
			Block tempColor = (Block)System.Enum.Parse(typeof(Block), tempB.Substring(i, 1));

			// Letters of B that are not in A are ignored, so removing an absent colour returns A's
			// own member.
			if (tempBlockList.Contains(tempColor))
			{
				tempBlockList.Remove(tempColor);
			}
		}

		tempBlockList.Sort();

		StringBuilder tempString = new StringBuilder();

		for (int i = 0; i < tempBlockList.Count; i++)
		{
			tempString.Append(tempBlockList[i].ToString());
		}

		if (tempString.Length == 0) return Block.NONE;
		tempBlock = (Block)System.Enum.Parse(typeof(Block), tempString.ToString());

		return tempBlock;
	}

	#endregion
}
