using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.TechnicalRequirements
{
    /// <summary>
    /// Service for the technical requirements attached to objects and for standard requirements.
    /// </summary>
    public interface ITechnicalRequirementService
    {
        /// <summary>
        /// Добавляет указанное техническое требование к объекту.
        /// При отрицательном значении словаря InheritedObjects будет создан новый заказ.
        /// Если RequirementUrl не задан, то он будет установлен автоматически.
        /// </summary>
        TechnicalRequirementObject AddRequirement(
            ITechnicalRequirementSupport referenceObject,
            TechnicalRequirementObject requirementObject);

        /// <summary>
        /// Добавляет техническое требование в соответствии со стандартом.
        /// </summary>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">Не найден указанный стандарт.</exception>
        TechnicalRequirementObject AddStandardRequirement(
            ITechnicalRequirementSupport referenceObject,
            Guid standardRequirementId);

        /// <summary>
        /// Returns a read-only collection of the requirements on the given object.
        /// </summary>
        IReadOnlyCollection<TechnicalRequirementObject> GetTechnicalRequirements(ITechnicalRequirementSupport referenceObject);

        IReadOnlyCollection<TechnicalRequirementObject> GetStandardRequirementObjects();

        IReadOnlyCollection<String> GetStandardRequirementFolders();

        void AddStandardRequirementObjects(ICollection<TechnicalRequirementObject> requirementObjects);

        /// <summary>
        /// Returns a flag instead of throwing.
        /// </summary>
        Boolean Update(TechnicalRequirementObject requirementObject);

        /// <summary>
        /// Deletes a requirement by id from the given object and returns a flag.
        /// </summary>
        Boolean Delete(ITechnicalRequirementSupport referenceObject, Guid requirementObjectId);
    }
}
