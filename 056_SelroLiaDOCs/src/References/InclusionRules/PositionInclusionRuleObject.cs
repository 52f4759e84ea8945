#region Usings

using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

#endregion

namespace SelroLia.DOCs.References.InclusionRules
{
	/// <summary>
	/// Предоставляет методы работы с правилом включения позиций технологического ТП.
	/// </summary>
	public class PositionInclusionRuleObject : InclusionRuleObject, IInclusionRuleElementsCollectionOwner
	{
		/// <summary>
		/// Cached after the first GetRuleElements call and never reloaded from RuleElements, so
		/// later changes to the stored XML are not picked up by this instance.
		/// </summary>
		private InclusionRuleElementsCollection _collection;
		private ClassObject _positionClass;

		#region IInclusionRuleElementsCollectionOwner Members

		ParameterGroup IInclusionRuleElementsCollectionOwner.SourceReference
		{
			get { return ReferenceForRule; }
		}

		/// <summary>
		/// Получает класс, к которому создается правило.
		/// </summary>
		/// <value>Класс, к которому создается правило.</value>
		public ClassObject TargetClass
		{
			// Resolved lazily once and cached; the target is always the ManufacturePosition class
			// of the project management reference, not a class chosen by the rule.
			get { return _positionClass ?? (_positionClass = Reference.Connection.ReferenceCatalog.Find(ProjectManagement.ProjectManagementReference.ReferenceId).Classes.Find(ProjectManagement.ProjectManagementTypes.Keys.ManufacturePosition)); }
		}

		/// <summary>
		/// Получает значение, показывающее, доступен ли объект только для чтения.
		/// </summary>
		public bool IsReadOnly
		{
			// Editing is allowed only while the object is being changed.
			get { return !Changing; }
		}

		#endregion

		/// <summary>
		/// Получает способ включения работ в техпроцесс.
		/// </summary>
		/// <returns>Способ включения работ в техпроцесс.</returns>
		public InclusionRuleElementsCollection GetRuleElements()
		{
			// Once built, the collection is returned as is, even if RuleElements.Value has changed
			// since.
			if (_collection != null)
			{
				return _collection;
			}

			_collection = new InclusionRuleElementsCollection(this);

			// An empty or null stored value leaves the collection empty instead of being passed to
			// Deserialize.
			if (!string.IsNullOrEmpty(RuleElements.Value))
			{
				_collection.Deserialize(RuleElements.Value);
			}

			return _collection;
		}

		/// <summary>
		/// Only position, resource and technology elements may be placed in this rule's collection.
		/// </summary>
		private static Type[] AllowedRuleElementTypes = new[] { typeof(PositionInclusionRuleElement), typeof(ResourceInclusionRuleElement), typeof(TechnologyInclusionRuleElement) };

		bool IInclusionRuleElementsCollectionOwner.CanContains(Type inclusionRuleElementType)
		{
			return AllowedRuleElementTypes.Contains(inclusionRuleElementType);
		}

		ServerConnection IInclusionRuleElementsCollectionOwner.Connection
		{
			get { return Reference.Connection; }
		}

		/// <summary>
		/// Сохраняет способ включения работ в техпроцесс.
		/// </summary>
		public void SaveRuleElements()
		{
			// Outside of Changing the call does nothing. It also assumes GetRuleElements has
			// already built _collection, since it is not checked for null here.
			if (Changing)
			{
				RuleElements.Value = _collection.Serialize();
			}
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
			// Nothing is cleared and no event is raised when the collection was never loaded or is
			// already empty.
			if (_collection == null || !_collection.Any())
			{
				return;
			}

			// Elements chosen against the old source reference no longer apply, so they are
			// dropped and listeners are told the data changed.
			_collection.Clear();
			RaiseEventHandler(_dataChanged, this, EventArgs.Empty);
		}

		#endregion

		#region Constructors

		internal PositionInclusionRuleObject(InclusionRulesReference reference)
			: base(reference)
		{
			// Пустой конструктор.
		}

		#endregion
	}
}
