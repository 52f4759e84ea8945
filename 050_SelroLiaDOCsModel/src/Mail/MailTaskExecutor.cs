/*
 * Models one executor of a mail task: a user plus that user's received, read, accept and complete
 * dates, percent complete, status and comment. It is built from a User, from a server TaskExecutor
 * record whose fields Update copies, or by copying the user identity of another executor.
 * ToServerExecutor turns it back into a server record. Subclasses carry extra state as a string
 * through GetData and SetData.
 */
using System;

using SelroLia.DOCs.Common.Instrumentation;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTaskExecutor
	{
		#region КОНСТРУКТОРЫ

		private ServerConnection _connection;
		private int _userId;
		private User _user;
		private string _userName;
		private DateTime? _receivedDate;
		private DateTime? _readDate;
		private DateTime? _acceptDate;
		private DateTime? _completeDate;
		private int _percentComplete;
		private MailTaskStatus _status;
		private string _comment;

		public MailTaskExecutor( User user )
		{
			if (user == null)
				throw new ArgumentNullException( "user" );

			_connection = user.Reference.Connection;
			_user = user;
			_userId = user._baseObject.Id;
			_userName = user.ToString();
		}

		/// <summary>
		/// ValidateData runs inside the chained call before any field is set, so the cast below
		/// cannot fail, and SetData then runs after Update has filled the common fields.
		/// </summary>
		protected MailTaskExecutor( ServerConnection connection, object executorData )
			: this( connection, ValidateData( executorData ) )
		{
			SetData( ((SelroLia.DOCs.Data.Mail.TaskExecutor)executorData).ExtendedData );
		}

		static private SelroLia.DOCs.Data.Mail.TaskExecutor ValidateData( object executorData )
		{
			if (executorData == null)
				throw new ArgumentNullException( "executorData" );
			SelroLia.DOCs.Data.Mail.TaskExecutor server = executorData as SelroLia.DOCs.Data.Mail.TaskExecutor;
			// Any object other than a server TaskExecutor is rejected, with its actual type in the
			// message.
			if (!(executorData is SelroLia.DOCs.Data.Mail.TaskExecutor))
				throw new ArgumentException(
					string.Format( Strings.Messages.UnexpectedTypeError, executorData.GetType() ), "executorData" );
			return server;
		}

		internal MailTaskExecutor( ServerConnection connection, SelroLia.DOCs.Data.Mail.TaskExecutor executorData )
		{
			if (connection == null) throw new ArgumentNullException( "connection" );
			_connection = connection;
			Update( executorData );
		}

		/// <summary>
		/// Overwrites every common field from the record; extended data is passed to SetData only
		/// when updateData is true.
		/// </summary>
		internal void Update( SelroLia.DOCs.Data.Mail.TaskExecutor executorData, bool updateData = false )
		{
			_userId = executorData.UserId;
			_userName = executorData.Name;
			_receivedDate = executorData.ReceivedDate;
			_readDate = executorData.ReadDate;
			_acceptDate = executorData.AcceptDate;
			_completeDate = executorData.CompleteDate;
			_percentComplete = executorData.PercentComplete;
			_status = (MailTaskStatus)executorData.Status;
			_comment = executorData.Comment;
			if (updateData)
				SetData( executorData.ExtendedData );
		}

		/// <summary>
		/// Copies only the connection and user identity; dates, percent, status and comment keep
		/// their defaults.
		/// </summary>
		internal MailTaskExecutor( MailTaskExecutor source )
		{
			_connection = source._connection;
			_userId = source._userId;
			_user = source._user;
			_userName = source._userName;
		}

		#endregion

		#region ВНУТРЕННИЕ МЕТОДЫ

		internal SelroLia.DOCs.Data.Mail.TaskExecutor ToServerExecutor()
		{
			SelroLia.DOCs.Data.Mail.TaskExecutor data = new SelroLia.DOCs.Data.Mail.TaskExecutor();
			data.UserId = UserId;
			data.Name = (User == null) ? null : User.ToString();
			Type type = GetType();
			// Only subclasses write ExtendedType and ExtendedData, so a plain executor sends
			// neither.
			if (type != typeof( MailTaskExecutor ))
			{
				data.ExtendedType = type.AssemblyQualifiedName;
				data.ExtendedData = GetData();
			}
			return data;
		}

		/// <summary>
		/// Status always follows the task. With autoAccept the accept date becomes the task's sent
		/// date. When this executor is the task's sender, it also takes the task's received and
		/// read dates.
		/// </summary>
		internal void OnTaskSent( MailTask task, bool autoAccept )
		{
			_status = task.Status;
			if (autoAccept)
				_acceptDate = task.SentDate;
			if (UserId == task.From.UserId)
			{
				_receivedDate = task.ReceivedDate;
				_readDate = task.ReadDate;
			}
		}

		#endregion

		#region СВОЙСТВА

		public string Name
		{
			get { return User != null ? User.ToString() : _userName; }
		}

		public User User
		{
			get
			{
				// The user is looked up again when none is cached or the cached one is not actual.
				// If Find returns no User, _userId is negated so the lookup is skipped later,
				// while UserId still reports the positive id. For example, with id 42 not found,
				// _userId becomes -42, UserId returns 42, and Name falls back to _userName.
				if ((_user == null) || (_user.IsNotActual))
					if (_userId > 0)
					{
						_user = _connection.References.Users.Find( _userId ) as User;
						if (_user == null)
							_userId = -_userId;
					}
				return _user;
			}
		}

		public int UserId
		{
			get { return Math.Abs( _userId ); }
		}

		public DateTime? ReceivedDate
		{
			get { return _receivedDate; }
		}

		public DateTime? ReadDate
		{
			get { return _readDate; }
			internal set { _readDate = value; }
		}

		public DateTime? AcceptDate
		{
			get { return _acceptDate; }
		}

		public DateTime? CompleteDate
		{
			get { return _completeDate; }
		}

		public int PercentComplete
		{
			get { return _percentComplete; }
		}

		public MailTaskStatus Status
		{
			get { return _status; }
			internal set { _status = value; }
		}

		public string Comment
		{
			get { return _comment; }
		}

		#endregion

		#region МЕТОДЫ

		public override string ToString()
		{
			return User != null ? User.ToString() : _userName;
		}

		/// <summary>
		/// By default there is no extended data: GetData returns an empty string and SetData
		/// ignores its input.
		/// </summary>
		protected virtual string GetData()
		{
			return string.Empty;
		}

		protected virtual void SetData( string data )
		{ }

		#endregion
	}
}
