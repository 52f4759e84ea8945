/*
 * Holds one operation instruction record and serves it through
 * ITechnologicalInstructionParametersProvider. Text reads and writes the stored manual text
 * parameter, and Code is read from the Instruction reached through the instruction link. Saving or
 * deleting the record notifies the master object after the base handling has run.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
	public class TechnologicalOperationInstruction : DOCs.Model.References.SpecialReferenceObject<TechnologicalOperationInstructionReference>, ITechnologicalInstructionParametersProvider, ITechnologicalObjectParametersProvider
	{
		internal TechnologicalOperationInstruction(TechnologicalOperationInstructionReference reference) : base(reference)
		{
		}

		public OneToOneLink TPOperInstructionLinksText
		{
			get
			{
				// The link group is looked up before indexing, so an object without this group
				// yields null instead of being indexed by an id it lacks.
				return Links.ToOne.LinkGroups.Find(InstructionParameters.TPOperInstructionLinksText) != null ?
					Links.ToOne[InstructionParameters.TPOperInstructionLinksText] : null;
			}
		}

		public DOCs.References.Instructions.Instruction LinkedInstruction
		{
			get
			{
				// The as cast gives null for a missing group, an empty link or a linked object
				// that is not an Instruction.
				return TPOperInstructionLinksText?.LinkedObject as DOCs.References.Instructions.Instruction;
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
			// Runs after the base deletion and passes null rather than a particular parameter.
			MasterObject.OnParameterChanged(null);
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			MasterObject.OnParameterChanged(null);
		}

		private static class InstructionParameters
		{
			public static readonly Guid ManualTxt = new Guid("99F6BF0F-60AD-4185-ACE6-4404C7520C65");
			public static readonly Guid TPOperInstructionLinksText = new Guid("1A663FCD-119A-46FC-9B97-0576D1A7C50B");
		}

		string ITechnologicalInstructionParametersProvider.Text
		{
			get
			{
				// Relies on StringParameter converting implicitly to string.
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
				// Null when no instruction is linked; Code itself is read without a null check.
				return LinkedInstruction?.Code.Value;
			}
			set
			{
				throw new NotImplementedException();
			}
		}
	}
}
