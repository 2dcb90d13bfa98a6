using UnityEngine;
using UnityEngine.SceneManagement;

public class SwitchScene : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    
    }

    // Update is called once per frame
    void Update()
    {
    
    }

    public void GoToAudio2Scene()
    {
        // Scene names must match scenes added to the build settings.
        SceneManager.LoadScene("Audio2");
    }

    public void CreditsScene() => SceneManager.LoadScene("Credits");
}
