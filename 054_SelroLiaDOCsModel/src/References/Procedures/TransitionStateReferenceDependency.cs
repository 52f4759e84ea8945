/*
 * Holds the mappings that pair a transition with a state for a process-initiation object, and
 * checks them. Each TransitionStateMappingObject exposes its name, transition and state as typed
 * parameters keyed by the GUIDs in Fields. IsMainParametersSet validates the state part against
 * the master's storage procedure. TransitionStateMappingReference creates such objects only for
 * TransitionStateMappingType classes and is built through its internal Factory.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class TransitionStateMappingObject : SpecialReferenceObject<TransitionStateMappingReference>
	{
		internal TransitionStateMappingObject( TransitionStateMappingReference reference )
			: base( reference )
		{
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)ParameterValues[Fields.Name];
			}
		}

		public GuidParameter Transition
		{
			get
			{
				return (GuidParameter)ParameterValues[Fields.Transition];
			}
		}

		public GuidParameter State
		{
			get
			{
				return (GuidParameter)ParameterValues[Fields.State];
			}
		}

		public CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems )
		{
			// checkedItems is a visited set and must not be null. A mapping already in it returns
			// Success at once, so a walk that reaches the same mapping twice checks it only once
			// and does not loop.
			if( checkedItems.Contains( this.Guid ) )
				return CheckRuleResult.Success;

			checkedItems.Add( this.Guid );
			// The cast assumes the master is a ProcessInitiationObject; any other master throws
			// InvalidCastException here.
			ProcessInitiationObject processInitiation = (ProcessInitiationObject)MasterObject;
			// An unset state (Guid.Empty) is reported as a parameter failure naming the mapping
			// and its State parameter.
			if( (Guid)State == Guid.Empty )
			{
				return CheckRuleResult.Get( new FailureRuleResultDetail(
					string.Format( Strings.Texts.StateFailureRuleDetailNameFormat, processInitiation, processInitiation.OwnerProcedure ),
					string.Format( Strings.Texts.InvalidListObjectNoParameterException, processInitiation.TransitionStateMapLink.LinkGroup.Name, this, State.ParameterInfo.Name ),
					DetailTypes.Parameter,
					false ) );
			}

			StateObject state = processInitiation.StorageProcedure.FindState( (Guid)State );
			// The state must exist in the storage procedure and be a Begin or End state. A Work
			// state, for example, fails here with a system failure detail. The Transition
			// parameter is not checked.
			if( state == null || ( !state.Class.IsBegin && !state.Class.IsEnd ) )
			{
				return CheckRuleResult.Get( new SystemFailureRuleDetail(
					string.Format( Strings.Texts.InObjectListOfElementInvalidParameterText, processInitiation.TransitionStateMapLink.LinkGroup.Name, this, State.ParameterInfo.Name ) ) );
			}

			return CheckRuleResult.Success;
		}

		public class Fields
		{
			public static readonly Guid Name = new Guid( "0c889fbd-ead8-4841-8d75-4b8e29d71e1c" );
			public static readonly Guid Transition = new Guid( "f9744f0b-a5e0-45fd-8d35-4d7d7eb9933e" );
			public static readonly Guid State = new Guid( "efbedc6d-773b-4ae1-b704-04a69922d36d" );
		}
	}

	public class TransitionStateMappingReference : SpecialReference<TransitionStateMappingObject>
	{
		private TransitionStateMappingReference( ParameterGroup group )
			: base( group )
		{
		}

		protected override TransitionStateMappingObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			TransitionStateMappingObject mapping = null;
			if( classObject is TransitionStateMappingType )
				mapping = new TransitionStateMappingObject( this );

			return mapping;
		}

		public new TransitionStateMappingTypes Classes
		{
			get
			{
				// Uses as, so a tree of another type gives null instead of throwing.
				return base.Classes as TransitionStateMappingTypes;
			}
		}

		internal class Factory : SpecialReferenceFactory<TransitionStateMappingReference, TransitionStateMappingTypes>
		{
			public Factory()
				: base()
			{
			}

			public override TransitionStateMappingReference CreateReference( ParameterGroup masterGroup )
			{
				return new TransitionStateMappingReference( masterGroup );
			}

			public override TransitionStateMappingTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new TransitionStateMappingTypes( masterGroup );
			}
		}
	}
}
