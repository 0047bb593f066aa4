// Plays one session of the game in the stand-ins with MegaShop loaded, printing each step's result.
// Settings come from BepInEx/config/com.antigravity.megashop.cfg in the working folder.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

// Runs one scripted session and prints counts after each step. The shop is stocked once before the
// plugin loads, as a baseline. Then the hotkeys add money and warp into the shop, the level is
// generated, the shop is restocked, and the player sprints, holds R and leaves.
var host = new Host();
host.Shop.ShopSetup();
Console.WriteLine($"==> Shop setup without MegaShop: {host.Pun.Placed.Count} items on {host.Shelves} shelves, {host.AtticItemsPlaced} in the attic");

host.LoadPlugin();
Console.WriteLine("==> MegaShop loaded");

host.Tap(Key.Numpad2);
Console.WriteLine($"==> Numpad 2: balance ${SemiFunc.StatGetRunCurrency()}");

host.Tap(Key.Numpad1);
Console.WriteLine($"==> Numpad 1: warped into {host.Run.levelCurrent.name}");

var generator = host.Generate();
Console.WriteLine($"==> Generate: {generator.Modules.Count} active tiles");
foreach (var (x, y, module) in generator.Modules)
    Console.WriteLine($"==>   ({x}, {y}) {module?.ResourcePath}");
generator.SpawnBlockObject(new Vector3(-22.5f, 0f, 22.5f), new Vector3());
generator.SpawnBlockObject(new Vector3(4f, 0f, 8f), new Vector3());
Console.WriteLine($"==> Doors spawned: {string.Join(", ", generator.Doors)}");

host.Shop.ShopSetup();
Console.WriteLine($"==> Shop setup: {host.Pun.Placed.Count} items on {host.Shelves} shelves, {host.AtticItemsPlaced} in the attic");
foreach (var kind in host.Pun.Placed.GroupBy(p => p.item.itemType))
    Console.WriteLine($"==>   {kind.Key}: {kind.Count()}");

// Energy drops by EnergySprintDrain, 1 by default, on each sprinting frame, so 30 frames would
// leave 10 of 40; in the shop the tests expect it to stay at 40.
host.Player.sprinting = true;
host.Frames(30);
host.Player.sprinting = false;
Console.WriteLine($"==> 30 frames of sprinting: energy {host.Player.EnergyCurrent} of {host.Player.EnergyStart}");

// 121 frames at 60 fps is about 2.02 s, just past the two seconds a hold needs.
host.Hold(Key.R, 121);
PrintRpcs("R held for 121 frames at 60 fps");

host.Run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
Console.WriteLine($"==> Left the shop for {host.Run.levelCurrent.name}");
PrintRpcs("RPCs sent in all");

// Nothing clears View.Sent, so the second call prints every RPC of the session, including the -500
// reversals sent on the level change.
void PrintRpcs(string step)
{
    Console.WriteLine($"==> {step}: {host.View.Sent.Count} RPCs");
    foreach (var (method, target, parameters) in host.View.Sent)
        Console.WriteLine($"==>   {method}({string.Join(", ", parameters)}) to {target}");
}
