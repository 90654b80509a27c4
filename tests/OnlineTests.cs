/*
 * Tests the online mode over TCP. The game hosts or joins, while a relay process or a bare
 * listener on one port plays the far end. A raw client subscribes to the host's tags and publishes
 * the guest's pose, so the tests can check pose mirroring both ways, re-subscribing after the
 * relay restarts, NetworkLayerTCP's state changes, the exact wire framing, and that the typed
 * address persists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = NetworkLayerTCP.NetworkState;

// The online mode against the relay stand-in on MultiplayerManager's fixed port; a raw TCP peer
// plays the guest (WB_PERSON02 tags) while the game hosts (WB_PERSON01).
public class OnlineTests : Game
{
    /// <summary>
    /// Every relay and listener here binds this port, which works only because Game turns off
    /// parallel test runs.
    /// </summary>
    const int Port = 100;

    /// <summary>
    /// One length byte, then ASCII: "Peer" becomes [4,'P','e','e','r'].
    /// </summary>
    static byte[] Str(string s) => new[] { (byte)s.Length }.Concat(Encoding.ASCII.GetBytes(s)).ToArray();
    /// <summary>
    /// A float-value message body: BitConverter's four bytes of the float, then the tag as Str.
    /// </summary>
    static byte[] Tag(string tag, float v) => BitConverter.GetBytes(v).Concat(Str(tag)).ToArray();
    /// <summary>
    /// Six names, position x,y,z then rotation x,y,z: Tags(2)[3] is "WB_PERSON02_ROTATION(1)".
    /// </summary>
    static string[] Tags(int person) => "POSITION ROTATION".Split(' ').SelectMany(t => new[] { 1, 2, 3 }.Select(i => $"WB_PERSON0{person}_{t}({i})")).ToArray();
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.05f;

    // Runs frames until done holds (at most about 5 s).
    bool Until(Func<bool> done) { for (int i = 0; i < 500 && !done(); i++) { Frames(1); Thread.Sleep(10); } return done(); }

    MultiplayerManager LoadOnline()
    {
        GameConfig.selectedConfig = "Online";
        // Zero frames, so Harbour and Online are both in place before anything updates.
        Load("Harbour", 0);
        SceneManager.LoadScene("Online", LoadSceneMode.Additive);
        Frames(2);
        return Find<MultiplayerManager>();
    }

    static InputField Address() => Named("Address").GetComponent<InputField>();
    static void Click(string name) => Named(name).GetComponent<Button>().onClick.Invoke();
    static void Stop(System.Diagnostics.Process p) { p.Kill(); p.WaitForExit(); }

    // A relay client wanting WB_PERSON01 tags: [length][type][body] out, [type][body] in.
    sealed class Peer : IDisposable
    {
        readonly TcpClient tcp = new TcpClient();
        readonly Dictionary<string, float> tags = new Dictionary<string, float>();
        /// <summary>
        /// Sends its name as type 1, then a type 3 subscription for each of the host's six tags.
        /// </summary>
        public Peer() { tcp.Connect(IPAddress.Loopback, Port); Send(1, Str("Peer")); foreach (var t in Tags(1)) Send(3, Str(t)); }
        /// <summary>
        /// The length byte counts the type byte plus the body.
        /// </summary>
        void Send(byte type, byte[] body) => tcp.GetStream().Write(new[] { (byte)(body.Length + 1), type }.Concat(body).ToArray());
        public void Pose(params float[] v) { for (int i = 0; i < 6; i++) Send(5, Tag(Tags(2)[i], v[i])); }
        /// <summary>
        /// Drains buffered type 5 messages (float, then tag), stopping at the first other type
        /// byte. A component not yet received is NaN, so Near fails and Until keeps waiting.
        /// </summary>
        public Vector3 Position()
        {
            var r = new BinaryReader(tcp.GetStream());
            while (tcp.Available > 0 && r.ReadByte() == 5) { float v = r.ReadSingle(); tags[Encoding.ASCII.GetString(r.ReadBytes(r.ReadByte()))] = v; }
            var t = Tags(1).Select(k => tags.TryGetValue(k, out var v) ? v : float.NaN).ToArray();
            return new Vector3(t[0], t[1], t[2]);
        }
        public void Dispose() => tcp.Dispose();
    }

    [Fact]
    public void TheHostMirrorsThePeerThroughTheRelayAndReconnectsWhenItDrops()
    {
        var relay = StartServer("Relay", Port);
        try
        {
            var manager = LoadOnline();
            Assert.Equal("127.0.0.1", Address().text);
            Click("Host");
            STDBoatController local = manager.spawnedLocalPlayer, other = manager.otherPlayer;
            Assert.Equal(("RaftHost(Clone)", "RaftGuest(Clone)"), (local.name, other.name));
            // The guest raft is only a puppet: kinematic, with its controller, canvas and physics
            // off, so it moves solely by received tags.
            Assert.True(other.boatRigidbody.isKinematic && !other.enabled && !other.GetComponentInChildren<Canvas>().enabled && !other.GetComponent<BoatTutorial.BoatPhysics>().enabled);
            Assert.Equal(local.transform, Find<STBBoatCamera>().boatTransform);
            Assert.Equal(STBRaceManager.RACE_STATE.COUNTDOWN, STBRaceManager.instance.GetRaceState());
            Assert.False(manager.menuCanvas.gameObject.activeSelf);

            using (var peer = new Peer())
            {
                peer.Pose(10, 0.5f, -30, 0, 90, 0);
                // Rotation arrives as Euler angles, so Y 90 is compared within 1 degree.
                Assert.True(Until(() => Near(other.transform.position, new Vector3(10, 0.5f, -30))));
                Assert.True(Quaternion.Angle(other.transform.rotation, Quaternion.Euler(0, 90, 0)) < 1f);
                Assert.True(Until(() => Near(peer.Position(), local.transform.position)));
            }

            // A new relay knows no subscriptions: the pose arrives once the game re-subscribes.
            Stop(relay);
            // These frames let the game notice the drop before the new relay starts.
            Frames(10);
            relay = StartServer("Relay", Port);
            using (var peer = new Peer())
            {
                peer.Pose(-10, 0.5f, -40, 0, 0, 0);
                Assert.True(Until(() => Near(other.transform.position, new Vector3(-10, 0.5f, -40))));
                Assert.True(Until(() => Near(peer.Position(), local.transform.position)));
            }
        }
        finally { Stop(relay); }
    }

    [Fact]
    public void AfterTheCountdownWSteersTheLocalRaft()
    {
        var manager = LoadOnline();
        Click("Join");
        // Join has no relay here; the countdown still runs and prints 3, 2, 1, GO!. Substring(21)
        // strips the "[ui] CountDown/Text: " prefix.
        Frames(320);
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, output.Where(l => l.StartsWith("[ui] CountDown/Text: ")).Select(l => l.Substring(21)).ToArray());
        var start = manager.spawnedLocalPlayer.transform.position;
        Hold(KeyCode.W, 120);
        // Holding W for 120 frames carries the raft more than 5 m towards negative z.
        Assert.True(manager.spawnedLocalPlayer.transform.position.z < start.z - 5f);
    }

    [Fact]
    public void TheNetworkLayerIsRefusedThenConnectsAndReconnects()
    {
        var layer = new NetworkLayerTCP();
        // Waits up to 2 s for CONNECTING to resolve either way.
        State Settle() { for (int i = 0; i < 200 && layer.GetState() == State.CONNECTING; i++) Thread.Sleep(10); return layer.GetState(); }
        // A refusal comes at once or later (ConnectAsync may finish synchronously): always DISCONNECTED.
        for (int i = 0; i < 20; i++) { layer.Connect("127.0.0.1", Port, "Unity"); Assert.Equal(State.DISCONNECTED, Settle()); }
        var relay = StartServer("Relay", Port);
        try
        {
            layer.Connect("127.0.0.1", Port, "Unity");
            Assert.Equal(State.CONNECTED, Settle());
            Stop(relay);
            // A drop shows once a write fails (empty messages: the relay skips them).
            for (int i = 0; i < 200 && layer.GetState() == State.CONNECTED; i++, Thread.Sleep(10))
            {
                layer.WriteByte(0);
                layer.Flush();
            }
            Assert.Equal(State.DISCONNECTED, layer.GetState());
            relay = StartServer("Relay", Port);
            layer.Connect("127.0.0.1", Port, "Unity");
            Assert.Equal(State.CONNECTED, Settle());
        }
        finally { Stop(relay); }
    }

    [Fact]
    public void TheStreamStaysAlignedAcrossNameAndStringMessages()
    {
        // A hand-made relay checks the game's framing and sends what the stand-in never does.
        var listener = new TcpListener(IPAddress.Loopback, Port);
        listener.Start();
        try
        {
            var manager = LoadOnline();
            Click("Host");
            Assert.True(Until(listener.Pending));
            using var tcp = listener.AcceptTcpClient();
            var r = new BinaryReader(tcp.GetStream());
            Assert.True(Until(() => tcp.Available > 0));
            (int, byte, string) Next() { int len = r.ReadByte(), type = r.ReadByte(); return (len, (byte)type, Encoding.ASCII.GetString(r.ReadBytes(r.ReadByte()))); }
            // 7 = type byte + string length byte + 5 characters.
            Assert.Equal((7, (byte)1, "Unity"), Next());
            // Both persons' tags are subscribed, each framed as 2 + the tag length.
            foreach (var t in Tags(1).Concat(Tags(2))) Assert.Equal((2 + t.Length, (byte)3, t), Next());
            int length = r.ReadByte(), type = r.ReadByte();
            float x = r.ReadSingle();
            // 29 = type + 4-byte float + length byte + 23 characters; the first value is the
            // host's x, matching spawn point 0.
            Assert.Equal((29, 5, "WB_PERSON01_POSITION(1)"), (length, type, Encoding.ASCII.GetString(r.ReadBytes(r.ReadByte()))));
            Assert.True(Math.Abs(manager.spawnPoints[0].position.x - x) < 0.05f);

            var tag = "WB_PERSON02_POSITION(1)";
            // Sends a name message, then a type 6 message with tag and string "hello", then a
            // float for the same tag. The float arrives only if the type 6 body was consumed
            // exactly.
            tcp.GetStream().Write(new byte[] { 1 }.Concat(Str("Relay")).Concat(new byte[] { 6, (byte)tag.Length, 5 })
                .Concat(Encoding.ASCII.GetBytes(tag + "hello")).Concat(new byte[] { 5 }).Concat(Tag(tag, 7.5f)).ToArray());
            Assert.True(Until(() => manager.database[tag] == 7.5f));
            // A tag that arrives in two segments is read whole.
            var split = new byte[] { 5 }.Concat(Tag("WB_PERSON02_POSITION(2)", 8.5f)).ToArray();
            // The first 12 bytes (type, float, length, six characters) go now, the rest 300 ms
            // later.
            tcp.GetStream().Write(split, 0, 12);
            Task.Delay(300).ContinueWith(_ => tcp.GetStream().Write(split, 12, split.Length - 12));
            Assert.True(Until(() => manager.database["WB_PERSON02_POSITION(2)"] == 8.5f));
            Assert.True(Printed("We received: Relay"));
            Assert.False(Printed("Unknown message type"));
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public void TheTypedAddressIsKeptForTheNextLoad()
    {
        // Join stores the typed address under "IP", and the next load fills the field from it.
        LoadOnline();
        Address().text = "127.0.0.2";
        Click("Join");
        Frames(2);
        Assert.Equal("127.0.0.2", PlayerPrefs.GetString("IP"));
        LoadOnline();
        Assert.Equal("127.0.0.2", Address().text);
    }
}
