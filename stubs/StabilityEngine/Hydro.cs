// Plain stand-in for the stability engine the game sends its requests to: exact box hydrostatics by clipping sections at the water line.
using System;

sealed class Hydro
{
    public const double Rho = 1025.0;
    public struct Box
    {
        public double X0, X1, Y0, Y1, Z0, Z1;
        public Box(double x0, double x1, double y0, double y1, double z0, double z1)
        {
            X0 = Math.Min(x0, x1); X1 = Math.Max(x0, x1); Y0 = Math.Min(y0, y1);
            Y1 = Math.Max(y0, y1); Z0 = Math.Min(z0, z1); Z1 = Math.Max(z0, z1);
        }
    }

    readonly Box[] boxes;
    readonly double weight, gx, gy, gz;
    public readonly double TotalVolume;

    public Hydro(Box[] b, double w, double x, double y, double z)
    {
        boxes = b; weight = w; gx = x; gy = y; gz = z;
        foreach (var q in b) TotalVolume += (q.X1 - q.X0) * (q.Y1 - q.Y0) * (q.Z1 - q.Z0);
    }

    // Section of box q in the plane (a, y): a = x for heel, a = z for trim; len = extent along the other axis.
    static void Section(Box q, bool trim, out double a0, out double a1, out double len)
    {
        if (trim) { a0 = q.Z0; a1 = q.Z1; len = q.X1 - q.X0; }
        else { a0 = q.X0; a1 = q.X1; len = q.Z1 - q.Z0; }
    }

    // Submerged volume and its centroid (a, y) with the body rotated by ang: water where y cos - a sin <= d.
    double Submerged(double ang, bool trim, double d, out double ca, out double cy)
    {
        double c = Math.Cos(ang), s = Math.Sin(ang), vol = 0, ma = 0, my = 0;
        Span<double> px = stackalloc double[4], py = stackalloc double[4];
        Span<double> ox = stackalloc double[8], oy = stackalloc double[8];
        foreach (var q in boxes)
        {
            Section(q, trim, out double a0, out double a1, out double len);
            if (len <= 0) continue;
            px[0] = a0; py[0] = q.Y0; px[1] = a1; py[1] = q.Y0; px[2] = a1; py[2] = q.Y1; px[3] = a0; py[3] = q.Y1;
            int m = 0;
            for (int i = 0; i < 4; i++)
            {
                int j = (i + 1) & 3;
                double fi = py[i] * c - px[i] * s - d, fj = py[j] * c - px[j] * s - d;
                if (fi <= 0) { ox[m] = px[i]; oy[m] = py[i]; m++; }
                if ((fi < 0 && fj > 0) || (fi > 0 && fj < 0))
                {
                    double t = fi / (fi - fj);
                    ox[m] = px[i] + t * (px[j] - px[i]); oy[m] = py[i] + t * (py[j] - py[i]); m++;
                }
            }
            double A = 0, Sa = 0, Sy = 0;
            for (int i = 0; i < m; i++)
            {
                int j = (i + 1) % m;
                double cr = ox[i] * oy[j] - ox[j] * oy[i];
                A += cr; Sa += (ox[i] + ox[j]) * cr; Sy += (oy[i] + oy[j]) * cr;
            }
            if (A == 0) continue;
            double v = 0.5 * A * len;
            vol += v; ma += Sa / (3 * A) * v; my += Sy / (3 * A) * v;
        }
        ca = vol > 0 ? ma / vol : 0; cy = vol > 0 ? my / vol : 0;
        return vol;
    }

    // Water-plane height (in the rotated frame) at which buoyancy equals the weight.
    double Waterline(double ang, bool trim)
    {
        double c = Math.Cos(ang), s = Math.Sin(ang), lo = double.MaxValue, hi = double.MinValue;
        foreach (var q in boxes)
        {
            Section(q, trim, out double a0, out double a1, out _);
            foreach (double a in new[] { a0, a1 })
                foreach (double y in new[] { q.Y0, q.Y1 })
                { double v = y * c - a * s; lo = Math.Min(lo, v); hi = Math.Max(hi, v); }
        }
        // Illinois (false position) on the monotone volume curve: brackets like bisection, converges much faster.
        double need = weight / Rho, flo = -need, fhi = TotalVolume - need;
        int side = 0;
        for (int it = 0; it < 100 && hi - lo > 1e-12; it++)
        {
            double mid = fhi > flo ? lo - flo * (hi - lo) / (fhi - flo) : 0.5 * (lo + hi);
            if (!(mid > lo && mid < hi)) mid = 0.5 * (lo + hi);
            double fm = Submerged(ang, trim, mid, out _, out _) - need;
            if (Math.Abs(fm) <= 1e-14 * need) return mid;
            if (fm < 0) { lo = mid; flo = fm; if (side == -1) fhi *= 0.5; side = -1; }
            else { hi = mid; fhi = fm; if (side == 1) flo *= 0.5; side = 1; }
        }
        return 0.5 * (lo + hi);
    }

    public double UprightDraught()
    {
        double bottom = double.MaxValue;
        foreach (var q in boxes) bottom = Math.Min(bottom, q.Y0);
        return Waterline(0, false) - bottom;
    }

    // Horizontal lever (earth frame) from the centre of gravity to the centre of buoyancy; > 0 rights the ship.
    public double Lever(double ang, bool trim)
    {
        double d = Waterline(ang, trim);
        Submerged(ang, trim, d, out double ba, out double by);
        double c = Math.Cos(ang), s = Math.Sin(ang), ga = trim ? gz : gx;
        return (ba - ga) * c + (by - gy) * s;
    }

    // Zero of f nearest 0: bracket from samples (t ascending), then bisection; no crossing -> the end it rolls to.
    public static double Root(Func<double, double> f, double[] t, double[] v)
    {
        int z = Array.IndexOf(t, 0.0);
        if (z < 0) z = t.Length / 2;
        if (Math.Abs(v[z]) < 1e-9) return t[z];
        for (int k = 1; k < t.Length; k++)
            foreach (int i in new[] { z + k, z - k })
            {
                int j = i > z ? i - 1 : i + 1;
                if (i < 0 || i >= t.Length || Math.Sign(v[i]) == Math.Sign(v[j])) continue;
                double lo = Math.Min(t[i], t[j]), hi = Math.Max(t[i], t[j]), flo = i < j ? v[i] : v[j];
                for (int it = 0; it < 40 && hi - lo > 1e-9; it++)
                {
                    double mid = 0.5 * (lo + hi), fm = f(mid);
                    if (fm == 0) return mid;
                    if (Math.Sign(fm) == Math.Sign(flo)) { lo = mid; flo = fm; } else hi = mid;
                }
                return 0.5 * (lo + hi);
            }
        return v[z] < 0 ? t[t.Length - 1] : t[0];
    }
}
