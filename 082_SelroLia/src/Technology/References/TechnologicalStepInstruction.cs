/*
 * Holds one step instruction record and serves it through
 * ITechnologicalInstructionParametersProvider. Text is the stored manual text parameter, and Code
 * is taken from the Instruction found through the step instruction link. Once the base save or
 * delete has run, the master object is notified of the change.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
	public class TechnologicalStepInstruction : DOCs.Model.References.SpecialReferenceObject<TechnologicalStepInstructionReference>, ITechnologicalInstructionParametersProvider, ITechnologicalObjectParametersProvider
	{
		internal TechnologicalStepInstruction(TechnologicalStepInstructionReference reference) : base(reference)
		{
		}

		public OneToOneLink TPStepInstructionLinksText
		{
			get
			{
				// The group is looked up first, so an object without it yields null rather than
				// being indexed by an absent id.
				return Links.ToOne.LinkGroups.Find(InstructionParameters.TPStepInstructionLinksText) != null ?
					Links.ToOne[InstructionParameters.TPStepInstructionLinksText] : null;
			}
		}

		public DOCs.References.Instructions.Instruction LinkedInstruction
		{
			get
			{
				// Null for a missing group, an empty link or a linked object that is not an
				// Instruction.
				return TPStepInstructionLinksText?.LinkedObject as DOCs.References.Instructions.Instruction;
			}
		}

		public DOCs.Model.Parameters.StringParameter ManualTxt
		{
			get
			{
				return (DOCs.Model.Parameters.StringParameter)ParameterValues[InstructionParameters.ManualTxt];
			}
		}

		protected override void OnDelete()
		{
			base.OnDelete();
			// Runs after the base deletion, with null rather than a specific parameter.
			MasterObject.OnParameterChanged(null);
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			MasterObject.OnParameterChanged(null);
		}

		private static class InstructionParameters
		{
			public static readonly Guid ManualTxt = new Guid("6557DD36-369C-4F96-9818-1EB4E23E6374");
			public static readonly Guid TPStepInstructionLinksText = new Guid("34DF6533-4DBB-4176-A513-D43264463693");
		}

		string ITechnologicalInstructionParametersProvider.Text
		{
			get
			{
				// Relies on the StringParameter's implicit conversion to string; the setter writes
				// through Value.
				return ManualTxt;
			}
			set
			{
				ManualTxt.Value = value;
			}
		}

		string ITechnologicalInstructionParametersProvider.Code
		{
			get
			{
				// Null when no instruction is linked; Code is read without a null check.
				return LinkedInstruction?.Code.Value;
			}
			set
			{
				throw new NotImplementedException();
			}
		}
	}
}
