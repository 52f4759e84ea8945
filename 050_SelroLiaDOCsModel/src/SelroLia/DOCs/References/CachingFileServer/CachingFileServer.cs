/*
 * Defines the caching file server reference. A static factory builds the reference and its class
 * tree from a master parameter group. The reference creates server objects only for the
 * CachingFileServerType class, and each server object reads its name, address and linked users by
 * fixed Guid keys. The class tree makes a CachingFileServerType for any class Guid, and
 * IsCachingFileServer tells whether that class inherits the server class key.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.CachingFileServer
{
	public class CachingFileServerType : ClassObject
	{
		internal CachingFileServerType(CachingFileServerTypes owner) : base(owner)
		{
		}

		public new CachingFileServerTypes Classes
		{
			get
			{
				return (CachingFileServerTypes)base.Classes;
			}
		}

		public bool IsCachingFileServer
		{
			get
			{
				return IsInherit( CachingFileServerTypes.Keys.CachingFileServer );
			}
		}
	}

	public class CachingFileServerTypes : SpecialClassTree<CachingFileServerType>
	{
		public class Keys
		{
			public static readonly Guid CachingFileServer = new Guid( "6d8069ff-323b-44e2-818a-8c106226df00" );
		}

		internal CachingFileServerTypes(ParameterGroup group) : base(group)
		{
		}

		public CachingFileServerType CachingFileServer
		{
			get
			{
				return Find( Keys.CachingFileServer );
			}
		}

		/// <summary>
		/// Ignores classGuid, so every class in this tree is a CachingFileServerType and is told
		/// apart only by IsCachingFileServer.
		/// </summary>
		protected override CachingFileServerType CreateClassObject( Guid classGuid )
		{
			return new CachingFileServerType( this );
		}
	}

	public class CachingFileServerObject : SpecialReferenceObject<CachingFileServerReference>
	{
		/// <summary>
		/// Guid keys of the stored fields, passed to the indexer by the properties below.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "d981df8d-d05a-49fd-8974-3caf8d2e7acd" );
			public static readonly Guid ServerAddress = new Guid( "f06cc606-44c2-430a-b412-4194a19554f7" );
		}

		public class RelationKeys
		{
			public static readonly Guid Users = new Guid( "94d15dcc-4a6d-43a8-a8b6-be327ef61058" );
		}

		internal CachingFileServerObject(CachingFileServerReference reference) : base(reference)
		{
		}

		public new CachingFileServerType Class
		{
			get
			{
				return (CachingFileServerType)base.Class;
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		public StringParameter ServerAddress
		{
			get
			{
				return (StringParameter)this[FieldKeys.ServerAddress];
			}
		}

		/// <summary>
		/// Uses as, so it returns null when the link's collection is not typed for user objects.
		/// </summary>
		public ReferenceObjectCollection<UserReferenceObject> Users
		{
			get
			{
				return Links.ToMany[RelationKeys.Users].Objects as ReferenceObjectCollection<UserReferenceObject>;
			}
		}
	}

	public class CachingFileServerReference : SpecialReference<CachingFileServerObject>
	{
		/// <summary>
		/// Id of this reference, passed to the base together with the connection.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid( "aa29ada3-0bb1-416b-a760-ea8bb0aa9c56" );

		public class Factory : SpecialReferenceFactory<CachingFileServerReference, CachingFileServerTypes>
		{
			internal Factory()
			{
			}

			public override bool IsStatic
			{
				get
				{
					return true;
				}
			}

			public override CachingFileServerReference CreateReference(ParameterGroup masterGroup)
			{
				return new CachingFileServerReference( masterGroup );
			}

			public override CachingFileServerTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new CachingFileServerTypes( masterGroup );
			}
		}

		public CachingFileServerReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private; reached only through Factory.CreateReference.
		/// </summary>
		private CachingFileServerReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new CachingFileServerTypes Classes
		{
			get
			{
				return (CachingFileServerTypes)base.Classes;
			}
		}

		/// <summary>
		/// Returns null for any class that is not a CachingFileServerType.
		/// </summary>
		protected override CachingFileServerObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if ( !( classObject is CachingFileServerType ) )
				return null;
			return new CachingFileServerObject( this );
		}
	}
}
