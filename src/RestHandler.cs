#region USING
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines;
using LANNOLIX.Sort;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	/// <summary>
	/// Runs workers through coroutines with at most maxActiveWorkers active at once, taking higher
	/// priority first.
	/// </summary>
	public class RestHandler
	{
		public int maxActiveWorkers;
		public List<RestWorkerBase> workersQueue = new List<RestWorkerBase>();
		public List<RestWorkerBase> workersActive = new List<RestWorkerBase>();

		public RestHandler(int maxWorkers = 1)
		{
			maxActiveWorkers = maxWorkers;
		}

		public IEnumerator QueueWorker(RestWorkerBase worker)
		{
			//	Adds the worker to the queue and waits for it to be at the front of the queue and for fewer than the max number of workers to be active.
			workersQueue.Add(worker);

			//	Hook up queue progress updates
			worker.SendProgressUpdates();

			// The comparer takes rhs against lhs, so the queue is in descending priority and index
			// 0 holds the highest.
			workersQueue.Sort(this, (lhs, rhs, scope) =>
			{
				return rhs.priority.CompareTo(lhs.priority);
			});

			// Waits while every slot is busy or this worker is not at the front of the queue, so
			// RemoveAt(0) below removes this very worker.
			while (workersActive.Count >= maxActiveWorkers
				|| workersQueue[0] != worker)
			{
				yield return null;
			}

			workersQueue.RemoveAt(0);

			yield return AnywhereCoroutine.Instance.unmanaged.StartCoroutine(SendWorker(worker));
		}

		private IEnumerator SendWorker(RestWorkerBase worker)
		{
			//	Add work to the active work force.
			workersActive.Add(worker);
			
			//	Execute work.
			yield return worker.Send();
			
			// Handle runs before Clear disposes the request, so completion commands can still read
			// the response.
			worker.Handle();
			
			workersActive.Remove(worker);
			
			worker.Clear();
		}

		public void StopAllWorkers()
		{
			foreach (RestWorkerBase worker in workersQueue)
			{
				worker.Cancel();
			}

			foreach (RestWorkerBase worker in workersActive)
			{
				worker.Cancel();
			}
		}
	}
}
