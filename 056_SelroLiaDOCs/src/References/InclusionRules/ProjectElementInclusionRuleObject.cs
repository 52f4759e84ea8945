#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

#endregion

namespace SelroLia.DOCs.References.InclusionRules
{
	/// <summary>
	/// Предоставляет методы работы с правилом включения порожденного расчетного объекта в ТП.
	/// </summary>
	public class ProjectElementInclusionRuleObject : InclusionRuleObject, IInclusionRuleElementsCollectionOwner, IAssociatedParametersCollectionOwner
	{
		/// <summary>
		/// Each cache is paired with the XML it was built from, so a change to the stored value
		/// invalidates it on the next read.
		/// </summary>
		private InclusionRuleElementsCollection _ruleElementsCache;
		private string _ruleElementsXml;

		private AssociatedParametersCollection _associatedParametersCache;
		private string _associatedParametersXml;

		/// <summary>
		/// Проверяет, соответствует ли объект справочника критериям создаваемого правила.
		/// </summary>
		/// <param name="referenceObject">Объект справочника.</param>
		/// <returns>Значение, показывающее, соответствует ли объект справочника критериям создаваемого правила.</returns>
		protected override bool MatchInternal(ReferenceObject referenceObject)
		{
			ProjectElement relatedReferenceObject = referenceObject as ProjectElement;
			// Only project elements whose own class matches SourceType exactly are accepted;
			// derived classes do not match.
			return relatedReferenceObject != null && relatedReferenceObject.Class.Guid == SourceType.Value;
		}

		/// <summary>
		/// Вызывается при начале применения изменений.
		/// </summary>
		/// <param name="isAdded">Значение, показывающее, добавляется ли объект.</param>
		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);

			// The source reference is pinned to the project management reference whatever was set
			// before.
			if (SourceReference.Value != ProjectManagementReference.ReferenceId)
			{
				SourceReference.Value = ProjectManagementReference.ReferenceId;
			}

