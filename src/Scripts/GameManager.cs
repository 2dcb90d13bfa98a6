/*
 * Runs the room-to-room loop: it spawns an enemy for each room or, by chance, a room of gambling
 * chests, resolves each combat round, and copies the player's stats into the UI every frame. Start
 * and MoveToNextRoom flip firstSpawnPoint after each move, so the enemy spawn point, the player's
 * room path and the door set alternate. When an enemy's health reaches zero, CheckNewEnemy pays
 * the reward and destroys the enemy. The null enemyController that results is what marks the enemy
 * as defeated and shows the upgrade and next-room buttons. PlayerController starts NextRound to
 * sequence a round, and each spawn raises _roomCounter, which scales later enemies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ScriptableObjects.Gambling_Chest;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    [SerializeField] private TMP_Text money;
    [SerializeField] private TMP_Text healing;
    [SerializeField] private TMP_Text damage;
    [SerializeField] private TMP_Text damageBlockReduction;
    [SerializeField] private TMP_Text dodgeProb;
    [SerializeField] private TMP_Text incomeMultiplier;
    [SerializeField] private Slider health;
    [SerializeField] private Slider healthOnPlayer;
    [SerializeField] private GameObject upgradeButtons;
    [SerializeField] private GameObject nextRoomButton;
    [SerializeField] private GameObject enemyCharacter;
    [SerializeField] private GameObject spawnPoint1;
    [SerializeField] private GameObject spawnPoint2;
    /// <summary>
    /// When true, the next regular enemy spawns at spawnPoint1. The flag is flipped after every
    /// room move.
    /// </summary>
    [HideInInspector] public bool firstSpawnPoint = true;

    [SerializeField] private List<Door> firstAnimDoors;
    [SerializeField] private List<Door> secondAnimDoors;
    private bool _playOpenDoorAnim;
    private bool _isFirstDoorBeingOpened;

    [SerializeField] private List<ScriptableObjects.CardSO> cardSos;
    [SerializeField] private GameObject cardPrefab;
    [SerializeField] private List<GameObject> cardSpawnPoints;

    public EnemyController enemyController;
    [HideInInspector] public PlayerController playerController;

    public enum CharacterState
    {
        Attack,
        Defend
    }

    public CharacterState playerState;
    public CharacterState enemyState;
    [HideInInspector] public bool hasSelectedCard;

    [SerializeField] private GameObject chest;
    [HideInInspector] public bool isNextRoomMimikRoom;
    [SerializeField] private float mimikRoomProb;
    [SerializeField] private List<GameObject> chestsSpawnPoints;
    [HideInInspector] public bool isAbleToOpenChest;
    [HideInInspector] public bool hasSelectedChest;
    [HideInInspector] public bool isSeeingChests;
    [SerializeField] private List<GamblingChestSO> gamblingChestSo;
    [SerializeField] private GamblingChestSO gamblingMimik;
    [SerializeField] private GameObject gamblingOutcomeDisplay;
    [SerializeField] private GameObject gamblingOutComeSpawnPos;
    private GameObject _gamblingOutcome;

    private int _roomCounter;

    private void OnEnable()
    {
        playerController = FindObjectOfType<PlayerController>();
    }

    private void Start()
    {
        SpawnNewEnemy();
        // After the first enemy spawns at spawnPoint1 the flag becomes false, ready for the next
        // room.
        firstSpawnPoint = !firstSpawnPoint;
    }

    private void Update()
    {
        CheckNewEnemy();
        UpdateUIText();

        // Unity's null check treats a destroyed enemy as missing. Destroy only takes effect after
        // the frame, so on the next frame CheckNewEnemy sees null and does not pay the reward
        // twice.
        playerController.isEnemyDefeated = !enemyController;
        upgradeButtons.SetActive(playerController.isEnemyDefeated);
        // The next-room button stays hidden while chests can still be opened or are being viewed.
        nextRoomButton.SetActive(playerController.isEnemyDefeated && !isAbleToOpenChest && !isSeeingChests);

        // This is a one-shot request: PlayOpenDoorAnim sets it, and each door in the chosen set is
        // toggled once before the flag is cleared.
        if (_playOpenDoorAnim)
        {
            var doors = _isFirstDoorBeingOpened ? firstAnimDoors : secondAnimDoors;
            foreach (var door in doors)
            {
                door.ToggleDoor();
            }

            _playOpenDoorAnim = false;
        }
    }

    private void CheckNewEnemy()
    {
        if (!enemyController || !(enemyController.health <= 0)) return;
        // The reward is scaled by the player's multiplier, for example 25 * 1.2 = 30 money.
        playerController.ChangeMoneyAmount(enemyController.moneyReward * playerController.incomeMultiplier);
        Destroy(enemyController.gameObject);
    }

    public void DeleteChests()
    {
        // In a mimik room this does nothing, while DeleteChestsForce clears the chests regardless.
        if (isNextRoomMimikRoom) return;
        FindObjectsOfType<ChestController>().ToList().ForEach(chestTemp => Destroy(chestTemp.gameObject));
        if (_gamblingOutcome)
        {
            Destroy(_gamblingOutcome);
        }
    }

    public void DeleteChestsForce()
    {
        FindObjectsOfType<ChestController>().ToList().ForEach(chestTemp => Destroy(chestTemp.gameObject));
        if (_gamblingOutcome)
        {
            Destroy(_gamblingOutcome);
        }
    }

    public void SpawnGamblingOutcomeDisplay(GamblingChestSO gamblingChestSoTemp)
    {
        if (gamblingChestSoTemp.isMimik) return;
        _gamblingOutcome = Instantiate(gamblingOutcomeDisplay, gamblingOutComeSpawnPos.transform.position,
            gamblingOutComeSpawnPos.transform.rotation);
        // The display prefab's first child must hold two texts: the stat name first, then the
        // amount.
        var statNameTmp = _gamblingOutcome.transform.GetChild(0).GetChild(0).GetComponent<TMP_Text>();
        var amountTmp = _gamblingOutcome.transform.GetChild(0).GetChild(1).GetComponent<TMP_Text>();
        statNameTmp.text = gamblingChestSoTemp.isMoney
            ? "Money"
            : gamblingChestSoTemp.upgradeStat.ToString();
        amountTmp.text = "+" + gamblingChestSoTemp.amountToChange.ToString(CultureInfo.CurrentCulture);
        amountTmp.color = gamblingChestSoTemp.isMoney ? Color.yellow : Color.green;
    }
    
    public void SpawnCards()
    {
        for (var i = 0; i < cardSpawnPoints.Count; i++)
        {
            var cardSpawnPos = cardSpawnPoints[i];
            var cardController =
                Instantiate(cardPrefab, cardSpawnPos.transform.position, cardSpawnPos.transform.rotation)
                    .GetComponent<CardsController>();
            cardController.cardSo = cardSos[UnityEngine.Random.Range(0, cardSos.Count)];
            // Only the card at index 1 is shown face up; the others are hidden.
            cardController.isHiddenCard = i != 1;
        }
    }

    public void MoveToNextRoom()
    {
        // Chest rooms are only possible on moves made while firstSpawnPoint is false, which means
        // every other move.
        if (Random.value <= mimikRoomProb && !firstSpawnPoint)
        {
            isNextRoomMimikRoom = true;
            isAbleToOpenChest = true;

            SpawnMimikChests();
        }
        else
        {
            isNextRoomMimikRoom = false;
            SpawnNewEnemy();
        }

        // The animation is given the current flag before it is flipped.
        playerController.PlayNextRoomAnim(firstSpawnPoint);
        firstSpawnPoint = !firstSpawnPoint;
    }

    private void SpawnMimikChests()
    {
        // The index is 0, 1 or 2, so the mimik chest lands on one of the first three spawn points.
        var randomInt = Random.Range(0, 3);
        for (var i = 0; i < chestsSpawnPoints.Count; i++)
        {
            var chestSpawnPoint = chestsSpawnPoints[i];
            var chestControllerClone = Instantiate(chest, chestSpawnPoint.transform.position,
                    chestSpawnPoint.transform.rotation)
                .GetComponent<ChestController>();
            chestControllerClone.gamblingChestSo = i == randomInt
                ? gamblingMimik
                : gamblingChestSo[Random.Range(0, gamblingChestSo.Count)];
        }
    }

    private void SpawnNewEnemy()
    {
        // Does nothing while an enemy still exists.
        if (!enemyController)
        {
            enemyController = Instantiate(enemyCharacter,
                    firstSpawnPoint ? spawnPoint1.transform.position : spawnPoint2.transform.position,
                    Quaternion.identity)
                .GetComponent<EnemyController>();
            ChangeSpawnedEnemyDifficulty(enemyController);
            playerController.EnemyChanged();
        }
    }

    public void SpawnMimikEnemy()
    {
        if (!enemyController)
        {
            // The condition is inverted because MoveToNextRoom has already flipped firstSpawnPoint
            // by now. The mimik therefore spawns where a regular enemy for that room would have.
            enemyController = Instantiate(enemyCharacter,
                    !firstSpawnPoint ? spawnPoint1.transform.position : spawnPoint2.transform.position,
                    Quaternion.identity)
                .GetComponent<EnemyController>();
            enemyController.isMimikEnemy = true;
            ChangeSpawnedEnemyDifficulty(enemyController);
            playerController.EnemyChanged();
        }
    }

    private void ChangeSpawnedEnemyDifficulty(EnemyController enemyControllerTemp)
    {
        // Stats grow with the number of enemies spawned so far. Enemy 0 gets 20 HP, 5 healing, 3
        // damage, 0.1 dodge and 25 money. Enemy 4 gets 1.25^4 ≈ 2.44, giving 49 HP, 12 healing and
        // 7 damage, 0.12 dodge, and 37 money. Clamp01 caps dodge at 1.
        enemyControllerTemp.maxHealth = Mathf.RoundToInt(Mathf.Pow(1.25f, _roomCounter) * 20);
        enemyControllerTemp.health = enemyControllerTemp.maxHealth;
        enemyControllerTemp.healing = Mathf.RoundToInt(Mathf.Pow(1.25f, _roomCounter) * 5);
        enemyControllerTemp.damage = Mathf.RoundToInt(Mathf.Pow(1.25f, _roomCounter) * 3);
        enemyControllerTemp.dodgeProb = Mathf.Clamp01(Mathf.Pow(1.05f, _roomCounter) * 0.1f);
        enemyControllerTemp.moneyReward = Mathf.RoundToInt(Mathf.Pow(1.1f, _roomCounter) * 25);
        _roomCounter++;
    }

    private void UpdateUIText()
    {
        money.text = playerController.money.ToString(CultureInfo.CurrentCulture);
        // Shown as the bonus above 1, so a multiplier of 1.25 reads "25%".
        incomeMultiplier.text = (playerController.incomeMultiplier * 100 - 100).ToString(CultureInfo.CurrentCulture) +
                                "%";
        health.value = playerController.health;
        health.maxValue = playerController.maxHealth;
        healthOnPlayer.maxValue = playerController.maxHealth;
        healthOnPlayer.value = playerController.health;
        healing.text = playerController.healing.ToString(CultureInfo.CurrentCulture);
        damage.text = playerController.damage.ToString(CultureInfo.CurrentCulture);
        damageBlockReduction.text = (playerController.damageBlockReduction * 100).ToString(CultureInfo.CurrentCulture) +
                                    "%";
        dodgeProb.text = (playerController.dodgeProb * 100).ToString(CultureInfo.CurrentCulture) + "%";
    }

    /// <summary>
    /// The enemy picks its stance first. A player attack lands at once, and then the round waits
    /// for the player's lunge to finish. It stops if the enemy was destroyed meanwhile; otherwise
    /// the enemy's attack plays, and finally each defending side heals.
    /// </summary>
    public IEnumerator NextRound()
    {
        enemyController.ChangeEnemyState();

        if (playerState == CharacterState.Attack)
            enemyController.GetAttacked(playerController.damage, enemyState == CharacterState.Defend);

        yield return new WaitWhile(() => playerController.isPlayingAttackAnim);

        if (!enemyController)
            yield break;

        if (enemyState == CharacterState.Attack)
            StartCoroutine(enemyController.AttackPlayer(enemyController.damage,
                playerState == CharacterState.Defend));

        yield return new WaitWhile(() => enemyController.isPlayingAttackAnim);

        if (playerState == CharacterState.Defend)
            playerController.Heal();
        if (enemyState == CharacterState.Defend)
            enemyController.Heal();
    }

    public void PlayOpenDoorAnim(bool isFirst)
    {
        // Inverted: isFirst selects the second door set.
        _isFirstDoorBeingOpened = !isFirst;
        _playOpenDoorAnim = true;
    }
}
