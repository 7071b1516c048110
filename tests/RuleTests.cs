/*
 * Checks the rules beneath the jobs: direction math, shovel pose, block placement and digging,
 * telemetry, input edges, body physics, the dash cooldown, the spawner, the lava and respawn. Most
 * tests boot through TestGame.Begin and then call game methods directly or play a few frames.
 * Foreground finds the tilemap that blocks are placed on and dug from, under the GridController.
 */
using System.IO;
using System.Linq;
using Bolt;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rules, branches and error paths beneath the jobs.</summary>
public class RuleTests
{
    private static Tilemap Foreground() => Object.FindObjectOfType<GridController>().transform.Find("foreground").GetComponent<Tilemap>();

    /// <summary>Quadrants split on the diagonals; zero digs W. Rotate turns counter-clockwise.</summary>
    [Theory]
    [InlineData(1f, 0f, Direction.E)]
    [InlineData(1f, -.5f, Direction.E)]
    [InlineData(.5f, 1f, Direction.N)]
    [InlineData(-.5f, 1f, Direction.N)]
    [InlineData(-1f, .5f, Direction.W)]
    [InlineData(-1f, -.5f, Direction.W)]
    [InlineData(.5f, -1f, Direction.S)]
    [InlineData(0f, -1f, Direction.S)]
    [InlineData(0f, 0f, Direction.W)]
    public void DigDirection(float x, float y, Direction d)
    {
        // The larger component picks the axis: (1, -.5) gives E and (.5, -1) gives S, while (0, 0)
        // falls to W.
        Assert.Equal(d, Utils.GetDigDirection(new Vector2(x, y)));
        // Unity's Vector2 == allows a tiny tolerance, so rotating by 90 degrees need only match
        // (-y, x) approximately, e.g. (1, 0) gives (0, 1).
        Assert.True(Utils.Rotate(new Vector2(x, y), 90) == new Vector2(-y, x));
    }

    /// <summary>A flying shovel takes the heading of its velocity, with its sprite and collider pose.</summary>
    [Theory]
    [InlineData(0, Direction.E, 0, 0)]
    [InlineData(45, Direction.Ne, 0, 45)]
    [InlineData(90, Direction.N, 90, 90)]
    [InlineData(135, Direction.Nw, 90, 315)]
    [InlineData(180, Direction.W, 180, 180)]
    [InlineData(225, Direction.Sw, 180, 45)]
    [InlineData(270, Direction.S, 270, 270)]
    [InlineData(315, Direction.Se, 270, 315)]
    public void ShovelHeading(int angle, Direction d, int spriteZ, int colliderZ)
    {
        // Zero follow-up frames leave the scene as it stands right after the pick.
        TestGame.Begin("Dig", 0);
        var e = BoltNetwork.Instantiate(App.prefabs.shovelProjectile);
        var s = e.GetComponent<ShovelProjectile>();
        s.digger = Object.FindObjectOfType<DiggerBehaviour>();
        e.transform.position = new Vector3(5, 5, 0);
        // A speed of 8 along the angle; at 135 degrees the velocity is about (-5.66, 5.66).
        s.Shoot(Utils.Rotate(Vector2.right, angle) * 8);
        e.TakeControl();
        Host.Play(1);
        var sprite = e.transform.Find("Sprite").GetComponent<SpriteRenderer>();
        Assert.Equal(d, (Direction)s.state.Rotation);
        // The even enum values (E, N, W, S) use the straight sprite and the odd ones the diagonal
        // sprite.
        Assert.Same((int)d % 2 == 0 ? s.straightSprite : s.diagonalSprite, sprite.sprite);
        // Precision 1 compares angles rounded to one decimal, which absorbs Euler conversion
        // noise.
        Assert.Equal(spriteZ, sprite.transform.localRotation.eulerAngles.z, 1);
        Assert.Equal(colliderZ, e.transform.Find("Collider").localRotation.eulerAngles.z, 1);
    }

    /// <summary>A block goes one cell toward N/E/S/W (others: the cell itself), never onto a tile; the dig finds it the same way.</summary>
    [Theory]
    [InlineData(Direction.N, 5, 5, BlockType.Stone, 5, 6, "GhostBlock")]
    [InlineData(Direction.E, 5, 5, BlockType.Sand, 6, 5, "GhostBlock")]
    [InlineData(Direction.S, 5, 5, BlockType.Floor, 5, 4, "GhostBlock")]
    [InlineData(Direction.W, 5, 5, BlockType.LevelCheckpoint, 4, 5, "LevelCheckpoint")]
    [InlineData(Direction.Se, 5, 5, BlockType.Stone, 5, 5, "GhostBlock")]
    [InlineData(Direction.S, 8, 4, BlockType.LevelCheckpoint, 8, 3, "Sand")]
    public void BlockPlacedAndDug(Direction d, int x, int y, BlockType type, int cx, int cy, string tile)
    {
        TestGame.Begin("Dig");
        var map = Foreground();
        // Adding .5 puts the point at the centre of cell (x, y).
        var p = new Vector3(x + .5f, y + .5f);
        var cell = new Vector3Int(cx, cy, 0);
        // In the (8, 4) S row, cell (8, 3) already holds Sand, so AddBlock leaves it Sand rather
        // than placing a checkpoint over it.
        App.game.AddBlock(d, p, type);
        Assert.Equal(tile, map.GetTile(cell).name);
        App.game.RemoveBlock(d, p);
        // Only a checkpoint survives RemoveBlock; every other expected tile must be gone from the
        // cell.
        Assert.Equal(tile == "LevelCheckpoint", map.HasTile(cell));
    }

