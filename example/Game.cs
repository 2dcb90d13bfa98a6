// The start, standing in for what Unity's scene files and player do for this game: it builds the scenes
// "Menu", "Audio2" and "Credits" as their scene and prefab files would hold them, loads "Menu", runs the
// frames and plays typed commands from standard input, one a line:
// point NAME [N], click NAME [N], left, right, wait SECONDS, show [NAME], quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DamageNumbersPro;
using ScriptableObjects;
using ScriptableObjects.Gambling_Chest;
using TMPro;
using TransitionsPlus;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using Object = UnityEngine.Object;
using Stats = PlayerController.Stats;

/// <summary>
/// Plays the game from text: builds each scene in code, then turns each command line into pointer
/// moves, clicks and frames on Engine.
/// </summary>
public static class Game
{
    public static void Main()
    {
        Begin();
        // Engine.quit is checked before the next line is read, so once Exit sets it no further
        // command runs. End of input also stops the loop.
        for (string line; !Engine.quit && (line = Console.ReadLine()) != null && line.Trim() != "quit";)
            Do(line);
    }

    /// <summary>
    /// The tests call this again after Exit, which is why quit is reset here.
    /// </summary>
    public static void Begin()
    {
        Engine.scenes["Menu"] = Menu;
        Engine.scenes["Audio2"] = Audio2;
        Engine.scenes["Credits"] = Credits;
        Engine.quit = false;
        Engine.Load("Menu");
        // One frame runs before any command, as after every scene change in Do.
        Engine.Frame();
    }

    public static void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        var scene = Engine.scene;
        // A trailing number counts as an index only after a name. "click Card(Clone) 2" picks the
        // second card, while "click 2" looks for an object called 2. So a name whose last word is
        // a number needs an index after it.
        var counted = words.Length > 2 && int.TryParse(words[^1], out _);
        // Words are joined back with single spaces, so "point Stats Tab" finds "Stats Tab".
        var name = string.Join(' ', words[1..(counted ? ^1 : ^0)]);
        switch (words[0])
        {
            case "point" or "click":
                // Only active objects are found, and index 1 is the first. An index of 0 or one
                // past the last match gives null and the message below.
                var target = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(o => o.name == name)
                    .ElementAtOrDefault(counted ? int.Parse(words[^1]) - 1 : 0);
                if (target == null)
                {
                    Console.WriteLine($"no active object called {name}");
                    return;
                }

                Engine.Point(target);
                if (words[0] == "click") Engine.Frame(0, target);
                break;
            case "left" or "right":
                // The pointer is cleared first, so the press reaches no object.
                Engine.Point(null);
                Engine.Frame(words[0] == "left" ? 0 : 1);
                break;
            case "wait":
                // A missing or unreadable number leaves seconds at 0, so no frame runs.
                float.TryParse(words.ElementAtOrDefault(1), CultureInfo.InvariantCulture, out var seconds);
                // Seconds become a whole number of frames by rounding, with halves going to the
                // even count.
                for (var frame = 0; frame < Math.Round(seconds / Engine.FrameTime); frame++) Engine.Frame();
                break;
            case "show":
                Console.WriteLine($"scene: {Engine.scene}");
                // Without a name, only root objects are listed. With a name, every active object
                // of that name is listed.
                var shown = Object.FindObjectsOfType<Transform>()
                    .Where(t => words.Length > 1 ? t.gameObject.name == name : t.parent == null).ToList();
                if (shown.Count == 0) Console.WriteLine($"no active object called {name}");
                shown.ForEach(t => Show(t, ""));
                break;
            default:
                Console.WriteLine($"unknown command: {line}");
                break;
        }

