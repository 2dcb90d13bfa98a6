/*
 * Base for combat characters. It holds health and combat stats, resolves attacks with a dodge roll
 * and block reduction, and heals up to maxHealth. Each frame it plays a three-phase dodge slide
 * while isDodging is set. It also spawns an up or down indicator whenever a stat differs from the
 * last value it saw. An override of Start or Update must call the base method, or the setup, dodge
 * and indicators will not run.
 */
using UnityEngine;
public class Character : MonoBehaviour
{
    public float health;
    public float maxHealth;
    public float damage;
    public float healing;
    public float damageBlockReduction;
    public float dodgeProb;
    [HideInInspector] public bool isDodging;
    [SerializeField] private GameObject receiveDamageTxt;
    [SerializeField] private GameObject healTxt;
    [SerializeField] private GameObject damageUp;
    [SerializeField] private GameObject damageDown;
    [SerializeField] private GameObject healingUp;
    [SerializeField] private GameObject healingDown;
    [SerializeField] private GameObject dodgeProbUp;
    [SerializeField] private GameObject dodgeProbDown;
    [SerializeField] private GameObject damageBlockReductionUp;
    [SerializeField] private GameObject damageBlockReductionDown;

    /// <summary>
    /// These hold the last seen stat values, against which CheckIfStatsChanged detects changes made
    /// by other code.
    /// </summary>
    private float _oldDamage;
    private float _oldHealing;
    private float _oldBlockReduction;
    private float _oldDodgeProb;

    /// <summary>
    /// _phase 0 slides forward, phase 1 slides back past the start, and phase 2 returns, with
    /// _timer running from 0 to 1 in each phase.
    /// </summary>
    private int _phase;
    private Vector3 _startDodgePos;
    private float _timer;
    private const float MoveDistance = 2f;
    private const float LerpSpeed = 4f;
    protected AudioManager AudioManager;

    public virtual void Start()
    {
        AudioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
        // Taking the snapshots here keeps the starting stat values from spawning indicators on the
        // first frame.
        health = maxHealth;
        _oldDamage = damage;
        _oldHealing = healing;
        _oldBlockReduction = damageBlockReduction;
        _oldDodgeProb = dodgeProb;
    }

    public virtual void Update()
    {
        if (isDodging)
        {
            // The factor comes from the previous frame's _timer, so each phase starts fast and
            // eases off. At _timer 0 the timer gains 4×2 = 8 per second, and at 0.5 it gains 4×1.5
            // = 6.
            var speedFactor = Mathf.Lerp(2f, 1f, _timer);
            if (_phase == 0)
            {
                _timer += Time.deltaTime * LerpSpeed * speedFactor;
                transform.position = Vector3.Lerp(_startDodgePos, _startDodgePos + Vector3.forward * MoveDistance,
                    Mathf.Clamp01(_timer));

                if (_timer >= 1f)
                {
                    _timer = 0f;
                    _phase = 1;
                }
            }
            else if (_phase == 1)
            {
                _timer += Time.deltaTime * LerpSpeed * speedFactor;
                transform.position = Vector3.Lerp(
                    _startDodgePos + Vector3.forward * MoveDistance,
                    _startDodgePos + Vector3.back * MoveDistance,
                    Mathf.Clamp01(_timer));

                if (_timer >= 1f)
                {
                    _timer = 0f;
                    _phase = 2;
                }
            }
            else if (_phase == 2)
            {
                // The return runs at double rate. When it ends, the position snaps to the start
                // and the phase resets for the next dodge.
                _timer += Time.deltaTime * LerpSpeed * speedFactor * 2;
                transform.position = Vector3.Lerp(_startDodgePos + Vector3.back * MoveDistance, _startDodgePos,
                    Mathf.Clamp01(_timer));

                if (_timer >= 1f)
                {
                    _timer = 0f;
                    isDodging = false;
                    transform.position = _startDodgePos;
                    _phase = 0;
                }
            }
        }

        CheckIfStatsChanged();
    }
    
