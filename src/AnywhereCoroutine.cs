#region USING
using UnityEngine;
#endregion USING

namespace LANNOLIX.Coroutines
{
	/// <summary>
	/// Singleton made on first access, like NetworkHandler.instance. Coroutines that no component
	/// owns are started on unmanaged.
	/// </summary>
	public sealed class AnywhereCoroutine : MonoBehaviour
	{
		private static AnywhereCoroutine _instance;

		public static AnywhereCoroutine Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameObject("AnywhereCoroutine").AddComponent<AnywhereCoroutine>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}

		public MonoBehaviour unmanaged
		{
			get { return this; }
		}
	}
}
