// The start's engine part, in place of Unity's editor assets: the scenes _preload, lobby and game,
// the prefab templates, the tiles and the levels (from the text maps below), the frames and input.
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public static class Host
{
    /// <summary>
    /// Holds the name of each Axis member; Play zeroes each of these in Engine.input before it
    /// applies a line's inputs, so an input not named on a line reads 0 rather than keeping the
    /// previous line's value.
    /// </summary>
    public static readonly string[] Axes = Enum.GetNames(typeof(Axis));

    /// <summary>S sand, # stone, P spawn, C checkpoint, K hidden checkpoint, H hopper spawner.</summary>
    public static readonly string[][] Levels = {
        new[] {
            "####################",
            "#..................#",
            "#..................#",
            "#.........H........#",
            "#..................#",
            "#.P.....S...#..C...#",
            "#SSSSSSSSSSSSSSSSSS#",
            "#SSSSSSSSSSSSSSSSSS#",
            "####################",
        },
        new[] {
            "####################",
            "#..................#",
            "#..................#",
            "#.....H............#",
            "#..............K...#",
            "#.P.......S........#",
            "#SSSSSSSSSSSSSSSSSS#",
            "#SSSSSSSSSSSSSSSSSS#",
            "####################",
        },
    };

    /// <summary>Resets the world, makes the templates and scenes, and starts scene 0.</summary>
    public static void Boot()
    {
        Engine.Reset();
        Engine.RegisterScene("_preload", Preload);
        Engine.RegisterScene("lobby", Lobby);
        Engine.RegisterScene("game", Game);
        // Scene 0 is loaded only after all three builders are registered, so the scene at that
        // index already has its builder when it loads.
        SceneManager.LoadScene(0);
    }

    /// <summary>Runs that many frames holding the named inputs (Name or Name=value); the others read 0.</summary>
    public static void Play(int frames, string[] inputs, Action afterFrame = null)
    {
        // All axes are cleared first, then the named inputs are set. For example, "Horizontal=-1
        // Jump" sets Horizontal to -1 and Jump to 1, and leaves Vertical, Dig and the rest at 0
        // for every frame of this call.
        foreach (var axis in Axes) Engine.input[axis] = 0;
        foreach (var input in inputs) {
            var parts = input.Split('=');
            // The name is the text before the first '=' and the value is the text after it;
            // anything after a second '=' is dropped. The value is parsed with the invariant
            // culture, so "0.5" means one half on any machine. A bare name reads 1, and a value
            // that isn't a number makes float.Parse throw.
            Engine.input[parts[0]] = parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 1;
        }
        // Stops early once Engine.Running turns false, so afterFrame runs once for each frame that
        // was actually stepped. A frame count of 0 or less steps nothing, though the inputs are
        // still set.
        for (var i = 0; i < frames && Engine.Running; i++) {
            Engine.Step();
            afterFrame?.Invoke();
        }
    }

    /// <summary>
    /// Lets callers with no per-frame callback list the inputs inline, as in Play(50,
    /// "Horizontal=1").
    /// </summary>
    public static void Play(int frames, params string[] inputs) => Play(frames, inputs, null);

    /// <summary>Time, scene, the local player's character and position, BlockCount and the lava's height.</summary>
    public static string Status()
    {
        var game = App.game;
        // The ternary binds looser than ??, so with a game the player is the first DiggerBehaviour
        // found, or else the first GhostBehaviour. The cast to Component lets ?? join the two
        // types. With no game the player is null.
        var player = game == null ? null : (Component)UnityEngine.Object.FindObjectOfType<DiggerBehaviour>() ?? UnityEngine.Object.FindObjectOfType<GhostBehaviour>();
        // Uses the invariant culture so times print with a dot. Each missing part prints as "-": a
        // Unity object that is null or destroyed tests false.
        return FormattableString.Invariant(
            $"t={Time.time:F2} scene={SceneManager.GetActiveScene().name} player={game?.playedCharacter} pos={(player ? player.transform.position.ToString() : "-")} blocks={game?.BlockCount} lava={(game != null && game.lava ? game.lava.transform.position.y.ToString("F2") : "-")}");
    }

    private static GameObject Child(GameObject parent, string name, float x = 0, float y = 0)
    {
        // The child takes its parent's layer, so parts of a character template share its layer
        // unless it is set again, as the shovel's blade is.
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Adds the component and runs the optional setter on it before returning it, so a template's
    /// fields can be filled in the same call.
    /// </summary>
    private static T Add<T>(GameObject go, Action<T> set = null) where T : Component, new()
    {
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    /// <summary>
    /// An effect template plays as soon as it is created and has its destroyAfter set to the given
    /// seconds. When a layer name is given, it replaces the layer the template was made with.
    /// </summary>
    private static GameObject Effect(string name, float seconds, string layer = null)
    {
        var go = Engine.Template(name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        Add<ParticleSystem>(go, p => { p.playOnAwake = true; p.destroyAfter = seconds; });
        return go;
    }

    /// <summary>
    /// Each tile kind pairs a template object with a DiggerForegroundTile asset that points to it
    /// through m_Prefab. The template is tagged Block and has a collider and a sprite. isDiggable
    /// is the only thing here that separates a diggable tile from a fixed one.
    /// </summary>
    private static DiggerForegroundTile Tile(string name, bool diggable, string layer)
    {
        var go = Engine.Template(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.tag = "Block";
        Add<TileBehaviour>(go);
        Add<BoxCollider2D>(go);
        Add<SpriteRenderer>(go);
        var tile = ScriptableObject.CreateInstance<DiggerForegroundTile>();
        tile.name = name;
        tile.m_Prefab = go;
        tile.isDiggable = diggable;
        return tile;
    }

    /// <summary>
    /// Builds each template and stores it on the prefab manager that Preload passes in.
    /// </summary>
    private static void Templates(GdPrefabManager p)
    {
        var characters = LayerMask.NameToLayer("Characters");

        p.characterSelector = Engine.Template("CharacterSelector");
        Add<BoltEntity>(p.characterSelector);
        Add<CharacterSelectionScreen>(p.characterSelector);

        p.diggerCharacter = Engine.Template("Digger");
        p.diggerCharacter.layer = characters;
        Add<BoltEntity>(p.diggerCharacter);
        Add<DiggerBehaviour>(p.diggerCharacter);
        // DiggerBehaviour requires a DiggerBody and looks it up in Awake, and it finds its
        // ShovelThrower among its children. So the body goes on the root and the thrower goes on
        // the Shovel child.
        Add<DiggerBody>(p.diggerCharacter, b => { b.maxSpeed = 5; b.minSpeed = 1; b.jumpForce = 12; b.walkForce = 1.5f; b.xDrag = 20; });
        Add<SpriteRenderer>(p.diggerCharacter);
        // The shovel sits left of the centre. That is the side a digger faces at scale 1, because
        // DiggerBehaviour digs toward Vector2.left times scale.x when there is no input.
        var hand = Child(p.diggerCharacter, "Shovel", -0.3f, 0.1f);
        Add<SpriteRenderer>(hand);
        Add<ShovelThrower>(hand, s => s.shootForce = 8);

        p.ghostCharacter = Engine.Template("Ghost");
        p.ghostCharacter.layer = characters;
        Add<BoltEntity>(p.ghostCharacter);
        Add<GhostBehaviour>(p.ghostCharacter);
        Add<GhostBody>(p.ghostCharacter, b => { b.maxSpeed = 5; b.moveForce = 1; b.dragMax = 10; b.gravityScale = 1; b.dashCooldown = 1.5f; b.dashSpeed = 15; });
        var ghostSprite = Child(p.ghostCharacter, "GhostSprite");
        Add<SpriteRenderer>(ghostSprite);
        Add<Animator>(ghostSprite);
        Child(p.ghostCharacter, "Body Light");
        Child(p.ghostCharacter, "Direction Light");
        Add<SpriteRenderer>(Child(p.ghostCharacter, "GhostBlockHelper"));
        Add<ParticleSystem>(Child(p.ghostCharacter, "dashEffect"));
        Add<ParticleSystem>(Child(p.ghostCharacter, "sweat"));

        p.ball = Engine.Template("Ball");
        // These feed BallBody.Simulate. Once the ball is more than 2.5 units from the ghost, it is
        // put back at 2.5 and the ghost is pulled by 3 times the excess. For example, 0.5 units
        // over gives a pull of 1.5.
        Add<BallBody>(p.ball, b => { b.chainLength = 2.5f; b.drag = 2; b.pullStrength = 3; });
        Add<SpriteRenderer>(p.ball);

        p.shovelProjectile = Engine.Template("ShovelProjectile");
        Add<BoltEntity>(p.shovelProjectile);
        Add<ShovelProjectile>(p.shovelProjectile, s => { s.straightSprite = new Sprite(); s.diagonalSprite = new Sprite(); });
        Add<Rigidbody2D>(p.shovelProjectile);
        Add<SpriteRenderer>(Child(p.shovelProjectile, "Sprite"));
        var blade = Child(p.shovelProjectile, "Collider");
        // Set after Child has copied the projectile's layer, so only this blade collider is on
        // Ignore Raycast.
        blade.layer = LayerMask.NameToLayer("Ignore Raycast");
        Add<BoxCollider2D>(blade, b => b.size = new Vector2(0.5f, 0.5f));

        p.hopper = Engine.Template("Hopper");
        p.hopper.tag = "Enemy";
        p.hopper.layer = LayerMask.NameToLayer("Enemies");
        Add<BoltEntity>(p.hopper);
        Add<HopperBehaviour>(p.hopper, h => { h.walkForce = 5; h.jumpForce = 7; h.maxSpeed = 2; });
        Add<Rigidbody2D>(p.hopper);
        Add<BoxCollider2D>(p.hopper, b => b.size = new Vector2(0.8f, 0.8f));
        Add<Animator>(p.hopper);
        var hopperSprite = Child(p.hopper, "HopperSprite");
        Add<SpriteRenderer>(hopperSprite);
        Add<SpriteRenderer>(Child(hopperSprite, "helmet"));

        p.lavaPlane = Engine.Template("LavaPlane");
        // DiggerBehaviour treats Water as its lava mask, so a digger within 0.5 of this plane's
        // collider dies.
        p.lavaPlane.layer = LayerMask.NameToLayer("Water");
        Add<BoltEntity>(p.lavaPlane);
        Add<LavaPlane>(p.lavaPlane, l => {
            l.shakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            l.shakeFactor = 2f;
            l.riseCurve = AnimationCurve.Linear(0, 0, 1, 1);
            l.riseInterval = 2;
            l.startHeightOffset = -3;
            l.maxActivity = 50;
            l.minActivity = 10;
        });
        // The trigger is 20 high and shifted 10 down, so it spans from the plane's own height to
        // 20 below it. Its 60-unit width is centred on the plane.
        Add<BoxCollider2D>(p.lavaPlane, b => { b.isTrigger = true; b.size = new Vector2(60, 20); b.offset = new Vector2(0, -10); });
        var lava = Child(p.lavaPlane, "Lava");
        foreach (var emitter in new[] { "Bubbles", "EmbersBack", "EmbersFront" }) Add<ParticleSystem>(Child(lava, emitter));

        p.digEffect = Effect("DigEffect", 0.5f);
        p.diggerDrownEffect = Effect("DiggerDrownEffect", 1);
        p.enemyDeathEffect = Effect("EnemyDeathEffect", 0.5f);
        p.collectEffect = Effect("CollectEffect", 0.5f);
        p.hopperPop = Effect("HopperPop", 0.5f);
        p.slashEffect = Effect("SlashEffect", 0.2f, "Ignore Raycast");
        Add<Slash>(p.slashEffect);
        Add<BoxCollider2D>(p.slashEffect);
        p.tiltEffect = Effect("TiltEffect", 0.3f);
        p.endGameEffect = Effect("EndGameEffect", 0);

        var bat = Engine.Template("Bat");
        Add<BoltEntity>(bat);
        // The bat is not a manager field. It is registered under BoltPrefabs.BatEnemy so that
        // BoltNetwork.Instantiate can find it by prefab id.
        BoltNetwork.RegisterPrefab(BoltPrefabs.BatEnemy, bat);

        // The checkpoint tile cannot be dug; the ghost's block can. Both sit on Terrain.
        p.LevelCheckpoint = Tile("LevelCheckpoint", false, "Terrain");
        p.GhostBlock = Tile("GhostBlock", true, "Terrain");
    }

    private static GameObject Level(string[] map, TileBase sand, TileBase stone)
    {
        var level = Engine.Template("Level");
        Add<Grid>(level);
        Add<GridController>(level);
        var foreground = Add<Tilemap>(Child(level, "foreground"));
        Add<Tilemap>(Child(level, "overlays"));
        // The virtual camera is placed at the map's centre. For example, a 20-by-9 map puts it at
        // (10, 4.5).
        Add<CinemachineVirtualCamera>(Child(level, "Camera", map[0].Length / 2f, map.Length / 2f));
        for (var row = 0; row < map.Length; row++) {
            for (var x = 0; x < map[row].Length; x++) {
                // Flips the rows so the first string is the top of the level. In a 9-row map, row
                // 0 becomes cell y 8 and the last row becomes y 0.
                var cell = new Vector3Int(x, map.Length - 1 - row, 0);
                // Markers sit at the centre of their cell. For example, the P in column 2 of row 5
                // of a 9-row map has cell y = 9 - 1 - 5 = 3 and lands at (2.5, 3.5).
                float cx = x + 0.5f, cy = cell.y + 0.5f;
                // '.' and any other character not listed leave the cell empty.
                switch (map[row][x]) {
                    case 'S': foreground.SetTile(cell, sand); break;
                    case '#': foreground.SetTile(cell, stone); break;
                    case 'P': Child(level, "SpawnPosition", cx, cy).tag = "SpawnPosition"; break;
                    case 'C': Child(level, "Checkpoint", cx, cy).tag = "Checkpoint"; break;
                    // A hidden checkpoint gets the same tag as a plain one, so only its name tells
                    // them apart.
                    case 'K': Child(level, "HiddenCheckpoint", cx, cy).tag = "Checkpoint"; break;
                    case 'H':
                        var spawner = Child(level, "HopperSpawner", cx, cy);
                        Add<BoltEntity>(spawner);
                        // Sets the spawner to an interval of 6 and a limit of 2 hoppers.
                        Add<HopperSpawner>(spawner, h => { h.spawnInterval = 6; h.maxHoppers = 2; });
                        Add<Animator>(spawner, a => a.stateName = "HopperSpawnerIdle");
                        break;
                }
            }
        }
        return level;
    }

    private static void Preload()
    {
        // The _preload scene builds the _app object that carries App and the Gd components. It
        // then builds all templates and levels on it.
        var app = new GameObject("_app");
        Add<App>(app);
        Add<GdNetwork>(app);
        Add<GdSfx>(app);
        Add<GdInput>(app, i => {
            i.lookAction = new InputAction(nameof(Axis.Vertical));
            i.runAction = new InputAction(nameof(Axis.Horizontal));
            i.jumpAction = new InputAction(nameof(Axis.Jump));
            i.digAction = new InputAction(nameof(Axis.Dig));
            i.throwAction = new InputAction(nameof(Axis.Throw));
            i.doAction = new InputAction(nameof(Axis.Do));
            i.menuAction = new InputAction(nameof(Axis.Menu));
        });
        Add<GdTelemetry>(app);
        var game = Add<GdGame>(app);
        Templates(Add<GdPrefabManager>(app));
        // Sand goes on Terrain and stone on Default, and only sand is diggable, so the two tiles
        // differ in both their layer and their diggability.
        TileBase sand = Tile("Sand", true, "Terrain"), stone = Tile("Stone", false, "Default");
        // Each text map becomes one level template, and game.levels keeps the maps' order. All
        // levels share the same two tile assets.
        game.levels = Levels.Select(map => Level(map, sand, stone)).ToList();
    }

    private static void Lobby()
    {
        new GameObject("Controls");
        new GameObject("HourGlass");
        new GameObject("one");
        new GameObject("two");
        // Apart from this cube with InputTest and a MeshRenderer, the lobby's objects are bare
        // named objects.
        var cube = new GameObject("InputTest");
        Add<MeshRenderer>(cube);
        Add<InputTest>(cube);
    }

    private static void Game()
    {
        var rig = new GameObject("CameraRig");
        Add<CinemachineBrain>(rig);
        var camera = Child(rig, "Main Camera", 0, 0);
        // Sets the camera 10 units back on z and tags it MainCamera. CameraShaker overwrites only
        // x and y of this local position, so z stays at -10.
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.tag = "MainCamera";
        Add<Camera>(camera);
        Add<CameraShaker>(camera);
        var inventory = new GameObject("Inventory");
        Add<Inventory>(inventory);
        // Makes three children named block1, block2 and block3 under Inventory.
        for (var i = 1; i <= 3; i++) Child(inventory, "block" + i);
    }
}
