/*
 * Shows the upgrade cost of its stat, refreshed every frame, and when triggered asks the player
 * controller to upgrade that stat by upgradeAmount at that cost.
 */
using ScriptableObjects;
using TMPro;
using UnityEngine;

public class UpgradeButton : MonoBehaviour
{
    public StatSO statSO;
    public float upgradeAmount;
    private TMP_Text _upgradeCost;
    public PlayerController playerController;
    private AudioManager audioManager;

    // Start is called before the first frame update
    void Start()
    {
        playerController = FindObjectOfType<PlayerController>();
        // The cost label must be on the second child (index 1) of this object.
        _upgradeCost = transform.GetChild(1).GetComponent<TMP_Text>();
        // Uses the first object tagged "Audio"; indexing throws if none exists.
        audioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
    }

    // Update is called once per frame
    void Update()
    {
        _upgradeCost.text = statSO.cost.ToString();
    }

    public void TriggerStatUpgrade()
    {
        playerController.UpgradeStat(statSO.statType, statSO.cost, upgradeAmount);
    }

    public void PlayUpgradeSound()
    {
        audioManager.PlaySFX(audioManager.Upgrade);
    }
}
