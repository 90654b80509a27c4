// Plain stand-in for the stability engine the game sends its requests to: an HTTP text server that computes hydrostatics from boxes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        int port = 5081;
        if (args.Length > 0 && (!int.TryParse(args[0], NumberStyles.Integer, Inv, out port) || port < 1 || port > 65535))
        { Console.Error.WriteLine("usage: StabilityEngine [port]"); return 2; }
        string prefix = "http://127.0.0.1:" + port + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        try { listener.Start(); }
        catch (Exception e) { Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message); return 1; }
        Console.WriteLine("stability engine listening on " + prefix);
        Console.Out.Flush();
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception e) { Console.Error.WriteLine("accept failed: " + e.Message); continue; }
            try
            {
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                string reply;
                try { reply = Handle(body); }
                catch (Exception e) { reply = "600 # no equilibrium: " + e.GetType().Name + "\n"; }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception e) { Console.Error.WriteLine("request failed: " + e.Message); try { ctx.Response.Abort(); } catch { } }
        }
    }

    static string F(double v)
    {
        v = Math.Round(v, 9) + 0.0;
        return v.ToString("R", Inv);
    }

    static bool Nums(string line, int n, out double[] v)
    {
        v = null;
        if (line == null) return false;
        string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (t.Length != n) return false;
        v = new double[n];
        for (int i = 0; i < n; i++)
            if (!double.TryParse(t[i], NumberStyles.Float, Inv, out v[i]) || double.IsNaN(v[i]) || double.IsInfinity(v[i])) return false;
        return true;
    }

    static string Handle(string body)
    {
        var lines = new List<string>();
        foreach (string raw in (body ?? "").Split('\n'))
            if (raw.Trim().Length > 0) lines.Add(raw.Trim());
        int k = 0;
        string first = lines.Count > 0 ? lines[k++] : null;
        if (first == null || !int.TryParse(first, NumberStyles.Integer, Inv, out int n) || n < 0) return "100 # box count unreadable\n";
        if (n > 20000) return "300 # too many boxes (max 20000)\n";
        var boxes = new Hydro.Box[n];
        for (int i = 0; i < n; i++)
        {
            if (!Nums(k < lines.Count ? lines[k++] : null, 6, out double[] b)) return "200 # box line " + (i + 1) + " unreadable\n";
            boxes[i] = new Hydro.Box(b[0], b[1], b[2], b[3], b[4], b[5]);
        }
        if (!Nums(k < lines.Count ? lines[k++] : null, 4, out double[] w) || w[0] <= 0) return "500 # weight/centre line unreadable\n";
        var h = new Hydro(boxes, w[0], w[1], w[2], w[3]);
        if (n == 0 || h.TotalVolume * Hydro.Rho < w[0]) return "600 # no equilibrium: it sinks\n";

        var sb = new StringBuilder();
        sb.Append("0 # ok\n");
        sb.Append(F(w[0]) + " " + F(w[1]) + " " + F(w[2]) + " " + F(w[3]) + " # weight(kg) cogX cogY cogZ\n");
        sb.Append(F(h.UprightDraught()) + " # upright draught (m)\n");
        const int M = 31;
        var th = new double[M]; var gz = new double[M];
        for (int i = 0; i < M; i++) { th[i] = (-75 + 5 * i) * Math.PI / 180; gz[i] = h.Lever(th[i], false); }
        sb.Append(M + " # GZ points: heel(rad) GZ(m), GZ > 0 rights the ship\n");
        for (int i = 0; i < M; i++) sb.Append(F(th[i]) + " " + F(gz[i]) + " #\n");
        double heel = Hydro.Root(a => h.Lever(a, false), th, gz);
        var tt = new double[13]; var tl = new double[13];
        for (int i = 0; i < 13; i++) { tt[i] = (-30 + 5 * i) * Math.PI / 180; tl[i] = h.Lever(tt[i], true); }
        double trim = Hydro.Root(a => h.Lever(a, true), tt, tl);
        sb.Append(F(heel * 180 / Math.PI) + " " + F(trim * 180 / Math.PI) + " # heel trim (deg) at equilibrium\n");
        return sb.ToString();
    }
}
