/*
 * Lists IPv4 TCP and UDP endpoints with their owning process ids by calling the Windows IP helper
 * functions. Each getter first asks for the needed buffer size and allocates unmanaged memory of
 * that size. A second call fills the buffer, and the getter walks its rows by pointer into record
 * objects, freeing the buffer in every case. Records resolve their Process lazily from the process
 * id.
 */
namespace SelroLia.DOCs.Common.Helpers
{
	using System;
	using System.Diagnostics;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Runtime.InteropServices;

	public static class NetworkConnectionsHelper
	{
		[DebuggerDisplay("{Process.ProcessName}:{ProcessId} {State} {LocalPort}")]
		public class TcpProcessRecord
		{
			/// <summary>
			/// Wrapping the lookup in a Tuple lets a null result, when no process has the id, be
			/// cached too, so the process list is scanned at most once per record.
			/// </summary>
			private Tuple<Process> _process;

			public IPAddress LocalAddress { get; }

			public ushort LocalPort { get; }

			public IPAddress RemoteAddress { get; }

			public ushort RemotePort { get; }

			public MibTcpState State { get; }

			public int ProcessId { get; }

			public Process Process => (_process ?? (_process = new Tuple<Process>(Process.GetProcesses().FirstOrDefault(x => x.Id == ProcessId)))).Item1;

			public TcpProcessRecord(IPAddress localIp, IPAddress remoteIp, ushort localPort, ushort remotePort, int pId, MibTcpState state)
			{
				LocalAddress = localIp;
				RemoteAddress = remoteIp;
				LocalPort = localPort;
				RemotePort = remotePort;
				State = state;
				ProcessId = pId;
			}
		}

		/// <summary>
		/// UDP rows carry only the local endpoint and owning process id, with the port kept as
		/// uint.
		/// </summary>
		public class UdpProcessRecord
		{
			private Tuple<Process> _process;

			public IPAddress LocalAddress { get; }

			public uint LocalPort { get; }

			public int ProcessId { get; }

			public Process Process => (_process ?? (_process = new Tuple<Process>(Process.GetProcesses().FirstOrDefault(x => x.Id == ProcessId)))).Item1;

			public UdpProcessRecord(IPAddress localAddress, uint localPort, int pId)
			{
				LocalAddress = localAddress;
				LocalPort = localPort;
				ProcessId = pId;
			}
		}

		/// <summary>
		/// Values follow the native TCP state numbering, from CLOSED at 1 to DELETE_TCB at 12, so
		/// the row's state field maps onto them directly.
		/// </summary>
		public enum MibTcpState
		{
			CLOSED = 1,
			LISTENING,
			SYN_SENT,
			SYN_RCVD,
			ESTABLISHED,
			FIN_WAIT1,
			FIN_WAIT2,
			CLOSE_WAIT,
			CLOSING,
			LAST_ACK,
			TIME_WAIT,
			DELETE_TCB,
			NONE = 0,
		}

