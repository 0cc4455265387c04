#region USING
using System.Collections;
#endregion USING

namespace LANNOLIX.NetworkSystem
{
	/// <summary>
	/// Bands of the HTTP status code; see RestWorkerBase.responseCodeType.
	/// </summary>
	public enum ResponseCodeType
	{
		UNKNOWN_FUTURE,
		SUCCESS200,
		REDIRECTS300,
		CLIENT_ERROR400,
		SERVER_ERROR500,
	}

	/// <summary>
	/// The calls that RestHandler makes on a worker.
	/// </summary>
	public interface IRestWorker
	{
		void SendProgressUpdates();

		IEnumerator Send();

		void Handle();

		void Cancel();

		void Clear();
	}
}
