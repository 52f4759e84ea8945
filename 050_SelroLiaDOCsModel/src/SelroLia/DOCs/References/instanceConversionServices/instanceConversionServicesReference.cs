/*
 * Typed reference of instance conversion services, bound by ReferenceId when built from a server
 * connection. It creates an InstanceConversionServiceReferenceObject for each
 * InstanceConversionServicesType class. Its Factory builds the reference and its class tree from a
 * master group.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.instanceConversionServices
{
	public class InstanceConversionServicesReference : SpecialReference<InstanceConversionServiceReferenceObject>
	{
		/// <summary>
		/// Guid of the server reference that the connection constructor passes to the base class.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("36c73d8a-6814-47d3-9937-1d5626717630");
		

		public InstanceConversionServicesReference( ServerConnection connection ) : base( connection, ReferenceId )
		{
		}

		/// <summary>
		/// Private, so instances built from a master group come only through
		/// Factory.CreateReference.
		/// </summary>
		private InstanceConversionServicesReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public InstanceConversionServicesTypes Classes
		{
			get { return ( InstanceConversionServicesTypes )base.Classes; }
		}

		/// <summary>
		/// A class that is not an InstanceConversionServicesType gives null, and no object is
		/// created.
		/// </summary>
		protected override InstanceConversionServiceReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			InstanceConversionServicesType typedClass = classObject as InstanceConversionServicesType;

			if ( typedClass == null )
				return null;

			var isInstanceConversionServiceReferenceObject = typedClass.GetIsInstanceConversionServiceReferenceObject();

			return new InstanceConversionServiceReferenceObject( this );
		}

		public class Factory : SpecialReferenceFactory<InstanceConversionServicesReference, InstanceConversionServicesTypes>
		{
			internal Factory()
			{
			}

			public override InstanceConversionServicesReference CreateReference( ParameterGroup masterGroup )
			{
				return new InstanceConversionServicesReference( masterGroup );
			}

			public override InstanceConversionServicesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new InstanceConversionServicesTypes( masterGroup );
			}
		}
	}
}
