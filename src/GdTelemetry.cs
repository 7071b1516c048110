/*
 * Collects named counters and timers during play and writes them once to a JSON file. Counters and
 * timers are structs kept in dictionaries, so each update copies an entry, changes it and stores
 * it back. Update advances every running timer by the frame's delta time, and Dump serializes the
 * whole container with Newtonsoft.Json.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System;

public class GdTelemetry : MonoBehaviour
{
    // START: STRUCT DEFS
    struct Counter
    {
        public int currentValue;
    }

    struct Timer
    {
        public bool running;
        public float elapsedTime;
    }

    struct DataContainer
    {
        public Dictionary<string, Counter> counters;
        public Dictionary<string, Timer> timers;
    }
    // END: STRUCT DEFS

    private bool dumped = false;
    DataContainer container;
    /// <summary>
    /// The dictionaries exist only after Start runs, so calls to the public methods must come after
    /// it.
    /// </summary>
    void Start()
    {
        container = new DataContainer
        {
            counters = new Dictionary<string, Counter>(),
            timers = new Dictionary<string, Timer>()
        };
    }

    void Update()
    {
        float t = Time.deltaTime;
        // This enumerates a ToList snapshot because writing back into the dictionary while
        // enumerating it directly would throw. For example, a timer at 1.0 with a deltaTime of
        // 0.02 becomes 1.02.
        foreach (var timer in container.timers.ToList().Where(x => x.Value.running))
        {
            var key = timer.Key;
            var val = timer.Value;
            val.elapsedTime += t;
            container.timers[key] = val;
        }
    }

    public void StartTimer(string timerName) => UpsertTimer(timerName, true);
    public void StopTimer(string timerName) => UpsertTimer(timerName, false);

    public void IncrementCounter(string counterName) => UpsertCounter(counterName, 1);
    public void DecrementCounter(string counterName) => UpsertCounter(counterName, -1);

    /// <summary>
    /// A name seen for the first time starts at the given amount, so a first DecrementCounter
    /// yields -1.
    /// </summary>
    void UpsertCounter(string counterName, int amount)
    {
        var counters = container.counters;
        if (!counters.ContainsKey(counterName))
        {
            var counter = new Counter { currentValue = amount };
            counters.Add(counterName, counter);
        }
        else
        {
            var counter = counters[counterName];
            counter.currentValue += amount;
            counters[counterName] = counter;
        }
    }

    /// <summary>
    /// Only the running flag changes here and elapsed time is kept, so stopping and restarting a
    /// timer resumes accumulation.
    /// </summary>
    void UpsertTimer(string timerName, bool running)
    {
        var timers = container.timers;
        if (!timers.ContainsKey(timerName))
        {
            var timer = new Timer { running = running };
            timers.Add(timerName, timer);
        }
        else
        {
            var timer = timers[timerName];
            timer.running = running;
            timers[timerName] = timer;
        }
    }

    public void Dump(string slug)
    {
        if (!App.network.isServer)
            return;
        // Only the first Dump on the server writes a file, and later calls return even with
        // another slug.
        if (dumped)
            return;
        dumped = true;
        var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        var path = $"./A-{timestamp}-{slug}.json";
        using (StreamWriter file = File.CreateText(path))
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Formatting.Indented;
            serializer.Serialize(file, container);
        }
        Debug.Log($"dumped telemetry to {path}");
    }
}
