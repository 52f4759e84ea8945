using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Сообщение шага "Рассылка": тема, текст (или методы макроса, дающие их) и адресаты.
	/// </summary>
	public class StateMailObject : SpecialReferenceObject<StateMailsReference>, ISupportIndirectExecutor
	{
		public static class Fields
		{
			public static readonly Guid ExecuterProvider = new Guid( "30cf7a8d-8b12-5e89-99c1-0ec9db6352f2" );
			public static readonly Guid UsingRoles = new Guid( "0f063a6b-cd89-5f2b-b041-d18f0687d2d1" );
			public static readonly Guid MailSendMode = new Guid( "306ad958-4b09-5813-9b30-77fd160aab84" );
			public static readonly Guid Subject = new Guid( "8e6e5868-b2cc-5a5e-9b19-ecca97d5ae94" );
			public static readonly Guid Text = new Guid( "b059e0a0-f602-5dbd-9f54-c1a289f25588" );
			public static readonly Guid TextMethod = new Guid( "e1615eb4-f1ca-5000-840b-764bc7cbd4ae" );
			public static readonly Guid ThemeMethod = new Guid( "60dd3fb2-d739-5aec-87a7-54d9e8fb498f" );
		}

		public static class Relations
		{
			public static readonly Guid Adressees = new Guid( "ace4eb33-272c-578a-9e44-653e27593a31" );
			public static readonly Guid Macro = new Guid( "0eb598c1-d811-56cf-8302-fdd29cab0ca7" );
		}

		private Guid _prototypeData;

		internal StateMailObject( StateMailsReference reference )
			: base( reference )
		{
		}

		public StringParameter Subject => (StringParameter)ParameterValues[ Fields.Subject ];

		public StringParameter Text => (StringParameter)ParameterValues[ Fields.Text ];

		public BooleanParameter UsingRoles => (BooleanParameter)ParameterValues[ Fields.UsingRoles ];

		/// <summary>
		/// Guid шага, исполнитель которого становится адресатом сообщения.
		/// </summary>
		public GuidParameter ExecutorProvider => (GuidParameter)ParameterValues[ Fields.ExecuterProvider ];

		/// <summary>
		/// Канал доставки сообщения; Default — по настройке каждого получателя.
		/// </summary>
		public MailSendMode MailSendMode
		{
			get { return (MailSendMode)(int)ParameterValues[ Fields.MailSendMode ]; }
			set { ParameterValues[ Fields.MailSendMode ].Value = (int)value; }
		}

		internal OneToManyRelation AdresseesLink => Links.ToMany[ Relations.Adressees ];

		/// <summary>
		/// Адресаты-пользователи, группы и роли из хранимой связи.
		/// </summary>
		public IEnumerable<UserReferenceObject> StorageUserObjects => this.GetStorageLinkedObjects<UserReferenceObject>( Relations.Adressees );

		/// <summary>
		/// Without an executor provider the message needs addressees, stored or given by a parameter
		/// value; a provider must name a work step of the procedure.
		/// </summary>
		public CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems )
		{
			if ( !checkedItems.Add( this.Guid ) )
				return CheckRuleResult.Success;

			DeliveryObject master = (DeliveryObject)MasterObject;

			if ( ExecutorProvider.IsEmpty || ExecutorProvider.Value == Guid.Empty )
			{
				if ( !StorageUserObjects.Any() && master.GetParameterValue( this, Relations.Adressees ) == null )
				{
					return CheckRuleResult.Get( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
						string.Format( Texts.NoListObjectLinkException, master.MessagesGroup.LinkGroup.Name, this, AdresseesLink.LinkGroup.Name ),
						DetailTypes.ToManyRelation, false ) );
				}
			}
			else if ( !( master.OwnerProcedure.FindState( ExecutorProvider.Value ) is WorkObject ) )
			{
				return new FailureRuleResult( new FailureRuleResultDetail( string.Format( Texts.StateFailureRuleDetailNameFormat, master, master.OwnerProcedure ),
					string.Format( Texts.InvalidListObjectNoParameterException, ExecutorProvider.ParameterInfo.Name, this, master.MessagesGroup.LinkGroup.Name ),
					DetailTypes.Parameter, false ) );
			}

			return CheckRuleResult.Success;
		}

		/// <summary>
		/// Clears the executor provider when its value is in the set.
		/// </summary>
		public void SetDefaults( IEnumerable<Guid> set )
		{
			if ( set.Contains( ExecutorProvider ) )
				ClearExecutorProvider();
		}

		/// <summary>
		/// Clears the executor provider when its value is not in the set.
		/// </summary>
		public void ResetEntries( IEnumerable<Guid> set )
		{
			if ( !set.Contains( ExecutorProvider ) )
				ClearExecutorProvider();
		}

		public void ChangeEntry( Guid oldGuid, Guid newGuid )
		{
			if ( ExecutorProvider == oldGuid )
				Change( () => ExecutorProvider.Value = newGuid );
		}

		private void ClearExecutorProvider()
		{
			Change( () => ExecutorProvider.SetNull() );
		}

		/// <summary>
		/// Runs the change inside an edit; an edit begun here is ended here, or cancelled on error.
		/// </summary>
		private void Change( Action change )
		{
			bool needEndChange = !Changing;
			try
			{
				if ( !Changing )
					BeginChanges( false );

				change();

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

		protected override void OnBeginChanges( bool isAdded )
		{
			base.OnBeginChanges( isAdded );

			ProcedureReferenceObject.CreateCopyManager.RegisterPrototype( this, ref _prototypeData );
		}

		internal void GetPrototypeData( Dictionary<Guid, Guid> map, bool deletePrototypeData )
		{
			if ( _prototypeData != Guid.Empty )
				map.Add( _prototypeData, this.Guid );

			if ( deletePrototypeData )
				_prototypeData = Guid.Empty;
		}

		private UserReferenceObject[] _addressees;
		private bool _usingRoles;

		/// <summary>
		/// Sets the step back to role-based execution with no stored addressees.
		/// </summary>
		public void CleanExecutorInformation()
		{
			ClearLinks( Relations.Adressees );
			UsingRoles.Value = true;
		}

		public void SaveCurrentExecutorInformation()
		{
			_addressees = StorageUserObjects.ToArray();
			_usingRoles = UsingRoles;
		}

		public async System.Threading.Tasks.ValueTask SaveCurrentExecutorInformationAsync( System.Threading.CancellationToken token = default )
		{
			IEnumerable<UserReferenceObject> addressees = await this.GetStorageLinkedObjectsAsync<UserReferenceObject>( Relations.Adressees, token ).ConfigureAwait( false );

			_addressees = addressees.ToArray();
			_usingRoles = UsingRoles;
		}

		/// <summary>
		/// No saved addressees leave the stored ones in place, while UsingRoles is always restored.
		/// </summary>
		public void RestoreCurrentExecutorInformation()
		{
			if ( _addressees != null && _addressees.Length > 0 )
			{
				ClearLinks( Relations.Adressees );

				foreach ( UserReferenceObject addressee in _addressees )
					AddLinkedObject( Relations.Adressees, addressee );
			}

			UsingRoles.Value = _usingRoles;
		}
	}
}
