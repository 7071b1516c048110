/*
 * Plays the game frame by frame through Host with scripted inputs, as the Digger in single player,
 * and checks what each job leaves in the scene: menus, scene loads, movement, digging, the shovel
 * throw, inventory icons and telemetry. Run turns a compact script into Host.Play calls, and Boot
 * starts level 1 and returns the DiggerBehaviour it finds. Most tests begin with Boot, then
 * alternate Play or Run with assertions on positions, tiles and objects found by name, tag or
 * type.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 2, 3, 5-9 and 13, played as the Digger in single player.</summary>
public class DiggerJobTests
{
    /// <summary>Plays "FRAMES [inputs]" lines separated by ';', as example/single.txt does.</summary>
    private static void Run(string script)
    {
        // Each ';' part becomes one Play call: "80 Horizontal;5 Dig" plays 80 frames with
        // Horizontal and then 5 with Dig, and a bare "10" passes an empty input array. An empty
        // part, such as one left by a trailing ';', makes int.Parse throw.
        foreach (var w in script.Split(';').Select(l => l.Split(' ')))
            Host.Play(int.Parse(w[0]), w.Skip(1).ToArray());
    }

    /// <summary>Boots to level 1 as the Digger; after runs each frame of level 1's coming in.</summary>
    private static DiggerBehaviour Boot(System.Action after = null)
    {
        TestGame.Begin("Dig", 100, after);
        // Gives null when no DiggerBehaviour is found, so a failed boot only shows up later as a
        // NullReferenceException in the test.
        return Object.FindObjectOfType<DiggerBehaviour>();
    }

    [Fact]
    public void MenuQuits()
    {
        Boot();
        Host.Play(1, "Menu");
        Assert.False(Engine.Running);
        Assert.False(Application.isPlaying);
    }

    [Fact]
    public void LobbySinglePlayer()
    {
        Host.Boot();
        GameObject hourglass = null;
        // The handler runs on every scene load, but ??= keeps the first non-null result, so
        // hourglass is the object from the first loaded scene that has one.
        SceneManager.sceneLoaded += (scene, mode) => hourglass ??= GameObject.Find("HourGlass");
        Host.Play(2);
        var controls = GameObject.Find("Controls");
        Assert.False(hourglass.activeSelf);
        Host.Play(1, "Dig");
        Assert.False(controls.activeSelf);
        Assert.True(hourglass.activeSelf);
        Host.Play(5);
        Assert.True(BoltNetwork.IsSinglePlayer);
        Assert.Equal("game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CharacterSelection()
    {
        TestGame.Begin();
        Assert.NotNull(Object.FindObjectOfType<CharacterSelectionScreen>());
        Assert.Null(Object.FindObjectOfType<DiggerBehaviour>());
        Host.Play(5, "Dig");
        Assert.Equal(PlayableCharacter.Digger, App.game.playedCharacter);
        Assert.NotNull(Object.FindObjectOfType<DiggerBehaviour>());
        Assert.True(App.game.lava.entity.IsOwner);
        Host.Play(100);
        Assert.NotNull(Object.FindObjectOfType<GridController>());
        Assert.NotNull(GameObject.FindWithTag("SpawnPosition"));
    }

    [Fact]
    public void Levels()
    {
        var lowest = 0f;
        // lowest starts at 0, so it records the lava's height only once that height goes below 0;
        // the check expects about -3, to one decimal place.
        var digger = Boot(() => lowest = Mathf.Min(lowest, App.game.lava.transform.position.y));
        Assert.Equal(GameObject.FindWithTag("SpawnPosition").transform.position, digger.transform.position);
        Assert.Equal(-3f, lowest, 1);
        Run("10 Horizontal;5 Throw;30;60 Horizontal;5 Dig;10;40 Horizontal;1 Horizontal Jump;50 Horizontal;120");
        Assert.Equal(100f, Object.FindObjectOfType<GridController>().transform.position.x);
        Assert.Equal(new Vector3(102.5f, 3.5f, 0), digger.transform.position);
        Run("70 Horizontal;5 Dig;10;40 Horizontal;1 Horizontal Jump;20 Horizontal;100");
        // digger == null goes through UnityEngine.Object's overloaded ==, which is true once the
        // digger has been destroyed.
        Assert.True(digger == null && App.game.lava == null);
        Assert.NotNull(GameObject.Find("EndGameEffect(Clone)"));
        // The private instance field "container" is read by reflection; if that field is renamed,
        // GetField gives null and GetValue throws, so the test fails.
        var telemetry = typeof(GdTelemetry).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Contains("\"gameDuration\":{\"running\":false", JsonConvert.SerializeObject(telemetry.GetValue(App.telemetry)));
    }

    [Fact]
    public void DiggerMoves()
    {
        var digger = Boot();
        var body = digger.GetComponent<DiggerBody>();
        float x = digger.transform.position.x, step = 0;
        // step keeps the largest x change between calls over the 20 frames. It must equal maxSpeed
        // × fixedDeltaTime to 4 decimals, so the fastest frame moved exactly as far as top speed
        // allows.
        Host.Play(20, new[] { "Horizontal" }, () => {
            step = Mathf.Max(step, digger.transform.position.x - x);
            x = digger.transform.position.x;
        });
        Assert.True(x > 4 && body.velocity.x > 0);
        Assert.Equal(body.maxSpeed * Time.fixedDeltaTime, step, 4);
        Host.Play(15);
        // Fifteen frames without input must bring the horizontal velocity exactly to 0, not just
        // close to it.
        Assert.Equal(0, body.velocity.x);
        float top = 0;
        Host.Play(1, "Jump");
        Host.Play(60, new string[0], () => top = Mathf.Max(top, digger.transform.position.y));
        Assert.True(top > 4.5f);
        Assert.Equal(3.5f, digger.transform.position.y);
        Host.Play(60, "Horizontal");
        Assert.InRange(digger.transform.position.x, 7.5f, 7.75f);
    }

    [Fact]
    public void Digging()
    {
        var digger = Boot();
        var foreground = Object.FindObjectOfType<GridController>().transform.Find("foreground").GetComponent<Tilemap>();
        Run("80 Horizontal;5 Dig");
        Assert.False(foreground.HasTile(new Vector3Int(8, 3, 0)));
        Assert.Equal(1, App.game.BlockCount);
        Assert.NotNull(GameObject.Find("DigEffect(Clone)"));
        Run("10;60 Horizontal;10");
        // x is taken just before the dig, so the push-back is measured over those 5 frames alone.
        var x = digger.transform.position.x;
        Host.Play(5, "Dig");
        Assert.True(foreground.HasTile(new Vector3Int(12, 3, 0)));
        Assert.NotNull(GameObject.Find("TiltEffect(Clone)"));
        Assert.True(digger.transform.position.x < x - 0.1f);
    }

    [Fact]
    public void Shovel()
    {
        var digger = Boot();
        var hand = digger.GetComponentInChildren<ShovelThrower>().GetComponent<SpriteRenderer>();
        Run("10 Horizontal;1 Throw;1");
        var shovel = Object.FindObjectOfType<ShovelProjectile>();
        var start = shovel.transform.position;
        Assert.False(hand.enabled);
        Host.Play(30);
        Assert.True(shovel.state.Collided);
        Assert.True(shovel.transform.position.x > start.x + 1);
        Assert.Equal(LayerMask.NameToLayer("Collectible"), shovel.transform.Find("Collider").gameObject.layer);
        Host.Play(60, "Horizontal");
        // The overloaded == makes this hold once the projectile has been destroyed.
        Assert.True(shovel == null);
        Assert.True(hand.enabled);
    }

    [Fact]
    public void Inventory()
    {
        Boot();
        var inventory = GameObject.Find("Inventory").transform;
        // Reads block1, block2 and block3 in that order, as direct children of Inventory, so each
        // expected array lists icon 1 first; a missing child makes Find give null and the read
        // throw.
        bool[] Icons() => new[] { 1, 2, 3 }.Select(i => inventory.Find("block" + i).gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { false, false, false }, Icons());
        Run("80 Horizontal;5 Dig");
        Assert.Equal(1, App.game.BlockCount);
        Assert.Equal(new[] { true, false, false }, Icons());
    }
}