			// A newly added rule with no prototype starts out active. Rules copied from a
			// prototype keep the prototype's flag.
			if (isAdded && Prototype == null && !(Boolean)IsActive)
			{
				IsActive.Value = true;
			}
		}

		/// <summary>
		/// Вызывается перед сохранением объекта справочника в базу данных.
		/// </summary>
		/// <param name="isAdded">Значение, показывающее, добавляется ли объект.</param>
		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
		}

		#region IInclusionRuleElementsCollectionOwner Members

		ParameterGroup IInclusionRuleElementsCollectionOwner.SourceReference
		{
			get
			{
				var classObject = ClassForRule as ProjectManagementType;

				// With no project management class or no linked reference, there is no source to
				// choose elements from, so null is returned.
				if (classObject == null)
				{
					return null;
				}

				if (classObject.LinkedReference == null)
				{
					return null;
				}

				// When the link's slave group is a hierarchy table, the source is that group's
				// hierarchy group rather than the whole linked reference.
				if (classObject.LinkGroup?.SlaveGroup?.IsHierarchyTable == true)
				{
					// Источник - выбранная группа иерархических таблиц из связанного справочника.
					return classObject.LinkedReference.Description.HierarchyGroup;
				}
				else
				{
					// Источник - связанный справочник.
					return classObject.LinkedReference.Description;
				}
			}
		}

		/// <summary>
		/// Получает класс, к которому создается правило.
		/// </summary>
		/// <value>Класс, к которому создается правило.</value>
		public ClassObject TargetClass
		{
			get { return ClassForRule; }
		}

		/// <summary>
		/// Получает способ включения работ в техпроцесс.
		/// </summary>
		/// <returns>Способ включения работ в техпроцесс.</returns>
		public InclusionRuleElementsCollection GetRuleElements()
		{
			string ruleElementsXmlString = RuleElements.Value;

			// A mismatch with the XML the cache was built from forces a rebuild, so external edits
			// to RuleElements are seen.
			if (_ruleElementsXml != ruleElementsXmlString)
			{
				_ruleElementsCache = null;
			}

			if (_ruleElementsCache != null)
			{
				return _ruleElementsCache;
			}

			_ruleElementsCache = new InclusionRuleElementsCollection(this);

			if (!string.IsNullOrEmpty(ruleElementsXmlString))
			{
				_ruleElementsCache.Deserialize(ruleElementsXmlString);
			}

			_ruleElementsXml = ruleElementsXmlString;

			return _ruleElementsCache;
		}

		/// <summary>
		/// Only task and resource elements may be placed in this rule's collection.
		/// </summary>
		private static Type[] AllowedRuleElementTypes = new[] { typeof(TaskInclusionRuleElement), typeof(ResourceInclusionRuleElement) };

		bool IInclusionRuleElementsCollectionOwner.CanContains(Type inclusionRuleElementType)
		{
			return AllowedRuleElementTypes.Contains(inclusionRuleElementType);
		}

		/// <summary>
		/// Получает подключение к серверу.
		/// </summary>
		public ServerConnection Connection
		{
			get { return Reference.Connection; }
		}

		/// <summary>
		/// Сохраняет способ включения работ в техпроцесс.
		/// </summary>
		public void SaveRuleElements()
		{
			// Nothing is written until the cache has been built, so an unloaded rule keeps its
			// stored XML.
			if (Changing && _ruleElementsCache != null)
			{
				RuleElements.Value = _ruleElementsCache.Serialize();
			}
		}

		#endregion

		#region IAssociatedParametersCollectionOwner Members

		/// <summary>
		/// Получает связанные параметры.
		/// </summary>
		/// <returns>Связанные параметры.</returns>
		public AssociatedParametersCollection GetAssociatedParameters()
		{
			// The cache is rebuilt when it is missing or AssociatedParameters.Value differs from
			// the XML it was parsed from.
			if (_associatedParametersCache == null || AssociatedParameters.Value != _associatedParametersXml)
			{
				ProjectManagementType pmClass = ClassForRule as ProjectManagementType;

				_associatedParametersCache = new AssociatedParametersCollection();

				if (!string.IsNullOrWhiteSpace(AssociatedParameters.Value))
				{
					// The linked reference may be null when the class is not a project management
					// type.
					_associatedParametersCache.Deserialize(AssociatedParameters.Value, Reference.Connection, pmClass?.LinkedReference);
				}

				_associatedParametersXml = AssociatedParameters.Value;
			}

			return _associatedParametersCache;
		}

		ParameterInfoCollection IAssociatedParametersCollectionOwner.TargetParameters
		{
			get
			{
				ProjectManagementType pmClass = ClassForRule as ProjectManagementType;

				if (pmClass == null)
				{
					return null;
				}

				return pmClass.OneToOneParameters;
			}
		}

		ParameterInfoCollection IAssociatedParametersCollectionOwner.SourceParameters
		{
			get
			{
				ProjectManagementType pmClass = ClassForRule as ProjectManagementType;

				// Source parameters exist only for classes derived from a direct project element
				// child that also have a link group.
				if (pmClass?.LinkGroup == null || !pmClass.IsDerivedFromDirectPeChild)
				{
					return null;
				}

				if (pmClass.LinkGroup.SlaveGroup.IsHierarchyTable)
				{
					return pmClass.LinkGroup.SlaveGroup.OneToOneParameters;
				}
				else
				{
					// The linked type's parameters are preferred; the linked reference's
					// description is used only when no type is set.
					return ((pmClass.LinkedType != null) ? pmClass.LinkedType.OneToOneParameters : pmClass.LinkedReference.Description.OneToOneParameters);
				}
			}
		}

		bool IAssociatedParametersCollectionOwner.SupportConvertibility
		{
			// No value conversion is offered between source and target parameters for this rule.
			get { return false; }
		}

		void IAssociatedParametersCollectionOwner.SaveAssociatedParameters(IEnumerable<AssociatedParameterInfo> associatedParameters)
		{
			// The in-memory cache is always replaced, but it is written back to the stored value
			// only while Changing.
			_associatedParametersCache = new AssociatedParametersCollection(associatedParameters);

			if (Changing)
			{
				AssociatedParameters.Value = _associatedParametersCache.Seriliaze(Reference.Connection);
			}
		}

		#endregion

		/// <summary>
		/// Получает значение, показывающее, доступен ли объект только для чтения.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				// Editable only while changing and only for project management classes derived
				// from a direct project element child.
				return !Changing ||
					!(this.ClassForRule is ProjectManagementType) ||
					!((ProjectManagementType)this.ClassForRule).IsDerivedFromDirectPeChild;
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
			// Any attempt to point the rule at another reference is reverted straight away.
			if (SourceReference.Value != ProjectManagementReference.ReferenceId)
			{
				SourceReference.Value = ProjectManagementReference.ReferenceId;
			}
		}

		/// <summary>
		/// Вызывается при изменении значения параметра <see cref="InclusionRuleObject.SourceType">Объект с которого разрешается выбор по правилу</see>.
		/// </summary>
		/// <param name="oldValue">Старое значение параметра.</param> 
		protected override void OnSourceTypeChanged(Guid oldValue)
		{
			ProjectManagementType newSourceClass = this.ClassForRule as ProjectManagementType;
			ProjectManagementType oldSourceClass = this.ReferenceForRule.Classes.Find(oldValue) as ProjectManagementType;

			// Chosen elements and parameter links are kept only when both old and new classes link
			// to the same reference. Any missing class or link clears them.
			if (newSourceClass == null || oldSourceClass == null ||
				newSourceClass.LinkedReference == null || oldSourceClass.LinkedReference == null ||
				!newSourceClass.LinkedReference.Id.Equals(oldSourceClass.LinkedReference.Id))
			{
				if (_ruleElementsCache != null && _ruleElementsCache.Any())
				{
					_ruleElementsCache.Clear();
				}

				if (_associatedParametersCache != null && _associatedParametersCache.Any())
				{
					_associatedParametersCache.Clear();
				}
			}

			// Raised on every source type change, even when nothing was cleared.
			RaiseEventHandler(_dataChanged, this, EventArgs.Empty);
		}

		#endregion

		#region Constructors

		internal ProjectElementInclusionRuleObject(InclusionRulesReference reference)
			: base(reference)
		{
			// Пустой конструктор.
		}

		#endregion
	}
}
