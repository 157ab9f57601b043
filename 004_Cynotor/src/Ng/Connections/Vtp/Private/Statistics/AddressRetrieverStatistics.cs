/*
 * Keeps the address and service name of each emergency proxy that ProxyRetriever hands out, in the
 * order reported. It later copies them into the PAS request's ieAddressRetrieverStatistics array
 * and empties the list, so each entry is sent once.
 */
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;

namespace Cynotor.Ng.Connections.Vtp.Private.Statistics
{
	/// <summary>
	/// Collects the emergency proxies the ProxyRetriever handed out, until the next PAS request
	/// carries them to the server.
	/// </summary>
	public class AddressRetrieverStatistics
	{
		public static readonly AddressRetrieverStatistics Instance = new AddressRetrieverStatistics();

		private readonly List<KeyValuePair<string, string>> _Retrieved = new List<KeyValuePair<string, string>>();

		private AddressRetrieverStatistics()
		{
		}

		public void ReportRetrieved(string ip, string serviceName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				_Retrieved.Add(new KeyValuePair<string, string>(ip, serviceName));
			}
		}

		public void AddAllStatsToMessageAndClearStats(PasClientMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				foreach (KeyValuePair<string, string> r in _Retrieved)
				{
					PasClientMessage.AddressRetrieverStatistic e = message.ieAddressRetrieverStatistics[message.ieAddressRetrieverStatistics.Count];
					e.Address = r.Key;
					e.ServiceName = r.Value;
				}

				// The list is cleared only after the copy, so an entry reported between two
				// requests goes out in the next message and in no later one.
				_Retrieved.Clear();
			}
		}
	}
}
