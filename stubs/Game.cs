// Stand-in for the game's own classes (global namespace): SemiFunc, RunManager, the players and the
// List Shuffle extension, as plain small flows written from MegaShop's calls. Not the game.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// SemiFunc reads the singletons that each MonoBehaviour sets in its Awake. RunManager.ChangeLevel
/// goes to levelRun on a Normal change, or to a random shop level other than the previous one.
/// PlayerController takes EnergySprintDrain off energy on each Update while sprinting.
/// </summary>
public static class SemiFunc
{
    public enum itemType { item_upgrade, player_upgrade, power_crystal, grenade, mine, healthPack, gun, melee }

    public enum itemVolume { small, medium, upgrade, healthPack, power_crystal, Phone = 9 }

    public enum itemSecretShopType { none, shop_attic }

    public static bool RunIsShop() => RunManager.instance != null && IsLevelShop(RunManager.instance.levelCurrent);

    public static bool IsLevelShop(Level level) => level != null && RunManager.instance != null && RunManager.instance.levelShop.Contains(level);

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;

    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    public static int StatGetRunCurrency() => StatsManager.instance.runStats["currency"];

    public static void StatSetRunCurrency(int value) => StatsManager.instance.runStats["currency"] = value;

    public static List<PlayerAvatar> PlayerGetList() => UnityEngine.Object.FindObjectsOfType<PlayerAvatar>().ToList();

    public static PlayerAvatar PlayerGetLocal() => PlayerGetList().FirstOrDefault(player => player.isLocal);

    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType { Normal, Shop }

    public static RunManager instance;
    public List<Level> levelShop = new List<Level>();
    public Level levelCurrent;
    /// <summary>The run level that a Normal change goes to.</summary>
    public Level levelRun;
    private Level previousShopLevel;

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType)
    {
        if (_changeLevelType == ChangeLevelType.Shop)
            SetShopLevel();
        else
            levelCurrent = levelRun;
    }

    /// <summary>A random shop level, other than the previous one where there are several.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShopLevel()
    {
        var choices = levelShop.Count > 1 ? levelShop.Where(level => level != previousShopLevel).ToList() : levelShop;
        levelCurrent = choices[Random.Range(0, choices.Count)];
        previousShopLevel = levelCurrent;
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;
    public float EnergySprintDrain = 1f;
    /// <summary>Set by the host while the player sprints.</summary>
    public bool sprinting;

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (sprinting)
            EnergyCurrent -= EnergySprintDrain;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public string steamID;
    public bool isLocal;
}

public static class ListExtensions
{
    /// <summary>Fisher-Yates, in place.</summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
