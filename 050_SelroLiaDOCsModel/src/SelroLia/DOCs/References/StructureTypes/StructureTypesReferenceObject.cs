/*
 * Structure type object that keeps a single default among structure types and checks edit rights.
 * Saving with IsDefault set clears the flag on every other default that a server search finds.
 * Clearing the flag is refused when no other default exists, and deleting the default throws. All
 * three rules rely on GetOtherDefaultStructureTypes, which matches objects whose IsDefault is true
 * and whose id differs from this one.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.StructureTypes
{
	public class StructureTypesReferenceObject : SpecialReferenceObject<StructureTypesReference>
	{
        /// <summary>
        /// Checks the object change command for the current user. A denial throws only when
        /// throwOnError is true; otherwise false is returned.
        /// </summary>
        public bool ValidateEditByCurrentUser( bool throwOnError = false )
		{
			var hasAccess = SelroLia.DOCs.Model.AccessRights.IsCommandAllowed( SelroLia.DOCs.Model.Access.AccessType.Object.Change, this );

			if( !hasAccess && throwOnError )
				throw new System.InvalidOperationException( string.Format( Strings.Messages.NoAccessForEditStructure, ToString() ) );

			return hasAccess;
		}

		[System.Obsolete( "Use ValidateEditByCurrentUser instead" )]
		public bool ValidateEditByCurrentUserInContext( System.Guid designContextGuid, bool throwOnError = false )
		{
			return ValidateEditByCurrentUser( throwOnError );
		}

		protected override void OnSave( bool isAdded )
		{
			// The other defaults are cleared before base.OnSave. So if B was the default and A is
			// saved as default, B ends up with IsDefault false.
			if( IsDefault.Value )
			{
				GetOtherDefaultStructureTypes().Modify<ReferenceObject, List<ReferenceObject>>( types =>
				{
					types.OfType<StructureTypesReferenceObject>().ForEach( st =>
					{
						st.IsDefault.Value = false;
					} );
				}, null, true, false, false );
			}

			base.OnSave( isAdded );
		}

        public override bool CanChangeParameter( SelroLia.DOCs.Model.Parameters.Parameter p, object newValue )
		{
			// Refuses only a change of IsDefault to false when no other default exists, so the
			// last default cannot be cleared. Any other change goes to the base check.
			if( p.ParameterInfo.Guid == FieldKeys.IsDefault && Equals( newValue, false ) )
			{
				var others = GetOtherDefaultStructureTypes();

				if( others.IsNullOrEmpty() )
					return false;
			}

			return base.CanChangeParameter( p, newValue );
		}

		private List<ReferenceObject> GetOtherDefaultStructureTypes()
		{
			var filter = new SelroLia.DOCs.Model.Search.Filter( Reference.ParameterGroup );
			filter.Terms.AddTerm( IsDefault.ParameterInfo, ComparisonOperator.Equal, true );
			// Excluding this object's Id keeps it out of its own result.
			filter.Terms.AddTerm( Reference.ParameterGroup.SystemParameters.Find( SelroLia.DOCs.Model.Structure.SystemParameterType.ObjectId ), ComparisonOperator.NotEqual, Id );

			return Reference.Find( filter, null );
		}

		protected override bool OnDeleting()
		{
			// A default structure type cannot be deleted. Another type must become the default
			// first, and saving that type clears this one.
			if( IsDefault )
				throw new System.InvalidOperationException( Strings.Messages.CanNotDeleteDefaultStructureTypeError );

			return base.OnDeleting();
		}

        protected override string ToStringBase()
        {
            return Name.Value.ToString( );
        }

		internal StructureTypesReferenceObject( StructureTypesReference reference )
			: base( reference )
		{
		}

		public new StructureTypesType Class { get { return (StructureTypesType)base.Class; } }

		public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }

		public StringParameter Comment { get { return (StringParameter)this[FieldKeys.Comment]; } }

		public BooleanParameter IsDefault { get { return (BooleanParameter)this[FieldKeys.IsDefault]; } }

		[System.Obsolete( "Parameter is no longer in use due to changes in the structure types mechanism" )]
		public BooleanParameter ShareAccessForAllContexts
		{
			// Always throws NotSupportedException.
			get { throw new System.NotSupportedException(); }
		}

		public StructureTypesReferenceObject ParentStructure
		{
			get
			{
				// A missing parameter or an empty guid means there is no parent, so null is
				// returned without a lookup.
				var parentGuid = (GuidParameter)this[SystemStructureTypesReferenceFields.ParentStructureGuid];

				if( parentGuid == null || parentGuid.Value == System.Guid.Empty )
					return null;

				return Reference.Find( parentGuid.Value );
			}
		}

        public class FieldKeys
        {
            public static readonly System.Guid Name = new System.Guid( "37c82ab5-28d2-451e-bc72-9e0c4238c246" );

            public static readonly System.Guid Comment = new System.Guid( "fab418d9-a884-432e-ae20-ffacc722e86c" );

            public static readonly System.Guid IsDefault = new System.Guid( "0aa4505b-3b06-418c-a93f-5c3ba027d5db" );

			[System.Obsolete( "Parameter with that guid is no longer in use due to changes in the structure types mechanism" )]
			public static readonly System.Guid ShareAccessForAllContexts = new System.Guid( "e2b5255c-c02f-494d-97eb-a066cf48c44b" );
		}
	}
}
