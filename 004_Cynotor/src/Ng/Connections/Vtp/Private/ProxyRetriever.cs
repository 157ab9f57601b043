using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.Connections.Vtp.Private.Statistics;

namespace Cynotor.Ng.Connections.Vtp.Private
{
	/// <summary>
	/// Results of ProxyRetriever: one Success per attempt while emergency proxies are left, then
	/// Finished.
	/// </summary>
	public interface IProxyRetrieverInterface
	{
		void Success(object systemReference, object clientReference, VtpSettings.Proxy proxy);
		void Finished(object systemReference, object clientReference);
	}

	/// <summary>
	/// Walks the emergency proxies that ISettings holds. Start reports the first, each
	/// StartNextAttempt the next, and once the list is used up every attempt reports Finished.
	/// Results always come from a timer, never inside the call, because the caller changes state
	/// after calling.
	/// </summary>
	public class ProxyRetriever : ITimers
	{
		private class Retrieval
		{
			public IProxyRetrieverInterface Interface;
			public object ClientReference;
			public List<VtpSettings.Proxy> Proxies;
			public int Position;
			public object SystemReferenceTimer;
		}

		public void Start(IProxyRetrieverInterface interFace, object clientReference, out object systemReference, ISettings settings)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Retrieval retrieval = new Retrieval
				{
					Interface = interFace,
					ClientReference = clientReference,
					Proxies = settings.GetEmergencyProxies() ?? new List<VtpSettings.Proxy>(),
					Position = 0
				};

				cynotor.ng.logtrace.FwTrace(Activity.Vtp, "{0} emergency proxies", retrieval.Proxies.Count);

				systemReference = retrieval;
				StartNextAttempt(retrieval);
			}
		}

		public void StartNextAttempt(object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Retrieval retrieval = (Retrieval)systemReference;

				if (retrieval.SystemReferenceTimer == null)
				{
					cynotor.ng.timersv2.Start(0, this, retrieval, out retrieval.SystemReferenceTimer);
				}
			}
		}

		public void Cancel(ref object systemReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Retrieval retrieval = systemReference as Retrieval;

				if (retrieval != null && retrieval.SystemReferenceTimer != null)
				{
					cynotor.ng.timersv2.Cancel(ref retrieval.SystemReferenceTimer);
				}

				systemReference = null;
			}
		}

		void ITimers.Expired(object systemReference, object clientReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Retrieval retrieval = (Retrieval)clientReference;
				retrieval.SystemReferenceTimer = null;

				if (retrieval.Position < retrieval.Proxies.Count)
				{
					VtpSettings.Proxy stored = retrieval.Proxies[retrieval.Position++];
					// Marked as emergency whatever the host stored, so a successful connect is
					// counted as an emergency one.
					VtpSettings.Proxy proxy = new VtpSettings.Proxy(stored.Address, stored.ServiceName, true);

					AddressRetrieverStatistics.Instance.ReportRetrieved(IpAddress.IntToString(proxy.Address), proxy.ServiceName);
					retrieval.Interface.Success(retrieval, retrieval.ClientReference, proxy);
				}
				else
				{
					retrieval.Interface.Finished(retrieval, retrieval.ClientReference);
				}
			}
		}
	}
}
