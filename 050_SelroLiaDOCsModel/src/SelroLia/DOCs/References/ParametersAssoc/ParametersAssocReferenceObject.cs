/*
 * Represents one parameter association record and keeps its Reference field in step with its
 * DOCsParameterType field. The same rule runs in two places: OnParameterChanged applies it
 * whenever the type field changes, and OnBeginChanges applies it once when a new record starts
 * being edited. For type 1, the data-exchange reference of a master ApplicationsRelationsProfile
 * record wins when it is set. Otherwise types 0, 1 and 2 map to fixed system groups.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;

namespace SelroLia.DOCs.References.ParametersAssoc
{
	public class ParametersAssocReferenceObject : SpecialReferenceObject<ParametersAssocReference>
	{
		/// <summary>
		/// Reference has a key here but no typed property, so it is reached only through the
		/// indexer in the two handlers below.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid(0x92F5C778, 0xD075, 0x49CB, 0x81, 0xE3, 0x41, 0x1A, 0x27, 0x99, 0xF3, 0xCE);
			public static readonly Guid ApplicationParameter = new Guid(0x17648FC7, 0xC86C, 0x4C83, 0x9E, 0x9B, 0xAC, 0x07, 0x68, 0x85, 0xEA, 0xF2);
			public static readonly Guid ApplicationParameterType = new Guid(0x7E90D10B, 0x9143, 0x46FA, 0x97, 0x8D, 0x68, 0x57, 0xDB, 0x97, 0x79, 0xD5);
			public static readonly Guid DOCsParameterDescription = new Guid(0x76C89310, 0x82C0, 0x4922, 0x81, 0x27, 0x59, 0xED, 0x83, 0xE2, 0x90, 0xC2);
			public static readonly Guid DOCsParameterType = new Guid(0x84735C16, 0x1D51, 0x4D9F, 0x90, 0x59, 0xF5, 0xE2, 0x18, 0x79, 0x38, 0x14);
			public static readonly Guid LinkDirection = new Guid(0x8C00A82A, 0xA49F, 0x4F29, 0x97, 0xB8, 0xC3, 0x14, 0x0B, 0xA2, 0x84, 0x0E);
			public static readonly Guid Reference = new Guid(0x061168E7, 0x27AA, 0x4812, 0xA9, 0xD8, 0xA9, 0x83, 0xFE, 0xCF, 0x41, 0x3B);
		}

		public new ParametersAssocType Class => (ParametersAssocType) base.Class;

		public StringParameter Name => (StringParameter) this[FieldKeys.Name];

		public StringParameter ApplicationParameter => (StringParameter) this[FieldKeys.ApplicationParameter];

		public StringParameter ApplicationParameterType => (StringParameter) this[FieldKeys.ApplicationParameterType];

		public StringParameter DOCsParameterDescription => (StringParameter) this[FieldKeys.DOCsParameterDescription];

		public Int32Parameter DOCsParameterType => (Int32Parameter) this[FieldKeys.DOCsParameterType];

		public Int32Parameter LinkDirection => (Int32Parameter) this[FieldKeys.LinkDirection];

		internal ParametersAssocReferenceObject(ParametersAssocReference reference)
			: base(reference)
		{
		}

		protected override void OnParameterChanged(Parameter p, Object oldValue)
		{
			// Changes to any other field leave Reference untouched.
			if (p.ParameterInfo.Guid != FieldKeys.DOCsParameterType)
				return;

			// Type 1 first tries the profile's data-exchange reference; an empty Guid there falls
			// through to the mapping below.
			if (p.GetInt16() == 1)
			{
				if (MasterObject is ApplicationsRelationsProfileReferenceObject pdmProfileObject
					&& pdmProfileObject.ReferenceForDataExchange != Guid.Empty)
				{
					this[FieldKeys.Reference].Value = pdmProfileObject.ReferenceForDataExchange;
					return;
				}
			}

			// Example: changing the type to 2 stores SystemParameterGroups.Documents, while a
			// value such as 5 writes back the current Reference value and so leaves it as it was.
			this[FieldKeys.Reference].Value = p.GetInt16() switch
			{
				0 => SystemParameterGroups.Files,
				1 => SystemParameterGroups.Nomenclature,
				2 => SystemParameterGroups.Documents,

				_ => this[FieldKeys.Reference].Value
			};
		}

		protected override void OnBeginChanges(Boolean isAdded)
		{
			// Only newly added records get the initial value; editing an existing record keeps its
			// stored Reference.
			if (!isAdded)
				return;

			if (this[FieldKeys.DOCsParameterType].GetInt16() == 1)
			{
				if (MasterObject is ApplicationsRelationsProfileReferenceObject pdmProfileObject
					&& pdmProfileObject.ReferenceForDataExchange != Guid.Empty)
				{
					this[FieldKeys.Reference].Value = pdmProfileObject.ReferenceForDataExchange;
					return;
				}
			}

			this[FieldKeys.Reference].Value = this[FieldKeys.DOCsParameterType].GetInt16() switch
			{
				0 => SystemParameterGroups.Files,
				1 => SystemParameterGroups.Nomenclature,
				2 => SystemParameterGroups.Documents,

				_ => this[FieldKeys.Reference].Value
			};
		}
	}
}
