extern alias MetaServerStandIn;

using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
	protected EngineTest()
	{
		EngineLoop.Reset();
		string data = Path.Combine(Path.GetTempPath(), "AllGunsBlazing.Tests", GetType().Name);
		if (Directory.Exists(data))
			Directory.Delete(data, true);
		Directory.CreateDirectory(data);
		EngineLoop.SetDataPath(data);
	}

	protected static void RunFrames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineLoop.RunFrame();
	}

	// Runs frames until done, giving the meta server's replies real time to arrive.
	protected static bool RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			EngineLoop.RunFrame();
			Thread.Sleep(2);
		}
		return done();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}
}

// The meta server stand-in for the tests: the one AGB_META_SERVER names (.ci/run starts it),
// else one started here on a free loopback port.
public static class TestMetaServer
{
	static string url;

	public static string Url
	{
		get
		{
			lock (typeof(TestMetaServer))
			{
				if (url == null)
					url = Start();
				return url;
			}
		}
	}

	static string Start()
	{
		string configured = Environment.GetEnvironmentVariable("AGB_META_SERVER");
		if (!string.IsNullOrEmpty(configured))
			return configured;

		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		new Thread(() => MetaServerStandIn::GameServer.Program.Main(new[] { "--port", port.ToString() })) { IsBackground = true }.Start();
		string address = "http://127.0.0.1:" + port + "/";
		using (HttpClient client = new HttpClient())
		{
			for (int i = 0; i < 100; i++)
			{
				try
				{
					client.GetStringAsync(address + "TC/").Wait();
					break;
				}
				catch (AggregateException)
				{
					Thread.Sleep(50);
				}
			}
		}
		Environment.SetEnvironmentVariable("AGB_META_SERVER", address);
		return address;
	}
}
