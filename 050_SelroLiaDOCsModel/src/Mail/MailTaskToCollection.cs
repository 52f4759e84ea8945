/*
 * Presents a task's To recipients as MailUser objects for reading and enumeration only. Every
 * public mutator from ICollection and IList throws NotSupportedException, and IsReadOnly reports
 * true. The list changes only through the internal Add and Remove, which the executor collection
 * calls to mirror its own changes. It is filled from server address data or copied from another
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using SelroLia.DOCs.Common.Instrumentation;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTaskToCollection : IList<MailUser>
	{
		#region ОПИСАНИЕ ПОЛЕЙ

		private MailTask _task;
		private List<MailUser> _users;

		#endregion

		#region КОНСТРУКТОРЫ

		internal MailTaskToCollection( MailTask task, SelroLia.DOCs.Data.Mail.MailAddressCollection source = null )
		{
			_task = task;
			if (source != null)
			{
				_users = new List<MailUser>( ((List<SelroLia.DOCs.Data.Mail.MailAddress>)source).Count );
				// Each server address becomes a MailUser that resolves its user lazily.
				foreach (SelroLia.DOCs.Data.Mail.MailAddress address in (List<SelroLia.DOCs.Data.Mail.MailAddress>)source)
					_users.Add( new MailUser( task.Account.Connection, address ) );
			}
			else
				_users = new List<MailUser>();
		}

		internal MailTaskToCollection( MailTask task, MailTaskToCollection source )
		{
			_task = task;
			_users = new List<MailUser>( source.Count );
			// The copy shares the same MailUser instances as the source.
			foreach (MailUser user in source)
				_users.Add( user );
		}

		#endregion

		#region ВНУТРЕННИЕ МЕТОДЫ

		internal void Add( MailTaskExecutor item )
		{
			// The MailUser constructor throws ArgumentNullException when the executor's user
			// cannot be resolved.
			_users.Add( new MailUser( item.User ) );
		}

		/// <summary>
		/// Null clears the list; otherwise every user with the executor's id goes, so executor 42
		/// removes all entries with UserId 42.
		/// </summary>
		internal void Remove( MailTaskExecutor executor )
		{
			if (executor == null)
				_users.Clear();
			else
				_users.RemoveAll( u => u.UserId == executor.UserId );
		}

		#endregion

		#region МЕТОДЫ

		public override string ToString()
		{
			return string.Join( "; ", _users.Select( u => u.ToString() ) );
		}

		public int IndexOf( MailUser item )
		{
			return _users.IndexOf( item );
		}

		public MailUser this[int index]
		{
			get { return _users[index]; }
		}

		void IList<MailUser>.Insert( int index, MailUser item )
		{
			throw new NotSupportedException();
		}

		void IList<MailUser>.RemoveAt( int index )
		{
			throw new NotSupportedException();
		}

		MailUser IList<MailUser>.this[int index]
		{
			get { return _users[index]; }
			set { throw new NotSupportedException(); }
		}

		public bool Contains( MailUser item )
		{
			return _users.Contains( item );
		}

		public void CopyTo( MailUser[] array, int arrayIndex )
		{
			_users.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get { return _users.Count; }
		}

		void ICollection<MailUser>.Add( MailUser item )
		{
			throw new NotSupportedException();
		}

		void ICollection<MailUser>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<MailUser>.IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<MailUser>.Remove( MailUser item )
		{
			throw new NotSupportedException();
		}

		public IEnumerator<MailUser> GetEnumerator()
		{
			return _users.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
