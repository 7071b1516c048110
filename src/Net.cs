/*
 * Sets up sessions with Photon Bolt and passes Bolt events on to the game. Each time the lobby
 * scene loads, Bolt is shut down and GameStart waits for a button: Dig starts single-player and Do
 * starts multiplayer. Multiplayer joins the first advertised session that carries a
 * SessionInfoProtocolToken. If none appears, it restarts as server, creates a session and loads
 * the game once a client connects.
 */
using UnityEngine;
using System.Collections;
using Bolt;
using UdpKit;
using Bolt.Matchmaking;
using UdpKit.Platform.Photon;
using System.Collections.Generic;
using System;
using Bolt.Utils;
using System.Linq;
using UnityEngine.SceneManagement;

public class GdNetwork : GlobalEventListener
{
    SessionInfoProtocolToken gameProperties;
    private Guid SessionGuid;
    /// <summary>
    /// This is true for both a multiplayer server and single-player mode, whereas isServer is set
    /// only on the multiplayer host path.
    /// </summary>
    public bool IsHosting => BoltNetwork.IsRunning && (BoltNetwork.IsServer || BoltNetwork.IsSinglePlayer);
    public bool isServer;
    GameObject controls;
    GameObject hourglass;
    GameObject one;
    GameObject two;
    void Awake()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void Start()
    {
        controls = GameObject.Find("Controls");
        hourglass = GameObject.Find("HourGlass");
        one = GameObject.Find("one");
        two = GameObject.Find("two");
        one?.SetActive(false);
        two?.SetActive(false);
        hourglass?.SetActive(false);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("scene "+scene.name+ " loaded");
        if (scene.name != "lobby")
            return;
        // Any running Bolt session is stopped first, so the launch chosen in GameStart begins from
        // a stopped network.
        BoltNetwork.ShutdownImmediate();
        StartCoroutine(GameStart());
    }
    public override void BoltStartBegin()
    {
        // Bolt must know the token class before SessionInfoProtocolToken can travel as session
        // metadata.
        BoltNetwork.RegisterTokenClass<SessionInfoProtocolToken>();
    }

    private void SetupGameProperties()
    {
        gameProperties = new SessionInfoProtocolToken
        {
            IsRunning = false,
            PlayerData = new List<PlayerPrematchData>()
        };
        gameProperties.PlayerData.Add(new PlayerPrematchData
        {
            SelectedCharacter = PlayableCharacter.None
        });
    }
    
    IEnumerator GameStart()
    {
        yield return new WaitForEndOfFrame();
        var playMode = PlayMode.Single;
        // This is polled each frame, and Do is checked first, so multiplayer wins if both buttons
        // are pressed in the same frame.
        yield return new WaitUntil(() =>
        {
            if (App.input.GetButtonDown(Axis.Do))
            {
                playMode = PlayMode.Multi;
                return true; 
            }
            if (App.input.GetButtonDown(Axis.Dig))
                return true;
            return false;
        });
        controls.SetActive(false);
        hourglass.SetActive(true);
        switch (playMode)
        {
            case PlayMode.Single: yield return StartSinglePlayer(); break;
            case PlayMode.Multi: yield return StartMultiPlayer(); break;
        }
    }


    public IEnumerator StartSinglePlayer()
    {
        BoltLauncher.StartSinglePlayer();
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsSinglePlayer);
        SceneManager.LoadScene("game");
    }

    IEnumerator StartMultiPlayer()
    {
        int connectAttempts = 1;
        int maxConnectAttempts = 5;
        BoltLauncher.StartClient();
        yield return new WaitForSeconds(1f);
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsClient);
        // Polls at most five times at one-second intervals: connectAttempts climbs from 1 to 6, so
        // with the earlier wait a client searches for about six seconds after startup.
        while (connectAttempts <= maxConnectAttempts && BoltNetwork.SessionList.Count == 0)
        {
            connectAttempts++;
            yield return new WaitForSeconds(1f);
        }

        foreach (var kvp in BoltNetwork.SessionList)
        {
            if (kvp.Value is PhotonSession photonSession)
            {
                if (photonSession.GetProtocolToken() is SessionInfoProtocolToken s)
                {
                    SessionGuid = s.CreatorGuid;
                    // Sessions without a SessionInfoProtocolToken are skipped. The first matching
                    // one is joined and the coroutine ends before the server fallback.
                    SceneManager.LoadScene("game");
                    BoltMatchmaking.JoinSession(kvp.Value);
                    yield break;
                }
            }
        }

        // Reached only when no usable session was found: the client is shut down, and the server
        // launch waits until Bolt has fully stopped.
        BoltNetwork.ShutdownImmediate();
        yield return new WaitUntil(() => !BoltNetwork.IsRunning);
        SetupGameProperties();
        BoltLauncher.StartServer();
        yield return new WaitUntil(() => BoltNetwork.IsRunning && BoltNetwork.IsServer);
        isServer = true;
        SessionGuid = App.clientGuid;
        // The session ID is this app's client GUID, the same value stored in SessionGuid.
        BoltMatchmaking.CreateSession(sessionID: SessionGuid.ToString(), token: gameProperties);
        // While the host waits, one is shown, then two once the first client connects, and the
        // game scene loads a second later.
        one.SetActive(true);
        yield return new WaitUntil(() => BoltNetwork.Clients.Any());
        two.SetActive(true);
        yield return new WaitForSeconds(1f);
        SceneManager.LoadScene("game");
    }

    public override void OnEvent(BlockAddEvent evt)
    {
        // Events carry enum values as integers, which are cast back to Direction and BlockType
        // before reaching the game.
        App.game.HandleBlockAddEvent(
            (Direction)evt.Direction,
            evt.BlockPosition,
            (BlockType)evt.BlockType);
    }

    public override void OnEvent(BlockRemoveEvent evt)
    {
        App.game.HandleBlockRemoveEvent(
            (Direction)evt.Direction,
            evt.BlockPosition);
    }

    public override void OnEvent(NextLevelEvent evt)
    {
        App.game.StartCoroutine(App.game.NextLevel());
    }

    public override void OnEvent(SwitchCharacterEvent evt)
    {
        StartCoroutine(App.game.HandleSwitchCharacterEvent());
    }
}

public class SessionInfoProtocolToken : IProtocolToken
{
    public bool IsRunning;
    public Guid CreatorGuid;
    public List<PlayerPrematchData> PlayerData;

    /// <summary>
    /// Read must consume fields in the order Write emits them: running flag, creator GUID, a
    /// one-byte player count, then one int per selected character.
    /// </summary>
    public void Read(UdpPacket packet)
    {
        IsRunning = packet.ReadBool();
        CreatorGuid = packet.ReadGuid();
        var playerCount = packet.ReadByte();
        PlayerData = new List<PlayerPrematchData>(playerCount);
        for (int i = 0; i < playerCount; i++)
        {
            PlayerData.Add(new PlayerPrematchData
            {
                SelectedCharacter = (PlayableCharacter)packet.ReadInt(),
            });
        }
    }

    public void Write(UdpPacket packet)
    {
        packet.WriteBool(IsRunning);
        packet.WriteGuid(CreatorGuid);
        // The count travels as a single byte, so only values 0 to 255 round-trip.
        packet.WriteByte((byte)PlayerData.Count);
        foreach (var data in PlayerData)
        {
            packet.WriteInt((int)data.SelectedCharacter);
        }
    }
}

public enum PlayMode
{
    Single, Multi
}

public struct PlayerPrematchData
{
    public PlayableCharacter SelectedCharacter;
}
