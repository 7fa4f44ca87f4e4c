/*
 * Destroys its object a set number of seconds after it starts.
 */
using UnityEngine;

public class DeadBodyLifetime : MonoBehaviour
{
    [SerializeField] private float lifetime = 15f;

    private void Start()
    {
        Destroy(gameObject, lifetime);
    }
}
