/*
 * Models the reference of file storages as a class tree, typed objects and the reference itself.
 * The class tree makes a FileServerType for every class guid. Each object exposes a storage's
 * name, server address, storage name and default flag as typed parameters looked up by fixed field
 * keys. The reference is opened from a connection with the fixed FileServers reference id, or
 * built by its factory from a master parameter group, and it makes objects only for classes of its
 * own tree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.FileServers
{
	/// <summary>
	/// Typed class object for the file server reference.
	/// </summary>
	public class FileServerType : ClassObject
	{
		internal FileServerType( FileServerTypes owner ) : base( owner )
		{
		}

		public new FileServerTypes Classes => (FileServerTypes)base.Classes;
	}

	/// <summary>
	/// Class tree of the file server reference; it does not tell classes apart, so any class guid
	/// gives a FileServerType.
	/// </summary>
	public class FileServerTypes : SpecialClassTree<FileServerType>
	{
		internal FileServerTypes( ParameterGroup group ) : base( group )
		{
		}

		/// <summary>
		/// The guid is not consulted, so every class in this tree has the same object type.
		/// </summary>
		protected override FileServerType CreateClassObject( Guid classGuid )
		{
			return new FileServerType( this );
		}
	}

	/// <summary>
	/// One file storage: a storage of a file server, by the server's address.
	/// </summary>
	public class FileServerObject : SpecialReferenceObject<FileServerReference>
	{
		/// <summary>
		/// Keys by which the parameter properties below find their values in the object's parameter
		/// collection.
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Name = new Guid( "b2e48c9e-0e76-42d1-bd60-1541bc9580fb" );
			public static readonly Guid ServerAddress = new Guid( "c616a3c9-4008-4ea4-a7b6-742aff92d5c6" );
			public static readonly Guid Storage = new Guid( "15e60aad-d5ba-40c9-8e80-6e3062a884b4" );
			public static readonly Guid DefaultServer = new Guid( "daec5e53-89e1-4cff-b9f4-fd7c9441aabd" );
		}

		internal FileServerObject( FileServerReference reference ) : base( reference )
		{
		}

		public new FileServerType Class => (FileServerType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Address of the file server ("host" or "host:port").
		/// </summary>
		public StringParameter ServerAddress => (StringParameter)this[FieldKeys.ServerAddress];

		/// <summary>
		/// Name of the storage on the file server.
		/// </summary>
		public StringParameter Storage => (StringParameter)this[FieldKeys.Storage];

		/// <summary>
		/// Flag marking a storage as the default one; the cast means the field under this key must
		/// be a boolean parameter, otherwise the getter throws InvalidCastException.
		/// </summary>
		public BooleanParameter DefaultServer => (BooleanParameter)this[FieldKeys.DefaultServer];

		/// <summary>
		/// The display text of a storage is its name value.
		/// </summary>
		protected override string ToStringBase()
		{
			return Name.Value;
		}
	}

	/// <summary>
	/// The system reference of file storages.
	/// </summary>
	public class FileServerReference : SpecialReference<FileServerObject>
	{
		public class Factory : SpecialReferenceFactory<FileServerReference, FileServerTypes>
		{
			internal Factory()
			{
			}

			public override bool IsStatic => true;

			public override FileServerReference CreateReference( ParameterGroup masterGroup )
			{
				return new FileServerReference( masterGroup );
			}

			public override FileServerTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new FileServerTypes( masterGroup );
			}
		}

		/// <summary>
		/// Opens the reference through the connection by the fixed id of the file servers system
		/// reference.
		/// </summary>
		public FileServerReference( ServerConnection connection ) : base( connection, Structure.SpecialReference.FileServers )
		{
		}

		private FileServerReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public new FileServerTypes Classes => (FileServerTypes)base.Classes;

		/// <summary>
		/// A class object from any other tree gives null, so no object is made for it; every
		/// FileServerType gives a FileServerObject.
		/// </summary>
		protected override FileServerObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if( !( classObject is FileServerType ) )
				return null;
			return new FileServerObject( this );
		}
	}
}
