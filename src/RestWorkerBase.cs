/*
 * Runs one REST request over a UnityWebRequest and holds what callers read afterwards: status,
 * response code, data and readable dumps. The order RestHandler follows is SendProgressUpdates
 * when queued, Send as a coroutine, Handle to run the completion command, then Clear to dispose
 * the request and recycle the command. Send tries up to three times and logs each attempt to
 * RestMonitor. When a monitor-full command is set, Send hands a full monitor to it and empties it.
 * Cancel may come at any point and stops the running attempt and any retry.
 */
#region USING
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines;
using UnityEngine;
using UnityEngine.Networking;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	public abstract class RestWorkerBase : IRestWorker
	{
		#region Variables
		/// <summary>
		/// A hash of a new Guid, drawn once per instance at construction.
		/// </summary>
		public int workerId = Guid.NewGuid().GetHashCode();
		private const string ERROR_REQUEST_TIMEOUT = "Request timeout";
		protected UnityWebRequest www;
		protected WorkerProgress wwwProgress;
		protected IParamCommand<RestWorkerBase> _onCompleteCommand;
		protected IParamCommand<RestWorkerBase> onMonitorFullCommand;
		private bool hasError = false;
		private bool cancelRest = false;
		private bool isSending = false;
		/// <summary>
		/// RestHandler sorts its queue by this in descending order, so a higher value is sent
		/// sooner.
		/// </summary>
		public int priority = 0;
		#endregion Variables

		#region Methods
		public abstract void CreateWebRequest();

		protected void SetOnCompleteCommand(IParamCommand<RestWorkerBase> onComplete)
		{
			_onCompleteCommand = onComplete;
		}
		#endregion Methods

		#region RestWorkerBase Methods
		
		/// <summary>
		/// Cached from the last attempt and reset to 0 before each one, so it reads 0 until a first
		/// attempt completes.
		/// </summary>
		public long responseCode { get; protected set; }

		/// <summary>
		/// Clear nulls each field it releases, so running it again here after an explicit Clear
		/// does nothing more.
		/// </summary>
		~RestWorkerBase()
		{
			Clear();
		}

		/// <summary>
		/// Worked cases: 204 gives SUCCESS200, 0 (no response yet) gives UNKNOWN_FUTURE, 302 gives
		/// REDIRECTS300, 404 gives CLIENT_ERROR400, and 503 or any code of 500 and up gives
		/// SERVER_ERROR500.
		/// </summary>
		public ResponseCodeType responseCodeType
		{
			get
			{
                if(responseCode >= 200 && responseCode < 300)
                {
                    return ResponseCodeType.SUCCESS200;
                }
                else if (responseCode < 200)
                {
                    return ResponseCodeType.UNKNOWN_FUTURE;
                }
                else if (responseCode < 400)
                {
                    return ResponseCodeType.REDIRECTS300;
                }
                else if (responseCode < 500)
                {
                    return ResponseCodeType.CLIENT_ERROR400;
                }
				
				return ResponseCodeType.SERVER_ERROR500;
			}

		}
		
		/// <summary>
		/// hasError is set only by Send, so a worker that has not been sent reports success.
		/// </summary>
		public virtual bool WasSuccessful()
		{
			return !hasError;
		}

		public virtual bool WasCanceled()
		{
			return cancelRest;
		}
		
		/// <summary>
		/// Unlike responseCode, this reads the live request, so it needs a request that Clear has
		/// not yet disposed.
		/// </summary>
		public virtual long GetResponseCode()
		{
			return www.responseCode;
		}

		/// <summary>
		/// Reads the request currently held, which Send replaces on each retry.
		/// </summary>
		public float GetProgress()
		{
			return www.downloadProgress;
		}

		public string GetError()
		{
			return www.error;
		}

		public int Timeout
		{
			get { return www.timeout; }
			set { www.timeout = value; }
		}

		/// <summary>
		/// RestHandler.QueueWorker calls this on queueing, so the coroutine starts before the send
		/// does.
		/// </summary>
		public void SendProgressUpdates()
		{
			if (wwwProgress != null)
				AnywhereCoroutine.Instance.unmanaged.StartCoroutine(wwwProgress(new RestProgress(this)));
		}

		public virtual object GetData()
		{
			if (www != null && www.downloadHandler != null)
			{
				return www.downloadHandler.data;
			}

			return null;
		}

		/// <summary>
		/// Returns 0 when there is no request or download handler, as after Clear.
		/// </summary>
		public virtual long GetDataSize()
		{
			if (www != null && www.downloadHandler != null)
			{
				return www.downloadHandler.data.Length;
			}

			return 0;
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual IEnumerator Send()
		{
			// A worker canceled before sending is marked as failed without any request going out.
			if (cancelRest)
			{
				hasError = true;
				yield break;
			}
			
			isSending = true;
			bool successful = false;
			int maxRetry = 3;
			// maxRetry counts attempts, not extra retries: at most three requests are sent.
			for (int retry = 0; retry < maxRetry; retry++)
			{
				responseCode = 0;
				float startTime = Time.realtimeSinceStartup;
				yield return www.SendWebRequest();
				float timeTaken = Time.realtimeSinceStartup - startTime;
				responseCode = www.responseCode;
				if (!string.IsNullOrEmpty(www.error))
				{
					if (www.error == ERROR_REQUEST_TIMEOUT)
					{
						Debug.LogError(string.Format("{0}.Send() Request timed out in {1} seconds on URL {2}", GetType().Name, www.timeout, www.url));
					}
                    else
                    {
                        Debug.LogError(GetType().Name + ".Send() failed with the error : \"" + www.error + "\" on " + www.url);
                    }
                }
				
				// One record is written per attempt, so a worker that fails all three times adds
				// three records; the monitor keeps them only while enabled.
				RestMonitor.Instance.LogRequestData(new RestRequestData
				{
					requestMethod = www.method,
					requestUrl = www.url,
					requestDomain = www.uri.Host,
					responseCode = www.responseCode.ToString(),
					responseTime = timeTaken,
					responseError = www.error,
					responseSize = GetDataSize(),
					dateTime = DateTime.Now
				});

				if (onMonitorFullCommand != null)
				{
					// The full command sees this worker, and the monitor is emptied only after it
					// returns, so the command can read the records first.
					if (RestMonitor.Instance.isFull)
					{
						onMonitorFullCommand.Execute(this);
						RestMonitor.Instance.Clear();
					}
					else
					{
						onMonitorFullCommand.Recycle();
					}
				}

				// HTTP error statuses such as 500 count as failure here and are retried like
				// network errors.
				if (!www.isNetworkError && !www.isHttpError)
				{
					//	Successful Send
					successful = true;
					break;
				}
				// Waits grow with the attempt index: 0.5 s after the first failure, 1.5 s after
				// the second, and none after the last.
				if (retry < (maxRetry - 1))
				{
					// A UnityWebRequest can be sent only once, so each retry disposes the old
					// request and builds a new one through CreateWebRequest, with the old one's
					// timeout and flat-data headers.
					yield return new WaitForSeconds((1f * retry) + .5f);
					// A worker canceled in flight or during the wait sends no retry.
					if (cancelRest)
					{
						break;
					}
					// Timeout and headers live on the old request, so they are read before it is
					// disposed.
					int timeout = www.timeout;
					string contentType = www.GetRequestHeader("Content-Type");
					string accept = www.GetRequestHeader("Accept");
                    www.Dispose();
                    www = null;
                    CreateWebRequest();
					www.timeout = timeout;
					if (!string.IsNullOrEmpty(contentType))
					{
						www.SetRequestHeader("Content-Type", contentType);
					}
					if (!string.IsNullOrEmpty(accept))
					{
						www.SetRequestHeader("Accept", accept);
					}
                }
			}

			// www still holds the last attempt, so GetError and the warning report its error; a
			// cancel that broke out of the retries also ends here as a failure.
			if (successful == false)
            {
                hasError = true;
				Debug.LogWarning("<color=cyan>Error with UnityWebRequest to: " + www.url + " </color>" +
					   " \n " + "Error:" + www.error);
			}
			
			isSending = false;
		}

		/// <summary>
		/// Abort is called only while Send is running; a worker canceled while still queued is
		/// stopped by the check at the start of Send.
		/// </summary>
		public virtual void Cancel()
		{
			cancelRest = true;
			if (isSending)
			{
                www.Abort();
			}
		}

		/// <summary>
		/// After this, methods that read www without a null check, such as GetResponseCode,
		/// GetProgress and ToStringReadable, must not be called.
		/// </summary>
		public void Clear()
		{
			if (www != null)
			{
				www.Dispose();
				www = null;
			}

			if (_onCompleteCommand != null)
			{
				_onCompleteCommand.Recycle();
				_onCompleteCommand = null;
			}

			wwwProgress = null;
		}

		/// <summary>
		/// RestHandler calls this after Send whether or not it succeeded, so the command receives
		/// failed and canceled workers too.
		/// </summary>
		public void Handle()
		{
			if (_onCompleteCommand != null)
				_onCompleteCommand.Execute(this);
		}

		/// <summary>
		/// Writes the bytes as decimal values in C# array syntax, each followed by a comma: {1, 2}
		/// becomes "new byte[] { 1, 2, }".
		/// </summary>
		public string PrintByteArray(byte[] bytes)
		{
			var sb = new StringBuilder("new byte[] { ");
			foreach (var b in bytes)
			{
				sb.Append(b + ", ");
			}
			sb.Append("}");
			return sb.ToString();
		}

		/// <summary>
		/// Request headers are listed only when set. The response headers, code, status, error,
		/// data and text follow only once a response code other than 0 exists.
		/// </summary>
		public string ToStringReadable()
		{
			StringBuilder response = new StringBuilder();

			// Display Request Header.
			response.AppendFormat("[RequestHeader]");
			if (www.GetRequestHeader("Accept") != "")
			{
				response.AppendFormat("{0}[Accept] = {1}", Environment.NewLine, www.GetRequestHeader("Accept"));
			}

			if (www.GetRequestHeader("Content-Type") != "")
			{
				response.AppendFormat("{0}[Content-Type] = {1}", Environment.NewLine, www.GetRequestHeader("Content-Type"));
			}

			if (www.GetRequestHeader("X-FBS-MessageId") != "")
			{
				response.AppendFormat("{0}[X-FBS-MessageId] = {1}", Environment.NewLine, www.GetRequestHeader("X-FBS-MessageId"));
			}

			if (www.GetRequestHeader("Host") != "")
			{
				response.AppendFormat("{0}[Host] = {1}", Environment.NewLine, www.GetRequestHeader("Host"));
			}
			if (www.GetRequestHeader("Content-Length") != "")
			{
				response.AppendFormat("{0}[Content-Length] = {1}", Environment.NewLine, www.GetRequestHeader("Content-Length"));
			}
			if (www.GetRequestHeader("X-Unity-Version") != "")
			{
				response.AppendFormat("{0}[X-Unity-Version] = {1}", Environment.NewLine, www.GetRequestHeader("X-Unity-Version"));
			}
			if (www.GetRequestHeader("Accept-Encoding") != "")
			{
				response.AppendFormat("{0}[Accept-Encoding] = {1}", Environment.NewLine, www.GetRequestHeader("Accept-Encoding"));
			}
			if (www.GetRequestHeader("User-Agent") != "")
			{
				response.AppendFormat("{0}[User-Agent] = {1}", Environment.NewLine, www.GetRequestHeader("User-Agent"));
			}

			response.AppendFormat("{0}[URI] = {1}", Environment.NewLine, www.url);

			if (www.uploadHandler != null && www.uploadHandler.data != null)
			{
				response.AppendFormat("{0}[RequestData] = {1}", Environment.NewLine, System.Text.Encoding.UTF8.GetString(www.uploadHandler.data));
			}

			if (this.www.responseCode == 0)
			{

				return response.ToString();
			}

			// Append response code.
			response.AppendFormat("{0}[ResponseHeader]", Environment.NewLine);
			// Display returned headers.
			foreach (string sKey in www.GetResponseHeaders().Keys)
			{
				response.AppendFormat("{0}[{1}] = {2}", Environment.NewLine, sKey, www.GetResponseHeader(sKey));
			}

			response.AppendFormat("{0}[ResponseCode] = {1}", Environment.NewLine, this.www.responseCode);

			response.AppendFormat("{0}[Status] = {1}", Environment.NewLine, this.hasError ? "Fail" : "Success");

			if (www.error != null)
			{
				response.AppendFormat("{0}[Error] = {1}", Environment.NewLine, www.error);
			}

			if (www.downloadHandler != null && www.downloadHandler.data != null)
			{
				response.AppendFormat("{0}[ResponseData] = {1}", Environment.NewLine, System.Text.Encoding.UTF8.GetString(www.downloadHandler.data));
			}

			if (www.downloadHandler != null && www.downloadHandler.text != null)
			{
				response.AppendFormat("{0}[ResponseText] = {1}", Environment.NewLine, www.downloadHandler.text);
			}

			return response.ToString();
		}

		public string GetResponseStatus()
		{
			string returnSTR = "";

			returnSTR += "Response code = " + this.www.responseCode + "\n";
			// Only codes 200 through 299 read as Success; anything else, including 0 before a
			// response, reads as Fail.
			if (www.responseCode >= 200 && www.responseCode <= 299)
			{
				returnSTR += "Success" + "\n\n";
			}
			else
			{
				returnSTR += "Fail" + "\n\n";
			}

			return returnSTR;
		}

		/// <summary>
		/// The body is decoded as UTF-8, and the result is empty when there is no download data.
		/// </summary>
		public string GetResponseBody()
		{
			string returnSTR = "";
			if (this.www.downloadHandler != null && this.www.downloadHandler.data != null)
			{
				returnSTR += "Response Body = " + System.Text.Encoding.UTF8.GetString(this.www.downloadHandler.data);
			}

			return returnSTR;
		}

		public string GetWebURL()
		{
			return www.url;
		}
		#endregion Methods
	}
}
