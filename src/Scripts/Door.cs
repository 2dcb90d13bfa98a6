using UnityEngine;

public class Door : MonoBehaviour
{
    [SerializeField]
    private float openAngle = 120f; // Winkel für die Öffnung

    [SerializeField]
    private float lerpSpeed = 2f; // Geschwindigkeit der Animation

    private Quaternion _closedRotation;
    private Quaternion _openRotation;

    private bool _isOpening; // Status der Türbewegung
    private float _progress; // Animationsfortschritt

    private AudioManager audioManager;


    private void Awake()
    {
        // Looked up in Awake so ToggleDoor works even if called before Start.
        audioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
    }

    private void Start()
    {
        // Setze die initiale Rotation
        _closedRotation = transform.rotation;
        // The open pose turns openAngle about local y from the pose at Start.
        _openRotation = _closedRotation * Quaternion.Euler(0, openAngle, 0);
    }

    private void Update()
    {
        // Interpoliere zwischen offen und geschlossen basierend auf dem Fortschritt
        if (_isOpening)
            _progress += Time.deltaTime * lerpSpeed;
        else
            _progress -= Time.deltaTime * lerpSpeed;

        // Keeps progress within 0–1. At lerpSpeed 2 a full swing takes 0.5 s, and toggling
        // mid-swing reverses from the current point.
        _progress = Mathf.Clamp01(_progress);

        transform.rotation = Quaternion.Lerp(_closedRotation, _openRotation, _progress);
    }

    // Toggle-Methode zum Umschalten zwischen offen und geschlossen
    public void ToggleDoor()
    {
        audioManager.PlaySFX(audioManager.Door);
        _isOpening = !_isOpening;
    }
}
