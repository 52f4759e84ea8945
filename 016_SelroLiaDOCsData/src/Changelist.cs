/*
 * Serializable changelist record: a PrimaryKey built from the integer id, plus the user id and
 * name, host name, date, comment and label. Key has a protected setter, so only the constructor or
 * a subclass such as ObjectChangelist assigns it. KnownType lets the data contract serializer
 * accept an ObjectChangelist wherever a Changelist is declared. Members holding their default
 * value (0, null, default DateTime) are left out of the serialized form.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[KnownType( typeof( ObjectChangelist ) )]
	public class Changelist
	{
		public Changelist( int id )
		{
			Key = new PrimaryKey( id );
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual PrimaryKey Key
		{
			get;
			protected set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual int UserId
		{
			get;
			set;
		}

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual string UserName
		{
			get;
			set;
		}

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string HostName
		{
			get;
			set;
		}

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual DateTime Date
		{
			get;
			set;
		}

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual string Comment
		{
			get;
			set;
		}

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual string Label
		{
			get;
			set;
		}
	}
}
