/*
 * Abstract serializable base for settings that control how objects of a reference are loaded:
 * offset and count, hierarchy and instance parameters, filters, ordering, deleted and state
 * options, folder and structure ids, and per-link filters. Boolean options are packed into the
 * Flags field of AdditionalFlags, which alone is serialized; IteratorMode, HierarchyLinksOnly and
 * CheckOnlyHasSubfolders each read and write one bit of it. GetFlag and SetFlag are protected so
 * subclasses can expose further bits the same way. KnownType lets ObjectLoadSettings and
 * EntityLoadSettings travel where this base type is declared.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[KnownType( typeof( ObjectLoadSettings ) )]
	[KnownType( typeof( EntityLoadSettings ) )]
	public abstract class ReferenceLoadSettings
	{
#region Properties

		/// <summary>
		/// Offset and Count left at 0 are omitted when serialized, since EmitDefaultValue is false.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int Offset
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int Count
		{
			get;
			set;
		}

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> HierarchyParameters
		{
			get;
			set;
		}

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual LoadSettingsFilter Filter
		{
			get;
			set;
		}

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual List<OrderParameter> OrderParameters
		{
			get;
			set;
		}

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual string SelectionContext
		{
			get;
			set;
		}

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual DeletedLoadSettings LoadDeleted
		{
			get;
			set;
		}

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual List<ReferenceDataObject.States> States
		{
			get;
			set;
		}

		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual int PrivateFolderOwnerId
		{
			get;
			set;
		}

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual int ProductStructureId
		{
			get;
			set;
		}

		[DataMember( Order = 11, EmitDefaultValue = false )]
		public virtual AdditionalFlags Flags
		{
			get;
			set;
		}

		/// <summary>
		/// Filters keyed by an integer id; a null dictionary is omitted when serialized.
		/// </summary>
		[DataMember( Order = 12, EmitDefaultValue = false )]
		public virtual Dictionary<int, LoadSettingsFilter> LinksConfigurationSettings
		{
			get;
			set;
		}

		[DataMember( Order = 13, EmitDefaultValue = false )]
		public virtual List<int> CatalogFolders
		{
			get;
			set;
		}

		[DataMember( Order = 14, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> InstancesParameters
		{
			get;
			set;
		}


		/// <summary>
		/// Sets and clears its bit inline in the same way SetFlag does.
		/// </summary>
		public bool IteratorMode
		{
			get { return GetFlag( AdditionalFlags.IteratorMode ); }
			set
			{
				if ( value )
				{
					Flags |= AdditionalFlags.IteratorMode;
				}
				else
				{
					Flags &= ~AdditionalFlags.IteratorMode;
				}
			}
		}

		public bool HierarchyLinksOnly
		{
			get { return GetFlag( AdditionalFlags.HierarchyLinksOnly ); }
			set 
			{
				if ( value )
				{
					Flags |= AdditionalFlags.HierarchyLinksOnly;
				}
				else
				{
					Flags &= ~AdditionalFlags.HierarchyLinksOnly;
				}
			}
		}

		public bool CheckOnlyHasSubfolders
		{
			get { return GetFlag( AdditionalFlags.CheckOnlyHasSubfolders ); }
			set { SetFlag( AdditionalFlags.CheckOnlyHasSubfolders, value ); }
		}

		/// <summary>
		/// True only when every bit of the argument is set, so passing several combined flags asks
		/// whether all of them are on.
		/// </summary>
		protected bool GetFlag( AdditionalFlags flag )
		{
			return ( Flags & flag ) == flag;
		}

		/// <summary>
		/// Changes only the given bits and keeps every other bit of Flags.
		/// </summary>
		protected void SetFlag( AdditionalFlags flag, bool value )
		{
			if ( value )
			{
				Flags |= flag;
			}
			else
			{
				Flags &= ~flag;
			}
		}

#endregion

		/// <summary>
		/// Only ORs bits in, so it can add flags but never clear one already set.
		/// </summary>
		public void AddFlags( AdditionalFlags flags )
		{
			Flags |= flags;
		}
	}
}
