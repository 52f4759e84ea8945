/*
 * Lists every version of a given object. It passes -1 in the version position of the server call,
 * where ObjectVersionLoader passes a specific version number. GetCount asks the server only for
 * the number of versions, using the same -1 when building the settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ObjectVersionsLoader : ObjectLoader
{
	public ObjectVersionsLoader(ReferenceObject @object)
		: base(@object, null)
	{
	}

	protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext? context = null)
	{
		return Object.Reference.Connection.Server.GetObjectVersions(Object.Reference.Id, Object.Id, -1, settings, context);
	}

	protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext? context = null)
	{
		return Object.Reference.Connection.Server.GetObjectVersionsAsync(Object.Reference.Id, Object.Id, -1, settings, context);
	}

	public override int GetCount(LoadSettings loadSettings)
	{
		var settings = CreateLoadSettings(loadSettings, -1);

		return Object.Reference.Connection.Server.GetObjectVersionsCount(Object.Reference.Id, Object.Id, settings);
	}

	public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
	{
		var settings = await CreateLoadSettingsAsync(loadSettings, -1, token: token).ConfigureAwait(false);

		return await Object.Reference.Connection.Server.GetObjectVersionsCountAsync(Object.Reference.Id, Object.Id, settings, token).ConfigureAwait(false);
	}
}
