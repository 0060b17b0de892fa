using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests : IClassFixture<ConfigServer>
{
    readonly ConfigServer server;

    public NetworkTests(ConfigServer server)
    {
        this.server = server;
    }

    [Fact]
    public void DownloadConfigGetsTheServersConfig()
    {
        EngineLoop.Reset();
        var network = new GameObject("Network").AddComponent<Network>();
        network.Host = "127.0.0.1";
        network.Port = server.Port;
        Network.Config config = null;
        network.DownloadConfig(c => config = c);
        for (var clock = Stopwatch.StartNew(); config == null && clock.Elapsed.TotalSeconds < 10; Thread.Sleep(20))
            EngineLoop.Step();

        Assert.NotNull(config);
        var expected = JObject.Parse(File.ReadAllText(Path.Combine(Scene.AssetsDir(), "config.json")));
        Assert.Equal((float)expected["turnSpeed"], config.turnSpeed);
        Assert.Equal((float)expected["moveSpeed"], config.moveSpeed);
        Assert.Equal(expected["levels"].Select(l => (int)l["score"] + "/" + (int)l["obstacle"]),
            config.levels.Select(l => l.score + "/" + l.obstacle));
        Assert.Equal(((JArray)expected["particles"]).Count, config.particles.Length);
        EngineLoop.Step();
        Assert.True(network.GetComponent<SocketIO.SocketIOComponent>() == null);
    }
}
