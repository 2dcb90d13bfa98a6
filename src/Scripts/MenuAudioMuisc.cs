using UnityEngine;

public class MenuAudioMuisc : MonoBehaviour
{
}
