/*
 * One sign row of a sign state. It has typed accessors over its stored parameters, a link to a
 * user, and handlers that keep the reference, object type and link path consistent.
 * IsMainParametersSet checks that an executor can be found and that the sign type is set and known
 * to the connection. An executor is found either through a linked user or group, or through an
 * executor provider that must name a work state in the owning procedure. The Save and Restore
 * executor methods keep the stored user and role flag in private fields, so
 * CleanExecutorInformation can be undone. The entry methods edit ExecutorProvider inside a change
 * session they open only when none is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Security.Permissions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class SignReferenceObject : SpecialReferenceObject<SignsReference>, ISupportIndirectExecutor
	{
		public static class Relations
		{
			public static readonly Guid User = new Guid( "d0bffc7e-1cab-4e0c-8456-3074ae2f5ff5" );
		}

		public static class Fields
		{
			public static readonly Guid Link = new Guid( 0x7feb154a, 0x6c5a, 0x48b0, 0xb8, 0xc9, 0x66, 0x5f, 0xd2, 0xce, 0x90, 0xe5 );
			public static readonly Guid Reference = new Guid( 0x2cc0e408, 0x9c65, 0x474f, 0x9f, 0x43, 0x5c, 0x12, 0x49, 0x81, 0x03, 0xd1 );

			public static readonly Guid ObjectType = new Guid( 0x1b2a5196, 0x56b9, 0x4c4d, 0xba, 0x6a, 0x0b, 0x29, 0xbf, 0x72, 0xed, 0x2e );
			public static readonly Guid SignType = new Guid( 0x39c141fd, 0x9784, 0x45d6, 0xb1, 0x91, 0xb3, 0x1e, 0x20, 0x22, 0x56, 0xd5 );

			public static readonly Guid Name = new Guid( 0xe88a86d9, 0x9f2f, 0x4811, 0x84, 0xfd, 0x04, 0xf9, 0x47, 0x3c, 0xe2, 0x11 );
			public static readonly Guid ExecuterProvider = new Guid( 0x307590d1, 0xe516, 0x472d, 0xbb, 0xca, 0x76, 0x21, 0x51, 0xc9, 0x8a, 0x7b );
			public static readonly Guid UsingRoles = new Guid( 0x37465605, 0xe4c4, 0x4542, 0xa5, 0xa8, 0xcd, 0xf4, 0x9f, 0xfa, 0x2e, 0x0e );
			public static readonly Guid Resolution = new Guid( 0x7dff1f0e, 0x08ab, 0x460a, 0xbe, 0xf2, 0xc0, 0x41, 0xeb, 0xf9, 0xe1, 0x30 );
		}

		/// <summary>
		/// OnBeginChanges fills this through RegisterPrototype, and GetPrototypeData reads it and
		/// may clear it; Guid.Empty means nothing is registered.
		/// </summary>
		private Guid _prototypeData;
		/// <summary>
		/// Snapshot written by the Save methods and read back by RestoreCurrentExecutorInformation.
		/// </summary>
		private UserReferenceObject _user;
		private bool _usingRoles;

		internal SignReferenceObject( SignsReference reference )
			: base( reference )
		{
		}

		public override bool IsModified
		{
			get
			{
				// A row also counts as modified when the owning state's check reports a change for
				// it, even if the row's own data is unchanged.
				return base.IsModified || ((StateObject)MasterObject).CheckIsModified( this );
			}
		}

		public GuidParameter SignType
		{
			get
			{
				return (GuidParameter)ParameterValues[ Fields.SignType ];
			}
		}

        public StringParameter ObjectType
		{
			get
			{
				return (StringParameter)ParameterValues[ Fields.ObjectType ];
			}
		}

		public StringParameter LinkPath
		{
			get
			{
				return (StringParameter)ParameterValues[ Fields.Link ];
			}
		}

		public GuidParameter ReferenceGuid
		{
			get
			{
				return (GuidParameter)ParameterValues[ Fields.Reference ];
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)ParameterValues[ Fields.Name ];
			}
		}

		public StringParameter Resolution
		{
			get
			{
				return (StringParameter)this[ Fields.Resolution ];
			}
		}

		internal OneToOneLink UserLink
		{
			get
			{
				return Links.ToOne[ Relations.User ];
			}
		}

		public UserReferenceObject User
		{
			get
			{
				return GetObject( Relations.User ) as UserReferenceObject;
			}
			set
			{
				SetLinkedObject( Relations.User, value );
			}
		}

		public UserReferenceObject StorageUser
		{
            get
            {
                return this.GetStorageLinkedObject<UserReferenceObject>(Relations.User);
            }
            set
			{
				this.SetStorageLinkedObject( Relations.User, value, true );
			}
		}

        public ValueTask<UserReferenceObject> GetStorageUserAsync(CancellationToken token = default)
        {
            return this.GetStorageLinkedObjectAsync<UserReferenceObject>(Relations.User, token);
        }

		public BooleanParameter UsingRoles
		{
			get
			{
				return (BooleanParameter)ParameterValues[ Fields.UsingRoles ];
			}
		}

		public GuidParameter ExecutorProvider
		{
			get
			{
				return (GuidParameter)ParameterValues[ Fields.ExecuterProvider ];
			}
		}
		
		protected override void OnBeginChanges( bool isAdded )
		{
			base.OnBeginChanges( isAdded );

			// Runs on every change session the row begins, passing _prototypeData by reference so
			// the copy manager can record a prototype guid in it.
			ProcedureReferenceObject.CreateCopyManager.RegisterPrototype( this, ref _prototypeData );
		}

		protected override void OnParameterChanged( Parameter p, object oldValue )
		{
			base.OnParameterChanged( p, oldValue );

			// When the reference changes, dependent values are cleared. An empty reference clears
			// both the object type and the link path. Otherwise the object type is cleared if the
			// reference is not in the catalog or has no class with that name. The link path is
			// cleared if it does not parse or its master group is not the new reference.
			if ( p.ParameterInfo.Guid == Fields.Reference )
			{
				if ( p.IsEmpty )
				{
					ObjectType.Value = string.Empty;
					LinkPath.Value = string.Empty;
				}
				else
				{
					if ( !ObjectType.IsEmpty )
					{
						ReferenceInfo referenceInfo = Reference.Connection.ReferenceCatalog.Find( (Guid)p.Value );
						if ( referenceInfo == null || referenceInfo.Classes.AllClasses.Find( ObjectType.Value ) == null )
							ObjectType.Value = string.Empty;
					}

					ReferencePath path;
					if ( !LinkPath.IsEmpty && !(ReferencePath.TryParse( LinkPath.Value, Reference.Connection, out path ) && path.MasterGroup.Guid == (Guid)p.Value) )
						LinkPath.Value = string.Empty;
				}
			}
			else if ( p.ParameterInfo.Guid == Fields.Link && ReferenceGuid.IsEmpty )
			{
				// A link path set while no reference is chosen supplies the reference, taken from
				// the parsed path's master group; a path that does not parse leaves the reference
				// empty.
				ReferencePath path;
				if ( ReferencePath.TryParse( p.GetString(), Reference.Connection, out path ) )
					ReferenceGuid.Value = path.MasterGroup.Guid;
			}
		}

		/// <summary>
		/// Contains is checked before Add, so a row already seen in this pass returns success
		/// without being checked again.
		/// </summary>
		public CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems )
		{
			if ( checkedItems.Contains( this.Guid ) )
				return CheckRuleResult.Success;

			checkedItems.Add( this.Guid );

			SignObject master = (SignObject)MasterObject;
			List<FailureRuleResultDetail> failures = new List<FailureRuleResultDetail>();

			// With no executor provider, the executor must come from the stored user link.
			if ( ExecutorProvider.IsEmpty || ExecutorProvider.Value == Guid.Empty )
			{
				UserReferenceObject user = StorageUser;

				// This fails when there is no stored user, or the user's class is disconnected,
				// and the state holds no value for this row's User relation.
				if ( ( user == null || user.Class.IsDisconnectedUser ) && master.GetParameterValue( this, Relations.User ) == null )
				{
					failures.Add( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
						string.Format( Texts.NoListObjectLinkException, master.SignsLink.LinkGroup.Name, this, UserLink.LinkGroup.Name ),
						DetailTypes.ToOneRelation, false ) );
				}
				// подписанты с источником "роль"
				else if ( !UsingRoles && user != null && !user.IsUser && !( user is WorkflowRole ) )
				{
					// все участники группы - отключены
					if ( !user.GetAllInternalUsers( false ).Any( u => !u.Class.IsDisconnectedUser ) )
					{
						failures.Add( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
							Texts.NoUsersInGroup, DetailTypes.ToOneRelation, false ) );
					}
				}
			}
			else if ( !( master.OwnerProcedure.FindState( ExecutorProvider.Value ) is WorkObject ) )
			{
				// A provider that does not resolve to a WorkObject in the owning procedure returns
				// at once with this single failure, and the sign type check below is skipped.
				return new FailureRuleResult( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
					string.Format( Texts.InvalidListObjectNoParameterException, ExecutorProvider.ParameterInfo.Name, this, master.SignsLink.LinkGroup.Name ),
					DetailTypes.Parameter, false ) );
			}

            // An empty sign type is accepted only if the state holds a value for this row's
            // SignType.
            if (SignType.Value == Guid.Empty)
			{
                if (master.GetParameterValue(this, Fields.SignType) == null)
				{
					failures.Add( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
						string.Format( Texts.InvalidListObjectNoParameterException, master.SignsLink.LinkGroup.Name, this, SignType.ParameterInfo.Name ),
						DetailTypes.Parameter, false ) );
				}
			}
            else if (master.Reference.Connection.SignatureTypes.FirstOrDefault( st => st.Guid == SignType.Value) == null )
            {
                // A sign type that is set but not among the connection's signature types is
                // reported as a system failure.
                failures.Add(new SystemFailureRuleDetail(string.Format(Texts.InvalidListObjectParameterException, master.SignsLink.LinkGroup.Name, 
                    this, SignType.ParameterInfo.Name)));
            }

			return CheckRuleResult.Get( failures );
		}

		/// <summary>
		/// Removes the stored user and turns role use on; SaveCurrentExecutorInformation taken
		/// beforehand lets RestoreCurrentExecutorInformation undo this.
		/// </summary>
		public void CleanExecutorInformation()
		{
			StorageUser = null;
			UsingRoles.Value = true;
		}

		public void SaveCurrentExecutorInformation()
		{
            _user = StorageUser;
            _usingRoles = UsingRoles;
        }

        public async ValueTask SaveCurrentExecutorInformationAsync(CancellationToken token = default)
        {
            UserReferenceObject user = await GetStorageUserAsync(token).ConfigureAwait(false);

            _user = user;
            _usingRoles = UsingRoles;
        }

        public void RestoreCurrentExecutorInformation()
		{
			// A snapshot taken while no user was stored leaves the current user as it is, but the
			// role flag is always written back.
			if ( _user != null )
				StorageUser = _user;

			UsingRoles.Value = _usingRoles;
		}

		public virtual void SetDefaults( IEnumerable<Guid> set )
		{
			bool needEndChange = !Changing;
			try
			{
				// The provider is cleared only when its value is one of the given guids; for
				// example, if the set holds the provider's guid, the provider becomes null.
				if ( set.Contains( ExecutorProvider ) )
				{
					if ( !Changing )
						BeginChanges( false );
					
					ExecutorProvider.SetNull();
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

		public virtual void ResetEntries( IEnumerable<Guid> set )
		{
			bool needEndChange = !Changing;
			try
			{
				// This is the inverse of SetDefaults: the provider is cleared when its value is
				// not among the guids, so only providers pointing into the set are kept.
				if ( !set.Contains( ExecutorProvider ) )
				{
					if ( !Changing )
						BeginChanges( false );
					
					ExecutorProvider.SetNull();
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

		public virtual void ChangeEntry( Guid oldGuid, Guid newGuid )
		{
			bool needEndChange = !Changing;
			try
			{
				// Remaps the provider only when it equals oldGuid; any other provider value is
				// left untouched, and no session is opened.
				if ( ExecutorProvider == oldGuid )
				{
					if ( !Changing )
						BeginChanges( false );

					ExecutorProvider.Value = newGuid;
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

		internal void GetPrototypeData( Dictionary<Guid, Guid> map, bool deletePrototypeData )
		{
			// Dictionary.Add throws ArgumentException if the prototype guid is already a key, so
			// each prototype may be collected only once into a given map.
			if ( _prototypeData != Guid.Empty )
				map.Add( _prototypeData, this.Guid );

			// Clearing after collection stops a later pass from adding the same pair again.
			if ( deletePrototypeData )
				_prototypeData = Guid.Empty;
		}
	}
}
