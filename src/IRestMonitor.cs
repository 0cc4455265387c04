#region USING
using System.Collections.Generic;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	/// <summary>
	/// RestMonitor's public members, through which a caller enables, sizes, reads and clears it.
	/// </summary>
	public interface IRestMonitor
	{
		bool isEnabled { get; set; }

		bool verboseLogging { get; set; }

		int byteSize { get; }

		int count { get; }

		int maxBytes { get; set; }

		int maxCount { get; set; }

		bool isFull { get; }

		void GetRequests(List<RestRequestData> refRequests);

		void LogRequestData(RestRequestData restRequestData);

		void Clear();
	}
}