        // A command that loaded another scene is followed by one extra frame, as in Begin, before
        // the next command.
        if (Engine.scene != scene) Engine.Frame();
    }

    /// <summary>
    /// Prints one object and its active children, indented two spaces per level. Scale, rotation, a
    /// text colour other than white, slider values and anchored position are printed only when
    /// present or not at their default.
    /// </summary>
    private static void Show(Transform shown, string indent)
    {
        var line = $"{indent}{shown.gameObject.name} {Format(shown.position)}";
        if (shown.localScale != Vector3.one) line += $" scale {Format(shown.localScale)}";
        var euler = shown.rotation.eulerAngles;
        // Angles are rounded to whole degrees before the modulo, so 359.7 becomes 360 and then 0,
        // and a near-zero rotation is left out.
        var rotation = Format(new Vector3(MathF.Round(euler.x) % 360, MathF.Round(euler.y) % 360, MathF.Round(euler.z) % 360));
        if (rotation != "(0, 0, 0)") line += $" rotation {rotation}";
        var text = shown.GetComponent<TMP_Text>();
        if (text != null)
            line += $" \"{text.text}\"" + (text.color == Color.white ? "" : text.color == Color.green ? " green"
                : text.color == Color.red ? " red" : text.color == Color.yellow ? " yellow" : $" {text.color}");
        var slider = shown.GetComponent<Slider>();
        if (slider != null) line += $" {Number(slider.value)}/{Number(slider.maxValue)}";
        if (shown is RectTransform rect)
            line += $" anchored ({Number(rect.anchoredPosition.x)}, {Number(rect.anchoredPosition.y)})";
        Console.WriteLine(line);
        // Children switched off themselves are skipped, together with everything under them.
        foreach (Transform child in shown)
            if (child.gameObject.activeSelf)
                Show(child, indent + "  ");
    }

    private static string Format(Vector3 v) => $"({Number(v.x)}, {Number(v.y)}, {Number(v.z)})";

    /// <summary>
    /// Adding 0f turns a negative zero from rounding into zero, so -0.001 prints as 0, not -0. The
    /// invariant culture keeps the dot as the decimal mark.
    /// </summary>
    private static string Number(float f) => (MathF.Round(f, 2) + 0f).ToString(CultureInfo.InvariantCulture);

    private static void Menu()
    {
        // Every scene builds its own Audio object.
        Audio();
        var canvas = Node("Canvas").transform;
        MenuButton("Play", canvas, 100, button => button.AddComponent<SwitchScene>().GoToAudio2Scene);
        MenuButton("Credits", canvas, 0, button => button.AddComponent<SwitchScene>().CreditsScene);
        MenuButton("Exit", canvas, -100, button => button.AddComponent<ExitGame>().OnExitButtonPressed);
    }

    private static void Credits()
    {
        Audio();
        MenuButton("Exit", Node("Canvas").transform, -100, button => button.AddComponent<ExitGame>().OnExitButtonPressed);
    }

    private static void Audio2()
    {
        Audio();
        Node("Transition").AddComponent<TransitionAnimator>();
        var manager = Node("Game Manager").AddComponent<GameManager>();

        var player = Node("Player");
        // As a child of the player, the camera moves with it, 1.5 up and 1 behind.
        var camera = Node("Main Camera", player.transform, 0, 1.5f, -1);
        // Camera.main looks for the MainCamera tag.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var playerController = player.AddComponent<PlayerController>();
        (playerController.maxHealth, playerController.damage, playerController.healing) = (30, 10, 3);
        (playerController.damageBlockReduction, playerController.dodgeProb, playerController.incomeMultiplier) = (0.25f, 0.1f, 1);
        var hitVFX = Prefab("hitVFX", typeof(VisualEffect));
        Engine.Set(playerController, ("hitVFX", hitVFX), ("trailPrefab", Prefab("trailPrefab")),
            ("incomeMultiplierUp", Prefab("incomeMultiplierUp")), ("attackAnimLerpTime", 0.25f),
            ("nextRoomAnimLerpSpeed", 3f), ("cameraLerpSpeed", 2f));
        // The two number prefabs, plus an Up and a Down prefab for each stat: "damage" gives
        // "damageUp" and "damageDown", eight in all. Player and enemy share this array.
        var characterPrefabs = new[] { "receiveDamageTxt", "healTxt" }
            .Select(field => (field, (object)Prefab(field, typeof(DamageNumberMesh))))
            .Concat(new[] { "damage", "healing", "dodgeProb", "damageBlockReduction" }
                .SelectMany(stat => new[] { stat + "Up", stat + "Down" }).Select(field => (field, (object)Prefab(field))))
            .ToArray();
        Engine.Set(playerController, characterPrefabs);

        var enemy = Node("Enemy");
        var enemyController = enemy.AddComponent<EnemyController>();
        enemyController.damageBlockReduction = 0.2f;
        Engine.Set(enemyController, ("hitVFX", hitVFX), ("attackAnimLerpTime", 0.25f));
        Engine.Set(enemyController, characterPrefabs);
        // HP Bar is the enemy's first child, so the looks after it are children 1 to 4, with Mimik
        // at 4. The tests rely on this order.
        Node("HP", Node("HP Bar", enemy.transform, 0, 2).transform).AddComponent<Slider>();
        string[] looks = { "Skeleton", "Goblin", "Bat", "Mimik" };
        foreach (var look in looks) Node(look, enemy.transform);
        Engine.Prefab(enemy);
        var puppe = Node("Enemy Puppe", null, -3, 0, 4).transform;
        Node("Pedestal", puppe);
        // The display enemy has the Pedestal first, then every look but Mimik.
        foreach (var look in looks[..^1]) Node(look, puppe);

        var hud = Node("HUD").transform;
        var money = Text("Money", hud, 300);
        var statsPanel = Node("Stats Panel", hud).transform;
        // Made with a RectTransform so its anchored position can be set. x 1200 is where the panel
        // rests.
        var slide = new GameObject("Stats", typeof(RectTransform));
        slide.transform.parent = statsPanel;
        ((RectTransform)slide.transform).anchoredPosition = new Vector2(1200, 0);
        // Rows run 40 apart downwards, from Damage at 0 to Income at -160.
        var stats = new[] { "Damage", "Healing", "Block", "Dodge", "Income" }
            .Select((stat, i) => Text(stat, slide.transform, -40 * i)).ToArray();
        var tab = Node("Stats Tab", statsPanel);
        tab.AddComponent<StatsUIAnim>();
        tab.AddComponent<DisableAttackClick>();

        var upgrades = Node("Upgrades", hud, 0, -200);
        upgrades.AddComponent<UpgradeButtonManagers>();
        // Each button takes its name from the enum, as in "Upgrade DodgeProbability".
        foreach (var (stat, cost, amount) in new[]
                 {
                     (Stats.Damage, 20, 2f), (Stats.Healing, 20, 2f), (Stats.DodgeProbability, 30, 0.1f),
                     (Stats.IncomeMultiplier, 40, 0.25f), (Stats.DamageBlockReduction, 30, 0.25f)
                 })
        {
            var button = ButtonNode("Upgrade " + stat, upgrades.transform, 0);
            // The Label made by ButtonNode is child 0, so Cost is child 1.
            Text("Cost", button.transform, -20);
            var upgrade = button.AddComponent<UpgradeButton>();
            upgrade.statSO = new StatSO { name = stat.ToString(), statType = stat, cost = cost };
            upgrade.upgradeAmount = amount;
            button.AddComponent<DisableAttackClick>();
            // The stat is upgraded before the sound listener runs.
            button.GetComponent<Button>().onClick.AddListener(upgrade.TriggerStatUpgrade);
            button.GetComponent<Button>().onClick.AddListener(upgrade.PlayUpgradeSound);
        }

        var nextRoom = ButtonNode("Next Room", hud, -300);
        nextRoom.AddComponent<DisableAttackClick>();
        // Chests are deleted before the move to the next room.
        nextRoom.GetComponent<Button>().onClick.AddListener(manager.DeleteChests);
        nextRoom.GetComponent<Button>().onClick.AddListener(manager.MoveToNextRoom);

        var card = Node("Card");
        card.AddComponent<CardsController>();
        var face = Node("Face", card.transform).transform;
        var oneStat = Node("One Stat", face).transform;
        Text("Stat", oneStat, 0.3f);
        Text("Amount", oneStat, -0.3f);
        var twoStats = Node("Two Stats", face).transform;
        Text("Stat", twoStats, 0.6f);
        Text("Amount", twoStats, 0.2f);
        Text("Second Stat", twoStats, -0.2f);
        Text("Second Amount", twoStats, -0.6f);
        Engine.Prefab(card);

        var chest = Node("Chest");
        Engine.Set(chest.AddComponent<ChestController>(), ("lerpSpeed", 10f), ("hoverScale", 1.2f));
        Node("Body", chest.transform);
        Node("Lid", chest.transform, 0, 0.5f);
        Node("Mimik Teeth", chest.transform).SetActive(false);
        Node("Mimik Eyes", chest.transform, 0, 0.5f).SetActive(false);
        Node("Hint", chest.transform, 0, 1.5f);
        Engine.Prefab(chest);
        var outcome = Node("Outcome");
        var panel = Node("Panel", outcome.transform).transform;
        Text("Stat", panel, 0.3f);
        Text("Amount", panel, -0.3f);
        Engine.Prefab(outcome);
        var mimik = new GamblingChestSO { name = "Mimik", isMimik = true };

        // Each call makes two doors at x, 1.5 either side of the middle in z.
        List<Door> Doors(string name, float x) => new()
            { Node(name, null, x, 0, 1.5f).AddComponent<Door>(), Node(name, null, x, 0, -1.5f).AddComponent<Door>() };

        // Card points are children of the camera, at x -1.5, 0 and 1.5, so they follow it. Chest
        // points stand at x 20.8, 21.8 and 22.8.
        Engine.Set(manager, ("money", money), ("damage", stats[0]), ("healing", stats[1]),
            ("damageBlockReduction", stats[2]), ("dodgeProb", stats[3]), ("incomeMultiplier", stats[4]),
            ("health", Node("Health", hud, 0, 250).AddComponent<Slider>()),
            ("healthOnPlayer", Node("Player Health", player.transform, 0, 2).AddComponent<Slider>()),
            ("upgradeButtons", upgrades), ("nextRoomButton", nextRoom), ("enemyCharacter", enemy),
            ("spawnPoint1", Node("First Enemy Point", null, 4)), ("spawnPoint2", Node("Second Enemy Point", null, 21.8f)),
            ("firstAnimDoors", Doors("First Door", 8.9f)), ("secondAnimDoors", Doors("Second Door", 26.7f)),
            ("cardSos", new List<CardSO>
            {
                Card("Sharp Blade", Stats.Damage, 2), Card("Rusty Blade", Stats.Damage, -2),
                Card("Shadow", Stats.DodgeProbability, 0.1f), Card("Greed", Stats.IncomeMultiplier, 0.25f),
                Card("Iron Skin", Stats.DamageBlockReduction, 0.2f, Stats.Healing, -2),
                Card("Berserk", Stats.Damage, 3, Stats.DamageBlockReduction, -0.2f)
            }),
            ("cardPrefab", card),
            ("cardSpawnPoints", Enumerable.Range(0, 3)
                .Select(i => Node("Card Point", camera.transform, 1.5f * (i - 1), -0.3f, 3)).ToList()),
            ("chest", chest), ("mimikRoomProb", 0.5f),
            ("chestsSpawnPoints", Enumerable.Range(0, 3).Select(i => Node("Chest Point", null, 20.8f + i, 0, 1)).ToList()),
            ("gamblingChestSo", new List<GamblingChestSO>
            {
                new() { name = "Money", isMoney = true, amountToChange = 50 },
                new() { name = "Damage", upgradeStat = Stats.Damage, amountToChange = 2 },
                new() { name = "Healing", upgradeStat = Stats.Healing, amountToChange = 2 }
            }),
            ("gamblingMimik", mimik), ("gamblingOutcomeDisplay", outcome),
            ("gamblingOutComeSpawnPos", Node("Outcome Point", null, 21.8f, 2.5f)));

        Node("Rat Spawner", null, -6, 0, 3).AddComponent<RatSpawner>().ratPrefab = Prefab("Rat");
    }

    private static void Audio()
    {
        var audio = new GameObject("Audio") { tag = "Audio" };
        var manager = audio.AddComponent<AudioManager>();
        Engine.Set(manager, ("SFXSource", audio.AddComponent<AudioSource>()),
            ("MusicSource", audio.AddComponent<AudioSource>()));
        // Every public AudioClip field gets a clip named after that field.
        foreach (var clip in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            clip.SetValue(manager, new AudioClip { name = clip.Name });
    }

    /// <summary>
    /// A one-stat card gets Damage with 0 as its second pair.
    /// </summary>
    private static CardSO Card(string name, Stats stat1, float amount1, Stats stat2 = Stats.Damage, float amount2 = 0) =>
        new() { name = name, statToChange1 = stat1, amountToChange1 = amount1, statToChange2 = stat2, amountToChange2 = amount2 };

    private static void MenuButton(string name, Transform parent, float y, Func<GameObject, Action> onClick)
    {
        var button = ButtonNode(name, parent, y);
        button.AddComponent<ButtonAnims>();
        // The click sound is added before the handler, so it runs first.
        button.GetComponent<Button>().onClick.AddListener(button.AddComponent<ButtonScript>().PlayAudio);
        button.GetComponent<Button>().onClick.AddListener(onClick(button));
    }

    private static GameObject ButtonNode(string name, Transform parent, float y)
    {
        var button = Node(name, parent, 0, y);
        button.AddComponent<Button>();
        Text("Label", button.transform).text = name;
        return button;
    }

    private static TMP_Text Text(string name, Transform parent, float y = 0) => Node(name, parent, 0, y).AddComponent<TMP_Text>();

    private static GameObject Prefab(string name, params Type[] components) => Engine.Prefab(new GameObject(name, components));

    private static GameObject Node(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var node = new GameObject(name);
        // The parent is set before the position, so x, y and z are relative to the parent, or
        // world coordinates when it is null.
        node.transform.parent = parent;
        node.transform.localPosition = new Vector3(x, y, z);
        return node;
    }
}
