/*
 * Drives one spawned enemy: it picks which child model to show, mirrors health onto a slider each
 * frame, and plays a lunge toward the player when attacking. Start shows one random model for a
 * regular enemy, plus the same-named model on the "Enemy Puppe" object, while a mimik enemy shows
 * only the last child. AttackPlayer sets the start point, end point and direction flag that Update
 * reads to move the enemy, and hands damage to the player at the lunge's midpoint.
 * ChangeEnemyState writes the enemy's choice for the round into GameManager, and ApplyCard adds a
 * card's two stat changes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EnemyController : Character
{
    public float moneyReward;

    private GameManager _gameManager;
    private Slider _hpSlider;
    private ScriptableObjects.CardSO _cardApplied;
    private System.Collections.Generic.List<GameObject> _enemyVisuals;
    private GameObject _enemyPuppe;

    public bool isPlayingAttackAnim;
    private Vector3 _startPos;
    private Vector3 _endPos;

    private bool _isAttackingMovingForward;
    [SerializeField] private float attackAnimLerpTime;
    private float _attackAnimTimer;
    [SerializeField] private GameObject hitVFX;

    [HideInInspector] public bool isMimikEnemy;

    public override void Start()
    {
        _hpSlider = transform.GetChild(0).GetChild(0).GetComponent<Slider>();
        _gameManager = FindObjectOfType<GameManager>();
        // Child 0 holds the HP slider (see the line above), so only the children after it count as
        // visuals.
        _enemyVisuals = transform.Cast<Transform>().Skip(1).Select(t => t.gameObject).ToList();
        _enemyVisuals.ForEach(visual => visual.SetActive(false));

        if (!isMimikEnemy)
        {
            // The last child is the mimik model, so it is dropped from a regular enemy's pool
            // before the random pick.
            _enemyVisuals.RemoveAt(_enemyVisuals.Count - 1);
            var visualToSetActive = _enemyVisuals[Random.Range(0, _enemyVisuals.Count)];
            visualToSetActive.SetActive(true);


            _enemyPuppe = GameObject.Find("Enemy Puppe");
            var enemyPuppeVisuals = _enemyPuppe.transform.Cast<Transform>().Skip(1).Select(t => t.gameObject).ToList();
            enemyPuppeVisuals.ForEach(visual => visual.SetActive(false));
            // Requires the puppe to have a child with the same name as the chosen visual, since
            // First throws when nothing matches.
            enemyPuppeVisuals.First(visual => visual.name == visualToSetActive.name).SetActive(true);
        }
        else
        {
            _enemyVisuals[^1].SetActive(true);
        }
        
        base.Start();
    }

    public override void Update()
    {
        // Max is set before value so the slider does not clamp health against a stale maximum.
        _hpSlider.maxValue = maxHealth;
        _hpSlider.value = health;

        if (isPlayingAttackAnim)
        {
            // The timer rises toward 1 while lunging and falls back toward 0 on the return, at
            // 1/attackAnimLerpTime per second, so each leg takes attackAnimLerpTime seconds.
            _attackAnimTimer += (_isAttackingMovingForward ? Time.deltaTime : -Time.deltaTime) / attackAnimLerpTime;
            _attackAnimTimer = Mathf.Clamp01(_attackAnimTimer);
            // Fifth-power easing: at timer 0.5 the enemy has covered only about 3% of the path, so
            // it lingers and then snaps into the player.
            var t = Mathf.Pow(_attackAnimTimer, 5f);
            var position = Vector3.Lerp(_startPos, _endPos, t);
            transform.position = position;
        }
        
        base.Update();
    }

    /// <summary>
    /// Run with StartCoroutine. It lasts two attackAnimLerpTime legs, and damage lands between
    /// them, when the enemy reaches the player.
    /// </summary>
    public IEnumerator AttackPlayer(float damageToTransfer, bool isDefending)
    {
        isPlayingAttackAnim = true;
        _startPos = transform.position;
        _endPos = _gameManager.playerController.transform.position;
        _isAttackingMovingForward = true;

        var allAttackingSounds = new[] {AudioManager.EnemyAttack, AudioManager.EnemyAttack2};
        var attackAudioClip = allAttackingSounds[Random.Range(0, allAttackingSounds.Length)];
        AudioManager.PlaySFX(attackAudioClip);
        
        yield return new WaitForSeconds(attackAnimLerpTime);
        _isAttackingMovingForward = false;
        _gameManager.playerController.GetAttacked(damageToTransfer, isDefending);

        // Read right after GetAttacked, so the hit effect only appears when the player is not
        // dodging this hit.
        if (!_gameManager.playerController.isDodging)
        {
            Instantiate(hitVFX, transform.position, Quaternion.identity).GetComponent<UnityEngine.VFX.VisualEffect>()
                .Play();
        }
        
        yield return new WaitForSeconds(attackAnimLerpTime);
        // Removes every VisualEffect in the scene, not only the hit effect spawned here.
        FindObjectsOfType<UnityEngine.VFX.VisualEffect>().ToList()
            .ForEach(visual => Destroy(visual.gameObject));
        
        // Snapping back puts the enemy exactly at its start, whatever value the frame-stepped
        // timer reached.
        transform.position = _startPos;
        // Clearing this releases NextRound's WaitWhile and re-enables the player's input gate.
        isPlayingAttackAnim = false;
    }

    public void ChangeEnemyState()
    {
        // Lower health means more defending: at 15/20 the ratio is 0.75, giving a 25% defend
        // chance, and the clamp keeps the chance between 10% and 90%.
        var percentage = Mathf.Clamp(health / maxHealth, 0.1f, 0.9f);
        var randomChance = Random.value;
        _gameManager.enemyState = randomChance < (1 - percentage)
            ? GameManager.CharacterState.Defend
            : GameManager.CharacterState.Attack;
    }

    public void ApplyCard(ScriptableObjects.CardSO cardToApply)
    {
        _cardApplied = cardToApply;
        ChangeStats(_cardApplied.statToChange1, _cardApplied.amountToChange1);
        ChangeStats(_cardApplied.statToChange2, _cardApplied.amountToChange2);
    }

    /// <summary>
    /// A Stats value with no case here, such as IncomeMultiplier, changes nothing.
    /// </summary>
    private void ChangeStats(PlayerController.Stats stats, float amount)
    {
        switch (stats)
        {
            case PlayerController.Stats.Damage:
                damage += amount;
                break;
            case PlayerController.Stats.Healing:
                healing += amount;
                break;
            case PlayerController.Stats.DodgeProbability:
                dodgeProb += amount;
                break;
            case PlayerController.Stats.DamageBlockReduction:
                damageBlockReduction += amount;
                break;
        }
    }
}
