/*
 * Gathers scheme, shape, connector and net-graph objects into one save set, so they are committed
 * together by EndChanges or discarded together by CancelChanges. Each added object is put into
 * edit mode first unless it is already being edited. Arguments that are not reference objects are
 * ignored.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Schemes.Scheme;
using SelroLia.Model.Technology.TechnologyDependencies.Interfaces;

namespace SelroLia.Model.Technology.TechnologyDependencies
{
	internal class SaveService : ISaveService, IDisposable
	{
		private readonly ReferenceObjectSaveSet _saveSet;

		public SaveService(ReferenceObjectSaveSet saveSet)
		{
			_saveSet = saveSet ?? throw new ArgumentNullException(nameof(saveSet));
		}

		public void Add(IScheme scheme)
		{
			if (!(scheme is ReferenceObject referenceObject))
				return;

			if (!referenceObject.Changing)
				referenceObject.BeginChanges(true);

			_saveSet.Add(referenceObject);
		}

		public void Add(ISchemeShape shape)
		{
			if (!(shape is ReferenceObject referenceObject))
				return;

			if (!referenceObject.Changing)
				referenceObject.BeginChanges(true);

			_saveSet.Add(referenceObject);
		}

		public void Add(ISchemeConnector connector)
		{
			if (!(connector is ReferenceObject referenceObject))
				return;

			if (!referenceObject.Changing)
				referenceObject.BeginChanges(true);

			_saveSet.Add(referenceObject);
		}

		/// <summary>
		/// Unlike the other overloads, this one ignores a null core object and reloads a stale core
		/// object before editing starts. An object that is already being edited is added without a
		/// reload.
		/// </summary>
		public void Add(ISupportNetGraph supportNetGraphObject)
		{
			ReferenceObject referenceObject = supportNetGraphObject.GetCoreObject();
			if (referenceObject == null)
				return;

			if (!referenceObject.Changing)
			{
				if (referenceObject.IsNotActual)
					referenceObject.Reload();
				referenceObject.BeginChanges(true);
			}

			_saveSet.Add(referenceObject);
		}

		public bool EndChanges()
		{
			return _saveSet.EndChanges();
		}

		public void CancelChanges()
		{
			_saveSet.CancelChanges();
		}

		public void Dispose()
		{
			_saveSet?.Dispose();
		}
	}
}
