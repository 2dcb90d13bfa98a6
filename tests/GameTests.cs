/*
 * These xUnit tests drive the game the way a player would, sending typed commands through Game.Do
 * and checking scene objects, component fields and the console text. Each test gets a new instance
 * whose constructor captures console output and restarts the game at the Menu scene. Helpers build
 * up states in order: Fight leaves the player in the first room, Win beats the first enemy, and
 * ChestRoom moves on to a chest room. Assertions compare printed lines such as "sound: NAME" by
 * counting, or read fields and texts from live objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ScriptableObjects;
using ScriptableObjects.Gambling_Chest;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Stats = PlayerController.Stats;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own output buffer and a fresh
/// Begin.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Gathers every line written to the console during one test, for Count to search.
    /// </summary>
    private readonly StringWriter _output = new();

    public GameTests()
    {
        // Output is redirected before Begin so the menu's first frame is captured as well.
        Console.SetOut(_output);
        Game.Begin();
    }

    /// <summary>
    /// Runs the commands in order, each one a full Game.Do, including its extra frame after a scene
    /// change.
    /// </summary>
    private static void Play(params string[] commands) => Array.ForEach(commands, Game.Do);

    /// <summary>
    /// Returns one active object of type T, or null when none is active, which tests use to check
    /// that something is gone.
    /// </summary>
    private static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>
    /// GameObject.Find only sees active objects, so a hidden or destroyed object gives null.
    /// </summary>
    private static GameObject Named(string name) => GameObject.Find(name);

    private static string Text(string name) => Named(name).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Counts occurrences of the literal text anywhere in the captured output; escaping keeps
    /// characters such as the parentheses in "(Clone)" from acting as regex syntax.
    /// </summary>
    private int Count(string line) => Regex.Matches(_output.ToString(), Regex.Escape(line)).Count;

    // In the game, the middle card picked and gone: clicks now attack.
    private static PlayerController Fight()
    {
        // Clicking Play loads Audio2, the second Card(Clone) is the middle card, and 2.1 seconds
        // lets the picked card finish its turn.
        Play("click Play", "click Card(Clone) 2", "wait 2.1");
        return Find<PlayerController>();
    }

    // The first enemy beaten with an income multiplier of 2.
    private static PlayerController Win()
    {
        var player = Fight();
        // With health 1 and no dodge, a single left attack beats the enemy; the reward test
        // expects 25 × 2 = 50 money.
        player.incomeMultiplier = 2;
        (Find<EnemyController>().health, Find<EnemyController>().dodgeProb) = (1, 0);
        Play("left", "wait 1");
        return player;
    }

    private static ChestController[] ChestRoom(params (string, object)[] settings)
    {
        Win();
        // The collection expression puts the caller's settings after mimikRoomProb, so they can
        // replace list fields such as the chest outcomes or spawn points.
        Engine.Set(Find<GameManager>(), [("mimikRoomProb", 1f), ..settings]);
        // The 3.1-second wait covers the walk to the second room before the chests are returned.
        Play("click Next Room", "wait 3.1");
        return Object.FindObjectsOfType<ChestController>();
    }

    [Fact]
    public void MenuButtonsLoadTheirScenesQuitAndAnswerThePointer()
    {
        Play("point Play", "wait 1");
        // After one second of pointing, Play's scale is expected close to 1.2; pointing at Exit
        // then brings it back to about 1.
        Assert.InRange(Named("Play").transform.localScale.x, 1.19f, 1.2f);
        Play("point Exit", "wait 1");
        Assert.InRange(Named("Play").transform.localScale.x, 1f, 1.01f);
        Play("click Credits");
        Assert.Equal("Credits", Engine.scene);
        Play("click Exit");
        Assert.True(Engine.quit);
        // Exit sets Engine.quit, and Begin clears it and reloads Menu so the test can go on.
        Game.Begin();
        Play("click Play");
        Assert.Equal("Audio2", Engine.scene);
        // Three clicks mean three button sounds: Credits, Exit, then Play.
        Assert.Equal(3, Count("sound: ButtonSound"));
    }

    [Fact]
    public void RoomStartsWithEnemyCardsHudAndMusic()
    {
        Play("click Play");
        var enemy = Find<EnemyController>();
        Assert.Equal((20f, 20f, 5f, 3f, 0.1f, 25f),
            (enemy.health, enemy.maxHealth, enemy.healing, enemy.damage, enemy.dodgeProb, enemy.moneyReward));
        // Skip(1) passes over the HP Bar, which is child 0, so exactly one of the four looks must
        // be active; the puppet's children skip the Pedestal in the same way.
        var look = enemy.transform.Cast<Transform>().Skip(1).Single(t => t.gameObject.activeSelf).gameObject.name;
        Assert.Equal(new[] { look },
            Named("Enemy Puppe").transform.Cast<Transform>().Skip(1).Where(t => t.gameObject.activeSelf).Select(t => t.gameObject.name));
        // Of the three cards, only the middle one is expected to face up.
        Assert.Equal(new[] { true, false, true }, Object.FindObjectsOfType<CardsController>().Select(c => c.isHiddenCard));
        Assert.Equal(("0", "0%", "10", "25%"), (Text("Money"), Text("Income"), Text("Damage"), Text("Block")));
        Assert.Equal(2, Count("music: BackgroundMusic2 (loop)")); // the menu's, then the game's
    }

    [Fact]
    public void CardShowsItsStatsAppliesOnceAndGoesAfterItsTurn()
    {
        // The scene is loaded directly, and the card list is replaced before any frame runs, so
        // every drawn card uses the two-stat card.
        Engine.Load("Audio2");
        var card = new CardSO
            { statToChange1 = Stats.Damage, amountToChange1 = -2, statToChange2 = Stats.IncomeMultiplier, amountToChange2 = 0.25f };
        Engine.Set(Find<GameManager>(), ("cardSos", new List<CardSO> { card }));
        Play("wait 0.02");
        Assert.Null(Named("One Stat"));
        var face = Named("Two Stats").transform.Cast<Transform>().Select(t => t.GetComponent<TMP_Text>()).ToList();
        Assert.Equal(new[] { "Damage", "-2", "Income Multiplier", "25%" }, face.Select(t => t.text));
        // A negative amount is expected in red and a positive one in green.
        Assert.Equal((Color.red, Color.green), (face[1].color, face[3].color));

        Play("click Card(Clone) 1", "click Card(Clone) 2", "left");
        var player = Find<PlayerController>();
        // Only one card counts: enemy damage 3 − 2 = 1 and income 1 + 0.25 = 1.25, with a single
        // ClickCard sound; the left click while cards remain starts no attack.
        Assert.Equal((1f, 1.25f), (Find<EnemyController>().damage, player.incomeMultiplier));
        Assert.Equal(1, Count("sound: ClickCard"));
        Assert.False(player.isPlayingAttackAnim);
        Play("wait 3.9");
        // The cards are still there at 3.9 seconds and gone 0.2 seconds later, after which left
        // attacks.
        Assert.Equal(3, Object.FindObjectsOfType<CardsController>().Length);
        Play("wait 0.2", "left");
        Assert.Empty(Object.FindObjectsOfType<CardsController>());
        Assert.True(player.isPlayingAttackAnim);
    }

    [Fact]
    public void LeftAttacksWithADashAndRightDefendsAndHeals()
    {
        var player = Fight();
        var enemy = Find<EnemyController>();
        (enemy.health, enemy.dodgeProb, enemy.healing, enemy.damageBlockReduction, player.dodgeProb) = (20, 0, 0, 0.5f, 0);
        Play("left");
        Assert.True(player.isPlayingAttackAnim);
        Play("wait 1.2");
        // Player damage 10 against an enemy block of 0.5 leaves 20 − 10 = 10 or 20 − 5 = 15,
        // depending on whether the hit was blocked.
        Assert.Contains(enemy.health, new[] { 10f, 15f });
        Assert.Equal(1, Count("receiveDamageTxt(Clone): 10"));
        Play("right");
        Assert.False(player.isPlayingAttackAnim);
        Play("wait 1.2");
        Assert.Equal(1, Count("healTxt(Clone): 3"));
    }

    [Fact]
    public void BlockCutsDamageByItsShareAndHealingStopsAtTheMaximum()
    {
        Play("click Play");
        var player = Find<PlayerController>();
        player.dodgeProb = 0;
        player.GetAttacked(8, true);
        // A blocked hit of 8 with block 0.25 costs 8 × 0.75 = 6, so 30 → 24; an unblocked hit
        // costs the full 8, so 24 → 16.
        Assert.Equal(24, player.health);
        player.GetAttacked(8, false);
        Assert.Equal(16, player.health);
        player.Heal();
        Assert.Equal(19, player.health);
        player.healing = 20;
        player.Heal();
        // Healing by 20 from 19 stops at maxHealth 30.
        Assert.Equal(30, player.health);
    }

    [Fact]
    public void BeatenEnemyPaysItsRewardTimesTheIncomeMultiplier()
    {
        var player = Win();
        Assert.Null(Find<EnemyController>());
        Assert.Equal(50, player.money);
        Assert.NotNull(Named("Upgrades"));
        Assert.NotNull(Named("Next Room"));
    }

    [Fact]
    public void UpgradeButtonBuysItsStatAndHidesWhileUnaffordable()
    {
        var player = Win();
        Assert.Equal("30", Named("Upgrade DodgeProbability").transform.GetChild(1).GetComponent<TMP_Text>().text);
        Play("click Upgrade DodgeProbability", "wait 0.1");
        // Money 50 − cost 30 = 20, and dodge 0.1 + 0.1 = 0.2.
        Assert.Equal((20f, 0.2f), (player.money, player.dodgeProb));
        Assert.Equal(1, Count("sound: Upgrade"));
        Assert.NotNull(Named("dodgeProbUp(Clone)"));
        Assert.Equal("20%", Text("Dodge"));
        // With 20 money left, the cost-30 dodge button is expected to hide while the cost-20
        // damage button stays.
        Assert.Null(Named("Upgrade DodgeProbability"));
        Assert.NotNull(Named("Upgrade Damage"));
        // Asking for a cost of 21 with only 20 money must change neither money nor damage.
        player.UpgradeStat(Stats.Damage, 21, 2);
        Assert.Equal((20f, 10f), (player.money, player.damage));
    }

    [Fact]
    public void StatsPanelSlidesInWhilePointedAndTakesTheClick()
    {
        Fight();
        var slide = (RectTransform)Named("Stats").transform;
        Play("point Stats Tab", "wait 1");
        // Pointing at the tab slides the panel from its x of 1200 to about 545 within a second.
        Assert.InRange(slide.anchoredPosition.x, 540, 550);
        Play("click Stats Tab");
        // A click on the tab must not count as an attack, while the next left click does.
        Assert.Equal(0, Count("sound: PlayerAttack"));
        Play("left", "wait 1");
        Assert.Equal(1, Count("sound: PlayerAttack"));
        // "left" clears the pointer, so the panel slides back to about 1200.
        Assert.InRange(slide.anchoredPosition.x, 1190, 1200);
    }

    [Fact]
    public void GameOverPlaysTheTransitionAndLoadsTheMenuThreeSecondsLater()
    {
        Play("click Play");
        Find<PlayerController>().health = 0;
        Play("wait 2.9");
        // With health 0, the transition has played once by 2.9 seconds while the scene is still
        // Audio2; by 3.1 seconds the Menu is loaded.
        Assert.Equal((1, "Audio2"), (Count("transition"), Engine.scene));
        Play("wait 0.2");
        Assert.Equal("Menu", Engine.scene);
    }

    [Fact]
    public void NextRoomOpensTheDoorsWalksOnAndBringsAStrongerEnemyAndCards()
    {
        Win();
        // A mimik-room probability of 0 forces an enemy room.
        Engine.Set(Find<GameManager>(), ("mimikRoomProb", 0f));
        Play("click Next Room", "wait 1");
        // Doors are about 120 degrees open after one second and closed again by four seconds.
        Assert.InRange(Named("First Door").transform.rotation.eulerAngles.y, 119, 121);
        Play("wait 3");
        Assert.InRange(Named("First Door").transform.rotation.eulerAngles.y, 0, 1);
        Assert.Equal((4, 1), (Count("sound: Door"), Count("sound: nextRoom")));
        // The player ends 4 units before the second spawn point: 21.8 − 4 = 17.8.
        Assert.Equal(17.8f, Find<PlayerController>().transform.position.x);
        var enemy = Find<EnemyController>();
        // The second enemy is stronger than the first (maxHealth 20, healing 5, damage 3) and
        // stands on spawn point 2.
        Assert.Equal((25f, 6f, 4f, 21.8f), (enemy.maxHealth, enemy.healing, enemy.damage, enemy.transform.position.x));
        Assert.Equal(3, Object.FindObjectsOfType<CardsController>().Length);
    }

    [Fact]
    public void ChestRoomOpensOneChestAndGivesItsStat()
    {
        var chests = ChestRoom();
        // One chest stands on each of the three chest points, and exactly one of them is a mimik.
        Assert.Equal(3, chests.Length);
        Assert.Single(chests, c => c.gamblingChestSo.isMimik);
        Assert.Null(Find<EnemyController>());
        Assert.Null(Named("Next Room"));
        Assert.Empty(Object.FindObjectsOfType<CardsController>());
        var opened = Array.FindIndex(chests, c => !c.gamblingChestSo.isMimik);
        // The first chest that is not a mimik is given a known Healing +2 outcome so the result
        // can be checked.
        chests[opened].gamblingChestSo = new GamblingChestSO { upgradeStat = Stats.Healing, amountToChange = 2 };
        var mimik = Array.FindIndex(chests, c => c.gamblingChestSo.isMimik);
        Play($"click Chest(Clone) {opened + 1}", $"click Chest(Clone) {mimik + 1}", "wait 2.1");
        // Only the first click opens a chest, so there is one Chest sound and no mimik sound.
        Assert.Equal((1, 0), (Count("sound: Chest"), Count("sound: MimikSound")));
        var outcome = Named("Panel").transform.Cast<Transform>().Select(t => t.GetComponent<TMP_Text>()).ToList();
        Assert.Equal(("Healing", "+2", Color.green), (outcome[0].text, outcome[1].text, outcome[1].color));
        // Healing goes from 3 + 2 = 5.
        Assert.Equal(5, Find<PlayerController>().healing);
        Play("wait 2");
        Assert.Empty(Object.FindObjectsOfType<ChestController>());
        Assert.NotNull(Named("Next Room"));
    }

    [Fact]
    public void ChestsDrawEveryConfiguredOutcome()
    {
        var last = new GamblingChestSO();
        // Thirty spawn points give thirty draws from a two-entry list, so the last entry is
        // expected to appear at least once; the match is by reference.
        var chests = ChestRoom(("gamblingChestSo", new List<GamblingChestSO> { new(), last }),
            ("chestsSpawnPoints", Enumerable.Range(0, 30).Select(_ => new GameObject("Chest Point")).ToList()));
        Assert.Contains(chests, c => c.gamblingChestSo == last);
    }

    [Fact]
    public void MimikChestTurnsIntoAMimikToFight()
    {
        var chests = ChestRoom();
        Play($"click Chest(Clone) {Array.FindIndex(chests, c => c.gamblingChestSo.isMimik) + 1}", "wait 2.1");
        Assert.NotNull(Named("Mimik Teeth"));
        Play("wait 2");
        var enemy = Find<EnemyController>();
        Assert.True(enemy.isMimikEnemy);
        // Child 4 is the Mimik look, since the HP Bar is child 0 and the looks follow in the order
        // Skeleton, Goblin, Bat, Mimik.
        Assert.True(enemy.transform.GetChild(4).gameObject.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<ChestController>());
        Assert.Empty(Object.FindObjectsOfType<CardsController>());
    }

    [Fact]
    public void RatsComeEveryTwentyToThirtySecondsAndGoAfterTheirLifetime()
    {
        Play("click Play", "wait 19.9");
        var tenths = 0;
        for (; Named("Rat(Clone)") == null; tenths++) Play("wait 0.1");
        // After 19.9 seconds, polling in 0.1-second steps for up to 101 tenths covers a first rat
        // arriving between 20 and about 30 seconds.
        Assert.InRange(tenths, 1, 101);
        var rat = Named("Rat(Clone)");
        var x = rat.transform.position.x;
        Play("wait 1");
        Assert.True(rat.transform.position.x > x);
        Play("wait 9.1");
        // Compares with == instead of Assert.Null, because UnityEngine.Object equality treats a
        // destroyed object as null.
        Assert.True(rat == null);
    }
}
