/*
 * Spawns bullet-hole decals at hit points and destroys the oldest once more than maxDecals exist;
 * a single instance is reached through Instance, and later copies destroy themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDecalManager : MonoBehaviour
{
    [SerializeField] private GameObject decalPrefab;
    [SerializeField] private int maxDecals = 50;
    [SerializeField] private float decalOffset = 0.01f;

    private readonly Queue<GameObject> activeDecals = new();

    public static BulletDecalManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void SpawnDecal(Vector3 point, Vector3 normal)
    {
        if (decalPrefab == null)
        {
            return;
        }

        // Offsets the decal along the normal, facing into the surface.
        var position = point + normal * decalOffset;
        var rotation = Quaternion.LookRotation(-normal);
        var decal = Instantiate(decalPrefab, position, rotation);

        activeDecals.Enqueue(decal);

        // With maxDecals at 50, the 51st decal pushes the queue to 51 and the oldest is dequeued
        // and destroyed.
        while (activeDecals.Count > maxDecals)
        {
            var oldest = activeDecals.Dequeue();
            if (oldest != null)
            {
                Destroy(oldest);
            }
        }
    }
}
