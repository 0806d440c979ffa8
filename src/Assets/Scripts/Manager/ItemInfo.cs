/*
 * Holds one zodiac item's index, name and icons, with its level, upgrade cost and spawn rate kept
 * in obscured types.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

//아이템 정보 (ItemManager.ItemInit에서 채움)
public struct ItemInfo
{
    public int itemIndex;
    public string zodiacName;
    public Sprite itemIcon;
    public Sprite itemLockIcon;
    public ObscuredInt level;
    public ObscuredInt upgradeCost;
    public ObscuredFloat spawnRate;
}
