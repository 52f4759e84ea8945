/*
 * Class tree for the instance conversion services reference. It creates
 * InstanceConversionServicesType wrappers and exposes the class keyed by
 * Keys.instanceConversionServiceReferenceObject through Find.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.instanceConversionServices
{
    public class InstanceConversionServicesTypes : SpecialClassTree<InstanceConversionServicesType>
    {
        internal InstanceConversionServicesTypes( ParameterGroup group ) : base( group )
        {
        }

        public InstanceConversionServicesType InstanceConversionServiceReferenceObject
        {
            get { return Find(Keys.instanceConversionServiceReferenceObject); }
        }

		/// <summary>
		/// classGuid is ignored, so each class created here gets the same kind of wrapper.
		/// </summary>
		protected override InstanceConversionServicesType CreateClassObject( Guid classGuid )
		{
			return new InstanceConversionServicesType( this );
		}
 
        public static class Keys
		{
            /// <summary>
            /// Given as a Guid string, which is parsed once when the static class is initialized.
            /// </summary>
            public static readonly Guid instanceConversionServiceReferenceObject = new Guid("8afb114c-0277-4d4d-a3f1-6f9d41ea2d67");
        }
    }
}
