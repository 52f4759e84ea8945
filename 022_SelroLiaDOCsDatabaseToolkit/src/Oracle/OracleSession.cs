/*
 * Immutable snapshot of one Oracle session row: SID, serial number, status and user name.
 */
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseToolkit.Oracle
{
	[DebuggerDisplay("OracleSession: Sid={Sid}; Serial#={Serial}; Status={Status}; UserName={UserName}")]
	internal sealed class OracleSession
	{
		public OracleSession(int sid, int serial, string status, string userName)
		{
			Sid = sid;
			Serial = serial;
			Status = status;
			UserName = userName;
		}

		public int Sid { get; }

		public int Serial { get; }

		public string Status { get; }

		public string UserName { get; }
	}
}
