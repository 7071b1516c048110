/*
 * Drives a booted game frame by frame through Host and checks the scene, the game state and the
 * telemetry dumps that these jobs produce. Each test starts the game with TestGame.Begin or
 * Host.Boot, plays scripted frames and then asserts on positions, tiles, counts or the dumped
 * JSON. Dumped is shared by Lava and Telemetry: it reads one dump file from the working directory
 * and removes it. The assembly-level CollectionBehavior setting runs the tests one at a time,
 * which these shared files and the static App fields need.
 */
using System;
using System.IO;
using System.Linq;
using Bolt;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 10, 11, 12, 14 and 15 of the design, each booting the game as the example does.</summary>
public class GhostJobTests
{
    /// <summary>
    /// Reads the one telemetry file whose name matches A-*-{slug}.json, with any text in the
    /// middle, parses it and deletes it.
    /// </summary>
    private static JObject Dumped(string slug)
    {
        // Single throws on zero or several matches, so a missing dump and a leftover file from an
        // earlier run both fail the test here.
        var file = Directory.GetFiles(".", $"A-*-{slug}.json").Single();
        var json = JObject.Parse(File.ReadAllText(file));
        // Deleting after parsing keeps later Single calls, and the empty check at the end of
        // Telemetry, from seeing this file.
        File.Delete(file);
        return json;
    }

