using System.Collections;
using UnityEngine;

public class RatSpawner : MonoBehaviour
{
    public GameObject ratPrefab;                // Prefab für die Ratte
    public float spawnIntervalMin = 20f;        // Minimale Spawnzeit
    public float spawnIntervalMax = 30f;        // Maximale Spawnzeit
    public float ratLifetime = 10f;             // Zeit, bis die Ratte automatisch zerstört wird
    public Vector3 spawnDirection = Vector3.right; // Hauptbewegungsrichtung der Ratte
    public float moveSpeed = 2f;                // Bewegungsgeschwindigkeit der Ratte
    public float moveVariation = 0.5f;          // Zufällige Variation in der Bewegungsrichtung

    private void Start()
    {
        // Starte die Routine zum Spawnen der Ratte
        StartCoroutine(SpawnRats());
    }

    /// <summary>
    /// Runs for the spawner's lifetime, waiting 20–30 s between rats by default.
    /// </summary>
    private IEnumerator SpawnRats()
    {
        while (true)
        {
            // Zufälliges Warten zwischen den Spawns
            float waitTime = Random.Range(spawnIntervalMin, spawnIntervalMax);
            // Each rat gets its own mover coroutine and is destroyed after ratLifetime.
            yield return new WaitForSeconds(waitTime);

            // Ratte spawnen
            GameObject rat = Instantiate(ratPrefab, transform.position, ratPrefab.transform.rotation);

            // Starten der Bewegung und Animation für die Ratte
            StartCoroutine(MoveRat(rat));

            // Ratte nach einer bestimmten Zeit zerstören
            Destroy(rat, ratLifetime);
        }
    }

    private IEnumerator MoveRat(GameObject rat)
    {
        // Ends once the rat is destroyed, because Unity's == then reports it as null. Per-frame
        // x/z jitter of up to moveVariation is added, and spawnDirection is not normalized, so its
        // length scales speed. The defaults give 2 units/s with up to ±1 unit/s of jitter per
        // axis.
        while (rat != null)
        {
            // Zufällige Variation in der Bewegungsrichtung
            Vector3 randomOffset = new Vector3(
                Random.Range(-moveVariation, moveVariation),
                0,
                Random.Range(-moveVariation, moveVariation)
            );

            // Bewegung der Ratte
            rat.transform.position += (spawnDirection + randomOffset) * moveSpeed * Time.deltaTime;

            yield return null; // Warten bis zum nächsten Frame
        }
    }
}
