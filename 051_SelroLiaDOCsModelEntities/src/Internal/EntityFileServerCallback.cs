/*
 * Answers file-server queries about check-out state and duplicate permission by looking up each
 * file id among the entities already loaded in one entity set. A static factory, in sync or async
 * form, resolves the server address parts and the connection's caching file server, then hands
 * both with the set to the private constructor. Each query throws InvalidOperationException when
 * the id is not among the loaded entities, so the set must already hold every file the server asks
 * about.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.References.CachingFileServer;
namespace SelroLia.DOCs.Model.Entities.Internal;

internal sealed class EntityFileServerCallback : FileServerCallback
{
	/// <summary>
	/// Set that every query searches; only entities already loaded are consulted.
	/// </summary>
	private readonly EntitySet _entitySet;
	
	private EntityFileServerCallback(string[] parts, FileServerReference fileServers, CachingFileServerObject? cachingFileServer, EntitySet entitySet) :
		base(parts, fileServers, cachingFileServer)
	{
		_entitySet = entitySet;
	}
    
	public static EntityFileServerCallback Create(string serverAddress, FileServerReference fileServers, EntitySet entitySet)
	{
		var parts = GetServerAddressParts(serverAddress, fileServers);
		var cachingFileServer = fileServers.Connection.CachingFileServer;

		return new EntityFileServerCallback(parts, fileServers, cachingFileServer, entitySet);
	}

	/// <summary>
	/// Same as Create, but it awaits both lookups in turn, address parts first, and passes the
	/// token to each.
	/// </summary>
	public static async ValueTask<EntityFileServerCallback> CreateAsync(
		string serverAddress, FileServerReference fileServers, EntitySet entitySet, CancellationToken token)
	{
		var parts = await GetServerAddressPartsAsync(serverAddress, fileServers, token).ConfigureAwait(false);
		var cachingFileServer = await fileServers.Connection.GetCachingFileServerAsync(token).ConfigureAwait(false);

		return new EntityFileServerCallback(parts, fileServers, cachingFileServer, entitySet);
	}

	public override bool IsCheckedOut(int fileId)
	{
		var entity = _entitySet?.FindLoadedEntity(fileId);

		if (entity == null)
			throw new InvalidOperationException(
				string.Format(Resources.Strings.Messages.FileNotFoundByIdError, fileId));

		return entity.IsCheckedOutByCurrentUser;
	}

	public override bool IsCheckedOut(int fileId, out bool forDelete)
	{
		var entity = _entitySet?.FindLoadedEntity(fileId);

		if (entity == null)
			throw new InvalidOperationException(
				string.Format(Resources.Strings.Messages.FileNotFoundByIdError, fileId));

		if (entity.IsCheckedOutByCurrentUser)
		{
			// Only the CheckedOutForDelete lock state marks the file for delete; any other state held by
			// the current user reports false.
			forDelete = entity.LockState == ReferenceObjectLockState.CheckedOutForDelete;

			return true;
		}

		forDelete = false;

		return false;
	}

	public override bool AllowDuplicateFile(int fileId)
	{
		// A null entity set counts as not containing the id. Any loaded file is allowed, so the
		// result is either true or an exception, never false.
		var contains = _entitySet?.ContainsLoadedEntity(fileId) ?? false;

		if (!contains)
			throw new InvalidOperationException(
				string.Format(Resources.Strings.Messages.FileNotFoundByIdError, fileId));

		return true;
	}
}
