// Stand-in for the game's level classes (global namespace): Level, PrefabRef, Module and a small
// LevelGenerator that lays a plain grid and plans one module a tile. Not the game.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Level : ScriptableObject
{
    public int PassageMaxAmount = 2;
    public List<PrefabRef> ModulesNormal1 = new List<PrefabRef>();
    public List<PrefabRef> ModulesDeadEnd1 = new List<PrefabRef>();
    public List<PrefabRef> ModulesSpecial = new List<PrefabRef>();
}

public class PrefabRef
{
    public string ResourcePath;
    public GameObject Prefab;
}

public class Module
{
    public enum Type { Normal, DeadEnd }
}

public class LevelGenerator : MonoBehaviour
{
    public enum LevelState { Start, TileGeneration }

    public class Tile
    {
        public int x, y;
        public bool active, first;
        public Module.Type type;
    }

    public class MegaTile { }

    public Level Level;
    public LevelState State;
    public int LevelWidth = 3;
    public int LevelHeight = 3;
    /// <summary>What Generate made: the module planned on each tile, and the doors spawned.</summary>
    public readonly List<(int x, int y, PrefabRef module)> Modules = new List<(int, int, PrefabRef)>();
    public readonly List<Vector3> Doors = new List<Vector3>();

    private bool waitingForSubCoroutine;
    private Tile[,] LevelGrid;
    private int ExtractionAmount = 1;
    private int SpecialAmount = 1;
    private int DeadEndAmount = 1;
    private List<MegaTile> MegaTiles = new List<MegaTile> { new MegaTile() };

    /// <summary>Runs TileGeneration to its end, then plans each active tile, as a level load does.</summary>
    public void Generate()
    {
        var tiles = TileGeneration();
        while (tiles.MoveNext()) { }
        foreach (var tile in LevelGrid)
            if (tile.active)
                PlanModule(tile.x, tile.y, tile.type);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IEnumerator TileGeneration()
    {
        waitingForSubCoroutine = true;
        State = LevelState.TileGeneration;
        LevelGrid = new Tile[LevelWidth, LevelHeight];
        for (int x = 0; x < LevelWidth; x++)
            for (int y = 0; y < LevelHeight; y++)
                LevelGrid[x, y] = new Tile { x = x, y = y, active = true, first = x == 0 && y == 0, type = Module.Type.Normal };
        yield return null;
        waitingForSubCoroutine = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PlanModule(int _x, int _y, Module.Type _type)
    {
        var list = _type == Module.Type.DeadEnd ? Level.ModulesDeadEnd1 : Level.ModulesNormal1;
        Modules.Add((_x, _y, PickModule(list)));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private PrefabRef PickModule(List<PrefabRef> _list1) => _list1.Count == 0 ? null : _list1[Random.Range(0, _list1.Count)];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnBlockObject(Vector3 position, Vector3 rotation) => Doors.Add(position);
}
