/*
 * Class tree of the materials reference: it declares the Blank and Material group keys, looks the
 * groups up with Find, and produces a TechProcessMaterialsType for every class.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechProcessMaterialsTypes : SpecialClassTree<TechProcessMaterialsType>
	{
		public class Keys
		{
            /// <summary>
            /// Group keys tested by TechProcessMaterialsType.IsInherit.
            /// </summary>
            public static readonly Guid Blank = new Guid("6559266C-F665-4410-9EDF-271F46251C38");
            public static readonly Guid Material = new Guid("f6713fd7-81f5-4d4c-a9b9-8c6d70dbc5f6");

			public Keys()
			{
			}
		}

		internal TechProcessMaterialsTypes(ParameterGroup group)
			: base( group )
		{
		}

        public TechProcessMaterialsType Blank
        {
	        get
	        {
		        return Find( TechProcessMaterialsTypes.Keys.Blank );
	        }
        }

        public TechProcessMaterialsType Material
        {
            get
            {
	            return Find( TechProcessMaterialsTypes.Keys.Material );
            }
        }

		/// <summary>
		/// classGuid is ignored; all classes become the same type and are told apart later through
		/// IsBlank and IsMaterial.
		/// </summary>
		protected override TechProcessMaterialsType CreateClassObject( Guid classGuid )
		{
			return new TechProcessMaterialsType( this );
		}
	}
}
