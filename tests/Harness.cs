using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TelreVo.Server;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: the server stand-in on a free local port, Boot on a fresh
/// engine, frames until a condition holds. The console is captured so a test can see the log.
/// </summary>
public static class Harness
{
    static GameServer sServer;
    static readonly StringWriter sLog = new StringWriter();
    static readonly TextWriter sOut = TextWriter.Synchronized(sLog);

    public static GameServer Server
    {
        get
        {
            if (sServer == null)
            {
                Console.SetOut(sOut);
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                sServer = new GameServer(port);
                sServer.Start();
            }
            return sServer;
        }
    }

    /// <summary>The log written since the last call.</summary>
    public static string TakeLog()
    {
        lock (sOut)
        {
            string text = sLog.ToString();
            sLog.GetStringBuilder().Clear();
            return text;
        }
    }

    /// <summary>
    /// A new engine and a new device (empty preferences), or the same device when keepDevice is set.
    /// </summary>
    public static void NewEngine(bool keepDevice = false)
    {
        StandIn.Reset();
        if (!keepDevice)
        {
            StandIn.PersistentDataPath = Path.Combine(Path.GetTempPath(), "telrevo-tests", Guid.NewGuid().ToString("N"));
        }
    }

    /// <summary>Starts the game with Boot and runs it until the Main scene is requested.</summary>
    public static void Boot(bool keepDevice = false)
    {
        string url = Server.BaseUrl;
        NewEngine(keepDevice);
        TakeLog();
        new GameObject("Boot").AddComponent<Boot>().ServiceUrl = url;
        RunUntil(() => GameStateManager.Instance != null && GameStateManager.Instance.async != null);
    }

    /// <summary>Runs frames until the condition holds; fails after the timeout.</summary>
    public static void RunUntil(Func<bool> condition, int timeoutMs = 15000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out; log:\n" + sLog);
            StandIn.RunFrame();
            Thread.Sleep(2);
        }
    }
}
