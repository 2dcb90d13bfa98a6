/*
 * Controls one gambling chest that can be picked once. While idle it eases toward its hover scale
 * and wiggles at random. A click sets the GameManager's chest flags and runs a coroutine that
 * shakes the chest, opens the lid, shows the outcome and applies the GamblingChestSO result. Two
 * seconds later the chests are removed through the GameManager, and a mimic also spawns a mimic
 * enemy.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ChestController : MonoBehaviour
{
    private bool _playingApplyAnim;
    private Vector3 _targetScale;
    [SerializeField] private float lerpSpeed;
    private Vector3 _originalScale;
    [SerializeField] private float hoverScale;
    public ScriptableObjects.Gambling_Chest.GamblingChestSO gamblingChestSo;
    private GameManager _gameManager;
    private float _animTimer;
    private Quaternion _startRot;
    private bool _isWiggling;
    private float _wiggleTimer;
    private AudioManager _audioManager;

    void Start()
    {
        _audioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
        
        _originalScale = transform.localScale;
        _targetScale = _originalScale;
        _gameManager = FindObjectOfType<GameManager>();
        
        _gameManager.isSeeingChests = true;
        _startRot = transform.rotation;
    }

    void Update()
    {
        if (!_playingApplyAnim)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, _targetScale, Time.deltaTime * lerpSpeed);

            
            // A wiggle is half a sine swing. The timer gains 10 per second and stops past π, so a
            // wiggle lasts about 0.31 s and turns up to 7° and back.
            if (_isWiggling)
            {
                _wiggleTimer += Time.deltaTime * 10;

                var sinValue = Mathf.Sin(_wiggleTimer) * 7;
                
                transform.rotation = _startRot * Quaternion.Euler(0, sinValue, 0);
                
                if (_wiggleTimer > Mathf.PI)
                {
                    _wiggleTimer = 0;
                    _isWiggling = false;
                    transform.rotation = _startRot;
                }
            }
            else
            {
                // This is rolled on every idle frame, so at 60 fps a 5% chance starts about three
                // wiggles per second of idle time.
                if (UnityEngine.Random.Range(0f, 1f) < 0.05)
                {
                    _isWiggling = true;
                }
            }
        }

        // Once any chest is chosen, child 4 is hidden on every chest.
        if (_gameManager.hasSelectedChest)
            transform.GetChild(4).gameObject.SetActive(false);

    }
    
    
    private IEnumerator PlayChestAnimation()
    {
        // 1. Wackeln: Die Kiste wackelt links und rechts um die eigene Achse
        float wiggleDuration = 1f;
        float wiggleSpeed = 30f;
        float wiggleAmplitude = 10f;
        float elapsedTime = 0f;
        var startRotation = transform.rotation;

        // The shake swings ±10° at 30 rad/s for 1 s, about 4.8 oscillations around the starting
        // orientation.
        while (elapsedTime < wiggleDuration)
        {
            elapsedTime += Time.deltaTime;
            float wiggleAngle = Mathf.Sin(elapsedTime * wiggleSpeed) * wiggleAmplitude;
            transform.rotation = Quaternion.Euler(0, wiggleAngle, 0) * startRotation;
            yield return null;
        }

        // Rückstellung auf ursprüngliche Position
        transform.rotation = startRotation;

        Transform lid = transform.GetChild(1); // Deckel der Kiste
        Quaternion startLidRotation = lid.localRotation;
        Quaternion endLidRotation = Quaternion.Euler(120, 90, 0);
        float lidOpenDuration = 1f;
        elapsedTime = 0f;

        while (elapsedTime < lidOpenDuration)
        {
            elapsedTime += Time.deltaTime;
            lid.localRotation = Quaternion.Lerp(startLidRotation, endLidRotation, elapsedTime / lidOpenDuration);
            yield return null;
        }

        lid.localRotation = endLidRotation; // Deckel vollständig öffnen

        
        // The outcome display appears before the result is applied. For a mimic, MimikChanges then
        // spawns the enemy and calls DeleteChestsForce a second time.
        _gameManager.SpawnGamblingOutcomeDisplay(gamblingChestSo);
        ApplyChanges();
        yield return new WaitForSeconds(2);
        _gameManager.DeleteChestsForce();
        if (gamblingChestSo.isMimik)
        {
            MimikChanges();
        }
    }

    private void OnMouseEnter()
    {
        _targetScale = _originalScale * hoverScale;
    }

    private void OnMouseExit()
    {
        _targetScale = _originalScale;
    }

    private void OnMouseDown()
    {
        // The shared flag lets only the first chest clicked open.
        if(_gameManager.hasSelectedChest)
            return;

        if (gamblingChestSo.isMimik)
        {
            _audioManager.PlaySFX(_audioManager.MimikSound);
        }
        else
        {
            _audioManager.PlaySFX(_audioManager.Chest);
        }

        _gameManager.hasSelectedChest = true;
        _gameManager.isAbleToOpenChest = false;

        // Pausing the idle scaling and wiggling keeps them from fighting the coroutine's rotation.
        _playingApplyAnim = true;
        StartCoroutine(PlayChestAnimation());
    }

    private void OnDisable()
    {
        // Clearing the shared flags here lets the next set of chests be picked.
        _gameManager.isSeeingChests = false;
        _gameManager.hasSelectedChest = false;
    }

    private void MimikChanges()
    {
        _gameManager.SpawnMimikEnemy();
        _gameManager.DeleteChestsForce();
    }

    void ApplyChanges()
    {
        // Mimic is checked first, so isMoney and upgradeStat are ignored for it. All its children
        // are hidden except children 2 and 3.
        if (gamblingChestSo.isMimik)
        {
            var children = transform.Cast<Transform>().ToList();
                
            children.ForEach(child => child.gameObject.SetActive(false));
            transform.GetChild(2).gameObject.SetActive(true);
            transform.GetChild(3).gameObject.SetActive(true);
            _audioManager.PlaySFX(_audioManager.MimikSound);
            return;
        }
        if (gamblingChestSo.isMoney)
        {
            _gameManager.playerController.ChangeMoneyAmount(gamblingChestSo.amountToChange);
            return;
        }
        
        // Any other chest raises upgradeStat by amountToChange, passing 0 as the middle argument
        // as the card code does.
        _gameManager.playerController.UpgradeStat(gamblingChestSo.upgradeStat, 0, gamblingChestSo.amountToChange);
    }
}
