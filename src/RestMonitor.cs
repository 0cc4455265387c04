/*
 * Collects a record of each logged REST request in one shared monitor while it is enabled, along
 * with the running total of their reported sizes. The monitor counts as full at 2048 records or
 * 512 KiB by default, but it keeps accepting records past that. RestWorkerBase.Send checks isFull
 * and clears the monitor after its full command has run.
 */
#region USING
using System.Collections.Generic;
using UnityEngine;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	public class RestMonitor : IRestMonitor
	{
		#region Fields
		private static IRestMonitor _instance;
		private List<RestRequestData> _requestData;
		private int _byteSize;
		#endregion Fields

		#region Properties
		public static IRestMonitor Instance
		{
			get { return RestMonitor._instance ?? (RestMonitor._instance = new RestMonitor()); }
		}

		public bool isEnabled { get; set; }

		public bool verboseLogging { get; set; }

		public int byteSize
		{
			get { return _byteSize; }
			private set { _byteSize = value; }
		}

		public int count
		{
			get { return _requestData.Count; }
		}

		public int maxBytes { get; set; }

		public int maxCount { get; set; }

		public bool isFull
		{
			get
			{
				return count >= maxCount || byteSize >= maxBytes;
			}
		}

		#endregion Properties

		#region Constructor
		public RestMonitor()
		{
			maxCount = 2048;
			maxBytes = 1024 * 512;
			isEnabled = false;
			// The list is presized to the count limit at construction; changing maxCount later
			// does not resize it.
			this._requestData = new List<RestRequestData>(maxCount);
		}
		#endregion Constructor

		#region Methods
		public void GetRequests(List<RestRequestData> refRequests)
		{
			if (refRequests == null)
			{
				return;
			}

			// The caller's list is emptied first and then filled from the monitor, so a later
			// Clear here leaves the caller's list intact.
			refRequests.Clear();
			foreach (RestRequestData requestData in _requestData)
			{
				refRequests.Add(requestData);
			}
		}

		public void LogRequestData(RestRequestData restRequestData)
		{
			if (isEnabled)
			{
				_requestData.Add(restRequestData);
				byteSize += restRequestData.sizeOf;
				if (verboseLogging)
				{
					UnityEngine.Debug.Log(restRequestData.ToString());
					// The full warning shows only when verbose logging is on.
					if (isFull)
					{
						UnityEngine.Debug.LogWarning("Rest Monitor Is Full.  Consider Dispatching Queue.");
					}
				}
			}
		}

		public void Clear()
		{
			this._requestData.Clear();
			byteSize = 0;
		}
		#endregion Methods
	}
}
