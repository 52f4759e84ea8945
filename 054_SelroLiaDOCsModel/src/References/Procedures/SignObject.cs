/*
 * Holds a state's list of sign rows and passes each change and check operation on to them. The
 * list comes from the reference linked through the Signs group, and Signs, ExistSigns, role
 * collection, rule checks and the entry-editing methods all read it. SetDefaults, ResetEntries and
 * ChangeEntry open a change session only when rows exist and none is already open. They forward
 * the call to every row and then end the session, or cancel it and rethrow if a row throws. The
 * checked-items set passed to GetSetRoles and IsMainParametersSet keeps a state from being
 * processed twice in one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class SignObject : StateObject, ISupportRoles
	{
		public static class Groups
		{
			public static readonly Guid Signs = new Guid( "feedf347-d014-4ded-93fd-cf0c94e85ede" );
		}

		public static class Fields
		{
			public static readonly Guid UpdateMode = new Guid( 0x8b3d456d, 0x834e, 0x41a1, 0xb1, 0x56, 0x65, 0x6e, 0x6c, 0x72, 0xa0, 0x02 );
			public static readonly Guid SaveExistSigns = new Guid( 0xbb01a8d5, 0xd504, 0x4192, 0x83, 0xaf, 0x44, 0x38, 0x91, 0xea, 0x1b, 0x5c );
		}

		internal SignObject( StateReference reference )
			: base( reference )
		{
		}

		public Int32Parameter UpdateMode
		{
			get
			{
				return (Int32Parameter)this[ Fields.UpdateMode ];
			}
		}

		/// <summary>
		/// The stored integer is cast to SignUpdateModes and back with no range check, so an
		/// integer that matches no enum member passes through unchanged in both directions.
		/// </summary>
		public SignUpdateModes SignUpdateMode
		{
			get
			{
				return (SignUpdateModes)UpdateMode.Value;
			}
            set
            {
                UpdateMode.Value = (int)value;
            }
		}

		public BooleanParameter SaveExistSigns
		{
			get
			{
				return (BooleanParameter)ParameterValues[ Fields.SaveExistSigns ];
			}
		}

		public OneToManyRelation SignsLink
		{
			get
			{
				return Links.ToMany[ Groups.Signs ];
			}
		}

        /// <summary>
        /// The cast requires the Signs group's linked reference to be a SignsReference; any other
        /// type throws InvalidCastException here and in every member that reads Signs.
        /// </summary>
        public IEnumerable<SignReferenceObject> Signs
		{
			get
			{
				return ((SignsReference)SignsLink.LinkReference).Objects;
			}
		}

		public bool ExistSigns
		{
			get
			{
				return Signs.Any();
			}
		}

		/// <summary>
		/// Collects the stored group users of rows that use roles. It skips a row if the state
		/// holds a value collection for that row's User relation, if the row's user is an
		/// individual user, or if the user is the Author workflow role. When this state's guid is
		/// already in checkedItems, Add returns false and the list comes back empty.
		/// </summary>
		public IEnumerable<UserReferenceObject> GetSetRoles( HashSet<Guid> checkedItems, bool isOnlyGeneral )
		{
			List<UserReferenceObject> list = new List<UserReferenceObject>();

			if ( checkedItems.Add( Guid ) )
			{
				foreach ( SignReferenceObject signRow in Signs )
				{
					ParameterValueCollection usingRoleParameter = GetParameterValues( signRow ).FirstOrDefault( o => o.Parameter == SignReferenceObject.Relations.User );
					if ( signRow.UsingRoles && usingRoleParameter == null )
					{
						UserReferenceObject user = signRow.StorageUser;

						if ( user != null && !user.IsUser && user.Guid != WorkflowRole.Author )
							list.Add( user );
					}
				}
			}

			return list;
		}

		/// <summary>
		/// A state already in checkedItems counts as success. If it has no rows, the result is one
		/// empty-relation failure for the Signs group. Otherwise every row's failures are merged
		/// into a single result.
		/// </summary>
		internal override CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			if ( !checkedItems.Add( Guid ) )
				return CheckRuleResult.Success;

			List<FailureRuleResultDetail> failures = new List<FailureRuleResultDetail>();
			IEnumerable<SignReferenceObject> signs = Signs;
            if ( signs.Any() )
            {
                foreach ( SignReferenceObject sign in signs )
                    RuleMainParameterManager.Append( sign.IsMainParametersSet( checkedItems ), failures );
            }
            else
            {
                failures.Add( new EmptyToManyRelationResultDetail( this, SignsLink.LinkGroup ) );
            }

			return CheckRuleResult.Get( failures );
		}

		public override void SetDefaults( IEnumerable<Guid> set )
		{
			// needEndChange records whether this call owns the session. If a caller already opened
			// one, Changing is true, needEndChange is false, and the outer session is neither
			// ended nor cancelled here.
			bool needEndChange = !Changing;
			try
			{
				IEnumerable<SignReferenceObject> signs = Signs;
				if ( signs.Any() )
				{
					if ( !Changing )
						BeginChanges( false );

					foreach ( SignReferenceObject sign in signs )
						sign.SetDefaults( set );
				}

				// When there are no rows, BeginChanges is never called, so Changing stays false
				// and no session is ended.
				if ( needEndChange && Changing )
					EndChanges();
			}
			catch
			{
				if ( needEndChange && Changing )
					CancelChanges();

				throw;
			}
		}

		public override void ResetEntries( IEnumerable<Guid> set )
		{
			bool needEndChange = !Changing;
			try
			{
				IEnumerable<SignReferenceObject> signs = Signs;
				if ( signs.Any() )
				{
					if ( !Changing )
						BeginChanges( false );

					foreach ( SignReferenceObject sign in signs )
						sign.ResetEntries( set );
				}

				if ( needEndChange && Changing )
					EndChanges();
			}
			catch
			{
				if ( needEndChange && Changing )
					CancelChanges();

				throw;
			}
		}
		
		public override void ChangeEntry( Guid oldGuid, Guid newGuid )
		{
			// The base update runs first and outside the session this method may open, so a
			// failure in the rows does not cancel it.
			base.ChangeEntry( oldGuid, newGuid );

			bool needEndChange = !Changing;
			try
			{
				IEnumerable<SignReferenceObject> signs = Signs;
				if ( signs.Any() )
				{
					if ( !Changing )
						BeginChanges( false );

					foreach ( SignReferenceObject sign in signs )
						sign.ChangeEntry( oldGuid, newGuid );
				}

				if ( needEndChange && Changing )
					EndChanges();
			}
			catch
			{
				if ( needEndChange && Changing )
					CancelChanges();

				throw;
			}
		}

		/// <summary>
		/// Adds the state's own prototype-to-copy pairs to the map first, then each row's pairs,
		/// all in the same map.
		/// </summary>
		internal override void GetPrototypeData( Dictionary<Guid, Guid> map, bool deletePrototypeData )
		{
			base.GetPrototypeData( map, deletePrototypeData );

			foreach ( SignReferenceObject signObject in Signs )
				signObject.GetPrototypeData( map, deletePrototypeData );
		}
	}
}
