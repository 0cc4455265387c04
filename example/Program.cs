#region USING
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using LANNOLIX.NetworkSystem;
using UnityEngine;
#endregion USING

namespace LANNOLIX.Example
{
	/// <summary>
	/// Plays the engine's part, running frames, and a caller's: queues one RestWorker per URL, the
	/// last with a higher priority, runs the internet check against the first URL's host, and
	/// prints the monitor's records.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: dotnet run --project example -- URL [URL ...]");
				return 1;
			}

			RestMonitor.Instance.isEnabled = true;
			RestMonitor.Instance.verboseLogging = true;
			RestHandler handler = new RestHandler(2);
			int handled = 0;
			for (int i = 0; i < args.Length; i++)
			{
				RestWorker worker = new RestWorker(args[i], ParamCommand.Obtain<string, RestWorkerBase>(args[i], (url, self) =>
				{
					handled++;
					Console.WriteLine("{0}: {1} {2}, successful: {3}, {4}", url, self.responseCode, self.responseCodeType, self.WasSuccessful(), self.GetResponseBody());
				}), null, false, PrintProgress);
				worker.priority = i == args.Length - 1 ? 1 : 0;
				AnywhereCoroutine.Instance.unmanaged.StartCoroutine(handler.QueueWorker(worker));
			}

			// The engine sets this serialized field from the scene; here it is set by its name.
			typeof(NetworkHandler).GetField("internetTestAddresses", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(NetworkHandler.instance, new string[] { new Uri(args[0]).Authority });
			bool checkDone = false;
			AnywhereCoroutine.Instance.unmanaged.StartCoroutine(NetworkHandler.instance.CheckInternetConnection(
				ParamCommand.Obtain<string, bool>("internet", (name, connected) =>
				{
					checkDone = true;
					Console.WriteLine("{0}: {1}", name, connected);
				})));

			while (handled < args.Length || !checkDone)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(10);
			}

			List<RestRequestData> records = new List<RestRequestData>();
			RestMonitor.Instance.GetRequests(records);
			Console.WriteLine("monitor: {0} records, {1} bytes", records.Count, RestMonitor.Instance.byteSize);
			foreach (RestRequestData record in records)
			{
				Console.WriteLine(record);
			}

			return 0;
		}

		private static IEnumerator PrintProgress(RestProgress progress)
		{
			float current = -1;
			while (current < 1)
			{
				if (progress.CurrentProgress != current)
				{
					current = progress.CurrentProgress;
					Console.WriteLine("progress: {0:0.00}", current);
				}

				yield return null;
			}
		}
	}
}
