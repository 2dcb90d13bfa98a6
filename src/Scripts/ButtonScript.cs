/*
 * Plays the shared AudioManager's button sound whenever PlayAudio is invoked, for example from a
 * UI button.
 */
using UnityEngine;

public class ButtonScript : MonoBehaviour
{
    public AudioManager audioManager;

    void Start()
    {
        audioManager = GameObject.FindGameObjectsWithTag("Audio")[0].GetComponent<AudioManager>();
    }

    public void PlayAudio()
    {
        audioManager.PlaySFX(audioManager.ButtonSound);
    }

}
