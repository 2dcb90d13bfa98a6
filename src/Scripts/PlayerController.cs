/*
 * Reads combat input, plays the player's lunge attack, buys stat upgrades, tracks money, handles
 * death and walks the player between rooms while keeping the camera parented and dollied. A left
 * click sets Attack and runs AttackAnim, which starts GameManager.NextRound at the lunge midpoint.
 * A right click sets Defend and starts NextRound directly. _enemyController is a cached copy of
 * GameManager.enemyController that EnemyChanged refreshes. _startPos and _endPos are shared by the
 * attack lunge and the room move.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TransitionsPlus;

public class PlayerController : Character
{
    private GameManager _gameManager;
    private EnemyController _enemyController;

    public float money;
    public float incomeMultiplier;
    public float poisonAttack;
    private Camera _camera;

    [SerializeField] private GameObject hitVFX;

    [HideInInspector] public bool isOverUI;
    [HideInInspector] public bool isCardsShown;
    [HideInInspector] public bool isEnemyDefeated;

    public bool isPlayingAttackAnim;
    private float _attackAnimTimer;
    private bool _isAttackingMovingForward;
    [SerializeField] private float attackAnimLerpTime;
    private bool _playNextRoomAnim;

    private Vector3 _startPos;
    private Vector3 _endPos;
    [SerializeField] private float nextRoomAnimLerpSpeed;
    [SerializeField] private GameObject trailPrefab;

    public enum Stats
    {
        Damage,
        Healing,
        DodgeProbability,
        IncomeMultiplier,
        DamageBlockReduction
    }

    [SerializeField] private GameObject incomeMultiplierUp;
    [SerializeField] private float cameraLerpSpeed;
    private TransitionAnimator _transitionAnimator;
    private bool _isDead;

    private void OnEnable()
    {
        _transitionAnimator = FindObjectOfType<TransitionAnimator>();
        _gameManager = FindObjectOfType<GameManager>();
    }

    public override void Start()
    {
        base.Start();
        _gameManager.SpawnCards();
        isCardsShown = true;
        _camera = Camera.main;
    }

    public override void Update()
    {
        // Input is accepted only when a live, undefeated enemy is tracked and no card choice,
        // animation, dodge or room move is running.
        if (!isOverUI && _enemyController && !isEnemyDefeated && !isCardsShown && !isPlayingAttackAnim && !isDodging &&
            !_enemyController.isPlayingAttackAnim && !_playNextRoomAnim)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _gameManager.playerState = GameManager.CharacterState.Attack;
                StartCoroutine(AttackAnim());
            }

            if (Input.GetMouseButtonDown(1))
            {
                _gameManager.playerState = GameManager.CharacterState.Defend;
                StartCoroutine(_gameManager.NextRound());
            }
        }

        // _isDead makes sure the game-over coroutine starts only once.
        if (health <= 0 && !_isDead)
        {
            _isDead = true;
            StartCoroutine(PlayGameOver());
        }

        if (_playNextRoomAnim)
        {
            // Resetting the start each frame makes the Lerp cover a fixed fraction of the
            // remaining gap. For example, a speed of 5 at 60 fps closes about 8% per frame, so the
            // target is never reached exactly.
            _startPos = transform.position;
            transform.position = Vector3.Lerp(_startPos, _endPos, Time.deltaTime * nextRoomAnimLerpSpeed);
        }

        if (_camera.transform.parent)
        {
            // The camera dollies to local z 0 while chests can be opened, and to -1 otherwise.
            var targetPosition = _gameManager.isAbleToOpenChest
                ? new Vector3(_camera.transform.localPosition.x, _camera.transform.localPosition.y, 0f)
                : new Vector3(_camera.transform.localPosition.x, _camera.transform.localPosition.y, -1f);

            _camera.transform.localPosition = Vector3.Lerp(_camera.transform.localPosition, targetPosition,
                Time.deltaTime * cameraLerpSpeed);
        }

        if (isPlayingAttackAnim)
        {
            // The camera is detached during the lunge so it stays put, and is reparented on frames
            // without one.
            _camera.transform.parent = null;
            _attackAnimTimer += (_isAttackingMovingForward ? Time.deltaTime : -Time.deltaTime) / attackAnimLerpTime;
            _attackAnimTimer = Mathf.Clamp01(_attackAnimTimer);
            var t = Mathf.Pow(_attackAnimTimer, 5f);
            var position = Vector3.Lerp(_startPos, _endPos, t);
            transform.position = position;
        }
        else
        {
            _camera.transform.parent = transform;
        }

        base.Update();
    }

    IEnumerator PlayGameOver()
    {
        _transitionAnimator.Play();
        yield return new WaitForSeconds(3f);
        SceneManager.LoadScene("Menu");
    }

    private IEnumerator AttackAnim()
    {
        var allAttackingSounds = new[] {AudioManager.PlayerAttack, AudioManager.PlayerAttack2};
        var attackAudioClip = allAttackingSounds[Random.Range(0, allAttackingSounds.Length)];
        AudioManager.PlaySFX(attackAudioClip);

        isPlayingAttackAnim = true;
        _startPos = transform.position;
        _endPos = _enemyController.transform.position;
        _isAttackingMovingForward = true;

        var trail = Instantiate(trailPrefab, transform.position, Quaternion.identity);
        trail.transform.parent = transform;

        yield return new WaitForSeconds(attackAnimLerpTime);
        _isAttackingMovingForward = false;
        // NextRound starts while isPlayingAttackAnim is still true, so its WaitWhile holds the
        // enemy's reply until this lunge returns.
        StartCoroutine(_gameManager.NextRound());

        // NextRound ran GetAttacked before its first yield, so this flag reflects the current hit.
        if (!_gameManager.enemyController.isDodging)
        {
            Instantiate(hitVFX, transform.position, Quaternion.identity).GetComponent<UnityEngine.VFX.VisualEffect>()
                .Play();
        }

        yield return new WaitForSeconds(attackAnimLerpTime);
        FindObjectsOfType<UnityEngine.VFX.VisualEffect>().ToList()
            .ForEach(visualEffect => Destroy(visualEffect.gameObject));

        isPlayingAttackAnim = false;
        transform.position = _startPos;

        Destroy(trail);
    }

    /// <summary>
    /// Money is spent only when the player can afford the cost; otherwise nothing changes.
    /// </summary>
    public void UpgradeStat(Stats stats, int cost, float amount)
    {
        if (!CheckIfAffordable(cost)) return;
        ChangeMoneyAmount(-cost);
        switch (stats)
        {
            case Stats.Damage:
                damage += amount;
                break;
            case Stats.Healing:
                healing += amount;
                break;
            case Stats.DodgeProbability:
                dodgeProb += amount;
                break;
            case Stats.IncomeMultiplier:
                incomeMultiplier += amount;
                Instantiate(incomeMultiplierUp, transform.position - transform.up,
                    Quaternion.Euler(-90f, 0f, 0f));
                break;
            case Stats.DamageBlockReduction:
                damageBlockReduction += amount;
                break;
        }
    }

    public void ChangeMoneyAmount(float amountToAdd)
    {
        money += amountToAdd;
    }

    public bool CheckIfAffordable(int costOfItem)
    {
        // Having exactly the cost counts as affordable.
        return money >= costOfItem;
    }

    public void EnemyChanged()
    {
        _enemyController = _gameManager.enemyController;
    }

    public void PlayNextRoomAnim(bool isFirstAnimToPlay)
    {
        StartCoroutine(NextRoomAnim(isFirstAnimToPlay));
    }

    private IEnumerator NextRoomAnim(bool isFirstAnimToPlay)
    {
        // The door set is toggled now and toggled again once the move ends. The player waits one
        // second before moving.
        _gameManager.PlayOpenDoorAnim(isFirstAnimToPlay);
        yield return new WaitForSeconds(1f);

        _playNextRoomAnim = true;
        _startPos = transform.position;

        _endPos = isFirstAnimToPlay
            ? new Vector3(35.6f, transform.position.y, transform.position.z)
            : new Vector3(17.8f, transform.position.y, transform.position.z);
        AudioManager.PlaySFX(AudioManager.nextRoom);

        yield return new WaitForSeconds(2f);

        _playNextRoomAnim = false;
        // The first path ends with a jump to x 0 rather than at its lerp target; the second ends
        // at its own target.
        transform.position = isFirstAnimToPlay
            ? new Vector3(0f, transform.position.y, transform.position.z)
            : new Vector3(17.8f, transform.position.y, transform.position.z);
        _gameManager.PlayOpenDoorAnim(isFirstAnimToPlay);

        // In a chest room no enemy exists yet, so the refresh and the card spawn are skipped.
        if (!_gameManager.isNextRoomMimikRoom)
        {
            EnemyChanged();
            isCardsShown = true;
            _gameManager.SpawnCards();
        }
    }
}
