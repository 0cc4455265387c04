/*
 * Runs each job end to end. A test builds RestWorkers against the local server that Server starts,
 * queues them on a RestHandler through AnywhereCoroutine, and runs frames with RunUntil until its
 * handled commands have fired. It then checks what those commands saw, the server's requests list,
 * the RestMonitor's records and the console log. The monitor, NetworkHandler.instance and the
 * console are shared, and Server's constructor clears and re-enables the monitor and takes over
 * the console before each test.
 */
#region USING
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLIX.Commands;
using UnityEngine;
using Xunit;
#endregion USING

namespace LANNOLIX.NetworkSystem.Tests
{
	/// <summary>
	/// One test for each job of ../shared/jobs.md, through the library as a caller joins it.
	/// </summary>
	public class JobTests : Server
	{
		[Fact]
		public void GetRequestHandsTheWorkerToItsHandler()
		{
			List<string> seen = new List<string>();
			// The path file answers "hello file", which is 10 bytes, so 10 is the data size
			// expected in the joined string below.
			RestWorker worker = new RestWorker(root + "file", Handled(w => seen.Add(string.Join("|", w.responseCode, w.responseCodeType, w.GetDataSize(),
				w.GetResponseBody(), w.GetResponseStatus(), w.GetWebURL(), w.GetError() == null))), null, true);
#pragma warning disable CS0618
			RestWorker post = new RestWorker(root + "post", true, w => seen.Add(w.GetWebURL() + " " + ((byte[])w.GetData()).Length));
#pragma warning restore CS0618
			RestHandler handler = new RestHandler(2);
			Queue(handler, worker);
			Queue(handler, post);
			// The two handlers may fire in either order, so the asserts use Contains rather than
			// positions.
			RunUntil(() => seen.Count == 2);

			Assert.Contains("200|SUCCESS200|10|Response Body = hello file|Response code = 200\nSuccess\n\n|" + root + "file|True", seen);
			Assert.Contains(root + "post 10", seen);
			Assert.Contains("GET file application/x-fb application/x-fb", requests);
			Assert.Contains("GET post  ", requests);
		}

		[Fact]
		public void FailedRequestIsTriedThreeTimesThenWarned()
		{
			string status = null;
			// The path 404 makes the server answer with that status, so every attempt fails.
			// status is set only when the handler finally runs, with the Timeout value appended.
			RestWorker worker = new RestWorker(root + "404", Handled(w => status = w.GetResponseStatus() + w.Timeout), null, true);
			worker.Timeout = 5;
			Queue(new RestHandler(), worker);
			RunUntil(() => status != null);

			Assert.False(worker.WasSuccessful());
			Assert.Equal("Response code = 404\nFail\n\n5", status);
			// Three attempts reach the server and three records reach the monitor; a responseSize
			// of 9 is the length of "hello 404".
			Assert.Equal(3, requests.Count(r => r == "GET 404 application/x-fb application/x-fb"));
			Assert.Contains("Warning: <color=cyan>Error with UnityWebRequest to: " + root + "404", log);
			List<RestRequestData> records = new List<RestRequestData>();
			RestMonitor.Instance.GetRequests(records);
			Assert.Equal(3, records.Count);
			Assert.All(records, r => Assert.Equal("GET " + root + "404 127.0.0.1 404 HTTP/1.1 404 Not Found 9",
				string.Join(" ", r.requestMethod, r.requestUrl, r.requestDomain, r.responseCode, r.responseError, r.responseSize)));
			// Gaps of at least 0.5 s and then 1.5 s between the records' times show the wait
			// growing between attempts.
			Assert.True((records[1].dateTime - records[0].dateTime).TotalSeconds >= 0.5);
			Assert.True((records[2].dateTime - records[1].dateTime).TotalSeconds >= 1.5);
		}

		[Fact]
		public void CancelBeforeOrWhileSending()
		{
			int handled = 0;
			RestWorker early = new RestWorker(root + "early", Handled(w => handled++), null, false);
			RestWorker late = new RestWorker(root + "slow", Handled(w => handled++), null, false);
			RestWorker waiting = new RestWorker(root + "404", Handled(w => handled++), null, false);
			// early is canceled before it is queued and never reaches the server. late asks for
			// slow, which answers after 1.5 s, and waiting asks for 404, which fails at once.
			early.Cancel();
			RestHandler handler = new RestHandler(3);
			Queue(handler, early);
			Queue(handler, late);
			Queue(handler, waiting);
			// The first record is waiting's failed first attempt, logged while late is still
			// waiting for its answer, so both cancels below land while requests are in flight.
			RunUntil(() => RestMonitor.Instance.count == 1);
			late.Cancel();
			waiting.Cancel();
			// Each canceled worker's handler still runs, so handled reaches 3.
			RunUntil(() => handled == 3);

			Assert.True(early.WasCanceled());
			Assert.False(early.WasSuccessful());
			Assert.DoesNotContain(requests, r => r.Contains("early"));
			Assert.True(late.WasCanceled());
			Assert.False(late.WasSuccessful() || waiting.WasSuccessful());
			List<RestRequestData> records = new List<RestRequestData>();
			RestMonitor.Instance.GetRequests(records);
			Assert.Equal(new string[] { "HTTP/1.1 404 Not Found", "Request aborted" }, records.Select(r => r.responseError));
			Assert.Equal(2, requests.Count);
		}

