/*
 * Builds REST workers. Each constructor stores the URI and payload, creates the request from the
 * URI, attaches a completion command and an optional progress coroutine, and for sendingFlat
 * requests sets matching Content-Type and Accept headers. Constructors taking the obsolete
 * WorkerHandler delegate wrap it in a command, so the base class only ever runs commands.
 * CreateWebRequest is also what RestWorkerBase.Send calls to rebuild the request between retries.
 */
#region USING
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Networking;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	public enum RestWorkerTypes
	{
		AssetBundle,
		Protocol,
		Post_Bytes,
	}

	public delegate void WorkerHandler( RestWorkerBase worker );
	/// <summary>
	/// A progress coroutine receives a RestProgress it can poll; RestWorkerBase starts it when the
	/// worker is queued.
	/// </summary>
	public delegate IEnumerator WorkerProgress(RestProgress progress);

	public class RestWorker : RestWorkerBase
	{
		public byte[] data;

		public WWWForm wwwForm;

		public string uri = "";

		#region Construct Get
		public RestWorker(string uri, IParamCommand<RestWorkerBase> wwwHandler, byte[] data, bool sendingFlat, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			this.data = data;
			// uri must be set first because CreateWebRequest reads it, and headers can only be set
			// once the request exists.
			CreateWebRequest();
			SetOnCompleteCommand(wwwHandler);
			this.wwwProgress = wwwProgress;

			if (sendingFlat)
			{
				// Send copies these two headers onto each rebuilt request, so they hold across
				// retries.
				this.www.SetRequestHeader("Content-Type", "application/x-fb");
				this.www.SetRequestHeader("Accept", "application/x-fb");
			}
		}

		public RestWorker(string uri, IParamCommand<RestWorkerBase> wwwHandler, IParamCommand<RestWorkerBase> onMonitorFullCommand, byte[] data, bool sendingFlat, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			this.data = data;
			CreateWebRequest();
			SetOnCompleteCommand(wwwHandler);
			this.onMonitorFullCommand = onMonitorFullCommand;
			this.wwwProgress = wwwProgress;

			if (sendingFlat)
			{
				this.www.SetRequestHeader("Content-Type", "application/x-fb");
				this.www.SetRequestHeader("Accept", "application/x-fb");
			}
		}
		[Obsolete("This method is obsolete in favor of IParamCommand WWWHandlers", false)]
		public RestWorker( string uri, WorkerHandler wwwHandler, byte[] data, bool sendingFlat, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			this.data = data;
			CreateWebRequest();
			
			if( wwwHandler != null )
			{
				// The delegate becomes the command's scope, and the lambda calls it with the
				// finished worker; Clear later recycles the command. A null handler leaves no
				// completion command, so Handle does nothing.
				SetOnCompleteCommand(ParamCommand.Obtain<WorkerHandler, RestWorkerBase>(wwwHandler,
					(scope, self) =>
					{
						scope(self);
					}));
			}
			
			this.wwwProgress = wwwProgress;

			if (sendingFlat)
			{
				this.www.SetRequestHeader("Content-Type", "application/x-fb");
				this.www.SetRequestHeader("Accept", "application/x-fb");
			}
		}
		[Obsolete("This method is obsolete in favor of IParamCommand WWWHandlers", false)]
		public RestWorker( string uri, WorkerHandler wwwHandler, IParamCommand<RestWorkerBase> onMonitorFullCommand, byte[] data, bool sendingFlat, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			this.data = data;
			CreateWebRequest();
			if( wwwHandler != null )
			{
				SetOnCompleteCommand(ParamCommand.Obtain<WorkerHandler, RestWorkerBase>(wwwHandler,
					(scope, self) =>
					{
						scope(self);
					}));
				
			}
			this.onMonitorFullCommand = onMonitorFullCommand;
			this.wwwProgress = wwwProgress;

			if (sendingFlat)
			{
				this.www.SetRequestHeader("Content-Type", "application/x-fb");
				this.www.SetRequestHeader("Accept", "application/x-fb");
			}
		}

		public override void CreateWebRequest()
		{
			// Reads only uri, so it must be set before this is called; Send calls this again for
			// each retry.
			www = UnityWebRequest.Get(uri);
		}

		#endregion Construct Get

		#region Construct Post
		public RestWorker(string uri, bool postWorker, WorkerHandler wwwHandler, WWWForm wwwForm, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			data = null;
			this.wwwForm = wwwForm;
			CreateWebRequest();
			if( wwwHandler != null )
			{
				SetOnCompleteCommand(ParamCommand.Obtain<WorkerHandler, RestWorkerBase>(wwwHandler,
					(scope, self) =>
					{
						scope(self);
					}));
			}
			this.wwwProgress = wwwProgress;
		}

		public RestWorker(string uri, bool postWorker, WorkerHandler wwwHandler = null, WorkerProgress wwwProgress = null)
		{
			this.uri = uri;
			// This overload leaves data and wwwForm at null and sets no headers.
			CreateWebRequest();
			
			if( wwwHandler != null )
			{
				SetOnCompleteCommand(ParamCommand.Obtain<WorkerHandler, RestWorkerBase>(wwwHandler,
					(scope, self) =>
					{
						scope(self);
					}));
			}
			
			this.wwwProgress = wwwProgress;
		}
		#endregion Construct Post
	}
}
