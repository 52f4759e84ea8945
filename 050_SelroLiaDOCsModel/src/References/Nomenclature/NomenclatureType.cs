using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Data;
	using Structure;
	using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

	/// <summary>
	/// Представляет вид объекта в справочнике "Номенклатура"
	/// </summary>
	public class NomenclatureType : Model.Classes.ClassObject
	{
		/// <summary>
		/// Both fields are cached after the first lookup that finds something; a null result is not
		/// cached and is looked up again on the next call.
		/// </summary>
		private ReferenceInfo _linkedReferenceInfo;
		private Model.Classes.ClassObject _linkedClass;

		internal NomenclatureType( NomenclatureTypes owner ) : base( owner ) { }

		internal new Data.NomenclatureClassObject Source
		{
			get => (Data.NomenclatureClassObject)base.Source;
			set => base.Source = value;
		}

		public new NomenclatureTypes Classes => (NomenclatureTypes)base.Classes;

		/// <summary>
		/// Возвращает признак того, является ли данный вид папкой
		/// </summary>
		public bool IsFolder => IsInherit( NomenclatureTypes.Keys.Folder );

		/// <summary>
		/// Возвращает признак того, является ли данный вид объектом
		/// </summary>
		public bool IsObject => IsInherit( NomenclatureTypes.Keys.Object );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Материал основной номенклатуры"
		/// </summary>
		public bool IsMaterialObject => IsInherit( NomenclatureTypes.Keys.MaterialObject );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Документ"
		/// </summary>
		public bool IsDocument => IsInherit( NomenclatureTypes.Keys.Document );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Спецификация"
		/// </summary>
		public bool IsBillOfMaterials => IsInherit( NomenclatureTypes.Keys.BillOfMaterials );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Материал"
		/// </summary>
		public bool IsMaterial => IsInherit( NomenclatureTypes.Keys.Material );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Сборочная единица"
		/// </summary>
		public bool IsAssembly => IsInherit( NomenclatureTypes.Keys.Assembly );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Деталь"
		/// </summary>
		public bool IsDetail => IsInherit( NomenclatureTypes.Keys.Detail );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Стандартное изделие"
		/// </summary>
		public bool IsStandardItem => IsInherit( NomenclatureTypes.Keys.StandardItem );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Чертеж"
		/// </summary>
		public bool IsDrawing => IsInherit( NomenclatureTypes.Keys.Drawing );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Технологический процесс"
		/// </summary>
		public bool IsTechnologicalProcess => IsInherit( NomenclatureTypes.Keys.TechnologicalProcess );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Оборудование"
		/// </summary>
		public bool IsEquipment => IsInherit( NomenclatureTypes.Keys.Equipment );

		/// <summary>
		/// Возвращает признак того, является ли данный вид "Технологический узел"
		/// </summary>
		public bool IsTechnologicalNode => IsInherit( NomenclatureTypes.Keys.TechnologicalNode );

		public bool IsProduct => IsInherit( NomenclatureTypes.Keys.Product );

		public bool IsPiece => IsInherit( NomenclatureTypes.Keys.Piece );

		public bool IsScheme => IsInherit( NomenclatureTypes.Keys.Scheme );

		public bool IsOtherProducts => IsInherit( NomenclatureTypes.Keys.OtherProducts );

		/// <summary>
		/// Возвращает признак того, поддерживает ли данный вид версии
		/// </summary>
		public bool SupportsVersions =>
			IsObject &&
			ParameterGroups.Contains( NomenclatureReferenceObject.RelationKeys.BaseVersion ) &&
			Classes.Owner.Parameters.Contains( NomenclatureReferenceObject.FieldKeys.Denotation ) &&
			Classes.Owner.Parameters.Contains( NomenclatureReferenceObject.FieldKeys.Version );

		/// <summary>
		/// Возвращает признак того, поддерживает ли данный вид альтернативные представления
		/// </summary>
		public bool SupportsAltReps => IsObject && ( IsAssembly || IsDetail || IsStandardItem || IsOtherProducts );

		internal override void Initialize( Model.Classes.ClassObject baseClass, IDictionary<int, List<Model.Classes.ClassObject>> childClassMap )
		{
			base.Initialize(baseClass, childClassMap);
		}

		#region Synchro

		[Obsolete]
		public bool HasLinkedClass => LinkedClass != null;

		[Obsolete]
		public int LinkedClassId => LinkedClass?.Id ?? 0;

		[Obsolete]
		public Model.Classes.ClassObject LinkedClass
		{
			get
			{
				// Only a found class is cached; a null lookup triggers a server lookup on every
				// get.
				if ( _linkedClass == null )
				{
					var synchroReferenceObject = MainGroup.Connection.References.NomParametersSynchro?.GetParametersSynchronizationObject( Guid, default, true );

					if( synchroReferenceObject == null )
					{
						return null;
					}

					// This may reuse the reference info cached by LinkedReferenceInfo, which can
					// have been looked up under a base kind's key.
					if( _linkedReferenceInfo == null )
					{
						_linkedReferenceInfo = MainGroup.Connection.ReferenceCatalog.Find( synchroReferenceObject.LinkedReference.Value );
					}

					if( _linkedReferenceInfo == null )
					{
						return null;
					}

					// Without desktop support the class stays null, though the reference info
					// stays cached.
					if( _linkedReferenceInfo.Description.SupportsDesktop )
					{
						_linkedClass = _linkedReferenceInfo.Classes.Find( synchroReferenceObject.LinkedReferenceClass.Value );
					}
				}

				return _linkedClass;
			}
			internal set => _linkedClass = value;
		}

		[Obsolete]
		public int LinkedReferenceId => LinkedReferenceInfo?.Id ?? 0;

		[Obsolete]
		public ReferenceInfo LinkedReferenceInfo
		{
			get
			{
				var key = Guid;

				// Неинициализированный в процессе регистрации объект справочника Номенклатура (Id < 0) не возвращает параметры синхронизации.
				if ( Id < 0 )
				{
					var baseClass = Base;
					while ( baseClass != null && baseClass.Id < 0 )
					{
						baseClass = baseClass.Base;
					}
					if ( baseClass != null )
					{
						key = baseClass.Guid;
					}
				}

				// The ?? Guid.Empty keeps Find from getting a null key when no synchronization
				// object exists.
				return _linkedReferenceInfo ?? ( _linkedReferenceInfo = MainGroup.Connection.ReferenceCatalog.Find( MainGroup.Connection.References.NomParametersSynchro
					?.GetParametersSynchronizationObject( key, default, true )
					?.LinkedReference.Value ?? Guid.Empty ) );
			}
		}

		[Obsolete]
		public Reference LinkedReference => LinkedReferenceInfo?.CreateReference();

		[Obsolete]
		public bool LinkedInheritClasses => Source.LinkedInheritClasses;

		/// <summary>
		/// Async counterpart of LinkedClass; it writes to the same cache fields.
		/// </summary>
		[Obsolete]
		public async ValueTask<Model.Classes.ClassObject> GetLinkedClassAsync( CancellationToken token = default )
		{
			if( _linkedClass == null )
			{
				NomParametersSynchroReference synchroReference = await MainGroup.Connection.References.GetNomParametersSynchroAsync( token )
					.ConfigureAwait( false );

				Guid key = Guid;
				CancellationToken cancellationToken = token;
				NomParametersSynchroReferenceObject synchroObject = await synchroReference.GetParametersSynchronizationObjectAsync( key, default, true, cancellationToken )
					.ConfigureAwait( false );

				if( synchroObject == null )
				{
					return null;
				}

				if( _linkedReferenceInfo == null )
				{
					_linkedReferenceInfo = MainGroup.Connection.ReferenceCatalog.Find( synchroObject.LinkedReference.Value );
				}

				if( _linkedReferenceInfo == null )
				{
					return null;
				}

				if( _linkedReferenceInfo.Description.SupportsDesktop )
				{
					Model.Classes.ClassTree linkedTree = await _linkedReferenceInfo.GetClassesAsync( token ).ConfigureAwait( false );
					_linkedClass = linkedTree.Find( synchroObject.LinkedReferenceClass.Value );
				}
			}

			return _linkedClass;
		}

		[Obsolete( "Not used" )]
		public bool CreateInheritClasses() => false;

		/// <summary>
		/// Recurses up through inherited kinds to the first kind that is not an
		/// InheritNomenclatureType.
		/// </summary>
		[Obsolete]
		public NomenclatureType BaseNomenclatureType => this is InheritNomenclatureType ? ( (NomenclatureType)Base ).BaseNomenclatureType : this;

		#endregion // Synchro

		#region Rules

		[Obsolete]
		public ReadOnlyCollection<NomenclatureRule> Rules
		{
			get
			{
				var rules = new List<NomenclatureRule>();

				// Unlike LinkedClass, this lookup is scoped to the main group's Guid.
				var synchroObject = MainGroup.Connection.References.NomParametersSynchro?.GetParametersSynchronizationObject( Guid, MainGroup.Guid, true );

				if ( synchroObject != null )
				{
					foreach ( var matching in synchroObject.NomParametersMatching )
					{
						var nomenclatureParam = OneToOneParameters.Find( matching.NomenclatureParameter.Value );
						var referenceParam = LinkedClass?.OneToOneParameters.Find( matching.LinkedReferenceParameter.Value );

						// Drops a matching when either parameter can no longer be found, for
						// example when the linked class is null.
						if ( nomenclatureParam != null && referenceParam != null )
							rules.Add( new NomenclatureRule( nomenclatureParam, referenceParam ) );
					}
				}

				return rules.AsReadOnly();
			}
		}

		[Obsolete]
		public NomenclatureRule FindRule( ParameterInfo parameter )
		{
			if ( parameter == null )
				throw new ArgumentNullException( nameof( parameter ) );

			var rules = Rules;

			// Capacity is twice the count, since each rule is indexed under both of its parameter
			// ids.
			var dictionary = new Dictionary<int, NomenclatureRule>( rules?.Count * 2 ?? 0 );

			if ( rules != null )
			{
				foreach ( var rule in rules )
				{
					// A later rule overwrites an earlier one that shares a parameter id, so the
					// last match wins.
					dictionary[rule.NomenclatureParameter.Id] = rule;
					dictionary[rule.ReferenceParameter.Id] = rule;
				}
			}

			if ( !dictionary.TryGetValue( parameter.Id, out var result ) )
				return null;

			return result;
		}

		#endregion // Rules

		public new NomenclatureTypeAttributes Attributes => (NomenclatureTypeAttributes)base.Attributes;
	}
}
