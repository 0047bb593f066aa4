// The host's part, as the game and BepInEx play it: a small scene of the game in the stand-ins,
// the plug-in loaded as BepInEx loads it, and frames run as the game's loop runs them.
using System.Collections.Generic;
using System.Linq;
using MegaShop;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Kind = SemiFunc.itemType;
using Secret = SemiFunc.itemSecretShopType;
using Size = SemiFunc.itemVolume;

public class Host
{
    public RunManager Run;
    public StatsManager Stats;
    public ShopManager Shop;
    public PunManager Pun;
    public PhotonView View;
    public PlayerController Player;
    public GameObject PluginObject;

    /// <summary>A new scene: a run in its run level, as master of a room with two remote players.</summary>
    public Host()
    {
        Object.DestroyAll();
        Keyboard.current = new Keyboard();
        Time.deltaTime = 1f / 60f;
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;

        Run = Add<RunManager>("Run Manager");
        Run.levelRun = Run.levelCurrent = new Level { name = "Level - Manor" };
        foreach (var theme in new[] { "Suburb", "Harbor", "Wasteland", "Forest", "Dead Forest" })
            Run.levelShop.Add(new Level
            {
                name = "Level - Shop " + theme,
                ModulesNormal1 = Modules("Middle Stands", "Center Extract", "Car Service", "Shelf Hall", "Bunker"),
                ModulesDeadEnd1 = Modules("Attic above diner", "Storage", "Car Service", "Dead End Corner"),
                ModulesSpecial = Modules("Cosmetic Machine"),
            });

        Stats = Add<StatsManager>("Stats Manager");
        foreach (var (name, kind, size, secret) in new[]
        {
            ("Item Upgrade Player Sprint Speed", Kind.player_upgrade, Size.upgrade, Secret.none),
            ("Item Upgrade Map Player Count", Kind.item_upgrade, Size.upgrade, Secret.none),
            ("Item Power Crystal", Kind.power_crystal, Size.power_crystal, Secret.none),
            ("Item Grenade Explosive", Kind.grenade, Size.small, Secret.none),
            ("Item Mine Shockwave", Kind.mine, Size.small, Secret.none),
            ("Item Health Pack Small", Kind.healthPack, Size.healthPack, Secret.none),
            ("Item Gun Handgun", Kind.gun, Size.medium, Secret.none),
            ("Item Melee Sword", Kind.melee, Size.medium, Secret.none),
            ("Item Gun Golden", Kind.gun, Size.medium, Secret.shop_attic),
        })
            Stats.itemDictionary[name] = new Item { name = name, itemType = kind, itemVolume = size, itemSecretShopType = secret };

        var sizes = new[] { Size.medium, Size.medium, Size.medium, Size.medium, Size.small, Size.small, Size.upgrade, Size.upgrade,
            Size.healthPack, Size.healthPack, Size.power_crystal, Size.power_crystal, Size.Phone };
        for (int i = 0; i < sizes.Length + 3; i++)
        {
            var volume = Add<ItemVolume>("Shelf " + i);
            volume.transform.position = new Vector3(i * 2f, 1f, 0f);
            bool attic = i >= sizes.Length;
            volume.itemVolume = attic ? Size.medium : sizes[i];
            volume.itemSecretShopType = attic ? Secret.shop_attic : Secret.none;
            if (attic)
                volume.transform.rotation = Quaternion.Euler(0f, 90f, 0f);  // on the attic's side wall
        }

        Shop = Add<ShopManager>("Shop Manager");
        var punObject = new GameObject("Pun Manager");
        View = punObject.AddComponent<PhotonView>();
        Pun = punObject.AddComponent<PunManager>();

        Player = Add<PlayerController>("Player");
        foreach (var (name, steamID) in new[] { ("Host", "76561190000000001"), ("Ann", "76561190000000002"), ("Bo", "76561190000000003") })
        {
            var avatar = (name == "Host" ? Player.gameObject : new GameObject(name)).AddComponent<PlayerAvatar>();
            avatar.steamID = steamID;
            avatar.isLocal = name == "Host";
        }
    }

    /// <summary>Loads the plug-in as BepInEx does: its own GameObject, then AddComponent.</summary>
    public Plugin LoadPlugin()
    {
        PluginObject = new GameObject("BepInEx_Manager");
        return PluginObject.AddComponent<Plugin>();
    }

    /// <summary>One frame of the game's loop: each object's Update, then the frame's key presses end.</summary>
    public void Frame()
    {
        PluginObject.SendMessage("Update");
        Player.gameObject.SendMessage("Update");
        Keyboard.current.EndFrame();
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Frame();
    }

    /// <summary>Holds the key down for that many frames, then releases it for one more.</summary>
    public void Hold(Key key, int frames)
    {
        Keyboard.current[key].Press();
        Frames(frames);
        Keyboard.current[key].Release();
        Frame();
    }

    /// <summary>Presses the key for one frame, then releases it.</summary>
    public void Tap(Key key)
    {
        Keyboard.current[key].Press();
        Frame();
        Keyboard.current[key].Release();
    }

    /// <summary>Loads the current level as the game does: its generator lays and plans it.</summary>
    public LevelGenerator Generate()
    {
        var generator = Add<LevelGenerator>("Level Generator");
        generator.Level = Run.levelCurrent;
        generator.Generate();
        return generator;
    }

    public int Shelves => Shop.itemVolumes.Count + Shop.secretItemVolumes.Values.Sum(list => list.Count);

    public int AtticItemsPlaced => Pun.Placed.Count(p => p.volume.itemSecretShopType != Secret.none);

    private static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    private static List<PrefabRef> Modules(params string[] names) =>
        names.Select(name => new PrefabRef { ResourcePath = "Module - " + name }).ToList();
}
