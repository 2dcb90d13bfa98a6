using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeButtonManagers : MonoBehaviour
{ 
    private PlayerController _playerController;
    private List<UpgradeButton> _upgradeButtons = new List<UpgradeButton>();

    // Start is called before the first frame update
    void Start()
    {
        // Every direct child needs an UpgradeButton, or Update hits a null entry.
        _upgradeButtons = transform.Cast<Transform>().Select(t => t.GetComponent<UpgradeButton>()).ToList();
        _playerController = FindObjectOfType<PlayerController>();
    }

    // Update is called once per frame
    void Update()
    {
        // Unaffordable buttons are hidden entirely rather than greyed out.
        _upgradeButtons.ForEach(button =>
            button.gameObject.SetActive(button.statSO.cost <= _playerController.money));
    }
}