    /// <summary>
    /// Ghost flies up, stops, keeps its ball within the chain length, throws a block below itself,
    /// moves sideways and dashes again only after a wait.
    /// </summary>
    [Fact]
    public void Ghost()
    {
        TestGame.Begin("Do");
        var ghost = Object.FindObjectOfType<GhostBehaviour>();
        var body = ghost.GetComponent<GhostBody>();
        Host.Play(20, "Vertical"); Host.Play(50);
        var p = ghost.transform.position;
        Assert.True(p.y > 5);
        Assert.Equal(Vector2.zero, body.velocity);
        // The 1e-4f margin absorbs float rounding when the ball sits exactly at the chain length.
        Assert.True((ghost.ball.transform.position - ghost.transform.position).magnitude <= ghost.ball.chainLength + 1e-4f);
        // With two blocks in hand, one Throw must use exactly one, so the count goes from 2 to 1.
        App.game.BlockCount = 2;
        Host.Play(2, "Throw");
        // The cell is the floored position one row down: for p = (3.7, 6.2) it is (3, 5).
        var cell = new Vector3Int(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y) - 1, 0);
        Assert.Same(App.prefabs.GhostBlock, GameObject.Find("foreground").GetComponent<Tilemap>().GetTile(cell));
        Assert.Equal(1, App.game.BlockCount);
        Host.Play(35, "Horizontal", "Jump");
        Assert.True(ghost.transform.position.x > p.x + 4);
        // After a one-frame release, Jump is held for 20 frames and the callback asserts during
        // them that no dash starts.
        Host.Play(1); Host.Play(20, new[] { "Jump" }, () => Assert.False(body.IsDashing));
        // Thirty idle frames later, two frames of Jump must start a dash.
        Host.Play(30); Host.Play(2, "Jump");
        Assert.True(body.IsDashing);
    }

    /// <summary>Level 2 (sent in as the digger at the checkpoint does): a dash pops, the cap holds, a slash kills.</summary>
    [Fact]
    public void Hoppers()
    {
        TestGame.Begin("Do");
        // The reliable, ordered NextLevelEvent moves play to level 2 before the scripted frames
        // run.
        NextLevelEvent.Create(ReliabilityModes.ReliableOrdered).Send();
        Host.Play(150); Host.Play(20, "Horizontal"); Host.Play(270); Host.Play(1, "Jump"); Host.Play(14);
        var ghost = Object.FindObjectOfType<GhostBehaviour>().transform;
        // Picks the hopper nearest to the ghost, so the dash is aimed at that one.
        var hopper = Object.FindObjectsOfType<HopperBehaviour>().OrderBy(h => (h.transform.position - ghost.position).magnitude).First();
        var d = ((Vector2)(hopper.transform.position - ghost.position)).normalized;
        // FormattableString.Invariant writes the axis values with a '.' decimal point whatever the
        // machine culture, e.g. "Horizontal=0.6".
        Host.Play(20, FormattableString.Invariant($"Horizontal={d.x}"), FormattableString.Invariant($"Vertical={d.y}"));
        Assert.True(hopper.IsPopped);
        Assert.Null(hopper.transform.Find("HopperSprite").Find("helmet"));
        int most = 0;
        // The callback keeps the highest hopper count seen over the 350 frames, and the next
        // assert requires that peak to be exactly 2.
        Host.Play(350, new string[0], () => most = Math.Max(most, Object.FindObjectsOfType<HopperBehaviour>().Length));
        Assert.Equal(2, most);
        Object.Instantiate(App.prefabs.slashEffect, hopper.transform.position, Quaternion.identity);
        Host.Play(2);
        // Unity's overloaded == reports a destroyed object as null, so this checks that the slash
        // effect destroyed the hopper.
        Assert.True(hopper == null);
        // Unity appends "(Clone)" to the names of instantiated objects, which is how the death
        // effect is found.
        Assert.NotNull(GameObject.Find("EnemyDeathEffect(Clone)"));
        Assert.Same(App.prefabs.LevelCheckpoint, GameObject.Find("foreground").GetComponent<Tilemap>().GetTile(new Vector3Int(15, 3, 0)));
    }

    [Fact]
    public void Lava()
    {
        // The lava rises, bubbles and shakes the camera, drowns the digger, respawns it at the
        // spawn point, resets below zero and counts one death.
        TestGame.Begin("Dig");
        var lava = App.game.lava;
        var cam = Camera.main.transform;
        var digger = Object.FindObjectOfType<DiggerBehaviour>();
        var bubbles = lava.transform.Find("Lava").Find("Bubbles").GetComponent<ParticleSystem>();
        float y = lava.transform.position.y, rate = 0;
        bool shook = false, drowned = false;
        // rate keeps the peak bubble emission, and shook latches true once the camera's local
        // offset is non-zero on any sampled frame.
        Host.Play(100, new string[0], () => { rate = Math.Max(rate, bubbles.emissionRate); shook |= (Vector2)cam.localPosition != Vector2.zero; });
        Assert.True(lava.transform.position.y > y + 0.5f);
        Assert.True(shook);
        Assert.True(rate > lava.minActivity);
        Assert.Equal(cam.position.x, lava.transform.position.x);
        Host.Play(650, new string[0], () => drowned |= GameObject.Find("DiggerDrownEffect(Clone)") != null);
        Assert.True(drowned);
        Assert.True(digger == null);
        Assert.Equal(App.game.currentSpawnPosition, Object.FindObjectOfType<DiggerBehaviour>().transform.position);
        Assert.True(lava.transform.position.y < 0);
        // Dump writes a file only on a server, as TelemetryCountsAndDumpsOnceOnAServer shows, so
        // the flag is set first.
        App.network.isServer = true;
        App.telemetry.Dump("lava");
        Assert.Equal(1, (int)Dumped("lava")["counters"]["deaths"]["currentValue"]);
    }

    [Fact]
    public void Telemetry()
    {
        // Climbs from the test binaries' folder to the first ancestor that holds
        // example/single.txt.
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "example/single.txt"))) dir = Path.GetDirectoryName(dir);
        // Runs the script as server and then as client; the client pass breaks before the dump
        // checks.
        foreach (var server in new[] { true, false }) {
            Host.Boot(); Host.Play(2);
            App.network.isServer = server;
            // Each script line drops any text after '#' and splits on spaces, and blank lines are
            // skipped: "30 Horizontal Jump # go" becomes Play(30, "Horizontal", "Jump").
            foreach (var w in File.ReadLines(Path.Combine(dir, "example/single.txt")).Select(l => l.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0))
                Host.Play(int.Parse(w[0]), w.Skip(1).ToArray());
            if (!server) break;
            // The script's server run must end with a game-end dump.
            var json = Dumped("game-end");
            Assert.Equal(0, (int)json["counters"]["deaths"]["currentValue"]);
            Assert.Equal(2, (int)json["counters"]["totalDigs"]["currentValue"]);
            Assert.Equal(0, (int)json["counters"]["digsWhileFull"]["currentValue"]);
            Assert.True((float)json["timers"]["gameDuration"]["elapsedTime"] > 10);
        }
        // Dumped removed the server's file and the client run wrote none, so no game-end file
        // remains.
        Assert.Empty(Directory.GetFiles(".", "A-*-game-end.json"));
    }

    /// <summary>
    /// The InputTest cube turns on Horizontal, turns again on Vertical, and its shared material
    /// goes blue on Jump and green on Throw.
    /// </summary>
    [Fact]
    public void InputTestObject()
    {
        Host.Boot(); Host.Play(2);
        var cube = GameObject.Find("InputTest");
        var material = cube.GetComponent<MeshRenderer>().sharedMaterial;
        Host.Play(10, "Horizontal");
        var turned = cube.transform.localRotation;
        Assert.NotEqual(Quaternion.identity, turned);
        Host.Play(10, "Vertical");
        Assert.NotEqual(turned, cube.transform.localRotation);
        Host.Play(1, "Jump");
        Assert.Equal(Color.blue, material.GetColor("_Color"));
        Host.Play(1, "Throw");
        Assert.Equal(Color.green, material.GetColor("_Color"));
    }
}
