/*
 * Turns a trigger hit from an object tagged "Spear" into a burst: it plays the sound and particle
 * effect, pushes nearby rigidbodies away and destroys the bubble's parent object. Between bursts,
 * other code can grow the bubble with IncreaseSize up to maxScaleFactor times its starting scale.
 * Once shrinkDelay seconds pass with no accepted growth, Update shrinks it back toward that
 * starting scale.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
    public float bubbleHealth = 1f;
    public ParticleSystem burstEffect;
    public AudioClip burstSound;

    public float explosionRadius = 20f;
    public float explosionForce = 5000f;

    private Vector3 originalScale;
    public float maxScaleFactor = 2f;
    public float shrinkRate = 0.1f;
    public float shrinkDelay = 5f;
    /// <summary>
    /// Time of the last accepted growth, which resets the shrink delay; rejected growth leaves it
    /// unchanged.
    /// </summary>
    private float lastIncreaseTime;

    private AudioSource burstAudioSource;

    private void Start()
    {
        originalScale = transform.localScale;
        lastIncreaseTime = Time.time;
        burstAudioSource = gameObject.AddComponent<AudioSource>();
    }

    private void Update()
    {
        // Every accepted IncreaseSize call restarts this wait, so a bubble that keeps growing
        // never shrinks.
        if (Time.time - lastIncreaseTime > shrinkDelay)
        {
            Shrink();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Spear"))
        {
            Burst();
        }
    }

    private void Burst()
    {
        Debug.Log("Bubble Burst!");
        if (burstSound != null)
        {
            AudioSource.PlayClipAtPoint(burstSound, transform.position);
        }

        if (burstEffect != null)
        {
            ParticleSystem effect = Instantiate(burstEffect, transform.position, Quaternion.identity);
            effect.Play();
            Destroy(effect.gameObject, effect.main.duration);
        }

        // Each collider within explosionRadius that has a Rigidbody is pushed away from the
        // bubble's center, with the force weakening toward the edge of the radius.
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (Collider hit in colliders)
        {
            Rigidbody rb = hit.GetComponent<Rigidbody>();

            if (rb != null)
            {
                Debug.Log("Explosion");
                rb.AddExplosionForce(explosionForce, transform.position, explosionRadius);
            }
        }

        // The parent object is destroyed rather than this one, so the bubble must sit under a
        // parent.
        Destroy(transform.parent.gameObject);
    }

    public void IncreaseSize(float scaleFactor)
    {
        Vector3 newScale = transform.localScale * scaleFactor;

        // The check applies to all axes. With an original scale of 1 and maxScaleFactor 2, a
        // factor of 1.5 gives 1.5, which is accepted; a second call gives 2.25, which is rejected,
        // so the scale stays at 1.5.
        if (newScale.x <= originalScale.x * maxScaleFactor &&
            newScale.y <= originalScale.y * maxScaleFactor &&
            newScale.z <= originalScale.z * maxScaleFactor)
        {
            transform.localScale = newScale;
            lastIncreaseTime = Time.time;
        }
    }

    private void Shrink()
    {
        // Only x is compared. With shrinkRate 0.1, a scale of 1.5 over an original of 1 takes 5
        // seconds to return.
        if (transform.localScale.x > originalScale.x)
        {
            transform.localScale -= Vector3.one * shrinkRate * Time.deltaTime;

            // An overshoot is snapped back to the original, which also stops further shrinking.
            if (transform.localScale.x < originalScale.x)
                transform.localScale = originalScale;
        }
    }
}
