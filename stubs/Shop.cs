// Stand-in for the game's shop classes (global namespace): ShopManager, StatsManager, Item,
// ItemVolume and PunManager, whose setup stocks the shelves as plain small flows. Not the game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using SecretType = SemiFunc.itemSecretShopType;

/// <summary>
/// ShopManager.ShopSetup runs three steps in a fixed order. First it resets the four spawn targets
/// to 8, 3, 4 and 3 and refills the item pools and secret pools from StatsManager.itemDictionary.
/// Next it sorts the scene's ItemVolumes into plain and secret lists, then hands the manager to
/// PunManager. PunManager fills plain volumes pool by pool from one shared free list, so earlier
/// pools take matching sizes first. It puts secret items on secret shelves at a one-in-three chance
/// each and records every pair in Placed.
/// </summary>
public class Item : ScriptableObject
{
    public SemiFunc.itemType itemType;
    public SemiFunc.itemVolume itemVolume;
    public SecretType itemSecretShopType;
}

public class ItemVolume : MonoBehaviour
{
    public SemiFunc.itemVolume itemVolume;
    public SecretType itemSecretShopType;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> runStats = new Dictionary<string, int> { ["currency"] = 0 };

    private void Awake() { instance = this; }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public int itemSpawnTargetAmount;
    public int itemUpgradesAmount;
    public int itemConsumablesAmount;
    public int itemHealthPacksAmount;
    public List<Item> potentialItems = new List<Item>();
    public List<Item> potentialItemUpgrades = new List<Item>();
    public List<Item> potentialItemConsumables = new List<Item>();
    public List<Item> potentialItemHealthPacks = new List<Item>();
    public Dictionary<SecretType, List<Item>> potentialSecretItems = new Dictionary<SecretType, List<Item>>();
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();
    public Dictionary<SecretType, List<ItemVolume>> secretItemVolumes = new Dictionary<SecretType, List<ItemVolume>>();

    private void Awake() { instance = this; }

    /// <summary>The shop's setup, as the game runs it when a shop level loads.</summary>
    public void ShopSetup()
    {
        GetAllItemsFromStatsManager();
        GetAllItemVolumesInScene();
        PunManager.instance.ShopPopulateItemVolumes(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetAllItemsFromStatsManager()
    {
        itemSpawnTargetAmount = 8;
        itemUpgradesAmount = 3;
        itemConsumablesAmount = 4;
        itemHealthPacksAmount = 3;
        foreach (var pool in new[] { potentialItems, potentialItemUpgrades, potentialItemConsumables, potentialItemHealthPacks })
            pool.Clear();
        potentialSecretItems.Clear();
        foreach (var item in StatsManager.instance.itemDictionary.Values)
        {
            if (item.itemSecretShopType != SecretType.none)
                Add(potentialSecretItems, item.itemSecretShopType, item);
            else if (item.itemType == SemiFunc.itemType.item_upgrade || item.itemType == SemiFunc.itemType.player_upgrade)
                potentialItemUpgrades.Add(item);
            else if (item.itemType == SemiFunc.itemType.power_crystal || item.itemType == SemiFunc.itemType.grenade || item.itemType == SemiFunc.itemType.mine)
                potentialItemConsumables.Add(item);
            else if (item.itemType == SemiFunc.itemType.healthPack)
                potentialItemHealthPacks.Add(item);
            else
                potentialItems.Add(item);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetAllItemVolumesInScene()
    {
        itemVolumes.Clear();
        secretItemVolumes.Clear();
        foreach (var volume in FindObjectsOfType<ItemVolume>())
        {
            if (volume.itemSecretShopType == SecretType.none)
                itemVolumes.Add(volume);
            else
                Add(secretItemVolumes, volume.itemSecretShopType, volume);
        }
    }

    private static void Add<T>(Dictionary<SecretType, List<T>> lists, SecretType type, T value)
    {
        if (!lists.TryGetValue(type, out var list))
            lists[type] = list = new List<T>();
        list.Add(value);
    }
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    /// <summary>What the last population placed, and on which volume.</summary>
    public readonly List<(Item item, ItemVolume volume)> Placed = new List<(Item, ItemVolume)>();

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShopPopulateItemVolumes(ShopManager shop)
    {
        Placed.Clear();
        var free = new List<ItemVolume>(shop.itemVolumes);
        Populate(shop.potentialItems, shop.itemSpawnTargetAmount, free);
        Populate(shop.potentialItemUpgrades, shop.itemUpgradesAmount, free);
        Populate(shop.potentialItemConsumables, shop.itemConsumablesAmount, free);
        Populate(shop.potentialItemHealthPacks, shop.itemHealthPacksAmount, free);
        foreach (var secret in shop.secretItemVolumes)
        {
            if (!shop.potentialSecretItems.TryGetValue(secret.Key, out var pool))
                continue;
            int next = 0;
            foreach (var volume in secret.Value)
            {
                // One secret shelf in three gets an item.
                if (next < pool.Count && Random.Range(0, 3) == 0)
                    Placed.Add((pool[next++], volume));
            }
        }
    }

    /// <summary>Up to the target, each next item goes on a free volume of its size.</summary>
    private void Populate(List<Item> pool, int target, List<ItemVolume> free)
    {
        int placed = 0;
        foreach (var item in pool.TakeWhile(_ => placed < target))
        {
            var volume = free.FirstOrDefault(v => v.itemVolume == item.itemVolume);
            if (volume == null)
                continue;
            free.Remove(volume);
            Placed.Add((item, volume));
            placed++;
        }
    }
}
