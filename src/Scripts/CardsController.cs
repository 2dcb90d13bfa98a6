/*
 * Drives one selectable upgrade card. It fills the card's stat labels from its CardSO, and while
 * idle it bobs, tilts and scales up on hover. A click sets GameManager.hasSelectedCard so other
 * cards stop reacting, applies IncomeMultiplier to the player, passes the card to the
 * EnemyController and starts a flip. When the flip ends, every card is destroyed and
 * PlayerController.isCardsShown is cleared, and each card's OnDisable resets the selection flag.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class CardsController : MonoBehaviour
{
    public ScriptableObjects.CardSO cardSo;
    [SerializeField] private float hoverScale = 1.2f;
    [SerializeField] private float animationSpeed = 1f;
    [SerializeField] private float lerpSpeed = 10f;
    [SerializeField] private float bubbleAmplitude = 0.2f;

    [SerializeField] private float rotationChangeInterval = 3f;
    [SerializeField] private float maxRotation = 30f;

    private GameManager _gameManager;

    private TMPro.TMP_Text _statToChange1;
    private TMPro.TMP_Text _statToChange2;
    private TMPro.TMP_Text _amount1;
    private TMPro.TMP_Text _amount2;
    private Vector3 _originalScale;
    private Vector3 _targetScale;
    private Vector3 _startPosition;

    private Quaternion _targetRotation;
    private float _rotationTimer;
    private float _timeOffset;

    private bool _playingApplyAnim;
    private float _applyAnimTimer;
    private Quaternion _startRotation;

    public bool isHiddenCard;
    private AudioManager _audioManager;

    private void Start()
    {
        _audioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
        
        _gameManager = FindObjectOfType<GameManager>();
        
        _originalScale = transform.localScale;
        _targetScale = _originalScale;
        _startPosition = transform.position;

        // A random start in the interval keeps several cards from picking new tilts in the same
        // frame.
        _rotationTimer = UnityEngine.Random.Range(0f, rotationChangeInterval);
        SetNewTargetRotation();
        
        // A random phase in [0, 2π) makes the cards bob out of step with each other.
        _timeOffset = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
        _startRotation = transform.rotation;

        // A zero second amount selects the single-stat layout, child 0 of the first child.
        // Otherwise child 1 is used, whose children 0 to 3 are label, amount, label, amount. The
        // second text fields stay null so the checks below skip them.
        if (cardSo.amountToChange2 == 0)
        {
            ToggleChildActive(0, 1, false);
            var statsChild = ToggleChildActive(0, 0, true);
            _statToChange1 = statsChild.transform.GetChild(0).GetComponent<TMPro.TMP_Text>();
            _amount1 = statsChild.transform.GetChild(1).GetComponent<TMPro.TMP_Text>();
            _statToChange2 = null;
            _amount2 = null;
        }
        else
        {
            ToggleChildActive(0, 0, false);
            var statsChild2 = ToggleChildActive(0, 1, true);
            _statToChange1 = statsChild2.transform.GetChild(0).GetComponent<TMPro.TMP_Text>();
            _amount1 = statsChild2.transform.GetChild(1).GetComponent<TMPro.TMP_Text>();
            _statToChange2 = statsChild2.transform.GetChild(2).GetComponent<TMPro.TMP_Text>();
            _amount2 = statsChild2.transform.GetChild(3).GetComponent<TMPro.TMP_Text>();
        }

        _statToChange1.text = AddSpacesToEnumName(cardSo.statToChange1.ToString());
        if (_statToChange2)
        {
            _statToChange2.text = AddSpacesToEnumName(cardSo.statToChange2.ToString());
        }

        SetStatTextAndColor(_amount1, cardSo.statToChange1, cardSo.amountToChange1);
        if (_amount2)
        {
            SetStatTextAndColor(_amount2, cardSo.statToChange2, cardSo.amountToChange2);
        }
    }

    private void Update()
    {

        if (!_playingApplyAnim)
        {
            _rotationTimer += Time.deltaTime;

            if (_rotationTimer >= rotationChangeInterval)
            {
                _rotationTimer = 0f;

                SetNewTargetRotation();
            }

            // The factor deltaTime divided by the interval moves only a small share toward the
            // target each frame. At a steady frame rate this covers about 63% (1 − e^−1) of the
            // way before the next target is picked.
            transform.rotation = Quaternion.Lerp(transform.rotation, _targetRotation, Time.deltaTime / rotationChangeInterval);

            // The position is rebuilt from _startPosition every frame, so the bob stays centred.
            // With amplitude 0.2 the card moves between 0.2 below and 0.2 above its start.
            float yOffset = Mathf.Sin(Time.time * animationSpeed + _timeOffset) * bubbleAmplitude;
            transform.position = _startPosition + new Vector3(0, yOffset, 0);
            
            transform.localScale = Vector3.Lerp(transform.localScale, _targetScale, Time.deltaTime * lerpSpeed);
        }
        else
        {
            // A hidden card first spins 90°/s about its forward axis for 2 s, which is 180° in
            // all. It then clears isHiddenCard and resets the timer so the flip below starts from
            // zero.
            if (isHiddenCard)
            {
                _applyAnimTimer += Time.deltaTime;
                transform.Rotate(Vector3.forward, 90 * Time.deltaTime);
                if (_applyAnimTimer >= 2)
                {
                    isHiddenCard = false;
                    _applyAnimTimer = 0;
                }
            }
            else
            {
                // The flip turns 180°/s about the up axis. After more than 2 s, one full turn,
                // every card in the scene is destroyed, not just this one.
                _applyAnimTimer += Time.deltaTime;
                transform.Rotate(Vector3.up, 180 * Time.deltaTime);
                if (_applyAnimTimer > 2)
                {
                    FindObjectOfType<PlayerController>().isCardsShown = false;

                    var cards = FindObjectsOfType<CardsController>().ToList();
                
                    cards.ForEach(card => Destroy(card.gameObject));
                }
            }
        }
    }
    
    /// <summary>
    /// X and Y tilt over ±maxRotation, but Z tilts only over [−maxRotation, 0]. The offset is
    /// combined with the start rotation, not the current one, so tilts do not accumulate.
    /// </summary>
    void SetNewTargetRotation()
    {
        float randomX = UnityEngine.Random.Range(-maxRotation, maxRotation);
        float randomY = UnityEngine.Random.Range(-maxRotation, maxRotation);
        float randomZ = UnityEngine.Random.Range(-maxRotation, 0);

        _targetRotation = Quaternion.Euler(randomX, randomY, randomZ) * _startRotation;
    }

    private void OnMouseEnter()
    {
        // Once any card is picked, hovering no longer enlarges cards, while OnMouseExit still
        // restores the normal size.
        if (_gameManager.hasSelectedCard)
            return;
        
        _targetScale = _originalScale * hoverScale;
    }

    private void OnMouseExit()
    {
        _targetScale = _originalScale;
    }

    private void OnMouseDown()
    {
        // The shared flag stops a second card from being applied, even one clicked during this
        // card's flip.
        if (_gameManager.hasSelectedCard)
            return;
        
        _gameManager.hasSelectedCard = true;
        _audioManager.PlaySFX(_audioManager.ClickCard);

        // IncomeMultiplier in either slot is applied to the player here, and the whole card still
        // goes to EnemyController.ApplyCard.
        if (cardSo.statToChange1 == PlayerController.Stats.IncomeMultiplier)
        {
            _gameManager.playerController.UpgradeStat(PlayerController.Stats.IncomeMultiplier, 0, cardSo.amountToChange1);
        }

        if (cardSo.statToChange2 == PlayerController.Stats.IncomeMultiplier)
        {
            _gameManager.playerController.UpgradeStat(PlayerController.Stats.IncomeMultiplier, 0, cardSo.amountToChange2);
        }

        FindObjectOfType<EnemyController>().ApplyCard(cardSo);
        _playingApplyAnim = true;
    }

    private void OnDisable()
    {
        // Destroying the cards disables them, which frees the selection for the next set of cards.
        _gameManager.hasSelectedCard = false;
    }

    string AddSpacesToEnumName(string enumName)
    {
        // Inserts a space before each capital that does not start a word, so "IncomeMultiplier"
        // becomes "Income Multiplier".
        return Regex.Replace(enumName, @"(\B[A-Z])", " $1");
    }

    GameObject ToggleChildActive(int parentIndex, int childIndex, bool isActive)
    {
        var go = transform.GetChild(parentIndex).GetChild(childIndex).gameObject;
        go.SetActive(isActive);
        return go;
    }

    void SetStatTextAndColor(TMPro.TMP_Text textComponent, PlayerController.Stats stat, float amount)
    {
        // These stats are fractions shown as percentages, so 0.25 displays as "25%". Invariant
        // culture keeps a dot as the decimal separator, and zero or negative amounts are coloured
        // red.
        if (stat == PlayerController.Stats.DodgeProbability || stat == PlayerController.Stats.IncomeMultiplier || stat == PlayerController.Stats.DamageBlockReduction)
        {
            textComponent.text = (amount * 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        }
        else
        {
            textComponent.text = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        
        textComponent.color = amount > 0 ? Color.green : Color.red;
    }
}