		[Fact]
		public void QueueRunsOneAtATimeByPriorityThenQueueOrder()
		{
			// With one slot, a worker starts only after the one before it has been handled.
			RestHandler handler = new RestHandler(1);
			List<string> order = new List<string>();
			foreach (string name in new string[] { "a", "b", "c", "d" })
			{
				// The handler reads the request, so Handle must come before Clear.
				RestWorker worker = new RestWorker(root + name, Handled(w => order.Add(w.GetWebURL().Substring(root.Length))), null, false);
				worker.priority = name == "c" ? 5 : 0;
				Queue(handler, worker);
			}

			int mostActive = 0;
			RunUntil(() =>
			{
				// This is sampled once a frame, so mostActive is the largest count seen at a
				// frame's end.
				mostActive = Math.Max(mostActive, handler.workersActive.Count);
				return order.Count == 4;
			});

			// a comes first although c has the higher priority. StartCoroutine runs QueueWorker up
			// to its first yield, so, as the order shows, a is already active before c is queued.
			// c then goes ahead of b and d, which keep their queue order.
			Assert.Equal(new string[] { "a", "c", "b", "d" }, order);
			Assert.Equal(1, mostActive);
		}

		[Fact]
		public void StopAllWorkersCancelsQueuedAndActive()
		{
			int handled = 0;
			RestWorker active = new RestWorker(root + "slow", Handled(w => handled++), null, false);
			RestWorker queued = new RestWorker(root + "queued", Handled(w => handled++), null, false);
			RestHandler handler = new RestHandler(1);
			Queue(handler, active);
			Queue(handler, queued);
			// The handler is stopped before any frame has run. queued never reaches the server,
			// and both handlers still run.
			handler.StopAllWorkers();
			RunUntil(() => handled == 2);

			Assert.True(active.WasCanceled());
			Assert.True(queued.WasCanceled());
			Assert.False(queued.WasSuccessful());
			Assert.DoesNotContain(requests, r => r.Contains("queued"));
		}

		[Fact]
		public void ProgressRisesToOne()
		{
			List<float> seen = new List<float>();
			RestWorker worker = new RestWorker(root + "big", Handled(w => { }), null, false, progress => Watch(progress, seen));
			Queue(new RestHandler(), worker);
			RunUntil(() => seen.LastOrDefault() == 1);

			// Comparing the list with its sorted copy checks that the reported progress never
			// falls.
			Assert.Equal(seen.OrderBy(v => v), seen);
		}

		private static IEnumerator Watch(RestProgress progress, List<float> seen)
		{
			// Because this is a do-while, at least one value is recorded, and recording stops once
			// a read of 1 has been added.
			do
			{
				seen.Add(progress.CurrentProgress);
				yield return null;
			}
			while (seen[seen.Count - 1] < 1);
		}

		[Fact]
		public void FullMonitorLogsAndHandsTheWorkerOnThenClears()
		{
			// With room for one record, the first logged attempt fills the monitor. The full
			// command then receives the worker, the monitor ends empty, and verbose logging writes
			// the record's line and a warning.
			RestMonitor.Instance.maxCount = 1;
			RestMonitor.Instance.verboseLogging = true;
			List<RestWorkerBase> full = new List<RestWorkerBase>();
			bool handled = false;
			RestWorker worker = new RestWorker(root + "file", Handled(w => handled = true),
				ParamCommand.Obtain<List<RestWorkerBase>, RestWorkerBase>(full, (list, w) => list.Add(w)), null, false);
			Queue(new RestHandler(), worker);
			RunUntil(() => handled);

			Assert.Same(worker, full.Single());
			Assert.Equal(0, RestMonitor.Instance.count);
			Assert.Contains("GET " + root + "file (127.0.0.1) -> 200 in ", log);
			Assert.Contains("Warning: Rest Monitor Is Full.", log);
		}

		[Fact]
		public void ReadableDumpOfRequestAndResponse()
		{
			string dump = null;
			RestWorker worker = new RestWorker(root + "file", Handled(w => dump = w.ToStringReadable()), null, true);
			// This is taken before sending, so it holds only the request part. The dump made after
			// handling must start with it and add the response fields.
			string unsent = worker.ToStringReadable();
			Queue(new RestHandler(), worker);
			RunUntil(() => dump != null);

			Assert.EndsWith("[URI] = " + root + "file", unsent);
			Assert.StartsWith(unsent, dump);
			Assert.Contains("[Accept] = application/x-fb", dump);
			Assert.Contains("[Content-Length] = 10", dump);
			Assert.Contains("[ResponseCode] = 200", dump);
			Assert.Contains("[Status] = Success", dump);
			Assert.EndsWith("[ResponseText] = hello file", dump);
			// PrintByteArray writes a comma after every byte, the last one included.
			Assert.Equal("new byte[] { 1, 2, }", worker.PrintByteArray(new byte[] { 1, 2 }));
		}

		[Fact]
		public void InternetCheckFindsTheLocalServer()
		{
			// Port 1 refuses connections, as RuleTests shows, yet the check passes because the
			// local server is listed too.
			Assert.True(Check("127.0.0.1:1", new Uri(root).Authority));
			Assert.True(NetworkHandler.instance.IsConnectedToInternet());
			NetworkHandler second = new GameObject("NetworkHandler").AddComponent<NetworkHandler>();
			Assert.True(second == null);

			// Simulating no connection makes the check fail although the server is reachable. The
			// flag is set back before the assert because NetworkHandler.instance is shared with
			// later tests.
			SetField("_simulateNoConnection", true);
			bool offline = Check(new Uri(root).Authority);
			SetField("_simulateNoConnection", false);
			Assert.False(offline);
		}
	}
}
