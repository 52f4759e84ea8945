/*
 * Holds one process instruction record and serves it through
 * ITechnologicalInstructionParametersProvider. Text is the stored manual text parameter, and Code
 * comes from the Instruction reached through the process instruction link. After the base save or
 * delete, the master object is notified so it can react to the change.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
	public class TechnologicalProcessInstruction : DOCs.Model.References.SpecialReferenceObject<TechnologicalProcessInstructionReference>, ITechnologicalInstructionParametersProvider, ITechnologicalObjectParametersProvider
	{
		internal TechnologicalProcessInstruction(TechnologicalProcessInstructionReference reference) : base(reference)
		{
		}

		public OneToOneLink TPInstructionLinksText
		{
			get
			{
				// Checks the link group exists before indexing, so an object lacking it gets null
				// instead of a lookup by an absent id.
				return Links.ToOne.LinkGroups.Find(InstructionParameters.TPInstructionLinksText) != null ?
					Links.ToOne[InstructionParameters.TPInstructionLinksText] : null;
			}
		}

		public DOCs.References.Instructions.Instruction LinkedInstruction
		{
			get
			{
				// Null for a missing group, an empty link or a linked object that is not an
				// Instruction.
				return TPInstructionLinksText?.LinkedObject as DOCs.References.Instructions.Instruction;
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
			// Called after the base deletion, with null instead of a specific parameter.
			MasterObject.OnParameterChanged(null);
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			MasterObject.OnParameterChanged(null);
		}

		private static class InstructionParameters
		{
			public static readonly Guid ManualTxt = new Guid("6D39529E-BB4D-4607-B539-274F45BFF8AD");
			public static readonly Guid TPInstructionLinksText = new Guid("DA90AE42-C311-4F61-A4F4-4DE28373FCFF");
		}

		string ITechnologicalInstructionParametersProvider.Text
		{
			get
			{
				// Converts the StringParameter to string implicitly; the setter writes through
				// Value.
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
				// Null when nothing is linked; Code is read without a null check.
				return LinkedInstruction?.Code.Value;
			}
			set
			{
				throw new NotImplementedException();
			}
		}
	}
}
