/*
 * Describes one object entry in a changelist: which reference and object it belongs to, the
 * version recorded, and flags for added, changed, deleted, restored or labeled. The constructor
 * copies the record's fields. The reference, loaded object version, class and change icon are
 * resolved lazily and cached on first access. Synchronous and async getters share the same cached
 * fields, and loading goes through the owning Changelist's reference cache and an
 * ObjectVersionLoader. Equality against a ReferenceObject lets a changelist find the entry for a
 * given object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;

using DataObject = SelroLia.DOCs.Data.ChangelistObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Desktop
{
	public sealed class ChangelistObject : GuidDomainObject
	{
		private readonly int _id;
		private Guid _guid;

		private readonly int _referenceId;
		private ReferenceInfo _reference;

		private ReferenceObject _referenceObject;

		private readonly string _name;

		private int _classId;

		internal ChangelistObject(Changelist changelist, DataObject source)
		{
			Changelist = changelist;
			_id = source.Key.Id;
			_guid = source.Key.Guid;
			_referenceId = source.GroupId;
			_name = source.Name;
			Version = source.Version;
			// Either the current deletion flag or the was-deleted flag in the record marks the
			// entry as deleted.
			IsDeleted = source.Deleted || source.WasDeleted;
			_classId = source.ClassId;
			IsRestored = source.WasRestored;
			SourceVersion = source.SourceVersion;
			IsPrototype = source.IsPrototype;
			IsVersionDeleted = source.VersionDeleted;
		}

		public Changelist Changelist { get; }

		public override int Id => _id;

		public override Guid Guid => _guid;

		public ReferenceInfo Reference => _reference ?? (_reference = Changelist.Connection.ReferenceCatalog.Find(_referenceId));

		public ReferenceObject ReferenceObject
		{
			get
			{
				if (_referenceObject == null)
				{
					// Requests a versioned reference (forVersions true), which ObjectVersionLoader
					// then uses to load the stored Version of object _id.
					var reference = Changelist.GetReference(Reference, IsPrototype, true);
					if (reference != null)
					{
						// Configuration settings stay cleared only while the version loads;
						// disposing the handle ends the hold.
						using (reference.ClearAndHoldUseConfigurationSettings())
						{
							_referenceObject = new ObjectVersionLoader(reference, _id, Version).Load();
						}
					}
				}

				return _referenceObject;
			}
		}
		
		/// <summary>
		/// Unlike ReferenceObject, this finds the object through a fresh reference with
		/// configuration settings turned off, and the result is not cached.
		/// </summary>
		public ReferenceObject CurrentReferenceObject
		{
			get
			{
				var reference = Reference?.CreateReference(IsPrototype);
				if (reference == null)
				{
					return null;
				}

				reference.LoadSettings.UseConfigurationSettings = false;
				return reference.Find(Id);
			}
		}

		/// <summary>
		/// The stored name wins; otherwise the loaded version's text is used, which may trigger a
		/// server load.
		/// </summary>
		public string Name => _name ?? ReferenceObject?.ToString();

		public int Version { get; }

		public ClassObject Class
		{
			get
			{
				if (_classId == 0)
				{
					return null;
				}

				var @class = Reference?.Classes.Find(_classId);
				if (@class == null)
				{
					// An unresolvable class id is reset to zero, so later calls return null
					// without repeating the lookup.
					_classId = 0;
				}

				return @class;
			}
		}

		public IconImage Icon => Class != null ? Class.Icon : Reference?.Icon;

		private IconImage _changeTypeIcon;

		public IconImage ChangeTypeIcon
		{
			get
			{
				// Priority matters: a deleted version outranks a label, which outranks deletion,
				// then restore or update, then addition. A null result is not cached, so the chain
				// runs again on the next access.
				if (_changeTypeIcon == null)
				{
					if (IsVersionDeleted)
					{
						_changeTypeIcon = IconImage.Get("Deleted_small");
					}
					else if (IsLabeled)
					{
						_changeTypeIcon = IconImage.Get("CreateVersion");
					}
					else if (IsDeleted)
					{
						_changeTypeIcon = IconImage.Get("StatusDeleteObject");
					}
					else if (IsRestored || IsUpdated)
					{
						_changeTypeIcon = IconImage.Get("StatusCheckOutByMe");
					}
					else if (IsAdded)
					{
						_changeTypeIcon = IconImage.Get("StatusNewObject");
					}
				}

				return _changeTypeIcon;
			}
		}

		/// <summary>
		/// Version 1 is an addition unless it was a restore; a restored object at version 1 counts
		/// as updated instead.
		/// </summary>
		public bool IsAdded => Version == 1 && !IsRestored;

		public bool IsDeleted { get; }

		/// <summary>
		/// Every entry that is neither added nor deleted counts as updated, restored ones included.
		/// </summary>
		public bool IsUpdated => !IsAdded && !IsDeleted;

		public bool IsRestored { get; }

		/// <summary>
		/// True when the recorded version equals the source version, for example Version 3 with
		/// SourceVersion 3.
		/// </summary>
		public bool IsLabeled => Version == SourceVersion;

		public int SourceVersion { get; }

		public bool IsPrototype { get; }

		public bool IsVersionDeleted { get; }

		public string ChangeTypeDescription
		{
			get
			{
				string text;

				// Follows the same order as ChangeTypeIcon, except that version deletion is
				// appended to the chosen text instead of being a category.
				if (IsLabeled)
				{
					text = Strings.Texts.VersionCreationText;
				}
				else if (IsDeleted)
				{
					text = Strings.Texts.DeletionText;
				}
				else if (IsRestored)
				{
					text = Strings.Texts.RestorationText;
				}
				else if (IsUpdated)
				{
					text = Strings.Texts.ChangingText;
				}
				else if (IsAdded)
				{
					text = Strings.Texts.AddingText;
				}
				else
				{
					text = string.Empty;
				}

				if (IsVersionDeleted)
				{
					text += " " + Strings.Texts.VersionDeleted;
				}

				return text;
			}
		}

		public async ValueTask<string> GetNameAsync(CancellationToken token = default)
		{
			return _name ?? (await GetReferenceObjectAsync(token).ConfigureAwait(false))?.ToString();
		}

		public async ValueTask<ClassObject> GetClassAsync(CancellationToken token = default)
		{
			if (_classId == 0)
			{
				return null;
			}

			var reference = await GetReferenceAsync(token).ConfigureAwait(false);
			if (reference == null)
			{
				return null;
			}

			var classes = await reference.GetClassesAsync(token).ConfigureAwait(false);
			var @class = classes.Find(_classId);
			if (@class == null)
			{
				_classId = 0;
			}

			return @class;
		}

		public async ValueTask<IconImage> GetIconAsync(CancellationToken token = default)
		{
			var @class = await GetClassAsync(token).ConfigureAwait(false);
			if (@class != null)
			{
				return await @class.GetIconAsync(token).ConfigureAwait(false);
			}

			var reference = await GetReferenceAsync(token).ConfigureAwait(false);
			return reference != null ? await reference.GetIconAsync(token).ConfigureAwait(false) : null;
		}

		public async ValueTask<ReferenceInfo> GetReferenceAsync(CancellationToken token = default)
		{
			var reference = _reference;
			if (reference == null)
			{
				var catalog = await Changelist.Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
				// Caches the catalog result in the field. A null result is not cached, so the
				// catalog is queried again on the next call.
				_ = _reference = reference = catalog.Find(_referenceId);
			}

			return reference;
		}

		public async ValueTask<ReferenceObject> GetReferenceObjectAsync(CancellationToken token = default)
		{
			if (_referenceObject == null)
			{
				// Mirrors the ReferenceObject property with the async reference cache and loader;
				// both paths fill the same _referenceObject field.
				var reference = await Changelist.GetReferenceAsync(Reference, IsPrototype, true, token).ConfigureAwait(false);
				if (reference != null)
				{
					using (reference.ClearAndHoldUseConfigurationSettings())
					{
						var versionLoader = new ObjectVersionLoader(reference, _id, Version);
						var referenceObject = await versionLoader.LoadAsync(token).ConfigureAwait(false);
						_referenceObject = referenceObject;
					}
				}
			}

			return _referenceObject;
		}

		public override int GetHashCode()
		{
			return Id;
		}

		public override bool Equals(object obj)
		{
			// A ReferenceObject matches by Guid when this entry has a non-empty one. Otherwise, or
			// on a Guid mismatch, it matches by reference id plus object id. Anything else falls
			// back to the base comparison.
			return obj is ReferenceObject referenceObject
				? (_guid != Guid.Empty && (referenceObject.Guid == _guid)) || (referenceObject.Reference.Id == _referenceId && referenceObject.Id == _id)
				: base.Equals(obj);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
