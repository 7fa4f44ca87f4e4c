/*
 * Drops a physics body where a player died whenever its Health raises OnDied, carrying over the
 * character's velocity and adding an upward and forward push plus random spin.
 */
using UnityEngine;

[RequireComponent(typeof(Health))]
public class DeadBodySpawner : MonoBehaviour
{
    [SerializeField] private GameObject deadBodyPrefab;
    [SerializeField] private float launchUp = 2f;
    [SerializeField] private float launchForward = 1.5f;

    private Health health;

    private void Awake()
    {
        health = GetComponent<Health>();
        health.OnDied += SpawnBody;
    }

    private void OnDestroy()
    {
        if (health != null)
        {
            health.OnDied -= SpawnBody;
        }
    }

    /// <summary>
    /// OnDied is raised in Health's respawn call before the teleport, so transform still holds the
    /// death position and rotation here; the body is a local copy on each peer that receives that
    /// call.
    /// </summary>
    private void SpawnBody()
    {
        if (deadBodyPrefab == null)
        {
            return;
        }

        var body = Instantiate(deadBodyPrefab, transform.position, transform.rotation);
        if (!body.TryGetComponent(out Rigidbody rb))
        {
            return;
        }

        var cc = GetComponent<CharacterController>();
        if (cc != null)
        {
            rb.linearVelocity = cc.velocity;
        }

        var impulse = Vector3.up * launchUp + transform.forward * launchForward;
        rb.AddForce(impulse, ForceMode.VelocityChange);
        rb.AddTorque(Random.insideUnitSphere * 4f, ForceMode.VelocityChange);
    }
}
