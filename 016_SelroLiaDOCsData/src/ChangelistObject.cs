/*
 * Serializable description of one object version recorded in a changelist: key, group, version,
 * name, class and source version, plus a set of boolean states packed into the Options flags
 * field. Only Options is serialized; the Deleted, WasDeleted, WasRestored and IsPrototype
 * properties are views that read and write single bits of it through GetOptionValue and
 * SetOptionValue. VersionDeleted is a separate serialized bool and is not part of Options.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ChangelistObject
	{
		public ChangelistObject( int id )
		{
			// The key carries the id with Guid.Empty as its Guid part.
			Key = new GuidKey( id, Guid.Empty );
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key
		{
			get;
			protected set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int GroupId
		{
			get;
			set;
		}

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual int Version
		{
			get;
			set;
		}

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Each member is a distinct power of two, so several states can be combined in Options;
		/// None (0) means no state is set.
		/// </summary>
		[DataContract]
		[Flags]
		public enum ChangelistObjectOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			Deleted = 1,
			[EnumMember]
			WasDeleted = 2,
			[EnumMember]
			WasRestored = 4,
			[EnumMember]
			IsPrototype = 8,
		}

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual ChangelistObjectOptions Options
		{
			get;
			set; 
		}


		/// <summary>
		/// Not a DataMember: its value travels only as the Deleted bit of Options.
		/// </summary>
		public bool Deleted
		{
			get { return GetOptionValue( ChangelistObjectOptions.Deleted ); }
			set { SetOptionValue( ChangelistObjectOptions.Deleted, value ); }
		}

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual int ClassId
		{
			get;
			set;
		}

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual int SourceVersion
		{
			get;
			set;
		}

		public bool WasDeleted
		{
			get { return GetOptionValue( ChangelistObjectOptions.WasDeleted ); }
			set { SetOptionValue( ChangelistObjectOptions.WasDeleted, value ); }
		}

		public bool WasRestored
		{
			get { return GetOptionValue( ChangelistObjectOptions.WasRestored ); }
			set { SetOptionValue( ChangelistObjectOptions.WasRestored, value ); }
		}

		public bool IsPrototype
		{
			get { return GetOptionValue( ChangelistObjectOptions.IsPrototype ); }
			set { SetOptionValue( ChangelistObjectOptions.IsPrototype, value ); }
		}

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual bool VersionDeleted
		{
			get;
			set;
		}

		/// <summary>
		/// True only when every bit of the option is set in Options; for example, with Options =
		/// Deleted | IsPrototype (9), asking for WasDeleted (2) gives 9 &amp; 2 = 0, which is
		/// false.
		/// </summary>
		private bool GetOptionValue( ChangelistObjectOptions option )
		{
			return ( Options & option ) == option;
		}

		/// <summary>
		/// Setting ORs the bit in and clearing ANDs with its complement, so the other bits stay as
		/// they were; clearing Deleted on 9 leaves 8 (IsPrototype).
		/// </summary>
		private void SetOptionValue( ChangelistObjectOptions option, bool value )
		{
			if ( value )
			{
				Options |= option;
			}
			else
			{
				Options &= ~option;
			}
		}
	}
}
