/*
 * Holds a state's list of changing-stage rows, read through the reference linked by the
 * ChangedStages group. Rule checks and prototype collection go first through the state itself and
 * then through every row. ExistChangedStages is true when at least one row is linked.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Processes.Objects.Rules;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class StageChangingObject : StateObject
	{
		public static class Groups
		{
			public static readonly Guid ChangedStages = new Guid( 0x70f8bba2, 0x59c4, 0x44bb, 0x8f, 0x47, 0x36, 0x42, 0x55, 0xac, 0x34, 0xe2 );
		}

		internal StageChangingObject( StateReference reference ) : base( reference )
		{
		}

		public bool ExistChangedStages
		{
			get
			{
				return ChangedStages.Any();
			}
		}

		public OneToManyRelation ChangedStagesLink
		{
			get
			{
				return Links.ToMany[ Groups.ChangedStages ];
			}
		}

		public IEnumerable<ChangingStageReferenceObject> ChangedStages
		{
			get
			{
				return ((ChangingStagesReference)ChangedStagesLink.LinkReference).Objects;
			}
		}

		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			// Add returns false for a guid already present, so a state reached again in the same
			// pass is reported as success and is not checked again.
			if ( !checkedItems.Add( Guid ) )
				return CheckRuleResult.Success;

			List<FailureRuleResultDetail> failures = new List<FailureRuleResultDetail>();
			IEnumerable<ChangingStageReferenceObject> stages = ChangedStages;

			if ( stages.Any() )
			{
				foreach ( ChangingStageReferenceObject stage in stages )
					RuleMainParameterManager.Append( stage.IsMainParametersSet( checkedItems ), failures );
			}
            else
            {
                // An empty stage list is a failure of its own, reported once against the
                // ChangedStages group.
                failures.Add( new EmptyToManyRelationResultDetail( this, ChangedStagesLink.LinkGroup ) );
            }

			return CheckRuleResult.Get( failures );
		}

		internal override void GetPrototypeData( Dictionary<Guid, Guid> map, bool deletePrototypeData )
		{
			// The base pairs go into the map before any row's pairs, and a duplicate prototype
			// guid from any source makes Dictionary.Add throw.
			base.GetPrototypeData( map, deletePrototypeData );

			foreach ( ChangingStageReferenceObject changingStageReferenceObject in ChangedStages )
				changingStageReferenceObject.GetPrototypeData( map, deletePrototypeData );
		}
	}
}
