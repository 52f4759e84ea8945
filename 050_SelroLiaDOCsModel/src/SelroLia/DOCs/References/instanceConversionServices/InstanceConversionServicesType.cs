/*
 * Class of an instance conversion service object in its class tree.
 * GetIsInstanceConversionServiceReferenceObject reports whether it inherits the class keyed
 * InstanceConversionServicesTypes.Keys.instanceConversionServiceReferenceObject.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.instanceConversionServices
{
	public class InstanceConversionServicesType : ClassObject
	{
		internal InstanceConversionServicesType( InstanceConversionServicesTypes owner ) : base( owner )
		{
		}

		public InstanceConversionServicesTypes Classes
		{
			get { return ( InstanceConversionServicesTypes )base.Classes; }
		}

		public Boolean GetIsInstanceConversionServiceReferenceObject()
		{
			return IsInherit( InstanceConversionServicesTypes.Keys.instanceConversionServiceReferenceObject );
		}
	}
}
