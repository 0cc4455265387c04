#region USING
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using Xunit;
#endregion USING

// The library's singletons are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLIX.NetworkSystem.Tests
{
	/// <summary>
	/// The tests' one helper, a base for each test: a small HttpListener on 127.0.0.1, an enabled
	/// and empty monitor, the console where Debug writes, and the engine's frames. The path "slow"
	/// answers after 1.5 s, "big" with 256 KiB, a number with that status, any other with
	/// "hello " and the path.
	/// </summary>
	public abstract class Server : IDisposable
	{
		protected readonly string root;
		/// <summary>
		/// "method path Accept Content-Type" for each request received.
		/// </summary>
		protected readonly List<string> requests = new List<string>();
		private readonly HttpListener listener = new HttpListener();
		private readonly StringWriter console = new StringWriter();
		private readonly TextWriter previousConsole = Console.Out;

		protected Server()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(root);
			listener.Start();
			Task.Run(Listen);
			RestMonitor.Instance.Clear();
			RestMonitor.Instance.isEnabled = true;
			RestMonitor.Instance.verboseLogging = false;
			RestMonitor.Instance.maxCount = 2048;
			RestMonitor.Instance.maxBytes = 1024 * 512;
			Console.SetOut(console);
		}

		protected string log
		{
			get { return console.ToString(); }
		}

		public void Dispose()
		{
			Console.SetOut(previousConsole);
			listener.Close();
		}

		private async Task Listen()
		{
			while (true)
			{
				HttpListenerContext context = await listener.GetContextAsync();
				_ = Task.Run(async () =>
				{
					HttpListenerRequest request = context.Request;
					string path = request.Url.AbsolutePath.Trim('/');
					lock (requests)
					{
						requests.Add(string.Join(" ", request.HttpMethod, path, request.Headers["Accept"], request.Headers["Content-Type"]));
					}

					int status;
					byte[] body = path == "big" ? new byte[256 * 1024] : Encoding.UTF8.GetBytes("hello " + path);
					await Task.Delay(path == "slow" ? 1500 : 0);
					context.Response.StatusCode = int.TryParse(path, out status) ? status : 200;
					context.Response.ContentLength64 = body.Length;
					try
					{
						await context.Response.OutputStream.WriteAsync(body);
						context.Response.Close();
					}
					catch (Exception)
					{
						// The client aborted.
					}
				});
			}
		}

		/// <summary>
		/// Runs frames, as the engine's player loop would, until done or 30 s have passed.
		/// </summary>
		protected static void RunUntil(Func<bool> done)
		{
			DateTime deadline = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < deadline)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(5);
			}

			Assert.True(done(), "frames ran out");
		}

		protected static IParamCommand<RestWorkerBase> Handled(Action<RestWorkerBase> action)
		{
			return ParamCommand.Obtain<Action<RestWorkerBase>, RestWorkerBase>(action, (scope, worker) => scope(worker));
		}

		protected static void Queue(RestHandler handler, RestWorkerBase worker)
		{
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(handler.QueueWorker(worker));
		}

		/// <summary>
		/// Sets a serialized field of NetworkHandler.instance by its name, as the engine does from
		/// the scene.
		/// </summary>
		protected static void SetField(string name, object value)
		{
			typeof(NetworkHandler).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(NetworkHandler.instance, value);
		}

		protected static bool Check(params string[] addresses)
		{
			SetField("internetTestAddresses", addresses);
			List<bool> result = new List<bool>();
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(NetworkHandler.instance.CheckInternetConnection(
				ParamCommand.Obtain<List<bool>, bool>(result, (list, connected) => list.Add(connected))));
			RunUntil(() => result.Count == 1);
			return result[0];
		}
	}
}
