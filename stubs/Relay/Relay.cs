// Plain stand-in for the tag-value relay (a game's server): clients set/want tags, values are stored and forwarded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Relay
{
    class Client
    {
        public TcpClient Tcp; public NetworkStream Stream; public string Name = "";
        public readonly HashSet<string> Wanted = new HashSet<string>();
        public void Send(byte[] msg)
        {
            try { lock (this) Stream.Write(msg, 0, msg.Length); } catch { } // reader side drops it
        }
    }

    static readonly object Gate = new object();
    static readonly List<Client> Clients = new List<Client>();
    static readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
    static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 100;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"relay listening on 127.0.0.1:{port}");
        while (true)
        {
            var tcp = listener.AcceptTcpClient();
            tcp.NoDelay = true;
            var c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
            lock (Gate) Clients.Add(c);
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
        }
    }

    static bool ReadFull(Stream s, byte[] buf, int n)
    {
        int got = 0;
        while (got < n) { int r = s.Read(buf, got, n - got); if (r <= 0) return false; got += r; }
        return true;
    }

    static string Str(byte[] b, int off, int len) => Encoding.ASCII.GetString(b, off, len);

    static byte[] TagMsg(string tag, float v)
    {
        var m = new byte[1 + 4 + 1 + tag.Length];
        m[0] = 5;
        BitConverter.TryWriteBytes(new Span<byte>(m, 1, 4), v);
        if (!BitConverter.IsLittleEndian) Array.Reverse(m, 1, 4);
        m[5] = (byte)tag.Length;
        Encoding.ASCII.GetBytes(tag, 0, tag.Length, m, 6);
        return m;
    }

    static byte[] StrMsg(string tag, string val)
    {
        var m = new byte[3 + tag.Length + val.Length];
        m[0] = 6; m[1] = (byte)tag.Length; m[2] = (byte)val.Length;
        Encoding.ASCII.GetBytes(tag, 0, tag.Length, m, 3);
        Encoding.ASCII.GetBytes(val, 0, val.Length, m, 3 + tag.Length);
        return m;
    }

    static void Forward(Client from, string tag, byte[] msg)
    {
        var targets = new List<Client>();
        lock (Gate)
            foreach (var o in Clients)
                if (o != from && o.Wanted.Contains(tag)) targets.Add(o);
        foreach (var o in targets) o.Send(msg);
    }

    static void Serve(Client c)
    {
        var s = c.Stream; var one = new byte[1]; var body = new byte[255];
        try
        {
            while (true)
            {
                if (!ReadFull(s, one, 1)) break;
                int len = one[0];
                if (len == 0) continue;                       // empty message: nothing to do
                if (!ReadFull(s, body, len)) break;
                int type = body[0], n = len - 1;              // body payload = body[1..len)
                string tag;
                switch (type)
                {
                    case 1: // SET_NAME
                        if (n < 1 || n < 1 + body[1]) break;
                        c.Name = Str(body, 2, body[1]);
                        Console.WriteLine($"name {c.Name}");
                        break;
                    case 2: // DISCONNECT
                        return;
                    case 3: // ADD_WANTED_TAG
                    {
                        if (n < 1 || n < 1 + body[1]) break;
                        tag = Str(body, 2, body[1]);
                        byte[] f = null, st = null;
                        lock (Gate)
                        {
                            c.Wanted.Add(tag);
                            if (Floats.TryGetValue(tag, out var fv)) f = TagMsg(tag, fv);
                            if (Strings.TryGetValue(tag, out var sv)) st = StrMsg(tag, sv);
                        }
                        if (f != null) c.Send(f);
                        if (st != null) c.Send(st);
                        break;
                    }
                    case 4: // REMOVE_WANTED_TAG
                        if (n < 1 || n < 1 + body[1]) break;
                        tag = Str(body, 2, body[1]);
                        lock (Gate) c.Wanted.Remove(tag);
                        break;
                    case 5: // SET_TAG: float32 LE, string tag
                    {
                        if (n < 5 || n < 5 + body[5]) break;
                        if (!BitConverter.IsLittleEndian) Array.Reverse(body, 1, 4);
                        float v = BitConverter.ToSingle(body, 1);
                        tag = Str(body, 6, body[5]);
                        lock (Gate) Floats[tag] = v;
                        Forward(c, tag, TagMsg(tag, v));
                        break;
                    }
                    case 6: // SET_TAG_STRING: len1, len2, tag, value
                    {
                        if (n < 2 || n < 2 + body[1] + body[2]) break;
                        tag = Str(body, 3, body[1]);
                        string val = Str(body, 3 + body[1], body[2]);
                        lock (Gate) Strings[tag] = val;
                        Forward(c, tag, StrMsg(tag, val));
                        break;
                    }
                    default: break; // unknown: already skipped by its length
                }
            }
        }
        catch (Exception) { }
        finally
        {
            lock (Gate) Clients.Remove(c);
            try { c.Tcp.Close(); } catch { }
            Console.WriteLine("client left");
        }
    }
}
