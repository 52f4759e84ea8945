/*
 * Wraps a server-side Data.ClientView record together with the ServerConnection it was read
 * through, and exposes the record's user and host fields. Static factories fetch one record or the
 * whole list through connection.Server. A missing single record is replaced by a placeholder
 * instead of being returned as null. GetUser and GetUserAsync resolve the owning User through the
 * connection's Users reference. The obsolete static members go through the global
 * ServerGateway.Connection instead of an explicit connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;



namespace SelroLia.DOCs.Model
{
	public class ClientView : DomainObject
	{
		internal ClientView( ServerConnection connection, Data.ClientView source )
		{
			Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
			Source = source;
		}

		public ServerConnection Connection { get; }

		internal Data.ClientView Source { get; }

		public override int Id => this.Source.Key.Id;

		[Obsolete("Use ServerConnection.ClientView")]
		public static ClientView Current => ServerGateway.Connection.ClientView;

		[Obsolete("Use ServerConnection.IsAdministrator")]
		public static bool IsAdministrator => ServerGateway.Connection.ClientView.Source.IsAdminstrator;

		[Obsolete("Use ServerConnection.IsSystem")]
		public static bool IsSystem => ServerGateway.ConnectionParameters.UserName == "$System";

		internal static ClientView GetClientView( ServerConnection connection, int id = -1, bool options = true )
		{
			// The sync and async variants both finish in CreateClientView, so they handle a null
			// server result the same way.
			var clientView = connection.Server.GetClientView( id, options );
			return CreateClientView( connection, id, clientView );
		}

		internal static async ValueTask<ClientView> GetClientViewAsync( ServerConnection connection, int id = -1, bool options = true, CancellationToken token = default )
		{
			var clientView = await connection.Server.GetClientViewAsync( id, options, token ).ConfigureAwait( false );
			return CreateClientView( connection, id, clientView );
		}

		private static ClientView CreateClientView( ServerConnection connection, int id, Data.ClientView clientView )
		{
			// When the server returns null, a placeholder with the requested id is built, and its
			// Name and UserName are both the formatted not-found message. Callers therefore always
			// receive a ClientView; for id 7 the name is WorkplaceIsNotFoundError with 7 filled
			// in.
			if ( clientView == null )
			{
				clientView = new Data.ClientView( id ) { Name = String.Format( Messages.WorkplaceIsNotFoundError, id ) };
				clientView.UserName = clientView.Name;
			}

			return new ClientView( connection, clientView );
		}

		[Obsolete( "Use GetAllClientViews(connection)" )]
		public static List<ClientView> GetAllClientViews()
		{
			return GetAllClientViews( ServerGateway.Connection );
		}

		public static List<ClientView> GetAllClientViews( ServerConnection connection )
		{
			if ( connection == null )
				throw new ArgumentNullException( nameof( connection ) );

			var clientViewList = connection.Server.GetClientViews();

			// Sized to the server list's count, each data record is wrapped one-to-one in server
			// order, and no placeholder logic applies here.
			var result = new List<ClientView>( clientViewList.Count );

			foreach ( var clientView in clientViewList )
				result.Add( new ClientView( connection, clientView ) );

			return result;
		}

		public static async Task<List<ClientView>> GetAllClientViewsAsync( ServerConnection connection, CancellationToken token = default )
		{
			if ( connection == null )
				throw new ArgumentNullException( nameof( connection ) );

			var clientViewList = await connection.Server.GetClientViewsAsync( context: token ).ConfigureAwait( false );

			var result = new List<ClientView>( clientViewList.Count );

			foreach ( var clientView in clientViewList )
				result.Add( new ClientView( connection, clientView ) );

			return result;
		}

		[Obsolete( "Use GetHosts(connection)" )]
		public static List<string> GetHosts()
		{
			return GetHosts( ServerGateway.Connection );
		}

		public static List<string> GetHosts( ServerConnection connection )
		{
			if ( connection == null )
				throw new ArgumentNullException( nameof( connection ) );

			return connection.Server.GetHosts();
		}

		public User GetUser()
		{
			// Yields null when the lookup finds nothing or finds an object that is not a User.
			return Connection.References.Users.Find( Source.UserId ) as User;
		}

		public async ValueTask<User> GetUserAsync( CancellationToken token = default )
		{
			// Unlike GetUser, the async path first awaits the Users reference and then searches
			// it.
			var user = await Connection.References.GetUsersAsync( token ).ConfigureAwait( false );
			return await user.FindAsync( Source.UserId, token ).ConfigureAwait( false ) as User;
		}

		/// <summary>
		/// With UserName "admin" and HostName "WS01", this gives "admin (WS01)".
		/// </summary>
		public string Name => this.UserName + " (" + this.HostName + ")";

		public string HostName => this.Source.HostName;

		public int HostId => this.Source.HostId;

		public int UserId => this.Source.UserId;

		public string UserName => this.Source.UserName;

		public override string ToString() => this.Name;

		[Obsolete("Use ServerConnection.WorkingFolder")]
		public string WorkingFolder => ServerGateway.Connection.WorkingFolder;

		[Obsolete("Use ServerConnection.SetWorkingFolder")]
		public void SetWorkingFolder( string path )
		{
			ServerGateway.Connection.SetWorkingFolder( path );
		}
	}
}
