// Stand-in for the engine (UnityEngine): coroutines and the frame loop that resumes them. It is
// not the engine.
#region USING
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
#endregion USING

namespace UnityEngine
{
	/// <summary>
	/// A running routine. Each frame resumes it by what it yielded last: null, the next frame;
	/// WaitForSeconds, once that time has passed; a Coroutine, once it has ended; an IEnumerator,
	/// run as a nested coroutine and waited for; an AsyncOperation, once isDone.
	/// </summary>
	public sealed class Coroutine
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		private IEnumerator routine;
		private object waitFor;
		private float resumeAt;
		private bool done;

		internal static Coroutine Start(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { routine = routine };
			running.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		internal bool Resume()
		{
			Coroutine nested = waitFor as Coroutine;
			AsyncOperation operation = waitFor as AsyncOperation;
			if (!done
				&& (nested == null || nested.done)
				&& (operation == null || operation.isDone)
				&& (!(waitFor is WaitForSeconds) || Time.realtimeSinceStartup >= resumeAt))
			{
				Step();
			}

			return done;
		}

		/// <summary>
		/// An exception is logged and ends this coroutine.
		/// </summary>
		private void Step()
		{
			try
			{
				done = !routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				done = true;
			}

			waitFor = done ? null : routine.Current;
			if (waitFor is IEnumerator)
			{
				waitFor = Start((IEnumerator)waitFor);
			}
			else if (waitFor is WaitForSeconds)
			{
				resumeAt = Time.realtimeSinceStartup + ((WaitForSeconds)waitFor).seconds;
			}
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class AsyncOperation
	{
		internal UnityWebRequest request;

		public bool isDone
		{
			get { return request.state.done; }
		}
	}

	/// <summary>
	/// Stand-in only: the engine's player loop. The example and the tests call RunFrame in a loop.
	/// </summary>
	public static class EngineLoop
	{
		/// <summary>
		/// Publishes the requests' state, then resumes each coroutine that was running when the
		/// frame began.
		/// </summary>
		public static void RunFrame()
		{
			UnityWebRequest.PublishAll();
			foreach (Coroutine coroutine in Coroutine.running.ToArray())
			{
				if (coroutine.Resume())
				{
					Coroutine.running.Remove(coroutine);
				}
			}
		}
	}
}
