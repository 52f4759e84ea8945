/*
 * Base object for material entries. FieldKeys select the parameters behind the typed accessors,
 * and RelationKeys select links. The Get/Set pairs read links with GetObject and write them with
 * SetLinkedObject. TechnologicalProcessBlank and TechnologicalProcessMaterial reuse the same key
 * sets for their own fields and links.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Relations;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechProcessMaterialsReferenceObject : SpecialReferenceObject<TechProcessMaterialsReference>
	{
		/// <summary>
		/// The blank-specific keys, from MassOfBlankOnDetail through BlankDiameterOrWidth, are read
		/// only by TechnologicalProcessBlank.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("324b7239-afe9-48b1-b0e5-e9b0e6dd0f11");
			public static readonly Guid DefaultRate = new Guid("f6178f57-9154-462d-b0b7-18e1035f03f3");
			public static readonly Guid Designation = new Guid("11d852ba-fc2b-4107-9a3a-78549b281d3c");
			public static readonly Guid RationingUnit = new Guid("24d5c7c7-85e7-452a-af3a-982e33315986");
			public static readonly Guid MassOfBlankOnDetail = new Guid("640caa7a-15f0-4276-a7a8-447b559b8dcd");
			public static readonly Guid KoefOfMaterialUsing = new Guid("5684f0de-963d-4e6a-a141-18f2d9f18476");
			public static readonly Guid SimultMakingDetailsCount = new Guid("082454a5-733e-49d9-bcc4-ed5ca567c7cb");
			public static readonly Guid LengthOfBlank = new Guid("01d56b21-0507-4233-9657-7361302e2cef");
			public static readonly Guid BlankDiameterOrWidth = new Guid("2edba721-910e-4f72-bdde-4cf0e86521db");

			public FieldKeys()
			{
			}
		}
		/// <summary>
		/// ProductStruct and TecProcessRel are used by TechnologicalProcessBlank, Operations and
		/// MaterialsRel by TechnologicalProcessMaterial, and the rest here.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid MaterialsTP_ProductStruct = new Guid( "3167ebf5-a75d-4b2b-9ac7-4724bbe44452" );
            public static readonly Guid MaterialsTP_Operations = new Guid("beeab0ff-1598-44b5-a2d4-32fdf0e98e90");
            public static readonly Guid MaterialsTP_UnitsRelation = new Guid("a5e8c2a6-43ad-4b6d-88bc-2fe1b68b01a7");
            public static readonly Guid MaterialsTP_UserAndGroups = new Guid("4f8021a3-eea4-4064-905d-16605e28e30f");
            public static readonly Guid MaterialsTP_MaterialsRel = new Guid("f0d0e7da-5b72-4ece-abaf-e958503f7b1e");
            public static readonly Guid MaterialsTP_TecProcessRel = new Guid("bbdc2edb-55b8-4eb6-bdd8-e9d6397bc83c");
            public static readonly Guid VarTpDataToMaterialsTp = new Guid("028df629-8f63-4442-9f34-8e8b6eb1d716");

			public RelationKeys()
			{
			}
		}

		internal TechProcessMaterialsReferenceObject( TechProcessMaterialsReference reference )
			: base( reference )
		{
		}    
        
		public StringParameter Name { get { return (StringParameter) this[FieldKeys.Name]; } }
        /// <summary>
        /// Each cast runs on every access and throws if the stored field has a different parameter
        /// type.
        /// </summary>
        public Int32Parameter RationingUnit { get { return (Int32Parameter) this[FieldKeys.RationingUnit]; } }
        public DoubleParameter DefaultRate { get { return (DoubleParameter) this[FieldKeys.DefaultRate]; } }
        public StringParameter Designation { get { return (StringParameter) this[FieldKeys.Designation]; } }
		
		/// <summary>
		/// Narrows Class so that IsBlank and IsMaterial can be read directly.
		/// </summary>
		public new TechProcessMaterialsType Class
		{
			get
			{
				return (TechProcessMaterialsType) base.Class;
			}
		}

        public Unit GetUnits()
        {
	        // Returns null both when no unit is linked and when the linked object is not a Unit.
	        return GetObject( RelationKeys.MaterialsTP_UnitsRelation ) as Unit;
        }

        public void SetUnits( Unit unit )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_UnitsRelation, unit );
        }

        /// <summary>
        /// Returned as a plain ReferenceObject with no type check.
        /// </summary>
        public ReferenceObject GetDivision()
        {
	        return GetObject( RelationKeys.MaterialsTP_UserAndGroups );
        }

        public void SetDivision( ReferenceObject referenceObject )
        {
	        SetLinkedObject( RelationKeys.MaterialsTP_UserAndGroups, referenceObject );
        }

        /// <summary>
        /// Reads the link to variable tech process data.
        /// </summary>
        public ReferenceObject GetVariableTechProcessData()
        {
	        return GetObject( RelationKeys.VarTpDataToMaterialsTp );
        }

        public void SetVariableTechProcessData( ReferenceObject referenceObject )
        {
	        SetLinkedObject( RelationKeys.VarTpDataToMaterialsTp, referenceObject );
        }
	}
}
