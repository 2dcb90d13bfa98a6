/*
 * Sets PlayerController.isOverUI while the pointer is over this UI element and clears it when the
 * pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DisableAttackClick : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public PlayerController playerController;
    void Start()
    {
        playerController = FindObjectOfType<PlayerController>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        playerController.isOverUI = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        playerController.isOverUI = false;
    }

    /// <summary>
    /// The flag is also cleared when the element is disabled.
    /// </summary>
    private void OnDisable()
    {
        playerController.isOverUI = false;
    }
}
