/*
 * A mail address that refers to a system user by id. The User is resolved lazily through the
 * connection, and Name falls back to the stored name when it cannot be found. A failed lookup
 * negates the stored id so later reads skip the search, while UserId reports the absolute value.
 * Equality and the hash code go by user id, and ToServerAddress sends the name and id back.
 */
using System;

using SelroLia.DOCs.Common.Instrumentation;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailUser : MailAddress
	{
		#region ОПИСАНИЕ ПОЛЕЙ

		private ServerConnection _connection;
		private int _userId;
		private string _userName;
		private User _user;

		#endregion

		#region КОНСТРУКТОРЫ

		public MailUser(User user)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			_connection = user.Reference.Connection;
			_user = user;
			_userName = user.ToString();
			_userId = user._baseObject.Id;
		}

		internal MailUser(ServerConnection connection, SelroLia.DOCs.Data.Mail.MailAddress addressData)
		{
			_connection = connection;
			_userId = addressData.UserId;
			_userName = addressData.Name;
		}

		/// <summary>
		/// No name is stored here, so Name stays null until the user resolves.
		/// </summary>
		internal MailUser(ServerConnection connection, int userId)
		{
			_connection = connection;
			_userId = userId;
		}
		#endregion

		#region СВОЙСТВА

		public ServerConnection Connection
		{
			get { return _connection; }
		}

		public override string Name
		{
			get { return User != null ? User.ToString() : _userName; }
		}

		public override string Email
		{
			// Returns null when the user cannot be resolved.
			get { return User?.Email.Value; }
		}

		public User User
		{
			get
			{
				LoadUser();
				return _user;
			}
		}

		public int UserId
		{
			get { return Math.Abs(_userId); }
		}
		#endregion

		#region ВНУТРЕННИЕ МЕТОДЫ

		internal void LoadUser()
		{
			// A missing or no-longer-actual user is looked up again only while the id is positive;
			// a miss negates the id.
			if ((_user == null) || (_user.IsNotActual))
				if (_userId > 0)
				{
					_user = _connection.References.Users.Find(_userId) as User;
					if (_user == null)
						_userId = -_userId;
				}
		}

		internal override SelroLia.DOCs.Data.Mail.MailAddress ToServerAddress(SelroLia.DOCs.Data.Mail.MessageAddressType type)
		{
			return new SelroLia.DOCs.Data.Mail.MailAddress { Name = Name, UserId = UserId, Type = type };
		}

		#endregion

		#region МЕТОДЫ

		/// <summary>
		/// Two addresses are equal only when the base comparison passes and both are MailUsers with
		/// the same UserId, which matches GetHashCode.
		/// </summary>
		protected override bool Equals(MailAddress a)
		{
			if (base.Equals(a))
			{
				MailUser user = a as MailUser;
				if (user == null) return false;
				return user.UserId == UserId;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return this.UserId.GetHashCode();
		}
		#endregion
	}

}
