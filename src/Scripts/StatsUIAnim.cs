/*
 * Slides the parent's first child horizontally toward xEndPos while the pointer is over this
 * element, and back toward xStartPos when it leaves. Each frame it covers about Time.deltaTime *
 * lerpSpeed of the remaining gap, easing out.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StatsUIAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private float xStartPos = 1200f;
    [SerializeField] private float xEndPos = 540f;
    [SerializeField] private float lerpSpeed = 5;
    private bool _overUIEle;
    private RectTransform _rectTransform;

    private void Start()
    {
        _rectTransform = transform.parent.GetChild(0).GetComponent<RectTransform>();
    }

    private void Update()
    {
        var xPos = _overUIEle ? xEndPos : xStartPos;
        
        var currentAnchoredPosition = _rectTransform.anchoredPosition;
        var newXPos = Mathf.Lerp(currentAnchoredPosition.x, xPos, Time.deltaTime * lerpSpeed);
        _rectTransform.anchoredPosition = new Vector2(newXPos, currentAnchoredPosition.y);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _overUIEle = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _overUIEle = false;
    }
}
