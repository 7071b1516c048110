/*
 * Spawns hoppers over the network. The peer that controls NPCs attaches the entity and takes
 * control; SimulateController then fires the replicated Spawn trigger at most once per
 * spawnInterval while fewer than maxHoppers are tracked. Every peer plays the spawn animation from
 * that trigger, but only the owner waits 1.5 seconds and for the idle animator state before
 * creating a hopper and queueing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bolt;
using UnityEngine;

public class HopperSpawner : Bolt.EntityBehaviour<IHopperSpawnerState>
{
    public float spawnInterval;
    public int maxHoppers;

    private float lastSpawnTime;
    private const float SpawnDelay = 1.5f;

    private Queue<BoltEntity> activeHoppers;
    private Animator anim;

    void Start()
    {
        if (App.game.ControlsNpc)
        {
            BoltNetwork.Attach(gameObject);
        }
    }

    public override void Attached()
    {
        anim = GetComponentInChildren<Animator>();
        state.OnSpawn += () => StartCoroutine(Spawn());
        if (App.game.ControlsNpc)
        {
            entity.TakeControl();
        }
    }

    public override void ControlGained()
    {
        activeHoppers = new Queue<BoltEntity>(maxHoppers);
        // Backdating the last spawn lets the first spawn happen as soon as any time has passed.
        lastSpawnTime = Time.time - spawnInterval;
    }

    public override void SimulateController()
    {
        if (Time.time - lastSpawnTime > spawnInterval && activeHoppers.Count < maxHoppers)
        {

            {
                lastSpawnTime = Time.time;
                state.Spawn();
            }
        }

        int activeHopperCount = activeHoppers.Count;
        // Rotates the queue once, dropping destroyed hoppers, which compare equal to null as Unity
        // objects; each loss restarts the spawn timer.
        for (int i = 0; i < activeHopperCount; i++)
        {
            BoltEntity hopper = activeHoppers.Dequeue();
            if (hopper != null)
            {
                activeHoppers.Enqueue(hopper);
            }
            else
            {
                lastSpawnTime = Time.time;
            }
        }
    }

    private IEnumerator Spawn()
    {
        anim.SetTrigger("Spawn");

        if (!entity.IsOwner)
            yield break;

        yield return new WaitForSeconds(SpawnDelay);

        yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("HopperSpawnerIdle"));

        BoltEntity hopper = BoltNetwork.Instantiate(App.prefabs.hopper, transform.position, Quaternion.identity);
        activeHoppers.Enqueue(hopper);
        hopper.TakeControl();
    }
}
