using System.Collections.Generic;
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Ng.Connections.Vtp
{
	/// <summary>
	/// What the host keeps for the tunnel between runs: the proxies and options the proxy access
	/// server gave, and where the proxy search stands. Getters give -1 (or null) when nothing is
	/// stored yet. Times are milliseconds.
	/// </summary>
	public interface ISettings
	{
		/// <summary>
		/// Identifies the device to the proxy access server.
		/// </summary>
		string GetDeviceId();

		Dictionary<string, string> GetOptions();
		void SetOptions(Dictionary<string, string> options);

		List<VtpSettings.Proxy> GetProxies();
		void SetProxies(List<VtpSettings.Proxy> proxies);

		List<VtpSettings.Proxy> GetEmergencyProxies();
		void SetEmergencyProxies(List<VtpSettings.Proxy> proxies);

		/// <summary>
		/// Position in an address record's end points.
		/// </summary>
		int GetPosition();
		void SetPosition(int position);

		/// <summary>
		/// The current time; any fixed origin.
		/// </summary>
		long GetTime();

		long GetTimedStartTime();
		void SetTimedStartTime(long time);

		int GetTimedStartPosition();
		void SetTimedStartPosition(int position);

		long GetSearchPositionTime();
		void ResetSearchPositionTime(long time);
	}
}
