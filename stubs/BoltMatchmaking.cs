// Stand-in for Photon Bolt's matchmaking, UdpKit and the Photon cloud (namespaces Bolt.Matchmaking,
// UdpKit, UdpKit.Platform.Photon). Not Bolt's code. Sessions live in a folder on this machine
// (BOLT_SESSIONS_DIR, by default one in the temp directory), so processes on one machine find each
// other; nothing is replicated to another process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bolt.Matchmaking;
using UdpKit;
using UdpKit.Platform.Photon;

public static partial class BoltNetwork
{
    /// <summary>The sessions stored in the folder, read back as Photon sessions.</summary>
    public static Dictionary<Guid, UdpSession> SessionList
        => !IsClient ? new Dictionary<Guid, UdpSession>() : BoltMatchmaking.Files("*.session").ToDictionary(
            f => Guid.TryParse(Path.GetFileNameWithoutExtension(f), out var id) ? id : Guid.NewGuid(),
            f => (UdpSession)new PhotonSession(Path.GetFileNameWithoutExtension(f), File.ReadAllBytes(f)));

    /// <summary>The server's connections: one for each join of its session.</summary>
    public static IEnumerable<BoltConnection> Clients
        => !IsServer || BoltMatchmaking.hosted == null ? Enumerable.Empty<BoltConnection>()
            : BoltMatchmaking.Files(BoltMatchmaking.hosted + ".joined.*").Select(f => new BoltConnection { Name = Path.GetFileName(f) });
}

namespace Bolt.Matchmaking
{
    public static class BoltMatchmaking
    {
        internal static string hosted;

        internal static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BOLT_SESSIONS_DIR");
                dir = string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "bolt-sessions") : dir;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static string[] Files(string pattern) => Directory.GetFiles(Folder, pattern).OrderBy(f => f).ToArray();

        public static void CreateSession(string sessionID, IProtocolToken token = null, string sceneToLoad = null)
        {
            var packet = new UdpPacket();
            token?.Write(packet);
            File.WriteAllBytes(Path.Combine(Folder, sessionID + ".session"), packet.ToArray());
            hosted = sessionID;
        }

        public static void JoinSession(UdpSession session, IProtocolToken token = null)
            => File.WriteAllText(Path.Combine(Folder, session.Id + ".joined." + Guid.NewGuid()), "");

        internal static void RemoveSession()
        {
            if (hosted == null) return;
            foreach (var f in Files(hosted + ".*")) File.Delete(f);
            hosted = null;
        }
    }
}

namespace UdpKit
{
    public interface IProtocolToken
    {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }

    /// <summary>A byte buffer that tokens write and read back.</summary>
    public class UdpPacket
    {
        private readonly List<byte> bytes;
        private int read;

        public UdpPacket(byte[] data = null) => bytes = new List<byte>(data ?? Array.Empty<byte>());
        public byte[] ToArray() => bytes.ToArray();

        public void WriteBool(bool value) => bytes.Add(value ? (byte)1 : (byte)0);
        public void WriteByte(byte value) => bytes.Add(value);
        public void WriteInt(int value) => bytes.AddRange(BitConverter.GetBytes(value));
        public void WriteGuid(Guid value) => bytes.AddRange(value.ToByteArray());

        public bool ReadBool() => ReadByte() != 0;
        public byte ReadByte() => bytes[read++];
        public int ReadInt() => BitConverter.ToInt32(Take(4), 0);
        public Guid ReadGuid() => new Guid(Take(16));

        private byte[] Take(int count)
        {
            var taken = bytes.GetRange(read, count).ToArray();
            read += count;
            return taken;
        }
    }

    public abstract class UdpSession
    {
        public string Id { get; protected set; }
    }
}

namespace UdpKit.Platform.Photon
{
    public class PhotonSession : UdpSession
    {
        private readonly byte[] token;

        internal PhotonSession(string id, byte[] token)
        {
            Id = id;
            this.token = token;
        }

        /// <summary>A new token of the registered type, read from the session's bytes.</summary>
        public IProtocolToken GetProtocolToken()
        {
            var type = BoltNetwork.tokenTypes.FirstOrDefault();
            if (type == null || token.Length == 0) return null;
            var result = (IProtocolToken)Activator.CreateInstance(type);
            result.Read(new UdpPacket(token));
            return result;
        }
    }
}
