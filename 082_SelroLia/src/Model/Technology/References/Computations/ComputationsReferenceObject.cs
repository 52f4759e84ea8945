/*
 * Base object for computation entries: supplies the field GUIDs that parameter accessors index by
 * and narrows Class to ComputationsType.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.References.Computations
{
	public class ComputationsReferenceObject : SpecialReferenceObject<ComputationsReference>
	{
		public class FieldKeys
		{
            /// <summary>
            /// Keys passed to the object's indexer; Filter is read by
            /// NewEquipmentComputationObject.
            /// </summary>
            public static readonly Guid Name = new Guid("1144bcf4-ab91-4e00-a3cf-681627653ed8");
		    public static readonly Guid Code = new Guid("eb672387-864f-431f-83fe-f91b56f2d991");
            public static readonly Guid Comment = new Guid("4141acce-85bf-4b93-a5ad-c474873eb17f");
		    public static readonly Guid Filter = new Guid("98729e5a-b20b-4c70-8e97-665268e911dd");

			public FieldKeys()
			{
			}
		}

		internal ComputationsReferenceObject( ComputationsReference reference ) : base( reference )
		{
		}

        /// <summary>
        /// The cast assumes that every class in this reference is a ComputationsType.
        /// </summary>
        public new ComputationsType Class { get { return (ComputationsType) base.Class; } }
	}
}
