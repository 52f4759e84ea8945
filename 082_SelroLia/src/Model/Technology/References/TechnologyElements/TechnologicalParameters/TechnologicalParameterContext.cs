/*
 * Gives parameter macros the master object of a technological parameter in each role they may ask
 * for. Each role is the master object cast to that role's interface, or null when it does not
 * implement it. The process role also falls back to the process of the master step's operation.
 * ParametersOwner chooses the first role that is present and wraps the master object in an adapter
 * when none is.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.References.AssemblyOperationSet;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class TechnologicalParameterContext : ParameterMacroContext<TechnologicalParametersReference>
	{
		public TechnologicalParameterContext(TechnologicalParameter parameter)
			: base(parameter)
		{
		}

		public override ITechnologicalProcessParametersProvider MasterTechnologyProcess
		{
			get
			{
				// A master object that is itself a process wins; otherwise the step's operation is
				// followed up to its process, and null is returned when there is neither.
				if (Parameter.MasterObject is ITechnologicalProcessParametersProvider)
					return Parameter.MasterObject as ITechnologicalProcessParametersProvider;

				if (MasterTechnologyStep != null)
					return MasterTechnologyStep.Operation.TechnologicalProcess;

				return null;
			}
		}

		public override ITechnologicalStepParametersProvider MasterTechnologyStep
		{
			get { return Parameter.MasterObject as ITechnologicalStepParametersProvider; }
		}

		public override IPieceSelectionParametersProvider MasterPieceSelection
		{
			get { return Parameter.MasterObject as IPieceSelectionParametersProvider; }
		}

		public override ITechnologicalElementParametersProvider MasterKTE
		{
			get { return Parameter.MasterObject as ITechnologicalElementParametersProvider; }
		}

		public override ITechnologicalGroupDSEParametersProvider MasterGroupDSE
		{
			get { return Parameter.MasterObject as ITechnologicalGroupDSEParametersProvider; }
		}

		public override IParametersOwnerParametersProvider ParametersOwner
		{
			get
			{
				// The order decides overlaps: a master that is both a step and a KTE is treated as
				// the step. When no role matches, ParametersOwnerAdapter wraps the master object
				// cast to TechnologyElement.
				return (IParametersOwnerParametersProvider)MasterTechnologyStep ??
					   (IParametersOwnerParametersProvider)MasterPieceSelection ??
					   (IParametersOwnerParametersProvider)MasterKTE ??
					   (IParametersOwnerParametersProvider)MasterGroupDSE ??
					   (IParametersOwnerParametersProvider)MasterTechnologyProcess ??
					   new ParametersOwnerAdapter(Parameter.MasterObject as TechnologyElement);
			}
		}
	}
}
