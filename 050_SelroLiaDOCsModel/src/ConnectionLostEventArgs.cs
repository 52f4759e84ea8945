/*
 * Event arguments for a lost connection, carrying a Restore flag handlers may set.
 */
using System;

namespace SelroLia.DOCs.Model
{
	public class ConnectionLostEventArgs : EventArgs
	{
		public bool Restore { get; set; }
	}
}
