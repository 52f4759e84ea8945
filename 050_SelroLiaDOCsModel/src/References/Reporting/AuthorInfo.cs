using System;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.References.Reporting
{
	/// <summary>
	/// Report author details for the current user of the connection.
	/// </summary>
	public class AuthorInfo : IAuthorInfo
	{
		/// <summary>Создает экземпляр класса <see cref="AuthorInfo"/></summary>
		[Obsolete( "Use AuthorInfo(ServerConnection connection)" )]
		public AuthorInfo()
			: this( ServerGateway.Connection )
		{
		}

		/// <summary>Создает экземпляр класса <see cref="AuthorInfo"/></summary>
		/// <param name="connection">Соединение с сервером, с которым работает экземпляр класса</param>
		public AuthorInfo(ServerConnection connection)
		{
			// A connection is required; every property reads through it.
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>Соединение с сервером, с которым работает экземпляр класса</summary>
		public ServerConnection Connection { get; private set; }

		public string AuthorFullName
		{
			get
			{
				return Connection.ClientView.UserName;
			}
		}

		public string AuthorFirstName
		{
			get
			{
				// Each name part asks the connection for the user again, so values reflect the
				// user at the moment of reading.
				return Connection.ClientView.GetUser().FirstName;
			}
		}

		public string AuthorLastName
		{
			get
			{
				return Connection.ClientView.GetUser().LastName;
			}
		}

		public string AuthorPatronymic
		{
			get
			{
				return Connection.ClientView.GetUser().Patronymic;
			}
		}

		public string AuthorShortName
		{
			get
			{
				return Connection.ClientView.GetUser().ShortName;
			}
		}
	}
}
