/*
 * Gives the model access to tracking parameter objects. A nested Factory builds both the reference
 * and its class tree from a ParameterGroup. The tree turns every class into a
 * TrackingParametersType, and the reference creates a TrackingParameterObject only for classes of
 * that type.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public sealed class TrackingParametersReference : SpecialReference<TrackingParameterObject>
	{
		/// <summary>
		/// Private, so the nested Factory is the only way to build the reference.
		/// </summary>
		private TrackingParametersReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new TrackingParametersTypes Classes
		{
			get
			{
				return (TrackingParametersTypes)base.Classes;
			}
		}

		protected override TrackingParameterObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any other ClassObject yields null, so this reference creates objects only for
			// TrackingParametersType classes.
			if( classObject is TrackingParametersType )
				return new TrackingParameterObject( this );

			return null;
		}

		public class Factory : SpecialReferenceFactory<TrackingParametersReference, TrackingParametersTypes>
		{
			/// <summary>
			/// Internal, so factories are created only inside the assembly.
			/// </summary>
			internal Factory()
			{
			}

			public override TrackingParametersReference CreateReference( ParameterGroup masterGroup )
			{
				return new TrackingParametersReference( masterGroup );
			}

			public override TrackingParametersTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new TrackingParametersTypes( masterGroup );
			}
		}
	}

	public sealed class TrackingParametersType : ClassObject
	{
		internal TrackingParametersType( TrackingParametersTypes owner )
			: base( owner )
		{
		}

		public new TrackingParametersTypes Classes
		{
			get
			{
				return (TrackingParametersTypes)base.Classes;
			}
		}

		public bool IsTrackingParameterObject
		{
			get
			{
				return IsInherit( TrackingParametersTypes.Keys.TrackingParameterObject );
			}
		}
	}

	public sealed class TrackingParametersTypes : SpecialClassTree<TrackingParametersType>
	{
		internal TrackingParametersTypes( ParameterGroup group )
			: base( group )
		{
		}

		public TrackingParametersType TrackingParameterObject
		{
			get
			{
				return Find( Keys.TrackingParameterObject );
			}
		}

		/// <summary>
		/// classGuid is ignored; every class becomes a TrackingParametersType, which is the type
		/// CreateReferenceObjectForClass checks for.
		/// </summary>
		protected override TrackingParametersType CreateClassObject( Guid classGuid )
		{
			return new TrackingParametersType( this );
		}

		public class Keys
		{
			public static readonly Guid TrackingParameterObject = new Guid( "fd3fd0a8-c7c3-48cb-910c-2b01988d12c6" );
		}
	}
}
