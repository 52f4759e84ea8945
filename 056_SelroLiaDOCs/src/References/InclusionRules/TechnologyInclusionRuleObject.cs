/*
 * Holds an inclusion rule for an integrated technology and owns two collections, rule elements and
 * associated parameters. Each collection is deserialized from its stored parameter on first
 * request and written back only during an edit. Target parameters come from the manufacture
 * positions reference minus three excluded fields, and source parameters come from the rule's
 * chosen reference. A change of source reference empties both collections and notifies DataChanged
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
	/// <summary>
	/// Предоставляет методы работы с правилом включения интегрированного технологического ТП.
	/// </summary>
	public class TechnologyInclusionRuleObject : InclusionRuleObject, IInclusionRuleElementsCollectionOwner, IAssociatedParametersCollectionOwner
	{
		/// <summary>
		/// Manufacture position fields that TargetParameters filters out of the target parameter
		/// list.
		/// </summary>
		private readonly static Guid[] SpecialParameters = new Guid[]
		{
			ManufacturePositions.ManufacturePositionObject.FieldKeys.IsActiv,
			ManufacturePositions.ManufacturePositionObject.FieldKeys.Product,
			ManufacturePositions.ManufacturePositionObject.FieldKeys.Technology
		};

		private ParameterInfoCollection _targetParameters;
		private InclusionRuleElementsCollection _ruleElements;
		private AssociatedParametersCollection _associatedParameters;

		#region IAssociatedParametersCollectionOwner Members

		/// <summary>
		/// Получает связанные параметры.
		/// </summary>
		/// <returns>Связанные параметры.</returns>
		public AssociatedParametersCollection GetAssociatedParameters()
		{
			// The cache is built once and never reloaded from the stored text, and only
			// SaveAssociatedParameters replaces it.
			if (_associatedParameters == null)
			{
				_associatedParameters = new AssociatedParametersCollection();

				if (!string.IsNullOrWhiteSpace(AssociatedParameters.Value))
				{
					_associatedParameters.Deserialize(AssociatedParameters.Value, Reference.Connection, null);
				}
			}

			return _associatedParameters;
		}

		/// <summary>
		/// Получает параметры-цели.
		/// </summary>
		public ParameterInfoCollection TargetParameters
		{
			get
			{
				if (_targetParameters == null)
				{
					// Example: if the positions reference has five one-to-one parameters including
					// the three special ones, two remain as targets. The result is computed on
					// first access and then cached.
					IEnumerable<ParameterInfo> infos = Reference.Connection.ReferenceCatalog.Find(ManufacturePositions.ManufacturePositionsReference.ReferenceId).Description.OneToOneParameters.Where(p => !SpecialParameters.Contains(p.Guid));
					_targetParameters = new ParameterInfoCollection(Reference.Connection, infos);
				}

				return _targetParameters;
			}
		}

		/// <summary>
		/// Получает параметры-источники.
		/// </summary>
		public ParameterInfoCollection SourceParameters
		{
			// Null until a reference for the rule is chosen, and that same condition keeps
			// IsReadOnly true.
			get { return ReferenceForRule == null ? null : ReferenceForRule.OneToOneParameters; }
		}

		/// <summary>
		/// Получает значение, показывающее, поддерживается ли преобразование значений.
		/// </summary>
		public bool SupportConvertibility
		{
			get { return true; }
		}

		/// <summary>
		/// Сохраняет связанные параметры.
		/// </summary>
		/// <param name="associatedParameters">Связанные параметры.</param>
		public void SaveAssociatedParameters(IEnumerable<AssociatedParameterInfo> associatedParameters)
		{
			// The cache is replaced even outside an edit, but the serialized text is written only
			// while Changing, so otherwise the stored parameter keeps its old value.
			_associatedParameters = new AssociatedParametersCollection(associatedParameters);

			if (Changing)
			{
				AssociatedParameters.Value = _associatedParameters.Seriliaze(Reference.Connection);
			}
		}

		#endregion

		#region IInclusionRuleElementsCollectionOwner Members

		ParameterGroup IInclusionRuleElementsCollectionOwner.SourceReference
		{
			get { return ReferenceForRule; }
		}

		ClassObject IInclusionRuleElementsCollectionOwner.TargetClass
		{
			get { return null; }
		}

		ServerConnection IInclusionRuleElementsCollectionOwner.Connection
		{
			get { return Reference.Connection; }
		}

		InclusionRuleElementsCollection IInclusionRuleElementsCollectionOwner.GetRuleElements()
		{
			// Loaded once, and an empty or null stored value yields an empty collection.
			if (_ruleElements != null)
			{
				return _ruleElements;
			}

			_ruleElements = new InclusionRuleElementsCollection(this);

			if (!string.IsNullOrEmpty(RuleElements.Value))
			{
				_ruleElements.Deserialize(RuleElements.Value);
			}

			return _ruleElements;
		}

		/// <summary>
		/// CanContains matches by exact type, so subclasses of these element types are not
		/// accepted.
		/// </summary>
		private static Type[] AllowedRuleElementTypes = new[] { typeof(OperationInclusionRuleElement), typeof(ResourceInclusionRuleElement) };

		bool IInclusionRuleElementsCollectionOwner.CanContains(Type inclusionRuleElementType)
		{
			return AllowedRuleElementTypes.Contains(inclusionRuleElementType);
		}

		void IInclusionRuleElementsCollectionOwner.SaveRuleElements()
		{
			// If the collection was never loaded, the stored value is left untouched.
			if (Changing && _ruleElements != null)
			{
				RuleElements.Value = _ruleElements.Serialize();
			}
		}

		#endregion

		/// <summary>
		/// Получает значение, показывающее, доступен ли объект только для чтения.
		/// </summary>
		public bool IsReadOnly
		{
			// Editable only during an edit and once a source reference is set.
			get { return !Changing || ReferenceForRule == null; }
		}

		#region Data events

		private EventHandler _dataChanged;

		/// <summary>
		/// Событие, передающее сигнал о том, что данные были изменены.
		/// </summary>
		public event EventHandler DataChanged
		{
			add { _dataChanged += value; }
			remove { _dataChanged -= value; }
		}

		/// <summary>
		/// Вызывается при изменении значения параметра <see cref="InclusionRuleObject.SourceReference">Справочник с которого производился выбор объекта по правилу</see>.
		/// </summary>
		protected override void OnSourceReferenceChanged()
		{
			// Clears whichever collection has items and raises DataChanged once, only if something
			// was cleared. For example, no rule elements and two associated parameters clears the
			// parameters and raises one event. Clearing changes only the in-memory collections,
			// and the Save methods write them back.
			bool raiseEvent = false;

			if (_ruleElements != null && _ruleElements.Any())
			{
				_ruleElements.Clear();
				raiseEvent = true;
			}

			if (_associatedParameters != null && _associatedParameters.Any())
			{
				_associatedParameters.Clear();
				raiseEvent = true;
			}

			if (raiseEvent)
			{
				RaiseEventHandler(_dataChanged, this, EventArgs.Empty);
			}
		}

		#endregion

		#region Constructors

		internal TechnologyInclusionRuleObject(InclusionRulesReference reference)
			: base(reference)
		{
			// Пустой конструктор.
		}

		#endregion
	}
}
