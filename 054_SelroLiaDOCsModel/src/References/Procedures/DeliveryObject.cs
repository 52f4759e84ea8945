/*
 * A delivery state in a procedure that owns a group of mail message states. It forwards role
 * collection, validation, default setting, entry resets, entry renaming and prototype extraction
 * to each message. The role and validation walks share a HashSet of visited Guids, so a state
 * reached twice is processed only once. The three mutating methods open a change session only when
 * some message exists and no session is already open. They commit that session on success and
 * cancel it on an exception, and they leave a session opened by a caller for that caller to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Доставка
	/// </summary>
	public class DeliveryObject : StateObject, ISupportRoles
	{
		internal DeliveryObject( StateReference reference )
			: base( reference )
		{
		}

		#region Groups

		public static class Groups
		{
			/// <summary>
			/// Key of the one-to-many link group that holds the message states. MessagesGroup and
			/// Messages both look up this key.
			/// </summary>
			public static readonly Guid Messages = new Guid( "d69516dc-ee5f-48bf-9ecf-b7b0cf7f0281" );
		}

		#endregion
		#region ХранимаяСсылкаНаГруппуВхождений

		internal SelroLia.DOCs.Model.References.Links.OneToManyRelation MessagesGroup
		{
			// The cast throws InvalidCastException if the entry under this key is another kind of
			// relation.
			get { return (SelroLia.DOCs.Model.References.Links.OneToManyRelation)Links.ToMany[Groups.Messages]; }
		}

		#endregion
		#region СвязанныеСущности

		public IEnumerable<StateMailObject> Messages
		{
			// OfType drops linked objects that are not StateMailObject. Each access calls
			// GetObjects again.
			get { return this.GetObjects( Groups.Messages ).OfType<StateMailObject>(); }
		}

		#endregion
		#region ISupportRoles

		public IEnumerable<UserReferenceObject> GetSetRoles( HashSet<Guid> checkedItems, bool isOnlyGeneral )
		{
			List<UserReferenceObject> userReferenceObjects = new List<UserReferenceObject>();

			// Add returns false for a Guid that was already visited, so a repeated visit returns
			// an empty list and does not walk the messages again.
			if ( checkedItems.Add( this.Guid ) )
			{
				foreach ( StateMailObject stateMailObject in this.Messages )
				{
					// Finds the value this procedure sets for the message's addressee relation.
					// Null means no value is set.
					ParameterValueCollection parameterValueCollection = this.GetParameterValues( stateMailObject ).FirstOrDefault( v => v.Parameter == StateMailObject.Relations.Adressees );

					if ( stateMailObject.UsingRoles )
					{
						// Roles are gathered only when no addressee value is set or when the set
						// value allows several values. Entries that are users, and the Author
						// role, are skipped.
						if ( parameterValueCollection == null || parameterValueCollection.SupportManyValues )
						{
							foreach ( UserReferenceObject user in stateMailObject.StorageUserObjects )
							{
								if ( !user.IsUser && user.Guid != WorkflowRole.Author )
									userReferenceObjects.Add( user );
							}
						}
					}
				}
			}

			return userReferenceObjects;
		}

		#endregion
		#region Проверка

		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			// A state that was already visited counts as passing, so cycles and shared children
			// are checked only once.
			if ( !checkedItems.Add( this.Guid ) )
				return CheckRuleResult.Success;

			List<FailureRuleResultDetail> resultDetails = new List<FailureRuleResultDetail>();
			IEnumerable<StateMailObject> children = this.Messages;

			if ( children.Any() )
			{
				foreach ( StateMailObject child in children )
				{
					RuleMainParameterManager.Append( child.IsMainParametersSet( checkedItems ), resultDetails );
				}
			}
			else
				resultDetails.Add( new EmptyToManyRelationResultDetail( this, this.MessagesGroup.LinkGroup ) );

			return CheckRuleResult.Get( resultDetails );
		}

		#endregion

		public override void SetDefaults( IEnumerable<Guid> set )
		{
			// callEndChanges is true only when no session is open on entry. This decides whether
			// this call may commit or cancel.
			Boolean callEndChanges = !this.Changing;

			try
			{
				if ( this.Messages.Any() )
				{
					if ( !this.Changing )
						BeginChanges( false );

					foreach ( StateMailObject child in this.Messages )
						child.SetDefaults( set );
				}

				// With no messages, no session is begun, so Changing stays false and nothing is
				// committed here.
				if ( callEndChanges && this.Changing )
					EndChanges();
			}
			catch
			{
				// Rolls back only the session this call opened, then rethrows the original
				// exception.
				if ( callEndChanges && this.Changing )
					CancelChanges();
				throw;
			}
		}

		public override void ResetEntries( IEnumerable<Guid> set )
		{
			Boolean callEndChanges = !this.Changing;

			try
			{
				if ( this.Messages.Any() )
				{
					if ( !this.Changing )
						BeginChanges( false );

					foreach ( StateMailObject child in this.Messages )
						child.ResetEntries( set );
				}

				if ( callEndChanges && this.Changing )
					EndChanges();
			}
			catch
			{
				if ( callEndChanges && this.Changing )
					CancelChanges();
				throw;
			}
		}

		public override void ChangeEntry( Guid oldGuid, Guid newGuid )
		{
			// The base class renames the entry on this state before any message is changed.
			base.ChangeEntry( oldGuid, newGuid );

			Boolean callEndChanges = !this.Changing;

			try
			{
				if ( this.Messages.Any() )
				{
					if ( !this.Changing )
						BeginChanges( false );

					foreach ( StateMailObject child in this.Messages )
						child.ChangeEntry( oldGuid, newGuid );
				}

				if ( callEndChanges && this.Changing )
					EndChanges();
			}
			catch
			{
				if ( callEndChanges && this.Changing )
					CancelChanges();
				throw;
			}
		}

		#region Объект-прототип

		internal override void GetPrototypeData( Dictionary<Guid, Guid> map, Boolean deletePrototypeData )
		{
			// Prototype data for this state is added to the map before the data of each message.
			base.GetPrototypeData( map, deletePrototypeData );

			foreach ( StateMailObject child in this.Messages )
				child.GetPrototypeData( map, deletePrototypeData );
		}

		#endregion
	}
}
