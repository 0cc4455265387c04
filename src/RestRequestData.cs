#region USING
using System;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	/// <summary>
	/// One attempt of a request, as RestWorkerBase.Send logs it to the RestMonitor.
	/// </summary>
	public class RestRequestData
	{
		public string requestMethod;
		public string requestUrl;
		public string requestDomain;
		public string responseCode;
		/// <summary>
		/// Seconds.
		/// </summary>
		public float responseTime;
		public string responseError;
		public long responseSize;
		public DateTime dateTime;

		/// <summary>
		/// Bytes that RestMonitor sums against maxBytes: 2 a char of the strings, plus
		/// responseTime, responseSize and dateTime's 64-bit ticks.
		/// </summary>
		public int sizeOf
		{
			get
			{
				return 2 * string.Concat(requestMethod, requestUrl, requestDomain, responseCode, responseError).Length
					+ sizeof(float) + sizeof(long) + sizeof(long);
			}
		}

		public override string ToString()
		{
			return string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2} ({3}) -> {4} in {5:0.000} s, {6} bytes, error: {7}",
				dateTime, requestMethod, requestUrl, requestDomain, responseCode, responseTime, responseSize, responseError ?? "none");
		}
	}
}