		/// <summary>
		/// Sequential layout mirrors the native row; each port arrives as four bytes whose first
		/// two hold the port in network byte order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPROW_OWNER_PID
		{
			public MibTcpState state;
			public uint localAddr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] localPort;
			public uint remoteAddr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] remotePort;
			public int owningPid;
		}

		/// <summary>
		/// SizeConst 1 marshals only the count and the first row; the getters read the rest by
		/// walking a pointer past the count.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPTABLE_OWNER_PID
		{
			public uint dwNumEntries;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
			public MIB_TCPROW_OWNER_PID[] table;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPROW_OWNER_PID
		{
			public uint localAddr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public byte[] localPort;
			public int owningPid;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPTABLE_OWNER_PID
		{
			public uint dwNumEntries;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
			public MIB_UDPROW_OWNER_PID[] table;
		}

		/// <summary>
		/// Member order gives the numeric values the native call expects, so
		/// TCP_TABLE_OWNER_PID_ALL is 5; reordering would request a different table.
		/// </summary>
		public enum TcpTableClass
		{
			TCP_TABLE_BASIC_LISTENER,
			TCP_TABLE_BASIC_CONNECTIONS,
			TCP_TABLE_BASIC_ALL,
			TCP_TABLE_OWNER_PID_LISTENER,
			TCP_TABLE_OWNER_PID_CONNECTIONS,
			TCP_TABLE_OWNER_PID_ALL,
			TCP_TABLE_OWNER_MODULE_LISTENER,
			TCP_TABLE_OWNER_MODULE_CONNECTIONS,
			TCP_TABLE_OWNER_MODULE_ALL
		}

		public enum UdpTableClass
		{
			UDP_TABLE_BASIC,
			UDP_TABLE_OWNER_PID,
			UDP_TABLE_OWNER_MODULE
		}

		private const int AF_INET = 2; // NOTE: IP_v4

		/// <summary>
		/// Returns 0 on success; with a buffer that is too small it fails and writes the needed
		/// size into pdwSize.
		/// </summary>
		[DllImport("iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint GetExtendedTcpTable(
			IntPtr pTcpTable,
			ref int pdwSize,
			bool bOrder,
			int ulAf,
			TcpTableClass tableClass,
			uint reserved = 0);

		[DllImport("iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern uint GetExtendedUdpTable(
			IntPtr pUdpTable,
			ref int pdwSize,
			bool bOrder,
			int ulAf,
			UdpTableClass tableClass,
			uint reserved = 0);

		public static List<TcpProcessRecord> GetAllTcpConnections()
		{
			// The table comes from Windows' IP helper (iphlpapi); elsewhere no connection is known.
			if (!CurrentOperatingSystem.IsWindows())
			{
				return new List<TcpProcessRecord>();
			}

			var AF_INET = 2;    // NOTE: IP_v4
			// A zero size makes the first call report the required size instead of filling
			// anything.
			var buffSize = 0;

			var rowTable = new List<TcpProcessRecord>();
			// NOTE: getting the size of TCP table, that is returned in 'buffSize' variable
			_ = GetExtendedTcpTable(IntPtr.Zero, ref buffSize, true, AF_INET, TcpTableClass.TCP_TABLE_OWNER_PID_ALL);
			var tcpTablePtr = Marshal.AllocHGlobal(buffSize);

			try
			{
				// A non-zero result gives an empty list; the finally block still frees the buffer.
				if (GetExtendedTcpTable(tcpTablePtr, ref buffSize, true, AF_INET, TcpTableClass.TCP_TABLE_OWNER_PID_ALL) != 0)
				{
					return new List<TcpProcessRecord>();
				}

				var tab = (MIB_TCPTABLE_OWNER_PID)Marshal.PtrToStructure(tcpTablePtr, typeof(MIB_TCPTABLE_OWNER_PID));
				// Rows begin right after the 4-byte entry count.
				var rowPtr = (IntPtr)((long)tcpTablePtr + Marshal.SizeOf(tab.dwNumEntries));   // NOTE: buffer we will read from
				for (int i = 0; i < tab.dwNumEntries; i++)
				{
					var tcpRow = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_TCPROW_OWNER_PID));
					// The first two port bytes are swapped before BitConverter: bytes 0x1F, 0x90
					// become {0x90, 0x1F}, which reads as 0x1F90 = 8080 on a little-endian
					// machine.
					rowTable.Add(new TcpProcessRecord(new IPAddress(tcpRow.localAddr), new IPAddress(tcpRow.remoteAddr), BitConverter.ToUInt16(new byte[2] { tcpRow.localPort[1], tcpRow.localPort[0] }, 0), BitConverter.ToUInt16(new byte[2] { tcpRow.remotePort[1], tcpRow.remotePort[0] }, 0), tcpRow.owningPid, tcpRow.state));
					rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));   // NOTE: next entry
				}
			}
			finally
			{
				// NOTE: Free the Memory
				Marshal.FreeHGlobal(tcpTablePtr);
			}

			return rowTable.Distinct().ToList();
		}

		/// <summary>
		/// Uses the same pattern as the TCP getter (size query, allocate, fill, walk), applied to
		/// the UDP table class with owner process ids.
		/// </summary>
		public static List<UdpProcessRecord> GetAllUdpConnections()
		{
			var AF_INET = 2;    // NOTE: IP_v4
			var buffSize = 0;

			var rowTable = new List<UdpProcessRecord>();

			// NOTE: getting the size of UDP table, that is returned in 'buffSize' variable
			_ = GetExtendedUdpTable(IntPtr.Zero, ref buffSize, true, AF_INET, UdpTableClass.UDP_TABLE_OWNER_PID, 0);
			var tcpTablePtr = Marshal.AllocHGlobal(buffSize);

			try
			{
				if (GetExtendedUdpTable(tcpTablePtr, ref buffSize, true, AF_INET, UdpTableClass.UDP_TABLE_OWNER_PID, 0) != 0)
				{
					return new List<UdpProcessRecord>();
				}

				var tab = (MIB_UDPTABLE_OWNER_PID)Marshal.PtrToStructure(tcpTablePtr, typeof(MIB_UDPTABLE_OWNER_PID));
				var rowPtr = (IntPtr)((long)tcpTablePtr + Marshal.SizeOf(tab.dwNumEntries));    // NOTE: buffer we will read from
				for (int i = 0; i < tab.dwNumEntries; i++)
				{
					var tcpRow = (MIB_UDPROW_OWNER_PID)Marshal.PtrToStructure(rowPtr, typeof(MIB_UDPROW_OWNER_PID));
					// The port is decoded with the same byte swap as the TCP rows.
					rowTable.Add(new UdpProcessRecord(new IPAddress(tcpRow.localAddr), BitConverter.ToUInt16(new byte[2] { tcpRow.localPort[1], tcpRow.localPort[0] }, 0), tcpRow.owningPid));
					rowPtr = (IntPtr)((long)rowPtr + Marshal.SizeOf(tcpRow));   // NOTE: next entry
				}
			}
			finally
			{
				// NOTE: Free the Memory
				Marshal.FreeHGlobal(tcpTablePtr);
			}

			return rowTable.Distinct().ToList();
		}
	}
}
