/*
 * Starts the Node script server.js on a free loopback port for a test class, passes the host and
 * port through environment variables, and kills the process on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

// The config server stand-in, started once for a test class.
public sealed class ConfigServer : IDisposable
{
    public readonly int Port;
    readonly Process server;

    public ConfigServer()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the server can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("node", "\"" + Path.Combine(Scene.AssetsDir(), "..", "stubs", "ConfigServer", "server.js") + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["CONFIG_HOST"] = "127.0.0.1";
        start.EnvironmentVariables["CONFIG_PORT"] = Port.ToString();
        server = Process.Start(start);
        // Blocks until the server prints its first line, so no test talks to it before then.
        server.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        server.Kill();
        server.Dispose();
    }
}
