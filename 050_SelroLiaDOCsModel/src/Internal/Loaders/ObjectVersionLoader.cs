/*
 * Loads one given version of one object of a reference. The server is asked for the versions of
 * that object id at that version number, the returned data set is passed through an
 * ObjectConverter, and the first resulting object is returned. It has a synchronous and an
 * asynchronous path that follow the same order: settings, converter, call context, reader, read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class ObjectVersionLoader : ObjectLoader
{
	private readonly int _objectId;
	private readonly int _version;

	public ObjectVersionLoader(Reference reference, int objectId, int version)
		: base(reference.Root, null)
	{
		_objectId = objectId;
		_version = version;
	}

	protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context)
	{
		return Object.Reference.Connection.Server.GetObjectVersions(Object.Reference.Id, _objectId, _version, settings, context);
	}

	protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context)
	{
		return Object.Reference.Connection.Server.GetObjectVersionsAsync(Object.Reference.Id, _objectId, _version, settings, context);
	}

	public ReferenceObject? Load()
	{
		// Asks for 1 as the count, since a single version is expected.
		var settings = CreateLoadSettings(Object.Reference.LoadSettings, 1);
		using var converter = new ObjectConverter(Object, Object.Reference.LoadSettings, CancellationToken.None);

		var context = new ModelCallContext(ConnectionTimeouts.Load);

		using var reader = GetReader(settings, context);

		var count = converter.Read(reader);

		if (converter.Token.IsCancellationRequested)
		{
			return null;
		}

		// An empty result sets State to Loaded and returns null. When an object is found, State is
		// left unchanged.
		if (count == 0)
		{
			State = LoadState.Loaded;

			return null;
		}

		return converter.GetObjects().FirstOrDefault();
	}

	public async ValueTask<ReferenceObject?> LoadAsync(CancellationToken token)
	{
		var settings = await CreateLoadSettingsAsync(Object.Reference.LoadSettings, 1, token: token).ConfigureAwait(false);
		using var converter = new ObjectConverter(Object, Object.Reference.LoadSettings, token);

		var context = new ModelCallContext(ConnectionTimeouts.Load, token);

		using var reader = await GetReaderAsync(settings, context).ConfigureAwait(false);

		var count = await converter.ReadAsync(reader).ConfigureAwait(false);

		if (converter.Token.IsCancellationRequested)
		{
			return null;
		}

		if (count == 0)
		{
			State = LoadState.Loaded;

			return null;
		}

		return converter.GetObjects().FirstOrDefault();
	}
}
