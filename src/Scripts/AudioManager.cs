/*
 * Holds the game's audio clips and two AudioSources: the music source is set to loop and started
 * in Start, and the SFX source plays short effects. Other scripts look up this component on the
 * first object tagged Audio and pass one of its public clips to PlaySFX.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    [SerializeField] private AudioSource SFXSource;
    [SerializeField] private AudioSource MusicSource;

    [Header("----------------- Sound Files ------------------")]
    public AudioClip Door;

    public AudioClip BackgroundMusic;
    public AudioClip BackgroundMusic2;

    public AudioClip PlayerAttack;
    public AudioClip PlayerAttack2;
    public AudioClip PlayerDamage;
    public AudioClip PlayerDeath;

    public AudioClip EnemyAttack;
    public AudioClip EnemyAttack2;
    public AudioClip EnemyDamage;

    public AudioClip ClickCard;
    public AudioClip Upgrade;
    public AudioClip Heal;
    public AudioClip Poison;
    public AudioClip Dodge;
    public AudioClip Block;
    public AudioClip Buy;

    public AudioClip nextRoom;

    public AudioClip Chest;
    public AudioClip MimikSound;

    public AudioClip ButtonSound;
    
    void Start()
    {
        MusicSource.clip = BackgroundMusic;
        MusicSource.clip = BackgroundMusic2;
        MusicSource.loop = true;
        MusicSource.Play();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// PlayOneShot lets several effects overlap on the single SFX source without cutting each other
    /// off.
    /// </summary>
    public void PlaySFX(AudioClip clip)
    {
        SFXSource.PlayOneShot(clip);
    }
}
