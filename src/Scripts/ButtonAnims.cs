using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonAnims : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private float hoverScale = 1.2f; // Skalierungsfaktor beim Hover
    [SerializeField] private float lerpSpeed = 5f;    // Interpolationsgeschwindigkeit für den Hover-Effekt

    private Vector3 _originalScale;                  // Ursprüngliche Skalierung
    private Vector3 _targetScale;                    // Zielskalierung

    private void Start()
    {
        _originalScale = transform.localScale; // Ursprüngliche Skalierung speichern
        _targetScale = _originalScale;         // Standardzielskalierung
    }

    /// <summary>
    /// Moves a fixed share of the remaining gap each frame. At lerpSpeed 5 and 60 fps that is about
    /// 8%, so the easing depends on frame rate.
    /// </summary>
    private void Update()
    {
        // Interpolation zur Zielskalierung
        transform.localScale = Vector3.Lerp(transform.localScale, _targetScale, Time.deltaTime * lerpSpeed);
    }

    // Wird aufgerufen, wenn der Mauszeiger auf den Button zielt
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Scales from the size captured in Start, so repeated enters never compound the growth.
        _targetScale = _originalScale * hoverScale; // Zielskalierung auf Hover setzen
    }

    // Wird aufgerufen, wenn der Mauszeiger den Button verlässt
    public void OnPointerExit(PointerEventData eventData)
    {
        _targetScale = _originalScale; // Zielskalierung zurücksetzen
    }

    // Setze die Zielskalierung zurück, wenn das Objekt aktiviert wird
    private void OnEnable()
    {
        // On the first enable this runs before Start, while _originalScale is still zero. Start
        // then sets both values before the first Update.
        _targetScale = _originalScale;
    }
}
