/*
 * Keeps one record per reported proxy outcome, each a VtpSettings.Statistics filled through the
 * private add helper. AddAllStatsToMessageAndClearStats copies the records into a PAS request's
 * ieProxyStatistics array and then empties the list. add creates and resets a record and sets its
 * address, service name, status and additional info. The calling Report method then fills in only
 * the numbers that apply to that outcome. Probe reports go through addProbe, which also sets the
 * thresholds and measurements.
 */
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Ng.Connections.Vtp.Private.Statistics
{
	/// <summary>
	/// Collects what happened with each proxy tried, one record per report, until the next PAS
	/// request carries them to the server.
	/// </summary>
	public class ProxyStatistics
	{
		/// <summary>
		/// VtpSettings.Statistics.status of a record.
		/// </summary>
		public enum EStatus
		{
			/// <summary>
			/// These numbers are stored in each record's status field and copied unchanged to the
			/// message's Status, so renumbering a member changes what is sent.
			/// </summary>
			ConnectionFailed = 1,
			DisconnectedInPasSession = 2,
			DisconnectedWhileProbing = 3,
			ConnectedEmergency = 4,
			PassedProbe = 5,
			FailedProbe = 6,
		}

		public static readonly ProxyStatistics Instance = new ProxyStatistics();

		private readonly List<VtpSettings.Statistics> _Records = new List<VtpSettings.Statistics>();

		private ProxyStatistics()
		{
		}

		private VtpSettings.Statistics add(string ip, string serviceName, EStatus status, string additionalInfo)
		{
			VtpSettings.Statistics s = new VtpSettings.Statistics();
			// Each record is new and reset before its fields are set, so any number a report does
			// not set keeps whatever reset gives it.
			s.reset();
			s.address = IpAddress.StringToInt(ip);
			s.serviceName = serviceName;
			s.status = (int)status;
			s.additionalInfo = additionalInfo ?? "";
			_Records.Add(s);
			return s;
		}

		public void ReportConnectionFailed(string ip, string serviceName, string additionalInfo, int socketError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				add(ip, serviceName, EStatus.ConnectionFailed, additionalInfo).socketError = socketError;
			}
		}

		public void ReportDisconnectedInPasSession(string ip, string serviceName, string additionalInfo, int socketError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				add(ip, serviceName, EStatus.DisconnectedInPasSession, additionalInfo).socketError = socketError;
			}
		}

		public void ReportDisconnectedWhileProbing(string ip, string serviceName, string additionalInfo, int nrOfProbePackets, int payloadSizeBytes, int socketError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				VtpSettings.Statistics s = add(ip, serviceName, EStatus.DisconnectedWhileProbing, additionalInfo);
				s.appliedNrOfProbePackets = nrOfProbePackets;
				s.appliedPayloadSizeBytes = payloadSizeBytes;
				s.socketError = socketError;
			}
		}

		public void ReportConnectedEmergency(string ip, string serviceName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// inUse is set only here and for PassedProbe records. The failure records and
				// FailedProbe leave it as reset gives it.
				add(ip, serviceName, EStatus.ConnectedEmergency, "").inUse = true;
			}
		}

		public void ReportPassedProbe(string ip, string serviceName, int nrOfProbePackets, int payloadSizeBytes, int maxRoundtripThresholdMs, int maxDelayThresholdMs, int maxRoundtripMs, int totalRoundtripMs, double averageMs, double standardDeviationMs)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				addProbe(ip, serviceName, EStatus.PassedProbe, nrOfProbePackets, payloadSizeBytes, maxRoundtripThresholdMs, maxDelayThresholdMs, maxRoundtripMs, totalRoundtripMs, averageMs, standardDeviationMs).inUse = true;
			}
		}

		public void ReportFailedProbe(string ip, string serviceName, int nrOfProbePackets, int payloadSizeBytes, int maxRoundtripThresholdMs, int maxDelayThresholdMs, int maxRoundtripMs, int totalRoundtripMs, double averageMs, double standardDeviationMs)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				addProbe(ip, serviceName, EStatus.FailedProbe, nrOfProbePackets, payloadSizeBytes, maxRoundtripThresholdMs, maxDelayThresholdMs, maxRoundtripMs, totalRoundtripMs, averageMs, standardDeviationMs);
			}
		}

		/// <summary>
		/// The record has no fields for the average and the standard deviation; they go into the
		/// additional info as text.
		/// </summary>
		private VtpSettings.Statistics addProbe(string ip, string serviceName, EStatus status, int nrOfProbePackets, int payloadSizeBytes, int maxRoundtripThresholdMs, int maxDelayThresholdMs, int maxRoundtripMs, int totalRoundtripMs, double averageMs, double standardDeviationMs)
		{
			// The invariant culture keeps the decimal point a dot on any locale. For example, an
			// average of 12.34 and a deviation of 3.06 give "Average 12.3 ms, standard deviation
			// 3.1 ms".
			VtpSettings.Statistics s = add(ip, serviceName, status, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Average {0:0.0} ms, standard deviation {1:0.0} ms", averageMs, standardDeviationMs));
			s.appliedNrOfProbePackets = nrOfProbePackets;
			s.appliedPayloadSizeBytes = payloadSizeBytes;
			s.appliedMaxRoundtripThresholdMs = maxRoundtripThresholdMs;
			s.appliedMaxDelayThresholdMs = maxDelayThresholdMs;
			// measuredRoundtripMs receives the largest round trip and measuredDelayMs the total of
			// the round trips, as the caller passes them.
			s.measuredRoundtripMs = maxRoundtripMs;
			s.measuredDelayMs = totalRoundtripMs;
			return s;
		}

		public void AddAllStatsToMessageAndClearStats(PasClientMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				foreach (VtpSettings.Statistics s in _Records)
				{
					// Each record takes the array element at the current count, so its entries
					// follow those already in the message, in report order.
					PasClientMessage.ProxyStatistic e = message.ieProxyStatistics[message.ieProxyStatistics.Count];
					e.Address = IpAddress.IntToString(s.address);
					e.ServiceName = s.serviceName;
					e.InUse = s.inUse;
					e.Status = s.status;
					e.AdditionalInfo = s.additionalInfo;
					e.SocketError = s.socketError;
					e.AppliedMaxRoundtripThresholdMs = s.appliedMaxRoundtripThresholdMs;
					e.AppliedMaxDelayThresholdMs = s.appliedMaxDelayThresholdMs;
					e.AppliedNrOfProbePackets = s.appliedNrOfProbePackets;
					e.AppliedPayloadSizeBytes = s.appliedPayloadSizeBytes;
					e.MeasuredRoundtripMs = s.measuredRoundtripMs;
					e.MeasuredDelayMs = s.measuredDelayMs;
				}

				// Clearing only after every record is copied means each record is sent in exactly
				// one request.
				_Records.Clear();
			}
		}
	}
}
