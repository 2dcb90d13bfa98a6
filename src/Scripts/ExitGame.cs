/*
 * Quits the application when the exit button calls OnExitButtonPressed.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour
{
    public void OnExitButtonPressed()
    {
        Application.Quit();
    }
}
