/*
 * Tests how the raft gets its results from the stability engine over HTTP. One test runs against
 * the real engine process; the others use a local listener that returns a fixed reply, so parsing
 * and failure handling can be checked. Dispose runs after each test and restores the culture and
 * engine address that the tests change.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StabilityTests : Game, IDisposable
{
    HttpListener canned;

    public void Dispose()
    {
        canned?.Close();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        StabilityEngineRequestManager.address = "http://127.0.0.1:5081/";
    }

    [Fact]
    public void TheRaftTakesItsMassCentreAndCurveFromTheEngine()
    {
        // Starts the engine on port 5183; the finally block kills it even when an assertion fails.
        using var engine = StartServer("StabilityEngine", 5183);
        try
        {
            StabilityEngineRequestManager.address = "http://127.0.0.1:5183/";
            Load("Overworld", 1);
            var raft = Find<RRCalculator>();
            var rb = raft.GetComponent<Rigidbody>();
            // Mass is set to 1 so the 10500 expected after 120 frames can only come from the
            // engine's reply.
            rb.mass = 1f;
            Frames(120);
            Assert.Equal(10500f, rb.mass, 1);
            Assert.True(rb.centerOfMass.y > 0f);
            Assert.Contains("Weight: 10500", raft.resultTextField);
            Assert.Equal(31, raft.GetComponent<STBPlayerStabilityUI>().uiLineRenderer.Points.Length);
            Assert.Equal(31, raft.GetComponent<BoatTutorial.BoatPhysics>().gzCurve.Length);
        }
        finally { engine.Kill(); }
    }

    // Runs PIASEngine.Calculate against a server that always answers `reply`.
    PIASEngine Calculate(string reply)
    {
        canned = new HttpListener();
        canned.Prefixes.Add("http://127.0.0.1:5184/");
        canned.Start();
        // Answers every request with the same bytes until the listener stops. GetContext blocks
        // between requests, so the loop runs off the main thread.
        Task.Run(() =>
        {
            while (canned.IsListening)
            {
                var ctx = canned.GetContext();
                var body = System.Text.Encoding.UTF8.GetBytes(reply);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        });
        StabilityEngineRequestManager.address = "http://127.0.0.1:5184/";
        Load("MainMenu", 1);
        var pe = new PIASEngine();
        // A MonoBehaviour from the loaded MainMenu scene hosts the coroutine, and three frames let
        // the request and reply go through.
        Find<MainMenu>().StartCoroutine(pe.Calculate());
        Frames(3);
        return pe;
    }

    [Fact]
    public void AGoodReplyIsParsedIntoResultAndCurve()
    {
        // A comma-decimal locale at the first calculation of a run.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        // Clears the private static flag so Calculate sets up its culture again on this run, as it
        // would on a first calculation.
        typeof(PIASEngine).GetField("hasSetupCulture", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Expected readings: the second line gives totaal_gewicht 1200 and zwaartepunt.y 0.5. The
        // GZ curve takes -0.1 and 0.1 from the fifth and sixth lines, and roll and trim take 2.5
        // and -1 from the last line.
        var pe = Calculate("0 #\n1200 0.1 0.5 -0.2 #\n0.3 #\n2 #\n-0.5 -0.1 #\n0.5 0.1 #\n2.5 -1 #\n");
        Assert.False(pe.lastCalculationFailed);
        Assert.Equal(1200f, pe.lastResult.totaal_gewicht);
        Assert.Equal(0.5f, pe.lastResult.zwaartepunt.y);
        Assert.Equal(new[] { -0.1f, 0.1f }, pe.lastGZResult.GZ_curve);
        Assert.Equal(2.5f, pe.lastResult.roll);
        Assert.Equal(-1f, pe.lastResult.trim);
    }

    [Theory]
    [InlineData("600 # no equilibrium\n")]
    [InlineData("0 #\n1200 0.1 #\n0.3 #\n2 #\n")]
    public void AnErrorCodeOrAMalformedReplyFailsTheCalculation(string reply)
    {
        // A non-zero first line and a reply that stops after four lines must each set
        // lastCalculationFailed.
        Assert.True(Calculate(reply).lastCalculationFailed);
    }

    [Fact]
    public void VoxelsMergeAlongZIntoOneBox()
    {
        var calc = new GameObject("Calc").AddComponent<MeshStabilityCalculator>();
        var inf = Vector3.positiveInfinity;
        // Only the three middle cells hold points, at z 1, 1.25 and 1.5; infinity marks empty
        // cells. At 0.25 spacing they cover 0.875 to 1.625, 0.75 deep, and the box is expected at
        // -1.625 to -0.875.
        calc.pointData = new Vector3[1, 1, 5] { { { inf, new Vector3(0, 0, 1), new Vector3(0, 0, 1.25f), new Vector3(0, 0, 1.5f), inf } } };
        calc.pointDataSizeX = 1; calc.pointDataSizeY = 1; calc.pointDataSizeZ = 5;
        var pe = new PIASEngine();
        pe.UpdateVoxels(calc);
        var box = Assert.Single(pe.boxes);
        Assert.Equal(0.75f, Mathf.Abs(box.max.z - box.min.z), 4);
        Assert.Equal(-0.875f, Mathf.Max(box.min.z, box.max.z), 4);
    }
}
