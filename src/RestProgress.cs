/*
 * Exposes a worker's download progress to progress coroutines, reporting 1 when it has no worker.
 */
#region USING
using UnityEngine;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	public class RestProgress
	{
		private RestWorkerBase worker;
		public RestProgress(RestWorkerBase worker)
		{
			this.worker = worker;
		}

		public float CurrentProgress
		{
			get
			{
				if (worker == null)
					return 1;

				return worker.GetProgress();
			}
		}
	}
}
