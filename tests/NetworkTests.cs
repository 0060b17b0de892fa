using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    static string RepoRoot()
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(NetworkTests).Assembly.CodeBase).LocalPath));
        while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
            dir = dir.Parent;
        return dir.FullName;
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void DownloadConfigGetsTheServersConfig()
    {
        EngineLoop.Reset();
        string root = RepoRoot();
        int port = FreePort();
        var start = new ProcessStartInfo("node", "\"" + Path.Combine(root, "stubs", "ConfigServer", "server.js") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["CONFIG_HOST"] = "127.0.0.1";
        start.EnvironmentVariables["CONFIG_PORT"] = port.ToString();
        using (var server = Process.Start(start))
        {
            try
            {
                var listening = new ManualResetEventSlim();
                server.OutputDataReceived += (sender, line) => listening.Set();
                server.BeginOutputReadLine();
                Assert.True(listening.Wait(10000), "config server did not start");
                var network = new GameObject("Network").AddComponent<Network>();
                network.Host = "127.0.0.1";
                network.Port = port;
                Network.Config config = null;
                network.DownloadConfig(c => config = c);
                for (var clock = Stopwatch.StartNew(); config == null && clock.Elapsed.TotalSeconds < 10; Thread.Sleep(20))
                    EngineLoop.Step();

                Assert.NotNull(config);
                var expected = JObject.Parse(File.ReadAllText(Path.Combine(root, "Assets", "config.json")));
                Assert.Equal((float)expected["turnSpeed"], config.turnSpeed);
                Assert.Equal((float)expected["moveSpeed"], config.moveSpeed);
                Assert.Equal(expected["levels"].Select(l => (int)l["score"] + "/" + (int)l["obstacle"]),
                    config.levels.Select(l => l.score + "/" + l.obstacle));
                Assert.Equal(((JArray)expected["particles"]).Count, config.particles.Length);
                EngineLoop.Step();
                Assert.True(network.GetComponent<SocketIO.SocketIOComponent>() == null);
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
