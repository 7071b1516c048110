/*
 * Tests the session token's byte round trip and both sides of the online lobby. xUnit makes a new
 * instance for each test, so every test gets its own temporary folder through BOLT_SESSIONS_DIR,
 * and Dispose clears the variable and deletes the folder. The test acts as the other peer only
 * through files: it writes a .joined.peer marker next to the host's .session file, or it writes a
 * .session file in advance for the game to join. Shown reads the lobby panels' visibility by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UdpKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Job 4, the online lobby; the test plays the other peer through the matchmaking folder.</summary>
public class NetworkTests : IDisposable
{
    /// <summary>
    /// A fresh uniquely named temp folder, so session files from other tests or runs cannot be
    /// found.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public NetworkTests() => Environment.SetEnvironmentVariable("BOLT_SESSIONS_DIR", folder);

    public void Dispose()
    {
        // The variable is cleared before the folder is deleted, so nothing is left pointing at a
        // deleted path.
        Environment.SetEnvironmentVariable("BOLT_SESSIONS_DIR", null);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Serialises a token through a UdpPacket into the same bytes that .session files hold.
    /// </summary>
    private static byte[] Bytes(SessionInfoProtocolToken token)
    {
        var packet = new UdpPacket();
        token.Write(packet);
        return packet.ToArray();
    }

    /// <summary>
    /// Reads a private GameObject field of App.network by name and returns activeSelf; if the name
    /// doesn't exist, GetField returns null and the call throws.
    /// </summary>
    private static bool Shown(string name)
        => ((GameObject)typeof(GdNetwork).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App.network)).activeSelf;

    [Fact]
    public void TokenRoundTrip()
    {
        var token = new SessionInfoProtocolToken {
            IsRunning = true,
            CreatorGuid = Guid.NewGuid(),
            PlayerData = new List<PlayerPrematchData> { new PlayerPrematchData { SelectedCharacter = PlayableCharacter.Ghost } },
        };
        var read = new SessionInfoProtocolToken();
        read.Read(new UdpPacket(Bytes(token)));

        Assert.True(read.IsRunning);
        Assert.Equal(token.CreatorGuid, read.CreatorGuid);
        // xUnit compares the lists element by element, so this passes only if the
        // PlayerPrematchData entries compare equal after the round trip.
        Assert.Equal(token.PlayerData, read.PlayerData);
    }

    [Fact]
    public void OnlineLobbyHosts()
    {
        Host.Boot();
        Host.Play(2);
        // Five frames of Do in the lobby start hosting, and the 400 idle frames give the host time
        // to publish its session.
        Host.Play(5, "Do");
        Host.Play(400);

        Assert.True(BoltNetwork.IsServer && App.network.isServer);
        Assert.True(Shown("one"));
        Assert.False(Shown("two"));
        var session = Directory.GetFiles(folder, "*.session").Single();
        var token = new SessionInfoProtocolToken();
        token.Read(new UdpPacket(File.ReadAllBytes(session)));
        // The host's single player entry has not chosen a character yet.
        Assert.Equal(PlayableCharacter.None, token.PlayerData.Single().SelectedCharacter);
        Assert.Equal("lobby", SceneManager.GetActiveScene().name);

        // ChangeExtension replaces only the last extension, so "x.session" becomes
        // "x.joined.peer", the marker that stands in as a joining peer.
        File.WriteAllText(Path.ChangeExtension(session, ".joined.peer"), "");
        Host.Play(60);

        Assert.True(Shown("two"));
        Assert.Equal("game", SceneManager.GetActiveScene().name);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CharacterSelectionScreen>());
    }

    [Fact]
    public void OnlineLobbyJoins()
    {
        // An empty player list is enough for the game to offer and join this session.
        var token = new SessionInfoProtocolToken { PlayerData = new List<PlayerPrematchData>() };
        File.WriteAllBytes(Path.Combine(folder, Guid.NewGuid() + ".session"), Bytes(token));

        Host.Boot();
        Host.Play(2);
        Host.Play(5, "Do");
        Host.Play(60);

        Assert.True(BoltNetwork.IsClient);
        Assert.Equal("game", SceneManager.GetActiveScene().name);
        // Joining must leave exactly one *.joined.* file in the folder.
        Assert.Single(Directory.GetFiles(folder, "*.joined.*"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<CharacterSelectionScreen>());
    }
}
