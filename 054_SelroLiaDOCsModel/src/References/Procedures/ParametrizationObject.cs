/*
 * A parametrization state in a procedure. Its changed-parameter entries are read from the
 * reference behind its one-to-many link group. Validation and role collection pass through this
 * state once per walk, using the shared visited set. Validation, role collection and prototype
 * extraction forward to every changed-parameter object, and validation and role collection merge
 * the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Параметризация
	/// </summary>
	public class ParametrizationObject : StateObject, ISupportRoles
	{
		#region Группы

		public static class Groups
		{
			public static readonly Guid ChangedParameters = new Guid( "831651fe-cefd-418c-8601-8007cba0286f" ); // Измененные параметры
		}

		#endregion

		internal ParametrizationObject( StateReference reference )
			: base( reference )
		{
		}

		public Boolean ExistChangedParameters => ChangedParameters.Any();

		/// <summary>
		/// The cast throws if the relation stored under this key is not a OneToManyRelation.
		/// </summary>
		public OneToManyRelation ChangedParametersLink => (OneToManyRelation)Links.ToMany[Groups.ChangedParameters];

		/// <summary>
		/// The cast throws if the reference behind the link is not a ChangedParametersReference.
		/// </summary>
		public IEnumerable<ChangedParameterObject> ChangedParameters => ( (ChangedParametersReference)ChangedParametersLink.LinkReference ).Objects;

		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			if ( !checkedItems.Add( this.Guid ) )
				return CheckRuleResult.Success;

			IEnumerable<ChangedParameterObject> children = ChangedParameters;
			List<FailureRuleResultDetail> resultDetails = new List<FailureRuleResultDetail>();

			// An empty set of changed parameters fails validation with an empty-relation detail
			// for the link group.
			if ( children.Any() )
			{
				foreach ( ChangedParameterObject child in children )
				{
					RuleMainParameterManager.Append( child.IsMainParametersSet( checkedItems ), resultDetails );
				}
			}
			else
				resultDetails.Add( new EmptyToManyRelationResultDetail( this, this.ChangedParametersLink.LinkGroup ) );

			return CheckRuleResult.Get( resultDetails );
		}

		#region ISupportRoles

		/// <summary>
		/// Because this is an explicit interface implementation, it is reachable only through an
		/// ISupportRoles reference. isOnlyGeneral is not passed on to the children.
		/// </summary>
		IEnumerable<UserReferenceObject> ISupportRoles.GetSetRoles( HashSet<Guid> checkedItems, bool isOnlyGeneral )
		{
			List<UserReferenceObject> userReferenceObjects = new List<UserReferenceObject>();
			if ( checkedItems.Add( this.Guid ) )
			{
				foreach ( ChangedParameterObject changedParameterObject in this.ChangedParameters )
				{
					// The visited set is shared with the children, so roles reached through
					// several changed parameters are walked only once.
					userReferenceObjects.AddRange( changedParameterObject.GetSetRoles( checkedItems ) );
				}
			}

			return userReferenceObjects;
		}

		#endregion
		#region Объект-прототип

		internal override void GetPrototypeData( Dictionary<Guid, Guid> map, Boolean deletePrototypeData )
		{
			// Prototype data for this state is added to the map before the data of each changed
			// parameter.
			base.GetPrototypeData( map, deletePrototypeData );

			foreach ( ChangedParameterObject child in this.ChangedParameters )
				child.GetPrototypeData( map, deletePrototypeData );
		}

		#endregion
	}
}