    /// <summary>Digging: an empty cell does nothing, a full count (clamped) refuses and knocks back, else the tile gives a block.</summary>
    [Fact]
    public void DigBranches()
    {
        TestGame.Begin("Dig");
        var map = Foreground();
        var b = Object.FindObjectOfType<DiggerBody>();
        var sand = new Vector3Int(8, 3, 0);
        Assert.Equal(0, App.game.BlockCount);
        // From (4.5, 3.5) eastward the target is cell (5, 3), which is empty, so nothing happens
        // and there is no knockback.
        App.game.RemoveBlock(Direction.E, new Vector3(4.5f, 3.5f));
        Assert.Equal(0, b.velocity.x);
        App.game.BlockCount = 5;
        // With the count full at 5 the sand at (8, 3) is refused and the digger is pushed back
        // against E to x velocity -5.
        App.game.RemoveBlock(Direction.E, new Vector3(7.5f, 3.5f));
        Assert.True(map.HasTile(sand));
        Assert.Equal(-5, b.velocity.x);
        App.game.BlockCount = 2;
        App.game.RemoveBlock(Direction.E, new Vector3(7.5f, 3.5f));
        // The sand is checked after a frame, where the dig with 2 blocks must have cleared it and
        // raised the count to 3.
        Host.Play(1);
        Assert.False(map.HasTile(sand));
        Assert.Equal(3, App.game.BlockCount);
        // Positions snap to cell centres using floor, so (2.3, -.7) falls in cell (2, -1) and
        // gives (2.5, -.5).
        Assert.Equal(new Vector3(2.5f, -.5f, 0), App.game.GetTilePositionAt(new Vector3(2.3f, -.7f)));
    }

    [Fact]
    public void TelemetryCountsAndDumpsOnceOnAServer()
    {
        TestGame.Begin();
        var t = App.telemetry;
        // Decrementing a counter that was never incremented gives -1.
        t.DecrementCounter("lost");
        t.IncrementCounter("deaths");
        // Stopping a timer that was never started records it as not running with 0 elapsed.
        t.StopTimer("idle");
        t.StartTimer("run");
        Host.Play(5);
        // Made before isServer is set, so it writes nothing; rules2 after rules1 writes nothing
        // either, leaving one file.
        t.Dump("rules0");
        App.network.isServer = true;
        t.Dump("rules1");
        t.Dump("rules2");
        var files = Directory.GetFiles(".", "A-*-rules*.json");
        // All files are parsed before any is deleted, so json[0] belongs to the single rules1
        // file.
        var json = files.Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
        foreach (var f in files) File.Delete(f);
        Assert.EndsWith("-rules1.json", Assert.Single(files));
        var c = json[0]["counters"];
        var idle = json[0]["timers"]["idle"];
        Assert.Equal(-1, (int)c["lost"]["currentValue"]);
        Assert.Equal(1, (int)c["deaths"]["currentValue"]);
        Assert.False((bool)idle["running"]);
        Assert.Equal(0, (float)idle["elapsedTime"]);
        // Five frames give .1 seconds, so each frame advances the timer by .02.
        Assert.Equal(.1, (float)json[0]["timers"]["run"]["elapsedTime"], 3);
    }

    [Fact]
    public void InputUnmappedAxisAndOneFrameMenu()
    {
        TestGame.Begin();
        var i = App.input;
        var seen = false;
        Host.Play(1, "Vertical");
        Assert.Equal(1, i.GetAxis(Axis.Vertical));
        // A held axis reads 1 but is not a button press.
        Assert.False(i.GetButtonDown(Axis.Vertical));
        // An Axis value that no action is mapped to reads 0.
        Assert.Equal(0, i.GetAxis((Axis)9));
        // The handler samples GetButtonDown while the Menu action fires, where it must be true;
        // three frames later it must be false again.
        i.menuAction.performed += _ => seen = i.GetButtonDown(Axis.Menu);
        Host.Play(3, "Menu");
        Assert.True(seen);
        Assert.False(i.GetButtonDown(Axis.Menu));
    }

