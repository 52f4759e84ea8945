using System;

using ObjectLoadSettings = SelroLia.DOCs.Data.ObjectLoadSettings;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		#region Лицензии

		/// <summary>
		/// Функция лицензии, необходимая для работы с объектами справочника (для объектов
		/// указанного класса, если для классов справочника лицензии различаются).
		/// </summary>
		public LicenseFunction GetLicense(ClassObject classObject = null)
		{
			return ParameterGroup.ReferenceInfo?.GetLicense(classObject) ?? LicenseFunction.EditReferenceObjects;
		}

		/// <summary>
		/// Проверяет, что у подключения есть лицензия на работу с объектами справочника (указанного
		/// класса). Без лицензии возвращает false или, при throwOnError, бросает исключение.
		/// </summary>
		internal bool CheckLicense(ClassObject classObject, bool throwOnError)
		{
			if (Connection.HasLicense(GetLicense(classObject)))
				return true;

			if (throwOnError)
				throw new InvalidOperationException(string.Format(Strings.Messages.NoLicenseToEditReferenceObjectsFormat, Name));

			return false;
		}

		#endregion

		#region Иерархические связи

		/// <summary>
		/// Создаёт экземпляр связи сложной иерархии справочника (без данных).
		/// </summary>
		internal virtual ComplexHierarchyLink CreateInstanceOfComplexHierarchyLink()
		{
			return new ComplexHierarchyLink(this);
		}

		/// <summary>
		/// Создаёт новую (несохранённую) связь сложной иерархии между объектами, помещает её в кэш
		/// справочника и в загруженные коллекции объектов.
		/// </summary>
		internal ComplexHierarchyLink GenerateNewComplexHierarchyLink(ReferenceObject parentObject, ReferenceObject childObject)
		{
			var link = CreateInstanceOfComplexHierarchyLink();
			link.Initialize(parentObject, childObject);

			if (ParameterGroup.SupportsStructureTypes && ConfigurationSettings?.ActiveStructure != null)
				link.StructureTypeId = ConfigurationSettings.ActiveStructure.Id;

			if (ParameterGroup.SupportsDesignContexts && ConfigurationSettings?.ActiveDesignContext != null)
				link.DesignContextId = ConfigurationSettings.ActiveDesignContext.Id;

			// The first link of a child that has none is its primary one.
			if (childObject != null && (childObject.IsNew || childObject.IsParentsLoaded) && Cache.GetPrimaryLink(childObject.Id) == null)
				link.IsPrimary = childObject.Parents?.GetLoadedHierarchyLinks().Count == 0;

			Cache.Add(link);
			link.AddToObjectCollections();
			return link;
		}

		/// <summary>
		/// Можно ли подключить дочерний объект к родительскому (права на создание связи, класс
		/// дочернего объекта, отсутствие зацикливания).
		/// </summary>
		internal bool CanCreateHierarchyLink(ReferenceObject parentObject, ReferenceObject childObject)
		{
			if (parentObject == null || childObject == null)
				return false;

			if (ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || parentObject.Reference.Id != Id || childObject.Reference.Id != Id)
				return false;

			return ValidateNewComplexHierarchyLink(parentObject, childObject, false);
		}

		/// <summary>
		/// При переопределении в производном классе определяет, можно ли удалить связь.
		/// </summary>
		public virtual bool CanDeleteHierarchyLink(ComplexHierarchyLink link)
		{
			return link != null && ValidateDeleteComplexHierarchyLink(link, false);
		}

		/// <summary>
		/// Проверяет удаление связи (validateLicense – проверить и лицензию справочника).
		/// </summary>
		internal bool ValidateDeleteComplexHierarchyLink(ComplexHierarchyLink hierarchyLink, bool validateLicense, bool throwOnError = true)
		{
			if (validateLicense && !CheckLicense(hierarchyLink.ParentObject?.Class, throwOnError))
				return false;

			return ValidateDeleteComplexHierarchyLink(hierarchyLink, throwOnError);
		}

		/// <summary>
		/// Справочник может дополнить запрос загрузки объектов (загрузка дочерних или родительских
		/// объектов указанного объекта).
		/// </summary>
		internal virtual void OnCreateLoadSettings(ObjectLoadSettings settings, ReferenceObject @object, bool loadParents = false)
		{
		}

		#endregion
	}
}
