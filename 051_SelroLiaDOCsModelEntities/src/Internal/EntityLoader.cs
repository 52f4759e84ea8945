/*
 * Runs entity queries against the server and turns each response into an EntitySet. Every method
 * builds an EntityConverter from the load settings first, then sends the request with a call
 * context and reads the response through the converter. The response is disposed when the method
 * returns, after the read has finished. Find handles direct queries, while LoadLinkedObjects
 * handles linked objects for the given master ids and path, always in slave mode with recursion
 * allowed. Sync and async pairs differ only in awaiting and in passing the token to both the
 * converter and the context.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using DataEntityLoadSettings = SelroLia.DOCs.Data.EntityLoadSettings;
namespace SelroLia.DOCs.Model.Entities.Internal;

internal static class EntityLoader
{
	public static EntitySet Find(EntityLoadSettings loadSettings, DataEntityLoadSettings settings,
		References.ConfigurationSettings configurationSettings = null, ObjectIterator? iterator = null,
		IReadOnlyCollection<EntityLinkLoadSettings>? linkSettingsList = null,
		RelationLoadSettings.RecursiveLoadDirection hierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
		bool canRecursiveLoad = true, bool isSlave = false)
	{
		// The defaults load no hierarchy, allow recursion and treat the result as master, not
		// slave.
		var converter =
			new EntityConverter(loadSettings, settings, iterator, canRecursiveLoad, isSlave, hierarchyDirection, linkSettingsList, configurationSettings);

		using var response = loadSettings.Connection.Server.GetEntities(settings, CreateContext());

		return converter.Read(response);
	}

	public static async ValueTask<EntitySet> FindAsync(EntityLoadSettings loadSettings,
		DataEntityLoadSettings settings, References.ConfigurationSettings configurationSettings = null,
		ObjectIterator? iterator = null, IReadOnlyCollection<EntityLinkLoadSettings>? linkSettingsList = null,
		RelationLoadSettings.RecursiveLoadDirection hierarchyDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
		bool canRecursiveLoad = true, bool isSlave = false, CancellationToken token = default)
	{
		var converter =
			new EntityConverter(loadSettings, settings, iterator, canRecursiveLoad, isSlave, hierarchyDirection, linkSettingsList, configurationSettings, token);

		// The response stays open until after ReadAsync completes, because the using scope ends
		// with the method.
		using var response =
			await loadSettings.Connection.Server.GetEntitiesAsync(settings, CreateContext(token)).ConfigureAwait(false);

		return await converter.ReadAsync(response).ConfigureAwait(false);
	}

	public static EntitySet LoadLinkedObjects(EntityLoadSettings loadSettings,
		DataEntityLoadSettings settings, References.ConfigurationSettings configurationSettings, IReadOnlyCollection<int>? masterIds, List<int>? path,
		bool hierarchy, IReadOnlyCollection<EntityLinkLoadSettings>? linkSettingsList)
	{
		// The iterator is null, and the hierarchy direction comes from the load settings rather
		// than from a parameter.
		var converter = new EntityConverter(
			loadSettings, settings, null, true, true, loadSettings.HierarchyDirection, linkSettingsList, configurationSettings);

		using var response = loadSettings.Connection.Server
			.GetLinkEntities(hierarchy, settings, masterIds, path, CreateContext());

		return converter.Read(response);
	}

	public static async ValueTask<EntitySet> LoadLinkedObjectsAsync(EntityLoadSettings loadSettings,
		DataEntityLoadSettings settings, References.ConfigurationSettings configurationSettings, IReadOnlyCollection<int>? masterIds, List<int>? path,
		bool hierarchy, IReadOnlyCollection<EntityLinkLoadSettings>? linkSettingsList, CancellationToken token)
	{
		var converter =
			new EntityConverter(loadSettings, settings, null, true, true, loadSettings.HierarchyDirection, linkSettingsList, configurationSettings, token);

		using var response = await loadSettings.Connection.Server
			.GetLinkEntitiesAsync(hierarchy, settings, masterIds, path, CreateContext(token)).ConfigureAwait(false);

		return await converter.ReadAsync(response).ConfigureAwait(false);
	}

	/// <summary>
	/// Context with the Load timeout, used by every query in this class.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ModelCallContext CreateContext(in CancellationToken token = default) =>
		new(ConnectionTimeouts.Load, token);

	/// <summary>
	/// Same shape as CreateContext, but with the Exchange timeout instead of Load.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ModelCallContext CreateLongContext(in CancellationToken token = default) =>
		new(ConnectionTimeouts.Exchange, token);
}
