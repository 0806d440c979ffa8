/*
 * Keeps the twelve zodiac items' level tables, each player's item levels and the effect values in
 * force, and carries out each item's effect on whichever game board is live. SetXMLValue fills the
 * tables, and SetItemLevelArray must supply the level array before ItemInit copies levels into the
 * item records and ItemSetting looks up each item's cost and spawn rate. The board effects read an
 * "x:y:z" cell string, gather nearby blocks that are in play and not selected, and pass them to
 * TargetDestroy. TargetDestroy parks those blocks in the rest pool and calls the mode's
 * HpIncrease. Each board effect tests the mode singletons in a fixed order (standard, challenge,
 * sudden death, double step, no mercy, off beat, versus) and acts on the first one that is not
 * null; only the versus branch uses the user index. Timed effects are coroutines that restart
 * themselves each frame while a timer counts down, and the Gemini and Aquarius ones restore the
 * level 0 table value when the timer ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

public class ItemManager : Singleton<ItemManager> {
	/// <summary>
	/// Per-item upgrade levels indexed by zodiac ordinal. SetItemLevelArray stores the caller's
	/// array object itself, so ItemLevelAdd's increments are visible through that same array.
	/// Unlike items[i].level, a locked item keeps its stored level here, and this array is what
	/// GetItemLevelString saves.
	/// </summary>
	ObscuredInt[] itemLevel;
	/// <summary>
	/// Runtime item records, one per zodiac ordinal from 0 to 11. ItemInit fills their index, name,
	/// icons and level, and ItemSetting derives cost and spawn rate from the level. The effect
	/// methods read the level from fixed slots, such as 1 for Taurus, 4 for Leo and 11 for Pisces.
	/// </summary>
	ItemInfo[] items = new ItemInfo[12];
	/// <summary>
	/// Icons assigned in the Unity inspector in zodiac order. ItemInit copies entry i, and the
	/// matching lock icon below, into items[i].
	/// </summary>
	public Sprite[] itemSprite = new Sprite[12];
	public Sprite[] itemLockSprite = new Sprite[12];
	/// <summary>
	/// Upgrade cost table laid out as [item][level]: 12 rows of 11 levels, so any level used as an
	/// index must lie in 0 to 10. SetXMLValue writes the entries. readonly only fixes the outer
	/// array, not its contents. Example: an item at level 3 has ItemSetting read row i, column 3.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredInt[][] itemUpgradeCosts =
		new ObscuredInt[12][]{
		new ObscuredInt[11], new ObscuredInt[11], new ObscuredInt[11],
		new ObscuredInt[11], new ObscuredInt[11], new ObscuredInt[11],
		new ObscuredInt[11], new ObscuredInt[11], new ObscuredInt[11],
		new ObscuredInt[11], new ObscuredInt[11], new ObscuredInt[11]
	};//itemLevel = 11
	/// <summary>
	/// Spawn rate table with the same [item][level] shape and the same 0 to 10 level range as the
	/// cost table. It is filled from each item's SpawnRates/Rate nodes.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[][] itemSpawnRates =
		new ObscuredFloat[12][]{
		new ObscuredFloat[11], new ObscuredFloat[11], new ObscuredFloat[11],
		new ObscuredFloat[11], new ObscuredFloat[11], new ObscuredFloat[11],
		new ObscuredFloat[11], new ObscuredFloat[11], new ObscuredFloat[11],
		new ObscuredFloat[11], new ObscuredFloat[11], new ObscuredFloat[11]
	};//itemLevel = 11

	/// <summary>
	/// Effect values in force for player 0, overwritten from the level tables when an item fires.
	/// The 1.0 and 0 starting values stay until the first use. Taurus, Virgo and Pisces set theirs
	/// with no timer, and nothing in this class resets them. Gemini and Aquarius restore the level
	/// 0 table value when their timers run out.
	/// </summary>
	[System.NonSerialized]public ObscuredFloat taurusScoreRate = 1.0f;
	[System.NonSerialized]public ObscuredFloat geminiCoinPlusRate = 1.0f;
	[System.NonSerialized]public ObscuredFloat virgoFeverTimePlus = 0f;
	/// <summary>
	/// Number of blocks a Libra use tries to remove. Each Libra call overwrites it from
	/// libraDestroyCountLevel before using it as the loop bound.
	/// </summary>
	[System.NonSerialized]public ObscuredInt libraDestroyCount = 0;
	/// <summary>
	/// Delay in seconds before a Scorpius blast. Scorpius replaces the 999 starting value from its
	/// level table before each coroutine reads it.
	/// </summary>
	[System.NonSerialized]public ObscuredFloat scorpiusExplosionTime = 999f;
	[System.NonSerialized]public ObscuredFloat aquariusHealingRate = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesCoinPlusRate = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesScoreRate = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesHealingRate = 1.0f;
	/// <summary>
	/// Player 1 copies of the effect values. They are written only when an effect method gets a
	/// user other than 0, so in versus each player keeps separate rates.
	/// </summary>
	[System.NonSerialized]public ObscuredFloat taurusScoreRate2 = 1.0f;
	[System.NonSerialized]public ObscuredFloat geminiCoinPlusRate2 = 1.0f;
	[System.NonSerialized]public ObscuredFloat virgoFeverTimePlus2 = 0f;
	[System.NonSerialized]public ObscuredFloat aquariusHealingRate2 = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesCoinPlusRate2 = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesScoreRate2 = 1.0f;
	[System.NonSerialized]public ObscuredFloat piscesHealingRate2 = 1.0f;
	/// <summary>
	/// Per-level effect tables, 11 entries each. Each is indexed by the owning item's level and
	/// filled by LoadFloatLevels from the XML.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] taurusScoreRateLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Gemini coin rates by level. GeminiCoroutine writes the item's level entry each frame and
	/// entry 0 when its timer ends, so entry 0 is the value left in place after the effect.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] geminiCoinRateLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Fever time additions by level. Virgo copies one entry into virgoFeverTimePlus or its player
	/// 1 twin.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] virgoFeverTimePlusLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Integer table of Libra removal counts by level. SetXMLValue fills it with int.Parse from
	/// DestroyCount/Count nodes instead of the float loader.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredInt[] libraDestroyCountLevel =
		new ObscuredInt[11];//11
	/// <summary>
	/// Scorpius delays by level, in seconds. The entry is copied into scorpiusExplosionTime just
	/// before the blast coroutine starts.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] scorpiusExplosionTimeLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Aquarius healing rates. AquariusCoroutine writes the level entry each frame while its timer
	/// runs and entry 0 once it ends.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] aquariusHealingRateLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Pisces has three separate tables (coin, score and healing), all indexed by items[11].level
	/// and set together by Pisces.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] piscesCoinRateLevel =
		new ObscuredFloat[11];//11
	[System.NonSerialized]public readonly ObscuredFloat[] piscesScoreRateLevel =
		new ObscuredFloat[11];//11
	[System.NonSerialized]public readonly ObscuredFloat[] piscesHealingRateLevel =
		new ObscuredFloat[11];//11
	/// <summary>
	/// Seconds left on the timed effects for player 0. Each coroutine subtracts Time.deltaTime once
	/// per frame and stops restarting once the value is no longer above 0.
	/// </summary>
	[System.NonSerialized]public ObscuredFloat geminiHoldingTimer = 0f;
	[System.NonSerialized]public ObscuredFloat leoHoldingTimer = 0f;
	[System.NonSerialized]public ObscuredFloat aquariusHoldingTimer = 0f;
	/// <summary>
	/// Player 1 timers, counted down by the coroutines whose names end in 2.
	/// </summary>
	[System.NonSerialized]public ObscuredFloat geminiHoldingTimer2 = 0f;
	[System.NonSerialized]public ObscuredFloat leoHoldingTimer2 = 0f;
	[System.NonSerialized]public ObscuredFloat aquariusHoldingTimer2 = 0f;
	/// <summary>
	/// Durations in seconds by level. Gemini, Leo and Aquarius load their timer from these each
	/// time the item fires, which replaces any time left instead of adding to it.
	/// </summary>
	[System.NonSerialized]public readonly ObscuredFloat[] geminiHoldingTimeLevel =
		new ObscuredFloat[11];//11
	[System.NonSerialized]public readonly ObscuredFloat[] leoHoldingTimeLevel =
		new ObscuredFloat[11];//11
	[System.NonSerialized]public readonly ObscuredFloat[] aquariusHoldingTimeLevel =
		new ObscuredFloat[11];//11

	/// <summary>
	/// Items picked for player 0. SelectedItemInit rebuilds this in saved slot order with empty
	/// slots dropped.
	/// </summary>
	public List<ItemInfo> selectedItems = new List<ItemInfo>();//as params to gram
	/// <summary>
	/// Player 1's picks, filled from the same saved string in the same loop. After SelectedItemInit
	/// both lists hold the same entries.
	/// </summary>
	public List<ItemInfo> selectedItems2 = new List<ItemInfo>();//as params to gram

	//dummy to disable item after selecting
	[System.NonSerialized]public ObscuredBool[] disposableItem = {false, false, false};
	[System.NonSerialized]public ObscuredBool[] disposableItem2 = {false, false, false};

	/// <summary>
	/// Returns the record at a zodiac ordinal. There is no range check of its own, so an index
	/// outside 0 to 11 throws from the array access.
	/// </summary>
	public ItemInfo GetItem(int index) {
		return items[index];
	}

	/// <summary>
	/// Serialises all twelve levels as two-digit fields joined by colons, the form that
	/// ItemLevelAdd saves under the ItemLevel key. Example: levels 3, 0, 10 followed by nine zeros
	/// give 03:00:10:00:00:00:00:00:00:00:00:00.
	/// </summary>
	public ObscuredString GetItemLevelString() {
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// Walks the ZODIAC values from ARIES while their ordinal is below 12, reading itemLevel at
		// each ordinal.
		for(ZODIAC zodiac = ZODIAC.ARIES; (int)zodiac < 12; zodiac++) {
			// The 00 format asks for at least two digits, and every field gets a trailing colon,
			// including the last.
			sb.AppendFormat("{0:00}:", itemLevel[(int)zodiac]);
		}
		// Drops the final colon, so twelve three-character fields become a 35-character string.
		sb.Remove(sb.Length - 1, 1);
		return sb.ToString();
	}

	/// <summary>
	/// Must run before ItemInit, GetItemLevelString or ItemLevelAdd, since each of them indexes
	/// itemLevel.
	/// </summary>
	public void SetItemLevelArray(ObscuredInt[] array) {
		itemLevel = array;
	}

	/// <summary>
	/// Fills each record from the sprite arrays and the stored levels, then derives its cost and
	/// spawn rate. Items past the highest reached stage get level 0 in their record, while
	/// itemLevel keeps their stored value for saving.
	/// </summary>
	public void ItemInit() {
		for(ZODIAC i = ZODIAC.ARIES; (int)i < 12; i ++) {
			int temp = (int)i;//cast zodiac to int
			items[temp].itemIndex = temp;
			// The enum name becomes the record's name, so renaming a ZODIAC value changes it.
			items[temp].zodiacName = i.ToString();
			items[temp].itemIcon = itemSprite[temp];
			items[temp].itemLockIcon = itemLockSprite[temp];
			// Item t counts as unlocked when t is at most max stage minus one. Example:
			// GetMaxStage() returning 3 keeps the stored levels for items 0, 1 and 2 and gives
			// items 3 to 11 level 0.
			if(temp <= (int)Singleton<User>.Instance.GetMaxStage()-1) {
				items[temp].level = itemLevel[temp];
			} else {
				items[temp].level = 0;
			}
			// Runs after the level is chosen, so cost and spawn rate match the level just set,
			// including 0 for locked items.
			ItemSetting(temp);
		}
	}

	/// <summary>
	/// Rebuilds both selection lists from the SelectedItem preference. The preference is a
	/// colon-separated list of item indexes, with -1 for an empty slot. Example: 4:-1:7 puts
	/// items[4] and then items[7] in both lists.
	/// </summary>
	public void SelectedItemInit() {
		// Clearing first keeps repeated calls from adding the same items twice.
		selectedItems.Clear();//initialize selectedItems
		selectedItems2.Clear();//initialize selectedItems

		if(ObscuredPrefs.HasKey("SelectedItem")) {
			ObscuredString itemString = ObscuredPrefs.GetString("SelectedItem");
			// The shared Manager parser turns the tokens into integers. Each token other than -1
			// is used directly as an index into items, so it must be 0 to 11.
			ObscuredInt[] tokLevel = Singleton<Manager>.Instance.StringParserToInt(itemString, ':');

			for(int i = 0; i < tokLevel.Length; i++) {//3 tokens
				if(tokLevel[i] != -1) {//exist
					selectedItems.Add(items[tokLevel[i]]);
					selectedItems2.Add(items[tokLevel[i]]);
				}
			}
		}
		else {
			// With no saved preference, three empty slots are written and both lists stay empty.
			ObscuredString itemString = "-1:-1:-1";
			ObscuredPrefs.SetString("SelectedItem", itemString);
		}
	}

	/// <summary>
	/// Looks up the upgrade cost and spawn rate for the item's current level. The level must be 0
	/// to 10 to stay inside the 11-column tables.
	/// </summary>
	public void ItemSetting(int itemIndex) {
		int tokLevel = (int)items[itemIndex].level;
		items[itemIndex].upgradeCost = itemUpgradeCosts[itemIndex][tokLevel];
		items[itemIndex].spawnRate = itemSpawnRates[itemIndex][tokLevel];
	}

	/// <summary>
	/// Raises one item's level by one in both the record and itemLevel, refreshes its derived
	/// values, saves the level string to preferences and then calls the server interface. The level
	/// must be at most 9 on entry, because ItemSetting then indexes the tables with the new level.
	/// </summary>
	public void ItemLevelAdd(int itemIndex) {
		items[itemIndex].level ++;
		// Both copies move together, so the saved string, which is built from itemLevel, includes
		// the change.
		itemLevel[itemIndex] ++;
		ItemSetting(itemIndex);
		// Built after the increment, so the saved value holds the new level. Example: raising item
		// 2 from 9 to 10 changes the third field from 09 to 10.
		ObscuredString digitString = GetItemLevelString();
		ObscuredPrefs.SetString("ItemLevel", digitString);
		Singleton<ServerInterface_Secure>.Instance.SetItemLevel();
	}

	/// <summary>
	/// Removes up to six blocks that share a face with the cell given as an x:y:z string, on the
	/// first live board in the fixed mode order. A neighbour is taken only when it is in the
	/// board's working list and not in the current selection. All three axes, including y, are
	/// bounded by _gridSize here, unlike Cancer and Scorpius, which bound y by _gridLayerSize.
	/// </summary>
	public void Aries(string itemName, int user = 0) {//클리어시 인접블럭 파괴
		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;//만약 gameBlockManager가 null이 아니라면

			print("Aries");
			// Blocks are collected first and removed in one TargetDestroy call, so HpIncrease runs
			// once with the total.
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			// int.Parse throws on a token that is not a number, so the string must hold three
			// integers.
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			// Each side is checked against the grid edge before indexing. Example: at 0:2:1 on a
			// size 4 grid, the x-1 cell is skipped and the other five cells are tested.
			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _gameBlockManager.blocks[x-1, y, z];
				// Blocks that are not in the working list, or that are already in the selection,
				// are skipped.
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _gameBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _gameBlockManager.blocks[x+1, y, z];
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _gameBlockManager.blocks[x, y-1, z];
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _gameBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _gameBlockManager.blocks[x, y+1, z];
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _gameBlockManager.blocks[x, y, z-1];
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _gameBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _gameBlockManager.blocks[x, y, z+1];
				if(_gameBlockManager != null &&
					_gameBlockManager.workBlockLists.Contains(tempBlock) &&
					!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			// An empty list still reaches TargetDestroy, which then calls HpIncrease with 0.
			TargetDestroy(target);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Same face-neighbour scan on the challenge board. The HpIncrease inside TargetDestroy
			// goes to ChallengeManager.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;//만약 challengeBlockManager가 null이 아니라면

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _challengeBlockManager.blocks[x-1, y, z];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _challengeBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _challengeBlockManager.blocks[x+1, y, z];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _challengeBlockManager.blocks[x, y-1, z];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _challengeBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _challengeBlockManager.blocks[x, y+1, z];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _challengeBlockManager.blocks[x, y, z-1];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _challengeBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _challengeBlockManager.blocks[x, y, z+1];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			TargetDestroy(target);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death board. TargetDestroy credits the removed count to SuddenDeathManager.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x-1, y, z];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _suddenDeathBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x+1, y, z];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, y-1, z];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _suddenDeathBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, y+1, z];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, y, z-1];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _suddenDeathBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, y, z+1];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			TargetDestroy(target);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step board. The count goes to DoubleStepManager.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x-1, y, z];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _doubleStepBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x+1, y, z];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, y-1, z];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _doubleStepBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, y+1, z];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, y, z-1];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _doubleStepBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, y, z+1];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			TargetDestroy(target);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy board. The count goes to NoMercyManager.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x-1, y, z];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _noMercyBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x+1, y, z];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x, y-1, z];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _noMercyBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x, y+1, z];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x, y, z-1];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _noMercyBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x, y, z+1];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			TargetDestroy(target);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat board. The count goes to OffBeatManager.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x-1, y, z];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _offBeatBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x+1, y, z];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x, y-1, z];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _offBeatBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x, y+1, z];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x, y, z-1];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _offBeatBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x, y, z+1];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			TargetDestroy(target);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus board. blocks, workBlockLists and selectedBlockLists are arrays with one
			// entry per player, so user chooses whose board is scanned.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;

			print("Aries");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			if(x > 0) {//인접블럭 파괴
				// blocks[user] is that player's three-dimensional grid, indexed x, y, z like the
				// single-player boards.
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x-1, y, z];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(x < _vsBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x+1, y, z];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y > 0) {
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x, y-1, z];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(y < _vsBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x, y+1, z];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z > 0) {
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x, y, z-1];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			if(z < _vsBlockManager._gridSize - 1) {
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x, y, z+1];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			// user is passed on, so the removal changes only that player's lists and HpIncrease
			// credits that player.
			TargetDestroy(target, user);
		}
	}

	/// <summary>
	/// Removes one block from play. It plays a particle in the block's colour, drops the block from
	/// its colour list, clears its type, hides it below the board, moves it from the working list
	/// to the rest list and calls the mode's HpIncrease with 1. Libra uses this form, one block per
	/// call.
	/// </summary>
	void TargetDestroy(BlockComponents target, int user = 0) {//block destroy init

		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;//만약 gameBlockManager가 null이 아니라면
			// The colour is read before type is cleared, because clearing it first would leave the
			// block in its colour list. Types other than Y, R, G and B get the NONE particle and
			// change no colour list.
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_gameBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_gameBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_gameBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_gameBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_gameBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_gameBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_gameBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_gameBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_gameBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			// Cleared only after the switch above has used the old type.
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			// Parked at y -30, away from the play area, while it waits in the rest list.
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			// The rest list gains the block as the working list loses it, so the effect scans,
			// which check working-list membership, no longer pick it.
			_gameBlockManager.restBlockLists.Add(target);
			_gameBlockManager.workBlockLists.Remove(target);
			// Both renderers are switched off, so neither the block nor its child draws while it
			// is parked.
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			// selected is reset, so the block starts unselected if it is brought back.
			target.selected = false;

			// One block removed, so HpIncrease gets 1.
			Singleton<GameManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board. The same steps run on its colour, rest and working lists, and
			// ChallengeManager is credited.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_challengeBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_challengeBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_challengeBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_challengeBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_challengeBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_challengeBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_challengeBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_challengeBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_challengeBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_challengeBlockManager.restBlockLists.Add(target);
			_challengeBlockManager.workBlockLists.Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			Singleton<ChallengeManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death board, crediting SuddenDeathManager.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_suddenDeathBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_suddenDeathBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_suddenDeathBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_suddenDeathBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_suddenDeathBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_suddenDeathBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_suddenDeathBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_suddenDeathBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_suddenDeathBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_suddenDeathBlockManager.restBlockLists.Add(target);
			_suddenDeathBlockManager.workBlockLists.Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			Singleton<SuddenDeathManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step board, crediting DoubleStepManager.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_doubleStepBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_doubleStepBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_doubleStepBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_doubleStepBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_doubleStepBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_doubleStepBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_doubleStepBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_doubleStepBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_doubleStepBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_doubleStepBlockManager.restBlockLists.Add(target);
			_doubleStepBlockManager.workBlockLists.Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			Singleton<DoubleStepManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy board, crediting NoMercyManager.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_noMercyBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_noMercyBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_noMercyBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_noMercyBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_noMercyBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_noMercyBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_noMercyBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_noMercyBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_noMercyBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_noMercyBlockManager.restBlockLists.Add(target);
			_noMercyBlockManager.workBlockLists.Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			Singleton<NoMercyManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat board, crediting OffBeatManager.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_offBeatBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				_offBeatBlockManager.yBlockLists.Remove(target);
				break;
			case Block.R:
				_offBeatBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_offBeatBlockManager.rBlockLists.Remove(target);
				break;
			case Block.G:
				_offBeatBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_offBeatBlockManager.gBlockLists.Remove(target);
				break;
			case Block.B:
				_offBeatBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_offBeatBlockManager.bBlockLists.Remove(target);
				break;
			default:
				_offBeatBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_offBeatBlockManager.restBlockLists.Add(target);
			_offBeatBlockManager.workBlockLists.Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			Singleton<OffBeatManager>.Instance.HpIncrease(1);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus board. The colour, rest and working lists are indexed by user, and HpIncrease
			// takes the user first.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			switch (target.type) {//set color ready for respawn
			case Block.Y:
				_vsBlockManager.ParticleEffect(target.blockTransform.position, Block.Y);
				// Only that player's yellow list is changed. The block must come from user's
				// board, or it is not found there.
				_vsBlockManager.yBlockLists[user].Remove(target);
				break;
			case Block.R:
				_vsBlockManager.ParticleEffect(target.blockTransform.position, Block.R);
				_vsBlockManager.rBlockLists[user].Remove(target);
				break;
			case Block.G:
				_vsBlockManager.ParticleEffect(target.blockTransform.position, Block.G);
				_vsBlockManager.gBlockLists[user].Remove(target);
				break;
			case Block.B:
				_vsBlockManager.ParticleEffect(target.blockTransform.position, Block.B);
				_vsBlockManager.bBlockLists[user].Remove(target);
				break;
			default:
				_vsBlockManager.ParticleEffect(target.blockTransform.position, Block.NONE);
				break;
			}
			target.type = Block.NONE;
			target.blockTransform.tag = "ready";
			target.blockTransform.position = new Vector3(0f, -30f, 0f);//move block outside the board
			_vsBlockManager.restBlockLists[user].Add(target);
			_vsBlockManager.workBlockLists[user].Remove(target);
			target.blockRenderer.enabled = false;
			target.blockChildRenderer.enabled = false;
			target.selected = false;

			// Credits only the player whose board lost the block.
			Singleton<VSManager>.Instance.HpIncrease(user, 1);
		}
	}

	/// <summary>
	/// Batch form used by the area effects. It applies the same per-block steps to every entry,
	/// then calls HpIncrease once with the list's count. Example: Aries removing four neighbours
	/// makes one HpIncrease(4) call.
	/// </summary>
	void TargetDestroy(List<BlockComponents> target, int user = 0) {//block destroy init

		// The count is taken once, up front. The loop changes the board's lists but never this
		// list.
		int length = target.Count;

		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;//만약 gameBlockManager가 null이 아니라면
			for(int i = 0; i < length; i ++) {
				// Each block's colour is read before its type is cleared, as in the single-block
				// form.
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_gameBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_gameBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_gameBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_gameBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_gameBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_gameBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_gameBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_gameBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_gameBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_gameBlockManager.restBlockLists.Add(target[i]);
				_gameBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			// Called even when length is 0.
			Singleton<GameManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board batch. Every listed block is parked, then ChallengeManager gets the
			// total.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_challengeBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_challengeBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_challengeBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_challengeBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_challengeBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_challengeBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_challengeBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_challengeBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_challengeBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_challengeBlockManager.restBlockLists.Add(target[i]);
				_challengeBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			Singleton<ChallengeManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death batch, with the total sent to SuddenDeathManager.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_suddenDeathBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_suddenDeathBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_suddenDeathBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_suddenDeathBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_suddenDeathBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_suddenDeathBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_suddenDeathBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_suddenDeathBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_suddenDeathBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_suddenDeathBlockManager.restBlockLists.Add(target[i]);
				_suddenDeathBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			Singleton<SuddenDeathManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step batch, with the total sent to DoubleStepManager.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_doubleStepBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_doubleStepBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_doubleStepBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_doubleStepBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_doubleStepBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_doubleStepBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_doubleStepBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_doubleStepBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_doubleStepBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_doubleStepBlockManager.restBlockLists.Add(target[i]);
				_doubleStepBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			Singleton<DoubleStepManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy batch, with the total sent to NoMercyManager.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_noMercyBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_noMercyBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_noMercyBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_noMercyBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_noMercyBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_noMercyBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_noMercyBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_noMercyBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_noMercyBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_noMercyBlockManager.restBlockLists.Add(target[i]);
				_noMercyBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			Singleton<NoMercyManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat batch, with the total sent to OffBeatManager.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_offBeatBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_offBeatBlockManager.yBlockLists.Remove(target[i]);
					break;
				case Block.R:
					_offBeatBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_offBeatBlockManager.rBlockLists.Remove(target[i]);
					break;
				case Block.G:
					_offBeatBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_offBeatBlockManager.gBlockLists.Remove(target[i]);
					break;
				case Block.B:
					_offBeatBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_offBeatBlockManager.bBlockLists.Remove(target[i]);
					break;
				default:
					_offBeatBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_offBeatBlockManager.restBlockLists.Add(target[i]);
				_offBeatBlockManager.workBlockLists.Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			Singleton<OffBeatManager>.Instance.HpIncrease(length);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus batch. Every list operation uses the user index, so all blocks in the list
			// must come from that player's board.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			for(int i = 0; i < length; i ++) {
				switch (target[i].type) {//set color ready for respawn
				case Block.Y:
					_vsBlockManager.ParticleEffect(target[i].blockTransform.position, Block.Y);
					_vsBlockManager.yBlockLists[user].Remove(target[i]);
					break;
				case Block.R:
					_vsBlockManager.ParticleEffect(target[i].blockTransform.position, Block.R);
					_vsBlockManager.rBlockLists[user].Remove(target[i]);
					break;
				case Block.G:
					_vsBlockManager.ParticleEffect(target[i].blockTransform.position, Block.G);
					_vsBlockManager.gBlockLists[user].Remove(target[i]);
					break;
				case Block.B:
					_vsBlockManager.ParticleEffect(target[i].blockTransform.position, Block.B);
					_vsBlockManager.bBlockLists[user].Remove(target[i]);
					break;
				default:
					_vsBlockManager.ParticleEffect(target[i].blockTransform.position, Block.NONE);
					break;
				}
				target[i].type = Block.NONE;
				target[i].blockTransform.tag = "ready";
				target[i].blockTransform.position = new Vector3 (0f, -30f, 0f);//move block outside the board
				_vsBlockManager.restBlockLists[user].Add(target[i]);
				_vsBlockManager.workBlockLists[user].Remove(target[i]);
				target[i].blockRenderer.enabled = false;
				target[i].blockChildRenderer.enabled = false;
				target[i].selected = false;
			}

			// One call credits the whole batch to user.
			Singleton<VSManager>.Instance.HpIncrease(user, length);
		}
	}

	/// <summary>
	/// Sets the score rate from Taurus's level: for player 0, or for player 1 when user is anything
	/// else. No timer runs, so the value stays until it is changed elsewhere.
	/// </summary>
	public void Taurus(int user = 0) {//jabterngga
		print("Taurus");
		if(user == 0) {
			taurusScoreRate = taurusScoreRateLevel[(int)items[1].level];
		} else {
			taurusScoreRate2 = taurusScoreRateLevel[(int)items[1].level];
		}
	}

	/// <summary>
	/// Restarts the Gemini timer at the full duration for its level. Stopping the named coroutine
	/// first means a second use resets the time instead of running two countdowns on the same
	/// timer.
	/// </summary>
	public void Gemini(int user = 0) {//soktungi
		print("Gemini");
		if(user == 0) {
			StopCoroutine("GeminiCoroutine");
			geminiHoldingTimer = geminiHoldingTimeLevel[(int)items[2].level];
			// Started by name, so the StopCoroutine call above, which only matches name-started
			// coroutines, can stop it.
			StartCoroutine("GeminiCoroutine");
		}
		else {
			StopCoroutine("GeminiCoroutine2");
			geminiHoldingTimer2 = geminiHoldingTimeLevel[(int)items[2].level];
			StartCoroutine("GeminiCoroutine2");
		}
	}

	/// <summary>
	/// Each instance covers one frame. It applies the level's coin rate, subtracts the frame time,
	/// yields, and then either starts a new instance while time remains or restores entry 0 when
	/// the time is used up. Example: 2 seconds at 60 frames per second takes about 120 instances.
	/// </summary>
	IEnumerator GeminiCoroutine() {
		//set property
		geminiCoinPlusRate = geminiCoinRateLevel[(int)items[2].level];

		// Subtracted before the yield, so the frame on which the item fires counts against the
		// duration.
		geminiHoldingTimer -= Time.deltaTime;
		yield return null;
		if(geminiHoldingTimer > 0f) {
			// Each successor is also started by name, which keeps it reachable by Gemini's
			// StopCoroutine.
			StartCoroutine("GeminiCoroutine");
		} else {
			// The timer is at or below 0, so the coin rate goes back to level 0's table value.
			geminiCoinPlusRate = geminiCoinRateLevel[0];
		}
	}

	/// <summary>
	/// Player 1 twin of GeminiCoroutine. It uses the fields ending in 2 and the same level table.
	/// </summary>
	IEnumerator GeminiCoroutine2() {
		//set property
		geminiCoinPlusRate2 = geminiCoinRateLevel[(int)items[2].level];

		geminiHoldingTimer2 -= Time.deltaTime;
		yield return null;
		if(geminiHoldingTimer2 > 0f) {
			StartCoroutine("GeminiCoroutine2");
		} else {
			geminiCoinPlusRate2 = geminiCoinRateLevel[0];
		}
	}

	/// <summary>
	/// Removes the vertical column through the given cell. x and z come from the string, and every
	/// layer from 0 to _gridLayerSize - 1 is tested. Example: with 5 layers, up to 5 blocks are
	/// removed.
	/// </summary>
	public void Cancer(string itemName, int user = 0) {//graem
		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;//만약 gameBlockManager가 null이 아니라면

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			// The middle token is never read; only x and z are.
			int z = int.Parse(temp[2]);

			// Layers are bounded by _gridLayerSize, not _gridSize, so the column covers the
			// board's full height.
			for(int j = 0; j < (int)_gameBlockManager._gridLayerSize; j ++) {//y
					BlockComponents tempBlock = _gameBlockManager.blocks[x, j, z];
					if(_gameBlockManager != null &&
						_gameBlockManager.workBlockLists.Contains(tempBlock) &&
						!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
			}
			// One TargetDestroy call for the whole column, so HpIncrease gets the column's removed
			// count once.
			TargetDestroy(target);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board column, checked against the challenge board's own layer count.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;//만약 challengeBlockManager가 null이 아니라면

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_challengeBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _challengeBlockManager.blocks[x, j, z];
				if(_challengeBlockManager != null &&
					_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
					!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}
			TargetDestroy(target);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death column.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_suddenDeathBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, j, z];
				if(_suddenDeathBlockManager != null &&
					_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
					!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}
			TargetDestroy(target);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step column.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_doubleStepBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, j, z];
				if(_doubleStepBlockManager != null &&
					_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
					!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}
			TargetDestroy(target);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy column.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_noMercyBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _noMercyBlockManager.blocks[x, j, z];
				if(_noMercyBlockManager != null &&
					_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
					!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}
			TargetDestroy(target);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat column.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_offBeatBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _offBeatBlockManager.blocks[x, j, z];
				if(_offBeatBlockManager != null &&
					_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
					!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
					target.Add(tempBlock);}
			}
			TargetDestroy(target);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus column, taken from user's grid and lists.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;

			print("Cancer");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int z = int.Parse(temp[2]);

			for(int j = 0; j < (int)_vsBlockManager._gridLayerSize; j ++) {//y
				BlockComponents tempBlock = _vsBlockManager.blocks[user][x, j, z];
				if(_vsBlockManager != null &&
					_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
					!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
					target.Add(tempBlock);}
			}

			// user is passed so the right player's lists change and that player is credited.
			TargetDestroy(target, user);
		}
	}

	/// <summary>
	/// Lifts the current block ban in the first live mode and starts Leo's timer. When the timer
	/// ends, LeoCoroutine restarts that mode's ban coroutine. The ban is touched only when the
	/// mode's banOrder has entries, and in versus Leo's timer is not started at all when it is
	/// empty, because the timer start sits inside that check.
	/// </summary>
	public void Leo(int user = 0) {//saja
		if(Singleton<GameManager>.Instance != null) {
			GameManager _gameManager = Singleton<GameManager>.Instance;
			print("Leo");
			if(_gameManager.banOrder.Length > 0) {
				// Setting banBlock to NONE and calling ClearBan removes the ban in force. Stopping
				// RandomBan on the mode manager halts it until LeoCoroutine starts it again.
				_gameManager.banBlock = Block.NONE;
				_gameManager.ClearBan ();
				_gameManager.StopCoroutine ("RandomBan");
				// The warning tweens are killed first so that no earlier animation runs alongside
				// the new fade. Each of the two warning graphics then fades to alpha 0 over one
				// second on a linear ease.
				_gameManager.warning [0].DOKill ();
				_gameManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_gameManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_gameManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			// As with Gemini, stopping first and reloading the timer means a repeat use resets the
			// duration.
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<ChallengeManager>.Instance != null) {
			// Challenge mode. RandomBan is stopped on ChallengeManager, the same object on which
			// LeoCoroutine later restarts it.
			ChallengeManager _challengeManager = Singleton<ChallengeManager>.Instance;
			print("Leo");
			if(_challengeManager.banOrder.Length > 0) {
				_challengeManager.banBlock = Block.NONE;
				_challengeManager.ClearBan ();
				_challengeManager.StopCoroutine ("RandomBan");
				_challengeManager.warning [0].DOKill ();
				_challengeManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_challengeManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_challengeManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<SuddenDeathManager>.Instance != null) {
			// Sudden death mode, with the same ban lift and timer on SuddenDeathManager.
			SuddenDeathManager _suddenDeathManager = Singleton<SuddenDeathManager>.Instance;
			print("Leo");
			if(_suddenDeathManager.banOrder.Length > 0) {
				_suddenDeathManager.banBlock = Block.NONE;
				_suddenDeathManager.ClearBan ();
				_suddenDeathManager.StopCoroutine ("RandomBan");
				_suddenDeathManager.warning [0].DOKill ();
				_suddenDeathManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_suddenDeathManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_suddenDeathManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<DoubleStepManager>.Instance != null) {
			// Double step mode, on DoubleStepManager.
			DoubleStepManager _doubleStepManager = Singleton<DoubleStepManager>.Instance;
			print("Leo");
			if(_doubleStepManager.banOrder.Length > 0) {
				_doubleStepManager.banBlock = Block.NONE;
				_doubleStepManager.ClearBan ();
				_doubleStepManager.StopCoroutine ("RandomBan");
				_doubleStepManager.warning [0].DOKill ();
				_doubleStepManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_doubleStepManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_doubleStepManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<NoMercyManager>.Instance != null) {
			// No mercy mode, on NoMercyManager.
			NoMercyManager _noMercyManager = Singleton<NoMercyManager>.Instance;
			print("Leo");
			if(_noMercyManager.banOrder.Length > 0) {
				_noMercyManager.banBlock = Block.NONE;
				_noMercyManager.ClearBan ();
				_noMercyManager.StopCoroutine ("RandomBan");
				_noMercyManager.warning [0].DOKill ();
				_noMercyManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_noMercyManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_noMercyManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<OffBeatManager>.Instance != null) {
			// Off beat mode, on OffBeatManager.
			OffBeatManager _offBeatManager = Singleton<OffBeatManager>.Instance;
			print("Leo");
			if(_offBeatManager.banOrder.Length > 0) {
				_offBeatManager.banBlock = Block.NONE;
				_offBeatManager.ClearBan ();
				_offBeatManager.StopCoroutine ("RandomBan");
				_offBeatManager.warning [0].DOKill ();
				_offBeatManager.warning [1].DOKill ();
				DG.Tweening.ShortcutExtensions46.DOFade (_offBeatManager.warning [0], 0f, 1f).SetEase (Ease.Linear);
				DG.Tweening.ShortcutExtensions46.DOFade (_offBeatManager.warning [1], 0f, 1f).SetEase (Ease.Linear);
			}
			StopCoroutine("LeoCoroutine");
			leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
			StartCoroutine("LeoCoroutine");
		}

		else if(Singleton<VSManager>.Instance != null) {
			// Versus keeps a separate ban per player. banBlock and ClearBan take user, and each
			// player has their own RandomBan coroutine, warning pair and Leo timer.
			VSManager _vsManager = Singleton<VSManager>.Instance;
			print("Leo");
			if(_vsManager.banOrder.Length > 0) {
				_vsManager.banBlock[user] = Block.NONE;
				_vsManager.ClearBan (user);
				if(user == 0) {
					_vsManager.StopCoroutine("RandomBan1");
					_vsManager.warning1[0].DOKill ();
					_vsManager.warning1[1].DOKill ();
					DG.Tweening.ShortcutExtensions46.DOFade (_vsManager.warning1[0], 0f, 1f).SetEase (Ease.Linear);
					DG.Tweening.ShortcutExtensions46.DOFade (_vsManager.warning1[1], 0f, 1f).SetEase (Ease.Linear);

					// Player 0 uses LeoCoroutine, which ends by starting RandomBan1.
					StopCoroutine("LeoCoroutine");
					leoHoldingTimer = leoHoldingTimeLevel[(int)items[4].level];
					StartCoroutine("LeoCoroutine");
				} else {
					_vsManager.StopCoroutine("RandomBan2");
					_vsManager.warning2[0].DOKill ();
					_vsManager.warning2[1].DOKill ();
					DG.Tweening.ShortcutExtensions46.DOFade (_vsManager.warning2[0], 0f, 1f).SetEase (Ease.Linear);
					DG.Tweening.ShortcutExtensions46.DOFade (_vsManager.warning2[1], 0f, 1f).SetEase (Ease.Linear);

					// Player 1 uses LeoCoroutine2, which ends by starting RandomBan2.
					StopCoroutine("LeoCoroutine2");
					leoHoldingTimer2 = leoHoldingTimeLevel[(int)items[4].level];
					StartCoroutine("LeoCoroutine2");
				}
			}
		}
	}

	/// <summary>
	/// Counts leoHoldingTimer down by one frame per instance. Once the timer is no longer above 0,
	/// it starts RandomBan by name on the first live mode manager, or RandomBan1 in versus.
	/// Starting it by name on the manager lets the next Leo use stop it there again.
	/// </summary>
	IEnumerator LeoCoroutine() {
		leoHoldingTimer -= Time.deltaTime;
		yield return null;
		if(leoHoldingTimer > 0f) {
			StartCoroutine("LeoCoroutine");
		} else if (Singleton<GameManager>.Instance != null) {
			Singleton<GameManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<ChallengeManager>.Instance != null) {
			Singleton<ChallengeManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<SuddenDeathManager>.Instance != null) {
			Singleton<SuddenDeathManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<DoubleStepManager>.Instance != null) {
			Singleton<DoubleStepManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<NoMercyManager>.Instance != null) {
			Singleton<NoMercyManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<OffBeatManager>.Instance != null) {
			Singleton<OffBeatManager>.Instance.StartCoroutine ("RandomBan");
		} else if (Singleton<VSManager>.Instance != null) {
			Singleton<VSManager>.Instance.StartCoroutine ("RandomBan1");
		}
	}

	/// <summary>
	/// Player 1's countdown. Only the versus manager is checked, since versus is the only mode with
	/// a second player.
	/// </summary>
	IEnumerator LeoCoroutine2() {
		leoHoldingTimer2 -= Time.deltaTime;
		yield return null;
		if(leoHoldingTimer2 > 0f) {
			StartCoroutine("LeoCoroutine2");
		} else if (Singleton<VSManager>.Instance != null) {
			Singleton<VSManager>.Instance.StartCoroutine ("RandomBan2");
		}
	}

	/// <summary>
	/// Copies the fever time bonus for Virgo's level into the player's field. Like Taurus, it has
	/// no timer.
	/// </summary>
	public void Virgo(int user = 0) {//chunyeo
		print("Virgo");
		if(user == 0) {
			virgoFeverTimePlus = virgoFeverTimePlusLevel[(int)items[5].level];
		} else {
			virgoFeverTimePlus2 = virgoFeverTimePlusLevel[(int)items[5].level];
		}
	}

	/// <summary>
	/// Removes random blocks of one colour, up to the destroy count for the item's level, with one
	/// TargetDestroy call per block. Each pick is redrawn until it lands on a block outside the
	/// current selection, and each removal shrinks the colour list. A block value other than Y, R,
	/// G or B returns after the count is set.
	/// </summary>
	public void Libra(Block block, int user = 0) {//cheoljeo
		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;
			print("Libra");
			// Set before the colour check, so even an ignored colour updates libraDestroyCount.
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					// The loop goes on only while the colour list holds at least as many blocks as
					// the selection, tested as count - (selected - 1) > 0. Example: 4 yellow and 2
					// selected give 4 - 1 = 3, so a block is taken. 1 yellow and 3 selected give 1
					// - 2 = -1, so the loop stops.
					if (_gameBlockManager.yBlockLists.Count - (_gameBlockManager.selectedBlockLists.Count - 1) > 0) {
						// Random.Range with int arguments excludes the upper bound, so every index
						// in the list can be drawn.
						int random = Random.Range (0, _gameBlockManager.yBlockLists.Count);
						// Redraws until the drawn block is not in the selection.
						while (_gameBlockManager.selectedBlockLists.Contains (_gameBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _gameBlockManager.yBlockLists.Count);
						}
						// Single-block removal, so HpIncrease runs once per block rather than once
						// per call.
						TargetDestroy (_gameBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					// Red uses the same guard, draw and removal on rBlockLists.
					if(_gameBlockManager.rBlockLists.Count - (_gameBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _gameBlockManager.rBlockLists.Count);
						while (_gameBlockManager.selectedBlockLists.Contains(_gameBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _gameBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_gameBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					// Green uses gBlockLists.
					if(_gameBlockManager.gBlockLists.Count - (_gameBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _gameBlockManager.gBlockLists.Count);
						while (_gameBlockManager.selectedBlockLists.Contains(_gameBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _gameBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_gameBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					// Blue uses bBlockLists.
					if(_gameBlockManager.bBlockLists.Count - (_gameBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _gameBlockManager.bBlockLists.Count);
						while (_gameBlockManager.selectedBlockLists.Contains(_gameBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _gameBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_gameBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board. The count comes from the same level table, and the colour lists
			// come from ChallengeBlockManager.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_challengeBlockManager.yBlockLists.Count - (_challengeBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range (0, _challengeBlockManager.yBlockLists.Count);
						while (_challengeBlockManager.selectedBlockLists.Contains (_challengeBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _challengeBlockManager.yBlockLists.Count);
						}
						TargetDestroy (_challengeBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_challengeBlockManager.rBlockLists.Count - (_challengeBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _challengeBlockManager.rBlockLists.Count);
						while (_challengeBlockManager.selectedBlockLists.Contains(_challengeBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _challengeBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_challengeBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_challengeBlockManager.gBlockLists.Count - (_challengeBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _challengeBlockManager.gBlockLists.Count);
						while (_challengeBlockManager.selectedBlockLists.Contains(_challengeBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _challengeBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_challengeBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_challengeBlockManager.bBlockLists.Count - (_challengeBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _challengeBlockManager.bBlockLists.Count);
						while (_challengeBlockManager.selectedBlockLists.Contains(_challengeBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _challengeBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_challengeBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death board.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_suddenDeathBlockManager.yBlockLists.Count - (_suddenDeathBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range (0, _suddenDeathBlockManager.yBlockLists.Count);
						while (_suddenDeathBlockManager.selectedBlockLists.Contains (_suddenDeathBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _suddenDeathBlockManager.yBlockLists.Count);
						}
						TargetDestroy (_suddenDeathBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_suddenDeathBlockManager.rBlockLists.Count - (_suddenDeathBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _suddenDeathBlockManager.rBlockLists.Count);
						while (_suddenDeathBlockManager.selectedBlockLists.Contains(_suddenDeathBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _suddenDeathBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_suddenDeathBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_suddenDeathBlockManager.gBlockLists.Count - (_suddenDeathBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _suddenDeathBlockManager.gBlockLists.Count);
						while (_suddenDeathBlockManager.selectedBlockLists.Contains(_suddenDeathBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _suddenDeathBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_suddenDeathBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_suddenDeathBlockManager.bBlockLists.Count - (_suddenDeathBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _suddenDeathBlockManager.bBlockLists.Count);
						while (_suddenDeathBlockManager.selectedBlockLists.Contains(_suddenDeathBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _suddenDeathBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_suddenDeathBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step board.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_doubleStepBlockManager.yBlockLists.Count - (_doubleStepBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range (0, _doubleStepBlockManager.yBlockLists.Count);
						while (_doubleStepBlockManager.selectedBlockLists.Contains (_doubleStepBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _doubleStepBlockManager.yBlockLists.Count);
						}
						TargetDestroy (_doubleStepBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_doubleStepBlockManager.rBlockLists.Count - (_doubleStepBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _doubleStepBlockManager.rBlockLists.Count);
						while (_doubleStepBlockManager.selectedBlockLists.Contains(_doubleStepBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _doubleStepBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_doubleStepBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_doubleStepBlockManager.gBlockLists.Count - (_doubleStepBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _doubleStepBlockManager.gBlockLists.Count);
						while (_doubleStepBlockManager.selectedBlockLists.Contains(_doubleStepBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _doubleStepBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_doubleStepBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_doubleStepBlockManager.bBlockLists.Count - (_doubleStepBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _doubleStepBlockManager.bBlockLists.Count);
						while (_doubleStepBlockManager.selectedBlockLists.Contains(_doubleStepBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _doubleStepBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_doubleStepBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy board.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_noMercyBlockManager.yBlockLists.Count - (_noMercyBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range (0, _noMercyBlockManager.yBlockLists.Count);
						while (_noMercyBlockManager.selectedBlockLists.Contains (_noMercyBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _noMercyBlockManager.yBlockLists.Count);
						}
						TargetDestroy (_noMercyBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_noMercyBlockManager.rBlockLists.Count - (_noMercyBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _noMercyBlockManager.rBlockLists.Count);
						while (_noMercyBlockManager.selectedBlockLists.Contains(_noMercyBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _noMercyBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_noMercyBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_noMercyBlockManager.gBlockLists.Count - (_noMercyBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _noMercyBlockManager.gBlockLists.Count);
						while (_noMercyBlockManager.selectedBlockLists.Contains(_noMercyBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _noMercyBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_noMercyBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_noMercyBlockManager.bBlockLists.Count - (_noMercyBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _noMercyBlockManager.bBlockLists.Count);
						while (_noMercyBlockManager.selectedBlockLists.Contains(_noMercyBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _noMercyBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_noMercyBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat board.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_offBeatBlockManager.yBlockLists.Count - (_offBeatBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range (0, _offBeatBlockManager.yBlockLists.Count);
						while (_offBeatBlockManager.selectedBlockLists.Contains (_offBeatBlockManager.yBlockLists [random])) {
							random = Random.Range (0, _offBeatBlockManager.yBlockLists.Count);
						}
						TargetDestroy (_offBeatBlockManager.yBlockLists [random]);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_offBeatBlockManager.rBlockLists.Count - (_offBeatBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _offBeatBlockManager.rBlockLists.Count);
						while (_offBeatBlockManager.selectedBlockLists.Contains(_offBeatBlockManager.rBlockLists[random])) {
							random = Random.Range(0, _offBeatBlockManager.rBlockLists.Count);
						}
						TargetDestroy(_offBeatBlockManager.rBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_offBeatBlockManager.gBlockLists.Count - (_offBeatBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _offBeatBlockManager.gBlockLists.Count);
						while (_offBeatBlockManager.selectedBlockLists.Contains(_offBeatBlockManager.gBlockLists[random])) {
							random = Random.Range(0, _offBeatBlockManager.gBlockLists.Count);
						}
						TargetDestroy(_offBeatBlockManager.gBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_offBeatBlockManager.bBlockLists.Count - (_offBeatBlockManager.selectedBlockLists.Count - 1) > 0) {
						int random = Random.Range(0, _offBeatBlockManager.bBlockLists.Count);
						while (_offBeatBlockManager.selectedBlockLists.Contains(_offBeatBlockManager.bBlockLists[random])) {
							random = Random.Range(0, _offBeatBlockManager.bBlockLists.Count);
						}
						TargetDestroy(_offBeatBlockManager.bBlockLists[random]);
					}
					else {
						break;
					}
				}
			} else { return; }
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus board. The colour list, the selection and the removal all use user's lists.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			print("Libra");
			libraDestroyCount = libraDestroyCountLevel[(int)items[6].level];

			if(block == Block.Y) {
				for(int i = 0; i < libraDestroyCount; i ++) {
					if (_vsBlockManager.yBlockLists[user].Count - (_vsBlockManager.selectedBlockLists[user].Count - 1) > 0) {
						int random = Random.Range (0, _vsBlockManager.yBlockLists[user].Count);
						while (_vsBlockManager.selectedBlockLists[user].Contains (_vsBlockManager.yBlockLists [user][random])) {
							random = Random.Range (0, _vsBlockManager.yBlockLists[user].Count);
						}
						TargetDestroy (_vsBlockManager.yBlockLists [user][random], user);
					} else {
						break;
					}
				}
			} else if(block == Block.R){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_vsBlockManager.rBlockLists[user].Count - (_vsBlockManager.selectedBlockLists[user].Count - 1) > 0) {
						int random = Random.Range(0, _vsBlockManager.rBlockLists[user].Count);
						while (_vsBlockManager.selectedBlockLists[user].Contains(_vsBlockManager.rBlockLists[user][random])) {
							random = Random.Range(0, _vsBlockManager.rBlockLists[user].Count);
						}
						TargetDestroy(_vsBlockManager.rBlockLists[user][random], user);
					}
					else {
						break;
					}
				}
			} else if(block == Block.G){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_vsBlockManager.gBlockLists[user].Count - (_vsBlockManager.selectedBlockLists[user].Count - 1) > 0) {
						int random = Random.Range(0, _vsBlockManager.gBlockLists[user].Count);
						while (_vsBlockManager.selectedBlockLists[user].Contains(_vsBlockManager.gBlockLists[user][random])) {
							random = Random.Range(0, _vsBlockManager.gBlockLists[user].Count);
						}
						TargetDestroy(_vsBlockManager.gBlockLists[user][random], user);
					}
					else {
						break;
					}
				}
			} else if(block == Block.B){
				for(int i = 0; i < libraDestroyCount; i ++) {
					if(_vsBlockManager.bBlockLists[user].Count - (_vsBlockManager.selectedBlockLists[user].Count - 1) > 0) {
						int random = Random.Range(0, _vsBlockManager.bBlockLists[user].Count);
						while (_vsBlockManager.selectedBlockLists[user].Contains(_vsBlockManager.bBlockLists[user][random])) {
							random = Random.Range(0, _vsBlockManager.bBlockLists[user].Count);
						}
						TargetDestroy(_vsBlockManager.bBlockLists[user][random], user);
					}
					else {
						break;
					}
				}
			} else { return; }
		}
	}

	/// <summary>
	/// Arms a delayed 3x3x3 blast around the given cell. The delay is read from the level table
	/// into scorpiusExplosionTime, and the coroutine captures it when it starts, so a later use
	/// does not change a pending blast. Several blasts can wait at once, since none is ever
	/// stopped.
	/// </summary>
	public void Scorpius(string itemName, int user = 0) {//geomjalee
		print("Scorpius");
		scorpiusExplosionTime = scorpiusExplosionTimeLevel[(int)items[7].level];
		StartCoroutine(ScorpiusCoroutine(itemName, user));
	}

	IEnumerator ScorpiusCoroutine(string itemName, int user = 0) {
		// WaitForSeconds uses scaled time, so a change in time scale stretches or shrinks the
		// delay.
		yield return new WaitForSeconds(scorpiusExplosionTime);
		// The board is chosen after the wait, from whichever singleton is live at that moment.
		List<BlockComponents> target = new List<BlockComponents>();
		ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
		int x = int.Parse(temp[0]);//파라미터 받아옴
		int y = int.Parse(temp[1]);
		int z = int.Parse(temp[2]);
		BlockComponents tempBlock;

		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;//만약 gameBlockManager가 null이 아니라면
			// Offsets from -1 to 1 on each axis, skipping cells off the grid; x and z are bounded
			// by _gridSize and y by _gridLayerSize. The centre cell is included. Example: at 0:0:0
			// only offsets 0 and 1 pass each check, so 8 cells are tested instead of 27.
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_gameBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_gameBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_gameBlockManager._gridSize) { continue; }
						tempBlock = _gameBlockManager.blocks[x+i, y+j, z+k];
						if(_gameBlockManager != null &&
							_gameBlockManager.workBlockLists.Contains(tempBlock) &&
							!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			// All collected blocks go in one batch with a single HpIncrease.
			TargetDestroy(target);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board blast, with the same bounds and filters.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_challengeBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_challengeBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_challengeBlockManager._gridSize) { continue; }
						tempBlock = _challengeBlockManager.blocks[x+i, y+j, z+k];
						if(_challengeBlockManager != null &&
							_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
							!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death board blast.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_suddenDeathBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_suddenDeathBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_suddenDeathBlockManager._gridSize) { continue; }
						tempBlock = _suddenDeathBlockManager.blocks[x+i, y+j, z+k];
						if(_suddenDeathBlockManager != null &&
							_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
							!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step board blast.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_doubleStepBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_doubleStepBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_doubleStepBlockManager._gridSize) { continue; }
						tempBlock = _doubleStepBlockManager.blocks[x+i, y+j, z+k];
						if(_doubleStepBlockManager != null &&
							_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
							!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy board blast.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_noMercyBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_noMercyBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_noMercyBlockManager._gridSize) { continue; }
						tempBlock = _noMercyBlockManager.blocks[x+i, y+j, z+k];
						if(_noMercyBlockManager != null &&
							_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
							!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat board blast.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_offBeatBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_offBeatBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_offBeatBlockManager._gridSize) { continue; }
						tempBlock = _offBeatBlockManager.blocks[x+i, y+j, z+k];
						if(_offBeatBlockManager != null &&
							_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
							!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus blast on user's grid, with user passed on to TargetDestroy.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			for(int i = -1; i <= 1; i ++) {
				if(x + i < 0 || x + i >= (int)_vsBlockManager._gridSize) { continue; }
				for(int j = -1; j <= 1; j ++) {
					if(y + j < 0 || y + j >= (int)_vsBlockManager._gridLayerSize) { continue; }
					for(int k = -1; k <= 1; k ++) {
						if(z + k < 0 || z + k >= (int)_vsBlockManager._gridSize) { continue; }
						tempBlock = _vsBlockManager.blocks[user][x+i, y+j, z+k];
						if(_vsBlockManager != null &&
							_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
							!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
							target.Add(tempBlock);}
					}
				}
			}
			TargetDestroy(target, user);
		}
	}

	/// <summary>
	/// Adds a Sagittarius entry to the fever combo in the first live mode, unless the combo's last
	/// entry already equals linkBlock, and returns whether it added one. Example: a combo of R, G
	/// with linkBlock G returns false; with linkBlock B it calls FeverAdd and returns true.
	/// </summary>
	public bool Sagittarius(Block linkBlock, int user = 0) {
		// The mode is found by its game manager, but the combo is read from the matching block
		// manager.
		if(Singleton<GameManager>.Instance != null) {
			print("Sagittarius");
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;
			// An empty combo always accepts. The Count test runs first, so reading the last
			// element never happens on an empty list.
			if(_gameBlockManager.feverCombo.Count == 0 || _gameBlockManager.feverCombo[_gameBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<GameManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<ChallengeManager>.Instance != null) {
			print("Sagittarius");
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;
			if(_challengeBlockManager.feverCombo.Count == 0 || _challengeBlockManager.feverCombo[_challengeBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<ChallengeManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<SuddenDeathManager>.Instance != null) {
			print("Sagittarius");
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;
			if(_suddenDeathBlockManager.feverCombo.Count == 0 || _suddenDeathBlockManager.feverCombo[_suddenDeathBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<SuddenDeathManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<DoubleStepManager>.Instance != null) {
			print("Sagittarius");
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;
			if(_doubleStepBlockManager.feverCombo.Count == 0 || _doubleStepBlockManager.feverCombo[_doubleStepBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<DoubleStepManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<NoMercyManager>.Instance != null) {
			print("Sagittarius");
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;
			if(_noMercyBlockManager.feverCombo.Count == 0 || _noMercyBlockManager.feverCombo[_noMercyBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<NoMercyManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<OffBeatManager>.Instance != null) {
			print("Sagittarius");
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			if(_offBeatBlockManager.feverCombo.Count == 0 || _offBeatBlockManager.feverCombo[_offBeatBlockManager.feverCombo.Count-1] != linkBlock) {
				Singleton<OffBeatManager>.Instance.FeverAdd(Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		else if(Singleton<VSManager>.Instance != null) {
			print("Sagittarius");
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			// Versus keeps one combo list per player, and FeverAdd takes the user.
			if(_vsBlockManager.feverCombo[user].Count == 0 || _vsBlockManager.feverCombo[user][_vsBlockManager.feverCombo[user].Count-1] != linkBlock) {
				Singleton<VSManager>.Instance.FeverAdd(user, Block.ITEM_SAGITTARIUS);
				return true;
			} else {
				return false;
			}
		}

		// No mode manager is live, so nothing is added.
		return false;
	}

	/// <summary>
	/// Removes a full line through the given cell, chosen at random between the line along x at
	/// that y and z and the line along z at that x and y. Example: on a size 5 grid, either line
	/// tests 5 cells.
	/// </summary>
	public void Capricornus(string itemName, int user = 0) {//machalyeolee
		if(Singleton<GameBlockManager>.Instance != null) {
			GameBlockManager _gameBlockManager = Singleton<GameBlockManager>.Instance;

			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			// Random.Range(0, 2) with ints returns 0 or 1, so each direction has an even chance.
			int random = Random.Range(0, 2);
			if(random == 0) {
				// x varies while y and z stay fixed.
				for(int i = 0; i < (int)_gameBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _gameBlockManager.blocks[i, y, z];
					if(_gameBlockManager != null &&
						_gameBlockManager.workBlockLists.Contains(tempBlock) &&
						!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				// z varies while x and y stay fixed.
				for(int i = 0; i < (int)_gameBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _gameBlockManager.blocks[x, y, i];
					if(_gameBlockManager != null &&
						_gameBlockManager.workBlockLists.Contains(tempBlock) &&
						!_gameBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			// The whole line is removed in one batch.
			TargetDestroy(target);
		}

		else if(Singleton<ChallengeBlockManager>.Instance != null) {
			// Challenge board line.
			ChallengeBlockManager _challengeBlockManager = Singleton<ChallengeBlockManager>.Instance;

			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_challengeBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _challengeBlockManager.blocks[i, y, z];
					if(_challengeBlockManager != null &&
						_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
						!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_challengeBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _challengeBlockManager.blocks[x, y, i];
					if(_challengeBlockManager != null &&
						_challengeBlockManager.workBlockLists.Contains(tempBlock) &&
						!_challengeBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target);
		}

		else if(Singleton<SuddenDeathBlockManager>.Instance != null) {
			// Sudden death board line.
			SuddenDeathBlockManager _suddenDeathBlockManager = Singleton<SuddenDeathBlockManager>.Instance;

			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_suddenDeathBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _suddenDeathBlockManager.blocks[i, y, z];
					if(_suddenDeathBlockManager != null &&
						_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
						!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_suddenDeathBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _suddenDeathBlockManager.blocks[x, y, i];
					if(_suddenDeathBlockManager != null &&
						_suddenDeathBlockManager.workBlockLists.Contains(tempBlock) &&
						!_suddenDeathBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target);
		}

		else if(Singleton<DoubleStepBlockManager>.Instance != null) {
			// Double step board line.
			DoubleStepBlockManager _doubleStepBlockManager = Singleton<DoubleStepBlockManager>.Instance;

			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_doubleStepBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _doubleStepBlockManager.blocks[i, y, z];
					if(_doubleStepBlockManager != null &&
						_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
						!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_doubleStepBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _doubleStepBlockManager.blocks[x, y, i];
					if(_doubleStepBlockManager != null &&
						_doubleStepBlockManager.workBlockLists.Contains(tempBlock) &&
						!_doubleStepBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target);
		}

		else if(Singleton<NoMercyBlockManager>.Instance != null) {
			// No mercy board line.
			NoMercyBlockManager _noMercyBlockManager = Singleton<NoMercyBlockManager>.Instance;

			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_noMercyBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _noMercyBlockManager.blocks[i, y, z];
					if(_noMercyBlockManager != null &&
						_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
						!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_noMercyBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _noMercyBlockManager.blocks[x, y, i];
					if(_noMercyBlockManager != null &&
						_noMercyBlockManager.workBlockLists.Contains(tempBlock) &&
						!_noMercyBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target);
		}

		else if(Singleton<OffBeatBlockManager>.Instance != null) {
			// Off beat board line.
			OffBeatBlockManager _offBeatBlockManager = Singleton<OffBeatBlockManager>.Instance;
			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_offBeatBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _offBeatBlockManager.blocks[i, y, z];
					if(_offBeatBlockManager != null &&
						_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
						!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_offBeatBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _offBeatBlockManager.blocks[x, y, i];
					if(_offBeatBlockManager != null &&
						_offBeatBlockManager.workBlockLists.Contains(tempBlock) &&
						!_offBeatBlockManager.selectedBlockLists.Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target);
		}

		else if(Singleton<VSBlockManager>.Instance != null) {
			// Versus line on user's grid.
			VSBlockManager _vsBlockManager = Singleton<VSBlockManager>.Instance;
			print("Capricornus");
			List<BlockComponents> target = new List<BlockComponents>();
			ObscuredString[] temp = Singleton<Manager>.Instance.StringParser(itemName, ':');
			int x = int.Parse(temp[0]);//파라미터 받아옴
			int y = int.Parse(temp[1]);
			int z = int.Parse(temp[2]);

			int random = Random.Range(0, 2);
			if(random == 0) {
				for(int i = 0; i < (int)_vsBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _vsBlockManager.blocks[user][i, y, z];
					if(_vsBlockManager != null &&
						_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
						!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			} else {
				for(int i = 0; i < (int)_vsBlockManager._gridSize; i ++) {
					BlockComponents tempBlock = _vsBlockManager.blocks[user][x, y, i];
					if(_vsBlockManager != null &&
						_vsBlockManager.workBlockLists[user].Contains(tempBlock) &&
						!_vsBlockManager.selectedBlockLists[user].Contains(tempBlock)) {
						target.Add(tempBlock);}
				}
			}

			TargetDestroy(target, user);
		}
	}

	/// <summary>
	/// Starts or restarts the Aquarius timer for player 0 or player 1 at the duration for the
	/// item's level. The matching coroutine applies the healing rate while the timer runs.
	/// </summary>
	public void Aquarius(int user = 0) {//mulbyeong
		if(user == 0) {
			print("Aquarius");
			StopCoroutine("AquariusCoroutine");
			aquariusHoldingTimer = aquariusHoldingTimeLevel[(int)items[10].level];
			StartCoroutine("AquariusCoroutine");
		} else {
			print("Aquarius");
			StopCoroutine("AquariusCoroutine2");
			aquariusHoldingTimer2 = aquariusHoldingTimeLevel[(int)items[10].level];
			StartCoroutine("AquariusCoroutine2");
		}
	}

	/// <summary>
	/// Same one-frame pattern as GeminiCoroutine. It applies the level's healing rate, counts down,
	/// and restores entry 0 once the timer ends.
	/// </summary>
	IEnumerator AquariusCoroutine() {
		aquariusHealingRate = aquariusHealingRateLevel[(int)items[10].level];//set property
		aquariusHoldingTimer -= Time.deltaTime;
		yield return null;
		if(aquariusHoldingTimer > 0f) {
			StartCoroutine("AquariusCoroutine");
		} else {
			aquariusHealingRate = aquariusHealingRateLevel[0];//reset property
		}
	}

	/// <summary>
	/// Player 1 twin, using aquariusHoldingTimer2 and aquariusHealingRate2.
	/// </summary>
	IEnumerator AquariusCoroutine2() {
		aquariusHealingRate2 = aquariusHealingRateLevel[(int)items[10].level];//set property
		aquariusHoldingTimer2 -= Time.deltaTime;
		yield return null;
		if(aquariusHoldingTimer2 > 0f) {
			StartCoroutine("AquariusCoroutine2");
		} else {
			aquariusHealingRate2 = aquariusHealingRateLevel[0];//reset property
		}
	}

	/// <summary>
	/// Sets Pisces's coin, score and healing values together from items[11].level, for player 0 or
	/// player 1, with no timer.
	/// </summary>
	public void Pisces(int user = 0) {//mulgogei
		print("Pisces");
		if(user == 0) {
			piscesCoinPlusRate = piscesCoinRateLevel[(int)items[11].level];
			piscesScoreRate = piscesScoreRateLevel[(int)items[11].level];
			piscesHealingRate = piscesHealingRateLevel[(int)items[11].level];
		} else {
			piscesCoinPlusRate2 = piscesCoinRateLevel[(int)items[11].level];
			piscesScoreRate2 = piscesScoreRateLevel[(int)items[11].level];
			piscesHealingRate2 = piscesHealingRateLevel[(int)items[11].level];
		}
	}

	/// <summary>
	/// Loads every table from an XML document. Item nodes under DataSet/Items are taken in document
	/// order as zodiac ordinals 0 to 11, so their order must match ZODIAC, and there must be at
	/// least 12 because node 11 is read directly. Each per-level list may hold up to 11 values:
	/// more throws on the fixed arrays, and fewer leave the later entries unchanged.
	/// </summary>
	public void SetXMLValue(XmlDocument xml) {
		XmlNodeList itemNodes = xml.SelectNodes("DataSet/Items/Item");
		for(int i = 0; i < itemNodes.Count; i++) {
			XmlNodeList costNodes = itemNodes[i].SelectNodes("UpgradeCost/Cost");
			for(int j = 0; j < costNodes.Count; j++) {
				// Costs are parsed with int.Parse under the current culture, while the float
				// tables below use the invariant culture.
				itemUpgradeCosts[i][j] = int.Parse(costNodes[j].InnerText);
			}
			// Spawn rates go through the shared float loader into the row for the same item.
			LoadFloatLevels(itemNodes[i], "SpawnRates/Rate", itemSpawnRates[i]);
		}

		// Effect tables are read from fixed item nodes (1 Taurus, 2 Gemini, 5 Virgo and so on),
		// matching the items[] slots the effect methods use.
		LoadFloatLevels(itemNodes[1], "ScoreRate/Rate", taurusScoreRateLevel);
		LoadFloatLevels(itemNodes[2], "CoinRate/Rate", geminiCoinRateLevel);
		LoadFloatLevels(itemNodes[5], "FeverTimePlus/Plus", virgoFeverTimePlusLevel);

		// Libra's counts are integers, so they are parsed here instead of through LoadFloatLevels.
		XmlNodeList countNodes = itemNodes[6].SelectNodes("DestroyCount/Count");
		for(int i = 0; i < countNodes.Count; i++) {
			libraDestroyCountLevel[i] = int.Parse(countNodes[i].InnerText);
		}

		LoadFloatLevels(itemNodes[7], "ExplosionTime/Time", scorpiusExplosionTimeLevel);
		LoadFloatLevels(itemNodes[10], "HealingRate/Rate", aquariusHealingRateLevel);
		// Pisces has three separate lists under the same item node.
		LoadFloatLevels(itemNodes[11], "CoinRate/Rate", piscesCoinRateLevel);
		LoadFloatLevels(itemNodes[11], "ScoreRate/Rate", piscesScoreRateLevel);
		LoadFloatLevels(itemNodes[11], "HealingRate/Rate", piscesHealingRateLevel);
		// Holding times come from the HoldingTime/Time lists of items 2, 4 and 10.
		LoadFloatLevels(itemNodes[2], "HoldingTime/Time", geminiHoldingTimeLevel);
		LoadFloatLevels(itemNodes[4], "HoldingTime/Time", leoHoldingTimeLevel);
		LoadFloatLevels(itemNodes[10], "HoldingTime/Time", aquariusHoldingTimeLevel);
	}

	/// <summary>
	/// Writes the text of each node matching path into levels, in document order. The invariant
	/// culture makes a period the decimal separator whatever the device locale, so 1.5 reads as one
	/// and a half everywhere. Example: three Rate nodes fill levels[0] to levels[2] and leave the
	/// rest as they were.
	/// </summary>
	void LoadFloatLevels(XmlNode itemNode, string path, ObscuredFloat[] levels) {
		XmlNodeList nodes = itemNode.SelectNodes(path);
		for(int i = 0; i < nodes.Count; i++) {
			levels[i] = float.Parse(nodes[i].InnerText, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
