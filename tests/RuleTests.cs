/*
 * Checks single rules, branches and error paths on the same shared singletons that JobTests uses:
 * status-code bands, the monitor's limits, copying, clearing and disabling, the timeout text,
 * command pooling, and the internet check with no addresses or a refused one.
 */
#region USING
using System;
using System.Collections.Generic;
using LANNOLIX.Commands;
using Xunit;
#endregion USING

namespace LANNOLIX.NetworkSystem.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the jobs rest on.
	/// </summary>
	public class RuleTests : Server
	{
		/// <summary>
		/// Sets responseCode directly without sending anything, so responseCodeType can be read for
		/// any code.
		/// </summary>
		private sealed class CodeWorker : RestWorker
		{
			public CodeWorker(long code) : base("127.0.0.1", false)
			{
				responseCode = code;
			}
		}

		[Fact]
		public void ResponseCodeTypeBands()
		{
			// Each code falls in the band of its hundreds, and 0 gives UNKNOWN_FUTURE.
			Assert.Equal(ResponseCodeType.UNKNOWN_FUTURE, new CodeWorker(0).responseCodeType);
			Assert.Equal(ResponseCodeType.SUCCESS200, new CodeWorker(204).responseCodeType);
			Assert.Equal(ResponseCodeType.REDIRECTS300, new CodeWorker(304).responseCodeType);
			Assert.Equal(ResponseCodeType.CLIENT_ERROR400, new CodeWorker(404).responseCodeType);
			Assert.Equal(ResponseCodeType.SERVER_ERROR500, new CodeWorker(500).responseCodeType);
		}

		[Fact]
		public void MonitorIsFullByCountOrBytesAndClears()
		{
			IRestMonitor monitor = RestMonitor.Instance;
			RestRequestData record = new RestRequestData { requestMethod = "GET", requestUrl = "http://127.0.0.1/" };
			Assert.Equal(2 * 20 + 20, record.sizeOf);
			monitor.maxCount = 2;
			monitor.LogRequestData(record);
			Assert.False(monitor.isFull);
			// With maxCount 2, the monitor is full as soon as the second record is in.
			monitor.LogRequestData(record);
			Assert.True(monitor.isFull);

			monitor.maxCount = 2048;
			// maxBytes is 180. The two records already logged hold 120 bytes, so the monitor is
			// not full; the third reaches exactly 180 and fills it.
			monitor.maxBytes = 3 * record.sizeOf;
			Assert.False(monitor.isFull);
			monitor.LogRequestData(record);
			Assert.True(monitor.isFull);

			List<RestRequestData> copy = new List<RestRequestData> { null };
			// The null placeholder is gone afterwards, so GetRequests replaces the list's
			// contents, and the copy keeps its records after Clear.
			monitor.GetRequests(copy);
			monitor.Clear();
			Assert.Equal(new RestRequestData[] { record, record, record }, copy);
			Assert.Equal(0, monitor.count + monitor.byteSize);
			monitor.isEnabled = false;
			// While disabled, the monitor ignores what it is given.
			monitor.LogRequestData(record);
			Assert.Equal(0, monitor.count);
		}

		[Fact]
		public void TimeoutIsLoggedAsTimedOut()
		{
			bool handled = false;
			RestWorker worker = new RestWorker(root + "slow", Handled(w => handled = true), null, false);
			worker.Timeout = 1;
			Queue(new RestHandler(), worker);
			RunUntil(() => handled);

			Assert.Contains("RestWorker.Send() Request timed out in 1 seconds on URL " + root + "slow", log);
			List<RestRequestData> records = new List<RestRequestData>();
			RestMonitor.Instance.GetRequests(records);
			Assert.Equal("Request timeout", records[0].responseError);
		}

		[Fact]
		public void RecycledCommandIsPooledOnceAndDoesNothing()
		{
			int runs = 0;
			IParamCommand<int> command = ParamCommand.Obtain<object, int>(null, (scope, n) => runs += n);
			command.Recycle();
			// A second Recycle must not push the command again; if it did, the two Obtain calls
			// below could hand out the same object.
			command.Recycle();
			command.Execute(1);

			Assert.Equal(0, runs);
			Assert.NotSame(ParamCommand.Obtain<object, int>(null, null), ParamCommand.Obtain<object, int>(null, null));
		}

		[Fact]
		public void InternetCheckWithEmptyOrRefusedAddresses()
		{
			Assert.True(Check(new Uri(root).Authority));
			// With no addresses, the check repeats the outcome of the check before it: true after
			// the reachable server, false after the refused port.
			Assert.True(Check());
			Assert.False(Check("127.0.0.1:1"));
			Assert.Contains("Unable to ping 127.0.0.1:1", log);
			Assert.False(Check());
		}
	}
}
