/*
 * Resolves DNS records for a name through the Windows DnsQuery_W API and turns the returned native
 * record list into managed values. Each public Get method calls the private DnsQuery wrapper with
 * one record type. The wrapper runs the native query, treats a nonexistent name or an empty answer
 * as an empty result, throws Win32Exception on any other error, and walks the linked list into
 * pairs of record header and data pointer. The caller keeps only records of the type it asked for
 * and reads each data area as a type-specific struct. It then frees the whole native list in a
 * finally block once the values have been copied out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Cynotor.Ng.Dns
{
  namespace Private
  {
    public class DnsInterop
    {
      /// <summary>
      /// Standard DNS record type codes, passed as wType to the native query and compared with each
      /// returned record's wType.
      /// </summary>
      private const short DNS_TYPE_A = 0x0001;
      private const short DNS_TYPE_PTR = 0x000C;
      private const short DNS_TYPE_MX = 0x000F;
      private const short DNS_TYPE_TXT = 0x0010;
      private const short DNS_TYPE_AAAA = 0x001C;

      private const int DNS_QUERY_STANDARD = 0x00000000;
      private const int DNS_QUERY_BYPASS_CACHE = 0x00000008;
      /// <summary>
      /// Status codes for a name that does not exist and for a name with no records of the
      /// requested type; DnsQuery turns both into a successful empty result instead of an
      /// exception.
      /// </summary>
      private const int DNS_ERROR_RCODE_NAME_ERROR = 9003;
      private const int DNS_INFO_NO_RECORDS = 9501;

      /// <summary>
      /// On success ppQueryResultsSet receives the head of a native record list that has to be
      /// released with DnsRecordListFree.
      /// </summary>
      [DllImport("Dnsapi.dll", EntryPoint = "DnsQuery_W", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
      private static extern int DnsQuery(string lpstrName, short wType, Int32 options, IntPtr pExtra, ref IntPtr ppQueryResultsSet, IntPtr pReserved);

      [DllImport("Dnsapi.dll", EntryPoint = "DnsRecordListFree")]
      private static extern void DnsRecordListFree(IntPtr pRecordList, int freeType);

      /// <summary>
      /// IPv4 addresses come first, then IPv6, each from its own query; if either query throws, the
      /// caller gets no partial list.
      /// </summary>
      public static IEnumerable<IPAddress> GetIPAddresses(string domain)
      {
        var result = new List<IPAddress>(GetARecords(domain));
        result.AddRange(GetAAAARecords(domain));
        return result;
      }

      public static IEnumerable<IPAddress> GetARecords(string domain)
      {
        List<IPAddress> iplist = new List<IPAddress>();
        IntPtr ptrDnsRecord = IntPtr.Zero;
        try
        {
          List<(IntPtr, DnsRecord)> records;
          // The answer can hold records of types other than the one asked for, so each record's
          // wType is checked before its data is read as an address.
          if (DnsQuery(domain, DNS_TYPE_A, out ptrDnsRecord, out records))
          {
            foreach ((IntPtr, DnsRecord) i in records)
            {
              if (i.Item2.wType != DNS_TYPE_A)
              {
                continue;
              }
              var dataA = (DnsAData)Marshal.PtrToStructure(i.Item1, typeof(DnsAData));
              iplist.Add(new IPAddress(dataA.IpAddress));
            }
          }
        }
        finally
        {
          // The native list is valid only until it is freed here, so every value is copied into
          // managed objects inside the try block.
          if (ptrDnsRecord != IntPtr.Zero)
          {
            DnsRecordListFree(ptrDnsRecord, (int)DNS_FREE_TYPE.DnsFreeRecordList);
          }
        }
        return iplist;
      }

      public static IEnumerable<IPAddress> GetAAAARecords(string domain)
      {
        List<IPAddress> iplist = new List<IPAddress>();
        IntPtr ptrDnsRecord = IntPtr.Zero;
        try
        {
          List<(IntPtr, DnsRecord)> records;
          if (DnsQuery(domain, DNS_TYPE_AAAA, out ptrDnsRecord, out records))
          {
            foreach ((IntPtr, DnsRecord) i in records)
            {
              if (i.Item2.wType != DNS_TYPE_AAAA)
              {
                continue;
              }
              var dataAAAA = (DnsAAAAData)Marshal.PtrToStructure(i.Item1, typeof(DnsAAAAData));
              // The 16 address bytes are rebuilt from two 64-bit halves: the first fills bytes 0
              // to 7 and the second bytes 8 to 15, each in BitConverter's machine byte order.
              byte[] ipBytes = new byte[16];
              Array.Copy(BitConverter.GetBytes(dataAAAA.IP6QWord1), 0, ipBytes, 0, 8);
              Array.Copy(BitConverter.GetBytes(dataAAAA.IP6QWord2), 0, ipBytes, 8, 8);
              iplist.Add(new IPAddress(ipBytes));
            }
          }
        }
        finally
        {
          if (ptrDnsRecord != IntPtr.Zero)
          {
            DnsRecordListFree(ptrDnsRecord, (int)DNS_FREE_TYPE.DnsFreeRecordList);
          }
        }
        return iplist;
      }

      public static IEnumerable<string> GetTXTRecords(string domain)
      {
        List<string> recordsdata = new List<string>();
        IntPtr ptrDnsRecord = IntPtr.Zero;
        try
        {
          List<(IntPtr, DnsRecord)> records;
          if (DnsQuery(domain, DNS_TYPE_TXT, out ptrDnsRecord, out records))
          {
            foreach ((IntPtr, DnsRecord) i in records)
            {
              if (i.Item2.wType != DNS_TYPE_TXT)
              {
                continue;
              }
              var dataTXT = Marshal.PtrToStructure<DnsTxtData>(i.Item1);
              // The strings are read through raw pointers: the array of string pointers starts at
              // the offset of pStringArray inside the record's data area.
              IntPtr ptrTXTStrings = i.Item1 + Marshal.OffsetOf<DnsTxtData>("pStringArray").ToInt32();
              for (int x = 0; x < dataTXT.dwStringCount; x++)
              {
                IntPtr ptrString = Marshal.PtrToStructure<IntPtr>(ptrTXTStrings);
                recordsdata.Add(Marshal.PtrToStringUni(ptrString));
                // Moves to the next pointer slot; with dwStringCount 3 in a 64-bit process the
                // slots are read at offsets 0, 8 and 16 from the array start.
                ptrTXTStrings += IntPtr.Size;
              }
            }
          }
        }
        finally
        {
          if (ptrDnsRecord != IntPtr.Zero)
          {
            DnsRecordListFree(ptrDnsRecord, (int)DNS_FREE_TYPE.DnsFreeRecordList);
          }
        }
        return recordsdata;
      }

      public static IEnumerable<string> GetMXRecords(string domain)
      {
        var data = new List<(string, int)>();
        IntPtr ptrDnsRecord = IntPtr.Zero;
        try
        {
          List<(IntPtr, DnsRecord)> records;
          if (DnsQuery(domain, DNS_TYPE_MX, out ptrDnsRecord, out records))
          {
            foreach ((IntPtr, DnsRecord) i in records)
            {
              if (i.Item2.wType != DNS_TYPE_MX)
              {
                continue;
              }
              var dataMX = (DnsMXData)Marshal.PtrToStructure(i.Item1, typeof(DnsMXData));
              data.Add((dataMX.pNameExchange, dataMX.wPreference));
            }
          }
        }
        finally
        {
          if (ptrDnsRecord != IntPtr.Zero)
          {
            DnsRecordListFree(ptrDnsRecord, (int)DNS_FREE_TYPE.DnsFreeRecordList);
          }
        }

        // Sorted by ascending preference, so (mx2, 20) and (mx1, 10) return mx1 then mx2; OrderBy
        // is stable, so equal preferences keep the order the records arrived in.
        return data.OrderBy(p => p.Item2).Select(p => p.Item1).ToArray();
      }

      public static IEnumerable<string> GetPTRRecords(string domain)
      {
        List<string> data = new List<string>();
        IntPtr ptrDnsRecord = IntPtr.Zero;
        try
        {
          List<(IntPtr, DnsRecord)> records;
          // The name is passed unchanged, so a reverse lookup needs the caller to give the
          // in-addr.arpa or ip6.arpa form of the address.
          if (DnsQuery(domain, DNS_TYPE_PTR, out ptrDnsRecord, out records))
          {
            foreach ((IntPtr, DnsRecord) i in records)
            {
              if (i.Item2.wType != DNS_TYPE_PTR)
              {
                continue;
              }
              var dataPTR = (DnsPTRData)Marshal.PtrToStructure(i.Item1, typeof(DnsPTRData));
              data.Add(dataPTR.pNameHost);
            }
          }
        }
        finally
        {
          if (ptrDnsRecord != IntPtr.Zero)
          {
            DnsRecordListFree(ptrDnsRecord, (int)DNS_FREE_TYPE.DnsFreeRecordList);
          }
        }

        return data;
      }

      /// <summary>
      /// Returns true in every case that does not throw; records stays empty when the name is
      /// missing or has no records of that type, so callers end up with an empty collection.
      /// </summary>
      private static bool DnsQuery(string domain, short type, out IntPtr resultSet, out List<(IntPtr, DnsRecord)> records)
      {
        records = new List<(IntPtr, DnsRecord)>();
        resultSet = IntPtr.Zero;

        int result = DnsQuery(domain, type, DNS_QUERY_STANDARD, IntPtr.Zero, ref resultSet, IntPtr.Zero);
        if (result == DNS_ERROR_RCODE_NAME_ERROR || result == DNS_INFO_NO_RECORDS)
        {
          // we're good for purpose
          return true;
        }
        if (result != 0)
        {
          // this one seems to have failed...
          throw new System.ComponentModel.Win32Exception(result);
        }

        // Follows pNext until it reaches zero. Each entry pairs the marshalled header, used only
        // for wType, with the native address of the record's Data area, which the caller marshals
        // as the record-specific struct.
        for (IntPtr ptr = resultSet; ptr != IntPtr.Zero;)
        {
          DnsRecord r = (DnsRecord)Marshal.PtrToStructure(ptr, typeof(DnsRecord));
          // The marshalled Data field is only a byte copy; reading from this native address lets
          // pointer and string fields resolve while the list is still allocated.
          IntPtr d = ptr + Marshal.OffsetOf(typeof(DnsRecord), "Data").ToInt32();
          records.Add((d, r));

          ptr = r.pNext;
        }
        return true;
      }


      /// <summary>
      /// Free mode passed to DnsRecordListFree; the record-list mode is used so the whole chain
      /// returned by one query is released in a single call.
      /// </summary>
      private enum DNS_FREE_TYPE
      {
        DnsFreeFlat = 0,
        DnsFreeRecordList = 1,
        DnsFreeParsedMessageFields = 2
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsAData
      {
        public UInt32 IpAddress;
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsAAAAData
      {
        public UInt64 IP6QWord1;
        public UInt64 IP6QWord2;
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsPTRData
      {
        public string pNameHost;
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsMXData
      {
        public string pNameExchange;
        public int wPreference;
        public int Pad;
      }

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsTxtData
      {
        public int dwStringCount;
        public string pStringArray;
      }

      /// <summary>
      /// Native record header followed by a fixed 56-byte Data area; of the marshalled copy, only
      /// pNext and wType are read.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      private struct DnsRecord
      {
        public IntPtr pNext;
        public string pName;
        public short wType;
        public short wDataLength;
        public int flags;
        public int dwTtl;
        public int dwReserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] Data;
      }
    }
  }
}
