/*
 * Holds a task's executor list and keeps the task's To recipients in step with it. Add, RemoveAt,
 * Remove and Clear first call ValidateIsSent(true), then change the list, mirror the change in
 * task.To and mark the task modified. Loading from server data rebuilds each executor as the
 * subclass named in ExtendedType when that type qualifies, and as a plain MailTaskExecutor
 * otherwise. Insert and the indexer setter throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;

using SelroLia.DOCs.Common.Instrumentation;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Common;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTaskExecutorCollection : IList<MailTaskExecutor>
	{
		#region ОПИСАНИЕ ПОЛЕЙ

		private MailTask _task;
		private List<MailTaskExecutor> _executors;

		#endregion

		#region КОНСТРУКТОРЫ

		internal MailTaskExecutorCollection( MailTask task, List<SelroLia.DOCs.Data.Mail.TaskExecutor> executors = null )
		{
			_task = task;
			// A null or empty list gives an empty collection.
			if (executors != null && (executors.Count > 0))
			{
				_executors = new List<MailTaskExecutor>( executors.Count );
				// Caches the result per type name, storing null for unusable names, so
				// Type.GetType runs once for each distinct name.
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				foreach (SelroLia.DOCs.Data.Mail.TaskExecutor executor in executors)
				{
					MailTaskExecutor mailExecutor = null;
					if (!string.IsNullOrEmpty( executor.ExtendedType ))
					{
						Type type;
						lock (((ICollection)types).SyncRoot)
						{
							if (!types.TryGetValue( executor.ExtendedType, out type ))
							{
								type = Type.GetType( executor.ExtendedType, false );
								// A type is rejected unless it derives from MailTaskExecutor and
								// has a constructor taking one object. GetConstructor(Type[])
								// finds only public constructors, so the subclass must declare
								// that constructor as public.
								if ((type != null) && (!typeof( MailTaskExecutor ).IsAssignableFrom( type ) || (type.GetConstructor(
									new Type[] { typeof( object ) } ) == null)))
									type = null;
								types.Add( executor.ExtendedType, type );
							}
						}
						if (type != null)
							mailExecutor = (MailTaskExecutor)Activator.CreateInstance( type, executor );
					}
					// An unknown or rejected type falls back to the base class, and the subclass's
					// extended data is then ignored.
					if (mailExecutor == null)
						mailExecutor = new MailTaskExecutor( task.Account.Connection, executor );
					_executors.Add( mailExecutor );
				}
			}
			else
				_executors = new List<MailTaskExecutor>();
		}

		/// <summary>
		/// Copies hold only user identity, not dates or status. Each copy is also added to the new
		/// task's To, so that collection must already exist.
		/// </summary>
		internal MailTaskExecutorCollection( MailTask task, MailTaskExecutorCollection source )
		{
			_task = task;
			_executors = new List<MailTaskExecutor>( source._executors.Count );
			foreach (MailTaskExecutor executor in source)
			{
				MailTaskExecutor newExecutor = new MailTaskExecutor( executor );
				_executors.Add( newExecutor );
				_task.To.Add( newExecutor );
			}
		}

		#endregion

		#region СВОЙСТВА

		public MailTask Task
		{
			get { return _task; }
		}

		#endregion

		#region МЕТОДЫ

		public override string ToString()
		{
			return string.Join( "; ", _executors.Select( a => a.ToString() ) );
		}

		public int IndexOf( MailTaskExecutor item )
		{
			return _executors.IndexOf( item );
		}

		void IList<MailTaskExecutor>.Insert( int index, MailTaskExecutor item )
		{
			throw new NotSupportedException();
		}

		public void RemoveAt( int index )
		{
			_task.ValidateIsSent( true );
			MailTaskExecutor executor = _executors[index];
			_executors.RemoveAt( index );
			_task.To.Remove( executor );
			_task.SetModified( true );
		}

		public MailTaskExecutor this[int index]
		{
			get
			{
				return _executors[index];
			}
		}

		MailTaskExecutor IList<MailTaskExecutor>.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public void Add( MailTaskExecutor item )
		{
			if (item == null)
				throw new ArgumentNullException( "item" );
			_task.ValidateIsSent( true );
			// Duplicates are found by UserId, the absolute id, so a second executor for user 42
			// throws even if one copy has a negated id.
			if (_executors.Any( e => e.UserId == item.UserId ))
				throw new ArgumentException( string.Format(
					Strings.Messages.TaskContainsExecutorError, item ) );
			// When the task refuses the executor, nothing is added and no error is raised.
			if (_task.CanAddExecutor( item ))
			{
				_executors.Add( item );
				_task.To.Add( item );
				_task.SetModified( true );
			}
		}

		public void Clear()
		{
			_task.ValidateIsSent( true );
			_executors.Clear();
			// Passing null makes To remove all of its users.
			_task.To.Remove( null );
			_task.SetModified( true );
		}

		public bool Contains( MailTaskExecutor item )
		{
			return _executors.Contains( item );
		}

		public void CopyTo( MailTaskExecutor[] array, int arrayIndex )
		{
			_executors.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get { return _executors.Count; }
		}

		public bool IsReadOnly
		{
			get { return _task.IsSent || _task.IsDeleted; }
		}

		/// <summary>
		/// Executors do not override Equals, so Remove, Contains and IndexOf match by reference. A
		/// miss returns false and leaves To untouched.
		/// </summary>
		public bool Remove( MailTaskExecutor item )
		{
			_task.ValidateIsSent( true );
			if (_executors.Remove( item ))
			{
				_task.To.Remove( item );
				_task.SetModified( true );
				return true;
			}
			return false;
		}

		public IEnumerator<MailTaskExecutor> GetEnumerator()
		{
			return _executors.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
	}
}
