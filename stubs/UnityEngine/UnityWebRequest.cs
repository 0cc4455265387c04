// Stand-in for the engine (UnityEngine.Networking): a web request handed on to System.Net.Http's
// HttpClient, so it really goes out over HTTP. It is not the engine.
#region USING
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
#endregion USING

namespace UnityEngine.Networking
{
	/// <summary>
	/// The transfer runs on the thread pool and fills next; PublishAll copies it to state when a
	/// frame starts, so every coroutine of one frame sees the same request.
	/// </summary>
	public sealed class UnityWebRequest : IDisposable
	{
		internal struct State
		{
			public bool done;
			public bool networkError;
			public long responseCode;
			public string error;
			public long received;
			public long length;
			public byte[] body;
			public Dictionary<string, string> headers;
		}

		private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
		private static readonly List<UnityWebRequest> sending = new List<UnityWebRequest>();
		private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly object gate = new object();
		private State next;
		internal State state;
		private CancellationTokenSource cancel;
		private bool aborted;

		public string method { get; private set; }

		public string url { get; private set; }

		public Uri uri
		{
			get { return new Uri(url); }
		}

		/// <summary>
		/// Seconds; 0 for none.
		/// </summary>
		public int timeout { get; set; }

		public DownloadHandler downloadHandler { get; private set; }

		/// <summary>
		/// A GET has no body to upload.
		/// </summary>
		public UploadHandler uploadHandler
		{
			get { return null; }
		}

		public long responseCode
		{
			get { return state.responseCode; }
		}

		public string error
		{
			get { return state.error; }
		}

		public bool isNetworkError
		{
			get { return state.networkError; }
		}

		public bool isHttpError
		{
			get { return state.responseCode >= 400; }
		}

		public float downloadProgress
		{
			get { return state.done ? 1 : state.length > 0 ? (float)state.received / state.length : 0; }
		}

		/// <summary>
		/// A url with no scheme, like the addresses in NetworkHandler, is taken as http.
		/// </summary>
		public static UnityWebRequest Get(string url)
		{
			UnityWebRequest request = new UnityWebRequest { method = "GET", url = url.Contains("://") ? url : "http://" + url };
			request.downloadHandler = new DownloadHandler(request);
			return request;
		}

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		public string GetRequestHeader(string name)
		{
			string value;
			return requestHeaders.TryGetValue(name, out value) ? value : "";
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			return state.headers;
		}

		public string GetResponseHeader(string name)
		{
			string value;
			return state.headers != null && state.headers.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>
		/// Calling this twice starts a second transfer in this stub, unlike Unity, which throws
		/// when a request has already been sent.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			cancel = new CancellationTokenSource();
			if (timeout > 0)
			{
				cancel.CancelAfter(timeout * 1000);
			}

			sending.Add(this);
			Task.Run(Transfer);
			return new UnityWebRequestAsyncOperation { request = this };
		}

		public void Abort()
		{
			aborted = true;
			if (cancel != null)
			{
				cancel.Cancel();
			}
		}

		public void Dispose()
		{
			Abort();
		}

		internal static void PublishAll()
		{
			for (int i = sending.Count - 1; i >= 0; i--)
			{
				UnityWebRequest request = sending[i];
				lock (request.gate)
				{
					request.state = request.next;
				}

				if (request.state.done)
				{
					sending.RemoveAt(i);
				}
			}
		}

		private async Task Transfer()
		{
			try
			{
				HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
				foreach (KeyValuePair<string, string> header in requestHeaders)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
					{
						message.Content = message.Content ?? new ByteArrayContent(new byte[0]);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}

				using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					lock (gate)
					{
						next.responseCode = (long)response.StatusCode;
						next.length = response.Content.Headers.ContentLength ?? 0;
						next.headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
						if (next.responseCode >= 400)
						{
							next.error = "HTTP/" + response.Version + " " + next.responseCode + " " + response.ReasonPhrase;
						}
					}

					Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
					MemoryStream body = new MemoryStream();
					byte[] buffer = new byte[8192];
					int read;
					while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
					{
						body.Write(buffer, 0, read);
						lock (gate)
						{
							next.received += read;
						}
					}

					lock (gate)
					{
						next.body = body.ToArray();
					}
				}
			}
			catch (Exception e)
			{
				lock (gate)
				{
					next.networkError = true;
					next.error = aborted ? "Request aborted" : cancel.IsCancellationRequested ? "Request timeout" : e is HttpRequestException ? "Cannot connect to host" : e.Message;
				}
			}

			lock (gate)
			{
				next.done = true;
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	/// <summary>
	/// The body received so far is handed on once the transfer ends, on HTTP errors too.
	/// </summary>
	public class DownloadHandler
	{
		private readonly UnityWebRequest request;

		internal DownloadHandler(UnityWebRequest request)
		{
			this.request = request;
		}

		public byte[] data
		{
			get { return request.state.body ?? new byte[0]; }
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(data); }
		}
	}

	public class UploadHandler
	{
		public byte[] data { get; private set; }
	}
}
