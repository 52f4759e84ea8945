/*
 * Represents a resource that an inclusion rule generates under a task result. The constructor
 * resolves the unit from the rule's path or the rule's default unit. It reads the per-unit amount
 * from the rule's count path, or uses 1 when there is none, and sets the total to that amount
 * times the parent's total. It then finds the project resource record and validates. Validation
 * errors force Include to false, and the object never has children.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Extensions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Include
{
	/// <summary>
	/// Объект результата включения ресурса.
	/// </summary>
	public class ResourceInclusionResultObject : InclusionResultObject
	{
		/// <summary>
		/// This stays null until Validate runs. HasError treats null as having no error.
		/// </summary>
		private ValidationResult _validationResult;
		private ResourcesUsedType _resourcesUsedType;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ResourceInclusionResultObject"/>.
		/// </summary>
		public ResourceInclusionResultObject(DesktopObjectWithLink linkedObject, ProjectResourcesType resourceType, TaskInclusionResultObject parent, ResourceInclusionRuleElement rule, ReferenceDataProvider dataProvider) : base(linkedObject, resourceType, dataProvider)
		{
			// Parent is required and must be set first, because the TotalAmount setter and
			// IsManualAmount read it. Example: with Amount 2 and a parent total of 5, the total
			// becomes 10 and stays automatic.
			Parent = parent;
			ResourceRule = rule;
			ResourceUnit = ReferenceDataProvider.GetUnit(LinkedObject, rule.Unit) ?? rule.DefaultUnit;
			Amount = GetAmount(linkedObject, rule.Count);
			TotalAmount = Amount * parent.TotalAmount;
			// The resource is loaded before Validate because validation checks
			// ProjectResourceObject.
			LoadLinkedObject();
			Validate();
		}

		/// <summary>
		/// Тип включаемого объекта.
		/// </summary>
		public new ProjectResourcesType ElementType => base.ElementType as ProjectResourcesType;

		/// <summary>
		/// Загрузка привязанного объекта.
		/// </summary>
		private void LoadLinkedObject()
		{
			// A non-concrete rule looks the resource up from the linked object or from the object
			// at the rule's one-to-one link. If that object is not a ReferenceObject, the lookup
			// returns null and validation reports an error.
			if (!ResourceRule.IsConcreteResource)
			{
				var linkedObject = ResourceRule.ResourceObjectLink == Guid.Empty ?
					LinkedObject :
					LinkedObject.Links.ToOne[ResourceRule.ResourceObjectLink].LinkedObject;

				ProjectResourceObject = ReferenceDataProvider.FindResource(ElementType, linkedObject as ReferenceObject);
			}
			else
				ProjectResourceObject = ResourceRule.ResourceObject;
		}

		/// <summary>
		/// Проверка корректности объекта.
		/// </summary>
		public void Validate()
		{
			// Each run replaces the previous result. Rerun Validate after changing
			// ProjectResourceObject or ResourceUnit through their public setters.
			var validationResult = new ValidationResult();

			if (ProjectResourceObject == null)
			{
				validationResult.Add(Messages.NoSuitableResourceInTheReferenceError.FormatWith(ReferenceDataProvider.ProjectResourcesReference.Name));
			}

			// An expendable resource must have a unit corresponding to ResourceUnit.
			if (ProjectResourceObject != null && ProjectResourceObject.Class.IsExpendableResourcesReference)
			{
				if (ProjectResourceObject.GetUnitByStandartUnit(ResourceUnit) == null)
					validationResult.Add(Texts.ResourceUsageUnitNotSet.FormatWith(ProjectResourceObject));
			}

			_validationResult = validationResult;
		}

		/// <summary>
		/// Следует ли включать объект.
		/// </summary>
		public override bool Include
		{
			// Errors make this false whatever flag is stored.
			get { return !HasError && base.Include; }
			set
			{
				// The flag is stored even when there are errors. Turning on a valid resource also
				// calls SetInclude on the parent.
				base.Include = value;
				if (value && !HasError)
					Parent?.SetInclude();
			}
		}

		/// <summary>
		/// Общее количество единиц объекта из связи.
		/// </summary>
		public override double TotalAmount
		{
			get
            {
				return base.TotalAmount;
			}
			set
			{
				base.TotalAmount = value;
				// A value other than Amount times the parent's total switches the amount to
				// manual. Example: with Amount 2 and a parent total of 5, setting 12 makes it
				// manual, while setting 10 keeps it automatic. Once manual, no further check is
				// made.
				if (!IsManualAmount && Amount * Parent.TotalAmount != value)
					IsManualAmount = true;
			}
		}

		/// <summary>
		/// Имеет ли объект ошибку.
		/// </summary>
		public override bool HasError => _validationResult?.HasError ?? false;

		/// <summary>
		/// Текст ошибки.
		/// </summary>
		public override string ErrorText => _validationResult.GetErrorText();

		/// <summary>
		/// Правило вычисления количества ресурсов.
		/// </summary>
		public ResourceInclusionRuleElement ResourceRule { get; private set; }

		/// <summary>
		/// Объект ресурса.
		/// </summary>
		public ProjectResourcesReferenceObject ProjectResourceObject { get; set; }

		/// <summary>
		/// Единица измерения.
		/// </summary>
		public Unit ResourceUnit { get; set; }

		/// <summary>
		/// Тип использования ресурса.
		/// </summary>
		public ResourcesUsedType ResourceUsedType
		{
			get
			{
				// The type is chosen from the resource class's expendable or non-expendable flag.
				// If neither flag is set, it stays null and is looked up again on the next access.
				if (_resourcesUsedType == null)
                {
					if (ElementType.IsExpendableResourcesReference)
						_resourcesUsedType =
							ReferenceDataProvider.ResourcesUsedReference.Classes.Find(ResourcesUsedTypes.Keys.ExpendableResourcesUsedReference);
					else if (ElementType.IsNonExpendableResourcesReference)
						_resourcesUsedType =
							ReferenceDataProvider.ResourcesUsedReference.Classes.Find(ResourcesUsedTypes.Keys.NonExpendableResourcesUsedReference);
				}
				return _resourcesUsedType;
			}
		}

        /// <summary>
        /// A resource is a leaf, so setting children throws NotSupportedException.
        /// </summary>
        protected override IEnumerable<InclusionResultObject> GetChildren() => Enumerable.Empty<InclusionResultObject>();

		protected override void SetChildren(IEnumerable<InclusionResultObject> children) => throw new NotSupportedException();

		/// <summary>
		/// Склонировать объект.
		/// </summary>
		public override InclusionResultObject Clone() => new ResourceInclusionResultObject(new DesktopObjectWithLink(LinkedObject, HierarchyLink), ElementType, Parent, ResourceRule, ReferenceDataProvider);
	}
}
