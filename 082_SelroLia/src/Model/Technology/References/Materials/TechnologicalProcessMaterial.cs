/*
 * Entry for a material, created when its class inherits the Material group; it links the material
 * to an operation and to a material object through the base RelationKeys.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Relations;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechnologicalProcessMaterial : TechProcessMaterialsReferenceObject
	{
		internal TechnologicalProcessMaterial( TechProcessMaterialsReference reference )
			: base( reference )
		{
		}

        /// <summary>
        /// Both getters return plain ReferenceObject values with no type check.
        /// </summary>
        public ReferenceObject GetOperation()
        {
	        return GetObject( RelationKeys.MaterialsTP_Operations );
        }

        public void SetOperation( ReferenceObject operation )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_Operations, operation );
        }

        public ReferenceObject GetMaterial()
        {
	        return GetObject( RelationKeys.MaterialsTP_MaterialsRel );
        }

        public void SetMaterial( ReferenceObject material )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_MaterialsRel, material );
        }
	}
}
