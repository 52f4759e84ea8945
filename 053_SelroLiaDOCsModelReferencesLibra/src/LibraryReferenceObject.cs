/*
 * Wraps a library record whose Library parameter holds the Guid of another reference in the
 * catalog, along with flags and a relation to users given exception access. The catalog entry for
 * that Guid is cached in a field. The async getter or saving fills the cache, and any change to
 * Library clears it. Library may change only while the object is new, and a value that another
 * record already carries is reset and rejected. Saving a new object copies Name from the catalog
 * entry and fails if that entry cannot be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryReferenceObject : SpecialReferenceObject<LibraryReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("38997e2c-528b-41f8-81bb-2cf3aca9b424");
			public static readonly Guid Library = new Guid("f48ff251-ca36-4c62-9969-1d49d6d2be7a");
			public static readonly Guid Initialized = new Guid("6e11cb3f-116e-41d3-859c-d70601695e3e");
			public static readonly Guid DefaultAccess = new Guid("9e1c697e-6d96-42fb-a961-fc019a5b939e");
		}

		public class RelationKeys
		{
			public static readonly Guid ExceptionAccessUsers = new Guid("18690e39-9073-4692-8d57-af09cb970257");
		}

		public static readonly string LibLinkPrefix = "lib_";

		/// <summary>
		/// Null until the first lookup, and set back to null whenever Library changes.
		/// </summary>
		private ReferenceInfo _libraryElementsReferenceInfo;

		internal LibraryReferenceObject(LibraryReference reference)
			: base(reference)
		{ }

		new public LibraryType Class
		{
			get { return (LibraryType)base.Class; }
		}

		new public StringParameter Name
		{
			get { return (StringParameter)base[LibraryReferenceObject.FieldKeys.Name]; }
		}

		public GuidParameter Library
		{
			get { return (GuidParameter)base[LibraryReferenceObject.FieldKeys.Library]; }
		}

		public ValueTask<GuidParameter> GetLibraryAsync(
            CancellationToken token = default)
        {
            return GetAsync<GuidParameter>(LibraryReferenceObject.FieldKeys.Library, token);
		}

		public BooleanParameter Initialized
		{
			get { return (BooleanParameter) base[LibraryReferenceObject.FieldKeys.Initialized]; }
		}

		public BooleanParameter DefaultAccess
		{
			get { return (BooleanParameter)base[LibraryReferenceObject.FieldKeys.DefaultAccess]; }
		}

		/// <summary>
		/// Returns the cached entry if there is one; otherwise it loads the catalog, finds
		/// Library's Guid and stores the result. The ??= keeps an entry stored by another call
		/// during the await. A null lookup result is not cached, so the next call searches again.
		/// </summary>
		public async Task<ReferenceInfo> GetLibraryElementsReferenceInfoAsync(CancellationToken token)
		{
			if (_libraryElementsReferenceInfo is not null)
			{
				return _libraryElementsReferenceInfo;
			}

			var referenceCatalog = await Reference.Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
			return _libraryElementsReferenceInfo ??= referenceCatalog.Find(((Parameter)Library).GetGuid());
		}

		/// <summary>
		/// Finds the catalog entry for Library and returns the first parameter whose Name and
		/// FieldName match the resource strings, or null if none matches. This neither reads nor
		/// fills the cache.
		/// </summary>
		public ParameterInfo GetUnderdeterminedParam()
		{
			var referenceId = Reference.Connection.ReferenceCatalog.Find(Library);

			return referenceId
				.Description
				.Parameters
				.FirstOrDefault(
					p => 
					p.Name == Model.References.Libraries.Resources.Strings.UnderdeterminedParamName && 
					p.FieldName == Model.References.Libraries.Resources.Strings.UnderdeterminedParamTableName);
		}

		public async ValueTask<ParameterInfo> GetUnderdeterminedParamAsync(CancellationToken token)
		{
			var referenceCatalog = await Reference.Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
			var referenceInfo = referenceCatalog.Find(Library);
			var referenceDesc = await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);

			return referenceDesc
				.Parameters
				.FirstOrDefault(
					p =>
					p.Name == Model.References.Libraries.Resources.Strings.UnderdeterminedParamName &&
					p.FieldName == Model.References.Libraries.Resources.Strings.UnderdeterminedParamTableName);
		}

		protected override bool OnSaving()
		{
			// An existing object returns true here without running the base check.
			if (IsNew == false)
				return true;

			if (Library == null)
				return false;

			// Fills the cache if no earlier call did, so Name can come from the catalog entry; an
			// unknown Guid leaves it null and the save is refused.
			if (_libraryElementsReferenceInfo is null)
				_libraryElementsReferenceInfo = Reference.Connection.ReferenceCatalog.Find(Library.GetGuid());

			if (_libraryElementsReferenceInfo is null)
			{
				return false;
			}

			Name.Value = _libraryElementsReferenceInfo.Name;

			return base.OnSaving();
		}

		public IReadOnlyList<UserReferenceObject> GetExceptionAccessUsers()
		{
			return GetObjects<UserReferenceObject>(LibraryReferenceObject.RelationKeys.ExceptionAccessUsers);
		}

		public async ValueTask<IReadOnlyList<UserReferenceObject>> GetExceptionAccessUsersAsync(
			CancellationToken cancellationToken)
		{
			return await GetObjectsAsync<UserReferenceObject>(
				LibraryReferenceObject.RelationKeys.ExceptionAccessUsers,
				cancellationToken).ConfigureAwait(false);
		}

		public void AddExceptionAccessUsers(IEnumerable<UserReferenceObject> addedUserObjects)
		{
			// Links each user in turn through AddLinkedObject; the remove method below mirrors
			// this with RemoveLinkedObject.
			addedUserObjects.ForEach(uo => AddLinkedObject(LibraryReferenceObject.RelationKeys.ExceptionAccessUsers, uo));
		}

		public void RemoveExceptionAccessUsers(IEnumerable<UserReferenceObject> removedUserObjects)
		{
			removedUserObjects.ForEach(uo => RemoveLinkedObject(LibraryReferenceObject.RelationKeys.ExceptionAccessUsers, uo));
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			// Clearing the cache first means the next lookup uses the new Guid, even if
			// OnLibraryChanged then throws.
			if (p.ParameterInfo.Guid == LibraryReferenceObject.FieldKeys.Library)
			{
				_libraryElementsReferenceInfo = null;
				OnLibraryChanged(p, oldValue);
				return; 
			}
		}

		private void OnLibraryChanged(Parameter p, object oldValue)
		{
			// This throws only after the base handler has already run for the change.
			if (IsNew == false)
			{
				throw new InvalidOperationException(Strings.Messages.ChangeLibraryParameterError);
			}

			if (p.Value == p.EmptyValue)
				return;

			var propValue = (Guid)p.Value;
			
			// If no record carries this Guid yet, the new value stands.
			if (Reference.FindOne(LibraryReferenceObject.FieldKeys.Library, propValue) is null)
			{
				return;
			}

			// Resetting before the throw keeps the object from pointing at a library that already
			// has a record.
			p.Value = p.EmptyValue;
			throw new InvalidOperationException(Strings.Messages.LibraryExistsError);
		}
	}
}
