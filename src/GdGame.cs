/*
 * Runs a play session as a chain of levels. When the host loads the scene named game, it spawns a
 * character selector. StartGame then spawns the chosen character, spawns the lava for the digger
 * or in single player, and starts NextLevel. NextLevel swaps level prefabs, waits for their spawn
 * and checkpoint markers, and resets the lava and player. Between those swaps, Update sends a
 * network event when the digger reaches the checkpoint and kills it once the lava reaches the
 * checkpoint's height; block edits travel as network events whose handlers apply them to the
 * level's grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Bolt;

public enum PlayableCharacter
{
    None,
    Digger,
    Ghost
}

public class GdGame : MonoBehaviour
{
    public LavaPlane lava;
    public List<GameObject> levels;
    public PlayableCharacter playedCharacter;
    
    private GameObject playerObject;
    private int blockCount;
    private bool isRunning;
    /// <summary>
    /// Starts true so Update cannot send a level event before the first level is ready; NextLevel
    /// clears it once the player is placed.
    /// </summary>
    private bool triggeredLevel = true;

    /// <summary>
    /// Levels alternate between these two slots, 100 units apart on x, as chosen by
    /// GetNextLevelPos.
    /// </summary>
    private Vector3[] levelPos = {
        new Vector3(100 * 0, 0, 0),
        new Vector3(100 * 1, 0, 0),
    };
    
    private GameObject currentLevel;
    private GridController currentGridController;
    private int currentLevelIndex = 0;
    public Vector3 currentSpawnPosition;
    public Vector3 currentCheckpointPosition;

    /// <summary>
    /// True on the peer that owns the lava entity, or always in single player; only that peer
    /// removes hoppers and kills the digger.
    /// </summary>
    public bool ControlsNpc => lava.entity.IsOwner || BoltNetwork.IsSinglePlayer;
    
    public int BlockCount {
        get => blockCount;
        // Clamped to 0..3, so 5 is stored as 3 and -1 as 0; tiles decrement it when created and
        // increment it when destroyed.
        set => blockCount = Mathf.Clamp(value, 0, 3);
    }

    void Awake()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void Start()
    {
        App.telemetry.IncrementCounter("deaths");
        App.telemetry.DecrementCounter("deaths");

        App.telemetry.IncrementCounter("totalDigs");
        App.telemetry.DecrementCounter("totalDigs");

        App.telemetry.IncrementCounter("digsWhileFull");
        App.telemetry.DecrementCounter("digsWhileFull");
    }

    void Update()
    {
        if (!isRunning || playerObject == null || playedCharacter != PlayableCharacter.Digger) {
            return;
        }

        // Fires within 0.5 units of the checkpoint; the latch limits this to one event per level
        // until NextLevel rearms it.
        if ((playerObject.transform.position - currentCheckpointPosition).magnitude < 0.5f && !triggeredLevel) {
            triggeredLevel = true;
            NextLevelEvent.Create(ReliabilityModes.ReliableOrdered).Send();
        }

        // This compares the checkpoint's height, not the player's, with the lava, so the digger
        // dies wherever it is once the lava reaches the checkpoint.
        if (ControlsNpc && currentCheckpointPosition.y <= lava.transform.position.y) {
            playerObject.GetComponent<DiggerBehaviour>().Die();
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {

        // Only the hosting peer spawns the selector, and only in the scene named game.
        if (scene.name != "game" || !App.network.IsHosting) {
            Debug.Log("Not hosting or not game scene!");
            return;
        }

        // Disabling and re-enabling the network component runs its OnDisable and OnEnable
        // callbacks, if it defines them.
        App.network.enabled = false;
        App.network.enabled = true;

        var camPos = Camera.main.transform.position;
        // Zeroing z puts the selector on the 2D play plane at the camera's x and y.
        camPos.z = 0;
        var character = BoltNetwork.Instantiate(App.prefabs.characterSelector);

        character.transform.position = camPos;
        character.GetComponent<CharacterSelectionScreen>().entity.TakeControl();
    }

    public void StartGame(PlayableCharacter character)
    {
        App.telemetry.StartTimer("gameDuration");

        SpawnCharacter(character);
        
        if (playedCharacter == PlayableCharacter.Digger || BoltNetwork.IsSinglePlayer) {
            // GetNextLevelPos still sees index 0 here, so the lava spawns at the first level's
            // slot; taking control makes LavaPlane.ControlGained start easing it into place.
            var spawnLava = BoltNetwork.Instantiate(App.prefabs.lavaPlane, GetNextLevelPos(), Quaternion.identity);

            spawnLava.TakeControl();
            lava = spawnLava.GetComponent<LavaPlane>();
        }
        
        StartCoroutine(NextLevel());
    }

    private void SpawnCharacter(PlayableCharacter c)
    {
        playedCharacter = c;
        
        // Any value other than Digger, including None, selects the ghost prefab.
        var character = playedCharacter == PlayableCharacter.Digger
            ? App.prefabs.diggerCharacter
            : App.prefabs.ghostCharacter;

        // SafeDestroy removes only a copy this peer owns, so a character owned by another peer
        // stays.
        SafeDestroy(FindObjectOfType<GhostBehaviour>());
        SafeDestroy(FindObjectOfType<DiggerBehaviour>());

        var characterObject = BoltNetwork.Instantiate(character);
        characterObject.TakeControl();
        playerObject = characterObject.gameObject;
    }

    private void SafeDestroy(Bolt.EntityBehaviour m)
    {
        if (m == null) {
            return;
        }

        // Only the owning peer destroys a network entity; null, detached or remote entities are
        // left alone.
        if (m.entity.IsAttached && m.entity.IsOwner) {
            BoltNetwork.Destroy(m.gameObject);
        }
    }

    public IEnumerator NextLevel()
    {
        isRunning = false;
        blockCount = 0;
        
        if (currentLevel != null) {
            // Lowering the old level's virtual camera priority to 0 lets Cinemachine switch away
            // from it during the one second pause.
            currentLevel.GetComponentInChildren<CinemachineVirtualCamera>().Priority = 0;
        }
        
        yield return new WaitForSeconds(1f);
        
        if (currentLevel != null) {
            Destroy(currentLevel);
            currentGridController = null;

            if (ControlsNpc) {
                foreach (var hopper in FindObjectsOfType<HopperBehaviour>()) {
                    if (hopper.entity.IsAttached) {
                        BoltNetwork.Destroy(hopper.gameObject);
                    }
                }
            }
        }

        // Destroy takes effect only at the end of the frame, so this wait keeps the tag searches
        // below from finding the old level's markers.
        yield return new WaitForEndOfFrame();
        
        // With 3 levels, indices 0, 1 and 2 load at x 0, 100 and 0, and the fourth call ends the
        // game.
        if (currentLevelIndex == levels.Count) {
            GameEnd();
            
            yield break;
        }
        
        currentLevel = Instantiate(levels[currentLevelIndex], GetNextLevelPos(), Quaternion.identity);
        currentGridController = currentLevel.GetComponent<GridController>();

        currentLevelIndex++;

        var spawnPosition = GameObject.FindWithTag("SpawnPosition");
        var checkpoint = GameObject.FindWithTag("Checkpoint");
        
        // WaitUntil reruns this every frame until both tagged markers of the new level exist.
        var waitLevelLoaded = new WaitUntil(() =>
        {
            if (spawnPosition != null && checkpoint != null) {
                return true;
            }
            
            spawnPosition = GameObject.FindWithTag("SpawnPosition");
            checkpoint = GameObject.FindWithTag("Checkpoint");

            return false;
        });
        
        yield return waitLevelLoaded;
        
        currentSpawnPosition = spawnPosition.transform.position;
        currentCheckpointPosition = checkpoint.transform.position;
        
        // The lava is reset before the player moves to the spawn and before the checkpoint test is
        // rearmed.
        yield return ResetLevel();
        playerObject.GetComponent<IResettable>().Reset(currentSpawnPosition);
        
        isRunning = true;
        triggeredLevel = false;
    }

    private void GameEnd()
    {
        isRunning = false;

        // Errors from destroying the player or lava are swallowed so the end effect and telemetry
        // below still run.
        try {
            if (playerObject != null) {
                BoltNetwork.Destroy(playerObject);
            }

            if (lava != null) {
                BoltNetwork.Destroy(lava.gameObject);
            }
        }
        catch {
            // ignored
        }
        
        var pos = FindObjectOfType<Camera>().transform.position;
        pos.z = 0;

        Instantiate(App.prefabs.endGameEffect, pos, Quaternion.identity);

        App.telemetry.StopTimer("gameDuration");
        App.telemetry.Dump("game-end");
    }

    private Vector3 GetNextLevelPos()
    {
        return levelPos[currentLevelIndex % levelPos.Length];
    }
    
    /// <summary>
    /// Only the lava owner moves the lava back; other peers return at once and pick up the height
    /// through replicated state.
    /// </summary>
    private IEnumerator ResetLevel()
    {
        if (!lava.entity.IsOwner) {
            yield break;
        }
        
        yield return lava.InitialPosition();
    }

    public float GetLavaLevel()
    {
        return lava.transform.position.y;
    }

    public Vector3 GetTilePositionAt(Vector3 worldPos)
    {
        // Snaps to the centre of the unit cell that contains the point: (2.7, -0.2) gives (2.5,
        // -0.5).
        return new Vector3(Mathf.Floor(worldPos.x) + 0.5f, Mathf.Floor(worldPos.y) + 0.5f, 0);
    }

    public void RemoveBlock(Direction direction, Vector3 position)
    {
        // The grid is not changed here; the position, and the direction cast to an int, travel in
        // a network event.
        var evnt = BlockRemoveEvent.Create();
        evnt.BlockPosition = position;
        evnt.Direction = (int) direction;
        evnt.Send();
    }

    public void AddBlock(Direction direction, Vector3 position, BlockType type)
    {
        var evnt = BlockAddEvent.Create();
        evnt.BlockPosition = position;
        evnt.BlockType = (int) type;
        evnt.Direction = (int) direction;
        evnt.Send();
    }

    public void HandleBlockRemoveEvent(Direction dir, Vector3 pos)
    {
        // The removal result goes to both characters so each can react to whether the tile stayed.
        var tileStayed = currentGridController.TryToRemoveBlock(pos, dir);

        var ghost = FindObjectOfType<GhostBehaviour>();
        var digger = FindObjectOfType<DiggerBehaviour>();

        if (ghost != null) ghost.Tilt(tileStayed);
        if (digger != null) digger.Slash(dir, tileStayed);
    }

    public void HandleBlockAddEvent(Direction dir, Vector3 pos, BlockType type)
    {
        currentGridController.TryToCreateBlock(pos, type, dir);
    }

    /// <summary>
    /// Counts a death and removes this peer's character. It then waits for the lava reset on the
    /// owner, or two seconds on other peers, and respawns the same kind of character at the current
    /// spawn.
    /// </summary>
    public IEnumerator HandleSwitchCharacterEvent()
    {
        App.telemetry.IncrementCounter("deaths");

        if (playerObject != null) {
            SafeDestroy(playerObject.GetComponent<Bolt.EntityBehaviour>());
        }

        if (lava.entity.IsOwner) {
            yield return ResetLevel();
        }
        else {
            yield return new WaitForSeconds(2f);
        }


        // Maps Digger to Digger and anything else to Ghost, so the player keeps the same
        // character.
        SpawnCharacter(playedCharacter == PlayableCharacter.Digger ? PlayableCharacter.Digger : PlayableCharacter.Ghost);
        playerObject.GetComponent<IResettable>().Reset(currentSpawnPosition);
    }
}
