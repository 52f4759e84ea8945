/*
 * Holds the address list of one mail message and sends each public change through the owning
 * message. Each mutator calls message.ValidateIsSent( true ), then edits the private list, then
 * calls message.SetModified( true ). Reads such as the indexer get, IndexOf, Contains, Count and
 * enumeration go straight to the list with no check. AddUser and Add both end in AddAddress, which
 * appends without any of these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailAddressCollection : IList<MailAddress>
	{
		/// <summary>
		/// The collection stays bound to one message for its lifetime. Every mutator and IsReadOnly
		/// dereference it.
		/// </summary>
		internal MailAddressCollection( MailMessage message )
		{
			this.message = message;
		}

		#region Fields

		private readonly MailMessage message;
		private readonly List<MailAddress> addresses = new List<MailAddress>();

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Properties

		public MailMessage Message
		{
			get { return message; }
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Methods

		public MailUser AddUser( User user )
		{
			// Wraps the user in a new MailUser and adds it through Add, so the null and sent rules
			// apply. The wrapper is returned so the caller can keep working with it.
			MailUser mailUser = new MailUser( user );
			Add( mailUser );
			return mailUser;
		}

		public bool Contains( User user )
		{
			return addresses.Any( a =>
			{
				MailUser mailAddress = a as MailUser;
				// Only MailUser entries take part, and each is matched by UserId against
				// SystemFields.Id. A null user throws only once a MailUser entry is reached, so a
				// list with no MailUser entries returns false.
				return mailAddress != null && mailAddress.UserId == user.SystemFields.Id;
			} );
		}

		public override string ToString()
		{
			// Entries are joined with "; ". For example, two addresses give "a; b" and an empty
			// list gives an empty string.
			return string.Join( "; ", addresses.Select( a => a.ToString() ) );
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region Internal Methods

		internal void AddAddress( MailAddress address )
		{
			// Appends with no null check, no ValidateIsSent call and no SetModified call. Callers
			// that need those rules go through Add.
			addresses.Add( address );
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region IList<MailAddress> Members

		public int IndexOf( MailAddress item )
		{
			return addresses.IndexOf( item );
		}

		public void Insert( int index, MailAddress item )
		{
			if( item == null )
				throw new ArgumentNullException( "item" );

			// The check runs before the list changes. An out-of-range index throws from
			// List.Insert before SetModified, so a failed insert leaves the modified flag
			// untouched.
			message.ValidateIsSent( true );
			addresses.Insert( index, item );
			message.SetModified( true );
		}

		public void RemoveAt( int index )
		{
			message.ValidateIsSent( true );
			addresses.RemoveAt( index );
			message.SetModified( true );
		}

		public MailAddress this[int index]
		{
			get
			{
				return addresses[index];
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException( "value" );

				message.ValidateIsSent( true );
				addresses[index] = value;
				message.SetModified( true );
			}
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region ICollection<MailAddress> Members

		public void Add( MailAddress item )
		{
			if( item == null )
				throw new ArgumentNullException( "item" );

			message.ValidateIsSent( true );
			AddAddress( item );
			message.SetModified( true );
		}

		public void Clear()
		{
			message.ValidateIsSent( true );
			addresses.Clear();
			message.SetModified( true );
		}

		public bool Contains( MailAddress item )
		{
			return addresses.Contains( item );
		}

		public void CopyTo( MailAddress[] array, int arrayIndex )
		{
			addresses.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get { return addresses.Count; }
		}

		public bool IsReadOnly
		{
			get { return message.IsSent || message.IsDeleted; }
		}

		public bool Remove( MailAddress item )
		{
			// The sent check runs even when the item is absent. The message is marked modified
			// only when List.Remove actually removed something; otherwise the result is false.
			message.ValidateIsSent( true );
			if( addresses.Remove( item ) )
			{
				message.SetModified( true );
				return true;
			}

			return false;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region IEnumerable<MailAddress> Members

		public IEnumerator<MailAddress> GetEnumerator()
		{
			return addresses.GetEnumerator();
		}

		#endregion
		//-------------------------------------------------------------------------------------------------
		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
