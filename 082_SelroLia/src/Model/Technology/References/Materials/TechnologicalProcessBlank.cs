/*
 * Entry for a blank, created when its class inherits the Blank group but not Material. It adds
 * typed accessors for the blank fields declared in the base FieldKeys. It also links the blank to
 * a tech process object and to a MaterialObject from the product structure.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Relations;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechnologicalProcessBlank : TechProcessMaterialsReferenceObject
	{
		internal TechnologicalProcessBlank( TechProcessMaterialsReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// The casts assume each field has the matching parameter type; a mismatch throws on
		/// access.
		/// </summary>
		public DoubleParameter MassOfBlankOnDetail { get { return (DoubleParameter) this[FieldKeys.MassOfBlankOnDetail]; } }
        public DoubleParameter CoefficientOfMaterialUsing { get { return (DoubleParameter) this[FieldKeys.KoefOfMaterialUsing]; } }
        public Int32Parameter SimultaneouslyMakingDetailsCount { get { return (Int32Parameter) this[FieldKeys.SimultMakingDetailsCount]; } }
        public DoubleParameter LengthOfBlank { get { return (DoubleParameter) this[FieldKeys.LengthOfBlank]; } }
        public DoubleParameter BlankDiameterOrWidth { get { return (DoubleParameter) this[FieldKeys.BlankDiameterOrWidth]; } }

        /// <summary>
        /// Returns the linked tech process as a plain ReferenceObject.
        /// </summary>
        public ReferenceObject GetTechProcess()
        {
	        return GetObject( RelationKeys.MaterialsTP_TecProcessRel );
        }

        public void SetTechProcess( ReferenceObject technologicalObject )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_TecProcessRel, technologicalObject );
        }

        public MaterialObject GetBlankFromElectronicsDigitalStructure()
        {
	        // Gives null when nothing is linked or when the linked object is not a MaterialObject.
	        return GetObject( RelationKeys.MaterialsTP_ProductStruct ) as MaterialObject;
        }

        /// <summary>
        /// Typed as MaterialObject, so only that kind can be linked through this setter.
        /// </summary>
        public void SetBlankFromElectronicsDigitalStructure( MaterialObject blank )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_ProductStruct, blank );
        }
	}
}
