/*
 * Keeps one persistent component that tests internet reachability by sending GET requests to a
 * configurable list of hosts in turn, stopping at the first that answers without a network error.
 * CheckInternetConnection is a coroutine the caller has to start. It stores the result in a
 * private flag read by IsConnectedToInternet and passes it to an optional command at the end.
 */
#region USING
using System.Collections;
using LANNOLIX.Commands;
using UnityEngine;
using UnityEngine.Networking;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	[ExecuteInEditMode]
	public sealed class NetworkHandler : MonoBehaviour
	{
		/// <summary>
		/// Static singleton property
		/// </summary>
		private static NetworkHandler _instance;
		public static NetworkHandler instance {
			get {
				if (_instance == null)
				{
					_instance = new GameObject("NetworkHandler").AddComponent<NetworkHandler>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}

		/// <summary>
		/// Variables
		/// </summary>
		[SerializeField]
		private string[] internetTestAddresses = new string[] { "www.gstatic.com", "www.google.com", "www.sample-site.example/us" };
		private bool inNetCheck = false;

		/// <summary>
		/// Unity Methods
		/// </summary>
		public void Awake()
		{
			if (Application.isPlaying)
			{
				// In play mode only the first instance to wake becomes the singleton and survives
				// scene loads; any later one destroys its own component.
				if (_instance != null)
				{
					DestroyImmediate(this);
				}
				else
				{
					DontDestroyOnLoad(this.gameObject);
					_instance = this;
				}
			}
		}

		public void Start()
		{
			if (Application.isPlaying)
			{
				//	nothing
			}
		}

		private void OnDestroy()
		{
		}

		private void OnApplicationQuit()
		{
		}

		/// <summary>
		/// Methods
		/// </summary>
		private bool _isConnected;
		[SerializeField]
		private bool _simulateNoConnection = false;
		private bool isConnected {
			get {
				// The inspector flag overwrites the stored value with false, so the check below
				// never breaks early and every address is tried.
				if (_simulateNoConnection)
					_isConnected = false;
		
				return _isConnected;
			}
			set {
				_isConnected = value;
			}
		}

		public IEnumerator CheckInternetConnection(IParamCommand<bool> command = null)
		{
			inNetCheck = true;

			//	try each addresses until one returns with a success.
			for (int i = 0; i < internetTestAddresses.Length; ++i)
			{
				//	Setup Request
				UnityWebRequest www = UnityWebRequest.Get(internetTestAddresses[i]);
				www.timeout = 5;

				//	Send Request and wait
				yield return www.SendWebRequest();

				//	Check success
				if (www.isNetworkError == false)
				{
					isConnected = true;
				}
				else
				{
					isConnected = false;
					Debug.Log("<color=cyan> Unable to ping " + internetTestAddresses[i] + "</color>");
				}

				www.Dispose();

				if (isConnected)
					break;
			}

			inNetCheck = false;

			// With an empty address list the loop does nothing, and the command gets whatever
			// result was stored before.
			if (command != null)
				command.Execute(isConnected);
		}

		public bool IsConnectedToInternet()
		{
			return isConnected;
		}
	}
}