    void CheckIfStatsChanged()
    {
        // Decreases spawn above the character and increases below it. Updating the snapshot means
        // each change spawns one indicator, and several stats can spawn indicators in one frame.
        if (_oldDamage > damage)
        {
            Instantiate(damageDown, transform.position + transform.up, Quaternion.Euler(-90, 0, 0));
            _oldDamage = damage;
        }
        else if(_oldDamage < damage)
        {
            Instantiate(damageUp, transform.position - transform.up, Quaternion.Euler(-90, 0, 0));
            _oldDamage = damage;
        }

        if (_oldHealing > healing)
        {
            Instantiate(healingDown, transform.position + transform.up, Quaternion.Euler(-90, 0, 0));
            _oldHealing = healing;
        }
        else if(_oldHealing < healing)
        {
            Instantiate(healingUp, transform.position - transform.up, Quaternion.Euler(-90, 0, 0));
            _oldHealing = healing;
        }
        
        if (_oldBlockReduction > damageBlockReduction)
        {
            Instantiate(damageBlockReductionDown, transform.position + transform.up, Quaternion.Euler(-90, 0, 0));
            _oldBlockReduction = damageBlockReduction;
        }
        else if(_oldBlockReduction < damageBlockReduction)
        {
            Instantiate(damageBlockReductionUp, transform.position - transform.up, Quaternion.Euler(-90, 0, 0));
            _oldBlockReduction = damageBlockReduction;
        }
        
        if (_oldDodgeProb > dodgeProb)
        {
            Instantiate(dodgeProbDown, transform.position + transform.up, Quaternion.Euler(-90, 0, 0));
            _oldDodgeProb = dodgeProb;
        }
        else if(_oldDodgeProb < dodgeProb)
        {
            Instantiate(dodgeProbUp, transform.position - transform.up, Quaternion.Euler(-90, 0, 0));
            _oldDodgeProb = dodgeProb;
        }
    }

    /// <summary>
    /// Calculates damage received upon attack
    /// </summary>
    /// <param name="damageReceived">Inflicted damage</param>
    /// <param name="isDefending">If the enemy is defending</param>
    public void GetAttacked(float damageReceived, bool isDefending)
    {
        // Random.value lies in [0, 1], and the attack hits only when the roll exceeds dodgeProb.
        // So dodgeProb 0.2 dodges about one attack in five, and 1 or more dodges every attack.
        var probability = Random.value;
        if (probability > dodgeProb)
        {
            // Reduction applies only when defending, so 10 damage with reduction 0.25 removes 7.5
            // health. Health is not clamped at zero here.
            var dmgReducFactor = isDefending ? damageBlockReduction : 0; //  100% * dmgReduc -> 100%
            health -= damageReceived * (1 - dmgReducFactor);
                
            var damageNumber = Instantiate(receiveDamageTxt, transform.position + transform.up, Quaternion.identity).GetComponent<DamageNumbersPro.DamageNumberMesh>();
            // The popup shows the incoming damage rounded, before any block reduction.
            damageNumber.number = Mathf.RoundToInt(damageReceived);
        }
        else
        {
            AudioManager.PlaySFX(AudioManager.Dodge);
            // A dodge deals no damage and starts the slide from the current position.
            isDodging = true;
            _startDodgePos = transform.position;
        }
    }

    public void Heal()
    {
        // Healing caps at maxHealth, so health 90 with healing 15 and max 100 gives 100. The popup
        // still shows 15.
        if (health + healing >= maxHealth)
        {
            health = maxHealth;
        }
        else
        {
            health += healing;
        }
        
        var healNumber = Instantiate(healTxt, transform.position, Quaternion.identity).GetComponent<DamageNumbersPro.DamageNumberMesh>();
        healNumber.number = Mathf.RoundToInt(healing);
    }
}
