// The start: does the host's part for Nice Mode and no more. As the game, it makes the objects that the
// patches work on; as BepInEx, it adds the plugin to a GameObject and wakes it; as the game, it calls the
// patched methods; then it prints what came of each. Settings: BepInEx/config/solrivan.NiceMode.cfg.
using System;
using System.Linq;
using HarmonyLib;
using NiceMode;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering.PostProcessing;

// ---- the game's side
var gameText = new[]
{
    new[] { "HUD", "HUD_HAUL", "Haul" },
    new[] { "HUD", "HUD_DEAD", "You are dead" },
    new[] { "Menu", "MENU_QUIT", "Quit" },
    new[] { "Game", "LEVEL_MANOR", "Manor" },
    new[] { "Game", "ENEMY_HEADMAN", "Headman" },
    new[] { "Game", "GAME_OVER", "Game over" },
};
// Each row is table name, key and text; rows naming the same table share the StringTable made for
// the first of them, so the three Game rows fill one table.
foreach (var row in gameText)
{
    StringTable table;
    if (!LocalizationSettings.StringDatabase.Tables.TryGetValue(row[0], out table))
        LocalizationSettings.StringDatabase.Tables[row[0]] = table = new StringTable();
    // AddEntry overwrites a key already in the table, so a repeated key would keep the last row's
    // text.
    table.AddEntry(row[1], row[2]);
}

// Three pages with one message each, named welcome, levelDone and taxDue, all starting with the
// same single line; the message names are printed next to their lines at the end.
var truck = new GameObject("Truck Screen").AddComponent<TruckScreenText>();
foreach (var name in new[] { "welcome", "levelDone", "taxDue" })
{
    var page = new TruckScreenText.Page();
    var message = new TruckScreenText.Message { messageName = name };
    message.textLines.Add("Pay what you owe.");
    page.textLines.Add(message);
    truck.pages.Add(page);
}

// Every level gets the same fog, ambient, bloom and vignette values, so levels in the printout
// differ only by what happens to them after this.
Level NewLevel(string name)
{
    return new Level { name = name, FogColor = new Color(0.1f, 0.1f, 0.12f), FogStartDistance = 4f, FogEndDistance = 18f,
        AmbientColor = new Color(0.05f, 0.05f, 0.08f), BloomIntensity = 1.5f, BloomThreshold = 1.2f, VignetteIntensity = 0.45f };
}
var run = new GameObject("Run Manager").AddComponent<RunManager>();
run.levels.Add(NewLevel("Manor"));
run.levels.Add(NewLevel("Arctic"));
run.levelShop.Add(NewLevel("Shop"));
run.levelArena.Add(NewLevel("Arena"));
run.levelLobby = NewLevel("Lobby");
run.levelTutorial = NewLevel("Tutorial");

var post = new GameObject("Post Processing").AddComponent<PostProcessing>();
// colorGrading is private, so Traverse reads it by reflection; ColorGrading is a class, so the
// values set next land in the very object that Setup will see.
var grading = Traverse.Create(post).Field("colorGrading").GetValue<ColorGrading>();
grading.saturation.value = 10f;
grading.contrast.value = 20f;

Material NewMaterial(string name, string shader, Color color)
{
    var material = new Material(new Shader { name = shader }) { name = name };
    material.SetColor("_Color", color);
    material.SetColor("_EmissionColor", new Color(0.4f, 0.05f, 0.05f));
    return material;
}
// The order matters: indexes 4 and 5 below pick the Headman's skin and smoke.
var materials = new[]
{
    NewMaterial("Wallpaper", "Standard", new Color(0.25f, 0.22f, 0.2f)),
    NewMaterial("Blood Rug", "Standard", new Color(0.55f, 0.05f, 0.05f)),
    NewMaterial("Button", "UI/Default", new Color(0.2f, 0.2f, 0.2f)),
    NewMaterial("Player Body", "Standard", new Color(0.3f, 0.3f, 0.3f)),
    NewMaterial("Headman Skin", "Standard", new Color(0.2f, 0.15f, 0.15f)),
    NewMaterial("Headman Smoke", "Standard", new Color(0.1f, 0.1f, 0.1f)),
};
materials[4].SetColor("_FresnelColor", new Color(0f, 0f, 0f));
var enemy = new GameObject("Headman");
enemy.AddComponent<EnemyParent>();
// The skin goes on a plain Renderer and the smoke on a ParticleSystemRenderer, both on the one
// enemy GameObject.
enemy.AddComponent<Renderer>().sharedMaterials = new[] { materials[4] };
enemy.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { materials[5] };

// ---- BepInEx loads the plugin
new GameObject("BepInEx_Manager").AddComponent<Plugin>().gameObject.SendMessage("Awake");

// ---- the game runs
new GameObject("Localization").AddComponent<LocalizationManager>().gameObject.SendMessage("Awake");
// The game's methods are sent only after the plugin's Awake above; each SendMessage runs the
// parameterless method of that name on that object's components.
run.gameObject.SendMessage("Awake");
truck.gameObject.SendMessage("Start");
post.gameObject.SendMessage("Setup");
new GameObject("Level Generator").AddComponent<LevelGenerator>().gameObject.SendMessage("GenerateDone");
enemy.SendMessage("Spawn");

// ---- what came of it
Console.WriteLine();
Console.WriteLine("Text:");
// ITEM_GUN is appended though no row above adds it, so it shows (none) unless the Game table gains
// that entry during the run; every table named here was made above, so GetTable does not return
// null.
foreach (var row in gameText.Append(new[] { "Game", "ITEM_GUN" }))
{
    var entry = LocalizationSettings.StringDatabase.GetTable(row[0], LocalizationSettings.ProjectLocale).GetEntry(row[1]);
    // Line breaks in a text are shown as " / " so each entry prints on one line.
    Console.WriteLine("  " + row[0] + "/" + row[1] + ": " + (entry == null ? "(none)" : entry.Value.Replace("\n", " / ")));
}
Console.WriteLine("Truck screen: the Taxman is \"" + Traverse.Create(truck).Field("nicknameTaxman").GetValue<string>() + "\"");
foreach (var message in truck.pages.SelectMany(page => page.textLines))
    Console.WriteLine("  " + message.messageName + ": " + string.Join(" | ", message.textLines));
Console.WriteLine("Levels:");
foreach (var level in run.levels.Concat(run.levelShop).Concat(run.levelArena).Append(run.levelLobby).Append(run.levelTutorial))
    Console.WriteLine("  " + level.name + ": fog " + level.FogColor + " from " + level.FogStartDistance + " to " + level.FogEndDistance
        + ", ambient " + level.AmbientColor + ", bloom " + level.BloomIntensity + ", vignette " + level.VignetteIntensity);
// Lift, gamma and gain are never set here, so they print as (0.000, 0.000, 0.000, 0.000) unless
// changed during the run.
Console.WriteLine("Colour grade: saturation " + grading.saturation.value + ", contrast " + grading.contrast.value
    + ", lift " + grading.lift.value + ", gamma " + grading.gamma.value + ", gain " + grading.gain.value);
Console.WriteLine("Materials:");
foreach (var material in materials)
    Console.WriteLine("  " + material.name + " (" + material.shader.name + "): colour " + material.GetColor("_Color")
        + ", emission " + material.GetColor("_EmissionColor"));