    /// <summary>Walk snaps to minSpeed, drag stops at zero, a standing digger's feet snap to the floor.</summary>
    [Fact]
    public void DiggerBodyRules()
    {
        TestGame.Begin("Dig");
        var b = Object.FindObjectOfType<DiggerBody>();
        // A small walk input gives speed 1 in its sign, for -.3 as well as .3.
        b.Walk(.3f);
        Assert.Equal(1, b.velocity.x);
        b.velocity.x = 0;
        b.Walk(-.3f);
        Assert.Equal(-1, b.velocity.x);
        Host.Play(1);
        Assert.Equal(0, b.velocity.x);
        // One frame from y 3.2 must settle the feet on the floor at 3.5.
        b.transform.position = new Vector3(4.5f, 3.2f);
        Host.Play(1);
        Assert.Equal(3.5f, b.transform.position.y);
        // Drag of 150 against a velocity of 1.5 must stop at zero rather than push the velocity
        // negative.
        b.xDrag = 150;
        b.velocity.x = 1.5f;
        Host.Play(1);
        Assert.Equal(0, b.velocity.x);
    }

    /// <summary>The dash freezes, then launches along the input; another waits for the cooldown.</summary>
    [Fact]
    public void GhostDashAndCooldown()
    {
        TestGame.Begin("Do");
        var g = Object.FindObjectOfType<GhostBody>();
        Host.Play(10, "Horizontal");
        // Jump with Horizontal held starts the dash, which the next frame shows as IsDashing.
        Host.Play(1, "Horizontal", "Jump");
        Host.Play(1, "Horizontal");
        var x = g.transform.position.x;
        Assert.True(g.IsDashing);
        // For 12 frames the dash holds the ghost still, then it launches past x 5.
        Host.Play(12, "Horizontal");
        Assert.Equal(x, g.transform.position.x);
        Host.Play(20, "Horizontal");
        Assert.True(g.transform.position.x > 5);
        Assert.False(g.IsDashing);
        // A Jump right after the dash fails during the cooldown, and after 50 more frames a new
        // one succeeds.
        Host.Play(1, "Jump"); Host.Play(1);
        Assert.False(g.IsDashing);
        Assert.False(g.CanDash);
        Host.Play(50);
        Assert.True(g.CanDash);
        Host.Play(1, "Jump"); Host.Play(1);
        Assert.True(g.IsDashing);
    }

    /// <summary>One hopper at once, the next after the interval, no more than the cap; a loss restarts the interval.</summary>
    [Fact]
    public void SpawnerIntervalAndCap()
    {
        TestGame.Begin("Do");
        int Hoppers() => Object.FindObjectsOfType<HopperBehaviour>().Length;
        // Timeline: one hopper by frame 30, still one at 310, two by 340, and the count stays at 2
        // over 500 more frames.
        Host.Play(30);
        Assert.Equal(1, Hoppers());
        Host.Play(280);
        Assert.Equal(1, Hoppers());
        Host.Play(30);
        Assert.Equal(2, Hoppers());
        Host.Play(500);
        Assert.Equal(2, Hoppers());
        // After a loss, 340 frames must still show one hopper, and 50 more must bring back a
        // second.
        BoltNetwork.Destroy(Object.FindObjectOfType<HopperBehaviour>().gameObject);
        Host.Play(340);
        Assert.Equal(1, Hoppers());
        Host.Play(50);
        Assert.Equal(2, Hoppers());
    }

    /// <summary>The lava eases to its start with its box off, then rises by its curve each interval.</summary>
    [Fact]
    public void LavaStartAndRise()
    {
        TestGame.Begin("Do", 0);
        var lava = App.game.lava;
        var col = lava.GetComponent<BoxCollider2D>();
        Assert.False(col.enabled);
        // Plays single frames until the box turns on, capped at 200 so a box that never enables
        // fails the next assert instead of hanging.
        for (var n = 0; !col.enabled && n < 200; n++) Host.Play(1);
        Assert.Equal(-3f, lava.state.Height);
        Host.Play(50);
        // With precision 1 the height must round to -2.5 after 50 frames and to -1.5 after 100
        // more.
        Assert.Equal(-2.5, lava.state.Height, 1);
        Host.Play(100);
        Assert.Equal(-1.5, lava.state.Height, 1);
    }

    /// <summary>A death respawns the same character, once the lava is back at its start.</summary>
    [Fact]
    public void SwitchCharacterRespawnsTheGhost()
    {
        TestGame.Begin("Do");
        var old = Object.FindObjectOfType<GhostBehaviour>();
        Host.Play(100);
        SwitchCharacterEvent.Create().Send();
        GhostBehaviour g = null;
        float h = 0;
        // g is set only once, so h holds the lava height on the first frame a ghost is found after
        // the switch.
        Host.Play(150, new string[0], () => { if (!g && (g = Object.FindObjectOfType<GhostBehaviour>())) h = App.game.lava.state.Height; });
        Assert.True(old == null);
        Assert.Equal(-3, h, 1);
        Assert.Single(Object.FindObjectsOfType<GhostBehaviour>());
        Assert.Single(Object.FindObjectsOfType<BallBody>());
        Assert.Null(Object.FindObjectOfType<DiggerBehaviour>());
        Assert.Equal(new Vector3(2.5f, 3.5f), g.transform.position);
    }
}
