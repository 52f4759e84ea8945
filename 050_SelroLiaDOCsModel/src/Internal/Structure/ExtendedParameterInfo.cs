/*
 * Wraps a server-side extended parameter description for the model layer, keeping the server
 * connection it came from and a list of alias links that tie the parameter to groups or classes.
 * The data-bound constructors and Refresh all funnel into UpdateFromSource, which rebuilds the
 * alias list from the source and copies the values storage id. Group checks go through that list:
 * a link with an empty alias counts as a plain group link, and one with text counts as a named
 * alias. Equality prefers the numeric id and falls back to the guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ExtendedParameterInfo : UserParameterInfo
	{
		/// <summary>
		/// Leaves the alias list unset, so the caller must supply one through SetAliases before any
		/// alias-based member is read, since those dereference Aliases directly.
		/// </summary>
		internal ExtendedParameterInfo(ServerConnection connection, ParameterGroup group)
			: base(group)
		{
			this._connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}
		public ExtendedParameterInfo(ServerConnection connection, SelroLia.DOCs.Data.ExtendedParameterInfo source, ParameterGroup group)
			: base(source, group)
		{
			this._connection = connection ?? throw new ArgumentNullException(nameof(connection));
			this.UpdateFromSource(source);
		}
		/// <summary>
		/// With no group passed in, the group is resolved from the source's GroupId through the
		/// connection's reference catalog, loading its description on demand; a GroupId of zero
		/// leaves the group unset.
		/// </summary>
		public ExtendedParameterInfo(ServerConnection connection, SelroLia.DOCs.Data.ExtendedParameterInfo source)
			: base(source, null)
		{
			this._connection = connection ?? throw new ArgumentNullException(nameof(connection));

			if (source.GroupId != 0)
			{
				var reference = connection.ReferenceCatalog.Find(source.GroupId);

				if (!reference.DescriptionLoaded)
				{
					reference.RefreshDescription();
				}

				this.Group = reference.Description;
			}

			this.UpdateFromSource(source);
		}

		public override object DefaultValue
		{
			get
			{
				return null;
			}
		}
		public override ServerConnection Connection
		{
			get
			{
				return this._connection;
			}
		}
		public override bool Nullable
		{
			get
			{
				return true;
			}
		}
		public override bool CanEdit
		{
			get
			{
				return this.SystemObjectType != SystemObjectType.ReadOnly;
			}
		}
		public override bool CanBeIndexed
		{
			get
			{
				return true;
			}
		}
		public override bool IsIndexed
		{
			get
			{
				return true;
			}
		}
		public override bool CanBeFullTextSearchEnabled
		{
			get
			{
				return false;
			}
		}
		public override bool IsFullTextSearchEnabled
		{
			get { return false; }
		}
		public override bool Encrypted
		{
			get
			{
				return false;
			}
		}
		public override bool IsExtended
		{
			get
			{
				return true;
			}
		}
		public int ValuesStorageId
		{
			get;
			set;
		}
		public override ExtendedParameterReferenceLinksList Aliases
		{
			get
			{
				return _aliases;
			}
		}

		public bool IsLinkedToAnyGroup
		{
			get
			{
				// True when at least one link has a null or empty alias, meaning a direct group
				// link rather than a named alias.
				return this.Aliases.Count > 0 && this.Aliases.FirstOrDefault(referenceLink => string.IsNullOrEmpty(referenceLink.Alias)) != null;
			}
		}
		public bool HasAnyAlias
		{
			get
			{
				return this.Aliases.Count > 0 && this.Aliases.FirstOrDefault(referenceLink => !string.IsNullOrEmpty(referenceLink.Alias)) != null;
			}
		}
		internal void SetAliases(ExtendedParameterReferenceLinksList aliases)
		{
			this._aliases = aliases;
		}

		internal override void Refresh(Data.ParameterInfo source)
		{
			base.Refresh(source);
			// The cast yields null for a source that is not an extended parameter, and
			// UpdateFromSource then leaves aliases and storage id as they were.
			UpdateFromSource(source as SelroLia.DOCs.Data.ExtendedParameterInfo);
		}
		private void UpdateFromSource(SelroLia.DOCs.Data.ExtendedParameterInfo source)
		{
			if(source == null)
			{
				return;
			}

			// Each update swaps in a fresh list built from the source, so aliases removed locally
			// through RemoveAlias are replaced by the source's set.
			SetAliases(new ExtendedParameterReferenceLinksList(this.Connection, source));
			ValuesStorageId = source.ValuesStorageId;
		}

		public override bool IsLinkedToGroup(int groupId)
		{
			// Both group checks return false unless some link has an empty alias, so a parameter
			// with only named aliases never reports a group link.
			return this.IsLinkedToAnyGroup && this.Aliases.IsLinkedGroup(groupId);
		}
		public override bool IsLinkedToGroupClass(int groupId, int classId)
		{
			return this.IsLinkedToAnyGroup && this.Aliases.IsLinkedClassOrGroup(groupId, classId);
		}
		public override void FixParameterState()
		{
			SelroLia.DOCs.Data.ParameterInfoPropertiesStateExtension.FixParameterState(Source as SelroLia.DOCs.Data.ExtendedParameterInfo);
		}

		internal List<SelroLia.DOCs.Data.ExtendedParameterReferenceLink> AliasesToServerList()
		{
			return this.Aliases.ToServerList();
		}
		internal void RemoveAlias(ExtendedParameterReferenceLink alias)
		{
			if (alias == null)
			{
				throw new ArgumentNullException(nameof(alias));
			}

			this.Aliases.Remove(alias);
		}

		public override bool Equals(object obj)
		{
			if (obj is ExtendedParameterInfo extendedParameterInfo)
			{
				// Instances match on equal non-zero ids or equal non-empty guids: ids 5 and 5
				// match even if a guid is empty, while two instances with id 0 and empty guids do
				// not; any other object goes to the base comparison.
				return this.Id != 0 && this.Id == extendedParameterInfo.Id
					|| this.Guid != Guid.Empty && this.Guid == extendedParameterInfo.Guid;
			}

			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return this.Guid.GetHashCode();
		}

		private readonly ServerConnection _connection;
		private ExtendedParameterReferenceLinksList _aliases;
	}
}
