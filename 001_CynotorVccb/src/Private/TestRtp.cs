/*
 * Probes whether RTP-style UDP traffic gets through by resolving a probe host name, opening a UDP
 * connection to port 8192 on the first address returned, sending a short burst of 36-byte packets
 * and waiting for echoes. Start arms two DNS timers and issues the first lookup. Each expiry of
 * the interval timer issues another lookup until five have gone out, and the first HostResolved
 * cancels the rest and both DNS timers before opening the UDP connection. ITimers.Expired tells
 * the four timers apart by comparing the handle it receives with the stored handle fields, so each
 * handle must be nulled or replaced once its timer is cancelled or has fired. The outcome goes to
 * the ITestRtp callback: Ok after four valid echoes, Failed on DNS exhaustion, DNS or UDP timeout,
 * or a connection drop with no host left to try, and ForceVTP when an echo is checked for the
 * marker bytes.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Connections.Udp;
using Cynotor.Ng.Dns;

namespace Cynotor.Vccb.Private
{
  ///////////////////////////////////////////////////////////////////////////
  ///////////////////////////////////////////////////////////////////////////
  public class TestRtp: ITimers, IUdp, IDns
  {
    static uint paramDnsAttemptInterval = 1000;          // ms
    static uint paramTotalDnsTimeoutMs = 5000; // maximum DNS query time in MS before client switches to other media
    /// <summary>
    /// Window for the UDP echo exchange, counted from the start of the connection, so a connection
    /// that never comes up fails the test too.
    /// </summary>
    static uint paramUdpTestTimeout = 3000;
    static uint paramUdpSendTimeoutMs = 20; // Interval between UDP packets sent by client
    /// <summary>
    /// Caps how many lookups may be issued per host and also sizes _pDnsQueryInfoList; with a 1000
    /// ms interval the fifth lookup goes out at about 4 s, just before the 5000 ms total timeout.
    /// </summary>
    static int paramDnsNumberOfAttempts = 5;

    ///////////////////////////////////////////////////////////////////////////
    private ITestRtp _iTestRtp;
    /// <summary>
    /// Seeded in Start from the low 16 bits of the clock ticks; also draws the random starting
    /// sequence number for each lookup attempt.
    /// </summary>
    private Random rnd;
    /// <summary>
    /// Index of the probe host in use; SelectNext advances it and gives up once it passes 1.
    /// </summary>
    private int _iIcmpNr;
    /// <summary>
    /// Valid echoes counted by IUdp.Data; reaching exactly 4 reports success.
    /// </summary>
    private uint _uiRxCount;
    /// <summary>
    /// Packets sent on the current connection; its low byte is written into each packet, and the
    /// send timer stops rearming once it reaches 6.
    /// </summary>
    private uint _uiTxCount;
    /// <summary>
    /// Number of lookups issued for the current host, which is also the next free slot in
    /// _pDnsQueryInfoList; Down resets it to 0 before switching host.
    /// </summary>
    private int _iNumberOfDnsQueryAttempts;
    /// <summary>
    /// Opaque handles returned by the timer and UDP services; Expired compares against these by
    /// reference, so a null field means that timer is not expected to fire.
    /// </summary>
    private object _SystemReferenceTimerDnsAttemptInterval;
    private object _SystemReferenceTimerTotalDnsTimeout;
    private object _SystemReferenceTimerUdpTestTimeout;
    private object _SystemReferenceTimerUdpSendTimeout;
    private object _SystemReferenceUdpConnection;
    /// <summary>
    /// Per-lookup bookkeeping. Because it is a struct, the value passed as the DNS user reference
    /// is a boxed copy taken at the call, so callbacks rely only on iAttemptNumber and reach the
    /// live entry through the array.
    /// </summary>
    private struct TDnsQueryInfo
    {
      public bool bActive;
      public DnsRequest pSystemReference;
      public int iAttemptNumber;
    }
    private TDnsQueryInfo[] _pDnsQueryInfoList;
    private IVtpConnectionSelector _iConnectionSelector;
    RtpHeader m_cRtpHeader = new RtpHeader();
    private string _sIcmp = "icmp.rtpprobe.example";

    ///////////////////////////////////////////////////////////////////////////
    public TestRtp()
    {
      // One slot per allowed lookup; slots are reused from index 0 after Down resets the attempt
      // count.
      _pDnsQueryInfoList = new TDnsQueryInfo[paramDnsNumberOfAttempts];
    }

    ///////////////////////////////////////////////////////////////////////////
    public void Start(IVtpConnectionSelector iVtpConnectionSelector, ITestRtp iTestRtp)
    {
      using (CLogTrace.FunctionEntry())
      {
        _iTestRtp = iTestRtp;
        _iConnectionSelector = iVtpConnectionSelector;

        // Masking keeps only the low 16 bits of the tick count, so the seed is always in 0 to
        // 65535.
        rnd = new Random((int)DateTime.Now.Ticks & 0x0000FFFF);
        _iIcmpNr = rnd.Next(1);

        if (_iIcmpNr == 0)
        {
          _sIcmp = "icmp1.rtpprobe.example";
        }
        else
        {
          _sIcmp = "icmp2.rtpprobe.example";
        }
        cynotor.ng.logtrace.Trace("Random selection = {0} => {1}", _iIcmpNr, _sIcmp);

        // Both DNS timers are armed before the first lookup; the interval timer drives further
        // attempts and the total timer bounds the whole DNS phase.
        CTimers.Instance.Start(paramDnsAttemptInterval, this, null, out _SystemReferenceTimerDnsAttemptInterval);
        CTimers.Instance.Start(paramTotalDnsTimeoutMs, this, null, out _SystemReferenceTimerTotalDnsTimeout);
        // The counters are reset before StartTest because it uses _iNumberOfDnsQueryAttempts as
        // the slot index.
        _iNumberOfDnsQueryAttempts = 0;
        _uiRxCount = 0;
        StartTest();
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    public void Cancel()
    {
      using (CLogTrace.FunctionEntry())
      {
        //Cancel all ongoing dns queries, ready to attempt again
        for (int ii = 0; ii < _iNumberOfDnsQueryAttempts; ii++)
        {
          // Only slots below the attempt count can hold a live lookup, so the loop stops there.
          if (_pDnsQueryInfoList[ii].bActive)
          {
            _pDnsQueryInfoList[ii].pSystemReference?.Cancel();
            _pDnsQueryInfoList[ii].pSystemReference = null;
            _pDnsQueryInfoList[ii].bActive = false;
          }
        }

        // Each handle is cancelled only if set and then nulled, so calling Cancel twice, or after
        // a timer has fired and been cleared, does nothing more for it.
        if (_SystemReferenceTimerDnsAttemptInterval != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerDnsAttemptInterval);
          _SystemReferenceTimerDnsAttemptInterval = null;
        }

        if (_SystemReferenceTimerTotalDnsTimeout != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerTotalDnsTimeout);
          _SystemReferenceTimerTotalDnsTimeout = null;
        }

        if (_SystemReferenceTimerUdpTestTimeout != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerUdpTestTimeout);
          _SystemReferenceTimerUdpTestTimeout = null;
        }

        if (_SystemReferenceTimerUdpSendTimeout != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerUdpSendTimeout);
          _SystemReferenceTimerUdpSendTimeout = null;
        }

        if (_SystemReferenceUdpConnection != null)
        {
          cynotor.ng.connections.udp.Cancel(ref _SystemReferenceUdpConnection);
        }
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    private bool StartTest()
    {
      using (CLogTrace.FunctionEntry())
      {
        // Returns false without side effects once every slot is used, which tells the
        // interval-timer branch of Expired to stop rearming.
        if (_iNumberOfDnsQueryAttempts < paramDnsNumberOfAttempts)
        {
          cynotor.ng.logtrace.Trace("=========================");
          cynotor.ng.logtrace.Trace("==     TESTING RTP     ==");
          cynotor.ng.logtrace.Trace("=========================");
          cynotor.ng.logtrace.Trace("DNS query attempt {0}, [{1}] => [{2}]", _iNumberOfDnsQueryAttempts + 1, _iIcmpNr, _sIcmp);

          // Each attempt picks a new random starting sequence number in 0 to 65534 and restarts
          // the timestamp, so the packets sent later start from whatever the most recent attempt
          // set.
          m_cRtpHeader.m_usSequenceNumber = (ushort)rnd.Next(0xFFFF);
          m_cRtpHeader.m_uiTimestamp = 0;

          // When the failDNS test flag is set, a suffix is appended to the host name before the
          // lookup.
          if (VtpTestParameters.failDNS)
          {
            _sIcmp += "fdgdfg";
          }

          // The attempt number is stored before ResolveHost because the struct is boxed at the
          // call; bActive and pSystemReference are filled in afterwards on the array slot only.
          _pDnsQueryInfoList[_iNumberOfDnsQueryAttempts].iAttemptNumber = _iNumberOfDnsQueryAttempts;
          cynotor.ng.dns.ResolveHost(_sIcmp, _pDnsQueryInfoList[_iNumberOfDnsQueryAttempts], this, out DnsRequest dns);
          _pDnsQueryInfoList[_iNumberOfDnsQueryAttempts].bActive = true;
          _pDnsQueryInfoList[_iNumberOfDnsQueryAttempts].pSystemReference = dns;
          // Example: the first call uses slot 0 and leaves the count at 1, which HostResolved,
          // Failed and Cancel then use as their loop bound.
          _iNumberOfDnsQueryAttempts++;

          // Publishes the running count to the static measurement record.
          VtpReasonMeasurement.dnsNumberOfQueryAttempts = _iNumberOfDnsQueryAttempts;

          return true;
        }
        else
        {
          cynotor.ng.logtrace.Trace("Maximum number of attempts reached");
          return false;
        }
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void SelectNext()
    {
      using (CLogTrace.FunctionEntry())
      {
        // if receiving side has problems with NAT, include the other host
        _iIcmpNr++;
        // Starting from 0, the first drop moves to 1 and retries with the second host; a second
        // drop reaches 2, which cancels everything and reports failure.
        if (_iIcmpNr == 1)
        {
          _sIcmp = "icmp2.rtpprobe.example";
        }
        else
        {
          Cancel();
          _iTestRtp?.ITestRtp_Failed();
          return;
        }

        // The DNS timers are rearmed because HostResolved cancelled them before the UDP connection
        // was opened.
        CTimers.Instance.Start(paramDnsAttemptInterval, this, null, out _SystemReferenceTimerDnsAttemptInterval);
        CTimers.Instance.Start(paramTotalDnsTimeoutMs, this, null, out _SystemReferenceTimerTotalDnsTimeout);
        StartTest();
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void CheckIfAllDnsQueryAttemptsFailed()
    {
      using (CLogTrace.FunctionEntry())
      {
        // Failure is declared only when all allowed lookups have been issued and none is still
        // active; an earlier Failed callback just marks its slot and waits for the remaining
        // attempts or the timers.
        if (_iNumberOfDnsQueryAttempts == paramDnsNumberOfAttempts)
        {
          bool bAllFailed = true;
          for (int ii = 0; ii < _iNumberOfDnsQueryAttempts; ii++)
          {
            if (_pDnsQueryInfoList[ii].bActive)
            {
              bAllFailed = false;
              break;
            }
          }

          if (bAllFailed)
          {
            Cancel();
            _iTestRtp?.ITestRtp_Failed();
          }
        }
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void SendBuffer()
    {
      using (CLogTrace.FunctionEntry())
      {
        // Packet layout: the header written by EncodeHeader, the send counter's low byte at 12,
        // four marker bytes at 16 to 19, and zeros elsewhere; the receive side checks the same
        // length and offsets.
        byte[] buffer = new byte[36];

        m_cRtpHeader.EncodeHeader(buffer);
        // pretend to send 160 bytes to increase sequence numbers and timestamps
        m_cRtpHeader.m_usSequenceNumber++;
        m_cRtpHeader.m_uiTimestamp += 160;

        // The cast keeps only the low 8 bits, and the post-increment writes the count from before
        // this send, so the first packet carries 0.
        buffer[12] = (byte)_uiTxCount++;

        buffer[16] = 0xAD;
        buffer[17] = 0xE1;
        buffer[18] = 0xA1;
        buffer[19] = 0xDE;

        cynotor.ng.connections.udp.Send(_SystemReferenceUdpConnection, buffer, 36);
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void IUdp.Up(object systemReference, object clientReference)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The send timer is armed before the first send; with the rearm limit in Expired this
        // yields six packets, numbered 0 to 5, about 20 ms apart.
        CTimers.Instance.Start(paramUdpSendTimeoutMs, this, null, out _SystemReferenceTimerUdpSendTimeout);
        SendBuffer();
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void IUdp.Down(object systemReference, object clientReference, string description)
    {
      using (CLogTrace.FunctionEntry())
      {
        // Resetting the attempt count lets SelectNext start a fresh set of lookups from slot 0 for
        // the next host.
        _iNumberOfDnsQueryAttempts = 0;
        SelectNext();
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void IUdp.Data(object systemReference, object clientReference, byte[] Data, int DataSize)
    {
      using (CLogTrace.FunctionEntry())
      {
        // A packet counts only when it is 36 bytes long and the 32-bit value at offset 12, read in
        // the machine's byte order, is below 50; the sender writes its counter there.
        if ((DataSize == 36) && (BitConverter.ToUInt32(Data, 12) < 50))
        {
          cynotor.ng.logtrace.Trace("IConnectionResultUdpConnectionData rx'd packet {0}", _uiRxCount);
          _uiRxCount++;
          // The marker check runs only when no custom connection type is set; each valid echo then
          // reports ForceVTP(false) unless it carries the marker bytes.
          if (Connection._CustomConnectionType == null)
          {
            // Marker bytes end the test: both UDP timers and the connection are closed, then
            // ForceVTP(true) is reported before Failed.
            if (Data[16] == 0xBA && Data[17] == 0x5E && Data[18] == 0xBA && Data[19] == 0x11)
            {
              cynotor.ng.logtrace.Trace("Packet contains magic number for ForceVTP");
              if (_SystemReferenceTimerUdpTestTimeout != null)
              {
                CTimers.Instance.Cancel(_SystemReferenceTimerUdpTestTimeout);
                _SystemReferenceTimerUdpTestTimeout = null;
              }

              if (_SystemReferenceTimerUdpSendTimeout != null)
              {
                CTimers.Instance.Cancel(_SystemReferenceTimerUdpSendTimeout);
                _SystemReferenceTimerUdpSendTimeout = null;
              }

              cynotor.ng.connections.udp.Cancel(ref _SystemReferenceUdpConnection);

              _iTestRtp?.ITestRtp_ForceVTP(true);
              _iTestRtp?.ITestRtp_Failed();
            }
            else
            {
              _iTestRtp?.ITestRtp_ForceVTP(false);
            }
          }
        }

        // Evaluated for every incoming packet, valid or not; example: the fourth valid echo raises
        // the count from 3 to 4, and Ok is reported after the timers and connection are closed.
        if (_uiRxCount == 4)
        {
          cynotor.ng.logtrace.Trace("4 UDP packets received! UDP test succes, cancel other UDP sessions");

          if (_SystemReferenceTimerUdpTestTimeout != null)
          {
            CTimers.Instance.Cancel(_SystemReferenceTimerUdpTestTimeout);
            _SystemReferenceTimerUdpTestTimeout = null;
          }

          if (_SystemReferenceTimerUdpSendTimeout != null)
          {
            CTimers.Instance.Cancel(_SystemReferenceTimerUdpSendTimeout);
            _SystemReferenceTimerUdpSendTimeout = null;
          }

          cynotor.ng.connections.udp.Cancel(ref _SystemReferenceUdpConnection);

          _iTestRtp?.ITestRtp_Ok();
        }
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void ITimers.Expired(object systemReference, object clientReference)
    {
      using (CLogTrace.FunctionEntry())
      {
        // Handles are compared by reference; a handle nulled after cancelling no longer matches
        // any branch.
        if (systemReference == _SystemReferenceTimerDnsAttemptInterval)
        {
          cynotor.ng.logtrace.Trace("Timer: DnsAttemptIntervalTimer fired");
          // Each expiry issues one more lookup and rearms while StartTest succeeds; with a 1000 ms
          // interval, attempts go out at 0, 1, 2, 3 and 4 s, and the expiry at 5 s finds all five
          // slots used and clears the handle.
          if (StartTest())
          {
            CTimers.Instance.Start(paramDnsAttemptInterval, this, null, out _SystemReferenceTimerDnsAttemptInterval);
          }
          else
          {
            _SystemReferenceTimerDnsAttemptInterval = null;
          }
        }
        else if (systemReference == _SystemReferenceTimerTotalDnsTimeout)
        {
          cynotor.ng.logtrace.Trace("Timer: TotalDnsTimeoutTimer fired");
          // Marks the DNS phase as timed out, cancels every lookup still running and reports
          // failure.
          VtpReasonMeasurement.dnsQueryTimedOut = true;
          for (int ii = 0; ii < _iNumberOfDnsQueryAttempts; ii++)
          {
            if (_pDnsQueryInfoList[ii].bActive)
            {
              _pDnsQueryInfoList[ii].pSystemReference?.Cancel();
              _pDnsQueryInfoList[ii].pSystemReference = null;
              _pDnsQueryInfoList[ii].bActive = false;
            }
          }
          _iTestRtp?.ITestRtp_Failed();
        }
        else if (systemReference == _SystemReferenceTimerUdpSendTimeout)
        {
          cynotor.ng.logtrace.Trace("Timer: UdpSendTimer fired");
          // Cleared before sending because a fired timer's handle is not reused; Start supplies a
          // new handle when rearming.
          _SystemReferenceTimerUdpSendTimeout = null;
          SendBuffer();

          if (_uiTxCount < 6)
          {
            CTimers.Instance.Start(paramUdpSendTimeoutMs, this, null, out _SystemReferenceTimerUdpSendTimeout);
          }
        }
        else if (systemReference == _SystemReferenceTimerUdpTestTimeout)
        {
          cynotor.ng.logtrace.Trace("Timer: UdpTimer fired");
          // Marks the UDP test as failed and records how many echoes arrived before the connection
          // is closed.
          _SystemReferenceTimerUdpTestTimeout = null;

          VtpReasonMeasurement.udpTestFailed = true;
          VtpReasonMeasurement.udpTestRxCount = (int)_uiRxCount;

          // Clearing the send handle makes any later expiry of that timer match no branch.
          _SystemReferenceTimerUdpSendTimeout = null;
          cynotor.ng.connections.udp.Cancel(ref _SystemReferenceUdpConnection);

          _iTestRtp?.ITestRtp_Failed();
        }
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void IDns.HostResolved(List<IPAddress> Addresses, object UserRef)
    {
      using (CLogTrace.FunctionEntry())
      {
        // The user reference is the boxed copy made at ResolveHost, so only its iAttemptNumber
        // identifies which slot answered.
        TDnsQueryInfo info = (TDnsQueryInfo)UserRef;
        cynotor.ng.logtrace.Trace("_iNumberOfDnsQueryAttempts: {0}", _iNumberOfDnsQueryAttempts);
        // Every active slot is marked inactive, and all slots except the one that answered are
        // also cancelled.
        for (int ii = 0; ii < _iNumberOfDnsQueryAttempts; ii++)
        {
          if (_pDnsQueryInfoList[ii].bActive == true)
          {
            _pDnsQueryInfoList[ii].bActive = false;
            if (_pDnsQueryInfoList[ii].iAttemptNumber != info.iAttemptNumber)
            {
              _pDnsQueryInfoList[ii].pSystemReference?.Cancel();
              _pDnsQueryInfoList[ii].pSystemReference = null;
            }
          }
        }

        // Both DNS timers stop here, so neither a new lookup nor the total timeout fires during
        // the UDP phase; SelectNext rearms them if the connection drops.
        if (_SystemReferenceTimerDnsAttemptInterval != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerDnsAttemptInterval);
          _SystemReferenceTimerDnsAttemptInterval = null;
        }

        if (_SystemReferenceTimerTotalDnsTimeout != null)
        {
          CTimers.Instance.Cancel(_SystemReferenceTimerTotalDnsTimeout);
          _SystemReferenceTimerTotalDnsTimeout = null;
        }

        // The counters restart for the new connection; the send counter also bounds the burst to
        // six packets.
        _uiRxCount = 0;
        _uiTxCount = 0;

        cynotor.ng.logtrace.Trace("Address={0}, Port=8192", Addresses.First());
        string sIpAddress = Addresses.First().ToString();
        // When the failUDP test flag is set, a suffix is appended to the address string.
        if (VtpTestParameters.failUDP)
        {
          sIpAddress += "dsfsfdsfd";
        }

        // The test timer is armed before the connection is started, and this object receives its
        // Up, Down and Data callbacks.
        CTimers.Instance.Start(paramUdpTestTimeout, this, null, out _SystemReferenceTimerUdpTestTimeout);
        cynotor.ng.connections.udp.Start(this, null, out _SystemReferenceUdpConnection, sIpAddress, 8192);
      }
    }

    ///////////////////////////////////////////////////////////////////////////
    void IDns.Results(List<string> ResultStrings, object UserRef)
    {
    }

    ///////////////////////////////////////////////////////////////////////////
    void IDns.Failed(object UserRef)
    {
      using (CLogTrace.FunctionEntry())
      {
        TDnsQueryInfo info = (TDnsQueryInfo)UserRef;

        // Records the failure in the static measurements, then clears the slot named by the
        // attempt number so CheckIfAllDnsQueryAttemptsFailed sees it as finished.
        VtpReasonMeasurement.dnsQueryFailed = true;
        VtpReasonMeasurement.dnsNumberOfQueryAttemptsFailedThroughInterface++;

        _pDnsQueryInfoList[info.iAttemptNumber].bActive = false;
        CheckIfAllDnsQueryAttemptsFailed();
      }
    }
  }
}
