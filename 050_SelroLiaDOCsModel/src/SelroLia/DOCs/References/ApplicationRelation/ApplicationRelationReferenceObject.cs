/*
 * Represents one rule row of an application-relation reference and exposes its fields as typed
 * parameters looked up by fixed Guid keys. Before changes are finally applied, it validates the
 * row. A DOCs parameter or path is required when TypeRelation is 0, and the application parameter
 * is always required. When the master is a relations profile, no sibling may share the DOCs
 * parameter or path, and TypeRelation values 1 and 2 may each appear only once.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.ApplicationsRelationsProfile;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.ApplicationRelation
{
	/// <summary>
	/// Объект справочника "Правил связи приложений"
	/// </summary>
	public class ApplicationRelationReferenceObject : SpecialReferenceObject<ApplicationRelationReference>
	{
		internal ApplicationRelationReferenceObject( ApplicationRelationReference reference )
			: base( reference )
		{
		}

		public new ApplicationRelationType Class => (ApplicationRelationType)base.Class;

		public StringParameter Name => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.Name];

		public StringParameter ApplicationParameter => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.ApplicationParameter];

		public Int32Parameter DOCsParameterType => (Int32Parameter)this[ApplicationRelationReferenceObject.FieldKeys.DOCsParameterType];

		public StringParameter DOCsParameter => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.DOCsParameter];

		public StringParameter DOCsLink => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.DOCsLink];

		public StringParameter DOCsParameterPath => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.DOCsParameterPath];

		public StringParameter ApplicationParameterType => (StringParameter)this[ApplicationRelationReferenceObject.FieldKeys.ApplicationParameterType];

		public Int32Parameter TypeRelation => (Int32Parameter)this[ApplicationRelationReferenceObject.FieldKeys.TypeRelation];

		protected override bool OnApplyingChanges( bool endChanges )
		{
			// Intermediate applies with endChanges false skip all validation and succeed.
			if( !endChanges )
				return true;

			// Depends on the parameters converting implicitly to int and string for these
			// comparisons.
			if ( TypeRelation == 0 && string.IsNullOrEmpty(DOCsParameter) && string.IsNullOrEmpty(DOCsParameterPath))
				throw new InvalidOperationException( "Должен быть задан параметр DOCs" );

			if ( string.IsNullOrEmpty( ApplicationParameter ) )
				throw new InvalidOperationException( "Должен быть задан параметр документа приложения" );


			// The duplicate checks run only when the master object is a profile; otherwise only
			// the field checks above apply.
			ApplicationsRelationsProfileReferenceObject mo = MasterObject as ApplicationsRelationsProfileReferenceObject;

			if ( mo != null )
			{
				// Compares against every other application-relation row of the profile, excluding
				// this object by reference.
				foreach ( var ApplicationRelation in mo.ApplicationsRelations.Where(a=>a != this).OfType<ApplicationRelationReferenceObject>())
				{
					// An empty own value skips the comparison, so several rows may leave the DOCs
					// parameter empty. Two rows that both name the same parameter make the second
					// one throw.
					if ( !string.IsNullOrEmpty( DOCsParameter.GetString() ) && ApplicationRelation.DOCsParameter.GetString().Equals( DOCsParameter.GetString() ) )
						throw new InvalidOperationException( string.Format("Объект параметром DOCs '{0}' уже существует", DOCsParameter) );

					if ( !string.IsNullOrEmpty( DOCsParameterPath.GetString() ) && ApplicationRelation.DOCsParameterPath.GetString().Equals( DOCsParameterPath.GetString() ) )
					{
						// The stored path string is parsed here only to show a readable path in
						// the message.
						ReferencePath path = ReferencePath.Parse( DOCsParameterPath, Reference.Connection );
						throw new InvalidOperationException( string.Format( "Объект параметром DOCs '{0}' уже существует", path ) );
					}

					// If a sibling already has TypeRelation 1, saving another row with 1 throws;
					// value 2 is handled the same way below.
					if ( TypeRelation == 1 && ApplicationRelation.TypeRelation == 1 )
						throw new InvalidOperationException( "Тип элемента правила '" + Texts.DescriptionDocsType+ "' может быть добавлен только один раз" );

					if( TypeRelation == 2 && ApplicationRelation.TypeRelation == 2 )
						throw new InvalidOperationException( "Тип элемента правила '" + Texts.DescriptionAmountParameter+ "' может быть добавлен только один раз" );
				}
			}

			// After all checks pass, the base class decides the final result.
			return base.OnApplyingChanges( endChanges );
		}

		/// <summary>
		/// Fixed Guids that identify each field's parameter in the object's indexer.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "{24f8f7ba-9e05-4187-99d9-39076b8dde7c}" );
			public static readonly Guid ApplicationParameter = new Guid( "{2511d414-fabd-42e8-bcac-e66fff16fb94}" );
			public static readonly Guid DOCsParameterType = new Guid( "{f6512003-6270-4cec-a6f0-8343fcca802f}" );
			public static readonly Guid DOCsParameter = new Guid( "{aa195856-2bac-4588-b4e8-73c050ed7945}" );
			public static readonly Guid DOCsParameterPath = new Guid( "{7290dd64-e802-490a-921d-4c8ee68cd6d4}" );
			public static readonly Guid DOCsLink = new Guid( "{432aa9fe-df09-487a-9ed0-165fda786244}" );
			public static readonly Guid ApplicationParameterType = new Guid( "{3792740e-f823-4bf9-9a3b-77d2b19fea06}" );
			public static readonly Guid TypeRelation = new Guid( "{d524765e-f7a7-4589-a622-2443d442a921}" );
		}
	}
}
